/*
 * Logs a performance report built from FpsCounter's current, maximum and average frame rate.
 * StartReporting waits the given delay, then reports every 60 seconds until StopReporting halts
 * every coroutine running on this object.
 */
using System.Collections;
using UnityEngine;

public class FPSAnalyticsReporter : MonoSingleton<FPSAnalyticsReporter>
{
	private float _reportInterval = 60f;

	private WaitForSeconds _waitInterval;

	protected override void Awake()
	{
		base.Awake();
		_waitInterval = new WaitForSeconds(_reportInterval);
	}

	public void Report()
	{
		KafkaAPI.LogEvent(new KafkaEvents.PerformanceReport(FpsCounter.Fps, FpsCounter.FpsMax, FpsCounter.FpsAverage));
	}

	public void StartReporting(float startDelay)
	{
		StartCoroutine(ReportingCoroutine(startDelay));
	}

	public void StopReporting()
	{
		StopAllCoroutines();
	}

	private IEnumerator ReportingCoroutine(float startDelay)
	{
		yield return new WaitForSeconds(startDelay);
		while (true)
		{
			Report();
			yield return _waitInterval;
		}
	}
}
