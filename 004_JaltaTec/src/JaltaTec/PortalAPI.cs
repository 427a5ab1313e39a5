/*
 * Wraps HTTP calls to a gateway with UnityWebRequest, awaited from async methods that poll isDone
 * each frame or every 100 ms. One static header set, built once from app settings and build info,
 * is attached to the gallery, generic POST and profile requests; Authenticate and Logout set no
 * headers. Authenticate calls Logout first, and Logout always clears the stored session id, which
 * GetGalleriesJSON otherwise sends back as a cookie. Failures surface as HttpResponseException,
 * carrying the server status code or -1 for connection errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace JaltaTec{
	public static class PortalAPI
	{
		/// <summary>
		/// Set only through SetGeolocation; no other member of this class reads it.
		/// </summary>
		public static GeolocationResponse geolocation { get; private set; }
		
		private static readonly string gatewayKeyHeaderTag = "X-API-KEY";
		private static readonly string gatewayAppIdHeaderTag = "X-THEWEB-APP-ID";
		private static readonly string nativeHeaderTag = "X-THEWEB-APP-NATIVE";
		private static readonly string versionHeaderTag = "X-THEWEB-APP-NATIVE-VERSION";
		private static readonly string platformHeaderTag = "X-THEWEB-APP-PLATFORM";

		/// <summary>
		/// Reset to false at the start of each GetGalleriesJSON call and set true only when that
		/// call fails with a 4xx status.
		/// </summary>
		public static bool GalleryJsonHttpReponseError = false;

		/// <summary>
		/// Filled once when the class is first touched, so later changes to AppSettings or
		/// BuildInfo are not picked up.
		/// </summary>
		private static readonly Dictionary<string, string> _headers = new Dictionary<string, string>
		{
			{ gatewayKeyHeaderTag, AppSettings.Gateway.Key }, 
			{ gatewayAppIdHeaderTag, AppSettings.Gateway.AppId }, 
			{ nativeHeaderTag, "true"},
			{ versionHeaderTag, BuildInfo.Version },
			{ platformHeaderTag, BuildInfo.PlatformPostfix }
		};
		
		static PortalAPI()
		{
			Debug.LogFormat("Setting up portal headers:");
			// Writes one "key:value" line per header and prints "***" in place of the gateway key.
			Debug.Log(_headers.Aggregate(new StringBuilder(), (sb, kvp) => sb.Append(kvp.Key + ":" + (kvp.Key == gatewayKeyHeaderTag ? "***" : kvp.Value) + "\n"), sb => sb.ToString()));
		}

		public static async Task<string> GetGalleriesJSON(GalleriesJsonQuery query, CancellationToken cancellationToken = default)
		{
			GalleryJsonHttpReponseError = false;
			var url = $"{AppSettings.Gateway.Url}/galleries{query}";
			
			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				await Awaiters.EndOfFrame;

				var requestHeaders = new Dictionary<string, string>();
				// Tells the server the largest texture size this device supports.
				requestHeaders.Add("X-THEWEB-APP-MAXRES", SystemInfo.maxTextureSize.ToString());

				if (PlayerPrefs.HasKey(UserAuthenticator.SESSION_ID_PREFS_KEY)) {
					requestHeaders.Add("COOKIE", PlayerPrefs.GetString(UserAuthenticator.SESSION_ID_PREFS_KEY));
				}

				// Union compares whole key/value pairs, so a request header sharing a name with
				// _headers but holding another value would make ToDictionary throw; the two names
				// added above are not in _headers.
				var combinedHeaders = _headers.Union(requestHeaders).ToDictionary(s => s.Key, s => s.Value);

				var request = UnityWebRequest.Get(url);
				foreach (KeyValuePair<string, string> kvp in combinedHeaders) {
					request.SetRequestHeader(kvp.Key, kvp.Value);
				}

				request.SendWebRequest();

				// Cancellation is checked on every pass and ends the wait with
				// OperationCanceledException.
				while (!request.isDone)
				{
					cancellationToken.ThrowIfCancellationRequested();
					await Task.Yield();
				}

				// A protocol error keeps the server status code, while a connection error uses -1,
				// so only the former can set the 4xx flag below.
				if (request.result == UnityWebRequest.Result.ProtocolError)
					throw new HttpResponseException(request.responseCode, request.error);

				if (request.result == UnityWebRequest.Result.ConnectionError)
					throw new HttpResponseException(-1, "Network error");

				return request.downloadHandler.text;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (HttpResponseException e)
			{
				// For example, 404 sets the flag, but 500 and -1 leave it false.
				if (e.StatusCode >= 400 && e.StatusCode < 500) {
					GalleryJsonHttpReponseError = true;
				}
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static void SetGeolocation(GeolocationResponse geolocationResponse)
		{
			geolocation = geolocationResponse;
		}

		public static async Task Logout()
		{
			var url = $"{AppSettings.Gateway.Url}/logout";
			var request = new UnityWebRequest(url);
			CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

			await Awaiters.EndOfFrame;

			request.SendWebRequest();

			try {
				// After 7000 ms, Task.Delay throws a cancellation exception, which the catch below
				// turns into TimeoutException.
				cancellationTokenSource.CancelAfter(7000);
				while (!request.isDone) {
					await Task.Delay(100, cancellationTokenSource.Token);
				}
				// The call counts as failed when an error string is present or when no response
				// headers came back.
				if (!string.IsNullOrEmpty(request.error) || request.GetResponseHeaders().Count == 0) {
					throw new HttpResponseException(-1, request.error);
				}
			} catch (HttpResponseException) {
				throw;
			} catch (OperationCanceledException) {
				throw new TimeoutException();
			} catch (Exception) {
				throw;
			} finally {
				// Runs on success, failure and timeout alike, so the local session id is gone even
				// if the server never saw the logout.
				if (PlayerPrefs.HasKey(UserAuthenticator.SESSION_ID_PREFS_KEY)) {
					PlayerPrefs.DeleteKey(UserAuthenticator.SESSION_ID_PREFS_KEY);
				}
			}
		}

		public static async Task<SignInResponse> Authenticate(AuthenticationRequest authRequest,
			CancellationToken cancellationToken)
		{
			var url = $"{AppSettings.Gateway.Url}/restLogin{authRequest.GetQueryString()}";
			var request = UnityWebRequest.Get(url);
			
			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				// Clears any earlier session first; if Logout throws, including on timeout,
				// sign-in stops and that exception propagates.
				await Logout();
				request.SendWebRequest();

				while (!request.isDone)
				{
					// Cancelling the token makes Task.Delay throw, which ends the wait.
					await Task.Delay(100, cancellationToken);
				}

				if (request.result == UnityWebRequest.Result.ProtocolError)
					throw new HttpResponseException(request.responseCode, request.error);

				if (request.result == UnityWebRequest.Result.ConnectionError)
					throw new HttpResponseException(-1, "Network error");

				return JsonConvert.DeserializeObject<SignInResponse>(request.downloadHandler.text);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static async Task<string> GenericPostRequest(string endpoint,
			Dictionary<string, string> parameters,
			Dictionary<string, string> extraHeaders = null,
			CancellationToken cancellationToken = default)
		{
			if (endpoint.IsNullOrEmpty()) {
				throw new ArgumentException();
			}
			// An endpoint starting with '/' is appended to the gateway URL with its trailing slash
			// trimmed, so a base of ".../api/" and "/likes" give ".../api/likes"; any other
			// endpoint is used as a full URL.
			var url = endpoint[0] == '/'
				? $"{AppSettings.Gateway.Url.TrimEnd('/')}{endpoint}"
				: endpoint;
			
			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				await Awaiters.NextFrame;

				IEnumerable<KeyValuePair<string, string>> headers;
				if (extraHeaders != null) {
					// Extra headers are set after the default ones.
					headers = _headers.Union(extraHeaders);
				} else {
					headers = _headers;
				}

				// The dictionary is sent as form fields in the POST body.
				var request = UnityWebRequest.Post(url, parameters);
				foreach (var header in headers) {
					request.SetRequestHeader(header.Key, header.Value);
				}

				request.SendWebRequest();

				while (!request.isDone)
				{
					cancellationToken.ThrowIfCancellationRequested();
					await Task.Yield();
				}

				if (request.result == UnityWebRequest.Result.ProtocolError)
					throw new HttpResponseException(request.responseCode, request.error);

				if (request.result == UnityWebRequest.Result.ConnectionError)
					throw new HttpResponseException(-1, "Network error");

				// Returns an empty string rather than null when there is no download handler or
				// text.
				return request.downloadHandler?.text ?? "";
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static async Task<string> GetProfileInfo(string profileId, CancellationToken cancellationToken)
		{
			// profileId goes into the path as given, without escaping.
			var url = $"{AppSettings.Gateway.Url}/profile/{profileId}";
			try
			{
				var request = UnityWebRequest.Get(url);
				// Sends only the shared headers, with no session cookie, unlike GetGalleriesJSON.
				foreach (KeyValuePair<string, string> kvp in _headers)
				{
					request.SetRequestHeader(kvp.Key, kvp.Value);
				}
				request.SendWebRequest();
				while (!request.isDone)
				{
					cancellationToken.ThrowIfCancellationRequested();
					await Task.Yield();
				}
				if (request.result == UnityWebRequest.Result.ProtocolError)
					throw new HttpResponseException(request.responseCode, request.error);

				if (request.result == UnityWebRequest.Result.ConnectionError)
					throw new HttpResponseException(-1, "Network error");

				return request.downloadHandler.text;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
