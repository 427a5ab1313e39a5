/*
 * Client session module for the GVR base, with no added behaviour.
 */
namespace Networking
{
	public class ClientSessionController_GVR : SessionControllerClientModule<SessionControllerBase_GVR>
	{
	}
}
