/*
 * Drives the magic-code entry panel: keys from the shared VRKeyboardController build up a code in
 * a text field, and submitting either runs a matching special command or sends the code to
 * MagicCodeResolver. While a code resolves, the loading circle holds the MagicCodeResolution lock
 * and the keyboard is locked. Every outcome releases the loading lock. Every outcome also unlocks
 * the keyboard except the splash-screen success path, which moves on to the next scene. A resolved
 * link is handled by scene: above build index 0 it is loaded as late content, while in scene 0 the
 * portal session is ended, the link becomes a fresh deep link, and the next scene loads once that
 * works.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Oculus.Platform.Models;
using JaltaTec.UI;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JaltaTec.MagicLinks 
{
    public class MagicCodePanelController : MonoBehaviour
    {
        [SerializeField]
        Button _addMagicCodeButton;

        [SerializeField]
        ImageTimedFader _coverScreenFader;
        
        [SerializeField]
        ImageTimedFader _loadingIndicator;

        [SerializeField]
        LoadingCircle _loadingCircle;


        [SerializeField]
        VRKeyboardController _keyboardOverride;

        [SerializeField]        
        SYVITIXKeyboardController SYVITIXMagicCodePanel; 

        [SerializeField]
        Text _codeText;

        InputField _inputField;

        public Camera mainCamera;

        /// <summary>
        /// The spaces matter: every handler treats text holding a space as this placeholder, so the
        /// first key typed replaces it, delete brings it back, and submitting it is refused.
        /// </summary>
        static readonly string PLACEHOLDER_TEXT = "Enter Magic Code";

        /// <summary>
        /// Matched exactly, case included, against the submitted text before any validation; a
        /// match is logged and runs its action instead of a network lookup.
        /// </summary>
        static readonly Dictionary<string, System.Action> _specialCommands = new Dictionary<string, System.Action>
        {
            { "wipe455", DeepLink.Wipe },
            { "unlock77", DeepLink.RemoveLock },
            { "accw", AnalyticsConsentController.WipeConsent },
            { "thecacc", () => { DebugCredentials.SetAccGateway(); } },
            { "thecdev", () => { DebugCredentials.SetDevGateway(); } },
            { "theclocal", () => { DebugCredentials.SetLocalGateway(); } },
            { "theclocal2", () => { DebugCredentials.SetLocal2Gateway(); } },
        };

        /// <summary>
        /// Wires the panel into the VRKeyboardController singleton, so that instance must exist
        /// when Awake runs; the serialized _codeText is replaced by the keyboard's own CodeText.
        /// </summary>
        void Awake()
        {
            VRKeyboardController keyboard = null;
            keyboard = VRKeyboardController.Instance;

            keyboard.SubmitButton.onClick.AddListener(RunResolution);

            _codeText = keyboard.CodeText;
            _inputField = _codeText.GetComponent<InputField>();
            if (_inputField != null)
            {
                // The InputField stays editable only on the NonVRWin model; on other models the
                // text changes only through the key handlers below, and the placeholder is shown
                // or hidden along with the field.
                _inputField.enabled = VrDevice.Model == VrDevice.VrModel.NonVRWin;
                if (_inputField.placeholder != null)
                {
                    _inputField.placeholder.enabled = _inputField.enabled;
                }
            }

            keyboard.SubscribeToAlphanumericKeyDown(OnAlphanumericKeyDown);
            keyboard.SubscribeToKeyDown("del", OnDeleteKeyDown);
            keyboard.SubscribeToKeyDown("submit", RunResolution);


            keyboard.eventCamera = mainCamera;

            // This button only opens the keyboard; submission comes from the keyboard's submit
            // button or submit key, both routed to RunResolution.
            _addMagicCodeButton.onClick.AddListener(keyboard.Show);
        }

        /// <summary>
        /// Removes the last character, but clears the entry when one character or fewer is left or
        /// the placeholder is still showing: "AB" becomes "A", and "A" becomes cleared.
        /// </summary>
        void OnDeleteKeyDown()
        {
            if (_inputField != null && VrDevice.Model == VrDevice.VrModel.NonVRWin)
            {
                // A focused field edits its own text, so the key event is ignored to avoid a
                // second deletion.
                if (_inputField.isFocused)
                    return;

                string codeTextValue = _inputField.text;
                // With the editable InputField the cleared state is an empty string, which lets
                // the field's own placeholder show.
                if (_inputField.text.Length <= 1 || _inputField.text.Contains(" "))
                    _inputField.text = "";
                else
                    _inputField.text = codeTextValue.Substring(0, codeTextValue.Length - 1);

                _inputField.textComponent.color = Color.gray;
                return;
            }

            // On the other models the cleared state is PLACEHOLDER_TEXT, so deleting from "K"
            // gives "Enter Magic Code".
            string codeTextCaveValue = _codeText.text;
            if (_codeText.text.Length <= 1 || _codeText.text.Contains(" "))
                _codeText.text = PLACEHOLDER_TEXT;
            else
                _codeText.text = codeTextCaveValue.Substring(0, codeTextCaveValue.Length - 1);

            _codeText.color = Color.gray;
        }

        /// <summary>
        /// Appends the key, or replaces the whole text when it holds a space: the placeholder plus
        /// "K" gives "K", then "7" gives "K7".
        /// </summary>
        void OnAlphanumericKeyDown(string keyCode)
        {
            if (_inputField != null && VrDevice.Model == VrDevice.VrModel.NonVRWin)
            {
                if (_inputField.isFocused)
                    return;

                if (_inputField.text.Contains(" "))
                    _inputField.text = keyCode;
                else
                    _inputField.text += keyCode;

                _inputField.textComponent.color = Color.gray;
                return;
            }

            if (_codeText.text.Contains(" "))
                _codeText.text = keyCode;
            else
                _codeText.text += keyCode;

            _codeText.color = Color.gray;
        }

        public void RunResolutionSYVITIX()
        {
            RunResolution();
        }

        void RunResolution()
        {
            string code = _codeText.text;

            // Special commands are checked first, so they skip the empty and placeholder checks
            // and never lock the keyboard.
            if (_specialCommands.ContainsKey(code))
            {
                KafkaAPI.SaveSpecialCommand(new KafkaEvents.SpecialCommand(code));
                _specialCommands[code].InvokeIfNotNull();

                return;
            }

            // Empty text, or text with a space such as the placeholder, is only turned red;
            // nothing is sent.
            if (code.Contains(" ") || code.IsNullOrEmpty())
            {
                _codeText.color = Color.red;
                return;
            }

            _codeText.color = Color.gray;
            if(_loadingCircle != null)
                _loadingCircle.RunForProcess(LoadingCircle.LoadingLock.MagicCodeResolution);

            // The keyboard is locked before the request starts; OnResolved must unlock it on each
            // path or input stays disabled.
            SoftLockKeyboardUntilResolve();
            MagicCodeResolver.ResolveCode(code, OnResolved);
        }

        /// <summary>
        /// Disables submit, the special keys and keyboard input while a code resolves;
        /// UnlockKeyboard reverses exactly these three steps.
        /// </summary>
        void SoftLockKeyboardUntilResolve()
        {
            var keyboard = VRKeyboardController.Instance;
            keyboard.SubmitButton.interactable = false;
            keyboard.LockInput();

            foreach (var button in keyboard.Specials)
            {
                button.interactable = false;
            }
        }

        void UnlockKeyboard()
        {
            var keyboard = VRKeyboardController.Instance;
            keyboard.SubmitButton.interactable = true;
            keyboard.UnlockInput();

            foreach (var button in keyboard.Specials)
            {
                button.interactable = true;
            }
        }

        /// <summary>
        /// success is true only when the resolver got a non-empty redirect link. On success the
        /// code turns green, and once the keyboard has hidden, its callback resets the text to the
        /// placeholder and clears the input field.
        /// </summary>
        void OnResolved(bool success, string link)
        {
            if (success)
            {
                _codeText.color = Color.green;
                VRKeyboardController.Instance.Hide(0.7f, () =>
                {
                    _codeText.color = Color.gray;
                    _codeText.text = PLACEHOLDER_TEXT;

                    VRKeyboardController.Instance.ClearInputField();
                    _codeText.text = PLACEHOLDER_TEXT;
                });

                // Build index above 0 takes the cave-scene path and index 0 the splash path; on
                // the splash path the splash buttons and the add-code button stay locked until the
                // coroutine fails or the next scene loads.
                if (SceneManager.GetActiveScene().buildIndex > 0)
                {
                    UnlockKeyboard();
                    SYVITIXKeyboardController.HideKeyboard();
                    CaveSceneMagicCodeResolved(link);
                }
                else if (SceneManager.GetActiveScene().buildIndex == 0)
                {
                    RftSplashFlowController.Instance.LockSplashButtons();
                    _addMagicCodeButton.interactable = false;
                    StartCoroutine(SplashScreenOnCodeResolved(link));
                }
            }
            else
            {
                // On failure the code turns red, the loading lock is released and the keyboard
                // unlocked; the add-code button is re-enabled only in scene 0.
                _codeText.color = Color.red;

                if(_loadingCircle != null)
                    _loadingCircle.RemoveLock(LoadingCircle.LoadingLock.MagicCodeResolution);

                UnlockKeyboard();
                if(SceneManager.GetActiveScene().buildIndex == 0)
                {
                    _addMagicCodeButton.interactable = true;
                }
            }
        }

        /// <summary>
        /// Hands the link to ContentLoader as late content for the current scene, then drops the
        /// loading lock taken in RunResolution.
        /// </summary>
        void CaveSceneMagicCodeResolved(string link)
        {
            ContentLoader.LoadLateContent(link);

            if(_loadingCircle != null)
                _loadingCircle.RemoveLock(LoadingCircle.LoadingLock.MagicCodeResolution);
        }

        IEnumerator SplashScreenOnCodeResolved(string link)
        {
            // The portal logout is awaited before the deep link is set.
            yield return PortalAPI.Logout().AsIEnumerator();

            DeepLink.SetFresh(new System.Uri(link));

            // One frame passes before IsResolvingDeeplink is polled, so the first check runs on a
            // later frame than SetFresh.
            yield return null;
            while (DeepLink.IsResolvingDeeplink)
                yield return null;

            // An errNumber from 400 to 499 ends here with the login dialog's error popup and
            // everything unlocked; for example, 404 stops here, while 500 falls through to the
            // IsSet check below.
            if(400 <= DeepLink.errNumber && DeepLink.errNumber < 500)
            {
                if(!_loadingCircle.IsNull())
                    _loadingCircle.RemoveLock(LoadingCircle.LoadingLock.MagicCodeResolution);

                if (SceneManager.GetActiveScene().buildIndex == 0)
                {
                    var loginDialog = FindObjectOfType<RftLogInDialog>();
                    loginDialog.UnlockLoginButtons();
                    loginDialog.ShowErrorPopup(-5, "Requested tour is not available");

                    _addMagicCodeButton.interactable = true;
                    UnlockKeyboard();
                }

                yield break;
            }

            // Waits for any custom content download to finish before the loading lock is released
            // and the result is judged.
            while (GlobalCustomContentDownloader.IsDownloading)
                yield return null;

            if (!_loadingCircle.IsNull())
                _loadingCircle.RemoveLock(LoadingCircle.LoadingLock.MagicCodeResolution);

            // With a deep link set, the cover fades in after a 1 second delay, then the loading
            // indicator fades in, and only then does the next scene by build index load; the
            // keyboard stays locked on this path.
            if (DeepLink.IsSet)
            {
                _coverScreenFader.FadingType = FadeType.FadeIn;
                _coverScreenFader.OnFadedIn.AddListener(() =>
                {
                    _loadingIndicator.OnFadedIn.AddListener(() =>
                    {
                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
                    });

                    _loadingIndicator.Activate();
                });
                _coverScreenFader.StartDelay = 1f;
                _coverScreenFader.Activate();

            }
            else
            {
                // Without a deep link, the same error as the 4xx path is shown and the controls
                // are unlocked.
                var loginDialog = FindObjectOfType<RftLogInDialog>();
                loginDialog.UnlockLoginButtons();
                loginDialog.ShowErrorPopup(-5, "Requested tour is not available");

                _addMagicCodeButton.interactable = true;
                UnlockKeyboard();
            }
        }
    }
}
