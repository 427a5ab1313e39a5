/*
 * Picture content that holds one texture per tile, with a tile grid whose column and row counts
 * are forced to at least 1. Textures and Texture are left out of JSON, and Texture is simply slot
 * 0 of the array.
 */
using Newtonsoft.Json;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    [System.Serializable]
    public class PictureData : ContentData
    {
        [SerializeField] private int _tilesCols = 1;

        [SerializeField]
        private int _tilesRows = 1;

        [SerializeField]
        private Texture2D[] _textures;

        public int TilesCols
        {
            get { return _tilesCols; }
            protected set { _tilesCols = value > 0 ? value : 1; }
        }
        public int TilesRows
        {
            get { return _tilesRows; }
            protected set { _tilesRows = value > 0 ? value : 1; }
        }

        [JsonIgnore]
        public Texture2D Texture
        {
            // Needs a non-empty Textures array; the parameterless constructor allocates a single
            // slot for this.
            get { return Textures[0]; }
            set { Textures[0] = value; }
        }

        [JsonIgnore]
        public Texture2D[] Textures
        {
            get { return _textures; }
            set { _textures = value; }
        }

        public float[] FrameTimes;

        public PictureData()
        {
            _textures = new Texture2D[1];
        }

        public PictureData(string texturePath, FileSource fileSource, string mimeType, int tilesCols = 1, int tilesRows = 1) : base(texturePath, fileSource, mimeType)
        {
            // Values of 0 or below become 1, so (4, 2) gives 8 texture slots and (0, -3) gives 1.
            _tilesCols = tilesCols > 0 ? tilesCols : 1;
            _tilesRows = tilesRows > 0 ? tilesRows : 1;
            _textures = new Texture2D[TilesCols * TilesRows];
        }
    }
}
