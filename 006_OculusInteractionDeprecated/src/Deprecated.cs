/*
 * Declares two empty marker attributes, both marked obsolete, so the compiler warns wherever
 * either one is applied.
 */
namespace Oculus.Interaction.Deprecated
{
    [System.Obsolete("Replaced by HandleEntityResolutionFailureAttribute")]
    public class OnConduitFailedParameterResolutionAttribute : System.Attribute
    {
    }

    [System.Obsolete("Replaced by HandleEntityResolutionFailure")]
    public class HandleEntityResolutionFailureAttribute : System.Attribute
    {
    }
}
