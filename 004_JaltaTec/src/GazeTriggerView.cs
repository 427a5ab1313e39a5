/*
 * Shows GazeTrigger dwell progress as an image fill. The image appears with its fill set to the
 * progress, and is emptied and hidden on reset. It unsubscribes on destroy if the trigger still
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class GazeTriggerView : MonoBehaviour
{
	[SerializeField]
	private GazeTrigger m_trigger;

	[SerializeField]
	private Image m_image;

	private void Start()
	{
		m_trigger.E_Progress += HandleTriggerProgress;
		m_trigger.E_Reset += HandleTriggerReset;
	}

	private void HandleTriggerProgress(float progress)
	{
		m_image.enabled = true;
		m_image.fillAmount = progress;
	}

	private void HandleTriggerReset()
	{
		m_image.fillAmount = 0f;
		m_image.enabled = false;
	}

	private void OnDestroy()
	{
		if (m_trigger != null)
		{
			m_trigger.E_Progress -= HandleTriggerProgress;
			m_trigger.E_Reset -= HandleTriggerReset;
		}
	}
}
