/*
 * Connection health levels, from Ok through NoConnection, plus Undefined, which is given its own
 * explicit value.
 */
namespace JaltaTec
{
	public enum ConnectionStatus
	{
		Ok,
		Warning,
		NoConnection,
		Undefined = 42
	}
}
