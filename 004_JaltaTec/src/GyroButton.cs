/*
 * Toggles gyro control from a UI button. Each click flips the GyroEnabled user setting and swaps
 * the icon. It also makes the swipe component pick its mode again, and it locks or unlocks
 * head-rotation tracking under the GyroDisabled lock.
 */
using JaltaTec;
using JaltaTec.CharacterControl;
using JaltaTec.Helpers;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Button))]
public class GyroButton : MonoBehaviour 
{

    [SerializeField] private Image   m_image;
    [SerializeField] private Sprite  m_enableIcon;
    [SerializeField] private Sprite  m_disableIcon;
    [SerializeField] private Swipe   m_swipe;
    [SerializeField] private CameraController _cameraController;
    
    private Button m_button;
	
	void Awake()
	{
		m_button = GetComponent<Button>();
		m_button.onClick.AddListener(ToggleGyro);
	}

	void Start()
	{
	}

	void SetGyroMode(bool gyroEnabled)
	{
		SettingsManager.CurrentUserSettings.GyroEnabled = gyroEnabled;
        
        // While the gyro is on, the icon offers to turn it off, and the reverse when it is off.
        m_image.sprite = gyroEnabled ? m_disableIcon : m_enableIcon;
        m_swipe.SelectSwipeMode();

        // Turning the gyro on removes the GyroDisabled lock, and turning it off adds it. Other
        // locks are left as they are.
        if (gyroEnabled)
            _cameraController.UnlockLocalHeadRotationTracking(CameraController.LocalHeadRotationLock.GyroDisabled);
        else
            _cameraController.LockLocalHeadRotationTracking(CameraController.LocalHeadRotationLock.GyroDisabled);
    }

	void ToggleGyro()
    {
        SetGyroMode(!SettingsManager.CurrentUserSettings.GyroEnabled);
    }
    
}
