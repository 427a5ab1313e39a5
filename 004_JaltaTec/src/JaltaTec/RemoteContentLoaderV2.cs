/*
 * Keeps a local mirror of remote galleries and projects in sync with the portal and downloads
 * their files in the background. Cached JSON on disk fills the in-memory caches first. A JSON sync
 * loop then fetches each refresh query, diffs the result against the caches and fills shared
 * queues. Separate thumbnail and content loops drain those queues, and each finished item is
 * pushed into the content manager's libraries. A gallery that is already shown while its files are
 * replaced keeps an "outdated" snapshot on disk until every new file has arrived. All state is
 * static and is shared by the three loops, which interleave only at their awaits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Networking;
using JaltaTec.Pano;
using JaltaTec.Settings;

namespace JaltaTec
{
	/// <summary>
	/// The loops are async void methods that poll shared collections. They rely on running on one
	/// synchronization context, since the queues and dictionaries are not locked.
	/// </summary>
	public static class RemoteContentLoaderV2
	{
		/// <summary>
		/// True from StartSync until an abort has waited for the loops to exit; StartSync uses it
		/// so that a second call does not start duplicate loops.
		/// </summary>
		public static bool SyncEnabled { get; private set; }

		/// <summary>
		/// Maps a gallery id to the last fully usable data for a gallery whose newer files are
		/// still downloading. While an id is here, OnGalleryDownloaded does not overwrite the
		/// cached entry with new data. The map is mirrored to outdatedGalleries.json after each
		/// change.
		/// </summary>
		public static Dictionary<string, RemoteGallery> outdatedGalleries = new Dictionary<string, RemoteGallery>();

		public static event Action E_OnFinished;
		public static event Action E_OnDownloadStarted;
		public static event Action<ViewableContent> E_OnSingleContentLoaded;

		public static bool IsDownloadingContent { get; private set; }
		public static bool InitDone { get; private set; }
		public static int RefreshQueriesCount => RefreshQueries.Count;
		/// <summary>
		/// Each loop sets its token source when it starts and nulls it on exit, so these flags read
		/// as "the loop is alive". AbortSync waits on the same fields.
		/// </summary>
		public static bool JsonSyncRunning => _syncCancellationTokenSource != null;
		public static bool ContentSyncRunning => _cotentDownloadCancellationTokenSource != null;

		/// <summary>
		/// A bit set of RemoteContentLoadingStatus values that are active at the same time; it is
		/// kept by OnDownloadStarted and OnDownloadFinished.
		/// </summary>
		public static RemoteContentLoadingStatus LoadingStatus { get; private set; }

		/// <summary>
		/// Set when a sync request reports status -1 and cleared by the next successful query.
		/// </summary>
		public static bool NoConnection { get; private set; } = false;
		/// <summary>
		/// Makes sure the network toast and the 2 second back-off happen only once; nothing in this
		/// class resets it.
		/// </summary>
		private static bool _notifiedAboutNetworkError = false;

		/// <summary>
		/// Time.time of the last "corrupted data" toast; 0 means none yet. It limits that toast to
		/// once every 15 seconds.
		/// </summary>
		private static float _lastCorruptedDataNotif = 0f;

		/// <summary>
		/// Unscaled time at which the current sync pass began, used to space out passes.
		/// </summary>
		private static float SyncLoopStartTime;
		/// <summary>
		/// Minimum seconds between the starts of two sync passes; a pass that takes 2 s waits about
		/// 3 s more.
		/// </summary>
		private static int MinSyncLoopInterval = 5;
		/// <summary>
		/// Seconds to wait before a failed query is retried in the same pass.
		/// </summary>
		private static int SyncQueryInterval = 1;

		/// <summary>
		/// Chooses between DownloadHelper and AWSDownloader for every file fetch. It is read from
		/// the dev settings in the static constructor.
		/// </summary>
		public static bool UseSystemDownloader = false;
		public static string RecentSyncQueryId = "None";

		/// <summary>
		/// One entry per JSON source to poll each pass; a null entry stands for the user's own
		/// galleries, which are stored as galleries.json.
		/// </summary>
		private static readonly List<GalleriesJsonQuery> RefreshQueries = new List<GalleriesJsonQuery>();
		/// <summary>
		/// Work list for the current pass, refilled from RefreshQueries at the start of each pass.
		/// Failed queries are appended to the end again.
		/// </summary>
		private static readonly Queue<GalleriesJsonQuery> SyncQueue = new Queue<GalleriesJsonQuery>();

		//Data used to quickly load toursheet without explicet expore e initalization
		private static readonly Dictionary<string, RemoteGallery> CachedGalleries = new Dictionary<string, RemoteGallery>();
		private static readonly Dictionary<string, RemoteProject> CachedProjects = new Dictionary<string, RemoteProject>();

		/// <summary>
		/// A gallery download held back while that gallery is selected. The content loop takes it
		/// before anything else once a different gallery is selected.
		/// </summary>
		private static KeyValuePair<string, GalleryUpdateInfo>? PostponedGalleryDownload = null;
		/// <summary>
		/// Ids waiting for content download, in order. GalleriesToDownload holds the newest update
		/// info per id, so a newer diff replaces the info without queueing the id twice.
		/// </summary>
		private static readonly Queue<string> GalleriesDownloadQueue = new Queue<string>();

		private static readonly Queue<string> ProjectsDownloadQueue = new Queue<string>();

		/// <summary>
		/// Pending update info keyed by id. The loops remove an entry when they dequeue its id, so
		/// a dequeued id without an entry is skipped.
		/// </summary>
		private static readonly Dictionary<string, GalleryUpdateInfo> GalleriesToDownload = new Dictionary<string, GalleryUpdateInfo>();
		private static readonly Dictionary<string, ProjectUpdateInfo> ProjectsToDownload = new Dictionary<string, ProjectUpdateInfo>();

		/// <summary>
		/// New or changed galleries pass through this thumbnail queue first; after its thumbnail,
		/// ThumbnailsDownloadLoop moves each gallery into the content queue.
		/// </summary>
		private static readonly Queue<string> ThumbnailsDownloadQueue = new Queue<string>();
		private static readonly Dictionary<string, GalleryUpdateInfo> ThumbnailsToDownload = new Dictionary<string, GalleryUpdateInfo>();

		/// <summary>
		/// Filled with every cached id at the start of a pass and thinned by SyncWithData. Whatever
		/// remains is deleted in OnSyncLoopFinished. A failed query clears it, so no content is
		/// removed after an incomplete pass.
		/// </summary>
		private static readonly HashSet<string> GalleriesToRemove = new HashSet<string>();
		private static readonly HashSet<string> ProjectsToRemove = new HashSet<string>();

		private static CancellationTokenSource _syncCancellationTokenSource;
		private static CancellationTokenSource _cotentDownloadCancellationTokenSource;

		/// <summary>
		/// Id of the gallery or project whose files are being downloaded, or empty. SyncWithData
		/// skips that id so the update info in use is not replaced.
		/// </summary>
		private static string _currentGalleryDownload;
		private static string _currentThumbnailDownload;
		/// <summary>
		/// True while the thumbnail loop works through its queue. JsonSyncLoop waits for it to turn
		/// false before it fills the queues again.
		/// </summary>
		private static bool _syncingThumbnails;

		/// <summary>
		/// Progress of the current file fetched through AWSDownloader; it is written by the
		/// download callbacks.
		/// </summary>
		public static FileDownloadProgress ContentFileDownloadProgress;
		public static int FilesToDownloadForCurrentGallery;
		public static int FileDownloadIndexForCurrentGallery;

		public static FileDownloadProgress ThumbnailFileDownloadProgress;

		/// <summary>
		/// Per-gallery depthmap settings loaded from depthOverride.json. They are applied to cached
		/// galleries in LoadCachedContent; null means no overrides file.
		/// </summary>
		public static List<DepthmapSettingsOverrideInfo> DepthmapSettingsOverrideInfos = null;
		
		/// <summary>
		/// Runs once, on first use of the class, so UseSystemDownloader starts from the dev
		/// settings but can still be changed later.
		/// </summary>
		static RemoteContentLoaderV2()
        {
			UseSystemDownloader = SettingsManager.CurrentDevSettings.UseSystemDownloader;
		}

		//Local json -> loader sync queue -> content download queue
		public static void LoadCachedData()
        {
			// Rebuilds RefreshQueries from the current launch mode and fills the caches from JSON
			// files saved on earlier runs. With a premium deep link each stacked query adds its
			// own file. A plain deep link uses only the active site. Otherwise galleries.json and
			// a null query are used. A non-premium deep link without an Id returns early, leaving
			// no refresh query and skipping the outdated snapshot.
			RefreshQueries.Clear();
			SyncQueue.Clear();

			if (DeepLink.IsSet)
			{
				//If the user has Premium then multiple sites can be opened as one in stacked deeplink, otherwise just the active site is opened
				if (DeepLink.UserInfo.IsPremium)
                {
					var queries = DeepLink.GetStackedQueries();
					foreach (var deeplinkQuery in queries)
					{
						if (deeplinkQuery != null && deeplinkQuery.Id != null)
						{
							var jsonFilename = deeplinkQuery.Id + ".json";
							LoadJsonFromPath(Directories.USER_GALLERIES + jsonFilename);
							RefreshQueries.Add(deeplinkQuery);
						}
					}
				} 
				else
                {
					var currentDeeplinkQuery = new GalleriesJsonQuery(DeepLink.AbsoluteUrl);
					if (currentDeeplinkQuery.Id == null)
						return;

					var jsonFilename = currentDeeplinkQuery.Id + ".json";

					LoadJsonFromPath(Directories.USER_GALLERIES + jsonFilename);
					RefreshQueries.Add(currentDeeplinkQuery);
				}
			}
			else
			{
				LoadJsonFromPath(Directories.USER_GALLERIES + "galleries.json");
				RefreshQueries.Add(null);
			}

			// Must run after the JSON loads, because only snapshots of galleries already in
			// CachedGalleries are kept.
			LoadOutdatedJsonFromPath(Directories.USER_GALLERIES + "outdatedGalleries.json");
		}

		/// <summary>
		/// Reads one saved RemoteData file and merges it into CachedGalleries and CachedProjects. A
		/// missing file is ignored. An exception stops the merge, so caches filled so far stay as
		/// they are.
		/// </summary>
		private static void LoadJsonFromPath(string jsonFilepath)
        {
			try
			{
				if (!File.Exists(jsonFilepath))
					return;
				
				var json = File.ReadAllText(jsonFilepath);
				var remoteData = JsonConvert.DeserializeObject<RemoteData>(json);
				var galleries = new List<RemoteGallery>();
				if (remoteData.Galleries != null)
					galleries.AddRange(remoteData.Galleries);
				if (remoteData.Projects != null)
				{
					List<RemoteProject> loadedProjects = new List<RemoteProject>();

					foreach (var p in remoteData.Projects)
                    {
						// Clears the top project's parent before setting parent ids on its
						// galleries, so a hierarchy read from file starts from a root.
						p.EmptyParentId();
						p.FillGalleriesParentID();
						galleries.AddRange(p.GetAllGalleriesInHierarchy());
						loadedProjects.AddRange(p.GetAllProjectsWithContentInHierarchy());
					}

					foreach (var p in loadedProjects)
					{
						CachedProjects[p.Id] = p;
					}	
				}
				// Invalid galleries are left out of the cache, so they never reach the library at
				// startup; a later entry with the same id replaces an earlier one.
				foreach (var remoteGallery in galleries)
				{
					if (!remoteGallery.isInvalid)
						CachedGalleries[remoteGallery.Id] = remoteGallery;
				}

			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// Loads the snapshots of galleries whose update was not finished, keeping only ids present
		/// in CachedGalleries. Each valid snapshot then replaces the cached entry, so at startup
		/// the library shows the last complete version and not the half-downloaded newer one.
		/// </summary>
		private static void LoadOutdatedJsonFromPath(string outdatedJsonFilePath)
        {
			try
			{
				if (!File.Exists(outdatedJsonFilePath))
					return;

				var json = File.ReadAllText(outdatedJsonFilePath);
				Dictionary<string, RemoteGallery> remoteData = JsonConvert.DeserializeObject<Dictionary<string, RemoteGallery>>(json);

				foreach (var outdatedGallery in remoteData)
                {
					if (CachedGalleries.ContainsKey(outdatedGallery.Key))
					{
						if (outdatedGalleries.ContainsKey(outdatedGallery.Key))
							outdatedGalleries[outdatedGallery.Key] = outdatedGallery.Value;
						else
							outdatedGalleries.Add(outdatedGallery.Key, outdatedGallery.Value);
					}
				}

				foreach (var remoteGallery in outdatedGalleries)
				{
					if (!remoteGallery.Value.isInvalid)
						CachedGalleries[remoteGallery.Key] = remoteGallery.Value;
				}
			}
			catch (Exception e)
			{
				
			}
		}

		/// <summary>
		/// Pushes everything in the caches into the content manager, projects first so their
		/// galleries can be linked to them. ToList takes a copy because OnGalleryDownloaded and
		/// OnProjectDownloaded write back into these dictionaries while they run.
		/// </summary>
		public static void LoadCachedContent(string cachedContentPath)
        {
			foreach (var project in CachedProjects.Values.ToList())
			{
				var ccComplete = project.CheckFilesAvailability();
				OnProjectDownloaded(project, ccComplete);
			}

			foreach (var remoteGallery in CachedGalleries.Values.ToList())
			{
				try
				{
					if (DepthmapSettingsOverrideInfos != null)
                    {
						// List.FindAll never returns null, so a gallery without overrides gets an
						// empty list; the null check does not filter anything.
						var settingsOverride = DepthmapSettingsOverrideInfos.FindAll(o => o.galleryId.Equals(remoteGallery.Id));
						if (settingsOverride != null)
							remoteGallery.ApplyDepthmapSettingsOverride(settingsOverride);
					}
					// The gallery is marked as complete only if this check finds its local files;
					// otherwise it is loaded as not fully downloaded.
					var res = remoteGallery.CheckGalleryLocalContentAvailability(cachedContentPath);
					OnGalleryDownloaded(remoteGallery, res);
				}
				catch (Exception e)
				{
					//lets prevent error to load broken gallery data. Probably should clear it if there is to show noting in library
				}

			}
		}

		/// <summary>
		/// Replaces DepthmapSettingsOverrideInfos with the file's contents; a missing file keeps
		/// the current value.
		/// </summary>
		public static void LoadDepthmapSettingsOverride()
        {
			var overridePath = Directories.USER_GALLERIES + "depthOverride.json";
			if (!File.Exists(overridePath))
				return;

			DepthmapSettingsOverrideInfos = JsonConvert.DeserializeObject<List<DepthmapSettingsOverrideInfo>>(File.ReadAllText(overridePath));
		}
		/// <summary>
		/// Persists the overrides, or removes the file when the list is null or empty. File.Delete
		/// does nothing when the file is missing.
		/// </summary>
		public static void SaveDepthmapDettingsOverride()
        {
			var overridePath = Directories.USER_GALLERIES + "depthOverride.json";
			if (DepthmapSettingsOverrideInfos != null && DepthmapSettingsOverrideInfos.Count > 0)
            {
				var json = JsonConvert.SerializeObject(DepthmapSettingsOverrideInfos);
				File.WriteAllText(overridePath, json);
			}
            else
            {
				File.Delete(overridePath);
            }
		}
		/// <summary>
		/// Once set by DisableSync, StartSync refuses to run; no method in this class clears it.
		/// </summary>
		private static bool SyncDisabled = false;
		private static bool syncQueryInProgress = false;
		public static bool BackgroundDownloadWasStarted;

		//Sequence of sync directly used by RemoteContentLoaderV2
		public static void DisableSync()
        {
			// Blocks further StartSync calls and then cancels both loops without waiting for them.
			SyncDisabled = true;
			AbortSync();
		}
		
		/// <summary>
		/// Starts the three loops in this order on purpose: ContentDownloadLoop creates the content
		/// token source before its first await, and ThumbnailsDownloadLoop returns at once if that
		/// source is null.
		/// </summary>
		public static void StartSync()
		{
			if (SyncDisabled)
			{
				Debug.Log("[RemoteContentLoader] Sync is disabled");
				return;
			}

			if (SyncEnabled)
				return;

			SyncEnabled = true;
			JsonSyncLoop();
			ContentDownloadLoop();
			ThumbnailsDownloadLoop();
		}

		/// <summary>
		/// Fire-and-forget wrapper; onAborted runs once the loops have actually exited.
		/// </summary>
		public static async void AbortSync(Action onAborted = null, bool continueOnRestart = false)
		{
			await AbortSyncAwaitable(onAborted, continueOnRestart);
		}

		/// <summary>
		/// Stops both the JSON sync and the content download.
		/// </summary>
		public static Task AbortSyncAwaitable(Action onAborted = null, bool continueOnRestart = false)
        {
			return AbortSync(true, onAborted, continueOnRestart);
		}
		/// <summary>
		/// Cancels the requested loops, then yields until each loop has nulled its token source on
		/// its way out. Only then is SyncEnabled cleared and onAborted called, so a StartSync made
		/// from the callback finds no loop still running. With stopContentDownload false, downloads
		/// already queued keep going. continueOnRestart is not read here.
		/// </summary>
		public static async Task AbortSync(bool stopContentDownload, Action onAborted = null, bool continueOnRestart = false)
		{
			_syncCancellationTokenSource?.Cancel();
			if (stopContentDownload)
				_cotentDownloadCancellationTokenSource?.Cancel();

			while (_syncCancellationTokenSource != null || (stopContentDownload && _cotentDownloadCancellationTokenSource != null))
			{
				await Task.Yield();
			}

			SyncEnabled = false;

			onAborted?.Invoke();
		}

		/// <summary>
		/// Takes galleries from the thumbnail queue one at a time. It fetches the thumbnail only
		/// when a request exists and then hands the same update info to the content queue. It
		/// shares the content loop's token, so aborting downloads stops it as well.
		/// </summary>
		static async void ThumbnailsDownloadLoop()
		{
			if (_cotentDownloadCancellationTokenSource == null)
				return;
			var cancellationToken = _cotentDownloadCancellationTokenSource.Token;

			try
			{
				while (true)
				{
					cancellationToken.ThrowIfCancellationRequested();
					if (ThumbnailsDownloadQueue.Count > 0)
					{
						_syncingThumbnails = true;
						OnDownloadStarted(RemoteContentLoadingStatus.ThumbnailsDownload);
						var galleryId = ThumbnailsDownloadQueue.Dequeue();
						_currentThumbnailDownload = galleryId;

						// Each queued id has a matching ThumbnailsToDownload entry, because
						// SyncWithData writes the entry whenever it enqueues the id.
						var updateInfo = ThumbnailsToDownload[galleryId];
						ThumbnailsToDownload.Remove(galleryId);

						if (updateInfo.ThumbnailDownloadRequest != null)
						{
							await DownloadGallery(updateInfo, true, cancellationToken);
						}

						updateInfo.ThumbnailDownloadRequest = null;
						_currentThumbnailDownload = "";

						// The id may already be waiting in the content queue from an earlier pass.
						// In that case only the dictionary entry is refreshed, so the gallery is
						// downloaded once with the newest info.
						if (!GalleriesDownloadQueue.Contains(galleryId))
						{
							GalleriesDownloadQueue.Enqueue(galleryId);
						}
						GalleriesToDownload[galleryId] = updateInfo;
					}
					else
					{
						_syncingThumbnails = false;
						OnDownloadFinished(RemoteContentLoadingStatus.ThumbnailsDownload);
						// Polls every 100 ms; cancellation makes Task.Delay throw, which ends the
						// loop through the OperationCanceledException handler.
						while (ThumbnailsDownloadQueue.Count <= 0)
						{
							await Task.Delay(100, cancellationToken);
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				return;
			}
			finally
			{
				_syncingThumbnails = false;
			}
		}
		
		/// <summary>
		/// Runs sync passes until SyncEnabled turns false or the token is cancelled. Each pass
		/// marks every cached id for removal, runs every refresh query, deletes whatever no query
		/// returned, and then waits so passes start at least MinSyncLoopInterval seconds apart.
		/// </summary>
		public static async void JsonSyncLoop()
		{
			if (_syncCancellationTokenSource != null)
				return;

			_syncCancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = _syncCancellationTokenSource.Token;
			
			while(SyncEnabled)
			{
				// Resetting the removal sets at the start of each pass means an id only survives
				// if some query in this pass reports it.
				SyncQueue.Clear();
				GalleriesToRemove.Clear();
				ProjectsToRemove.Clear();

				SyncLoopStartTime = Time.unscaledTime;

				foreach (var g in CachedGalleries)
				{
					GalleriesToRemove.Add(g.Key);
				}

				foreach (var p in CachedProjects)
				{
					ProjectsToRemove.Add(p.Key);
				}

				foreach (var refreshQuery in RefreshQueries)
				{
					SyncQueue.Enqueue(refreshQuery);
				}

				try
				{
					//make sure that thunmbanails download queue has been cleared before allowing to fill it again
					while (_syncingThumbnails)
						await Task.Delay(100,  cancellationToken);
					
					while (SyncQueue.Count > 0)
					{
						cancellationToken.ThrowIfCancellationRequested();
						await SyncQuery(SyncQueue.Dequeue(), cancellationToken);
					}


					// Reached only if every query finished. A cancellation skips it, so no content
					// is deleted when the pass is interrupted.
					OnSyncLoopFinished();

					var timeFromLastSyncStart = Time.unscaledTime - SyncLoopStartTime;
					while (timeFromLastSyncStart < MinSyncLoopInterval)
					{
						timeFromLastSyncStart = Time.unscaledTime - SyncLoopStartTime;
						await Task.Delay(100, cancellationToken);
					}
				}
				catch (OperationCanceledException e)
				{
					// Clearing the field here is what lets AbortSync stop waiting.
					_syncCancellationTokenSource = null;
					break;
				}
				catch (Exception e)
				{
					KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Error during sync loop: {e.Message}"));
				}
			}
			_syncCancellationTokenSource = null;
		}

		
		/// <summary>
		/// Fetches one query's JSON, parses it on the parser thread, saves it to disk, and diffs it
		/// into the queues through SyncWithData. A null query means the user's own galleries, read
		/// from galleries.json with "UserGalleries" as its display id. The handlers decide whether
		/// a failure drops the query, retries it in the same pass, or just skips deletions for this
		/// pass.
		/// </summary>
		private static async Task SyncQuery(GalleriesJsonQuery query, CancellationToken cancellationToken)
		{
			syncQueryInProgress = true;

			RecentSyncQueryId = query?.Id ?? "UserGalleries";

			var jsonOutputFilename = $"{query?.Id ?? "galleries"}.json";
			var jsonOutputPath = Directories.USER_GALLERIES + jsonOutputFilename;

			if (!Directory.Exists(Directories.USER_GALLERIES))
			{
				Directory.CreateDirectory(Directories.USER_GALLERIES);
			}

			string json = "";
			try
			{
				cancellationToken.ThrowIfCancellationRequested();

				// A query Id that resolves outside the galleries folder gets no request and is
				// dropped from later passes.
				if (!IsInsideUserGalleries(jsonOutputPath))
				{
					RefreshQueries.Remove(query);
					return;
				}

				json = await PortalAPI.GetGalleriesJSON(query, cancellationToken);

				GalleryJsonParserThread.Instance.SetJsonString(json);
				var jsonParseTimer = Time.time;
				GalleryJsonParserThread.Instance.ParseJson();
				// The parser runs on its own thread, so this polls every 10 ms until it finishes
				// and then rethrows any parse error here, where the JSON handlers below catch it.
				while (GalleryJsonParserThread.Instance.ThreadInProgress)
				{
					await Task.Delay(10);
				}
				
				if (GalleryJsonParserThread.Instance.ParseError != null)
					throw GalleryJsonParserThread.Instance.ParseError;
				var remoteData = GalleryJsonParserThread.Instance.resultRemoteData;
				
				// The file is written only after a successful parse, so a bad response never
				// replaces the last good copy on disk.
				File.WriteAllText(jsonOutputPath, json);
				SyncWithData(remoteData, out bool _);

				if (DeepLink.IsSet)
				{
					//If the synced json is from the active viewer site save it path in DeepLink
					if (query?.FullQuery == new GalleriesJsonQuery(DeepLink.AbsoluteUrl).FullQuery)
					{
						var directory = Path.GetDirectoryName(DeepLink.TempJsonPath);
						if (!Directory.Exists(directory))
						{	
							Directory.CreateDirectory(directory);
						}
						
						File.Copy(jsonOutputPath, DeepLink.TempJsonPath, true);
					}
				}

				NoConnection = false;
			}
			//When the code fails on server
			catch (HttpResponseException e)
			{
				// A 4xx answer means the content is gone or refused. The query is dropped and its
				// JSON deleted. For a deep link only that gallery's folder is removed; otherwise
				// the whole galleries folder is deleted. The return skips the retry, so the pass
				// goes on with the next query.
				if (e.StatusCode >= 400 && e.StatusCode < 500)
				{
					RefreshQueries.Remove(query);		//Remove this query making updates useless

					//Remove and chache files beloning to this project/gallery
					File.Delete(jsonOutputPath);

					if (DeepLink.IsSet)
                    {
						if (query?.Id != null)
						{
							var directory = Directories.USER_GALLERIES + query.GalleryId;
							if (!StringExtensions.IsNullOrEmpty(query.GalleryId) && IsInsideUserGalleries(directory) && Directory.Exists(directory))
							{
								Directory.Delete(directory, true);
							}
						}
					}
					else
                    {
						Directory.Delete(Directories.USER_GALLERIES, true);
					}

					KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"StatusCode - " + e.StatusCode + ". Failed to download content for query: " + query?.ToString() + " due to " + e.Message));

					return;
				}
				else if (e.StatusCode == -1)
				{
					NoConnection = true;
					GalleriesToRemove.Clear();
					ProjectsToRemove.Clear();
					
					if (!_notifiedAboutNetworkError)
					{
						GlobalToastPoster.Post("Failed to synchronize content. Please check your network connection");
						_notifiedAboutNetworkError = true;
						//delay sync loop after error(when not connected to network) to minimize load on server
						await Task.Delay(2000, cancellationToken);
					}

				}
				else
				{
					GalleriesToRemove.Clear();
					ProjectsToRemove.Clear();
				}
			}
			catch (OperationCanceledException e)
			{
				// Rethrown so the general handler below does not treat cancellation as a failure
				// and re-queue the query.
				throw;
			}
			catch (WebException e)
			{
				// Network-level failures are re-queued so the same pass retries the query, after a pause.
				SyncQueue.Enqueue(query);
				await Task.Delay(SyncQueryInterval * 1000, cancellationToken);
			}
			catch (Exception e) when(e is Meta.WitAi.Json.JSONParseException || e is JsonSerializationException || e is JsonException)
			{
				File.WriteAllText(Directories.USER_GALLERIES + "corrupted.json", json);
				KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Gallery [{RecentSyncQueryId}] json parse error: {e.Message}"));
				RefreshQueries.Remove(query);

				// Example: toasts at Time.time 3 and 10 show only the first; one at 19 shows
				// again, because 19 − 3 > 15.
				if (_lastCorruptedDataNotif == 0f || Time.time - _lastCorruptedDataNotif > 15f)
				{
					_lastCorruptedDataNotif = Time.time;
					GlobalToastPoster.Post("Corrupted gallery data. Please contact support.", 8f);
				}
			}
			catch (Exception e)
			{
				KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Gallery [{RecentSyncQueryId}] sync query error: {e.Message}"));
				SyncQueue.Enqueue(query);
				await Task.Delay(SyncQueryInterval * 1000, cancellationToken);
			}
			finally
			{
				// Runs on every outcome, so the HUD is unlocked after the first query even if it
				// failed.
				InitDone = true;
				syncQueryInProgress = false;
				HUDController.Instance.UnlockContentSyncWasInit();
			}
		}

		/// <summary>
		/// Diffs freshly fetched data against the caches. Missing projects' custom files go to the
		/// project queue. New galleries and galleries with a new thumbnail go to the thumbnail
		/// queue. Galleries with other file changes go straight to the content queue. Every id seen
		/// is taken off the removal sets. hasGalleriesToUpdate reports whether anything may change,
		/// but callers here ignore it. The outdated snapshot file is rewritten at the end.
		/// </summary>
		private static void SyncWithData(RemoteData remoteData, out bool hasGalleriesToUpdate)
		{
			List<RemoteGallery> newGalleriesData = new List<RemoteGallery>();
			List<RemoteProject> newProjectsData = new List<RemoteProject>();

			hasGalleriesToUpdate = false;
			if (remoteData.Galleries != null)
				newGalleriesData.AddRange(remoteData.Galleries);

			if (remoteData.Projects != null)
			{
				foreach (var project in remoteData.Projects)
				{
					project.EmptyParentId();
					project.FillGalleriesParentID();
					newProjectsData.AddRange(project.GetAllProjectsWithContentInHierarchy());
					newGalleriesData.AddRange(project.GetAllGalleriesInHierarchy());
				}
			}

			// User info is taken from the response only for a logged-in user, or for a deep link
			// whose owner public id matches the one in the response, so another account's data
			// does not overwrite it.
			if (UserInfo.HasInstance && (UserInfo.Instance.Source == UserInfo.UserInfoSource.Login || (UserInfo.Instance.Source == UserInfo.UserInfoSource.Deeplink && remoteData.UserInfo != null && DeepLink.UserInfo.PublicId == remoteData.UserInfo.PublicId)))
            {
				var customSettingsReceived = UserInfo.HasInstance && UserInfo.Instance.Source == UserInfo.UserInfoSource.Deeplink ? remoteData.GetDlinkCustomSettings() : null;
				UserInfo.Instance.UpdateWith(remoteData.UserInfo, customSettingsReceived);
			}

			foreach (var remoteProject in newProjectsData)
			{
				hasGalleriesToUpdate = true;
				ProjectsToRemove.Remove(remoteProject.Id);
				// A project whose files are being fetched keeps its current update info; the next
				// pass sees it again.
				if (_currentGalleryDownload == remoteProject.Id)
				{
					continue;
				}

				if (!remoteProject.CustomSettings.IsNull())
				{
					if (CachedProjects.TryGetValue(remoteProject.Id, out var cachedProject))
					{
						// Custom content is fetched again only when the timestamp differs or the
						// cached project had no custom settings.
						if (cachedProject.CustomSettings == null || cachedProject.CustomSettings.Timestamp != remoteProject.CustomSettings.Timestamp)
						{
							hasGalleriesToUpdate = true;

							var updateInfo = cachedProject.UpdateWith(remoteProject.CustomSettings, Directories.USER_GALLERIES);

							if (updateInfo.FilesMissing.Count > 0)
							{
                                if (!ProjectsDownloadQueue.Contains(remoteProject.Id))
                                {
                                    ProjectsDownloadQueue.Enqueue(remoteProject.Id);
                                }
                                if (ProjectsToDownload.ContainsKey(remoteProject.Id))
                                {
                                    ProjectsToDownload[remoteProject.Id] = updateInfo;
                                }
                                else
                                {
                                    ProjectsToDownload.Add(remoteProject.Id, updateInfo);
                                }
                                OnProjectDownloaded(remoteProject, false);
							}
							else
							{
								OnProjectDownloaded(remoteProject, true);
							}
						}
					} 
					else
					{
						var updateInfo = remoteProject.GetDownloadList(Directories.USER_GALLERIES);

						if (updateInfo.FilesMissing.Count > 0)
						{
							if (!ProjectsDownloadQueue.Contains(remoteProject.Id))
							{
								ProjectsDownloadQueue.Enqueue(remoteProject.Id);
							}

							if (ProjectsToDownload.ContainsKey(remoteProject.Id))
							{
								ProjectsToDownload[remoteProject.Id] = updateInfo;
							}
							else
							{
								ProjectsToDownload.Add(remoteProject.Id, updateInfo);
							}
							OnProjectDownloaded(remoteProject, false);
						}
                        else
                        {
							OnProjectDownloaded(remoteProject, true);
						}
					}
				} else
                {
					// The remote project has no custom settings any more, so the custom files of
					// the cached copy are deleted.
					if (CachedProjects.TryGetValue(remoteProject.Id, out var cachedProject))
					{
						if (cachedProject.CustomSettings != null)
							cachedProject.RemoveCustomContentFiles();
					}

					OnProjectDownloaded(remoteProject, true);
				}
			}

			foreach (var remoteGallery in newGalleriesData)
			{
				GalleriesToRemove.Remove(remoteGallery.Id);

				//prevent gallery data from being updated until new data was fetched(Full gallery data query will come after get parameter is updated)
				//depthmap overrides do need it so thay does not neet to check if the depthmap is an overide
				if (remoteGallery.isInvalid || remoteGallery.Id.Equals(_currentGalleryDownload) || remoteGallery.Id.Equals(_currentThumbnailDownload))
				{
					continue;
				}
				
				// Taken before this gallery is queued below, so it reflects only work left from
				// earlier passes.
				var isAlreadyPreparedToDownload = ThumbnailsToDownload.ContainsKey(remoteGallery.Id) || GalleriesToDownload.ContainsKey(remoteGallery.Id);

				if (CachedGalleries.TryGetValue(remoteGallery.Id, out var cachedGallery))
				{
					var gallery = ContentManager.Instance.GalleryLibrary?.Get(remoteGallery.Id);
					if (gallery != null && gallery.DownloadStatus == DownloadStatus.Downloaded)
                    {
						// Same timestamp on a downloaded gallery means nothing changed; any
						// leftover snapshot for it is stale and is dropped.
						if (gallery.Timestamp == remoteGallery.Timestamp)
						{
							if (outdatedGalleries.ContainsKey(gallery.Id))
							{
								outdatedGalleries.Remove(gallery.Id);
								SaveOutdatedJson();
							}
							continue;
						}
						hasGalleriesToUpdate = true;
					} else
                    {
						hasGalleriesToUpdate = true;
					}

		
					// While a snapshot exists, the gallery's earlier update info stays in the
					// queues and no new diff is made until that download ends.
					if (gallery?.Id != null && outdatedGalleries.ContainsKey(gallery.Id))
						continue;
					
					var updateInfo = cachedGallery.UpdateWith(remoteGallery, Directories.USER_GALLERIES);
					var updateRequired = updateInfo.FilesMissing.Count > 0 || updateInfo.FilesToUpdate.Count > 0 || updateInfo.ThumbnailDownloadRequest != null;
					var prepareForDownload = false;
					
					// A new thumbnail deletes the old file at once and routes the gallery through
					// the thumbnail queue. prepareForDownload then stops a second enqueue into the
					// content queue, since the thumbnail loop adds it there afterwards.
					if (updateInfo.ThumbnailDownloadRequest != null)
					{
						if (_currentThumbnailDownload == remoteGallery.Id)
							continue;

						if (File.Exists(updateInfo.ThumbnailDownloadRequest.OutputPath))
						{
							File.Delete(updateInfo.ThumbnailDownloadRequest.OutputPath);
						}
						
						if (!ThumbnailsToDownload.ContainsKey(remoteGallery.Id))
						{
							prepareForDownload = true;
							ThumbnailsDownloadQueue.Enqueue(remoteGallery.Id);
						}
						ThumbnailsToDownload[remoteGallery.Id] = updateInfo;
					} 
					
					// With no files to fetch, the gallery is shown as complete at once and files
					// that the new data no longer uses are deleted.
					if (updateInfo.FilesMissing.Count < 1 && updateInfo.FilesToUpdate.Count < 1)
					{
						OnGalleryDownloaded(remoteGallery, true);

						if (updateInfo.FilesToRemove.Count > 0)
						{
							if (updateInfo.FilesToRemove is not null)
							{
								foreach (var filepath in updateInfo.FilesToRemove)
								{
									RemoveFileIfPossible(filepath.contentID);
								}
							}
						}
					} 
					else if (gallery != null && gallery.DownloadStatus == DownloadStatus.Downloaded)
					{
						if (!outdatedGalleries.ContainsKey(gallery.Id))
							outdatedGalleries.Add(gallery.Id, cachedGallery);
					}

					if (updateRequired)
					{
						if (!isAlreadyPreparedToDownload && !prepareForDownload)
						{	
							GalleriesDownloadQueue.Enqueue(remoteGallery.Id);
						}
						GalleriesToDownload[remoteGallery.Id] = updateInfo;
					}
				}
				else
				{
					hasGalleriesToUpdate = true;
					var updateInfo = remoteGallery.GetDownloadList(Directories.USER_GALLERIES);

					if (isAlreadyPreparedToDownload)
					{
						if (!ThumbnailsToDownload.ContainsKey(remoteGallery.Id) && _currentThumbnailDownload != remoteGallery.Id)
						{
							ThumbnailsDownloadQueue.Enqueue(remoteGallery.Id);
						}
                        ThumbnailsToDownload[remoteGallery.Id] = updateInfo;
                    }
                    else
                    {
						ThumbnailsToDownload[remoteGallery.Id] = updateInfo;
						ThumbnailsDownloadQueue.Enqueue(remoteGallery.Id);
					}
				}
			}

			if (GalleriesToRemove.Count > 0)
			{
				hasGalleriesToUpdate = true;
			}

			// The snapshot map may have changed above, so its file is rewritten, or deleted when
			// the map is empty.
			string outdatedGalleriesJsonPath = Directories.USER_GALLERIES + "outdatedGalleries.json";

			if (outdatedGalleries.Count > 0)
			{
				string outDatedJson = JsonConvert.SerializeObject(outdatedGalleries);
				File.WriteAllText(Directories.USER_GALLERIES + "outdatedGalleries.json", outDatedJson);
			}
			else
			{
				if (File.Exists(outdatedGalleriesJsonPath))
					File.Delete(outdatedGalleriesJsonPath);
			}

		}

		/// <summary>
		/// Downloads one item at a time, in this priority: a postponed gallery once it is no longer
		/// selected, then queued projects, then queued galleries. When nothing is queued it reports
		/// ContentDownload as finished and polls every 100 ms. Any exception other than
		/// cancellation ends the loop after logging. The finally block nulls the token source so
		/// AbortSync and a later StartSync can proceed.
		/// </summary>
		private static async void ContentDownloadLoop()
		{
			Debug.Log("[RemoteContentLoader] Content download loop called");
			if (_cotentDownloadCancellationTokenSource != null)
				return;

			_cotentDownloadCancellationTokenSource = new CancellationTokenSource();
			try
			{
				
				while (true)
				{
					GalleryUpdateInfo updateInfo = null;
					ProjectUpdateInfo projectUpdateInfo = null;

					//allow to postpone gallery content download until new
					if (!(PostponedGalleryDownload?.Key.IsNullOrEmpty() ?? true))
                    {
						if (PostponedGalleryDownload?.Key != ContentManager.Instance.SelectedGallery?.Id)
                        {
							updateInfo = PostponedGalleryDownload?.Value;
							PostponedGalleryDownload = null;
						}
					}


					// A project is taken only when no postponed gallery was picked; otherwise the
					// else branch downloads that gallery.
					if (updateInfo == null && ProjectsDownloadQueue.Count > 0)
                    {
						var projectId = ProjectsDownloadQueue.Dequeue();
						if (ProjectsToDownload.TryGetValue(projectId, out projectUpdateInfo))
						{
							ProjectsToDownload.Remove(projectId);
						}

						if (projectUpdateInfo != null)
						{
							OnDownloadStarted(RemoteContentLoadingStatus.ContentDownload);
							await DownloadProjectCustomContent(projectUpdateInfo, projectId, _cotentDownloadCancellationTokenSource.Token);
						}
					}
					else
                    {
						if (updateInfo == null && GalleriesDownloadQueue.Count > 0)
						{
							var galleryId = GalleriesDownloadQueue.Dequeue();
							if (GalleriesToDownload.TryGetValue(galleryId, out updateInfo))
							{
								GalleriesToDownload.Remove(galleryId);
							}
						}

						if (updateInfo == null)
						{
							OnDownloadFinished(RemoteContentLoadingStatus.ContentDownload);
							// Waits until a gallery or project is queued or the wait is
							// cancelled.
							while (GalleriesDownloadQueue.Count == 0 && ProjectsDownloadQueue.Count == 0)
							{
								await Task.Delay(100, _cotentDownloadCancellationTokenSource.Token);
							}
						}
						else
						{
							OnDownloadStarted(RemoteContentLoadingStatus.ContentDownload);

							// Marks the gallery as busy so SyncWithData and the thumbnail loop
							// leave its entries alone during the download.
							_currentGalleryDownload = updateInfo.NewGalleryData.Id;
							await DownloadGallery(updateInfo, false, _cotentDownloadCancellationTokenSource.Token);
							_currentGalleryDownload = "";
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				return;
			}

			catch (Exception e)
			{
				KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Error during content download: {e.Message}"));
				return;
			}
			finally
			{
				_cotentDownloadCancellationTokenSource = null;
				if (IsDownloadingContent)
				{
					OnDownloadFinished(RemoteContentLoadingStatus.ContentDownload);
				}
			}
		}


		/// <summary>
		/// Fetches either only the thumbnail or all missing and changed files of one gallery, then
		/// reports the result to the library. When the gallery has a snapshot, each downloaded file
		/// is merged into that snapshot and shown at once, and the snapshot is saved after every
		/// file, so an interrupted update can resume from what was already merged. An HTTP error
		/// stops the download quietly, and the gallery waits for a later sync to queue it again.
		/// </summary>
		private static async Task DownloadGallery(GalleryUpdateInfo updateInfo, bool thumbnailOnly, CancellationToken cancellationToken)
		{
			RemoteGallery outdatedGallery = null;

			//Don't the update count when only thumbnail is downloaded
			if (!thumbnailOnly)
			{
				// A gallery whose thumbnail is still being fetched is skipped; nothing re-queues
				// it here, so it waits for the next diff.
				if (_currentThumbnailDownload == updateInfo.NewGalleryData.Id)
					return;

				// Example: 3 missing and 2 changed files give a total of 5; the index counts up to
				// 5 as each file starts.
				FilesToDownloadForCurrentGallery = updateInfo.FilesMissing.Count + updateInfo.FilesToUpdate.Count;
				FileDownloadIndexForCurrentGallery = 0;

				if (outdatedGalleries.ContainsKey(updateInfo.NewGalleryData.Id))
				{
					outdatedGallery = outdatedGalleries[updateInfo.NewGalleryData.Id];
				}
			}

			try
			{
				cancellationToken.ThrowIfCancellationRequested();


				// Any old thumbnail is deleted and its folder is created before the fetch, so the
				// downloader writes a fresh file.
				if (thumbnailOnly && updateInfo.ThumbnailDownloadRequest != null)
				{
					if (File.Exists(updateInfo.ThumbnailDownloadRequest.OutputPath))
					{
						File.Delete(updateInfo.ThumbnailDownloadRequest.OutputPath);
					}

					var thumbnailDirPath = Path.GetDirectoryName(updateInfo.ThumbnailDownloadRequest.OutputPath);
					if (!Directory.Exists(thumbnailDirPath))
					{
						Directory.CreateDirectory(thumbnailDirPath);
					}

					if (UseSystemDownloader)
					{
						await DownloadHelper.WaitForDownloaded(updateInfo.ThumbnailDownloadRequest.Url, updateInfo.ThumbnailDownloadRequest.OutputPath, "thumbnail-" + updateInfo.NewGalleryData.Name, cancellationToken);
						await new WaitForSeconds(0.1f);
					}
					else
                    {
						await AWSDownloader.DownloadFile(updateInfo.ThumbnailDownloadRequest, cancellationToken);
					}

				}
				
				if (!thumbnailOnly)
				{
					foreach (var filepath in updateInfo.FilesMissing)
					{
						cancellationToken.ThrowIfCancellationRequested();

						FileDownloadIndexForCurrentGallery++;

						if (File.Exists(filepath.Value.OutputPath))
						{
							File.Delete(filepath.Value.OutputPath);
						}

						if (UseSystemDownloader)
						{
							await DownloadHelper.WaitForDownloaded(filepath.Value.Url, filepath.Value.OutputPath, "Gallery files", cancellationToken);
						}
						else
						{
							await AWSDownloader.DownloadFile(filepath.Value, cancellationToken, p => ContentFileDownloadProgress = p);
						}

						// ContentType is compared by order: Camera entries carry depthmaps, values
						// above Camera are custom content, and values below are ordinary remote
						// elements; each kind is merged into the snapshot through its own update
						// call.
						if (outdatedGallery != null)
						{
							if (filepath.Key.contentType == ContentType.Camera)
							{
								var updatedContent = updateInfo.NewGalleryData.GetDepthmapContent(filepath.Key.panoID);

								if (outdatedGallery != null)
								{
									outdatedGallery.UpdateDepthmap(filepath.Key, updatedContent);
									outdatedGalleries[outdatedGallery.Id] = outdatedGallery;
								}
								OnGalleryPartialyDownloaded(outdatedGallery);
							}
							else if (filepath.Key.contentType > ContentType.Camera)
							{
								var updatedContent = updateInfo.NewGalleryData.GetCustomContentInfo(filepath.Key);
								outdatedGallery.UpdateSingleCustomElement(filepath.Key, updatedContent);
								outdatedGalleries[outdatedGallery.Id] = outdatedGallery;
								OnGalleryPartialyDownloaded(outdatedGallery);
							}
							else
							{
								var updatedContent = updateInfo.NewGalleryData.GetRemoteElement(filepath.Key);
								outdatedGallery.UpdateSingleElement(filepath.Key, updatedContent);
								outdatedGalleries[outdatedGallery.Id] = outdatedGallery;
								OnGalleryPartialyDownloaded(outdatedGallery);
							}

							SaveOutdatedJson();
						}
					}
					foreach (var filepath in updateInfo.FilesToUpdate)
					{
						cancellationToken.ThrowIfCancellationRequested();

						FileDownloadIndexForCurrentGallery++;

						if (File.Exists(filepath.Value.OutputPath))
						{
							File.Delete(filepath.Value.OutputPath);
						}

						if (UseSystemDownloader)
						{
							await DownloadHelper.WaitForDownloaded(filepath.Value.Url, filepath.Value.OutputPath, "Gallery files", cancellationToken);
						}
						else
						{
							await AWSDownloader.DownloadFile(filepath.Value, cancellationToken, p => ContentFileDownloadProgress = p);
						}

						if (outdatedGallery != null)
						{
							// Changed files are fetched under a temporary name; when a snapshot
							// exists, the new file is moved over the old one here, before the
							// snapshot is updated to point at it.
							ReplaceFileIfPossible(Path.GetDirectoryName(filepath.Value.OutputPath) + "/", Path.GetFileName(filepath.Value.OutputPath));

							if (filepath.Key.contentType != ContentType.Camera)
							{
								var updatedContent = updateInfo.NewGalleryData.GetRemoteElement(filepath.Key);

								if (outdatedGallery != null)
								{
									outdatedGallery.UpdateSingleElement(filepath.Key, updatedContent, GalleryUpdateType.ElementUpdate);
									outdatedGalleries[outdatedGallery.Id] = outdatedGallery;
								}

								OnGalleryPartialyDownloaded(outdatedGallery);
							}
							else
							{
								var updatedContent = updateInfo.NewGalleryData.GetDepthmapContent(filepath.Key.panoID);

								outdatedGallery.UpdateDepthmap(filepath.Key, updatedContent, GalleryUpdateType.ElementUpdate);
								outdatedGalleries[outdatedGallery.Id] = outdatedGallery;
								OnGalleryPartialyDownloaded(outdatedGallery);
							}
							SaveOutdatedJson();
						}
					}
				}

				// A thumbnail-only pass reports the gallery as complete only when it has no
				// content files waiting; a full pass always reports it complete.
				var galleryNotFullyDownloaded = thumbnailOnly && (updateInfo.FilesMissing.Count > 0 || updateInfo.FilesToUpdate.Count > 0);
				OnGalleryDownloaded(updateInfo.NewGalleryData, !galleryNotFullyDownloaded);

				if (updateInfo.FilesToRemove != null)
					foreach (var oldFile in updateInfo.FilesToRemove)
					{
						RemoveFileIfPossible(oldFile.contentID);
					}
			}
			catch (HttpResponseException)
			{
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Failed to download content for gallery: {updateInfo.NewGalleryData.Id} due to {e.Message}"));
			}
		}

		//Used for project custom content download
		private static async Task DownloadProjectCustomContent(ProjectUpdateInfo updateInfo, string projectId, CancellationToken cancellationToken)
        {
			// Downloads a project's custom content files in the same order as gallery files:
			// missing files first, then changed ones. Setting _currentGalleryDownload to the
			// project id keeps SyncWithData from replacing this project's update info during the
			// download; the finally block clears it.
			_currentGalleryDownload = projectId;
			FilesToDownloadForCurrentGallery = updateInfo.FilesMissing.Count + updateInfo.FilesToUpdate.Count;
			FileDownloadIndexForCurrentGallery = 0;

			try
			{
                cancellationToken.ThrowIfCancellationRequested();

				foreach (var filepath in updateInfo.FilesMissing)
				{
					cancellationToken.ThrowIfCancellationRequested();

					FileDownloadIndexForCurrentGallery++;

					if (UseSystemDownloader)
					{
						await DownloadHelper.WaitForDownloaded(filepath.Value.Url, filepath.Value.OutputPath, "Gallery files", cancellationToken);
					}
					else
					{
						await AWSDownloader.DownloadFile(filepath.Value, cancellationToken, p => ContentFileDownloadProgress = p);
					}

					// If this project is the one currently loaded, each file is reloaded by a
					// coroutine as soon as it arrives, without waiting for the rest.
					if (CustomContentManager.loadedProjectId == projectId)
					{
						Coroutiner.RunCoroutine(CustomContentManager.ReloadProjectCustomSettingsElement(filepath.Key.contentType, filepath.Value.OutputPath));
					}
				}

				foreach (var filepath in updateInfo.FilesToUpdate) 
				{ 
					cancellationToken.ThrowIfCancellationRequested();

					FileDownloadIndexForCurrentGallery++;

					if (UseSystemDownloader)
					{
						await DownloadHelper.WaitForDownloaded(filepath.Value.Url, filepath.Value.OutputPath, "Gallery files", cancellationToken);
					}
					else
					{
						await AWSDownloader.DownloadFile(filepath.Value, cancellationToken, p => ContentFileDownloadProgress = p);
					}


					if (CustomContentManager.loadedProjectId == projectId)
					{
						Coroutiner.RunCoroutine(CustomContentManager.ReloadProjectCustomSettingsElement(filepath.Key.contentType, filepath.Value.OutputPath));
					}
				}

				// Marks the project as complete and, for the loaded project, installs the new
				// settings and refreshes icons before the old files are deleted.
				OnProjectCustomContentDownloaded(projectId, updateInfo.NewProjectCustomSettings);

				if (updateInfo.FilesToRemove != null)
					foreach (var oldFile in updateInfo.FilesToRemove)
					{
						RemoveFileIfPossible(oldFile.contentID);
					}
			}
			catch (HttpResponseException)
			{
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Failed to download custom content for project: {projectId} due to {e.Message}"));
			}
            finally
            {
				_currentGalleryDownload = "";
			}
		}

		/// <summary>
		/// Mirrors outdatedGalleries to disk, deleting the file when the map is empty; any I/O
		/// error leaves the previous file in place.
		/// </summary>
		private static void SaveOutdatedJson()
        {
			string outdatedGalleriesJsonPath = Directories.USER_GALLERIES + "outdatedGalleries.json";

			try
			{
				if (outdatedGalleries != null && outdatedGalleries.Count > 0)
				{
					string outDatedJson = JsonConvert.SerializeObject(outdatedGalleries);
					File.WriteAllText(outdatedGalleriesJsonPath, outDatedJson);
				}
				else
				{
					if (File.Exists(outdatedGalleriesJsonPath))
						File.Delete(outdatedGalleriesJsonPath);
				}
			}
			catch (Exception e)
            {
				
            }
		}

		/// <summary>
		/// Returns true when the path resolves to the galleries root or to something below it. Both
		/// paths are made absolute and lose trailing separators first. Example: root /data/ug
		/// accepts /data/ug/abc.json but rejects /data/ugx/a, because a separator must follow the
		/// root. Empty input resolves to the working directory, and any resolution error returns
		/// false.
		/// </summary>
		private static bool IsInsideUserGalleries(string path)
		{
			try
			{
				var root = Directories.USER_GALLERIES;
				var basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				return fullPath == basePath || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The final name is the temp name without its first three characters, so "abcpano.jpg"
		/// replaces "pano.jpg" in the same folder. String.Remove throws for names shorter than
		/// three characters. Nothing happens when the temp file is missing.
		/// </summary>
		private static void ReplaceFileIfPossible(string contentDir, string tempFilename)
		{
			var finalFilename = tempFilename.Remove(0, 3);

			if (File.Exists(contentDir + tempFilename))
			{
				ReplaceFile(contentDir + finalFilename, contentDir + tempFilename);
			}
		}

		private static void RemoveFileIfPossible(string oldFile)
		{
			if (File.Exists(oldFile))
			{
				try
				{
					File.Delete(oldFile);
				}
				catch (Exception e)
				{

				}
			}
		}

		/// <summary>
		/// Deletes the old file and moves the new one into its place; if this fails, both files
		/// stay as they were after the failed step.
		/// </summary>
		private static void ReplaceFile(string oldFile, string newFile)
		{
			try
			{
				if (File.Exists(oldFile))
				{
					File.Delete(oldFile);
				}

				File.Move(newFile, oldFile);
			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// Deletes everything the pass did not see: galleries leave the cache and library, and
		/// their folder, their JSON file and any snapshot are removed. Only galleries still in the
		/// library are taken out of CachedGalleries, while their files are deleted in every case.
		/// </summary>
		private static void OnSyncLoopFinished()
		{
			RecentSyncQueryId = "None";

			foreach (var galleryId in GalleriesToRemove)
			{
				if (ContentManager.Instance.GalleryLibrary.Get(galleryId) != null)
				{
					CachedGalleries.Remove(galleryId);
					ContentManager.Instance.RemoveContent(galleryId);
				}

                if (IsInsideUserGalleries(Directories.USER_GALLERIES + galleryId) && Directory.Exists(Directories.USER_GALLERIES + galleryId))
                {
					Directory.Delete(Directories.USER_GALLERIES + galleryId, true);
				}

				if (IsInsideUserGalleries(Directories.USER_GALLERIES + $"{galleryId}.json") && File.Exists(Directories.USER_GALLERIES + $"{galleryId}.json"))
				{
					File.Delete(Directories.USER_GALLERIES + $"{galleryId}.json");
				}

				if (outdatedGalleries.ContainsKey(galleryId))
				{
					outdatedGalleries.Remove(galleryId);
					SaveOutdatedJson();
				}

			}

			foreach (var projectId in ProjectsToRemove)
            {
				ContentManager.Instance.RemoveContent(projectId);
				CachedProjects.Remove(projectId);
			}
		}

		/// <summary>
		/// Publishes gallery data to the library. Complete data clears any snapshot. Data is cached
		/// only when no snapshot remains, so a partial update never replaces the snapshot in the
		/// cache. Update returns false when the library has no such gallery, in which case one is
		/// built from disk and announced through E_OnSingleContentLoaded.
		/// </summary>
		private static void OnGalleryDownloaded(RemoteGallery remoteGallery, bool allContentAvailable)
		{
			if (!ContentManager.HasInstance) return;

			if (allContentAvailable)
				if (outdatedGalleries.ContainsKey(remoteGallery.Id))
                {
					outdatedGalleries.Remove(remoteGallery.Id);
					SaveOutdatedJson();
				}


			if (!outdatedGalleries.ContainsKey(remoteGallery.Id))
			{
				CachedGalleries[remoteGallery.Id] = remoteGallery;
			}

			Gallery newGallery = null;

			if (!ContentManager.Instance.GalleryLibrary.Update(remoteGallery, allContentAvailable))
			{
				newGallery = CachedContentLoader.LoadGallery(remoteGallery, Directories.USER_GALLERIES);
				E_OnSingleContentLoaded?.Invoke(newGallery);
			}
		}

		/// <summary>
		/// Does nothing when no content manager exists.
		/// </summary>
		private static void OnProjectCustomContentDownloaded(string projectId, RemoteCustomSettings remoteCustomSettings)
        {
            if (!ContentManager.HasInstance) return;

			var project = ContentManager.Instance.ProjectLibrary.Get(projectId);

			if (project != null)
			{
				project.CustomContentComplete = true;
			}

			if (CustomContentManager.loadedProjectId == projectId)
			{
				CustomContentManager.ProjectSettingsInfo = remoteCustomSettings;
				CustomContentManager.RevalidateIcons();
			}
		}


		/// <summary>
		/// Caches the snapshot even without a content manager, then refreshes the library entry
		/// without changing its download status. Galleries not yet in the library are ignored.
		/// </summary>
		private static void OnGalleryPartialyDownloaded(RemoteGallery remoteGallery)
		{
			CachedGalleries[remoteGallery.Id] = remoteGallery;

			if (!ContentManager.HasInstance) return;
			var gallery = ContentManager.Instance.GalleryLibrary.Get(remoteGallery.Id);
			if (gallery == null) { return; }

			var contentComplete = gallery.DownloadStatus == DownloadStatus.Downloaded;

			if (!ContentManager.Instance.GalleryLibrary.Update(remoteGallery, contentComplete))
			{
				CachedContentLoader.LoadGallery(remoteGallery, Directories.USER_GALLERIES);
				E_OnSingleContentLoaded?.Invoke(gallery);
			}
		}

		/// <summary>
		/// Re-checks every cached gallery against files in the galleries folder and republishes it;
		/// a gallery that throws is skipped so the others still load.
		/// </summary>
		public static void EnableAllCachedContent()
        {
			foreach (var remoteGallery in CachedGalleries.Values.ToList())
			{
				try
				{
					var res = remoteGallery.CheckGalleryLocalContentAvailability(Directories.USER_GALLERIES, false, false);
					OnGalleryDownloaded(remoteGallery, res);
				}
				catch (Exception e)
				{
					//lets prevent error to load broken gallery data. Probably should clear it if there is to show noting in library
				}

			}
		}

		/// <summary>
		/// Caches the project, then updates the library entry or creates a new one. For an existing
		/// project, Update returns gallery-to-parent changes: true links a gallery to this project
		/// and false unlinks it. The same change is applied to the cached gallery, so a later
		/// reload keeps it.
		/// </summary>
		private static void OnProjectDownloaded(RemoteProject remoteProject, bool CustomContentComplete)
        {
			CachedProjects[remoteProject.Id] = remoteProject;

			if (!ContentManager.HasInstance) return;

			var project = ContentManager.Instance.ProjectLibrary.Get(remoteProject.Id);
			if (project != null)
            {
				project.DownloadStatus = DownloadStatus.Downloaded;

				var newRelations = project.Update(remoteProject);

				if (newRelations.Count > 0)
				{
					foreach (var relation in newRelations)
					{
						Gallery g;
						if (ContentManager.Instance.GalleryLibrary.TryGetGallery(relation.Key, out g))
						{
							if (relation.Value)
                            {
								g.ParentId = project.Id;
								CachedGalleries[g.Id].ParentId = project.Id;
							}else
                            {
								g.ParentId = null;
								CachedGalleries[g.Id].ParentId = null;
							}
						}
					}

					ContentManager.Instance.RefreshContentView();
				}
			}
			else
            {
				project = new Project(remoteProject);
				project.DownloadStatus = DownloadStatus.Downloaded;
				project.Setup();

				E_OnSingleContentLoaded?.Invoke(project);
			}

			project.CustomContentComplete = CustomContentComplete;
		}

		/// <summary>
		/// The start event fires only on the change from no activity to some activity. Example:
		/// starting ContentDownload while ThumbnailsDownload is active just adds the bit.
		/// </summary>
		private static void OnDownloadStarted(RemoteContentLoadingStatus loadingStatus)
		{
			if (LoadingStatus == 0)
			{
				IsDownloadingContent = true;
				E_OnDownloadStarted?.Invoke();
			}

			LoadingStatus |= loadingStatus;
		}

		/// <summary>
		/// The finish event fires only when the given flag is the last one active. Example: status
		/// 0b0110 finishing ThumbnailsDownload gives XOR 0b0010, so there is no event and the
		/// status becomes 0b0010.
		/// </summary>
		private static void OnDownloadFinished(RemoteContentLoadingStatus loadingStatus)
		{
			if ((LoadingStatus ^ loadingStatus) == 0)
			{
				IsDownloadingContent = false;
				E_OnFinished?.Invoke();
			}

			LoadingStatus = LoadingStatus & ~loadingStatus;
		}

		//Used for late content preview json download and project download
		public static async Task DownloadLateContent(string url)
		{
			// Resolves a late-arriving link to a gallery or project JSON and makes it the newest
			// refresh query. Sync is stopped while its data is applied and restarted in the
			// finally block, even after an early return. A URL that is not absolute, or whose
			// query Id resolves outside the galleries folder, is ignored before any state changes.
			bool isValidUri = Uri.IsWellFormedUriString(url, UriKind.Absolute);
			if (!isValidUri)
				return;

			Uri url_uri = new Uri(url);

			GalleriesJsonQuery newGalleryQuery = new GalleriesJsonQuery(url_uri);

			if (!IsInsideUserGalleries(Directories.USER_GALLERIES + $"{newGalleryQuery.Id}.json"))
				return;

			var cancelToken = new CancellationTokenSource();

			try
			{
				OnDownloadStarted(RemoteContentLoadingStatus.LateContentJson);
				// Both loops must be stopped before the caches and queues are changed below.
				await AbortSyncAwaitable();

				if (!DeepLink.IsSet)
				{
					try
					{
						await PortalAPI.Logout();
					}
					catch (Exception e)
					{
					}
				}
				
				try
				{
					var json = await PortalAPI.GetGalleriesJSON(newGalleryQuery, cancelToken.Token);

					var depricatedData = JsonConvert.DeserializeObject<RemoteData>(json);
					bool deeplinkIsFreshAndWillBeSaved =	newGalleryQuery.MagicLinkStackable
															&& DeepLink.IsSet
															&& DeepLink.UserInfo.IsPremium
															&& newGalleryQuery.TierLevel >= 1000
															&& UserInfo.HasInstance
															&& UserInfo.Instance.Source != UserInfo.UserInfoSource.Login;

					//Prevent download of content for free users because of potential free account hijacking
					if (depricatedData.UserInfo.UserTier.Equals("free", StringComparison.InvariantCultureIgnoreCase) && !depricatedData.UserInfo.PublicId.Equals("jaltaTec")) {
						ErrorCanvasController.ShowMCError("Requested tour belongs to free user account and can not be downloaded");
						return; //we can just leave here I think. All deeplinks are aborted at this point. And if os bad query next one will overcome it
					}

					// A premium deep link at tier 1000 or above that cannot be stacked replaces
					// earlier content on disk: folders of cached galleries missing from the new
					// data, the JSON of every current refresh query and the snapshot file are
					// deleted.
					if (DeepLink.IsSet && DeepLink.UserInfo.IsPremium && newGalleryQuery.TierLevel >= 1000 && !newGalleryQuery.MagicLinkStackable)
					{
						//remove all data about galleries and projects except in the Data that will be loaded
						var galleriesInNewData = new HashSet<string>();
						depricatedData.Galleries?.ForEach(g => { galleriesInNewData.Add(g.Id); });
						depricatedData.Projects?.ForEach(p => { foreach (var g in p.GetAllGalleriesInHierarchy()) { galleriesInNewData.Add(g.Id); } });

						foreach (var gallery in CachedGalleries)
                        {
							if (!galleriesInNewData.Contains(gallery.Key) && IsInsideUserGalleries($"{Directories.USER_GALLERIES}{gallery.Key}") && Directory.Exists($"{Directories.USER_GALLERIES}{gallery.Key}"))
                            {
								Directory.Delete($"{Directories.USER_GALLERIES}{gallery.Key}", true);
                            }
                        }
						
						foreach (var query in RefreshQueries) {
							
							var path = query == null ? $"{Directories.USER_GALLERIES}galleries.json" : $"{Directories.USER_GALLERIES}{query.Id}.json";
							if (IsInsideUserGalleries(path))
								File.Delete(path);
						}

						var outdatedJsonPath = $"{Directories.USER_GALLERIES}outdatedGalleries.json";

						
						if (File.Exists(outdatedJsonPath))
							File.Delete(outdatedJsonPath);
					}

					//Forcefully clear all local data if
					if(deeplinkIsFreshAndWillBeSaved)
					{
						CachedGalleries.Clear();
						CachedProjects.Clear();

						GalleriesToDownload.Clear();
						GalleriesDownloadQueue.Clear();
						GalleriesToRemove.Clear();

						PostponedGalleryDownload = null;

						ThumbnailsDownloadQueue.Clear();
						ThumbnailsToDownload.Clear();

						outdatedGalleries.Clear();
						
						RefreshQueries.Clear();
						SyncQueue.Clear();

						//workaround to disable and enable content manager on didable
						if (ContentManager.HasInstance)
							ContentManager.Instance.WipeContent();
					}

					DeepLink.SetResolvedFreshLink(url_uri, json, depricatedData);

					// Waits frame by frame until DeepLink finishes resolving the link, so the
					// reload below uses the resolved state.
					while (DeepLink.IsResolvingDeeplink)
					{
						await Awaiters.NextFrame;
					}//synchronizes download of deeplinked galleries

					if (!Directory.Exists(Directories.USER_GALLERIES))
					{
						Directory.CreateDirectory(Directories.USER_GALLERIES);
					}

					if (deeplinkIsFreshAndWillBeSaved)
					{
						LoadCachedData();
					}

					// Any older query with the same Id is dropped before the new one is added, so
					// each Id is polled once.
					var refreshQuery = RefreshQueries.Find(q => q != null && q.Id == newGalleryQuery.Id); //Remove old all data from previous user sessions (sessions can not have matchin Id)
					if(refreshQuery != null)
						RefreshQueries.Remove(refreshQuery);
					RefreshQueries.Add(newGalleryQuery);

					SyncWithData(depricatedData, out var _);
					// Runs right after the diff so the new content appears before the restarted
					// loops download anything.
					LoadCachedContent(Directories.USER_GALLERIES); //WIll load it as soon as possible. As priority over other galleries...
					File.WriteAllText(Directories.USER_GALLERIES + $"{newGalleryQuery.Id}.json", json);
				}
				catch (HttpResponseException e)
				{
					// Only 4xx answers drop the query, but every HTTP error deletes the query's
					// folder and JSON and shows an error.
					if (e.StatusCode >= 400 && e.StatusCode < 500)
						RefreshQueries.Remove(newGalleryQuery);

					var queryDirectory = Directories.USER_GALLERIES + newGalleryQuery.Id;
					if (IsInsideUserGalleries(queryDirectory) && Directory.Exists(queryDirectory))
						Directory.Delete(queryDirectory, true);
					File.Delete(Directories.USER_GALLERIES + $"{newGalleryQuery.Id}.json");

					ErrorCanvasController.ShowError("Requested tour is not available");
					KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Failed to download content for gallery: {url} due to {e.Message}"));
					return;
				}
				catch (Exception e)
				{
					KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Sync error", $"Failed to download content for deeplink: {url} due to {e.Message}"));
				}
			}
			finally
			{
				if (PortalAPI.GalleryJsonHttpReponseError)
				{
					ErrorCanvasController.ShowError("Requested tour is not available");
				}
				StartSync();
				OnDownloadFinished(RemoteContentLoadingStatus.LateContentJson);
			}
		}

		/// <summary>
		/// Flag values combine in LoadingStatus, so several kinds of loading can be active at once.
		/// </summary>
		[Flags]
		public enum RemoteContentLoadingStatus
        {
			LateContentJson = 0b0001,
			ContentDownload = 0b0010,
			ThumbnailsDownload = 0b0100,
		}
	}
}
