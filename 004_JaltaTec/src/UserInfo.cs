/*
 * Holds the signed-in user as parsed from server JSON and keeps one current instance in a static
 * property, mirrored in PlayerPrefs. Set replaces the instance, stores or deletes the cached JSON,
 * and raises E_Set. LoadFromPrefs restores it but skips temporary deep-link users. FromRawUser and
 * UpdateWith build copies tagged with their source, and tier-level thresholds decide the premium
 * and voice features.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class UserInfo
{
	public string Name;
	public string UserFullName;
	public string RootSpaceId;
	public Organization MainOrganization;
	public RemoteCustomSettings ProfileInfo;
	[JsonProperty("Trial", NullValueHandling = NullValueHandling.Ignore)]
	public bool Trial;

	/// <summary>
	/// A tier level of 1000 or more is premium, so 500 is not and 2000 is.
	/// </summary>
	[JsonIgnore] public bool IsPremium => UserTierLevel >= 1000;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public Networking.FollowMode? ForcedFollowMode { get; private set; }
	public string Hash;
	public string UserStatus;
	public string Email;
	public string PublicId;

	[JsonIgnore]
	public static UserInfo Instance { get; private set; }
	public static bool HasInstance => Instance != null;
	public static bool IsDevUser { get; private set; }

	public UserInfoSource Source;
	public enum UserInfoSource
	{
		Raw, 
		Default, 
		Deeplink, 
		Login
	}

	[JsonProperty("Tier")]
	public string UserTier;  //free/pro/premium/billing

	[JsonIgnore]
	public int UserTierLevel;  //-1/100/500/1000/2000

	[JsonIgnore]
	public string UserPhotonRegion;
	/// <summary>
	/// These private properties let the JSON keys PhotonRegion and TierLevel reach fields that are
	/// otherwise ignored, and they carry TierLevel as text.
	/// </summary>
	[JsonProperty("PhotonRegion")]
	private string PhotonRegionString
	{
		get => UserPhotonRegion.ToString();
		set => UserPhotonRegion = value;
	}
	[JsonProperty("TierLevel")]
	private string TierLevelString
	{
		get => UserTierLevel.ToString();
		set
		{
			// A value that is not an integer, e.g. "pro", leaves the level at 0.
			int tierLevel = 0;
			Int32.TryParse(value, out tierLevel);
			UserTierLevel = tierLevel;
		}
	}
	public static event Action E_Set;
	public static event Action E_Updated;
	/// <summary>
	/// With no user, or a user who is not premium, shared experiences are public.
	/// </summary>
	public static bool PublicSharedExperience => !HasInstance || !Instance.IsPremium;
	public static bool VoiceAssistantAvailable => HasInstance && Instance.UserTierLevel >= 2000;

	private static readonly UserInfo NullUserInfo = new UserInfo
	{
		Source = UserInfoSource.Default
	};
	

	public static void Set(UserInfo userInfo)
	{
		Instance = userInfo;
		// Set(null) also deletes the cached copy.
		StoreInPrefs(userInfo);
		E_Set.InvokeIfNotNull();
	}

	public override string ToString()
	{
		return "\nName: " + Name +
		"\nTier: " + UserTier +
		"\nRootSpaceId: " + RootSpaceId +
		"\nRegion: " + UserPhotonRegion +
		"\nOrganization: " + MainOrganization;
	}

	private static readonly string USER_INFO_PREFS_KEY = "USER_INFO";

	private static void StoreInPrefs(UserInfo userInfo)
	{
		// A temporary deep-link user, named dLinkTemp by FromRawUser, is never cached, and any
		// stored copy is deleted instead.
		if ((userInfo == null) || userInfo.Name.Equals("dLinkTemp"))
		{
			PlayerPrefs.DeleteKey(USER_INFO_PREFS_KEY);
			return;
		}

		try
		{
			string userData = JsonConvert.SerializeObject(userInfo);
			PlayerPrefs.SetString(USER_INFO_PREFS_KEY, userData);
		}
		catch (Exception)
		{

		}
	}

	public static void LoadFromPrefs()
	{
		try
		{
			if (PlayerPrefs.HasKey(USER_INFO_PREFS_KEY))
			{
				// A read or parse failure is swallowed, which leaves Instance unchanged and E_Set
				// unraised.
				var userInfo = JsonConvert.DeserializeObject<UserInfo>(PlayerPrefs.GetString(USER_INFO_PREFS_KEY, null));
				if (!userInfo.IsPremium && userInfo.Name.Equals("dLinkTemp"))
				{
					//a temporary deep link user is not restored
					Set(null);
				}
				else
				{
					Set(userInfo);
				}
			}
			else
			{
				Set(null);
			}
		}
		catch (Exception)
		{

		}
	}


	/// <summary>
	/// Reads userInfo.json from the desktop. A missing, empty or unparsable file gives null.
	/// </summary>
	public static UserInfo GetDevUserInfo()
	{
		string userDataString = "";
		string filePath = "";
		filePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/userInfo.json";

		if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
		{
			userDataString = File.ReadAllText(filePath);
		}

		if (!string.IsNullOrEmpty(userDataString))
		{
			try
			{
				return JsonConvert.DeserializeObject<UserInfo>(userDataString);
			}
			catch (Exception)
			{
				return null;
			}
		}

		return null;
	}

	/// <summary>
	/// The organization and profile settings are cloned too, so edits to them do not reach the
	/// original. Both must be non-null for this to work.
	/// </summary>
	public UserInfo Clone()
	{
		UserInfo clone = (UserInfo)this.MemberwiseClone();
        clone.MainOrganization = MainOrganization.Clone();
		clone.ProfileInfo = this.ProfileInfo.Clone();
		return clone;
	}

	public static UserInfo FromRawUser(UserInfo rawUserInfo, UserInfoSource source)
	{
		UserInfo newUserInfo = rawUserInfo.Clone();
		newUserInfo.Source = source;
		if (source == UserInfoSource.Deeplink)
		{
			// Deep-link copies are renamed: premium users become dLink and others become
			// dLinkTemp, which StoreInPrefs and LoadFromPrefs then skip.
			newUserInfo.Name = "dLink" + (rawUserInfo.IsPremium ? "" : "Temp");
		}
		return newUserInfo;
	}

	public void UpdateWith(UserInfo updatedUserInfo, RemoteSplashCustomContentInfo dlinkInfo)
	{
		// Instance is replaced directly, not through Set, with a copy of the update that keeps
		// this object's Source. The trial check below compares against this object and raises
		// E_Updated only when the flag differs.
		Instance = FromRawUser(updatedUserInfo, Source);
		GlobalCustomContentDownloader.DownloadCustomContent(updatedUserInfo.ProfileInfo, dlinkInfo);

		if (Trial != updatedUserInfo.Trial)
		{
			Instance.Trial = updatedUserInfo.Trial;
			E_Updated.InvokeIfNotNull();
		}
	}
}
