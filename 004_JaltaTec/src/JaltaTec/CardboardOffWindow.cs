/*
 * Animated popup that hides itself at start when XR is disabled and is then shown or hidden
 * through Animator triggers.
 */
using UnityEngine;
using UnityEngine.XR;

namespace JaltaTec
{
	public class CardboardOffWindow : MonoBehaviour
	{
		private Animator windowAnimator;
		private int windowOpenTrigger = Animator.StringToHash("Open");
		private int windowCloseTrigger = Animator.StringToHash("Close");

		private void Start()
		{
			windowAnimator = GetComponent<Animator>();
			if (!XRSettings.enabled)
				gameObject.SetActive(false);
		}

		/// <summary>
		/// Relies on Start having already cached the Animator.
		/// </summary>
		public void Open()
		{
			gameObject.SetActive(true);
			windowAnimator.SetTrigger(windowOpenTrigger);
		}

		public void Close()
		{
			windowAnimator.SetTrigger(windowCloseTrigger);
		}
	}
}
