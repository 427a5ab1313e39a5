// Stand-in for the Ultimate Radial Menu plug-in (see README): the menu keeps its buttons (registered with
// a callback, found by key, enabled or disabled, removed by index); the input manager is the base whose
// CustomInput hook the project overrides. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UltimateRadialButtonInfo
{
    public string name;
    public string key;
    public int id;
}

public class UltimateRadialMenu : MonoBehaviour
{
    public class UltimateRadialButton
    {
        public string key;
        public int id;
        public Action callback;
        public bool buttonDisabled;

        public void EnableButton() => buttonDisabled = false;
        public void DisableButton() => buttonDisabled = true;
    }

    public List<UltimateRadialButton> UltimateRadialButtonList = new List<UltimateRadialButton>();

    public bool RadialMenuActive { get; private set; }

    public void DisableRadialMenu() => RadialMenuActive = false;

    public void RegisterToRadialMenu(Action buttonCallback, UltimateRadialButtonInfo buttonInfo)
    {
        UltimateRadialButtonList.Add(new UltimateRadialButton { key = buttonInfo.key, id = buttonInfo.id, callback = buttonCallback });
    }

    public void RemoveRadialButton(int buttonIndex)
    {
        if (buttonIndex >= 0 && buttonIndex < UltimateRadialButtonList.Count)
        {
            UltimateRadialButtonList.RemoveAt(buttonIndex);
        }
    }
}

public class UltimateRadialMenuInputManager : MonoBehaviour
{
    /// <summary>Hook for custom input devices; the base changes nothing.</summary>
    public virtual void CustomInput(ref bool enableMenu, ref bool disableMenu, ref Vector2 input, ref float distance, ref bool inputDown, ref bool inputUp, int radialMenuIndex)
    {
    }
}
