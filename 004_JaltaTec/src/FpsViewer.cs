/*
 * Writes the current and average FPS into two labels about fpsLabelRefreshRate times per second.
 * It uses unscaled time, so a zero time scale doesn't stop the updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsViewer : MonoBehaviour
{
	[SerializeField]
	private float fpsLabelRefreshRate = 2f;

	[SerializeField]
	private Text fpsLabel;

	[SerializeField]
	private Text fpsAverageLabel;

	private float fpsLabelRefreshTimer;

	private float fpsLabelRefreshCounter;

	private void Awake()
	{
		// A rate of 2 gives a 0.5 second interval, while a rate of 0 gives infinity, so the labels
		// never refresh.
		fpsLabelRefreshTimer = 1f / fpsLabelRefreshRate;
	}

	private void Update()
	{
		fpsLabelRefreshCounter += Time.unscaledDeltaTime;
		if (fpsLabelRefreshCounter > fpsLabelRefreshTimer)
		{
			fpsLabelRefreshCounter = 0f;
			fpsLabel.text = "Fps: " + FpsCounter.Fps;
			fpsAverageLabel.text = "FpsAvg: " + FpsCounter.FpsAverage;
		}
	}

	private string GetLabelColor(float fpsValue)
	{
		if (fpsValue < 50f)
		{
			return "#FF0000";
		}
		if (fpsValue < 58f)
		{
			return "#FF9933";
		}
		return "#00FF00";
	}
}
