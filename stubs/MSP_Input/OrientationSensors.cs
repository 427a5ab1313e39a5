// Stand-in for MSP_Input's OrientationSensors (device: a phone's gyroscope; see README). A desktop has no orientation
// sensors, so the transforms it drives are left as they are.
using UnityEngine;

namespace MSP_Input
{
    public class OrientationSensors : MonoBehaviour
    {
        public void UpdateTransforms()
        {
        }
    }
}
