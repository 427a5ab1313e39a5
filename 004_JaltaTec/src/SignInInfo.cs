/*
 * Shows the signed-in user's name when UserInfo is set, and hides the panel when UserInfo has no
 * instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SignInInfo : MonoBehaviour {
    
    [SerializeField]
    private GameObject _signInInfoObject;
    [SerializeField]
    private Text _usernameLabel;

    private void Awake() {
        UserInfo.E_Set += OnUserInfoSet;
    }

    private void OnUserInfoSet()
    {
        if (UserInfo.HasInstance)
        {
            // A null name is shown as an empty label.
            SetInfo(UserInfo.Instance.UserFullName ?? "");
        }
        else
        {
            Hide();
        }
    }

    private void SetInfo(string userName) {
        
        // When a deep link is set, the panel is left as it is and the name is not updated.
        if (DeepLink.IsSet) return;
        
        _signInInfoObject.SetActive(true);
        _usernameLabel.text = userName;
    }

    private void OnDestroy() {
        UserInfo.E_Set -= OnUserInfoSet;
    }

    private void Hide() {
        _signInInfoObject.SetActive(false);
    }
}
