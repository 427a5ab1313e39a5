/*
 * Holds the non-VR control mode saved as JSON, defaulting to CameraRotation.
 */
namespace JaltaTec.Settings 
{
    public class SharedSettings
    {
        public NonVRControlMode ControlMode { get; set; }

        public SharedSettings()
        {
            ControlMode = NonVRControlMode.CameraRotation;
        }
    }
}
