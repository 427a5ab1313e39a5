/*
 * Once this object's position becomes nonzero, moves the rig to its negation and the camera's
 * local position to it, then deactivates itself so the adjustment runs only once.
 */
using UnityEngine;

public class PoseAdjustOpenVR : MonoBehaviour
{
	
	[SerializeField] public Transform CameraRig;
	[SerializeField] public Transform Camera;

	void Update ()
	{
		if (transform.position != Vector3.zero)
		{
			Vector3 pos = transform.position;
			CameraRig.transform.position = new Vector3(-pos.x, -pos.y, -pos.z);
			Camera.transform.localPosition = pos;
			
			gameObject.SetActive(false);
		}
	}
}
