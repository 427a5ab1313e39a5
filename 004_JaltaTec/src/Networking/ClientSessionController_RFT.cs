/*
 * Client session module for the RFT base, with no added behaviour.
 */
namespace Networking
{
	public class ClientSessionController_RFT : SessionControllerClientModule<SessionControllerBase_RFT>
	{
	}
}
