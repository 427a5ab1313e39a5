/*
 * A singleton side menu whose buttons are bound to actions by command string. Each button's click
 * goes to CallAction, which runs the Action registered for that command and then refreshes that
 * button's visibility. Other code changes visibility through ConditionMet. Any visibility change
 * restacks the visible buttons vertically by `offset`. Update switches the canvas reference
 * resolution when the screen orientation changes, and fades the whole menu in or out on a double
 * tap. The static methods return without doing anything until Awake has set Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JaltaTec.InputManagement;
// ReSharper disable once RedundantUsingDirective


public class BurgerMenuSYVITIX : MonoBehaviour
{
    
   /// <summary>
   /// Set in Awake. The static methods use it and do nothing while it is null.
   /// </summary>
   public static BurgerMenuSYVITIX Instance;
   private static bool IsNull(object obj) => obj.IsNull();
   
   /// <summary>
   /// Vertical spacing, in anchored-position units, between stacked visible buttons.
   /// </summary>
   public int offset = 60;

   /// <summary>
   /// Maps command strings to callbacks. A later registration of the same command replaces the
   /// earlier one.
   /// </summary>
   private Dictionary<string, Action> _actions;
   
   [SerializeField] private List<SYVITIXBurgerMenuButton> _buttons;
   [SerializeField] private SYVITIXBurgerMenuButton        _menuToggle;
   [SerializeField] private CanvasGroup                _canvasGroup;
   [SerializeField] private CanvasScaler               _canvasScaler;

   [SerializeField] public CustomToggle               _bgmToggle;

   [SerializeField] private Transform ButtonStack;

   /// <summary>
   /// Fade flags. isFadingIn and isFadingOut block a new fade while one is running. FadedIn and
   /// FadedOut record the last finished state, and FadedIn decides which way a double tap fades.
   /// </summary>
   private bool isFadingIn;
   private bool isFadingOut;
   private bool FadedIn  = true;
   private bool FadedOut;

   public bool SideMenuOpen;

   /// <summary>
   /// A second tap must end less than this many seconds after the first to count as a double tap.
   /// </summary>
   private readonly float m_tapTreshold = 1f;
   private          float m_lastTapTime;
   private          bool  m_hasTapped;
   private          Vector2 tapPosition = new Vector2(0f, 0f);

   private ScreenOrientation _screenOrientation;
   
   // ============================================================================================================
   public void Awake()
   {
      // Instance is set before RegisterAction below, because RegisterAction is static and returns
      // early while Instance is null.
      Instance = this;
      _actions = new Dictionary<string, Action>();

      _menuToggle.VisibilityCondition = true;

      RegisterAction("menutoggle", () =>
      {
         ToggleMenu();
      });

      HideMenu();
      
      // The menu starts inactive, so Update does not run until Enable is called. The alpha and
      // interactable state set next are what it shows once it is enabled.
      gameObject.SetActive(false);
      
      _canvasGroup.alpha = 1;
      _canvasGroup.interactable = false;
      FadedIn = true;
      FadedOut = false;
      isFadingIn = false;
      isFadingOut = false;
      
      // Caches the orientation so Update can detect a change by comparing each frame.
      _screenOrientation = Screen.orientation;
      RescaleUI(_screenOrientation);
   }

   public void Enable()
   {
      // check whether we are in VR
      if (Temp._VRMode)
      {
         Disable();
         return;
      }
      
      HideMenu();
      
      gameObject.SetActive(true);
      _canvasGroup.alpha = 1;
      _canvasGroup.interactable = true;
      FadedIn = true;
      FadedOut = false;
      isFadingIn = false;
      isFadingOut = false;
   }

   public void Disable()
   {
      HideMenu();
      
      gameObject.SetActive(false);
   }

   public void Start()
   {
      RefreshAllButtons();
   }

   
   /// <summary>
   /// Flips SideMenuOpen and shows or hides the button stack to match. The toggle's icon shows its
   /// enable state only while the stack is closed.
   /// </summary>
   public void ToggleMenu()
   {
      ButtonStack.gameObject.SetActive(!SideMenuOpen);
      SideMenuOpen = !SideMenuOpen;
      _menuToggle.SetIconState(!SideMenuOpen);
   }

   public void HideMenu()
   {
      ButtonStack.gameObject.SetActive(false);
      SideMenuOpen = false;
      _menuToggle.SetIconState(true);
   }

   /// <summary>
   /// Adds the command, or overwrites an existing entry for it. Nothing is stored if the menu
   /// instance does not exist yet.
   /// </summary>
   public static void RegisterAction(string command, Action action)
   {
      if (IsNull(Instance)) return;

      if (Instance._actions.ContainsKey(command))
      {
         Instance._actions[command] = action;
      }
      else
      {
         Instance._actions.Add(command, action);
      }
   }

   /// <summary>
   /// An unknown command runs nothing, but the button passed in is still refreshed.
   /// </summary>
   public static void CallAction(string command, SYVITIXBurgerMenuButton button)
   {
      if (IsNull(Instance)) return;

      if (Instance._actions.ContainsKey(command))
      {
         Instance._actions[command].InvokeIfNotNull();
      }

      if (!IsNull(button))
      {
         Instance.RefreshButton(button);
      }
   }

   /// <summary>
   /// Finds the first button whose command matches. If none matches, the call has no effect.
   /// </summary>
   public static void ConditionMet(string command, bool conditionIsMet)
   {
      if (IsNull(Instance)) return;
      var button = Instance._buttons.Find(menuButton => menuButton.command.Equals(command));
      
      if (!IsNull(button))
      {
         button.VisibilityCondition = conditionIsMet;
         Instance.RefreshButton(button);
      }
   }

   /// <summary>
   /// Acts only when the wanted visibility differs from the current one. Setting Visible activates
   /// or deactivates the button's GameObject, and then the stack is recalculated.
   /// </summary>
   public void RefreshButton(SYVITIXBurgerMenuButton button)
   {
      if (button.VisibilityCondition != button.Visible)
      {
         button.Visible = button.VisibilityCondition;
         RecalculatePositions();
      }
   }

   public void SetButtonIconState(string command, bool state)
   {
      var button = _buttons.Find(menuButton => menuButton.command.Equals(command));

      if (IsNull(button)) return;
      
      button.SetIconState(state);
   }

   public void RefreshAllButtons()
   {
      for (int i = 0; i < _buttons.Count; i++)
      {
         RefreshButton(_buttons[i]);
      }
   }

   /// <summary>
   /// Visible buttons are placed in list order starting one step up. Example with offset 60 and
   /// buttons [visible, hidden, visible]: the first gets y 60, the hidden one is skipped, and the
   /// third gets y 120.
   /// </summary>
   public void RecalculatePositions()
   {
      int offsetCount = 1;
      for (int i = 0; i < _buttons.Count; i++)
      {
         if (_buttons[i].Visible)
         {
            _buttons[i].SetPositionOffset(offsetCount * offset);
            offsetCount++;
         }
      }
   }

   /// <summary>
   /// A request that arrives while either fade is running is dropped, not queued.
   /// </summary>
   public void FadeIn()
   {
      if (isFadingIn || isFadingOut) return;
      StartCoroutine(FadeInCo());
   }

   public void FadeOut()
   {
      if (isFadingIn || isFadingOut) return;
      
      StartCoroutine(FadeOutCo());
      
   }

   /// <summary>
   /// Alpha rises once per frame over 0.8 s. For example, at 0.4 s elapsed the alpha is 0.5. The
   /// menu becomes interactable only when the fade ends.
   /// </summary>
   private IEnumerator FadeInCo()
   {
      isFadingIn = true;

      float fadeTime    = 0.8f;
      float elapsedTime = 0f;
      while (elapsedTime < fadeTime)
      {
         yield return new WaitForEndOfFrame();
         elapsedTime       += Time.deltaTime;
         _canvasGroup.alpha =  Mathf.Clamp01(elapsedTime / fadeTime);
      }

      // Sets the final value explicitly, because the last frame's step may leave alpha just short
      // of 1.
      _canvasGroup.alpha = 1;
      isFadingIn         = false;
      FadedIn            = true;
      FadedOut           = false;
      _canvasGroup.interactable = true;
   }

   private IEnumerator FadeOutCo()
   {
      // Interaction is cut at the start, so the menu cannot be clicked while it fades out.
      _canvasGroup.interactable = false;
      isFadingOut = true;

      float fadeTime    = 0.8f;
      float elapsedTime = 0f;
      while (elapsedTime < fadeTime)
      {
         yield return new WaitForEndOfFrame();
         elapsedTime       += Time.deltaTime;
         _canvasGroup.alpha =  1 - Mathf.Clamp01(elapsedTime / fadeTime);
      }

      _canvasGroup.alpha = 0;
      isFadingOut        = false;
      FadedOut           = true;
      FadedIn            = false;
   }

   private void Update()
   {
      // Portrait and landscape use swapped reference resolutions, so RescaleUI runs again whenever
      // the orientation changes.
      if (_screenOrientation != Screen.orientation)
      {
         _screenOrientation = Screen.orientation;
         RescaleUI(_screenOrientation);
      }
      
      if(Input.touchCount == 0)
         return;

      // Only the first touch is examined, and only on the frame it ends.
      if (Input.GetTouch(0).phase == TouchPhase.Ended)
      {
         // Example: a tap ends at t=0 at (100,100) and the next ends at t=0.5 at (110,105). The
         // gap is under 1 s and the distance is about 11.2 px, which is under 30, so the second
         // tap counts as a double tap.
         if (Time.time - m_lastTapTime < m_tapTreshold)
         {
            if (!m_hasTapped)
            {
               m_hasTapped = true;
               m_lastTapTime = Time.time;
               tapPosition = Input.GetTouch(0).position;
            }
            else
            {
               // check: did we hit the same position, give or take 30 pixels?
               if ((tapPosition - Input.GetTouch(0).position).magnitude < 30.0f)
               {
                  // double tap, only trigger if cursor not over something 
                  if (!InputManager.Instance.IsOverSomething && !HUDController.IsHUDOpen)
                  {
                     // FadedIn stays true until a fade-out has fully finished, so a double tap
                     // during a fade-out is ignored by FadeIn's guard.
                     if (FadedIn)
                     {
                        FadeOut();
                     }
                     else
                     {
                        FadeIn();
                     }
                  }

                  // Resets the pending tap, so a third quick tap starts a new pair instead of
                  // triggering again.
                  m_hasTapped = false;
                  m_lastTapTime = Time.time;
               }
               else
               {
                  // new tap
                  m_hasTapped = true;
                  m_lastTapTime = Time.time;
                  tapPosition = Input.GetTouch(0).position;
               }

            }
         }
         else
         {
            // The gap since the last tap is 1 s or more, so this tap begins a new pair.
            m_hasTapped = true;
            m_lastTapTime = Time.time;
            tapPosition = Input.GetTouch(0).position;
         }
      }
      
      
   }

   private void OnDisable()
   {
      // Stopping the coroutines leaves the fade flags stale, so the alpha is snapped here. If a
      // fade-out is interrupted, FadedIn is still true, so the alpha goes back to 1.
      StopAllCoroutines();
      if (isFadingIn || FadedIn)
      {
         _canvasGroup.alpha = 1f;
         FadedIn = true;
      }
      else
      {
         _canvasGroup.alpha = 0f;
         FadedOut = true;
      }
      isFadingIn = false;
      isFadingOut = false;
   }

   private void RescaleUI(ScreenOrientation orientation)
   {
      // Only the two portrait orientations use the tall resolution. Every other value, including
      // auto-rotation, gets the wide one.
      if (orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
      {
         _canvasScaler.referenceResolution = new Vector2(520.0f, 960.0f);
      }
      else
      {
         _canvasScaler.referenceResolution = new Vector2(960.0f, 520.0f);
      }
   }
}

/// <summary>
/// A menu button whose click forwards its command to BurgerMenuSYVITIX.CallAction. Its visibility
/// is tied to its GameObject's active state.
/// </summary>
public class SYVITIXBurgerMenuButton : Button
{
   [SerializeField] public string command;
   
   [SerializeField] private Image            ButtonImage;
   [SerializeField] private RectTransform    _rectTransform;
   [SerializeField] private Sprite           EnableIcon;
   [SerializeField] private Sprite           DisableIcon;
   
   /// <summary>
   /// The visibility that RefreshButton applies. ConditionMet sets it, and it differs from Visible
   /// until the next refresh.
   /// </summary>
   public bool VisibilityCondition;
   public bool MakeUninteractiveOnDisable;

   public bool _visible;
   /// <summary>
   /// Setting this property also activates or deactivates the GameObject.
   /// </summary>
   public bool Visible
   {
      get { return _visible; }
      set
      {
         _visible = value;
         gameObject.SetActive(_visible);
      }
   }
   
   private bool IconShowsEnableState = true;

   public void Awake()
   {
      // Starts from the object's active state, so the stored flag matches what is shown.
      Visible = gameObject.activeSelf;
      onClick.AddListener(() =>
      {
         BurgerMenuSYVITIX.CallAction(command, this);
      });
   }

   public void SetPositionOffset(float offset)
   {
      // Only the vertical position changes, and the x set in the layout is kept.
      _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, offset);
   }

   public void RefreshIcon()
   {
      try
      {
         // Any exception thrown by this assignment is caught and ignored.
         ButtonImage.sprite = IconShowsEnableState ? EnableIcon : DisableIcon;
      }
      catch (Exception e)
      {
      }
   }

   public void SetIconState(bool state)
   {
      IconShowsEnableState = state;

      // When this option is set, a false state also blocks clicks and tints the image gray.
      if (MakeUninteractiveOnDisable)
      {
         interactable = state;
         ButtonImage.color = state ? Color.white : Color.gray;
      }
      
      RefreshIcon();
   }
   
}

public class SYVITIXBurgerMenuToggle : SYVITIXBurgerMenuButton
{
   
}
