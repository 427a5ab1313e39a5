using UnityEngine;

/// <summary>
/// Keeps this object a fixed distance in front of the target every frame, optionally facing it.
/// </summary>
public class RelativePositioner : MonoBehaviour
{
    [SerializeField]
    private Transform targetTransform;
    [SerializeField]
    private float distance = 1f;
    [SerializeField]
    private bool lookAtTarget;
    [SerializeField]
    private bool flip;

    private Transform tForm;

    // Start is called before the first frame update
    private void Start()
    {
        tForm = transform;
    }

    // Update is called once per frame
    private void Update()
    {
        // The offset follows the target's forward vector, so the object moves as the target
        // rotates.
        tForm.position = targetTransform.position + targetTransform.forward * distance;
        if (lookAtTarget)
        {
            if (flip)
            {
                // This faces the direction away from the target.
                tForm.LookAt(tForm.position + (tForm.position - targetTransform.position));
            }
            else
            {
                tForm.LookAt(targetTransform);
            }
        }
    }
}
