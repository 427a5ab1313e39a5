/*
 * Sets this object's local rotation from Euler angles passed to SetRotation. On Start it copies
 * the two controller helpers assigned in the Inspector into static fields, so other code can reach
 * them without a reference to this instance.
 */
using System;
using UnityEngine;

public class CameraRotator : MonoBehaviour
{
    #region Add Effects To Camera
    public bool updateViewCorrection = true;

    /// <summary>
    /// The empty handlers keep the events from ever being null.
    /// </summary>
    public event Action E_RotationStarted = () => { };
    public event Action E_RotationEnded = () => { };
    #endregion

    [SerializeField] private float mouseX;
    [SerializeField] private float mouseY;
    [SerializeField] private float mouseZ;

    public Transform playerTransform;
    public Transform HeadRotationSource;
    public static   HTCControllerHelper rightController;
    public static  HTCControllerHelper leftController;

    public HTCControllerHelper _rightController;
    public HTCControllerHelper _leftController;

    public void Start()
    {
        rightController = _rightController;
        leftController = _leftController;
    }

    public void SetRotation(Vector3 vector3)
    {
        // The input's y is stored as mouseX and its x as mouseY, then swapped back when the Euler
        // vector is built, so the resulting rotation equals the input vector.
        mouseX = vector3.y;
        mouseY = vector3.x;
        mouseZ = vector3.z;

        this.transform.localRotation = Quaternion.Euler(new Vector3(mouseY, mouseX, mouseZ));
    }
}
