/*
 * Holds a resource's path and type; retrievers create new instances that point at where the file
 * was actually found.
 */
using JaltaTec.Helpers;
using UnityEngine;

namespace JaltaTec.Resources
{
    public class Resource
    {
        public string Path { get; set; }
        public ResourceType Type { get; set; }

        public Resource(string resourcePath, ResourceType resourceType)
        {
            this.Path = resourcePath;
            this.Type = resourceType;
        }
    }
}
