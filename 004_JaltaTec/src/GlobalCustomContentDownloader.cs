/*
 * Keeps a profile's custom branding in step with remote settings: the logo, splash screen, landing
 * panorama, watermark and marker icons. The branding is stored in a per-profile local folder and
 * loaded into CustomContentManager. DownloadCustomContent first diffs the incoming profile
 * settings against the cached profileInfo.json, and the deep-link tour settings against the ones
 * held in memory, producing bit masks of changed items. It then starts a coroutine that downloads
 * changed or missing files, deletes files of items that disappeared, loads the results as sprites
 * or a panorama, and raises the update events. State is shared through static fields
 * (IsDownloading, the running coroutine handle) and CustomContentManager, whose stored settings
 * the coroutine replaces only at its end. Every local path passes through EnsureInside, which
 * throws when a computed path resolves outside its base folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JaltaTec.Pano;
using UnityEngine;

/// <summary>
/// Every member is static, so all callers share one download state, one coroutine handle and one
/// set of update events.
/// </summary>
public class GlobalCustomContentDownloader
{
	/// <summary>
	/// Builds USER_PROFILES + profileId + "/" and lets EnsureInside throw ArgumentException when
	/// the id resolves outside USER_PROFILES, for example through ".." segments.
	/// </summary>
	private static string GetProfileInfoDir(string profileId)
	{
		return GlobalCustomContentDownloader.EnsureInside(Directories.USER_PROFILES, Directories.USER_PROFILES + profileId + "/");
	}

	/// <summary>
	/// The file name is fixed, so each profile folder holds exactly one settings file that
	/// UpdateGlobalCustomSettings reads and rewrites.
	/// </summary>
	private static string GetProfileInfoFilepath(string profileId)
	{
		return GetProfileInfoDir(profileId) + "profileInfo.json";
	}

	/// <summary>
	/// Starts from an empty RemoteCustomSettings, so a missing file yields an empty object rather
	/// than null.
	/// </summary>
	public static RemoteCustomSettings GetCachedProfile(string profileId)
	{
		RemoteCustomSettings remoteCustomSettings = new RemoteCustomSettings();
		string profileInfoFilepath = GlobalCustomContentDownloader.GetProfileInfoFilepath(profileId);
		if (File.Exists(profileInfoFilepath))
		{
			// A read or JSON parse failure is swallowed and the empty default is returned, which
			// makes every item look new to the later diff.
			try
			{
				remoteCustomSettings = JsonConvert.DeserializeObject<RemoteCustomSettings>(File.ReadAllText(profileInfoFilepath));
			}
			catch (Exception)
			{
			}
		}
		return remoteCustomSettings;
	}

	/// <summary>
	/// Entry point: stops any earlier sync, handles the no-profile and no-user cases synchronously,
	/// computes both change masks, then hands the real work to
	/// DownloadGlobalCustomContentCoroutine.
	/// </summary>
	public static void DownloadCustomContent(RemoteCustomSettings globalSettings, RemoteSplashCustomContentInfo dlinkSettings)
	{
		// A newer call supersedes a running sync; the halted coroutine never reaches its final
		// assignments to CustomContentManager.GlobalSettingsInfo and DlinkSplashInfo.
		if (GlobalCustomContentDownloader.IsDownloading)
		{
			Coroutiner.HaltCoroutine(GlobalCustomContentDownloader._downloadCoroutine);
		}
		GlobalCustomContentDownloader.IsDownloading = true;
		// Null settings mean no profile: loaded content is cleared and listeners are told, with no
		// disk or network work.
		if (globalSettings == null)
		{
			GlobalCustomContentDownloader.WipeLoadedUserProfile();
			GlobalCustomContentDownloader.IsDownloading = false;
			return;
		}
		// The profile folder must exist before UpdateGlobalCustomSettings writes profileInfo.json
		// into it and before downloads land there.
		string profileInfoDir = GlobalCustomContentDownloader.GetProfileInfoDir(globalSettings.Id);
		if (!Directory.Exists(GlobalCustomContentDownloader.GetProfileInfoDir(profileInfoDir)))
		{
			Directory.CreateDirectory(profileInfoDir);
		}
		// Without a UserInfo instance the content is wiped exactly as in WipeLoadedUserProfile and
		// no download starts; the coroutine reads UserInfo.Instance to build deep-link URLs.
		if (!UserInfo.HasInstance)
		{
			CustomContentManager.Wipe();
			Action e_OnLogoUpdated = GlobalCustomContentDownloader.E_OnLogoUpdated;
			if (e_OnLogoUpdated != null)
			{
				e_OnLogoUpdated();
			}
			Action e_OnSplashUpdated = GlobalCustomContentDownloader.E_OnSplashUpdated;
			if (e_OnSplashUpdated != null)
			{
				e_OnSplashUpdated();
			}
			Action e_OnWatermarkUpdated = GlobalCustomContentDownloader.E_OnWatermarkUpdated;
			if (e_OnWatermarkUpdated != null)
			{
				e_OnWatermarkUpdated();
			}
			GlobalCustomContentDownloader.IsDownloading = false;
			return;
		}
		// Both diffs run synchronously before the coroutine. UpdateGlobalCustomSettings already
		// deletes outdated files and rewrites profileInfo.json here, while the deep-link diff
		// compares against the in-memory DlinkSplashInfo.
		CustomSettingsElements newUserSettings = GlobalCustomContentDownloader.UpdateGlobalCustomSettings(globalSettings);
		CustomSettingsElements newDlinkSettings = GlobalCustomContentDownloader.UpdateDlinkSplashCustomSettings(dlinkSettings);
		// The handle is kept so the next call can halt it; IsDownloading stays true until the
		// coroutine's last step.
		GlobalCustomContentDownloader._downloadCoroutine = GlobalCustomContentDownloader.DownloadGlobalCustomContentCoroutine(globalSettings, newUserSettings, dlinkSettings, newDlinkSettings);
		Coroutiner.RunCoroutine(GlobalCustomContentDownloader._downloadCoroutine);
	}

	/// <summary>
	/// Handles items in a fixed order: logo, splash, landing panorama and watermark, then Warp,
	/// Warp2, ImageSpot, InfoSpot, VideoSpot and FloorplanSpot. For the first four, the global item
	/// is handled first and then the deep-link item; both assign outputPath, so when a deep-link
	/// item exists its file is the one loaded. Downloads run one at a time, each waiting for its
	/// task before the next starts.
	/// </summary>
	private static IEnumerator DownloadGlobalCustomContentCoroutine(RemoteCustomSettings newUserSettings, CustomSettingsElements updatedElements, RemoteSplashCustomContentInfo newDlinkInfo, CustomSettingsElements updatedDlinkElements)
	{
		// The previous deep-link info is needed to detect items that the new deep-link info no
		// longer has.
		RemoteSplashCustomContentInfo currentDlinkInfo = CustomContentManager.DlinkSplashInfo;
		if (newDlinkInfo.IsNull())
		{
			newDlinkInfo = new RemoteSplashCustomContentInfo();
		}
		if (currentDlinkInfo.IsNull())
		{
			currentDlinkInfo = new RemoteSplashCustomContentInfo();
		}
		// Only the icon items (Warp through FloorplanSpot) set this flag; it decides whether icons
		// are revalidated at the end.
		bool anythingUpdated = false;
		// Trailing slashes are trimmed so exactly one '/' joins the parts, e.g. ContentUrl "base/"
		// and Id "p1/" give baseUrl "base/p1/".
		string contentUrl = newUserSettings.ContentUrl.TrimEnd(new char[] { '\\', '/' });
		ContentInfo contentInfo;
		char altDirectorySeparatorChar = Path.AltDirectorySeparatorChar;
		string separator = altDirectorySeparatorChar.ToString();
		string profileId = newUserSettings.Id.TrimEnd(new char[] { '\\', '/' });
		altDirectorySeparatorChar = Path.AltDirectorySeparatorChar;
		string baseUrl = contentUrl + separator + profileId + altDirectorySeparatorChar.ToString();
		// Global items are cached in the profile folder; deep-link items go to tourDir instead.
		string profileDir = GlobalCustomContentDownloader.GetProfileInfoDir(newUserSettings.Id);
		string tourDir = "";
		string dlinkUrl = "";
		// Without a deep link, tourDir and dlinkUrl stay empty. With one, the tour folder sits
		// under USER_GALLERIES by tourId, and the URL joins ContentUrl untrimmed, so the result
		// has single slashes only when ContentUrl already ends with '/'.
		if (DeepLink.IsSet)
		{
			tourDir = GlobalCustomContentDownloader.EnsureInside(Directories.USER_GALLERIES, Directories.USER_GALLERIES + newDlinkInfo.tourId + "/");
			if (!Directory.Exists(tourDir))
			{
				Directory.CreateDirectory(tourDir);
			}
			dlinkUrl = newDlinkInfo.ContentUrl + UserInfo.Instance.ProfileInfo.Id + "/" + newDlinkInfo.tourId + "/";
		}
		// outputPath and updated are reused per item kind; outputPath left empty after both
		// branches means neither source has that item, which leads to the clearing branch below.
		string outputPath = "";
		bool updated = false;
		// A file is fetched when the mask flags it or when it is missing on disk, so a deleted
		// cache file is refetched even with unchanged settings.
		if (newUserSettings.Logo != null)
		{
			contentInfo = newUserSettings.Logo.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
			updated = (updatedElements & CustomSettingsElements.LOGO) == CustomSettingsElements.LOGO;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(baseUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.Logo != null)
		{
			// The new profile dropped its logo while the stored settings still name one, so the
			// old cached file is deleted.
			string id = CustomContentManager.GlobalSettingsInfo.Logo.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.Logo.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// Checked after the global logo so that a deep-link logo replaces the global path in
		// outputPath.
		if (!newDlinkInfo.Logo.IsNull())
		{
			contentInfo = newDlinkInfo.Logo.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(tourDir, contentInfo.Id);
			updated = (updatedDlinkElements & CustomSettingsElements.LOGO) == CustomSettingsElements.LOGO;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(dlinkUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (!currentDlinkInfo.Logo.IsNull())
		{
			// Clearing the sprite here makes the load check below see a null Logo, so a global
			// logo still in outputPath is reloaded in its place.
			CustomContentManager.Logo = null;
			string id = currentDlinkInfo.Logo.IsNull() ? "nofile" : currentDlinkInfo.Logo.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// A load happens only when the item changed or nothing is loaded yet, and only if the file
		// exists. If the download did not produce the file, the current sprite is kept.
		if (!outputPath.IsNullOrEmpty())
		{
			if ((updated || CustomContentManager.Logo.IsNull()) && File.Exists(outputPath))
			{
				// The event fires only after the loader coroutine has been waited on.
				yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
				{
					CustomContentManager.Logo = tex.GetSprite();
				});
				Action e_OnLogoUpdated = GlobalCustomContentDownloader.E_OnLogoUpdated;
				if (e_OnLogoUpdated != null)
				{
					e_OnLogoUpdated();
				}
			}
		}
		else if (!CustomContentManager.Logo.IsNull())
		{
			// Neither source has a logo any more, so the loaded sprite is dropped and listeners
			// are told.
			CustomContentManager.Logo = null;
			Action e_OnLogoUpdated = GlobalCustomContentDownloader.E_OnLogoUpdated;
			if (e_OnLogoUpdated != null)
			{
				e_OnLogoUpdated();
			}
		}
		// Reset so the logo's path and flag cannot leak into the splash handling.
		outputPath = "";
		updated = false;
		// Splash follows the same global-then-deep-link scheme as the logo, with the SPLASH flag.
		if (newUserSettings.SplashScreen != null)
		{
			contentInfo = newUserSettings.SplashScreen.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
			updated = (updatedElements & CustomSettingsElements.SPLASH) == CustomSettingsElements.SPLASH;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(baseUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.SplashScreen != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.SplashScreen.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.SplashScreen.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// A deep-link splash replaces the global splash path when present.
		if (!newDlinkInfo.SplashScreen.IsNull())
		{
			contentInfo = newDlinkInfo.SplashScreen.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(tourDir, contentInfo.Id);
			updated = (updatedDlinkElements & CustomSettingsElements.SPLASH) == CustomSettingsElements.SPLASH;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(dlinkUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (!currentDlinkInfo.SplashScreen.IsNull())
		{
			// Clearing the splash lets a global splash be reloaded by the load check below.
			CustomContentManager.SplashScreen = null;
			string id = currentDlinkInfo.SplashScreen.IsNull() ? "nofile" : currentDlinkInfo.SplashScreen.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// Same load-or-clear step as for the logo, raising E_OnSplashUpdated.
		if (!outputPath.IsNullOrEmpty())
		{
			if ((updated || CustomContentManager.SplashScreen.IsNull()) && File.Exists(outputPath))
			{
				yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
				{
					CustomContentManager.SplashScreen = tex.GetSprite();
				});
				Action e_OnSplashUpdated = GlobalCustomContentDownloader.E_OnSplashUpdated;
				if (e_OnSplashUpdated != null)
				{
					e_OnSplashUpdated();
				}
			}
		}
		else if (!CustomContentManager.SplashScreen.IsNull())
		{
			CustomContentManager.SplashScreen = null;
			Action e_OnSplashUpdated = GlobalCustomContentDownloader.E_OnSplashUpdated;
			if (e_OnSplashUpdated != null)
			{
				e_OnSplashUpdated();
			}
		}
		// Reset before the landing panorama for the same reason as before the splash.
		outputPath = "";
		updated = false;
		// The landing panorama uses the LANDING_PANO flag and the same download rule.
		if (newUserSettings.LandingPano != null)
		{
			contentInfo = newUserSettings.LandingPano.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
			updated = (updatedElements & CustomSettingsElements.LANDING_PANO) == CustomSettingsElements.LANDING_PANO;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(baseUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.LandingPano != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.LandingPano.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.LandingPano.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// A deep-link panorama replaces the global path when present.
		if (newDlinkInfo.LandingPano != null)
		{
			contentInfo = newDlinkInfo.LandingPano.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(tourDir, contentInfo.Id);
			updated = (updatedDlinkElements & CustomSettingsElements.LANDING_PANO) == CustomSettingsElements.LANDING_PANO;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(dlinkUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (currentDlinkInfo.LandingPano != null)
		{
			// Clearing the panorama lets the global one, if any, be rebuilt below.
			CustomContentManager.LandingPano = null;
			string id = currentDlinkInfo.LandingPano.IsNull() ? "nofile" : currentDlinkInfo.LandingPano.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		if (!outputPath.IsNullOrEmpty())
		{
			if ((updated || CustomContentManager.LandingPano.IsNull()) && File.Exists(outputPath))
			{
				// In the editor and on iOS the panorama is built synchronously with Create.
				// Elsewhere CreateAsync is used, and the coroutine yields a frame at a time until
				// its callback sets creatingPano to false. Unlike logo, splash and watermark, no
				// event is raised here.
				if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
				{
					CustomContentManager.LandingPano = MonoSingleton<RuntimePanoCreator>.Instance.Create(outputPath, false, true);
				}
				else
				{
					bool creatingPano = true;
					MonoSingleton<RuntimePanoCreator>.Instance.CreateAsync(outputPath, delegate(Pano pano)
					{
						creatingPano = false;
						CustomContentManager.LandingPano = pano;
					}, false);
					while (creatingPano)
					{
						yield return null;
					}
				}
			}
		}
		else if (!CustomContentManager.LandingPano.IsNull())
		{
			// Neither source has a landing panorama, so the loaded one is dropped.
			CustomContentManager.LandingPano = null;
		}
		// Reset before the watermark.
		outputPath = "";
		updated = false;
		// The watermark follows the logo scheme with the WATERMARK flag and E_OnWatermarkUpdated.
		if (newUserSettings.Watermark != null)
		{
			contentInfo = newUserSettings.Watermark.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
			updated = (updatedElements & CustomSettingsElements.WATERMARK) == CustomSettingsElements.WATERMARK;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(baseUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.Watermark != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.Watermark.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.Watermark.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// A deep-link watermark replaces the global path when present.
		if (!newDlinkInfo.Watermark.IsNull())
		{
			contentInfo = newDlinkInfo.Watermark.Value;
			outputPath = GlobalCustomContentDownloader.CombineInside(tourDir, contentInfo.Id);
			updated = (updatedDlinkElements & CustomSettingsElements.WATERMARK) == CustomSettingsElements.WATERMARK;
			if (updated || !File.Exists(outputPath))
			{
				string value = Path.Combine(dlinkUrl, contentInfo.Id);
				yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
			}
		}
		else if (!currentDlinkInfo.Watermark.IsNull())
		{
			// Clearing the watermark lets a global watermark be reloaded below.
			CustomContentManager.Watermark = null;
			string id = currentDlinkInfo.Watermark.IsNull() ? "nofile" : currentDlinkInfo.Watermark.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		// Same load-or-clear step as for the logo, raising E_OnWatermarkUpdated.
		if (!outputPath.IsNullOrEmpty())
		{
			if ((updated || CustomContentManager.Watermark.IsNull()) && File.Exists(outputPath))
			{
				yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
				{
					CustomContentManager.Watermark = tex.GetSprite();
				});
				Action e_OnWatermarkUpdated = GlobalCustomContentDownloader.E_OnWatermarkUpdated;
				if (e_OnWatermarkUpdated != null)
				{
					e_OnWatermarkUpdated();
				}
			}
		}
		else if (!CustomContentManager.Watermark.IsNull())
		{
			CustomContentManager.Watermark = null;
			Action e_OnWatermarkUpdated = GlobalCustomContentDownloader.E_OnWatermarkUpdated;
			if (e_OnWatermarkUpdated != null)
			{
				e_OnWatermarkUpdated();
			}
		}
		// Icon items come only from the global settings. Only MIME types image/jpeg and image/png
		// (case-insensitive) are handled; any other type skips the item entirely, without download
		// or clearing.
		if (newUserSettings.Warp != null)
		{
			contentInfo = newUserSettings.Warp.Value;
			if (string.Compare(contentInfo.Mime, "image/jpeg", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(contentInfo.Mime, "image/png", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
				updated = (updatedElements & CustomSettingsElements.WARP) == CustomSettingsElements.WARP;
				if (updated || !File.Exists(outputPath))
				{
					string value = Path.Combine(baseUrl, contentInfo.Id);
					yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
				}
				// The file is still absent after the download attempt, so the Warp entry of the
				// stored settings info is nulled instead of loading a sprite.
				if (!File.Exists(outputPath))
				{
					CustomContentManager.GlobalSettingsInfo.Warp = null;
				}
				else if (updated || CustomContentManager.GlobalSettings.Warp.IsNull())
				{
					yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
					{
						CustomContentManager.GlobalSettings.Warp = tex.GetSprite();
					});
					anythingUpdated = true;
				}
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.Warp != null)
		{
			// The new profile has no Warp: its old file is deleted, the sprite is cleared and a
			// revalidation is requested.
			string id = CustomContentManager.GlobalSettingsInfo.Warp.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.Warp.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			CustomContentManager.GlobalSettings.Warp = null;
			anythingUpdated = true;
		}
		// Warp2 follows the Warp scheme, but its sprite lives in CustomContentManager.Warp2 rather
		// than in GlobalSettings.
		if (newUserSettings.Warp2 != null)
		{
			contentInfo = newUserSettings.Warp2.Value;
			if (string.Compare(contentInfo.Mime, "image/jpeg", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(contentInfo.Mime, "image/png", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
				updated = (updatedElements & CustomSettingsElements.WARP2) == CustomSettingsElements.WARP2;
				if (updated || !File.Exists(outputPath))
				{
					string value = Path.Combine(baseUrl, contentInfo.Id);
					yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
				}
				if (!File.Exists(outputPath))
				{
					CustomContentManager.GlobalSettingsInfo.Warp2 = null;
				}
				else if (updated || CustomContentManager.Warp2.IsNull())
				{
					yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
					{
						CustomContentManager.Warp2 = tex.GetSprite();
					});
					anythingUpdated = true;
				}
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.Warp2 != null)
		{
			// Removing Warp2 deletes the old file and clears CustomContentManager.Warp2.
			string id = CustomContentManager.GlobalSettingsInfo.Warp2.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.Warp2.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			CustomContentManager.Warp2 = null;
			anythingUpdated = true;
		}
		// ImageSpot, InfoSpot, VideoSpot and FloorplanSpot repeat the Warp scheme; their reload
		// test checks the loaded sprite with == null.
		if (newUserSettings.ImageSpot != null)
		{
			contentInfo = newUserSettings.ImageSpot.Value;
			if (string.Compare(contentInfo.Mime, "image/jpeg", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(contentInfo.Mime, "image/png", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
				updated = (updatedElements & CustomSettingsElements.IMAGESPOT) == CustomSettingsElements.IMAGESPOT;
				if (updated || !File.Exists(outputPath))
				{
					string value = Path.Combine(baseUrl, contentInfo.Id);
					yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
				}
				if (!File.Exists(outputPath))
				{
					CustomContentManager.GlobalSettingsInfo.ImageSpot = null;
				}
				else if (updated || CustomContentManager.GlobalSettings.ImageSpot == null)
				{
					yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
					{
						CustomContentManager.GlobalSettings.ImageSpot = tex.GetSprite();
					});
					anythingUpdated = true;
				}
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.ImageSpot != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.ImageSpot.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.ImageSpot.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			CustomContentManager.GlobalSettings.ImageSpot = null;
			anythingUpdated = true;
		}
		// InfoSpot uses the INFOSPOT flag and GlobalSettings.InfoSpot.
		if (newUserSettings.InfoSpot != null)
		{
			contentInfo = newUserSettings.InfoSpot.Value;
			if (string.Compare(contentInfo.Mime, "image/jpeg", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(contentInfo.Mime, "image/png", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
				updated = (updatedElements & CustomSettingsElements.INFOSPOT) == CustomSettingsElements.INFOSPOT;
				if (updated || !File.Exists(outputPath))
				{
					string value = Path.Combine(baseUrl, contentInfo.Id);
					yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
				}
				if (!File.Exists(outputPath))
				{
					CustomContentManager.GlobalSettingsInfo.InfoSpot = null;
				}
				else if (updated || CustomContentManager.GlobalSettings.InfoSpot == null)
				{
					yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
					{
						CustomContentManager.GlobalSettings.InfoSpot = tex.GetSprite();
					});
					anythingUpdated = true;
				}
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.InfoSpot != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.InfoSpot.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.InfoSpot.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			CustomContentManager.GlobalSettings.InfoSpot = null;
			anythingUpdated = true;
		}
		// VideoSpot accepts only a JPEG or PNG image, like the other icons.
		if (newUserSettings.VideoSpot != null)
		{
			contentInfo = newUserSettings.VideoSpot.Value;
			if (string.Compare(contentInfo.Mime, "image/jpeg", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(contentInfo.Mime, "image/png", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
				updated = (updatedElements & CustomSettingsElements.VIDEOSPOT) == CustomSettingsElements.VIDEOSPOT;
				if (updated || !File.Exists(outputPath))
				{
					string value = Path.Combine(baseUrl, contentInfo.Id);
					yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
				}
				if (!File.Exists(outputPath))
				{
					CustomContentManager.GlobalSettingsInfo.VideoSpot = null;
				}
				else if (updated || CustomContentManager.GlobalSettings.VideoSpot == null)
				{
					yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
					{
						CustomContentManager.GlobalSettings.VideoSpot = tex.GetSprite();
					});
					anythingUpdated = true;
				}
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.VideoSpot != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.VideoSpot.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.VideoSpot.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			CustomContentManager.GlobalSettings.VideoSpot = null;
			anythingUpdated = true;
		}
		// FloorplanSpot is the last icon item handled.
		if (newUserSettings.FloorplanSpot != null)
		{
			contentInfo = newUserSettings.FloorplanSpot.Value;
			if (string.Compare(contentInfo.Mime, "image/jpeg", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(contentInfo.Mime, "image/png", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				outputPath = GlobalCustomContentDownloader.CombineInside(profileDir, contentInfo.Id);
				updated = (updatedElements & CustomSettingsElements.FLOORPLANSPOT) == CustomSettingsElements.FLOORPLANSPOT;
				if (updated || !File.Exists(outputPath))
				{
					string value = Path.Combine(baseUrl, contentInfo.Id);
					yield return GlobalCustomContentDownloader.DownloadCoroutine(value, outputPath);
				}
				if (!File.Exists(outputPath))
				{
					CustomContentManager.GlobalSettingsInfo.FloorplanSpot = null;
				}
				else if (updated || CustomContentManager.GlobalSettings.FloorplanSpot == null)
				{
					yield return MonoSingleton<JaltaTec.TextureLoader>.Instance.LoadTextureFromFileCoroutine(outputPath, false, false, FilterMode.Trilinear, 0, delegate(Texture2D tex)
					{
						CustomContentManager.GlobalSettings.FloorplanSpot = tex.GetSprite();
					});
					anythingUpdated = true;
				}
			}
		}
		else if (CustomContentManager.GlobalSettingsInfo.FloorplanSpot != null)
		{
			string id = CustomContentManager.GlobalSettingsInfo.FloorplanSpot.IsNull() ? "nofile" : CustomContentManager.GlobalSettingsInfo.FloorplanSpot.Value.Id;
			string text = GlobalCustomContentDownloader.CombineInside(profileDir, id);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			CustomContentManager.GlobalSettings.FloorplanSpot = null;
			anythingUpdated = true;
		}
		// The new settings are stored only after all items are processed. The next deep-link diff
		// compares against this state, and a halted run leaves the previous state in place.
		CustomContentManager.GlobalSettingsInfo = newUserSettings;
		CustomContentManager.DlinkSplashInfo = newDlinkInfo;
		// Icons are revalidated once, and only when at least one icon item was loaded or removed.
		if (anythingUpdated)
		{
			CustomContentManager.RevalidateIcons();
		}
		// This is the only place the coroutine path clears the flag.
		GlobalCustomContentDownloader.IsDownloading = false;
		yield break;
	}

	/// <summary>
	/// Returns a mask of the items that differ from the cached profile and writes the new profile
	/// to disk when any do. A different profile Id marks every item changed, WARP2 included.
	/// With matching Ids and matching non-empty timestamps, the mask is zero and
	/// nothing is written.
	/// </summary>
	public static CustomSettingsElements UpdateGlobalCustomSettings(RemoteCustomSettings newSettings)
	{
		CustomSettingsElements networkChangedElements = (CustomSettingsElements)0;
		// The cached profile is read from disk by the new Id, so its Id differs from the new one
		// only when the file is missing, unreadable or holds another Id.
		RemoteCustomSettings cachedProfile = GlobalCustomContentDownloader.GetCachedProfile(newSettings.Id);
		if (newSettings.IsNull())
		{
			newSettings = new RemoteCustomSettings();
		}
		if (string.Compare((cachedProfile != null) ? cachedProfile.Id : null, newSettings.Id, StringComparison.InvariantCulture) != 0)
		{
			networkChangedElements = CustomSettingsElements.BASE | CustomSettingsElements.LOGO | CustomSettingsElements.SPLASH | CustomSettingsElements.LANDING_PANO | CustomSettingsElements.WATERMARK | CustomSettingsElements.WARP | CustomSettingsElements.INFOSPOT | CustomSettingsElements.IMAGESPOT | CustomSettingsElements.VIDEOSPOT | CustomSettingsElements.FLOORPLANSPOT | CustomSettingsElements.WARP2;
			// currentProfileId is updated only on this whole-profile change.
			CustomContentManager.currentProfileId = newSettings.Id;
		}
		else
		{
			// Equal non-empty timestamps skip the item checks, e.g. cached "5" and new "5" give
			// mask 0. An empty new timestamp, an empty cached one, or "5" against "6" forces a
			// per-item comparison.
			bool compareEachItem = false;
			if (newSettings.Timestamp.IsNullOrEmpty())
			{
				compareEachItem = true;
			}
			else if (cachedProfile.Timestamp.IsNullOrEmpty() || !cachedProfile.Timestamp.Equals(newSettings.Timestamp))
			{
				compareEachItem = true;
			}
			if (compareEachItem)
			{
				// Old files are removed from the profile folder, where they were downloaded.
				string dirpath = GlobalCustomContentDownloader.GetProfileInfoDir(newSettings.Id);
				// The old file is named by the cached Id, so a changed item loses its previous
				// file, and the coroutine's File.Exists check then forces a fresh download.
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.Logo, newSettings.Logo))
				{
					networkChangedElements |= CustomSettingsElements.LOGO;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.Logo);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.SplashScreen, newSettings.SplashScreen))
				{
					networkChangedElements |= CustomSettingsElements.SPLASH;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.SplashScreen);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.LandingPano, newSettings.LandingPano))
				{
					networkChangedElements |= CustomSettingsElements.LANDING_PANO;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.LandingPano);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.Warp, newSettings.Warp))
				{
					networkChangedElements |= CustomSettingsElements.WARP;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.Warp);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.InfoSpot, newSettings.InfoSpot))
				{
					networkChangedElements |= CustomSettingsElements.INFOSPOT;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.InfoSpot);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.Watermark, newSettings.Watermark))
				{
					networkChangedElements |= CustomSettingsElements.WATERMARK;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.Watermark);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.ImageSpot, newSettings.ImageSpot))
				{
					networkChangedElements |= CustomSettingsElements.IMAGESPOT;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.ImageSpot);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.VideoSpot, newSettings.VideoSpot))
				{
					networkChangedElements |= CustomSettingsElements.VIDEOSPOT;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.VideoSpot);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.FloorplanSpot, newSettings.FloorplanSpot))
				{
					networkChangedElements |= CustomSettingsElements.FLOORPLANSPOT;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.FloorplanSpot);
				}
				if (GlobalCustomContentDownloader.HasContentChanged(cachedProfile.Warp2, newSettings.Warp2))
				{
					networkChangedElements |= CustomSettingsElements.WARP2;
					GlobalCustomContentDownloader.TryRemoveFile(dirpath, cachedProfile.Warp2);
				}
			}
		}
		// The settings file is rewritten only when some item changed. A write failure is ignored,
		// leaving the old file, so the next call diffs against it again.
		if (networkChangedElements > (CustomSettingsElements)0)
		{
			try
			{
				string contents = JsonConvert.SerializeObject(newSettings);
				File.WriteAllText(GlobalCustomContentDownloader.GetProfileInfoFilepath(newSettings.Id), contents);
			}
			catch (Exception)
			{
			}
		}
		return networkChangedElements;
	}

	/// <summary>
	/// Does nothing for a null item; any failure, including EnsureInside rejecting the path, is
	/// swallowed so the diff continues.
	/// </summary>
	private static void TryRemoveFile(string dirpath, ContentInfo? content)
	{
		if (content.IsNull())
		{
			return;
		}
		try
		{
			string path = GlobalCustomContentDownloader.CombineInside(dirpath, content.Value.Id);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Path.Combine returns name alone when name is rooted, such as "/x/y", and EnsureInside then
	/// rejects it because it falls outside baseDir.
	/// </summary>
	private static string CombineInside(string baseDir, string name)
	{
		return GlobalCustomContentDownloader.EnsureInside(baseDir, Path.Combine(baseDir, name));
	}

	/// <summary>
	/// Both paths are made absolute, stripped of trailing separators and given exactly one, then
	/// compared as an ordinal, case-sensitive prefix. The added separator keeps base "/d/prof" from
	/// matching "/d/prof2/file". An empty argument is treated as the current directory. The path
	/// returned is the caller's original string, not the absolute one, and a path equal to the base
	/// passes.
	/// </summary>
	private static string EnsureInside(string baseDir, string path)
	{
		char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(separators) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators) + Path.DirectorySeparatorChar;
		if (!fullPath.StartsWith(fullBase, StringComparison.Ordinal))
		{
			throw new ArgumentException("Path is outside of " + baseDir + ": " + path);
		}
		return path;
	}

	/// <summary>
	/// Two nulls mean unchanged and one null means changed. Otherwise the item changed when its Id
	/// or Timestamp differs, e.g. Id "a" with Timestamp "1" against Id "a" with Timestamp "2" is a
	/// change.
	/// </summary>
	private static bool HasContentChanged(ContentInfo? c1, ContentInfo? c2)
	{
		return (c1 != null || c2 != null) && (c1 == null || c2 == null || string.Compare(c1.Value.Id, c2.Value.Id, StringComparison.InvariantCulture) != 0 || string.Compare(c1.Value.Timestamp, c2.Value.Timestamp, StringComparison.InvariantCulture) != 0);
	}

	/// <summary>
	/// Starts the download with DownloadHelper or AWSDownloader depending on UseSystemDownloader,
	/// then yields one frame at a time until the task completes. A faulted or cancelled task also
	/// ends the wait; callers judge the outcome only by whether the file exists.
	/// </summary>
	private static IEnumerator DownloadCoroutine(string url, string outputPath)
	{
		Task downloadTask;
		if (GlobalCustomContentDownloader.UseSystemDownloader)
		{
			downloadTask = DownloadHelper.WaitForDownloaded(url, outputPath, "userProfile", CancellationToken.None);
		}
		else
		{
			downloadTask = AWSDownloader.DownloadFile(new FileDownloadRequest(url, outputPath), CancellationToken.None, null, false);
		}
		while (!downloadTask.IsCompleted)
		{
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Clears all loaded content, then raises the logo, splash and watermark events so listeners
	/// drop their sprites.
	/// </summary>
	public static void WipeLoadedUserProfile()
	{
		CustomContentManager.Wipe();
		Action e_OnLogoUpdated = GlobalCustomContentDownloader.E_OnLogoUpdated;
		if (e_OnLogoUpdated != null)
		{
			e_OnLogoUpdated();
		}
		Action e_OnSplashUpdated = GlobalCustomContentDownloader.E_OnSplashUpdated;
		if (e_OnSplashUpdated != null)
		{
			e_OnSplashUpdated();
		}
		Action e_OnWatermarkUpdated = GlobalCustomContentDownloader.E_OnWatermarkUpdated;
		if (e_OnWatermarkUpdated != null)
		{
			e_OnWatermarkUpdated();
		}
	}

	/// <summary>
	/// Returns 0 when no deep link is set. A different tourId flags every item except WARP2.
	/// Otherwise only logo, splash, landing panorama and watermark are compared, using the same
	/// timestamp shortcut as the global diff. No files are deleted here.
	/// </summary>
	private static CustomSettingsElements UpdateDlinkSplashCustomSettings(RemoteSplashCustomContentInfo newDlinkCustomSettings)
	{
		CustomSettingsElements networkChangedElements = (CustomSettingsElements)0;
		if (!DeepLink.IsSet)
		{
			return networkChangedElements;
		}
		RemoteSplashCustomContentInfo dlinkSplashInfo = CustomContentManager.DlinkSplashInfo;
		if (newDlinkCustomSettings.IsNull())
		{
			newDlinkCustomSettings = new RemoteSplashCustomContentInfo();
		}
		if (dlinkSplashInfo.IsNull())
		{
			dlinkSplashInfo = new RemoteSplashCustomContentInfo();
		}
		if (string.Compare((dlinkSplashInfo != null) ? dlinkSplashInfo.tourId : null, newDlinkCustomSettings.tourId, StringComparison.InvariantCulture) != 0)
		{
			networkChangedElements = CustomSettingsElements.BASE | CustomSettingsElements.LOGO | CustomSettingsElements.SPLASH | CustomSettingsElements.LANDING_PANO | CustomSettingsElements.WATERMARK | CustomSettingsElements.WARP | CustomSettingsElements.INFOSPOT | CustomSettingsElements.IMAGESPOT | CustomSettingsElements.VIDEOSPOT | CustomSettingsElements.FLOORPLANSPOT;
		}
		else
		{
			bool compareEachItem = false;
			if (newDlinkCustomSettings.Timestamp.IsNullOrEmpty())
			{
				compareEachItem = true;
			}
			else if (dlinkSplashInfo.Timestamp.IsNullOrEmpty() || !dlinkSplashInfo.Timestamp.Equals(newDlinkCustomSettings.Timestamp))
			{
				compareEachItem = true;
			}
			if (compareEachItem)
			{
				if (GlobalCustomContentDownloader.HasContentChanged(dlinkSplashInfo.Logo, newDlinkCustomSettings.Logo))
				{
					networkChangedElements |= CustomSettingsElements.LOGO;
				}
				if (GlobalCustomContentDownloader.HasContentChanged(dlinkSplashInfo.SplashScreen, newDlinkCustomSettings.SplashScreen))
				{
					networkChangedElements |= CustomSettingsElements.SPLASH;
				}
				if (GlobalCustomContentDownloader.HasContentChanged(dlinkSplashInfo.LandingPano, newDlinkCustomSettings.LandingPano))
				{
					networkChangedElements |= CustomSettingsElements.LANDING_PANO;
				}
				if (GlobalCustomContentDownloader.HasContentChanged(dlinkSplashInfo.Watermark, newDlinkCustomSettings.Watermark))
				{
					networkChangedElements |= CustomSettingsElements.WATERMARK;
				}
			}
		}
		return networkChangedElements;
	}

	/// <summary>
	/// Raised after the logo sprite is replaced or cleared, and on every wipe.
	/// </summary>
	public static event Action E_OnLogoUpdated;

	public static event Action E_OnSplashUpdated;

	public static event Action E_OnWatermarkUpdated;

	/// <summary>
	/// Read at each download, so changing it affects the next file fetched.
	/// </summary>
	public static bool UseSystemDownloader = false;

	/// <summary>
	/// Holds the running sync coroutine so DownloadCustomContent can halt it.
	/// </summary>
	private static IEnumerator _downloadCoroutine;

	/// <summary>
	/// True from the start of DownloadCustomContent until an early return or the end of the
	/// coroutine; a halted coroutine does not reset it itself.
	/// </summary>
	public static bool IsDownloading;
}
