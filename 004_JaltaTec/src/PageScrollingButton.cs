/*
 * A page arrow that can be switched on and off. Enabling makes it clickable and plays its tween
 * forward. Disabling blocks clicks and plays the tween backward.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(ActivatableTweener))]
public partial class PageScrollingButton : MonoBehaviour, IActivatable
{

	private MultiTransitionButton m_button;
	private ActivatableTweener m_buttonTweener;

	/// <summary>
	/// Looked up on first use and cached after that.
	/// </summary>
	private MultiTransitionButton Button
	{
		get
		{
			if (m_button == null)
				m_button = GetComponent<MultiTransitionButton>();

			return m_button;
		}
	}
	
	public void Enable()
	{
		Button.interactable = true;

		ButtonTweener.Enable();
	}

	public void Disable()
	{
		Button.interactable = false;

		ButtonTweener.Disable();
	}

	public void SetActive(bool isActive)
	{
		if (isActive) Enable(); else Disable();
	}

}
