/*
 * Direction of a sound fade: in or out.
 */
namespace JaltaTec.Utilities 
{
    public enum SoundFadeType
    {
        FadeIn,
        FadeOut
    }
}
