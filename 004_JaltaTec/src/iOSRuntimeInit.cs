/// <summary>
/// Registers an empty method that Unity runs once after the first scene loads.
/// </summary>
public class iOSRuntimeInit : UnityEngine.MonoBehaviour
{
	[UnityEngine.RuntimeInitializeOnLoadMethod]
	static void Init()
	{
	}
}
