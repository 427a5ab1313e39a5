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
        // Any earlier listener is removed before adding, so one click raises E_OnCancel
        // once.
        _cancelButton.onClick.RemoveListener(OnCancel);
        _cancelButton.onClick.AddListener(OnCancel);
        Open();
    }

    protected virtual void OnCancel()
    {
        E_OnCancel?.Invoke();
        Close();
    }
}
