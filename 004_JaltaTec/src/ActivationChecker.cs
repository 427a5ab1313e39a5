/*
 * Logs every enable and disable of this component as an error, picking the disable message by
 * whether the object's own active flag is still set.
 */
using UnityEngine;

public class ActivationChecker : MonoBehaviour
{
    private void OnDisable()
    {
        if (gameObject.activeSelf == true)
        {
            Debug.LogError("Game Object disabled", gameObject);
        }
        else
        {
            Debug.LogError("Script deactivated", gameObject);
        }
    }

    private void OnEnable()
    {
        Debug.LogError("Enabled", gameObject);
    }
}
