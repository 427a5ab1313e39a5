using UnityEngine;

/// <summary> Contains information about a file download's current progress</summary>
public class FileDownloadProgress
{
    /// <summary>The percentage of the file that has been downloaded</summary>
    public int Percentage { get; private set; }

    /// <summary>The number of bytes downloaded</summary>
    public int BytesDownloaded { get; private set; }

    /// <summary>The size of the file being downloaded</summary>
    public int FileSize { get; private set; }

    /// <summary>The id of the file being downloaded: Currently just used for logging purpose</summary>
    public string FileId { get; set; }

    public FileDownloadProgress(int fileSize, string fileId)
    {
        // With a size of 0 clamped to 1, Percentage cannot divide by zero. For example, 50 bytes
        // of 200 gives 25.
        FileSize = fileSize < 1 ? 1 : fileSize; //make sure it's never 0, always atleast 1 otherwise it will result in a divide by 0 bug(or exception in debug mode)
        FileId = fileId;
    }

    public void UpdateBytesDownloaded(int bytesDownloaded)
    {
        BytesDownloaded = bytesDownloaded;
        // The multiplication uses long so bytes × 100 cannot overflow int for files above about 21
        // MB.
        Percentage = FileSize > 0 ? (int)(bytesDownloaded * 100L / FileSize) : 0;
    }
}
