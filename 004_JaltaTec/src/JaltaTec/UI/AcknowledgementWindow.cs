/*
 * Shows a yes/no prompt with a message and runs the matching callback when a button is clicked.
 * Open stores the message and both callbacks after the base popup opens. Each click handler runs
 * its callback once, clears it, and then closes the window. Button listeners are attached in
 * InitializeInstance, so UI clicks go through the same handlers as direct calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.UI
{
    public class AcknowledgementWindow : PopupWindow<AcknowledgementWindow>
    {
        public Text MessageLabel;
        public Button YesButton;
        public Button NoButton;

        private System.Action onYes;
        private System.Action onNo;


        /// <summary>
        /// Static version of the <see cref="Open"/> method.
        /// </summary>
        public static void IOpen(System.Action onYes, System.Action onNo, string message)
        {
            Instance.Open(onYes, onNo, message);
        }
        public void Open(System.Action onYes, System.Action onNo, string message)
        {
            Open();

            if (isOpened)
            {
                SetMessage(message);

                this.onYes = onYes;
                this.onNo = onNo;
            }
        }

        public void YesButtonClicked()
        {
            if (onYes != null)
            {
                onYes();
                // Cleared after the call so a repeated click cannot run the same callback twice.
                onYes = null;
            }

            Close();
        }

        public void NoButtonClicked()
        {
            if (onNo != null)
            {
                onNo();
                onNo = null;
            }

            Close();
        }

        private void SetMessage(string message)
        {
            MessageLabel.text = message;
        }

        protected override void InitializeInstance()
        {
            base.InitializeInstance();

            YesButton.onClick.AddListener(() => YesButtonClicked());
            NoButton.onClick.AddListener(() => NoButtonClicked());
        }
    }
}
