/*
 * Client session module for the HTC base; its static constructor is empty.
 */
namespace Networking
{
	public class ClientSessionController_HTC : SessionControllerClientModule<SessionControllerBase_HTC>
	{
		static ClientSessionController_HTC()
		{
		}
	}
}
