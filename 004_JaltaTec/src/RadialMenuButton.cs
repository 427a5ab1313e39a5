/*
 * Base for radial menu entries that wrap an UltimateRadialButton together with an icon image and
 * on and off sprites. Subclasses define what a press, an icon change and enabling do. IsRegistered
 * is true when the wrapped button is not null.
 */
using UnityEngine.UI;
using UnityEngine;
using static UltimateRadialMenu;

public abstract class RadialMenuButton
{
    public int targetId = -1;
    public bool IsRegistered => !button.IsNull();

    protected Image m_iconImage;
    protected Sprite m_OnIcon;
    protected Sprite m_OffIcon;
    protected UltimateRadialButton button;

    public int GetButtonIndex()
    {
        return button.id;
    }
    public abstract void PressButton();
    public abstract void SetIcon(bool isOn);
    public abstract void RefreshIcon();
    public abstract void EnableButton();
    public abstract void DisableButton();
}
