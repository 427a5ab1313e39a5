/// <summary>
/// On Awake, enlarges the mesh bounds to a 99999-unit cube centered at the origin, so the renderer
/// is not culled as off-screen.
/// </summary>
public class DisableFrustumCulling : UnityEngine.MonoBehaviour
{
    float boundsVal = 99999f;
    UnityEngine.Mesh mesh;
    private void Awake()
    {
        mesh = GetComponent<UnityEngine.MeshFilter>().mesh;
        mesh.bounds = new UnityEngine.Bounds(UnityEngine.Vector3.zero, new UnityEngine.Vector3(boundsVal, boundsVal, boundsVal));
    }
}
