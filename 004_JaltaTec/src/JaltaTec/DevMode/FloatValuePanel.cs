/*
 * A component that carries a float ValuePanelController for DevModeController to assign.
 */
using UnityEngine;

namespace JaltaTec.DevMode
{
    public class FloatValuePanel : MonoBehaviour
    {
        public ValuePanelController<float> PanelController;
    }
}
