/*
 * Turns a magic code into a link by sending a GET to the gateway's resolveShareLinkByCode endpoint
 * with the code appended and redirects turned off, then reading the Location header of the reply.
 * ResolveCode runs this as a coroutine. It allows one request at a time through the shared
 * _resolving flag and logs entry, success and failure events. Its callback reports true only when
 * a Location header is present. ResolveMagicCode is an awaitable form without the flag or logging;
 * it gives up after 10 seconds and returns an empty string on timeout or error.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using System.Threading;
using JaltaTec.Pano;

namespace JaltaTec.MagicLinks 
{
    public static class MagicCodeResolver
    {
        /// <summary>
        /// Built once when the class is first initialized, so it keeps the gateway URL in effect at
        /// that moment.
        /// </summary>
        static readonly string ResolutionEndpointUrl = $"{AppSettings.Gateway.Url}/resolveShareLinkByCode/";

        static bool _resolving;

        public static void ResolveCode(string code, Action<bool, string> onResolved)
        {
            // A second call while a request is running is not sent; it is answered as failed at
            // once, so a caller waiting on its answer (the locked keyboard) is released.
            if (_resolving)
            {
                onResolved.InvokeIfNotNull(false, "");
                return;
            }

            KafkaAPI.LogEvent(new KafkaEvents.MagicCodeEntered(code));

            // The wrapper calls the caller's callback first and logs the outcome after it.
            Coroutiner.RunCoroutine(ResolutionCoroutine(code, (b, s) =>
            {
                onResolved.InvokeIfNotNull(b, s);
                if (b)
                {
                    KafkaAPI.LogEvent(new KafkaEvents.MagicCodeResolved(code, s));
                }
                else
                {
                    KafkaAPI.LogEvent(new KafkaEvents.MagicCodeResolutionFailed(code));
                }
            }));
        }

        static IEnumerator ResolutionCoroutine(string code, Action<bool, string> onResolved)
        {
            _resolving = true;

            var url = ResolutionEndpointUrl + code;

            // At most two attempts: only a reply with an empty header set is retried, and every
            // other outcome breaks out after one callback; two empty replies in a row give one
            // failure.
            for (int i = 0; i < 2; i++)
            {
                UnityWebRequest req = UnityWebRequest.Get(url);
                req.redirectLimit = 0;
                yield return req.SendWebRequest();
                try
                {
                    // Null headers fail at once, without the retry that an empty set gets.
                    if (req.GetResponseHeaders() == null)
                    {
                        onResolved.InvokeIfNotNull(false, "");
                        break;
                    }
                    else if (req.GetResponseHeaders().Count == 0)
                    {
                        if (i < 1)
                            continue; //Retry
                        onResolved.InvokeIfNotNull(false, "");
                        break;
                    }

                    // With redirectLimit 0, a 302 answer passes even when error is set; any other
                    // error is a failure.
                    if (!req.error.IsNullOrEmpty() && req.responseCode != 302)
                    {
                        onResolved.InvokeIfNotNull(false, "");
                        break;
                    }

                    req.Abort();
                    // The result is the Location header; a response that carries none counts as a
                    // failure.
                    var location = req.GetResponseHeader("Location");
                    onResolved.InvokeIfNotNull(!location.IsNullOrEmpty(), location ?? "");
                }
                catch (Exception e)
                {
                    // Any exception, including one thrown by the callback, is reported as a
                    // failure.
                    onResolved.InvokeIfNotNull(false, "");
                }
                break;
            }

            // Cleared on every exit from the loop, so the next ResolveCode call is accepted.
            _resolving = false;

            yield return null;
        }
        
        
        public static async Task<string> ResolveMagicCode(string code)
        {
            // Cancels after 10000 ms; the delay below then throws OperationCanceledException,
            // which the first catch turns into an empty string.
            CancellationTokenSource cts = new CancellationTokenSource(10000); //Max 10 seconds

            try
            {
                await Awaiters.EndOfFrame;

                var request = UnityWebRequest.Get($"{ResolutionEndpointUrl}{code}");
                request.redirectLimit = 0;
                request.SendWebRequest();

                // Polls every 100 ms rather than awaiting the request, so the timeout is checked
                // between polls.
                while (!request.isDone)
                    await Task.Delay(100, cts.Token);

                // A 302 is the expected answer; its Location header carries the link.
                if (request.responseCode == 302)
                    return request.GetResponseHeader("Location") ?? "";

                if (request.result == UnityWebRequest.Result.ConnectionError) 
                {
                    throw new HttpResponseException(-1, "Network Error");
                }
                else if (request.result == UnityWebRequest.Result.ProtocolError)
                {
                    throw new HttpResponseException(request.responseCode, request.error);
                }

                // Returns the Location header; redirects are not followed here.
                return request.GetResponseHeader("Location") ?? "";
            }
            catch (OperationCanceledException e)
            {
                return "";
            }
            catch (Exception e)
            {
                
            }

            return "";
        }
    }
}
