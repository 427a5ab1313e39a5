/*
 * Builds the storage paths under Application.persistentDataPath the first time Config is used, and
 * creates both folders if they are absent.
 */
using UnityEngine;
using System.IO;
using JaltaTec;

namespace JaltaTec
{
    public static class Config
    {
        public static readonly string StoragePath;
        public static readonly string ModelStoragePath;
        public static readonly string ModelThumbnailExtension;

        static Config()
        {
            StoragePath = Application.persistentDataPath + "/Storage/";
            // Models sits inside Storage, giving persistentDataPath/Storage/Models/; both paths
            // end with a slash so file names can be appended.
            ModelStoragePath = StoragePath + "Models/";
            ModelThumbnailExtension = ".png";

            if (!Directory.Exists(StoragePath))
            {
                Directory.CreateDirectory(StoragePath);
            }

            if (!Directory.Exists(ModelStoragePath))
            {
                Directory.CreateDirectory(ModelStoragePath);
            }
        }
    }
}
