using System;
using System.Collections.Generic;
using Networking;
using Photon.Pun;
using UnityEngine;
using JaltaTec.Settings;
using Screen = UnityEngine.Screen;

namespace JaltaTec.UI.BurgerMenu
{
    public class BurgerMenuController : MonoBehaviour
    {
        public YesNoDialogBox closeAppDialogBox;
        [SerializeField] private Vector2 _direction = Vector2.up;
        private readonly List<BurgerMenuButton> _buttons = new List<BurgerMenuButton>();
        [SerializeField] private int _buttonOffset = 40;
        private readonly Dictionary<string, Action> _commands = new Dictionary<string, Action>{};
        private bool _isOpen = false;

        public static BurgerMenuController Instance;
        private static YesNoDialogBox CloseAppDialog;

        private void Awake()
        {
            Instance = this;
            _commands.Add("toggleMenu", ToggleMenu);
            CloseAppDialog = closeAppDialogBox;
        }

        private void Start()
        {
            _buttons.AddRange(GetComponentsInChildren<BurgerMenuButton>(true));
            SetButtonVisibility("toggleAudio", true);
            SetButtonIconState("toggleAudio", !SettingsManager.CurrentUserSettings.BgmMuted);

            if (UserInfo.HasInstance)
            {
                SetButtonVisibility("toggleVA", UserInfo.VoiceAssistantAvailable);
                SetButtonIconState("toggleVA", SettingsManager.CurrentUserSettings.VAEnabled);
            }

            FloorPlanViewer.Instance.E_OnFloorplanSet += (b) =>
            {
                SetButtonVisibility("toggleFloorplan", b);
            };

            NetStateManager.E_StateChanged += NetStateChanged;

            closeAppDialogBox.OnYesButtonClicked += () =>
            {
                #if !UNITY_EDITOR
                    Application.Quit();
                #endif
            };

            Repaint();
        }

        private void OnDestroy()
        {
            NetStateManager.E_StateChanged -= NetStateChanged;
        }

        private static readonly Dictionary<string, Action> _globalCommands = new Dictionary<string, Action>
        {
            {
                "toggleFullscreen", () =>
                {
                    ToggleFullscreen();
                }
            },
            {
                "toggleVA", () =>
                {
                    VARadialButton.VoiceAssistant.ToggleVA();
                }
            },
            {
                "toggleAudio", () =>
                {
                    BgmPlayer.ToggleMute();
                }
            },
            {
                "toggleMic", () =>
                {
                    VoIPButton.E_OnButtonClicked.Invoke();
                }
            },
            {
                "takePresenter", () =>
                {
                    SessionManager._sessionController.TakeoverSession();
                }
            },
            {
                "toggleFloorplan", () =>
                {
                    if (FloorPlanViewer.HasInstance)
                    {
                        FloorPlanViewer.Instance.Toggle();
                    }
                }
            },
            {
                "exit", () =>
                {
                    DisplayExitDialog();
                }
            }
        };

        public void AddButton(BurgerMenuButton button, Action onClick)
        {
            if (_commands.ContainsKey(button.Command)) return;
            _commands.Add(button.Command, onClick);
            button.transform.parent = transform;
            _buttons.Add(button);
            Repaint();
        }

        public void RemoveButton(string command)
        {
            BurgerMenuButton button = _buttons.Find(b => b.Command == command);
            _buttons.Remove(button);
            _commands.Remove(command);
            Repaint();
        }

        public void SetButtonVisibility(string command, bool visible)
        {
            BurgerMenuButton button = _buttons.Find(b => b.Command == command);
            if (button == null) return;
            button.Visible = visible;
            Repaint();
        }

        private void Repaint()
        {
            _buttons.Sort();
            int visibleButtonCount = 0;
            for (var i = 0; i < _buttons.Count; i++)
            {
                bool visible = true;
                if (_buttons[i] == null)
                {
                    continue;
                }
                else if (_buttons[i].Visible == false)
                {
                    visible = false;
                }
                else if (_isOpen == false && _buttons[i].LockedVisibility == false)
                {
                    visible = false;
                }

                if (visible)
                {
                    _buttons[i].RectTransform.anchoredPosition = _direction * (visibleButtonCount++ * _buttonOffset);
                }

                _buttons[i].gameObject.SetActive(visible);
            }
        }

        public void ToggleMenu()
        {
            _isOpen = !_isOpen;
            Repaint();
        }

        public static void DisplayExitDialog() {
            CloseAppDialog.ShowWindow();
        }

        public void CallCommand(string command)
        {
            if (_commands.ContainsKey(command))
            {
                _commands[command].InvokeIfNotNull();
            }
            else if (_globalCommands.ContainsKey(command))
            {
                _globalCommands[command].InvokeIfNotNull();
            }
        }

        public void SetButtonIconState(string command, bool buttonState)
        {
            BurgerMenuButton button = _buttons.Find(b => b.Command == command);

            if (!button.IsNull())
                button.SetIconState(buttonState);
        }

        private static bool IsFullscreen => Screen.fullScreenMode == FullScreenMode.FullScreenWindow;

        public static void ToggleFullscreen()
        {
            if (IsFullscreen)
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                var r = Screen.resolutions[Screen.resolutions.Length - 1];
                Screen.SetResolution(r.width, r.height, true);
            }
        }

        private void NetStateChanged(NetStateType state)
        {
            if (state == NetStateType.InRoom && UserInfo.HasInstance)
            {
                SetButtonVisibility("takePresenter", true);
                if (TakeoverButton.takeoverCapable)
                {
                    if (!PhotonNetwork.IsMasterClient || PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam)
                    {
                        SetButtonIconState("takePresenter", true);
                    }
                    else
                    {
                        SetButtonIconState("takePresenter", false);
                    }
                }
                else
                {
                    SetButtonIconState("takePresenter", false);
                }
            }
            else
            {
                SetButtonVisibility("takePresenter", false);
            }
        }
    }
}
