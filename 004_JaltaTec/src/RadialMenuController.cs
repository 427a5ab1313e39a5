/*
 * Drives a radial menu in VR: it wraps seven named menu buttons in button objects that swap on/off
 * icons, attaches the menu to a hand or controller when it opens or closes, and routes presses to
 * those objects. The static MenuActive flag is the shared state: setting it true disables the
 * laser pointer and locks hand input, and either value is copied to InputManager.forceDisable.
 * Start fills the button dictionary that PressButton, RegisterButton, RemoveButton, EnableButton
 * and DisableButton read, so it must run before any of them.
 */
using System;
using System.Collections.Generic;
using JaltaTec.Utilities;
using JaltaTec.UI;
using JaltaTec.InputManagement;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class RadialMenuController : MonoBehaviour
{
    /// <summary>
    /// Keys must match the key of a button in RadialMenu.UltimateRadialButtonList, since
    /// GetRadialMenuButton looks buttons up by these strings.
    /// </summary>
    private string AUDIO_BUTTON_KEY = "AudioButton";
    private string VOIP_BUTTON_KEY = "VoipButton";
    private string VA_BUTTON_KEY = "VAButton";
    private string DRAW_BUTTON_KEY = "DrawButton";
    private string PRES_BUTTON_KEY = "PresButton";
    private string FLOOR_BUTTON_KEY = "FloorplanButton";
    private string SCREENSHOT_BUTTON_KEY = "ScreenshotButton";

    [Header("Menu positioning")]
    [SerializeField] public UltimateRadialMenu RadialMenu;
    [SerializeField] public RectTransform rectRadialMenu;

    /// <summary>
    /// Static, so every controller instance and any other caller share one open/closed state.
    /// </summary>
    protected static bool _menuActive;
    public static bool MenuActive {
        get { return _menuActive; }
        set
        {

            // Opening the menu turns off the laser pointer and locks hand input; closing only
            // releases the lock.
            if (value) // We're entering the menu
            {
                LaserPointer.Instance.Disable();
                HandInputSelector.RadialMenuLock = true;
            }
            else //Leaving menu
            {
                HandInputSelector.RadialMenuLock = false;
            }


            // Input is force-disabled exactly while the menu is open.
            InputManager.forceDisable = value;
            _menuActive = value;
        } // Disable input
    }

    /// <summary>
    /// Last MenuActive value seen by Update; a difference means the menu opened or closed since the
    /// previous frame.
    /// </summary>
    public bool prevActive = false;
    private Transform _radialMenuTransform;

    private Dictionary<String, RadialMenuButton> _radialMenuButtons;

    [Header("Audio button")]
    [SerializeField] private Image m_soundIconImage;
    [SerializeField] private Sprite m_soundOnIcon;
    [SerializeField] private Sprite m_soundOffIcon;

    [Header("Voip button")]
    [SerializeField] private Image m_micIconImage;
    [SerializeField] private Sprite m_micOnIcon;
    [SerializeField] private Sprite m_micOffIcon;

    [Header("VA button")]
    [SerializeField] private Image m_VAIconImage;
    [SerializeField] private Sprite m_VAOnIcon;
    [SerializeField] private Sprite m_VAOffIcon;

    [Header("Drawing button")]
    [SerializeField] private Image m_drawIconImage;
    [SerializeField] private Sprite m_drawOnIcon;
    [SerializeField] private Sprite m_drawOffIcon;

    [Header("Presenter button")]
    [SerializeField] private Image m_presIconImage;
    [SerializeField] private Sprite m_presOnIcon;
    [SerializeField] private Sprite m_presOffIcon;

    [Header("Floorplan button")]
    [SerializeField] private Image m_floorIconImage;
    [SerializeField] private Sprite m_floorOnIcon;
    [SerializeField] private Sprite m_floorOffIcon;

    [Header("Floorplan button")]
    [SerializeField] private Image m_screenshotIconImage;
    [SerializeField] private Sprite m_screenshotOnIcon;
    [SerializeField] private Sprite m_screenshotOffIcon;
    [SerializeField] private Camera ScreenShotCamera;

    /// <summary>
    /// Which controller hand the menu was last attached to, compared each frame to follow hand
    /// switches.
    /// </summary>
    private bool onRightHand = false;

    void Start()
    {
        // Without a menu the component disables itself, so Update never runs with unset fields.
        if (RadialMenu.IsNull())
        {
            this.enabled = false;
            return;
        }

        OVRManager.InputFocusLost += OnInputFocusLost;
        _radialMenuTransform = RadialMenu.transform;

        // Dictionary.Add throws on a repeated key, so each key constant must stay distinct.
        _radialMenuButtons = new Dictionary<string, RadialMenuButton>();
        // GetRadialMenuButton yields null when the menu has no button with that key, and that null
        // is passed to the wrapper.
        _radialMenuButtons.Add(AUDIO_BUTTON_KEY, new AudioRadialButton(m_soundIconImage, m_soundOnIcon, m_soundOffIcon, GetRadialMenuButton(AUDIO_BUTTON_KEY)));
        _radialMenuButtons.Add(VOIP_BUTTON_KEY, new VoIPRadialButton(m_micIconImage, m_micOnIcon, m_micOffIcon, GetRadialMenuButton(VOIP_BUTTON_KEY)));
        _radialMenuButtons.Add(VA_BUTTON_KEY, new VARadialButton(m_VAIconImage, m_VAOnIcon, m_VAOffIcon, GetRadialMenuButton(VA_BUTTON_KEY)));
        _radialMenuButtons.Add(DRAW_BUTTON_KEY, new DrawingRadialButton(m_drawIconImage, m_drawOnIcon, m_drawOffIcon, GetRadialMenuButton(DRAW_BUTTON_KEY)));
        _radialMenuButtons.Add(PRES_BUTTON_KEY, new PresenterRadialButton(m_presIconImage, m_presOnIcon, m_presOffIcon, GetRadialMenuButton(PRES_BUTTON_KEY)));
        _radialMenuButtons.Add(FLOOR_BUTTON_KEY, new FloorplanRadialButton(m_floorIconImage, m_floorOnIcon, m_floorOffIcon, GetRadialMenuButton(FLOOR_BUTTON_KEY)));
        _radialMenuButtons.Add(SCREENSHOT_BUTTON_KEY, new ScreenshotRadialButton(m_screenshotIconImage, m_screenshotOnIcon, m_screenshotOffIcon, GetRadialMenuButton(SCREENSHOT_BUTTON_KEY), ScreenShotCamera));
    }

    public void Update()
    {
        // Placement runs once per open or close transition, not every frame.
        if (prevActive != MenuActive)
        {
            prevActive = MenuActive;
            if (HandInputSelector.UseHands)
            {
                // With hand tracking the menu is parented to the non-dominant hand anchor with a
                // fixed offset and tilt.
                rectRadialMenu.SetParent(HandInputSelector.Instance.GetNonDominantHandAnchor());

                rectRadialMenu.anchoredPosition3D = new Vector3(0.05f, -0.05f, 0.2f);
                rectRadialMenu.localEulerAngles = new Vector3(-120, -90, 0);
                _radialMenuTransform.localEulerAngles = new Vector3(20, 0, 0);
            }
            else
            {
                // With controllers the menu is parented to the parent of the input selector's
                // transform and the current hand is recorded.
                rectRadialMenu.SetParent(HandInputSelector.Instance.transform.parent);
                onRightHand = HandInputSelector.rightHand;
                rectRadialMenu.anchoredPosition3D = new Vector3(0.01f, 0.045f, 0.015f);
                _radialMenuTransform.localEulerAngles = new Vector3(20, 0, 0);
                rectRadialMenu.localEulerAngles = new Vector3(70, 0, 0);
            }
        }
        // While the menu is open on controllers, placement is reapplied whenever the rightHand
        // flag changes.
        if (MenuActive && !HandInputSelector.UseHands) //Switch between hands if changed
        {
            if(onRightHand != HandInputSelector.rightHand)
            {
                rectRadialMenu.SetParent(HandInputSelector.Instance.transform.parent);
                onRightHand = HandInputSelector.rightHand;
                rectRadialMenu.anchoredPosition3D = new Vector3(0.01f, 0.045f, 0.015f);

                _radialMenuTransform.localEulerAngles = new Vector3(20, 0, 0);
                rectRadialMenu.localEulerAngles = new Vector3(70, 0, 0);
            }
        }

        // The R key fires the screenshot button whether or not the menu is open.
        if (Input.GetKeyDown(KeyCode.R))
            PressButton(SCREENSHOT_BUTTON_KEY);

    }

    /// <summary>
    /// Unknown keys do nothing; a known key runs the button's action, hides the menu and sets
    /// MenuActive to false, which releases the input lock.
    /// </summary>
    public void PressButton(String buttonKey)
    {
        if (_radialMenuButtons.ContainsKey(buttonKey))
        {
            _radialMenuButtons[buttonKey].PressButton();
            RadialMenu.DisableRadialMenu();
            MenuActive = false;
        }
    }

    private UltimateRadialMenu.UltimateRadialButton GetRadialMenuButton(String buttonKey)
    {
        // List.Find returns null when no button matches; a button whose key is null would throw
        // here.
        return RadialMenu.UltimateRadialButtonList.Find(b => b.key.Equals(buttonKey));
    }

    // TO BE CALLED WHEN INSTANTIATING A RADIALMENUBUTTON TO AN ENGINE COMPONENT
    public void RegisterButton(String buttonKey)
    {
        // Registers only a known, not yet registered button; the callback captures buttonKey so
        // the menu later calls PressButton with it.
        if (_radialMenuButtons.ContainsKey(buttonKey) && !_radialMenuButtons[buttonKey].IsRegistered)
        {
            RadialMenu.RegisterToRadialMenu(() => PressButton(buttonKey),
                new UltimateRadialButtonInfo
                {
                    name = buttonKey,
                    key = buttonKey,
                    id = _radialMenuButtons[buttonKey].targetId
                });
        }
    }
    public void RemoveButton(String buttonKey)
    {
        // Removes only a known button that is currently registered, using the index its wrapper
        // reports.
        if (_radialMenuButtons.ContainsKey(buttonKey) && _radialMenuButtons[buttonKey].IsRegistered)
        {
            RadialMenu.RemoveRadialButton(_radialMenuButtons[buttonKey].GetButtonIndex());
        }
    }

    /// <summary>
    /// Unknown keys are ignored; known ones forward to the wrapper's EnableButton.
    /// </summary>
    public void EnableButton(String buttonKey)
    {
        if (_radialMenuButtons.ContainsKey(buttonKey))
        {
            _radialMenuButtons[buttonKey].EnableButton();
        }
    }
    /// <summary>
    /// Unknown keys are ignored; known ones forward to the wrapper's DisableButton.
    /// </summary>
    public void DisableButton(String buttonKey)
    {
        if (_radialMenuButtons.ContainsKey(buttonKey))
        {
            _radialMenuButtons[buttonKey].DisableButton();
        }
    }

    // Binded above
    public void OnInputFocusLost()
    {
    }
}
