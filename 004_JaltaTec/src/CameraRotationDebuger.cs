/*
 * On its first Update, zeroes this local rotation in test mode, then disables itself so it runs
 * only once.
 */
using UnityEngine;
using UnityEngine.XR;

public class CameraRotationDebuger : MonoBehaviour
{
    private void Start()
    {
    }
    void Update()
    {
        if (GyroTrackingSetupForTesting.TestMode)
            transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        enabled = false;
    }
}
