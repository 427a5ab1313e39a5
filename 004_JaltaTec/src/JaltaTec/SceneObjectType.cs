
/*
 * Two categories of scene object: standalone or utility.
 */
namespace JaltaTec
{
    public enum SceneObjectType
    {
        Standalone,
        Utility
    }
}
