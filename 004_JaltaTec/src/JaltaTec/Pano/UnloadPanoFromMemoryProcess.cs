/*
 * Abstract base of the pano unload processes, fixing their request type.
 */
namespace JaltaTec.Pano
{
	public abstract class UnloadPanoFromMemoryProcess : Process<UnloadPanoFromMemoryRequest>
	{
	}
}
