/*
 * Collects Unity log messages into one text buffer and shows it in a UI Text and, optionally, an
 * on-screen IMGUI scroll view. Start subscribes to the log event and keeps the object across scene
 * loads. Each message appends to the shared buffer until the cap is passed.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.UI
{
    public class ConsoleWindow : MonoBehaviour
    {
        public bool LogStackTrace;
        public bool ShowOnGUI;

        public Text NGUIText;

        public int MaxNumberOfMessages = 100;
        private int counter;

        private StringBuilder stringBuilder = new StringBuilder();
        private Vector2 scrollViewPosition;

        private void Start()
        {
            Application.logMessageReceived += LogCallback;

            DontDestroyOnLoad(this);
        }

        private void LogCallback(string condition, string stackTrace, LogType type)
        {
            // The check runs before counting, so with a cap of 100 the counter goes from 0 to 100
            // and 101 messages are stored; the next message unsubscribes instead.
            if (counter > MaxNumberOfMessages)
            {
                Application.logMessageReceived -= LogCallback;
                return;
            }

            stringBuilder.Append(string.Format("{0}\n", condition));

            if (LogStackTrace)
            {
                stringBuilder.Append(string.Format("{0}\n", stackTrace));
            }

            if (NGUIText != null)
            {
                NGUIText.text = stringBuilder.ToString();
            }

            counter += 1;
        }

        private void OnGUI()
        {
            if (ShowOnGUI)
            {
                scrollViewPosition = GUILayout.BeginScrollView(scrollViewPosition, GUIStyle.none);
                GUILayout.Label(stringBuilder.ToString());
                GUILayout.EndScrollView();
            }
        }
    }
}
