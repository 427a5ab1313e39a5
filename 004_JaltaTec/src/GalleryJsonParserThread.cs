/*
 * Deserializes a gallery JSON string into RemoteData on a thread-pool thread. The result, any
 * error and the cleared ThreadInProgress flag are published back on the Unity thread through
 * executeInUpdate. Callers call SetJsonString, then ParseJson, then poll ThreadInProgress.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using JaltaTec.Pano;
using UnityEngine;

public class GalleryJsonParserThread : UnityThread
{
	public static GalleryJsonParserThread Instance;

	public bool ThreadInProgress;

	public RemoteData resultRemoteData;

	public Exception ParseError;

	private string json = "";

	public void SetJsonString(string json)
	{
		this.json = json;
	}

	private void Awake()
	{
		Instance = this;
		initUnityThread();
	}

	public void ParseJson()
	{
		ThreadInProgress = true;
		ThreadPool.QueueUserWorkItem(delegate
		{
			ThreadInProgress = true;
			RemoteData remoteGallery = null;
			Exception error = null;
			// A parse error is handed to the reader (ParseError) instead of leaving the flag set.
			try { remoteGallery = JsonConvert.DeserializeObject<RemoteData>(json); }
			catch (Exception e) { error = e; }
			// All three fields are assigned together on the Unity thread, so a poller sees the
			// flag cleared only once the result and error are set.
			executeInUpdate(delegate
			{
				resultRemoteData = remoteGallery;
				ParseError = error;
				ThreadInProgress = false;
			});
		});
	}
}
