/*
 * Provides a singleton numeric keypad that receives key codes from two sources: its own buttons
 * through CallKeyDown, and physical digit, Enter and Backspace keys polled each frame in Update.
 * Both paths run the per-key handlers from a dictionary and then the catch-all handlers registered
 * through the subscribe methods. Show and Hide fade a CanvasGroup with DOTween, with
 * IsInTransition blocking overlapping calls; VR modes place the keypad in front of the main
 * camera. It hides when a panorama is selected and when the "Default" state is entered.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VRNumericKeyboardController : MonoBehaviour
{
	private static readonly string NonVRKeyboardPrefabPath = "Keyboards/NonVRNumericKeyboard";
	private static readonly string FlatVRKeyboardPrefabPath = "Keyboards/FlatVRKeyboard";
	private static readonly string CurvedVRKeyboardPrefabPath = "Keyboards/CurvedNumericVRKeyboard";
	
	private readonly Dictionary<string, Action> _keyPressedEvents = new Dictionary<string, Action>();

	private static bool IsUnityEditor = false;

	private float _depth { get { return 1.5f; } }
	private float _yOffset => -0.75f;

	private static VRNumericKeyboardController _instance;

	/// <summary>
	/// The prefab is picked on first access. A device with VR mode off that is not a Rift, while
	/// IsUnityEditor is false, gets the non-VR keypad. Otherwise build scene 0 gets the flat
	/// keyboard and other scenes the curved one.
	/// </summary>
	public static VRNumericKeyboardController Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject prefab;
				if (!VrDevice.VrModeEnabled && VrDevice.Model != VrDevice.VrModel.OculusRift && !IsUnityEditor)
					prefab = Resources.Load<GameObject>(NonVRKeyboardPrefabPath);
				else if (SceneManager.GetActiveScene().buildIndex == 0)
					prefab = Resources.Load<GameObject>(FlatVRKeyboardPrefabPath);
				else
					prefab = Resources.Load<GameObject>(CurvedVRKeyboardPrefabPath);
				_instance = Instantiate(prefab).GetComponent<VRNumericKeyboardController>();
				


			}
			return _instance;
		}
	}
	public bool IsUpperCase { get; private set; }
	public bool IsInTransition { get; private set; }

	[SerializeField]
	private CanvasGroup _canvasGroup;
	public Text NumberText;
	public Button SubmitButton;

	[Space(20)]
	public VRButton[] Numerics;
	public VRButton[] Specials;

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
	/// A null or empty keyCode fires onKeyDown for every key; otherwise handlers are stored under
	/// the lower-cased code, and repeats for one key are combined.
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
		gameObject.SetActive(true);
		// Only VR mode or a Rift repositions the keypad; other devices keep the prefab's
		// placement.
		if (VrDevice.VrModeEnabled || VrDevice.Model == VrDevice.VrModel.OculusRift)
		{
			SetPosition();
		}

		DOTween.To((f) => { _canvasGroup.alpha = f; }, _canvasGroup.alpha, 1f, 0.5f).OnComplete(() =>
		{
			_canvasGroup.interactable = true;
			IsInTransition = false;

			if (VrDevice.Model == VrDevice.VrModel.NonVRWin)
				NumberText.GetComponent<InputField>()?.Select();
		});
	}

	/// <summary>
	/// Uses Camera.main, so the scene needs a camera tagged MainCamera. The keypad sits 1.5 units
	/// ahead horizontally and 0.5 below the camera in scene 0, or 0.75 below it elsewhere.
	/// </summary>
	private void SetPosition()
	{
		var camera = Camera.main;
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

	/// <summary>
	/// Calls while hidden or mid-fade are ignored; input is disabled immediately, and deactivation
	/// and onHidden follow the delay plus 0.5 s.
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

	private void Start()
	{
		if (ContentManager.HasInstance)
		{
			ContentManager.E_PanoSelected += OnPanoSelected;
		}

		if (StateManager.HasInstance)
		{
			StateManager.Instance.SubscribeToStateChangeEvent("Default", Hide);
		}
	}

	private void OnPanoSelected(PanoramicContent content) => Hide();

	private void OnDestroy()
	{
		ContentManager.E_PanoSelected -= OnPanoSelected;
	}

	/// <summary>
	/// There is no input lock here. Example: "del" skips upper-casing, runs the "del" entry, and
	/// then the catch-all handlers receive "del".
	/// </summary>
	public void CallKeyDown(string keyCode)
	{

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
		return keyCode.Length == 1;
	}

	/// <summary>
	/// Checks digits 0 to 9 on the main row or the keypad ("[3]"); Enter or Return gives "submit",
	/// Backspace gives "del", and nothing pressed this frame gives "". The Enter and Backspace
	/// checks run inside the loop, so pressing 3 and Backspace together returns "del" at i = 0.
	/// </summary>
	public string GetPressedNumber()
	{
		for (int i = 0; i <= 9; i++)
		{
			if (Input.GetKeyDown(i.ToString()) || Input.GetKeyDown("[" + i.ToString() + "]"))
				return i.ToString();

			if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
				return "submit";

			if (Input.GetKeyDown(KeyCode.Backspace))
				return "del";
		}
		return "";
	}
	/// <summary>
	/// Runs only while the GameObject is active, so physical keys dispatch only while the keypad is
	/// shown or fading. It bypasses CallKeyDown; the returned codes are already lower case, so the
	/// dictionary lookup matches.
	/// </summary>
	public void Update()
	{
		string key = GetPressedNumber();
		if (!key.IsNullOrEmpty())
		{
			Action action;
			if (this._keyPressedEvents.TryGetValue(key, out action))
			{
				action.InvokeIfNotNull();
			}
			_keyPressed.InvokeIfNotNull(key);
		}
	}
}
