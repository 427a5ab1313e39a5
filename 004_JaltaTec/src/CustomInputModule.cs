/*
 * UI input module that processes input only while the app is in the HUD state and XR is off.
 * State-change subscriptions flip the shouldActivateModule flag. The first instance is kept in a
 * static field so isModuleActive can report whether the module is running.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

public class CustomInputModule : StandaloneInputModule
{
    private static CustomInputModule _instance;

    public static bool isModuleActive
    {
        get { return _instance._isModuleActive; }
    }
    private bool _isModuleActive;
    private bool shouldActivateModule;
    private bool wasActive;

    protected override void Awake()
    {
        base.Awake();

        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            // A later copy removes only this component and leaves its GameObject in place.
            Destroy(this);
        }

        MonoSingleton<JaltaTec.StateManager>.Instance.SubscribeToStateChangeEvent("HUD", () => shouldActivateModule = true);
        MonoSingleton<JaltaTec.StateManager>.Instance.SubscribeToStateChangeEvent("Default", () => shouldActivateModule = false);
    }

    public override void ActivateModule()
    {
        base.ActivateModule();
        // Restores the previous selection, or else the event system's first selected object, so
        // navigation has a target on activation.
        var toSelect = eventSystem.currentSelectedGameObject ?? eventSystem.firstSelectedGameObject;
        eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        _isModuleActive = true;
    }

    public override void DeactivateModule()
    {
        base.DeactivateModule();
        _isModuleActive = false;
    }

    public override bool ShouldActivateModule()
    {
        var shouldActivate =  base.ShouldActivateModule() && shouldActivateModule && !XRSettings.enabled;
        if (shouldActivate != wasActive)
        {
            wasActive = shouldActivate;
        }
        return shouldActivate;
    }
}
