using UnityEngine;

/// <summary>
/// Has no behavior; it is just a component to attach.
/// </summary>
public class CloseFlatUIButton : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
