/*
 * Initializes the Oculus platform SDK for the app's whole lifetime, records the logged-in user's
 * id and checks the entitlement. Request results arrive through the callbacks that Update pumps
 * each frame, so none of the handlers run during Awake.
 */
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine;

public class OculusPlatformManager : MonoBehaviour
{
    public static ulong OculusUserID { get; private set; }
	public static ulong ScopedID { get; private set; }

	[SerializeField] private CanvasGroup m_mainCanvasGroup;


	private void Awake()
    {
        DontDestroyOnLoad(this);
        Core.Initialize(default);
		Users.GetLoggedInUser().OnComplete(HandleLoggedInUserRetrieval);
		CheckOculusEntitlements();
	}

	private void HandleLoggedInUserRetrieval(Message<User> message)
	{
		// On error OculusUserID keeps its previous value, which is 0 unless it was set before.
		if (!message.IsError) OculusUserID = message.GetUser().ID;
	}

	private void HandleScopedIdResponse(Message<OrgScopedID> message) 
	{
		OrgScopedID data = message.GetOrgScopedID();
		if (!data.IsNull()) ScopedID = data.ID;
	}



    void Update()
    {
        Request.RunCallbacks(0); // run platform SDK callbacks every frame
    }

	private void CheckOculusEntitlements()
	{
		Entitlements.IsUserEntitledToApplication().OnComplete(
			arg =>
			{
				if (arg.IsError)
				{
					// When the entitlement check fails, the UI stops accepting input and two
					// toasts are queued. The app quits only once the toast queue empties, so both
					// messages are shown first.
					m_mainCanvasGroup.interactable = false;
					GlobalToastPoster.Post("Missing application entitlement", 0f);
					GlobalToastPoster.Post("Terminating application...", 0f);
					GlobalToastPoster.E_QueueEmptied += () => UnityEngine.Application.Quit();
				}
			});
	}
}
