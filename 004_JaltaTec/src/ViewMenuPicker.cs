/*
 * Controls an animated view menu and the four views it selects between. The chosen tab index and
 * the open flag are static, so they outlive this instance. Choosing a view always closes the menu,
 * and it also hides or reopens the on-screen keyboard depending on whether the add-tour tab (index
 * 1) is involved. The project button shows only on the tour tab, and only when the current view
 * belongs to a project.
 */
using JaltaTec.Pano;
using UnityEngine;

public class ViewMenuPicker : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; the latest awakened picker becomes the shared instance.
    /// </summary>
    public static ViewMenuPicker Instance; 
    
    [SerializeField] Transform TourView;
    [SerializeField] Transform AddTourView;
    [SerializeField] Transform SettingsView;
    [SerializeField] Transform VRAskView;
    
    [SerializeField] Transform ViewMenu;
    [SerializeField] Transform CloseMenuButton;
    
    [SerializeField] CustomToggle GyroToggle;
    [SerializeField] CustomToggle BGMToggle;
    
    [SerializeField] Transform ProjectPopButton;

    [SerializeField] Animator MenuAnimator;
    
    /// <summary>
    /// Static index of the last selected view, which HideViewMenu reads to decide whether to reopen
    /// the keyboard.
    /// </summary>
    public static int selectedMenuTab = 0;
    /// <summary>
    /// Static open flag; it can still be true from an earlier instance when a new one awakes.
    /// </summary>
    public static bool viewMenuActive = false;

    private int animatorOpenStateTriggerHash = Animator.StringToHash("Open");
    private int animatorCloseStateTriggerHash = Animator.StringToHash("Close");

    public void Awake()
    {
        Instance = this;
        SetCloseMenuButtonVisibility(false);
        // Selecting tab 0 also runs HideViewMenu and hides the keyboard; HideViewMenu only sets
        // Close if viewMenuActive is still true from earlier.
        SetActiveView(0);
        
        GyroToggle.Initialize();
        BGMToggle.Initialize();
    }

    public void OnEnable()
    {
        // The VR-ask tab is not restored on enable; it falls back to the tour tab.
        if (selectedMenuTab == 3)
        {
            SetActiveView(0);
        }

        // The close button appears only when a ContentManager exists and a gallery is selected.
        if (ContentManager.HasInstance && !ContentManager.Instance.SelectedGallery.IsNull())
        {
            SetCloseMenuButtonVisibility(true);
        }
        else
        {
            SetCloseMenuButtonVisibility(false);
        }
    }

    public void Toggle()
    {
        if(viewMenuActive)
        {
            HideViewMenu();
        }
        else
        {
            ShowViewMenu();
        }
    }

    /// <summary>
    /// No guard against a second call; each call sets Open again and hides any visible keyboard so
    /// it does not cover the menu.
    /// </summary>
    public void ShowViewMenu()
    {
        viewMenuActive = true;
        ViewMenu.gameObject.SetActive(true);

        if (TouchScreenKeyboard.visible)
        {
            SYVITIXKeyboardController.HideKeyboard();
        }
        
        MenuAnimator.SetTrigger(animatorOpenStateTriggerHash);
    }

    /// <summary>
    /// Only the flag and the Close trigger change here; the ViewMenu object stays active.
    /// </summary>
    public void HideViewMenu()
    {
        if(!viewMenuActive) return;
        
        viewMenuActive = false;
        
        // Reopens the keyboard when the remembered tab is add-tour.
        if(selectedMenuTab == 1)
            SYVITIXKeyboardController.ReopenKeyboard();

        MenuAnimator.SetTrigger(animatorCloseStateTriggerHash);
    }

    public void SetCloseMenuButtonVisibility(bool value)
    {
        CloseMenuButton.gameObject.SetActive(value);
    }

    /// <summary>
    /// Every case runs HideViewMenu before selectedMenuTab is updated, so it sees the previous tab.
    /// Example: moving from tab 1 to tab 0 with the menu open first reopens the keyboard, then
    /// hides it because the new view is not 1. An index outside 0 to 3 changes no view and does not
    /// hide the menu, but it is still stored and the keyboard is still hidden.
    /// </summary>
    public void SetActiveView(int view)
    {
        switch(view)
        {
            case 0:
                TourView.gameObject.SetActive(true);
                AddTourView.gameObject.SetActive(false);
                SettingsView.gameObject.SetActive(false);
                VRAskView.gameObject.SetActive(false);
                HideViewMenu();
                break;
            case 1:
                TourView.gameObject.SetActive(false);
                AddTourView.gameObject.SetActive(true);
                SettingsView.gameObject.SetActive(false);
                VRAskView.gameObject.SetActive(false);
                HideViewMenu();
                break;
            case 2:
                TourView.gameObject.SetActive(false);
                AddTourView.gameObject.SetActive(false);
                SettingsView.gameObject.SetActive(true);
                VRAskView.gameObject.SetActive(false);
                HideViewMenu();
                break;
            case 3:
                TourView.gameObject.SetActive(false);
                AddTourView.gameObject.SetActive(false);
                SettingsView.gameObject.SetActive(false);
                VRAskView.gameObject.SetActive(true);
                HideViewMenu();
                break;
        }

        if (view != 1)
        {
            SYVITIXKeyboardController.HideKeyboard();
        }

        selectedMenuTab = view;
        RefreshProjectButtonVisibility();
    }

    /// <summary>
    /// Hidden on every tab but the tour tab; on tab 0 it shows only when a ContentManager exists
    /// and reports that the view is in a project.
    /// </summary>
    public void RefreshProjectButtonVisibility()
    {
        if(selectedMenuTab != 0)
        {
            ProjectPopButton.gameObject.SetActive(false);
            return;
        }

        ProjectPopButton.gameObject.SetActive(ContentManager.HasInstance && ContentManager.Instance.ViewIsInProject());
    }
}
