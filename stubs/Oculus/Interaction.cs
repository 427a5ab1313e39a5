// Stand-in for the Oculus Interaction SDK's hand and controller visuals (as the project's copy extends them) (device; see README).
// No hands or controllers are tracked, so nothing is drawn; the visibility flags are kept.
using UnityEngine;

namespace Oculus.Interaction
{
    public class HandVisual : MonoBehaviour
    {
        public static bool localAvtarIsVisible;

        public void UpdateVisibility()
        {
        }
    }
}

namespace Oculus.Interaction.Input.Visuals
{
    public class OVRControllerVisual : MonoBehaviour
    {
        public static bool localAvatarIsVisible;

        public void ForceUpdate()
        {
        }
    }
}
