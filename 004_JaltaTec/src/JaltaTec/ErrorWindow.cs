/*
 * Shows an error popup with a text message, either until it is closed or for a set time. The
 * static I-methods forward to the shared Instance from PopupWindow. Each Open variant calls
 * base.Open first and writes the message only if isOpened is then true. OpenForDuration also
 * starts a coroutine that counts down in unscaled time and then closes the window. While that
 * countdown runs, isCountingDown makes Close return without closing, so only the timed close ends
 * the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JaltaTec.UI;

namespace JaltaTec
{
    public class ErrorWindow : PopupWindow<ErrorWindow>
    {
        public Text MessageLabel;

        /// <summary>
        /// Set when a timed countdown starts and cleared just before the coroutine closes the
        /// window; while it is true, Close does nothing.
        /// </summary>
        private bool isCountingDown;
        private const string basicMessage = "Error!";


        public static void IOpen(string message = "Error!")
        {
            ErrorWindow.Instance.Open(message);
        }

        public static void IOpenForDuration(string message = "Error", float duration = 3.0f)
        {
            ErrorWindow.Instance.OpenForDuration(message, duration);
        }

        public static void ISetMessage(string message)
        {
            ErrorWindow.Instance.SetMessage(message);
        }

        public static void IClose()
        {
            ErrorWindow.Instance.Close();   
        }

        //Normal Functions
        public override void Open()
        {
            base.Open();

            if(isOpened)
            {
                SetMessage(basicMessage);
            }
        }

        public void Open(string message = "Error!")
        {
            base.Open();

            if(isOpened)
            {
                SetMessage(message);
            }
        }


        public void OpenForDuration(string message = "Error!", float duration = 3.0f)
        {
            base.Open();

            if(isOpened)
            {
                SetMessage(message);
                StartWindowDurationCountdown(duration);
            }
        }


        private void StartWindowDurationCountdown(float duration)
        {
            isCountingDown = true;
            StartCoroutine(WindowDurationCountdownCoroutine(duration));
        }


        /// <summary>
        /// Uses unscaledDeltaTime so the countdown still advances when Time.timeScale is 0; for
        /// example, a 3 second duration at 60 frames per second ends after about 180 frames.
        /// </summary>
        private IEnumerator WindowDurationCountdownCoroutine(float duration)
        {
            float count = duration;
            while(count > 0)
            {
                count -= Time.unscaledDeltaTime;
                yield return null;
            }
            // The flag is cleared first because Close returns early while it is set.
            isCountingDown = false;
            Close();
        }
        
        public void SetMessage(string message)
        {
            MessageLabel.text = message;
        }


        /// <summary>
        /// A Close call made during a timed display is dropped, and nothing remembers it for later.
        /// </summary>
        public override void Close()
        {
            if(isCountingDown)
                return;
            
            base.Close();
        }
    }
}
