/*
 * Shows one of four HUD views at a time, chosen by an index or by the current value of a dropdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDTabPicker : MonoBehaviour
{
    [SerializeField] Transform TourView;
    [SerializeField] Transform AddTourView;
    [SerializeField] Transform SettingsView;
    [SerializeField] Transform VRAskView;
    [SerializeField] private Dropdown _dropdown;

    /// <summary>
    /// Starts on the tour view; VRAskView keeps whatever state it has in the scene.
    /// </summary>
    private void Awake()
    {
        TourView.gameObject.SetActive(true);
        AddTourView.gameObject.SetActive(false);
        SettingsView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the dropdown's current index, so the dropdown options must follow the order 0 to 3 used
    /// below.
    /// </summary>
    public void SetActiveView()
    {
        SetActiveView(_dropdown.value);
    }

    public void SetActiveView(int view)
    {
        // Indices outside 0 to 3 match no case and leave every view as it was.
        switch (view)
        {
            case 0:
                TourView.gameObject.SetActive(true);
                AddTourView.gameObject.SetActive(false);
                SettingsView.gameObject.SetActive(false);
                VRAskView.gameObject.SetActive(false);
                break;
            case 1:
                TourView.gameObject.SetActive(false);
                AddTourView.gameObject.SetActive(true);
                SettingsView.gameObject.SetActive(false);
                VRAskView.gameObject.SetActive(false);
                break;
            case 2:
                TourView.gameObject.SetActive(false);
                AddTourView.gameObject.SetActive(false);
                SettingsView.gameObject.SetActive(true);
                VRAskView.gameObject.SetActive(false);
                break;
            case 3:
                TourView.gameObject.SetActive(false);
                AddTourView.gameObject.SetActive(false);
                SettingsView.gameObject.SetActive(false);
                VRAskView.gameObject.SetActive(true);
                break;
        }
    }
}
