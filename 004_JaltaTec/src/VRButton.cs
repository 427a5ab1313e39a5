/*
 * A keyboard key that, when its click handler runs, sends its KeyCode to the group's VRKeyboard if
 * one is assigned, or else to the group's VRNumericKeyboard. Awake replaces TextComponent with the
 * first child Text.
 */
using AngleSharp.Dom;
using Networking;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VibrantCode.VKeyboard;

public class VRButton : Button
{
    [SerializeField]
    public string KeyCode;
    [SerializeField]
    public Text TextComponent;
    public VRButtonsGroup ButtonsGroup;

    protected override void Awake()
    {
        TextComponent = gameObject.GetComponentInChildren<Text>();
    }

    public void OnButtonClick()
    {
        if (ButtonsGroup.VRKeyboard != null)
        {
            ButtonsGroup.VRKeyboard.CallKeyDown(KeyCode);
        }
        else
        {
            ButtonsGroup.VRNumericKeyboard.CallKeyDown(KeyCode);
        }
    }


}
