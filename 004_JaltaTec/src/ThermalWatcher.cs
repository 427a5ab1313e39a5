/*
 * Holds Inspector references to a button and a text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThermalWatcher : MonoBehaviour
{
    [SerializeField] private Button _dumpButton;
    [SerializeField] private Text   _text;
}
