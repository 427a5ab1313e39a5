using System;
using System.Threading;
using System.Threading.Tasks;
using JaltaTec;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Extension methods for <see cref="UnityWebRequest"/>.
/// </summary>
public static class UnityWebRequestExtensionMethods
{
    /// <summary>
    /// Waits until the response headers of <see cref="UnityWebRequest.SendWebRequest()"/> are received.
    /// </summary>
    /// <param name="request">The web request to send.</param>
    /// <param name="timeout">Minimum time to wait.</param>
    /// <returns>A task which can be awaited.</returns>
    public static async Task WaitForHeaders(this UnityWebRequest request, float timeout = 1f)
    {
        // This accumulates elapsed seconds, counted from the first frame of waiting.
        var elapsedTime = 0f;

        // Exits only once timeout seconds have passed and headers have arrived, so timeout is a
        // minimum wait and never a cap.
        while (elapsedTime < timeout || request.GetResponseHeaders() == null || request.GetResponseHeaders().Count == 0)
        {
            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                throw new HttpResponseException(-1, "Network error");
            }
            await new WaitForUpdate();
            elapsedTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Waits until <see cref="UnityWebRequest.SendWebRequest()"/> is finished.
    /// </summary>
    /// <param name="request">The web request to send.</param>
    /// <param name="cancellationToken">A token used to cancel the request.</param>
    /// <returns>A task which can be awaited.</returns>
     public static async Task WaitForFinish(this UnityWebRequest request, CancellationToken cancellationToken)
    {
        while (!request.isDone)
        {
            // Cancellation is checked once per pass and throws without aborting the request.
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Yield();
        }
    }
}
