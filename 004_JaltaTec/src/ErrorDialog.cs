/*
 * Error popup on an animated window: Show sets the message, makes Continue close the window, then
 * opens it.
 */
using UnityEngine;
using UnityEngine.UI;


public class ErrorDialog : AnimatedWindow
{
    [SerializeField] Text _messageText;
    [SerializeField] Button _continueButton;

    void Awake()
    {
    }

    public void Show(string msg, bool pairingFail = true)
    {
        _messageText.text = msg;
        _continueButton.onClick.AddListener(Close);
        Open();
    }
}
