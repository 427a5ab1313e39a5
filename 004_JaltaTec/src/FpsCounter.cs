/*
 * Tracks frame rates per frame. The current rate is the number of frames counted over a
 * refreshTime window divided by the elapsed time, and the maximum is the highest current rate
 * seen. The average uses roughly the last ten seconds of frame times.
 */
using System.Collections.Generic;
using UnityEngine;

public class FpsCounter : MonoSingleton<FpsCounter>
{
	[SerializeField]
	private float refreshTime = 0.5f;

	private Queue<float> averageDeltas = new Queue<float>();

	private int frameCounter;

	private float timeCounter;

	private float lastFramerate;

	private int averageFrameCounter;

	private float averageTimeCounter;

	private float lastAverageFramerate;

	public static float Fps => Instance.fps;

	public static float FpsAverage => Instance.fpsAverage;

	public static float FpsMax => Instance.fpsMax;

	private float fps => lastFramerate;

	private float fpsAverage => lastAverageFramerate;

	private float fpsMax
	{
		get;
		set;
	}

	protected override void InitializeInstance()
	{
		// A zero refresh time is replaced with one second.
		if (refreshTime == 0f)
		{
			refreshTime = 1f;
		}
	}

	private void Update()
	{
		UpdateAverageTimer();
		if (timeCounter < refreshTime)
		{
			timeCounter += Time.deltaTime;
			frameCounter++;
			return;
		}
		// For example, 31 frames over 0.51 seconds gives about 60.8.
		lastFramerate = (float)frameCounter / timeCounter;
		frameCounter = 0;
		timeCounter = 0f;
		if (fpsMax < lastFramerate)
		{
			fpsMax = lastFramerate;
		}
	}

	private void UpdateAverageTimer()
	{
		int averageWindowSeconds = 10;
		float deltaTime = Time.deltaTime;
		averageDeltas.Enqueue(deltaTime);
		averageTimeCounter += deltaTime;
		// The queued deltas are kept summing to about ten seconds, and averageFrameCounter always
		// equals the queue length. Until the sum reaches ten, frames are added; after that, the
		// oldest frame drops out as each new one enters. At 60 fps this gives about 600 frames
		// over about 10 seconds, or 60.
		if (averageTimeCounter < (float)averageWindowSeconds)
		{
			averageFrameCounter++;
		}
		else
		{
			averageTimeCounter -= averageDeltas.Dequeue();
		}
		lastAverageFramerate = (float)averageFrameCounter / averageTimeCounter;
	}
}
