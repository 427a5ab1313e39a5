using Oculus.Avatar2;

/// <summary>
/// The local user's Oculus avatar. LocalAvatarSpawner enables it once the platform user lookup has
/// answered; it then loads that user's avatar, and the session controller records its pose stream.
/// </summary>
public class theVLocalAvatar : OvrAvatarEntity
{
    private bool _listeningForLoad;

    /// <summary>True once the user's avatar has loaded, so its hand joints exist for the pointer.</summary>
    public bool assetsFinishedLoading { get; private set; }

    /// <summary>
    /// The component starts disabled; this runs when the spawner first enables it. Without a known
    /// Oculus id (lookup failed) no user avatar is loaded.
    /// </summary>
    private void Start()
    {
        if (!_listeningForLoad)
        {
            _listeningForLoad = true;
            OnUserAvatarLoadedEvent.AddListener(_ => assetsFinishedLoading = true);
        }

        if (LocalAvatarSpawner.OculusID == 0)
        {
            return;
        }

        _userId = LocalAvatarSpawner.OculusID;
        LoadUser();
    }
}
