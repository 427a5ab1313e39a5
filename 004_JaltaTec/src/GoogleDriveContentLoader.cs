/*
 * Syncs JPEG panoramas from a "#CoronaVR" folder on Google Drive into a local output directory and
 * reports each one as it loads. A coroutine authorizes and finds the folder, keeping only
 * non-trashed JPEGs, newest first. PreparePanoLists then pairs each remote file with any cached
 * entry, queues it, and deletes cached files no longer on the drive. DownloadNextPano drains the
 * queue one item at a time, and every success or failure calls back into it. An empty queue ends
 * the run with E_OnFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JaltaTec.Pano;
using JaltaTec.Utilities;
using Newtonsoft.Json;
using System.Linq;

public class GoogleDriveContentLoader
{
	public static readonly string REQUIRED_MIME = "image/jpeg";
	/// <summary>
	/// Assigned only when the queue empties: true if no item in the run failed.
	/// </summary>
	public bool AllPanosDownloaded { get; protected set; }

	public event Action E_OnFinished;
	public event Action E_OnPanoDownloadFailed;
	public event Action<ViewableContent> E_OnSingleContentLoaded;

	/// <summary>
	/// Item1 is the drive file; Item2 is its cached entry, or null when the file must be
	/// downloaded.
	/// </summary>
	private Queue<JaltaTec.Utilities.Tuple<GoogleDrive.File, RemotePanoramic>> panoPairQueue = new Queue<JaltaTec.Utilities.Tuple<GoogleDrive.File, RemotePanoramic>>();
	/// <summary>
	/// Entries describe files saved under outputDirectory: Id is the on-disk file name, ContentId
	/// the drive file ID.
	/// </summary>
	private List<RemotePanoramic> cachedPanos;
	private List<GoogleDrive.File> remotePanoFiles;
	private List<RemotePanoramic> removedPanos;
	private string cachedPanosJsonFileName = "panoList.json";
	private string userDirectoryName;
	private string outputDirectory;

	private bool anyElementDownloadFailed = false;
	private int downloadCount = 0;

	private GoogleDrive drive;

	[Obsolete]
	public GoogleDriveContentLoader()
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Connects to DriveServices, gets a list of all files and downloads all panos stored in the app's folder on the user's drive
	/// </summary>
	public void GetDriveFileListAndRunDownload()
	{
		Coroutiner.RunCoroutine(InitGoogleDrive());
	}

	private IEnumerator InitGoogleDrive()
	{
		// First try to get and filter remote files;
		// if it fails, no downloading will happen
		drive = new GoogleDrive();

		// Each drive call is an enumerator stepped once per frame until it finishes, after which
		// GetResult reads its value.
		var driveInit = drive.Initialize();
		while (driveInit.MoveNext()) yield return null;

		if (drive.IsAuthorized)
		{
			var getDriveFiles = drive.ListAllFiles();
			while (getDriveFiles.MoveNext()) yield return null;

			List<GoogleDrive.File> driveFiles = GoogleDrive.GetResult<List<GoogleDrive.File>>(getDriveFiles);

			// Every failure from here on, from missing authorization to an empty folder, leaves
			// remotePanoFiles null and falls through to the failure handler below.
			if (driveFiles != null && driveFiles.Count > 0)
			{
				// If two folders share this title, the first one listed is used.
				GoogleDrive.File coronaVrFolder = driveFiles.FirstOrDefault((file) => { return (file.IsFolder && file.Title == "#CoronaVR"); });

				if (coronaVrFolder != null)
				{
					var getPanoList = drive.ListFiles(coronaVrFolder);
					while (getPanoList.MoveNext()) yield return null;

					remotePanoFiles = GoogleDrive.GetResult<List<GoogleDrive.File>>(getPanoList);

					if (remotePanoFiles != null)
					{
						remotePanoFiles.RemoveAll((pano) => { return (pano.IsTrashed || pano.MimeType != REQUIRED_MIME); });
						// Newest files come first, which sets the order in which uncached files
						// are downloaded.
						remotePanoFiles = remotePanoFiles.OrderByDescending(pano => pano.ModifiedDate).ToList();

						if (remotePanoFiles.Count > 0)
						{
							DownloadPanos();
						}
						else
						{
							// Resetting to null routes an empty folder to the failure path instead
							// of starting an empty queue.
							remotePanoFiles = null;
						}
					}
				}
			}
		}

		if (remotePanoFiles == null)
		{
			HandleDataDownloadFailure("", 1337);
		}
	}

	private void HandleDataDownloadFailure(string error, int statusCode)
	{
                // Only -1 posts the connection toasts; every other code just ends the run through
                // E_OnFinished.
                if (statusCode == -1)
                {
                        GlobalToastPoster.Post("Couldn't connect to the server");
                        GlobalToastPoster.Post("Make sure you have a good internet connection");
                }
		E_OnFinished?.Invoke();
	}

	private void PreparePanoLists()
	{
		// Cross-joins cached entries with remote files and queues each match first, so
		// already-cached panos come before downloads. Example: cached {A, B} and remote {B, C}
		// queue (B, cached B), then (C, null) below, and A is deleted as removed.
		cachedPanos.SelectMany(cachedPano => remotePanoFiles, (cachedPano, remotePano) => new { cachedPano, remotePano })
			.Where(a => a.cachedPano.ContentId == a.remotePano.ID)
			.Select(a => JaltaTec.Utilities.Tuple.New(a.remotePano, a.cachedPano))
			.ToList().ForEach(panoPair => panoPairQueue.Enqueue(panoPair));

		// Panos removed from cloud => delete from cache
		removedPanos = new List<RemotePanoramic>();
		foreach (GoogleDrive.File remotePano in remotePanoFiles)
		{
			// SingleOrDefault throws if two cached entries share this ContentId.
			RemotePanoramic cachedPano = cachedPanos.SingleOrDefault((pan) => { return pan.ContentId == remotePano.ID; });
			if (cachedPano == null)
			{
				panoPairQueue.Enqueue(JaltaTec.Utilities.Tuple.New(remotePano, (RemotePanoramic)null)); // 캐시에 없으면 다운로드
			}
		}
		foreach (RemotePanoramic cachedPano in cachedPanos)
		{
			// Detect which panos have been deleted
			GoogleDrive.File savedPano = remotePanoFiles.SingleOrDefault((pan) => { return pan.ID == cachedPano.ContentId; });
			if (savedPano == null)
			{
				removedPanos.Add(cachedPano);
			}
		}

		foreach(var p in removedPanos)
		{
			RemovePano(p);
		}
	}

	private void RemovePano(RemotePanoramic removedPano)
	{
		string fileName = System.IO.Path.Combine(outputDirectory, removedPano.Id);

		try
		{
			// The containment check keeps a stored name such as "../x" from deleting outside
			// outputDirectory; delete errors are swallowed.
			if (IsInsideOutputDirectory(fileName) && File.Exists(fileName))
			{
				File.Delete(fileName);
			}
		}
		catch (Exception)
		{

		}
	}

	private void LoadCachedPanoList()
	{
		if (Directory.Exists(outputDirectory))
		{
			bool listRead = false;
			try
			{
				// A missing or unreadable list file throws here and leaves listRead false;
				// cachedPanos then falls back to an empty list below if it was null.
				string json = File.ReadAllText(System.IO.Path.Combine(outputDirectory, cachedPanosJsonFileName));
				cachedPanos = JsonConvert.DeserializeObject<List<RemotePanoramic>>(json);
				listRead = true;
			}
			catch
			{
			}
			if (listRead)
				cachedPanos.RemoveAll((pano) => { return !File.Exists(System.IO.Path.Combine(outputDirectory, pano.Id)); });
		}
		if (cachedPanos == null)
		{
			cachedPanos = new List<RemotePanoramic>();
		}
	}

	private void DownloadPanos()
	{
		PreparePanoLists();
		DownloadNextPano();
	}

	private void DownloadPano(GoogleDrive.File file)
	{
		Coroutiner.RunCoroutine(DownloadPanoCoroutine(file));
	}

	private IEnumerator DownloadPanoCoroutine(GoogleDrive.File file)
	{
		var getFile = drive.DownloadFile(file);
		while (getFile.MoveNext()) yield return null;

		byte[] img = GoogleDrive.GetResult<byte[]>(getFile);

		if (img != null)
		{
			Action<JaltaTec.Pano.Pano> cb = (pano) =>
			{
				if (pano == null)
				{
					OnPanoDownloadFailed();
				}
				else
				{
					pano.Setup();
					pano.PanoSource = PanoSource.GoogleDrive;
					AddPanoToCache(pano, file);
					OnPanoDownloadSucceeded(pano);
				}
			};

			string targetPath = System.IO.Path.Combine(outputDirectory, file.Title);
			if (IsInsideOutputDirectory(targetPath) && TrySaveFile(img, targetPath))
			{
				GetPanoForDriveFile(file, cb);
			}
			else
			{
				OnPanoDownloadFailed();
			}
		}
		else
		{
			OnPanoDownloadFailed();
		}
	}

	private void AddPanoToCache(JaltaTec.Pano.Pano pano, GoogleDrive.File file)
	{
		// Id is the local file name and ContentId the drive ID; PreparePanoLists matches on
		// ContentId, while LoadPanoForRemote and RemovePano open Id.
		cachedPanos.Add(new RemotePanoramic()
		{
			Id = file.Title,
			ContentId = file.ID,
			Name = file.Title,
			Size = file.FileSize,
			ThumbnailId = pano.Thumbnail.Id,
			Type = pano.PanoType.ToString(),

                        Warps = pano.Warps == null ? new List<RemoteWarp>() : pano.Warps.ConvertAll(w => new RemoteWarp { DestinationId = w.DestinationId, Name = w.Name, Longitude = w.Longitude, Latitude = w.Latitude }),
                        InfoSpots = pano.InfoSpots == null ? new List<RemoteInfoSpot>() : pano.InfoSpots.ConvertAll(i => new RemoteInfoSpot { Title = i.Title, Description = i.Description, Longitude = i.Longitude, Latitude = i.Latitude }),
		});

		try
		{
			// The whole list is rewritten after every addition; a failed write is ignored, so the
			// entry then exists only in memory for this run.
			string json = JsonConvert.SerializeObject(cachedPanos);
			File.WriteAllText(System.IO.Path.Combine(outputDirectory, cachedPanosJsonFileName), json);
		}
		catch (Exception)
		{
		}
	}

	private void GetPanoForDriveFile(GoogleDrive.File file, Action<JaltaTec.Pano.Pano> callback)
	{
		string filePath = System.IO.Path.Combine(outputDirectory, file.Title);

		if (!IsInsideOutputDirectory(filePath) || !File.Exists(filePath))
			return;

		Picture pano360 = new Picture(filePath, FileSource.Local);
		JaltaTec.Pano.Pano pano = new JaltaTec.Pano.Pano(
		  id: file.ID,
		  name: file.Title,
		  panoType: PanoType.SphericalMonoStandard,
		  image: pano360);

		PanoThumbnailManager.CreateThumbnailAsync(pano, success =>
		{
			callback(success ? pano : null);
		});
	}

	private void OnPanoDownloadSucceeded(JaltaTec.Pano.Pano pano)
	{
		E_OnSingleContentLoaded?.Invoke(pano);
		// Success and failure both continue with DownloadNextPano, so queue items are handled one
		// after another.
		DownloadNextPano();
	}

	private void OnPanoDownloadFailed()
	{
		anyElementDownloadFailed = true;
		E_OnPanoDownloadFailed?.Invoke();
		DownloadNextPano();
	}

	private void DownloadNextPano()
	{
		if (panoPairQueue.Count > 0)
		{
			downloadCount++;
			var currentPanoPair = panoPairQueue.Dequeue();
			// A null Item2 means no cached entry, so the file is fetched; otherwise it is rebuilt
			// from disk synchronously, nesting the next step on the same call stack.
			if (currentPanoPair.Item2 == null)
				DownloadPano(currentPanoPair.Item1);
			else
			{
				var pano = LoadPanoForRemote(currentPanoPair.Item2);
				// When the cached load returns null, it counts as a failure and the queue moves on.
				if (pano != null)
					OnPanoDownloadSucceeded(pano);
				else
					OnPanoDownloadFailed();
			}
		}
		else
		{
			AllPanosDownloaded = !anyElementDownloadFailed;
			E_OnFinished();
		}
	}

	private bool IsInsideOutputDirectory(string path)
	{
		try
		{
			// The base is made absolute with exactly one trailing separator; an empty
			// outputDirectory means the current directory.
			string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(outputDirectory) ? "." : outputDirectory)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
				+ System.IO.Path.DirectorySeparatorChar;
			string fullPath = System.IO.Path.GetFullPath(path);
			// Ordinal, case-sensitive prefix test after resolving ".." segments. Example with base
			// "/data/panos/": "/data/panos/../x.jpg" resolves to "/data/x.jpg" and fails,
			// "/data/panosOld/a.jpg" fails because of the trailing separator, and the base
			// directory itself fails too.
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static bool TrySaveFile(byte[] bytes, string filePath)
	{
		try
		{
			DirectoryUtils.EnsureDirectoryExistance(System.IO.Path.GetDirectoryName(filePath));
			File.WriteAllBytes(filePath, bytes);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private JaltaTec.Pano.Pano LoadPanoForRemote(RemotePanoramic remotePano)
	{
		string filePath = System.IO.Path.Combine(outputDirectory, remotePano.Id);
		if (!IsInsideOutputDirectory(filePath) || !File.Exists(filePath))
		{
			return null;
		}

                // Warps and InfoSpots are converted with explicit casts from their stored forms;
                // entries written by AddPanoToCache always hold non-null lists.
                var warps = remotePano.Warps.ConvertAll(warp => (Warp)warp);
                var infoSpots = remotePano.InfoSpots.ConvertAll(infoSpot => (InfoSpot)infoSpot);
		PanoType panoType = PanoType.SphericalMonoStandard;

		List<Bgm> bgmPlayList = new List<Bgm>();
		if (remotePano.Bgm != null)
		{
			for (int i = 0; i < remotePano.Bgm.Count; i++)
			{
				RemoteBgm savedBgm = remotePano.Bgm[i];
				// Each background track is expected beside the image, named by its ContentId.
				Bgm addingBgm = new Bgm(savedBgm, System.IO.Path.Combine(outputDirectory, savedBgm.ContentId));
				bgmPlayList.Add(addingBgm);
			}
		}

		try
		{
			// Type was stored with PanoType.ToString(), so it parses back; an unknown or missing
			// name makes the entry fail to load.
			panoType = (PanoType)Enum.Parse(typeof(PanoType), remotePano.Type);
		}
		catch
		{
			return null;
		}
		var image = new Picture(filePath, FileSource.Local);
		var thumbnail = new Picture(System.IO.Path.Combine(Directories.THUMBNAILS, remotePano.ThumbnailId + ".jpg"), FileSource.Local);

		var pano = new JaltaTec.Pano.Pano(remotePano, false)
		{
			PanoType = panoType,
			Image = image,
			Warps = warps,
			InfoSpots = infoSpots,
			BgmPlaylist = bgmPlayList,
			Thumbnail = thumbnail
		};

		pano.Setup();
		pano.PanoSource = PanoSource.GoogleDrive;

		return pano;
	}
}
