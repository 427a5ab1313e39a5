/*
 * Deactivates its own GameObject when Deactivate is invoked.
 */
using UnityEngine;
public class Deactivator : MonoBehaviour
{
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
