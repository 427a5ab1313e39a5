/*
 * Wraps an animated window with retry and cancel buttons for a sign-in done outside the headset,
 * and forwards their clicks as events. Open wires the buttons once through Initialize, then opens
 * the window and posts a toast. Lock and Unlock toggle input through the canvas group. Retry posts
 * the same toast before it raises its event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExternalLogInDialog : MonoBehaviour
{
	#region INSPECTOR
	[SerializeField] Button m_retryButton;
	[SerializeField] Button m_cancelButton;
	[SerializeField] AnimatedWindow m_animatedWindow;
	[SerializeField] CanvasGroup m_canvasGroup;

	[SerializeField] ToastPoster toastPoster;

	#endregion
	public event Action E_RetryButtonClicked;
	public event Action E_CancelButtonClicked;

	private bool m_isInitialized;

	private void Initialize()
	{
		if (m_isInitialized == true)
		{
			return;
		}
		m_isInitialized = true;

		m_retryButton.onClick.AddListener(() =>
		{
			toastPoster.Post("Please take off your headset");
			E_RetryButtonClicked();
		});
		m_cancelButton.onClick.AddListener(() =>
		{
			E_CancelButtonClicked();
		});
	}

	public void Lock()
	{
		m_canvasGroup.interactable = false;
	}

	public void Unlock()
	{
		m_canvasGroup.interactable = true;
	}

	public void Open()
	{
		Initialize();
		m_animatedWindow.Open();
		toastPoster.Post("Please take off your headset");
	}

	public void Close()
	{
		m_animatedWindow.Close();
	}
}
