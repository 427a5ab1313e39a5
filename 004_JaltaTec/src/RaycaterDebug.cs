/*
 * Each frame, casts a 1000-unit ray from the mouse through the main camera and ignores the result.
 */
using UnityEngine;

public class RaycaterDebug : MonoBehaviour
{
	public Transform _centerEye;


	public void Update()
	{
		RaycastHit hit;
		Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000);
	}
}
