/*
 * Switches a developer panel between a general tab and a depth map tab. While the depth map tab is
 * open, it stops the tracking space from turning during mouse drags over UI. Instance finds the
 * component in the scene on first use and caches it.
 */
using JaltaTec.InputManagement;
using UnityEngine;

public class DevPanelTabManager : MonoBehaviour
{
    public Transform GeneralTab;
    public Transform DepthmapTab;
    public Transform TrackingSpace;
    public Transform WarningScreen;

    private bool tabActive;
    private Quaternion rotation;

    public void ShowTab(int tabID)
    {
        // Tab changes are ignored while the warning screen is shown.
        if (WarningScreen.gameObject.activeInHierarchy)
            return;

        // IDs other than 0 and 1 change nothing.
        switch (tabID)
        {
            case 0:
                GeneralTab.gameObject.SetActive(true);
                DepthmapTab.gameObject.SetActive(false);
                tabActive = false;
                break;
            
            case 1:
                GeneralTab.gameObject.SetActive(false);
                DepthmapTab.gameObject.SetActive(true);
                tabActive = true;
                break;
        }
    }

    public void OnDisable()
    {
        tabActive = false;
    }

    public void Update()
    {
        if (DepthmapTab.gameObject.activeInHierarchy && tabActive)
        {
            // The rotation is recorded on every frame that has no drag over UI, so a drag over UI
            // restores the last rotation recorded.
            if (!Input.GetMouseButton(0) || !InputManager.Instance.IsOverUI)
            {
                rotation = TrackingSpace.localRotation;
                tabActive = true;
            }
        }

        if (tabActive && Input.GetMouseButton(0) && InputManager.Instance.IsOverUI)
        {
            TrackingSpace.localRotation = rotation;
        }
    }

    #region singleton

    private static DevPanelTabManager _instance;
    public static DevPanelTabManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DevPanelTabManager>();
            }
            return _instance;
        }
    }

    #endregion
}
