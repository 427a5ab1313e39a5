/*
 * Shows or hides the avatar through ShowThirdPerson and tweens its local rotation to given Euler
 * angles over half a second.
 */
using DG.Tweening;
using UnityEngine;

public class MockedAvatar : MonoBehaviour
{
    public bool ShowThirdPerson
    {
        get { return _showThirdPerson; }
        set
        {
            _showThirdPerson = value;
            gameObject.SetActive(value);
        }
    }

    public void UpdateRotation(Vector3 eulerAngles)
    {
        transform.DOLocalRotate(eulerAngles, 0.5f);
    }

    private bool _showThirdPerson = true;
}
