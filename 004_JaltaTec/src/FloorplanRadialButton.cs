using UnityEngine;
using UnityEngine.UI;
using static UltimateRadialMenu;


/// <summary>
/// Radial menu entry for the floor plan. It is enabled only while the viewer has a plan.
/// </summary>
public class FloorplanRadialButton : RadialMenuButton
{
    public FloorplanRadialButton(Image image, Sprite onIcon, Sprite offIcon, UltimateRadialButton button)
    {
        targetId = 5;
        m_iconImage = image;
        m_OnIcon = onIcon;
        m_OffIcon = offIcon;
        this.button = button;
        DisableButton();
        // Requires the viewer to exist at construction, since Instance is used directly here
        // without a HasInstance check.
        MonoSingleton<FloorPlanViewer>.Instance.E_OnFloorplanSet += OnFloorplanSet;
    }

    public override void PressButton()
    {
        if (SingletonBasis<FloorPlanViewer>.HasInstance)
            MonoSingleton<FloorPlanViewer>.Instance.Toggle();
    }

    public override void SetIcon(bool isOn)
    {
    }

    /// <summary>
    /// The bool argument is ignored; RefreshIcon re-reads HasFloorplan instead.
    /// </summary>
    private void OnFloorplanSet(bool eventStub)
    {
        RefreshIcon();
    }

    public override void RefreshIcon()
    {
        if (SingletonBasis<FloorPlanViewer>.HasInstance && MonoSingleton<FloorPlanViewer>.Instance.HasFloorplan)
            EnableButton();
        else
            DisableButton();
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
