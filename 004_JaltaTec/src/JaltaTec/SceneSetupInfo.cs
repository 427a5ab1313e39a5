/*
 * Plain data describing objects to set up in a scene. It holds a list of entries, each naming an
 * asset by GUID and by several names, with its types, flags and string-valued property entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec
{
    public class SceneSetupInfo
    {
        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<SceneSetupObject> SceneSetupObjects { get; set; }
    }

    public class SceneSetupObject
    {
        /// <summary>
        /// Starts as true, unlike the other flag, so a new entry is enabled unless it is turned
        /// off.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Backing fields that are read and written as they are; the properties add no checks.
        /// </summary>
        private AssetType _assetType;
        private SceneObjectType _sceneObjectType;
        private bool _isUnique;

        public string AssetGUID { get; set; }
        public GameObject SceneObject { get; set; }
        public AssetType AssetType
        {
            get
            {
                return _assetType;
            }
            set
            {
                _assetType = value;
            }
        }
        public SceneObjectType SceneObjectType
        {
            get
            {
                return _sceneObjectType;
            }
            set
            {
                _sceneObjectType = value;
            }
        }
        public bool IsUnique
        {
            get
            {
                return _isUnique;
            }
            set
            {
                _isUnique = value;
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }
        public string AssetSpecialName { get; set; }
        public string AssetName { get; set; }
        public string AssetOnsceneName { get; set; }
        /// <summary>
        /// Keyed by property name with string values; null until assigned.
        /// </summary>
        public Dictionary<string, string> ReferenceObjectByPropertyName { get; set; }
    }
}
