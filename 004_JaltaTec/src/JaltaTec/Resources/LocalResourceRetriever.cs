/*
 * Looks up a requested resource on local disk and reports the outcome through the request's
 * callback before GetResource returns. It builds a full path from the request's storage path and
 * the resource's relative path. If no file exists there, it removes folder segments one at a time,
 * starting with the one nearest the file name, and retries until only the storage path plus file
 * name is left. A hit returns a Resource that points at the found file and keeps the requested
 * type; otherwise it sends a failed result with no Resource.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using JaltaTec.Helpers;

namespace JaltaTec.Resources
{
	public class LocalResourceRetriever : IResourceRetriever
	{
        readonly char[] pathSeparators = new char[] { '/', '\\' };

        public bool CanGetResource()
        {
            return true; // We can always get a resource from local storage
        }

        public void GetResource(RetrieveResourceRequest resourceRequest)
        {
            Resource resourceToRetrieve = resourceRequest.Resource;
            // Starts as the storage path followed by the relative path; segments are later cut out
            // of the middle in place, and the file name stays at the end.
            StringBuilder storagePath = new StringBuilder(resourceRequest.GetStoragePath(), 512);

            // With some platforms (like GO) it is not recommended to use \
            string resourceToRetrievePath = resourceToRetrieve.Path;
            PathHelper.ConvertToRelativePath(ref resourceToRetrievePath);

            //remove any leading or trailing path separators
            string relativeLocalPath = resourceToRetrievePath.TrimStart(pathSeparators);

            string[] dirNames = resourceToRetrievePath.Split(pathSeparators);
            storagePath.Append(relativeLocalPath);

            // These are the indexes of the file name and of the folder just before it;
            // fullPathLength holds only the file name's length, which stays at the end of
            // storagePath through every trim.
            int fileNameIdx = dirNames.Length -1;
            int dirNameIdx = dirNames.Length - 2;
            int fullPathLength = dirNames[fileNameIdx].Length;

            for (int i = 0; i < dirNames.Length; i++)
            {
                if (File.Exists(storagePath.ToString()))
                {
                    var successRetrieveResourceResult = ForgeRetrieveResourceResult(storagePath.ToString(), resourceRequest);
                    SendRetrieveResourceResult(successRetrieveResourceResult);
                    return;
                }

                //Reduce requested resource path arguments (delimited via /) 
                //in sequence to find a less precise match in local stoarge
                if (i != fileNameIdx)
                {
                    var dirNameLength = dirNames[dirNameIdx - i].Length;
                    var trimedLength = storagePath.Length - fullPathLength - dirNameLength - 1;
                    storagePath.Remove(trimedLength, dirNameLength + 1);
                }
            }

            var failedRetrieveResourceResult = ForgeRetrieveResourceResult(null, resourceRequest);
            SendRetrieveResourceResult(failedRetrieveResourceResult);
        }

        private RetrieveResourceResult ForgeRetrieveResourceResult(string foundResourcePath, RetrieveResourceRequest resourceRequest)
        {
            var retrieveResourceResult = new RetrieveResourceResult();
            retrieveResourceResult.RetriveResourceRequest = resourceRequest;
            retrieveResourceResult.IsOperationSuccessful = foundResourcePath != null;

            if (foundResourcePath != null)
            {
                retrieveResourceResult.Resource = new Resource(foundResourcePath, resourceRequest.Resource.Type);
            }

            return retrieveResourceResult;
        }

        private void SendRetrieveResourceResult(RetrieveResourceResult retrieveResourceResult)
        {
            RetrieveResourceRequest retrieveResourceRequest = retrieveResourceResult.RetriveResourceRequest;

            // When the request has no callback, the result is dropped.
            if (retrieveResourceRequest.OnResourceRetrievedCallback != null)
            {
                retrieveResourceRequest.OnResourceRetrievedCallback(retrieveResourceResult);
            }
        }
    }
}
