using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floor plan button: each click raises ToggleFloorplanAction, which the floor plan viewer
/// answers by opening or closing the plan.
/// </summary>
[RequireComponent(typeof(Button))]
public class FloorplanButtonController : MonoBehaviour
{
    public static event Action ToggleFloorplanAction;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() => ToggleFloorplanAction?.Invoke());
    }
}
