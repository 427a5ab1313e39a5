/*
 * Shows and hides the dialog by toggling its GameObject, and OnConfirmed hides it before raising
 * Confirmed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoginExpiredDialog : AnimatedWindow {
	public event Action Confirmed;

	protected virtual void OnConfirmed() {
		Hide();

		var handler = Confirmed;
		if (handler != null) handler();
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
