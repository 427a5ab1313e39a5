/*
 * Marks an object as gaze-activatable, with a start delay and dwell time. Trigger simulates a
 * click on the IPointerClickHandler found on the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GazeTriggerable : MonoBehaviour
{
	[SerializeField]
	private float m_startDelay = 1f;

	[SerializeField]
	private float m_triggeringTime = 2f;

	private IPointerClickHandler m_clickable;

	public float StartDelay => m_startDelay;

	public float TriggeringTime => m_triggeringTime;

	private void Awake()
	{
		m_clickable = GetComponent<IPointerClickHandler>();
	}

	public void Trigger()
	{
		m_clickable.OnPointerClick(new PointerEventData(EventSystem.current));
	}
}
