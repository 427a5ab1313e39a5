/*
 * Routes each resource request to local storage first, and to a remote retriever only when the
 * local lookup fails. RequestResource lets a subclass rewrite the resource through
 * ReforgeServiceResource, then wraps the caller's callback so the local result comes back here
 * first. On a local hit, the caller's callback gets the result. On a miss, the original callback
 * is restored, the remote handler is appended to it, and the request joins a queue. Queued
 * requests go to the remote retriever one at a time, each sent only after the previous one reports
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JaltaTec.Resources.DBG;

namespace JaltaTec.Resources
{
	public abstract class ResourceMediator
	{
        public IResourceRetriever RemoteResourceRetriever { get; private set; }
        public IResourceRetriever LocalResourceRetriever { get; private set; }

        List<RetrieveResourceRequest> requestQueue = new List<RetrieveResourceRequest>();
        /// <summary>
        /// True from the moment a queued request is sent to the remote retriever until its result
        /// comes back; this keeps at most one remote request in flight.
        /// </summary>
        bool isRequestInProcess;

        public ResourceMediator(IResourceRetriever localResourceRetriever, IResourceRetriever remoteResourceRetriever)
        {
            this.LocalResourceRetriever = localResourceRetriever;
            this.RemoteResourceRetriever = remoteResourceRetriever;      
        }

        /// <summary>
        /// A public function which is used to request a new resource (asynch)
        /// </summary>
        public void RequestResource(RetrieveResourceRequest resourceRequest)
        {
            resourceRequest.Resource = ReforgeServiceResource(resourceRequest.Resource);
            ResourceMediatorDBG.LogResourceRequest(resourceRequest);

            RequestResourceFromLocalStorage(resourceRequest);
        }

        /// <summary>
        /// The caller's callback is captured in a closure and replaced, so the request object
        /// carries the mediator's handler while the local retriever runs.
        /// </summary>
        private void RequestResourceFromLocalStorage(RetrieveResourceRequest resourceRequest)
        {
            //hijack original actions
            var callback = resourceRequest.OnResourceRetrievedCallback;

            resourceRequest.OnResourceRetrievedCallback = (RetrieveResourceResult retrieveResourceResult) =>
            {
                ResolveLocalResourceRequest(retrieveResourceResult, callback);
            };


            LocalResourceRetriever.GetResource(resourceRequest);
        }

        private void RequestResourceFromRemoteStorage(RetrieveResourceRequest resourceRequest)
        {
            // Appended with +=, so the caller's callback runs before the queue moves on.
            resourceRequest.OnResourceRetrievedCallback += ResolveRemoteResourceRequest;

            requestQueue.Add(resourceRequest);
            TryDispatchNextRequest();
        }

        private void TryDispatchNextRequest()
        {
            if (!CanDispatchNextRequest())
            {
                return;
            }           

            isRequestInProcess = true;

            // The request stays in the queue while it is in flight and is removed by reference
            // when its result arrives.
            RetrieveResourceRequest resourceRequest = requestQueue[0];
            RemoteResourceRetriever.GetResource(resourceRequest);
        }

        private void ResolveLocalResourceRequest(RetrieveResourceResult retrieveResourceResult, Action<RetrieveResourceResult> e_hijackedOnResourceRetrievedCallback)
        {
            ResourceMediatorDBG.LogLocalRetrieveResult(retrieveResourceResult);

            if (!retrieveResourceResult.IsOperationSuccessful)
            {
                //unhijack callback
                retrieveResourceResult.RetriveResourceRequest.OnResourceRetrievedCallback = e_hijackedOnResourceRetrievedCallback;
                RequestResourceFromRemoteStorage(retrieveResourceResult.RetriveResourceRequest);
                return;
            }

            e_hijackedOnResourceRetrievedCallback(retrieveResourceResult);
        }

        private void ResolveRemoteResourceRequest(RetrieveResourceResult retrieveResourceResult)
        {
            ResourceMediatorDBG.LogRemoteRetrieveResult(retrieveResourceResult);

            requestQueue.Remove(retrieveResourceResult.RetriveResourceRequest);
            // Clears the busy flag and sends the next queued request, if any.
            isRequestInProcess = false;
            TryDispatchNextRequest();
        }


        private bool CanDispatchNextRequest()
        {
            // If the remote retriever cannot take a request, the queue waits; the next attempt
            // comes only when another request is queued or a result arrives.
            return !isRequestInProcess && 
                    requestQueue.Count > 0 && 
                    RemoteResourceRetriever.CanGetResource();
        }

        protected abstract Resource ReforgeServiceResource(Resource resource);
    }
}
