/*
 * Each frame writes the x, y and z parts of three transforms' local rotation quaternions into
 * three UI labels, each value right-aligned in a ten-character field. These are quaternion
 * components, not Euler angles.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraRotationDebug : MonoBehaviour   
{
    [SerializeField] private Transform t1;
    [SerializeField] private Transform t2;
    [SerializeField] private Transform t3;

    [SerializeField] private Text label1;
    [SerializeField] private Text label2;
    [SerializeField] private Text label3;

    void Update()
    {
        label1.text = $"x: {t1.localRotation.x, 10}, y: {t1.localRotation.y, 10}, z: {t1.localRotation.z, 10}";
        label2.text = $"x: {t2.localRotation.x, 10}, y: {t2.localRotation.y, 10}, z: {t2.localRotation.z, 10}";
        label3.text = $"x: {t3.localRotation.x, 10}, y: {t3.localRotation.y, 10}, z: {t3.localRotation.z, 10}";
    }
}
