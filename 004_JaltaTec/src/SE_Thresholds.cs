/*
 * Detects device shaking from the accelerometer and raises E_AccelActivityStatusChanged with true
 * when shaking starts and false when it ends. It also drives an optional debug panel for tuning
 * the thresholds. Each frame, Update subtracts a low-pass filtered acceleration from the raw
 * sample, which leaves only fast changes. It compares the squared magnitude of that difference
 * against _awake to enter the shaking state and against _keepAwake to stay in it. The thresholds,
 * timer and state are static, so every instance and ExpireShake share one detector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SE_Thresholds : MonoBehaviour
{
    [SerializeField] private GameObject _displayContent = default;

    [Space(10)]
    [SerializeField] private Text _timeoutTargetValue = default;
    
    [SerializeField] private Button _toDecrement = default;
    [SerializeField] private Button _toIncrement = default;

    [Space(10)]
    [SerializeField] private Text _awakeTargetValue = default;
    
    [SerializeField] private Button _awakeDecrement = default;
    [SerializeField] private Button _awakeIncrement = default;

    [Space(10)]
    [SerializeField] private Text _keepAwakeTargetValue = default;
    
    [SerializeField] private Button _keepAwakeDecrement = default;
    [SerializeField] private Button _keepAwakeIncrement = default;

    [Space(10)]
    [SerializeField] private Text _timeoutCurrentValue;
    
    [SerializeField] private Text _accelCurentValue;

    /// <summary>
    /// It starts with an empty handler so that Invoke never meets a null delegate.
    /// </summary>
    public static event Action<bool> E_AccelActivityStatusChanged = b => {};
    
    
    private static float _timeout = 4f;       // how long it keeps active after stopping 
    private static float _awake = 0.3f;      // what motion is targeted for awaking
    private static float _keepAwake = 0.1f;  // what is targeted for keeping it awake whilst being in it

    
    private float accelerometerUpdateInterval = 1.0f / 60.0f;
    // The greater the value of LowPassKernelWidthInSeconds, the slower the
    // filtered value will converge towards current input sample (and vice versa).
    private float lowPassKernelWidthInSeconds = 1.0f;
    
    private readonly float accStep = 0.01f;

    
    private float lowPassFilterFactor;
    private Vector3 lowPassValue;

    
    private static bool _shaking = false;

    private bool clickable;
    private static float _shakeTimeLeft;

    void Start ()
    {
        // With the defaults the factor is (1/60)/1 ≈ 0.0167, and Update applies it once per frame
        // whatever the frame length.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        lowPassValue = Input.acceleration;

        _toDecrement.onClick.AddListener(DecrementTimeout);
        _toIncrement.onClick.AddListener(IncrementTimeout);
        
        _awakeDecrement.onClick.AddListener(DecrementAwake);
        _awakeIncrement.onClick.AddListener(IncrementAwake);
        
        _keepAwakeDecrement.onClick.AddListener(DecrementKeepAwake);
        _keepAwakeIncrement.onClick.AddListener(IncrementKeepAwake);
        
    }

    public void ToggleClickable()
    {
        clickable = !clickable;

        _displayContent.SetActive(clickable);
        
        // This needs a CanvasGroup on the same GameObject; while hidden, the panel also stops
        // taking raycasts.
        GetComponent<CanvasGroup>().alpha = clickable ? 1 : 0;
        GetComponent<CanvasGroup>().blocksRaycasts = clickable;
    }

    public static void ExpireShake()
    {
        // Shaking ends on the next frame whose motion is below _keepAwake; stronger motion resets
        // the timer instead.
        _shakeTimeLeft = 0;
    }
    
    void Update ()
    {
        #region Shake Effect
    
        Vector3 acceleration = Input.acceleration;
        lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
        Vector3 deltaAcceleration = acceleration - lowPassValue;
    
        if (_shaking)
        {
            // Example with the defaults: a squared delta of 0.2 does not start shaking while idle,
            // because it is below 0.3, but it keeps an active shake alive, because it is at least
            // 0.1. False fires only after 4 s of readings under 0.1.
            if (deltaAcceleration.sqrMagnitude >= _keepAwake)
            {
                _shakeTimeLeft = _timeout;
            }
            else
            {
                _shakeTimeLeft -= Time.deltaTime;
                
                if(_shakeTimeLeft <= 0)
                {   
                    _shaking = false;
                    
                    E_AccelActivityStatusChanged.Invoke(false); 
                }
                
            }
        }
        else if (deltaAcceleration.sqrMagnitude >= _awake)
        {
            _shakeTimeLeft = _timeout;
            
            _shaking = true;
            
            E_AccelActivityStatusChanged.Invoke(true); 
        }
        
        #endregion
        
        
        // Detection above runs either way; only the panel text updates depend on the toggle.
        if (!clickable)
            return;
        
        // processing values from UI
        _timeoutTargetValue.text = _timeout.ToString();
        _awakeTargetValue.text = _awake.ToString();
        _keepAwakeTargetValue.text = _keepAwake.ToString();
        
        
        // processing values for Debugging
        _accelCurentValue.text = deltaAcceleration.sqrMagnitude.ToString();
        _timeoutCurrentValue.text = _shakeTimeLeft.ToString();
        
    }

    #region UI buttons
    
    private void DecrementTimeout()
    {
        // The timeout moves in 0.5 s steps within 0.5 to 5 s, so decrementing from 0.5 stays at
        // 0.5.
        _timeout = Mathf.Clamp(_timeout - 0.5f, 0.5f, 5);
    } 
    private void IncrementTimeout()
    {
        _timeout = Mathf.Clamp(_timeout + 0.5f, 0.5f, 5);
    }
    
    
    private void DecrementAwake()
    {
        // Both thresholds step by accStep and never drop below it; _awake is capped at 5 and
        // _keepAwake at 1.
        _awake = Mathf.Clamp(_awake - accStep, accStep, 5);
    } 
    private void IncrementAwake()
    {
        _awake = Mathf.Clamp(_awake + accStep, accStep, 5);
    }
    
    
    private void DecrementKeepAwake()
    {
        _keepAwake = Mathf.Clamp(_keepAwake - accStep, accStep, 1);
    } 
    private void IncrementKeepAwake()
    {
        _keepAwake = Mathf.Clamp(_keepAwake + accStep, accStep, 1);
    }

    #endregion
}
