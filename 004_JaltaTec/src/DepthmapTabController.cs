/*
 * Stores a minimum, a maximum and a sphere scale for a depth-map tab, and shows them in three UI
 * text fields. Numbers come in one of two ways. StartReadingKeyboard records a destination and
 * opens a shared numeric keyboard, the key callbacks edit its text, and RunResolution parses and
 * stores the result. DevReadKeyboard instead polls the physical digit keys until Enter is pressed.
 * Both paths use the same destination codes, 0 for min, 1 for max and 2 for scale, and any other
 * code changes nothing. Awake must run before StartReadingKeyboard, because it caches the
 * keyboard's text and input field.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class DepthmapTabController : MonoBehaviour
{

    public UnityEngine.UI.Text _minText;
    public UnityEngine.UI.Text _maxText;
    public UnityEngine.UI.Text _scaleText;
    public UnityEngine.UI.Text _keyboardInput;

    public Material leftMaterial;
    public MeshRenderer leftSphere;
    public Material rightMaterial;
    public MeshRenderer rightSphere;
    public Transform DepthSphere;
    public Transform WarpSphere;

    /// <summary>
    /// The working values. UpdateValues, SetDefault and both keyboard paths change them, but
    /// UpdateVisual does not.
    /// </summary>
    private float minValue = 5f;
    private float maxValue = 10f;
    private float sphereScale = 500f;

    /// <summary>
    /// Restored by SetDefault. They match the starting values above.
    /// </summary>
    private float defaultMin = 5f;
    private float defaultMax = 10f;
    private float defaultScale = 500f;

    private bool stopReading = false;
    private Coroutine keyboardReadingHandle = null;

    /// <summary>
    /// Builds a uniform scale from the single stored value, so 500 gives (500, 500, 500).
    /// </summary>
    public Vector3 GetSphereScale()
    {
        return new Vector3(sphereScale, sphereScale, sphereScale);
    }

    public void Apply()
    {
    }

    /// <summary>
    /// Stores the values without refreshing the text fields. UpdateVisual does the opposite, so a
    /// caller that wants both must call both.
    /// </summary>
    public void UpdateValues(float min, float max, float scale)
    {
        minValue = min;
        maxValue = max;
        sphereScale = scale;
    }

    /// <summary>
    /// Writes the given numbers with the current culture's formatting and leaves the stored values
    /// unchanged.
    /// </summary>
    public void UpdateVisual(float min, float max, float scale)
    {
        _minText.text = min.ToString();
        _maxText.text = max.ToString();
        _scaleText.text = scale.ToString();
    }

    /// <summary>
    /// Resets the values and then calls Apply. The text fields are not refreshed here.
    /// </summary>
    public void SetDefault()
    {
        minValue = defaultMin;
        maxValue = defaultMax;
        sphereScale = defaultScale;
        Apply();
    }

    public void Save()
    {
    }

    /// <summary>
    /// Coroutine that shows a "|" cursor and echoes the typed digits each frame. Its value argument
    /// picks the destination, using the same codes as ValueDest.
    /// </summary>
    public IEnumerator DevReadKeyboard(int value)
    {
        _keyboardInput.gameObject.SetActive(true);

        _keyboardInput.text = "|";

        var numberBuilder = "";

        // Stops when Enter or keypad Enter is pressed, or when this object is no longer active in
        // the hierarchy.
        while (gameObject.activeInHierarchy && !Input.GetKeyDown(KeyCode.KeypadEnter)
            && !Input.GetKeyDown(KeyCode.Return))
        {
            var number = GetPressedNumber();

            if (number != -1)
            {
                numberBuilder += number;
                _keyboardInput.text = numberBuilder + " |";
            }

            // Waits one frame, because GetKeyDown reports a key only in the frame it goes down.
            yield return null;
        }
        _keyboardInput.text = "";
        _keyboardInput.gameObject.SetActive(false);

        // Pressing Enter with no digits gives an empty string, and a digit string too long for int
        // fails as well; in both cases nothing is stored. Typing 1 then 2 stores 12.
        if (int.TryParse(numberBuilder, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
        {
            switch (value)
            {
                case 0:
                    minValue = result;
                    _minText.text = result.ToString();
                    break;
                case 1:
                    maxValue = result;
                    _maxText.text = result.ToString();
                    break;
                case 2:
                    sphereScale = result;
                    _scaleText.text = result.ToString();
                    break;
            }
        }
    }
  
    /// <summary>
    /// Starts at 4, which matches no case in RunResolution, so submitting before
    /// StartReadingKeyboard stores nothing.
    /// </summary>
    private int ValueDest = 4;
    private UnityEngine.UI.Text _inputText;
    private UnityEngine.UI.InputField _inputField;
   
    /// <summary>
    /// The editable input field is enabled only on the NonVRWin model, and its placeholder follows
    /// it. The submit button and the "submit" key both lead to RunResolution.
    /// </summary>
    public void Awake()
    {
        _inputText = VRNumericKeyboardController.Instance.NumberText;
        _inputField = _inputText.GetComponent<UnityEngine.UI.InputField>();
        if (_inputField != null)
        {
            _inputField.enabled = VrDevice.Model == VrDevice.VrModel.NonVRWin;
            if (_inputField.placeholder != null)
            {
                _inputField.placeholder.enabled = _inputField.enabled;
            }
        }
        VRNumericKeyboardController.Instance.SubmitButton.onClick.AddListener(RunResolution);
        VRNumericKeyboardController.Instance.SubscribeToAlphanumericKeyDown(OnAlphanumericKeyDown);
        VRNumericKeyboardController.Instance.SubscribeToKeyDown("del", OnDeleteKeyDown);
        VRNumericKeyboardController.Instance.SubscribeToKeyDown("submit", RunResolution);
    }
    
    /// <summary>
    /// Sets the destination code and clears both texts before the keyboard is shown.
    /// </summary>
    public void StartReadingKeyboard(int value)
    {
        ValueDest = value;

        _inputText.text = "";

        _inputField.text = "";
        VRNumericKeyboardController.Instance.Show();
    }

    /// <summary>
    /// Appends the pressed key. If the text contains a space, as the "Enter Number" prompt does,
    /// the key replaces it instead: "Enter Number" plus 5 gives "5", then 3 gives "53".
    /// </summary>
    private void OnAlphanumericKeyDown(string keyCode)
    {
        if (_inputField != null && VrDevice.Model == VrDevice.VrModel.NonVRWin)
        {
            // While the field is focused, it takes its own typing, so the key is not added a
            // second time.
            if (_inputField.isFocused)
            {
                return;
            }

            if (!_inputField.text.Contains(" "))
            {
                _inputField.text += keyCode;
            }
            else
            {
                _inputField.text = keyCode;
            }

            _inputField.textComponent.color = Color.gray;
            return;
        }

        if (!_inputText.text.Contains(" "))
        {
            _inputText.text += keyCode;
        }
        else
        {
            _inputText.text = keyCode;
        }

        _inputText.color = Color.gray;

    }

    private void OnDeleteKeyDown()
    {
        if (_inputField != null && VrDevice.Model == VrDevice.VrModel.NonVRWin)
        {
            if (_inputField.isFocused)
            {
                return;
            }

            // Clears the field when one character or less is left, or when it holds spaced prompt
            // text. Otherwise it drops the last character.
            var text = _inputField.text;
            if (_inputField.text.Length <= 1 || _inputField.text.Contains(" "))
            {
                _inputField.text = "";
            }
            else
            {
                _inputField.text = text.Substring(0, text.Length - 1);
            }

            _inputField.textComponent.color = Color.gray;
            return;
        }

        var inputText = _inputText.text;
        // Here an emptied text goes back to the "Enter Number" prompt. The prompt's space makes
        // the next key replace it, so "53" becomes "5" and then "Enter Number".
        if (_inputText.text.Length <= 1 || _inputText.text.Contains(" "))
        {
            _inputText.text = "Enter Number";
        }
        else
        {
            _inputText.text = inputText.Substring(0, inputText.Length - 1);
        }

        _inputText.color = Color.gray;
    }

    /// <summary>
    /// Parses the keyboard's _inputText, not the input field's text. A prompt or any non-integer
    /// text stores nothing, and the keyboard is hidden either way.
    /// </summary>
    private void RunResolution()
    {
        if (int.TryParse(_inputText.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
        {
            switch (ValueDest)
            {
                case 0:
                    minValue = result;
                    _minText.text = result.ToString();
                    break;
                case 1:
                    maxValue = result;
                    _maxText.text = result.ToString();
                    break;
                case 2:
                    sphereScale = result;
                    _scaleText.text = result.ToString();
                    break;
            }
        }

        VRNumericKeyboardController.Instance.Hide();
    }

    /// <summary>
    /// Checks the main digit keys "0" to "9" and the keypad names "[0]" to "[9]". It returns the
    /// lowest digit pressed this frame, or -1 if none was.
    /// </summary>
    public int GetPressedNumber()
    {
        for (var i = 0; i <= 9; i++)
        {
            if (Input.GetKeyDown(i.ToString()) || Input.GetKeyDown("[" + i.ToString() + "]"))
            {
                return i;
            }
        }

        return -1;
    }
}
