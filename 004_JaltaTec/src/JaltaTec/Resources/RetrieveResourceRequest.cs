/*
 * Carries one resource request: the resource, progress and completion callbacks, and an optional
 * sub-folder. GetStoragePath appends that sub-folder to a storage root chosen by the resource
 * type, and LocalResourceRetriever uses the result as the prefix it searches under.
 */
using System;
using UnityEngine;

namespace JaltaTec.Resources
{
    public class RetrieveResourceRequest
	{	
        private string _resourceStoragePathModifier = string.Empty;

        public Resource Resource { get; set; }

        public Action OnResourceRetrievalStart { get; set; }
        public Action<float> OnResourceRetrievalProgress { get; set; }
        
        /// <summary>
        /// Action to be called with Retrieve Resource Request when Resource Retrieval is done 
        /// </summary>
        public Action<RetrieveResourceResult> OnResourceRetrievedCallback { get; set; }
        
        public string ResourceStoragePathModifier
        {
            get {
                return _resourceStoragePathModifier;
            }
            set {
                _resourceStoragePathModifier = value;
                // Adds one trailing "/" to a non-empty value that has no trailing separator:
                // "cars" becomes "cars/", while "cars\" and "" are kept as given.
                if (!_resourceStoragePathModifier.EndsWith("/") &&
                    !_resourceStoragePathModifier.EndsWith("\\") &&
                    !string.IsNullOrEmpty(_resourceStoragePathModifier))
                {
                    _resourceStoragePathModifier += "/";
                }
            }
        }

        public string GetStoragePath()
        {
            var resourceType = Resource.Type;
            switch (resourceType)
            {
                case ResourceType.Unknown: 
                    return Config.StoragePath + ResourceStoragePathModifier;
                // Model and ModelData share the model root; any other type throws.
                case ResourceType.Model:
                        return Config.ModelStoragePath + ResourceStoragePathModifier;
                case ResourceType.ModelData:
                    return Config.ModelStoragePath + ResourceStoragePathModifier;
                default:
                    throw new ArgumentException("Storage location not defined for resource type " + Resource.Type.ToString());
            }
        }
    }
}
