using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Standalone input module that can log its state for InputDebug: pointer position, buttons
/// and the selected object.
/// </summary>
public class HaxInputModule : StandaloneInputModule
{
    public void PrintState()
    {
        var selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
        Debug.Log($"[HaxInputModule] pointer {Input.mousePosition} left {Input.GetMouseButton(0)} right {Input.GetMouseButton(1)} " +
                  $"touches {Input.touchCount} selected {(selected != null ? selected.name : "none")}");
    }
}
