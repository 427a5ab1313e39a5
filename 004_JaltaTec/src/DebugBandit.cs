/*
 * Debug overlay. Each frame, the label shows the local Y angles of the head positioner, camera
 * rotator, tracking space and center eye, plus the center eye's world Y. A second label lists
 * connected players with their view correction and is rebuilt on each connect or disconnect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugBandit : MonoBehaviour

{
	[SerializeField]
	private Transform _headPositioner;

	[SerializeField]
	private Transform _cameraRotator;

	[SerializeField]
	private Transform _trackingSpace;

	[SerializeField]
	private Transform _centerEye;

	[SerializeField]
	private Text _label;

	[SerializeField]
	private Text _playersLabel;

	Dictionary<int, float> _playersWithViewCorrection = new Dictionary<int, float>();

    void Start()
    {
		if (_label == null)
		{
			// Falls back to a Text on the same object when none is assigned.
			_label = GetComponent<Text>();
		}
	}

    public void OnPlayerConnected(int playerId, float viewCorrection)
	{
		// Indexer assignment, so a repeated id replaces its value instead of throwing.
		_playersWithViewCorrection[playerId] = viewCorrection;
		RefreshPlayersLabel();
	}

	public void OnPlayerDisconnected(int playerId)
	{
		// Removing an id that is not present does nothing.
		_playersWithViewCorrection.Remove(playerId);
		RefreshPlayersLabel();
	}

	private void RefreshPlayersLabel()
	{
		string text = "";
		foreach (var kvp in _playersWithViewCorrection)
        {
			// One line per player: id 3 with 12.5 gives "player #3::[12.5]".
			text = text + $"player #{kvp.Key}::[{kvp.Value}]\n";
		}

		if(_playersLabel != null)
        {
			_playersLabel.text = text;
		}
	}

	void Update()
	{
		_label.text = $"HP: {_headPositioner.localRotation.eulerAngles.y}\n" +
						$"CR: {_cameraRotator.localRotation.eulerAngles.y}\n" +
						$"TS: {_trackingSpace.localRotation.eulerAngles.y}\n" +
						$"CE: {_centerEye.localRotation.eulerAngles.y}\n" +
						$"F: {_centerEye.rotation.eulerAngles.y}\n";
    }


}
