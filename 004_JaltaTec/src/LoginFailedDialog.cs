/*
 * Opens a failure window with the given message, where pairingFail chooses between the "Pairing
 * failed" and "Request failed" titles, and wires the continue button to Close.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginFailedDialog : AnimatedWindow {
	[SerializeField] private Text _messageText;
	[SerializeField] private Text _titleText;
	[SerializeField] private Button _continueButton;

	private void Awake () {
	}

	public void Show(string msg, bool pairingFail = true) {
		_titleText.text = pairingFail ? "Pairing failed" : "Request failed";
		_messageText.text = msg;
		_continueButton.onClick.AddListener(Close);

		Open();
	}
}
