using Oculus.Avatar2;

/// <summary>
/// Another session player's Oculus avatar, spawned at that player's seat. It loads the player's
/// avatar by the id the player publishes and replays the pose stream the player sends.
/// </summary>
public class theVRemoteAvatar : OvrAvatarEntity
{
    private bool _listeningForLoad;

    /// <summary>True once the player's avatar has loaded; until then the avatar stays hidden.</summary>
    public bool assetsFinishedLoading { get; private set; }

    /// <summary>Set by the session controller when the skeleton has loaded; stream data is applied only then.</summary>
    public bool skeletonLoaded { get; set; }

    /// <summary>Loads the avatar of a player known by plain Oculus user id (Rift).</summary>
    public void LoadRemoteUserCdnAvatar(ulong userId)
    {
        LoadUserAvatar(userId);
    }

    /// <summary>Loads the avatar of a player known by org-scoped id (Quest).</summary>
    public void LoadRemoteUserCdnAvatarScoped(ulong scopedUserId)
    {
        LoadUserAvatar(scopedUserId);
    }

    /// <summary>
    /// An id of 0 means the player has not published one yet; the session controller calls again
    /// when it arrives.
    /// </summary>
    private void LoadUserAvatar(ulong userId)
    {
        if (userId == 0)
        {
            return;
        }

        if (!_listeningForLoad)
        {
            _listeningForLoad = true;
            OnUserAvatarLoadedEvent.AddListener(_ => assetsFinishedLoading = true);
        }

        _userId = userId;
        LoadUser();
    }
}
