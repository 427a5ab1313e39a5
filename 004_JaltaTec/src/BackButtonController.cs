using System;

/// <summary>
/// The back button's actions that the content manager, the HUD and the floor plan viewer hook into. On this
/// build JaltaTec.BackButtonHandler handles the back button itself, calling those objects directly.
/// </summary>
public static class BackButtonController
{
    public static event Action BackAction;
    public static event Action ToggleHUDAction;
    public static event Action CloseFloorplanAction;

    /// <summary>
    /// Set by the floor plan viewer while its plan is open.
    /// </summary>
    public static bool OpenedFloorplan;
}
