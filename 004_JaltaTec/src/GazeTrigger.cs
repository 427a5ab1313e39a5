/*
 * Gaze dwell trigger. UpdateTrigger follows InputManager's selected object whenever no
 * OldCustomLaserPointer is active. On a new target, it resets the timers and searches the object
 * and up to two ancestors for a GazeTriggerable. While the gaze stays on it, it waits StartDelay,
 * reports progress through E_Progress and calls Trigger at TriggeringTime. A press, a target
 * change or losing the target resets the timers and raises E_Reset. The static IsLoading flag is
 * true while dwelling.
 */
using System;
using JaltaTec.InputManagement;
using UnityEngine;

public class GazeTrigger : MonoBehaviour
{
	private static readonly int MAX_HIERARCHY_TRAVERSE = 3;

	private GameObject m_focusedGameObject;

	private GazeTriggerable m_triggerable;

	private float m_triggerTime;

	private float m_delayTime;

	public static bool IsLoading = false;

	public event Action<float> E_Progress;

	public event Action E_Reset;

	private void Start()
	{
		if (GyroTrackingSetupForTesting.TestMode)
		{
			base.enabled = false;
		}
	}

	private void Update()
	{
	}

	private void UpdateTrigger()
	{
		if (!(OldCustomLaserPointer.HasInstance && OldCustomLaserPointer.Instance.isActiveAndEnabled) && MonoSingleton<InputManager>.Instance.SelectedObject != null)
		{
			bool isNewTarget = MonoSingleton<InputManager>.Instance.SelectedObject != m_focusedGameObject;
			// A press restarts the dwell on the same object, and the next call counts from zero
			// again.
			if (MonoSingleton<InputManager>.Instance.inputBegan)
			{
				Reset();
			}
			else if (isNewTarget)
			{
				Reset();
				TryGetTriggerable();
			}
			else if (m_triggerable != null)
			{
				HandleGazeOnTriggerable();
			}
		}
		else if (m_triggerable != null)
		{
			HandleTriggerableLost();
		}
	}

	private void HandleGazeOnTriggerable()
	{
		IsLoading = true;
		// No progress is reported during the start delay, although IsLoading is already true.
		if (m_delayTime < m_triggerable.StartDelay)
		{
			m_delayTime += Time.deltaTime;
			return;
		}
		m_triggerTime += Time.deltaTime;
		// For example, TriggeringTime 2 and 0.5 seconds of dwell give progress 0.25.
		float progress = m_triggerTime / m_triggerable.TriggeringTime;
		this.E_Progress(progress);
		if (m_triggerTime >= m_triggerable.TriggeringTime)
		{
			m_triggerable.Trigger();
			Reset();
		}
	}

	private void HandleTriggerableLost()
	{
		Reset();
		m_triggerable = null;
		m_focusedGameObject = null;
	}

	private void TryGetTriggerable()
	{
		m_focusedGameObject = MonoSingleton<InputManager>.Instance.SelectedObject;
		Transform transform = m_focusedGameObject.transform;
		// Three levels means the object, its parent and its grandparent.
		for (int i = 0; i < MAX_HIERARCHY_TRAVERSE; i++)
		{
			m_triggerable = transform.GetComponent<GazeTriggerable>();
			if (m_triggerable != null)
			{
				break;
			}
			transform = transform.parent;
			if (transform == null)
			{
				break;
			}
		}
	}

	private void Reset()
	{
		m_triggerTime = 0f;
		m_delayTime = 0f;
		IsLoading = false;
		this.E_Reset.InvokeIfNotNull();
	}
}
