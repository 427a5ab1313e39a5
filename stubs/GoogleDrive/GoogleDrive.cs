// Stand-in for the Unity Google Drive client (GoogleDrive, GoogleDrive.File) (cloud storage service; see README): it signs
// in at once to an empty drive. Each call is an enumerator taking one frame; GetResult reads its answer.
using System;
using System.Collections;
using System.Collections.Generic;

public class GoogleDrive
{
    public class File
    {
        public string ID { get; internal set; }
        public string Title { get; internal set; }
        public string MimeType { get; internal set; }
        public bool IsFolder { get; internal set; }
        public bool IsTrashed { get; internal set; }
        public DateTime ModifiedDate { get; internal set; }
        public long FileSize { get; internal set; }
    }

    private sealed class Call : IEnumerator
    {
        private bool m_Started;

        public Call(object result) => Result = result;

        public object Result { get; }
        public object Current => null;
        public bool MoveNext() => !m_Started && (m_Started = true);
        public void Reset() => m_Started = false;
    }

    public bool IsAuthorized { get; private set; }

    public IEnumerator Initialize()
    {
        IsAuthorized = true;
        return new Call(true);
    }

    public IEnumerator ListAllFiles() => new Call(new List<File>());

    public IEnumerator ListFiles(File parentFolder) => new Call(new List<File>());

    public IEnumerator DownloadFile(File file) => new Call(null);

    public static T GetResult<T>(IEnumerator call) => call is Call c && c.Result is T t ? t : default;
}
