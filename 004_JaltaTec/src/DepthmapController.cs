using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for the Depthmap Debug Menu. This script is attached to the submenu that handles configuring depthmaps. 
/// It contains functions to generate and apply the global settings that dictate the characteristics of the two spheres
/// used by the Stereo Subviewer. In addition to that, this controller contains an input monitor to allow the user to 
/// change these settings via the controller. 
/// </summary>
public class DepthmapController : MonoBehaviour
{

    /// <summary>
    /// Singleton instance that'll be initialized on Awake that other scripts may access.
    /// </summary>
    public static DepthmapController Instance;
    /// <summary>
    /// The UI element containing all Depthmap configurations. While it's meant for debugging at this point, in the future
    /// this could be part of the in-editor experiences we provide to our users.
    /// </summary>
    public Transform Canvas;
    /// <summary>
    /// Current pano that's being seen.
    /// </summary>
    public JaltaTec.Pano.Pano CurrentPano;
    /// <summary>
    /// Transform that contains the depthmap spheres
    /// </summary>
    public Transform DepthmapSpheres;
    /// <summary>
    /// Player transform, who is looking at the spheres, but is also the origin point of the spheres rotation.
    /// </summary>
    public Transform PlayerTransform;
    /// <summary>
    /// Right depthmap sphere.
    /// </summary>
    protected Transform RightDepthmapSphere;
    /// <summary>
    /// Left depthmap sphere. 
    /// </summary>
    protected Transform LeftDepthmapSphere;
    /// <summary>
    /// Subviewer that contains swap button and overlay button.
    /// </summary>
    public JaltaTec.Pano.DepthmapSubviewer Subviewer;
    /// <summary>
    /// Default value of Min on depthmap displacement.
    /// </summary>
    public float defaultMinDisplacement = 5;
    /// <summary>
    /// Default value of Max on depthmap displacement.
    /// </summary>
    public float defaultMaxDisplacement = 10;
    /// <summary>
    /// Default value of the Scale, the starting radius of the depthmap spheres.
    /// </summary>
    public float defaultScale = 500;
    /// <summary>
    /// Unity Text containing the current min value
    /// </summary>
    public Text MinInfo;
    /// <summary>
    /// Unity Text containing the current max value
    /// </summary>
    public Text MaxInfo;
    /// <summary>
    /// Unity text containing the current scale value
    /// </summary>
    public Text ScaleInfo;
    /// <summary>
    /// Unity text containing the warning message.
    /// </summary>
    public Transform Warning;
    /// <summary>
    /// Text containing the name of the selected setting, along with its current value.
    /// </summary>
    public Text SliderInfo;
    /// <summary>
    /// Slider that allows us to change depthmap settings.
    /// </summary>
    public Slider Slider;
    /// <summary>
    /// Current setting under modification of the Depthmap Settings.
    /// </summary>
    private DepthmapSetting currentSetting = DepthmapSetting.Min;
    /// <summary>
    /// Bool that checks if we are holding down a directional input on a settings slider.
    /// </summary>
    private bool lockScroll;
    /// <summary>
    /// Start of the last time we held down an input.
    /// </summary>
    private System.DateTime lockScrollStart;
    /// <summary>
    /// Length of time required to hold down an input in order to enable continuous inputs.
    /// </summary>
    private float lockTimeoutMs = 500;
    /// <summary>
    /// Last time a slider step was performed, used to measure the time between steps and determine if we'll step through
    /// a value again.
    /// </summary>
    private System.DateTime lastAdd;
    /// <summary>
    /// Time interval between scrolling steps.
    /// </summary>
    private float intervalMs = 60;
    /// <summary>
    /// Unity awake function, used to initialize the DepthmapController values.
    /// </summary>
    private void Awake()
    {
        // Instance is assigned even without a Canvas, so other scripts can still reach the
        // controller when the UI is absent.
        Instance = this;
        // The setters write to the Text fields, so without a Canvas the UI initialisation is
        // skipped entirely.
        if (Canvas == null) return;
        // These initial values come from the private fields declared at the bottom, not from the
        // inspector defaults.
        SetMinValue(minValue);
        SetMaxValue(maxValue);
        SetScale(sphereScale);
        UpdateSliderVisualValue();
    }
    /// <summary>
    /// Setter method for the minimum displacement the spheres will have.
    /// </summary>
    /// <param name="value">Value to be set.</param>
    public void SetMinValue(float value)
    {
        minValue = value;
        MinInfo.text = "Min:  " + value;
    }
    /// <summary>
    /// Setter method for the maximum displacement the spheres will have.
    /// </summary>
    /// <param name="value">Value to be set.</param>
    public void SetMaxValue(float value)
    {
        maxValue = value;
        MaxInfo.text = "Max: " + value;
    }
    /// <summary>
    /// Setter method for the initial radius of the depthmap spheres.
    /// </summary>
    /// <param name="value">Value to be set.</param>
    public void SetScale(float value)
    {
        sphereScale = value;
        ScaleInfo.text = "Scale: " + value;
    }
    /// <summary>
    /// Method for setting all settings in a single go.
    /// </summary>
    /// <param name="min">Minimum displacement value to be set.</param>
    /// <param name="max">Maximum displacement value to be set.</param>
    /// <param name="scale">Starting radius value to be set.</param>
    public void SetValues(float min, float max, float scale)
    {
        // Unlike the single setters, this leaves the Text labels and the slider unchanged.
        minValue = min;
        maxValue = max;
        sphereScale = scale;
    }
    /// <summary>
    /// Method to reset the settings to their default values and applies them.
    /// </summary>
    public void ResetSettings()
    {
        SetMinValue(defaultMinDisplacement);
        SetMaxValue(defaultMaxDisplacement);
        SetScale(defaultScale);
        UpdateSliderVisualValue();
        Apply();
    }
    /// <summary>
    /// Method to control the enabling of the warning message that shows if a cubemap doesn't have a depthmap.
    /// </summary>
    public void SignalWarning(bool hasDepthmap)
    {
        Warning.gameObject.SetActive(!hasDepthmap);
    }
    /// <summary>
    /// Called after every settings change, so whatever is added here runs on each slider step.
    /// </summary>
    public void Apply()
    {
    }
    /// <summary>
    /// Unity's update, which monitors controller/keyboard inputs for settings changes.
    /// </summary>
	public void Update()
    {
        #region Changing Settings Modification

        // Up and down cycle through Min, Max and Scale; ChangeSetting wraps the index at both
        // ends.
        if (Input.GetKeyDown(KeyCode.DownArrow) || OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickDown | OVRInput.Button.SecondaryThumbstickDown, OVRInput.Controller.All))
        {
            ChangeSetting((int)(currentSetting + 1));
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow) || OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickUp | OVRInput.Button.SecondaryThumbstickUp, OVRInput.Controller.All))
        {
            ChangeSetting((int)(currentSetting - 1));
        }
        #endregion
        #region Settings Value changes

        // The first press moves the slider one step. Holding then waits lockTimeoutMs (500 ms)
        // before auto-repeating.
        if (Input.GetKeyDown(KeyCode.RightArrow) || OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickRight | OVRInput.Button.SecondaryThumbstickRight, OVRInput.Controller.All))
        {
            lockScroll = true;
            lockScrollStart = System.DateTime.Now;
            Slider.value += 1;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || OVRInput.GetDown(OVRInput.Button.PrimaryThumbstickLeft | OVRInput.Button.SecondaryThumbstickLeft, OVRInput.Controller.All))
        {
            lockScroll = true;
            lockScrollStart = System.DateTime.Now;
            Slider.value -= 1;
        }
        if (lockScroll)
        {
            if ((System.DateTime.Now - lockScrollStart).TotalMilliseconds > lockTimeoutMs)
            {
                lockScroll = false;
                // lastAdd is set to the press time, so the first repeat fires at once after the
                // lock releases. Steps then follow every intervalMs (60 ms), about 16 per second.
                lastAdd = lockScrollStart;
            }
        }
        if (!lockScroll) 
        {
            if (Input.GetKey(KeyCode.RightArrow) || OVRInput.Get(OVRInput.Button.PrimaryThumbstickRight | OVRInput.Button.SecondaryThumbstickRight, OVRInput.Controller.All))
            {
                if ((System.DateTime.Now - lastAdd).TotalMilliseconds > intervalMs)
                {
                    lastAdd = System.DateTime.Now;
                    Slider.value += 1;
                }
            }
            else if (Input.GetKey(KeyCode.LeftArrow) || OVRInput.Get(OVRInput.Button.PrimaryThumbstickLeft | OVRInput.Button.SecondaryThumbstickLeft, OVRInput.Controller.All))
            {
                if ((System.DateTime.Now - lastAdd).TotalMilliseconds > intervalMs)
                {
                    lastAdd = System.DateTime.Now;
                    Slider.value -= 1;
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// Method to load pano-specific settings onto the depthmap sphere configurations.
    /// </summary>
    /// <param name="panoSettings">Pano specific depthmap configuration.</param>
    /// <returns>Vector3 containing the min, max, and scale settings.</returns>
    public Vector3 LoadPanoDepthmapSettings(DepthmapContentSettings panoSettings)
    {
        // The warning is always hidden here; callers must call SignalWarning(false) afterwards
        // when the pano lacks a depthmap.
        SignalWarning(true);
        if (panoSettings != null)
        {
            // Null fields fall back per field, so a pano can override only its scale and keep the
            // default min and max.
            minValue = panoSettings.MinDisplacement.IsNull() ? defaultMinDisplacement : (float)panoSettings.MinDisplacement;
            maxValue = panoSettings.MaxDisplacement.IsNull() ? defaultMaxDisplacement : (float)panoSettings.MaxDisplacement;
            sphereScale = panoSettings.Scale.IsNull() ? defaultScale : (float)panoSettings.Scale;
        }
        else
        {
            minValue = defaultMinDisplacement;
            maxValue = defaultMaxDisplacement;
            sphereScale = defaultScale;
        }
        SetMinValue(minValue);
        SetMaxValue(maxValue);
        SetScale(sphereScale);
        UpdateSliderVisualValue();
        return new Vector3(minValue, maxValue, sphereScale);
    }
    /// <summary>
    /// Method to change the current modified setting to a new one.
    /// </summary>
    /// <param name="setting"></param>
    public void ChangeSetting(int setting)
    {
        // Wraps the index: 3 becomes Min (0) and -1 becomes Scale (2). This assumes
        // DepthmapSetting has exactly three values in that order.
        if (setting > 2)
        {
            setting = 0;
        }
        else if (setting < 0)
        {
            setting = 2;
        }

        currentSetting = (DepthmapSetting)setting;
        UpdateSliderVisualValue();
    }
    /// <summary>
    /// Method to set the selected setting through a slider control.
    /// </summary>
    public void UpdateSettingsFromSlider()
    {
        switch (currentSetting)
        {
            case DepthmapSetting.Min:
                SetMinValue(Slider.value);
                SliderInfo.text = "Min (" + minValue + ")";
                break;
            case DepthmapSetting.Max:
                SetMaxValue(Slider.value);
                SliderInfo.text = "Max (" + maxValue + ")";
                break;
            case DepthmapSetting.Scale:
                SetScale(Slider.value);
                SliderInfo.text = "Scale (" + sphereScale + ")";
                break;
            default:
                break;
        }
        Apply();
    }
    /// <summary>
    /// Method to visually set the currently selected setting into the slider.
    /// </summary>
    public void UpdateSliderVisualValue()
    {
        switch (currentSetting)
        {
            case DepthmapSetting.Min:
                SliderInfo.text = "Min (" + minValue + ")";
                Slider.SetValueWithoutNotify(minValue);
                break;
            case DepthmapSetting.Max:
                SliderInfo.text = "Max (" + maxValue + ")";
                Slider.SetValueWithoutNotify(maxValue);
                break;
            case DepthmapSetting.Scale:
                SliderInfo.text = "Scale (" + sphereScale + ")";
                Slider.SetValueWithoutNotify(sphereScale);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Method to toggle on and off the settings overlay.
    /// </summary>
    public void ToggleOverlay()
    {
        Canvas.gameObject.SetActive(!Canvas.gameObject.activeSelf);
    }

    /// <summary>
    /// The starting values match the inspector defaults, but they are separate fields: changing the
    /// defaults in the inspector does not change these.
    /// </summary>
    private float minValue = 5;
    private float maxValue = 10;
    private float sphereScale = 500;
}
