using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text entry panel whose input field brings up the on-screen keyboard. HideKeyboard closes it
/// for whichever panel is typing, and ReopenKeyboard brings it back on the panel hidden last.
/// </summary>
public class SYVITIXKeyboardController : MonoBehaviour
{
    private static SYVITIXKeyboardController _current;

    [SerializeField] private InputField _inputField;

    private void Awake()
    {
        if (_inputField == null)
            _inputField = GetComponentInChildren<InputField>();
    }

    private void Update()
    {
        if (_inputField != null && _inputField.isFocused)
            _current = this;
    }

    public static void HideKeyboard()
    {
        if (_current != null && _current._inputField != null)
            _current._inputField.DeactivateInputField();
    }

    public static void ReopenKeyboard()
    {
        if (_current != null && _current._inputField != null && _current.isActiveAndEnabled)
            _current._inputField.ActivateInputField();
    }

    private void OnDestroy()
    {
        if (_current == this)
            _current = null;
    }
}
