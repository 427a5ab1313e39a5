using System;
using UnityEngine;
using UnityEngine.UI;

public class DisplayCodeDialog : AnimatedWindow
{
    [SerializeField] Text _codeLabel;
    [SerializeField] Button _cancelButton;

    public event Action E_OnCancel;

    public void Show(string code)
    {
        _codeLabel.text = code;
        // Each Show adds another listener, so after several shows one click raises E_OnCancel
        // several times.
        _cancelButton.onClick.AddListener(OnCancel);
        Open();
    }

    protected virtual void OnCancel()
    {
        E_OnCancel?.Invoke();
        Close();
    }
}
