namespace BackgroundDownload.Utils
{
    public enum DownloadStatus
    {
        /// <summary>
        /// Values are single bits, so statuses can be tested against a combined mask. No member is
        /// 0, so the default value is unnamed.
        /// </summary>
        Pending = 1,
        Running = 2,
        Paused = 4,
        Successful = 8,
        Failed = 16
    }
}
