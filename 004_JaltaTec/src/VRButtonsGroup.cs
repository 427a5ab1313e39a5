/*
 * Holds the keyboard controllers and GroupId that VRButton instances forward keys to.
 */
using UnityEngine;

public class VRButtonsGroup : MonoBehaviour
{
    public VRKeyboardController VRKeyboard;
    public VRNumericKeyboardController VRNumericKeyboard;
    public string GroupId;
}
