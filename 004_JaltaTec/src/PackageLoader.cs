/*
 * Packs a gallery into one binary package file, unpacks such files into a packages directory, and
 * loads the unpacked galleries. A package holds an 8-byte expiry time, a length-prefixed Base64
 * copy of the gallery JSON, and a run of content blocks. Each block is a category byte, a 4-byte
 * size, and a payload made of the path and the file data. PackGallery writes this layout,
 * DeserializeFromFile reads it back and writes out the JSON and the files, and
 * TryLoadOfflinePackages turns each unpacked JSON into a gallery and raises an event for it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine.Networking;

public static class PackageLoader
{
    public static bool OfflinePackageLoaded = false;

    /// <summary>
    /// Evaluated once when the class initializes, so the default expiry is one year after that
    /// moment, not one year after each pack.
    /// </summary>
    private static readonly DateTime _defaultExpireTime = DateTime.Now + TimeSpan.FromDays(365);

    public static event Action<ViewableContent> E_OnSingleContentLoaded;

    public static void TryLoadOfflinePackages()
    {
        if (!Directory.Exists(Directories.PACKAGES))
            return;

        try
        {
            // Iterate through each json in Packages Directory.
            foreach (string json in Directory.GetFiles(Directories.PACKAGES, "*.json", SearchOption.TopDirectoryOnly))
            {
                RemoteData galleryContent = JsonConvert.DeserializeObject<RemoteData>(File.ReadAllText(json));
                // Only the first gallery of each JSON is loaded. An exception from any file ends
                // the whole loop, so the files after it are skipped.
                Gallery gallery = CachedContentLoader.LoadGallery(galleryContent.Galleries[0], Directories.PACKAGES);
                gallery.Source = JaltaTec.ViewableSource.OfflinePackage;
                E_OnSingleContentLoaded.InvokeIfNotNull(gallery);
                OfflinePackageLoaded = true;
            }
        }
        catch (Exception) { }
    }

    public static void TryDeserializeOfflinePackages()
    {
        string path = "";
        path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop).Replace('\\', '/') + "/tvp_packages/";

        if (!Directory.Exists(path))
            return;

        // Iterate through each .tvp in specified directory. Does not check sub-directories.
        foreach (string pkg in Directory.GetFiles(path, "*.tvp", SearchOption.TopDirectoryOnly))
        {
            // Each package is tried separately, so one failing file does not stop the rest.
            try
            {
                DeserializeFromFile(pkg, Directories.PACKAGES);
            }
            catch (Exception) { }
        }
    }

    public static RemoteData DeserializeFromFile(string filepath, string outputDir)
    {
        FileStream reader = null;

        try
        {
            if (!Directory.Exists(outputDir))
                Directory.CreateDirectory(outputDir);

            reader = new FileStream(filepath, FileMode.Open);

            byte[] expireTime = new byte[8];
            reader.Read(expireTime, 0, 8);

            // The first 8 bytes are a DateTime in ToBinary form. An expired package returns null
            // before anything is written.
            if (DateTime.FromBinary(BitConverter.ToInt64(expireTime, 0)) < DateTime.Now)
                return null;

            string jsonText = UnpackStringData(reader);
            RemoteData jsonData = JsonConvert.DeserializeObject<RemoteData>(jsonText);

            // outputDir is joined without a separator, so it needs to end with one. For example,
            // "Packages/" and id "g1" give "Packages/g1.json".
            string galleryJsonPath = outputDir + jsonData.Galleries[0].Id + ".json";
            if (!IsInsideDirectory(outputDir, galleryJsonPath))
                return null;
            if (File.Exists(galleryJsonPath)) // If file already exists, assume data is for duplicate gallery.
                return null;
            File.WriteAllText(galleryJsonPath, jsonText);

            // Read blocks until file size is reached.
            while (reader.Position != reader.Length)
                UnpackContentBlock(reader, outputDir);

            reader.Close();

            return jsonData;
        }
        catch (Exception) { return null; }
        finally
        {
            if (reader != null)
                reader.Close();
        }
    }

    private static void PackStringData(string text, Stream stream)
    {
        // The text is UTF-8 encoded, then Base64 encoded, and the Base64 characters are encoded
        // again as UTF-8, behind a 4-byte length of that final buffer. For example, "hi" becomes
        // "aGk=", written as length 4 followed by 4 bytes.
        byte[] buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
        int bufferlen = buffer.Length;
        stream.Write(BitConverter.GetBytes(bufferlen), 0, 4);
        stream.Write(buffer, 0, bufferlen);
    }

    private static void PackContentBlock(byte category, string galleryContentDirPath, string relativeFilePath, Stream stream)
    {
        /*** Content Blocks ***/
        stream.WriteByte(category);

        // Block File Path
        byte[] relativeFileNameBytes = Encoding.UTF8.GetBytes(relativeFilePath);
        // Block File Data
        byte[] fileBytes = File.ReadAllBytes(galleryContentDirPath + relativeFilePath);
        // Conent Block Size
        int contentSize = sizeof(int) + relativeFileNameBytes.Length + fileBytes.Length;

        // The size counts the 4-byte name length, the name and the data, but not the category byte
        // or this size field. For example, a 7-byte path and a 100-byte file give 111.
        stream.Write(BitConverter.GetBytes(contentSize), 0, 4);
        stream.Write(BitConverter.GetBytes(relativeFileNameBytes.Length), 0, 4);
        stream.Write(relativeFileNameBytes, 0, relativeFileNameBytes.Length);
        stream.Write(fileBytes, 0, fileBytes.Length);
    }

    public static void PackGallery(string galleryJsonPath, string galleryParentDir, string outputPath, DateTime? expireTime = null)
    {
        FileStream writer = null;

        try
        {
            string galleryJson = File.ReadAllText(galleryJsonPath);
            RemoteData galleryData = JsonConvert.DeserializeObject<RemoteData>(galleryJson);

            string outputFolder = Path.GetDirectoryName(outputPath);
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            // FileMode.Create replaces any existing file at outputPath.
            writer = File.Open(outputPath, FileMode.Create, FileAccess.Write);

            // Expire time serialization.
            writer.Write(BitConverter.GetBytes((expireTime ?? _defaultExpireTime).ToBinary()), 0, 8);
            // Json serialization.
            PackStringData(galleryJson, writer);
            // File serialization.
            GalleryUpdateInfo galleryDownloadInfo = galleryData.Galleries[0].GetDownloadList("/");

            // The thumbnail block is written first, then one block for each entry of FilesMissing.
            // All blocks use category 1, and their paths are read relative to galleryParentDir.
            PackContentBlock(1, galleryParentDir, galleryDownloadInfo.ThumbnailDownloadRequest.OutputPath, writer);

            foreach (KeyValuePair<PanoElementPath, FileDownloadRequest> file in galleryDownloadInfo.FilesMissing)
            {
                PackContentBlock(1, galleryParentDir, file.Value.OutputPath, writer);
            }
        }
        catch (Exception) { return; }
        finally
        {
            if (writer != null)
                writer.Close();
        }
    }
    private static void UnpackContentBlock(Stream inputStream, string galleryContentPath)
    {
        // The size field is read before the category is checked, so an unknown category can be
        // skipped by exactly that many bytes.
        byte category = (byte)inputStream.ReadByte();
        byte[] length = new byte[4];
        inputStream.Read(length, 0, 4);
        int contentSize = BitConverter.ToInt32(length, 0);

        if (category == 1) //Content Block
        {
            // Block File Position - Path
            inputStream.Read(length, 0, 4);
            int nameSize = BitConverter.ToInt32(length, 0);
            byte[] nameBuffer = new byte[nameSize];
            inputStream.Read(nameBuffer, 0, nameSize);
            string filepath = Encoding.UTF8.GetString(nameBuffer, 0, nameSize);
            // Block File Position - Data
            int fileSize = contentSize - nameSize - 4;
            byte[] fileBuffer = new byte[fileSize];
            inputStream.Read(fileBuffer, 0, fileBuffer.Length);

            // Paths containing a forward slash have their backslashes converted and their parent
            // directory created under galleryContentPath. Flat names skip this step and go
            // straight to the containment check.
            if (filepath.Contains("/") || filepath.Contains("//"))
            {

                if (filepath.Contains("\\"))
                    filepath = filepath.Replace("\\", "/");

                if (!IsInsideDirectory(galleryContentPath, galleryContentPath + filepath))
                    return;

                string directoryPath = Path.GetDirectoryName(filepath);
                if (!Directory.Exists(galleryContentPath + filepath))
                    Directory.CreateDirectory(galleryContentPath + directoryPath);
            }
            // A file whose combined path resolves outside galleryContentPath is dropped without
            // error. Its payload has already been read, so the next block still starts at the
            // right place.
            if (!IsInsideDirectory(galleryContentPath, galleryContentPath + filepath))
                return;
            FileStream writer = System.IO.File.Open(galleryContentPath + filepath, FileMode.Create, FileAccess.Write);
            writer.Write(fileBuffer, 0, fileSize);
            writer.Close();
        }
        else
        {
            //unknown category; advancing along the stream
            inputStream.Seek(contentSize, SeekOrigin.Current);
        }
    }
    private static bool IsInsideDirectory(string baseDir, string combinedPath)
    {
        // An empty baseDir means the current directory. The root gets a trailing separator so that
        // a sibling such as Packages2 does not pass as being inside Packages. For example,
        // Packages/../x.jpg resolves outside and returns false.
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(combinedPath);
        return full.StartsWith(root, StringComparison.Ordinal);
    }
    private static string UnpackStringData(FileStream reader)
    {
        byte[] contentLength = new byte[4];
        reader.Read(contentLength, 0, 4);
        int contentSize = BitConverter.ToInt32(contentLength, 0);

        byte[] jsonContentBuffer = new byte[contentSize];
        reader.Read(jsonContentBuffer, 0, contentSize);

        // Reverses PackStringData: it reads the 4-byte length, then decodes the UTF-8 Base64 text
        // back to the original UTF-8 string.
        return Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(jsonContentBuffer, 0, contentSize)));
    }
}
