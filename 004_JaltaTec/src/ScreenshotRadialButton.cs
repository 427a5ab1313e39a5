/*
 * Radial menu button that takes a screenshot. The constructor tags it with ButtonNames.Screenshot,
 * stores the icons and the camera, and shows the on icon, which SetIcon and RefreshIcon never
 * change. PressButton hands the stored camera to ScreenShotManager.TakeScreenShot, whose calls
 * compile away except on Android and Windows standalone builds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotRadialButton : RadialMenuButton
{
    private Camera ScreenshotCamera;

    public ScreenshotRadialButton(Image image, Sprite onIcon, Sprite offIcon, UltimateRadialMenu.UltimateRadialButton button, Camera camera)
    {
        targetId = (byte) ButtonNames.Screenshot;

        m_iconImage = image;
        m_OnIcon = onIcon;
        m_OffIcon = offIcon;
        this.button = button;
        m_iconImage.sprite = m_OnIcon;
        ScreenshotCamera = camera;
    }

    public override void PressButton()
    {
        ScreenShotManager.TakeScreenShot(ScreenshotCamera);
    }

    public override void SetIcon(bool isOn)
    {
    }

    public override void RefreshIcon()
    {
    }

    public override void EnableButton()
    {
        button.EnableButton();
    }

    public override void DisableButton()
    {
        button.DisableButton();
    }
}
