/*
 * Provides a singleton on-screen keyboard whose buttons report key codes through CallKeyDown.
 * CallKeyDown applies an input lock and upper-casing to single-character keys, then runs the
 * per-key handlers from a dictionary, followed by the catch-all handlers. Subscribers register
 * through three methods that feed either the dictionary or the shared string delegate. Show and
 * Hide fade a CanvasGroup with DOTween and use IsInTransition to ignore overlapping calls; in VR
 * modes Show first places the panel in front of eventCamera. The keyboard hides itself when a
 * panorama is selected or when the "Default" state is entered.
 */
using System;
using System.Collections.Generic;
using CurvedUI;
using DG.Tweening;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VRKeyboardController : MonoBehaviour
{
	private static readonly string NonVRKeyboardPrefabPath = "Keyboards/NonVRKeyboard";
	private static readonly string FlatVRKeyboardPrefabPath = "Keyboards/FlatVRKeyboard";
	private static readonly string CurvedVRKeyboardPrefabPath = "Keyboards/CurvedVRKeyboard";
	private static bool isCurved = false;

	/// <summary>
	/// Per-key handlers, keyed by lower-cased key code; several handlers for one key are combined
	/// into one multicast delegate.
	/// </summary>
	private readonly Dictionary<string, Action> _keyPressedEvents = new Dictionary<string, Action>();

	private float _depth { get { return 1.5f; } }
	private float _yOffset => -0.75f;

	private static VRKeyboardController _instance;
	private bool inputLock;
	public Camera eventCamera;
	public bool usesCurveUI = false;

	public VRKeyboardController SYVITIXKeyboard;
	/// <summary>
	/// On first access this loads and instantiates the non-VR keyboard prefab from Resources;
	/// Initialize overwrites the cached instance with a scene-placed keyboard.
	/// </summary>
	public static VRKeyboardController Instance
	{
		get
		{
			if (_instance == null)
			{
				var prefab = Resources.Load<GameObject>(NonVRKeyboardPrefabPath);
				isCurved = false;
				_instance = Instantiate(prefab).GetComponent<VRKeyboardController>();

				return _instance;
			}
			return _instance;
		}
	}
	public bool IsUpperCase { get; private set; }
	public bool IsInTransition { get; private set; }

	[SerializeField] private CanvasGroup _canvasGroup;
	public Text CodeText;
	public Button SubmitButton;
	[Space(20)]
	public VRButton[] Numerics;
	public VRButton[] Literals;
	public VRButton[] Specials;

	/// <summary>
	/// Filtering happens when a key is pressed: only single-character codes reach onKeyDown, so
	/// codes such as "del" are skipped. The wrapper lambda is not kept, so this subscription lasts
	/// for the keyboard's lifetime.
	/// </summary>
	public void SubscribeToAlphanumericKeyDown(Action<string> onKeyDown)
	{
		_keyPressed += (keyCode) =>
		{
			if (IsAlphanumericKey(keyCode))
			{
				onKeyDown.InvokeIfNotNull(keyCode);
			}
		};
	}

	public void SubscribeToAnyKeyDown(Action<string> onKeyDown)
	{
		if (onKeyDown != null)
		{
			_keyPressed += onKeyDown;
		}
	}

	/// <summary>
	/// A null or empty keyCode subscribes onKeyDown to every key press. Otherwise handlers for one
	/// key accumulate: calls for "A" and then "a" both land in the "a" entry, and both run.
	/// </summary>
	public void SubscribeToKeyDown(string keyCode, Action onKeyDown)
	{
		if (onKeyDown == null)
		{
			return;
		}
		if (keyCode.IsNullOrEmpty())
		{
			_keyPressed += (s) =>
			{
				onKeyDown.InvokeIfNotNull();
			};
			return;
		}
		// Keys are stored in lower case, and CallKeyDown looks them up in lower case too.
		keyCode = keyCode.ToLower();
		if (_keyPressedEvents.ContainsKey(keyCode))
		{
			_keyPressedEvents[keyCode] += onKeyDown;
		}
		else
		{
			_keyPressedEvents.Add(keyCode, onKeyDown);
		}
	}
    private Action<string> _keyPressed;

	public void Toggle()
	{
		if (gameObject.activeSelf)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public void Show()
	{
		if (IsInTransition)
		{
			return;
		}
		IsInTransition = true;
		// Activating before the fade lets the panel appear while alpha rises from its current
		// value to 1 over 0.5 s; interactable is only enabled once the tween completes.
		gameObject.SetActive(true);

		if (VrDevice.VrModeEnabled || VrDevice.Model == VrDevice.VrModel.OculusRift || VrDevice.Model == VrDevice.VrModel.HTCVive || VrDevice.Model == VrDevice.VrModel.OculusQuest)
		{
			SetPosition();
		}

		DOTween.To((f) => { _canvasGroup.alpha = f; }, _canvasGroup.alpha, 1f, 0.5f).OnComplete(() =>
		{
			_canvasGroup.interactable = true;
			IsInTransition = false;

			// On this device model the text carries an InputField, which gets focus so that
			// physical typing goes straight into it.
			if (VrDevice.Model == VrDevice.VrModel.NonVRWin)
				CodeText.GetComponent<InputField>()?.Select();
		});
	}

	/// <summary>
	/// Places the panel 1.5 units ahead of eventCamera along its flattened forward direction, faces
	/// it the same way and tilts it 5 degrees about its local X axis. Example: a camera at
	/// (0,1.6,0) looking along +Z gives (0,1.1,1.5) in build scene 0 and (0,0.85,1.5) elsewhere.
	/// </summary>
	private void SetPosition()
	{
		var camera = eventCamera;
		var forward = camera.transform.forward;
		forward.y = 0f;
		forward.Normalize();

		var distanceVector = forward * _depth;

		if (SceneManager.GetActiveScene().buildIndex == 0)
		{
			transform.position = camera.transform.position + distanceVector - Vector3.up * 0.5f;
		}
		else
		{
			transform.position = camera.transform.position + distanceVector + Vector3.up * _yOffset;
		}

		transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
		transform.Rotate(5f, 0, 0);
	}

	public void Hide()
	{
		Hide(0f, null);
	}

	public void ClearInputField()
	{
		if (VrDevice.Model == VrDevice.VrModel.NonVRWin)
		{
			InputField inputField = CodeText.GetComponent<InputField>();
			inputField.DeactivateInputField();
			inputField.text = "";
		}
	}

	/// <summary>
	/// Calls while hidden or mid-fade are dropped, including a Hide during Show's fade-in.
	/// Interactable is cleared at once so that no key can be pressed during the fade. The object is
	/// deactivated and onHidden runs after the delay plus 0.5 s.
	/// </summary>
	public void Hide(float delay, Action onHidden)
	{
		if (!gameObject.activeSelf || IsInTransition)
		{
			return;
		}

		IsInTransition = true;
		_canvasGroup.interactable = false;

		DOTween.To((f) => { _canvasGroup.alpha = f; }, _canvasGroup.alpha, 0f, 0.5f).SetDelay(delay).OnComplete(() =>
		{
			gameObject.SetActive(false);
			IsInTransition = false;
			onHidden.InvokeIfNotNull();
		});
	}

	private void Awake()
	{
		// With CurvedUI present, rays come from the custom control method; a flat canvas instead
		// gets a GraphicRaycaster so that it can receive pointer events.
		CurvedUISettings component = base.GetComponent<CurvedUISettings>();
		if (component != null)
		{
			usesCurveUI = true;
			component.ControlMethod = CurvedUIInputModule.CUIControlMethod.CUSTOM_RAY;
		}
		else
		{
			gameObject.AddComponent<GraphicRaycaster>();
		}
	}

	public void Initialize()
	{
		_instance = this;
	}

	private void Start()
	{
		if (ContentManager.HasInstance)
		{
			// Removed in OnDestroy, as the event outlives the keyboard.
			ContentManager.E_PanoSelected += OnPanoSelected;
		}

		if (StateManager.HasInstance)
		{
			StateManager.Instance.SubscribeToStateChangeEvent("Default", Hide);
		}
		// Needs a Canvas on the same object; its world camera becomes eventCamera for raycasts.
		base.gameObject.GetComponent<Canvas>().worldCamera = eventCamera;

	}

	private void OnPanoSelected(PanoramicContent content) => Hide();

	private void OnDestroy()
	{
		ContentManager.E_PanoSelected -= OnPanoSelected;
	}
	public void LockInput()
	{
		inputLock = true;
	}
	public void UnlockInput()
	{
		inputLock = false;
	}
	/// <summary>
	/// While locked, single-character keys are dropped, but codes such as "del" still pass. Example
	/// with IsUpperCase set: "a" becomes "A", the handler stored under "a" runs, and then the
	/// catch-all handlers receive "A".
	/// </summary>
	public void CallKeyDown(string keyCode)
	{
		if (inputLock && IsAlphanumericKey(keyCode))
		{
			return;
		}
		if (IsUpperCase && IsAlphanumericKey(keyCode))
		{
			keyCode = keyCode.ToUpper();
		}

		Action action;
		if (this._keyPressedEvents.TryGetValue(keyCode.ToLower(), out action))
		{
			action.InvokeIfNotNull();
		}
		_keyPressed.InvokeIfNotNull(keyCode);
	}

	private static bool IsAlphanumericKey(string keyCode)
	{
		// Any one-character code counts as alphanumeric and multi-character codes do not; keyCode
		// must be non-null.
		return keyCode.Length == 1;
	}
}
