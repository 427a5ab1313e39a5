using System;
using Networking;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "leave a mark" button, shown only in a session room; a click raises LeaveMarkAction, which
/// the session controller turns into a mark placement.
/// </summary>
[RequireComponent(typeof(Button))]
public class MarkButtonController : MonoBehaviour
{
    public static Action LeaveMarkAction;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => LeaveMarkAction.InvokeIfNotNull());
        NetStateManager.E_StateChanged += OnNetStateChanged;
        OnNetStateChanged(NetStateManager.CurrentStateType);
    }

    private void OnDestroy()
    {
        NetStateManager.E_StateChanged -= OnNetStateChanged;
    }

    private void OnNetStateChanged(NetStateType state)
    {
        gameObject.SetActive(state == NetStateType.InRoom);
    }
}
