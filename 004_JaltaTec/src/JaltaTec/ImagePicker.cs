/*
 * Singleton front end for choosing an image. It blacks out the screen cover, locks two canvas
 * groups and hands the request to PCImagePicker, then unlocks the UI when a path or a cancel comes
 * back. Only paths ending in .jpg, .jpeg or .png are passed on through E_OnImagePicked; any other
 * path posts a toast and is reported as a cancel. ShowCardboardOffMessage, run as a coroutine,
 * shows the cardboard-off window for a set time before the pick starts.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec
{
    public class ImagePicker : MonoSingleton<ImagePicker>, IPicker
    {
        public CardboardOffWindow CardboardOffWindow;
        public float CardboardOffWindowDuration = 5f;
        [SerializeField] private CanvasGroup _hudCanvasGroup;
        [SerializeField] private CanvasGroup _sceneElementsCanvasGroup;
        [SerializeField] private Image _screenCover;

        public string OSX_TestImagePath;

        private IPicker platformImagePicker;

        public event Action<string> E_OnImagePicked;
        public event Action E_OnCancelled;

        /// <summary>
        /// The platform picker's events are wired once here, so every later pick reports back
        /// through OnImagePicked or OnCancelled.
        /// </summary>
        protected override void InitializeInstance()
        {
            platformImagePicker = PCImagePicker.Instance;
            platformImagePicker.E_OnImagePicked += OnImagePicked;
            platformImagePicker.E_OnCancelled += OnCancelled;
        }

        public void Pick()
        {
            RunPicker();
        }

        private void RunPicker()
        {
            _screenCover.color = Color.black;
            _hudCanvasGroup.interactable = false;
            _sceneElementsCanvasGroup.interactable = false;

            KafkaAPI.LogEvent(new KafkaEvents.LocalPanoPick());

            platformImagePicker.Pick();
        }

        private void OnImagePicked(string imagePath)
        {
            _screenCover.color = Color.clear;
            _hudCanvasGroup.interactable = true;
            _sceneElementsCanvasGroup.interactable = true;
            // The checks ignore case, so "IMG.JPG" passes while "scan.gif" is rejected.
            if (!imagePath.EndsWith(".jpg", true, CultureInfo.InvariantCulture) &&
                !imagePath.EndsWith(".jpeg", true, CultureInfo.InvariantCulture) &&
                !imagePath.EndsWith(".png", true, CultureInfo.InvariantCulture))
            {
                GlobalToastPoster.Post("Only JPEG and PNG files are supported", 0f);
                OnCancelled();
            }
            else
                E_OnImagePicked.InvokeIfNotNull(imagePath);
        }

        private void OnCancelled()
        {
            _screenCover.color = Color.clear;
            _hudCanvasGroup.interactable = true;
            _sceneElementsCanvasGroup.interactable = true;

            E_OnCancelled.InvokeIfNotNull();
        }

        private IEnumerator ShowCardboardOffMessage()
        {
            _hudCanvasGroup.interactable = false;
            _sceneElementsCanvasGroup.interactable = false;

            CardboardOffWindow.Open();

            // CardboardOffWindowDuration is in seconds and defaults to 5.
            yield return new WaitForSeconds(CardboardOffWindowDuration);

            CardboardOffWindow.Close();

            // RunPicker locks the canvases again, so they stay non-interactive from the moment the
            // window opens until the pick result arrives.
            RunPicker();
        }
    }
}
