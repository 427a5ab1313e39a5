/*
 * Shows a loading popup with a message and a circle image that Update spins every frame. The
 * static I-methods forward to the shared Instance. CloseDelayed schedules Close by name through
 * Invoke. Each Open cancels pending invokes, so a window reopened after a delayed close was
 * requested is not closed by that earlier request.
 */
using UnityEngine;
using UnityEngine.UI;
using JaltaTec.UI;


namespace JaltaTec
{
    public class LoadingWindow : PopupWindow<LoadingWindow>
    {
        public float LoadingCircleSpeed = 10f;
        public Text MessageLabel;
        public Image LoadingCircle;

        const string basicMessage = "Loading...";


        private void Update()
        {
            RotateLoadingCircle();
        }


        public static void IOpen(string message = "Loading...")
        {
            LoadingWindow.Instance.Open(message);
        }


        public static void ISetMessage(string message)
        {
            LoadingWindow.Instance.SetMessage(message);
        }
        

        public static void IClose()
        {
            LoadingWindow.Instance.Close();
        }


        public static void ICloseDelayed(float delay)
        {
            LoadingWindow.Instance.CloseDelayed(delay);
        }

        //Normal Functions
        public override void Open() 
        {
            base.Open();
            // Cancels a Close queued by CloseDelayed; without this, a window reopened before the
            // delay ran out would still close.
            CancelInvoke();

            SetMessage(basicMessage);
        }


        public void Open(string message = "Loading...")
        {
            base.Open();
            CancelInvoke();

            SetMessage(message);
        }


        public void CloseDelayed(float delay)
        {
            Invoke("Close", delay);
        }


        public void SetMessage(string message)
        {
            // Message changes for a closed window are dropped; in Open this relies on base.Open
            // having set isOpened.
            if(!isOpened)
            {
                return;
            }

            MessageLabel.text = message;
        }

        private void RotateLoadingCircle()
        {
            // The negative Z angle turns the image clockwise at LoadingCircleSpeed degrees per
            // second, so the default of 10 makes one full turn every 36 seconds.
            LoadingCircle.transform.Rotate(0, 0, -(LoadingCircleSpeed*Time.deltaTime));
        }


        private void ResetLoadingCircleAngle()
        {
            LoadingCircle.transform.rotation = Quaternion.identity;
        }
    }
}
