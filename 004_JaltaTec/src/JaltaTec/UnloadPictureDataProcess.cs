/*
 * Runs one unload request. It hands the picture to TextureUnloader and resolves the request with a
 * success response when the unload callback fires. If the unloader throws, it resolves the request
 * with a failure carrying the exception message.
 */
using System;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    public class UnloadPictureDataProcess : Process<UnloadPictureDataRequest>
    {
        private PictureData _pictureData;

        public override void Run(UnloadPictureDataRequest request)
        {
            Request = request;
            _pictureData = request.PictureData;

            try
            {
                // Uses the default plugin removal; IsOperationAsync is not read here.
                MonoSingleton<TextureUnloader>.Instance.UnloadPicture(_pictureData, OnTextureUnloaded, request.CleanupMemoryAfter);
            }
            catch (Exception exception)
            {
                SendResponse(false, exception.Message);
            }
        }

        private void OnTextureUnloaded()
        {
            SendResponse(true);
        }

        /// <summary>
        /// The request is resolved before the process signals that it has finished.
        /// </summary>
        private void SendResponse(bool isOperationSuccessful, string errorMessage = "")
        {
            var response = new UnloadPictureDataResponse(Request, isOperationSuccessful, errorMessage);
            Request.Resolve(response);
            OnProcessFinished();
        }
    }
}
