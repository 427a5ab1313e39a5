/*
 * Kinds of asset: a game object or a script.
 */
namespace JaltaTec
{
	public enum AssetType
	{
		GameObject,
		Script
	}
}
