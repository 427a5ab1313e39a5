/*
 * Debug overlay that rewrites its labels every frame with the rotations of the player, head and
 * centre eye, the swipe mode, the gyro setting, and which eye-renderer objects are active.
 */
using JaltaTec;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.UI;

public class SafeAreaDebug : MonoBehaviour
{
    [SerializeField]
    private Text playerLabel;

    [SerializeField]
    private Text headLabel;

    [SerializeField]
    private Text centerEyeLabel;

    [SerializeField]
    private Text swipeLabel;

    [SerializeField]
    private Text Label_LeftRenderer;

    [SerializeField]
    private Text Label_LeftDepthRenderer;

    [SerializeField]
    private Text Label_RightRenderer;

    [SerializeField]
    private Text Label_RightDepthRenderer;

    [SerializeField]
    private Transform LeftRndererObject;
    
    [SerializeField]
    private Transform LeftDepthRndererObject;
    
    [SerializeField]
    private Transform LeftDepthRndererObject2;
    
    [SerializeField]
    private Transform RightRndererObject;

    [SerializeField]
    private Transform RightDepthRndererObject;

    [SerializeField]
    private Transform RightDepthRndererObject2;

    public Transform Player;
    public Transform Head;
    public Transform CenterEye;

    /// <summary>
    /// Deactivating the object also stops Update, so the labels stop refreshing until it is shown
    /// again.
    /// </summary>
    public void Toggle()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }
    /// <summary>
    /// Every serialized label and object, and the three public transforms, must be assigned,
    /// because each one is read every frame.
    /// </summary>
    void Update()
    {
        // The player shows world angles, while the head and centre eye below show angles relative
        // to their parents.
        playerLabel.text = "Player: " + Player.transform.eulerAngles;
        headLabel.text = "Head: " + Head.transform.localEulerAngles;
        centerEyeLabel.text = "CenterEye: " + CenterEye.transform.localEulerAngles;
        swipeLabel.text = "Swipe: " + JaltaTec.CharacterControl.Swipe.Mode + " Gyro: " + SettingsManager.CurrentUserSettings.GyroEnabled;
        Label_LeftRenderer.text = "Left: " + LeftRndererObject.gameObject.activeSelf;
        Label_LeftDepthRenderer.text = "Depth Left: " + LeftDepthRndererObject.gameObject.activeSelf + " Left2: " + LeftDepthRndererObject2.gameObject.activeSelf;
        Label_RightRenderer.text = "Right: " + RightRndererObject.gameObject.activeSelf;
        Label_RightDepthRenderer.text = "Depth Right: " + RightDepthRndererObject.gameObject.activeSelf + " Right2: " + RightDepthRndererObject2.gameObject.activeSelf;      
    }
}
