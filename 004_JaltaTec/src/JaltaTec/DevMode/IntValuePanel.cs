/*
 * A component that carries an int ValuePanelController for DevModeController to assign.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.DevMode
{
    public class IntValuePanel : MonoBehaviour
    {
        public ValuePanelController<int> PanelController;
    }
}
