/*
 * Tracks one search for a gallery's session, identified by gallery id and guided session key,
 * together with the room found for it. SetAsFound stores the room and raises E_Found; SetAsLost
 * and Cancel clear the same three fields but raise E_Lost or E_Canceled, and Cancel passes the
 * request itself to its handlers.
 */
using System;
using Photon.Realtime;

namespace Networking{
public class SessionSearchRequest
{
    public event Action<SessionSearchRequest> E_Canceled;

    public void Cancel()
    {
        FoundSession = false;
        FoundSessionName = "";
        FoundSessionObject = null;
        
        E_Canceled?.Invoke(this);
    }
    
    public event Action E_Found;
    public event Action E_Lost;
    
    public string GalleryId { get; protected set; }
    public bool FoundSession { get; protected set; }
    public string GuidedSessionKey { get; protected set; }

    public string FoundSessionName{get; private set;}
    public RoomInfo FoundSessionObject { get; private set; }

    public SessionSearchRequest(string galleryId, string guidedSessionKey)
    {
        GalleryId = galleryId;
        GuidedSessionKey = guidedSessionKey;
    }
    
    public void SetAsFound(RoomInfo roomInfo)
    {
        FoundSessionName = roomInfo.Name;
        FoundSessionObject = roomInfo;
        FoundSession = true;
        
        E_Found?.Invoke();
    }

    public void SetAsLost()
    {
        FoundSession = false;
        FoundSessionName = "";
        FoundSessionObject = null;
        
        E_Lost?.Invoke();
    }
}
}
