/*
 * Requests one Android runtime permission and waits for the app to regain focus after the system
 * dialog. It then records in PermissionAllowed whether the permission was granted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Android;

public class PermissionChecker : MonoBehaviour
{
    string CurrentlyAskedPermission;
    public bool PermissionAllowed = false;
    private bool refocused = false;

    public void OnApplicationFocus(bool hasFocus)
    {

        if (hasFocus)
        {
            // Focus changes while no request is pending are ignored. Clearing the permission and
            // setting refocused lets WaitForFocus finish.
            if (string.IsNullOrEmpty(CurrentlyAskedPermission))
                return;

            if (Permission.HasUserAuthorizedPermission(CurrentlyAskedPermission))
            {
                PermissionAllowed = true;
            }
            else
            {
                PermissionAllowed = false;
            }
            CurrentlyAskedPermission = "";
            refocused = true;
        }
    }

    public IEnumerator StartPermissionRequest(string permission)
    {

        // An empty permission ends at once and leaves PermissionAllowed unchanged. A permission
        // that is already granted returns after one frame without prompting.
        if (!string.IsNullOrEmpty(permission))
        {
            PermissionAllowed = Permission.HasUserAuthorizedPermission(permission);

            if (PermissionAllowed)
                yield return null;
            else
            {
                refocused = false;
                CurrentlyAskedPermission = permission;
                Permission.RequestUserPermission(permission);

                yield return WaitForFocus();

            }
        }
    }

    private IEnumerator WaitForFocus()
    {
        while (!refocused)
        {
            yield return null;
        }
    }

    public void FinishedPermissionGranting()
    {
        enabled = false;
    }
}
