// Stand-in for the CurvedUI plug-in (namespace CurvedUI; see README): the components the files add or
// configure. The canvas is not curved; the standard UI raycast stays in charge.
using UnityEngine;

namespace CurvedUI
{
    public class CurvedUIInputModule : MonoBehaviour
    {
        public enum CUIControlMethod { MOUSE = 0, CUSTOM_RAY = 1 }
    }

    public class CurvedUISettings : MonoBehaviour
    {
        public CurvedUIInputModule.CUIControlMethod ControlMethod { get; set; }
    }

    public class CurvedUIVertexEffect : MonoBehaviour
    {
    }

    public class CurvedUIInputFieldCaret : MonoBehaviour
    {
    }

    public class PointerGraphicRaycaster : MonoBehaviour
    {
    }
}
