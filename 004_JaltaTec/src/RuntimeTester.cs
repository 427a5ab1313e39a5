/*
 * Each frame, moves this object to CylindricalToCartesian of the inspector's longitude and
 * latitude, with the third component fixed at 1.
 */
using UnityEngine;

public class RuntimeTester : UnityEngine.MonoBehaviour
{
    [Range(-180.0f, 180.0f)] [SerializeField]
    private float Longitude;

    [Range(-90f, 90f)] [SerializeField] private
        float Latitude;

    void Update()
    {
        Vector3 ee = new Vector3(Longitude, Latitude, 1);
        Vector3 test = ee.CylindricalToCartesian();
        transform.position = test;
    }
}
