/*
 * Serializable description of one content file: its path, source, MIME type and load state, with
 * the file name taken from the path at construction. Path, source and MIME carry [JsonProperty],
 * which lets Json.NET write them through their protected setters.
 */
using JaltaTec.Pano;
using Newtonsoft.Json;
using UnityEngine;

namespace JaltaTec
{
    [System.Serializable]
    public class ContentData
    {
        /// <summary>
        /// Readonly and set only by the three-argument constructor, so an instance made with the
        /// parameterless constructor has a null FileName.
        /// </summary>
        private readonly string _filename;

        [SerializeField] protected string _mime;
        [SerializeField] protected string _filePath;
        [SerializeField] protected FileSource _fileSource;
        [SerializeField]
        protected LoadState _loadState;
        
        public string FileName => _filename;

        [JsonProperty]
        public string Mime
        {
            get { return _mime; }
            protected set { _mime = value; }
        }
        [JsonProperty]
        public string FilePath
        {
            get { return _filePath; }
            protected set { _filePath = value; }
        }
        [JsonProperty]
        public FileSource FileSource
        {
            get { return _fileSource; }
            protected set { _fileSource = value; }
        }
        public LoadState LoadState
        {
            get { return _loadState; }
            set { _loadState = value; }
        }

        public ContentData(){}

        public ContentData(string contentPath, FileSource fileSource, string mime)
        {
            FilePath = contentPath;
            FileSource = fileSource;
            Mime = mime;
            // Path.GetFileName keeps only the last path segment, so "panos/room.jpg" gives
            // "room.jpg".
            _filename = System.IO.Path.GetFileName(FilePath);
        }

        public override string ToString()
        {
            return $"FileName: {FileName} \nFilePath: {FilePath}\nMime: {Mime}\nLoadingState: {LoadState}";
        }
    }
}
