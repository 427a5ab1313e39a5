/*
 * Copies the target's world position onto this object every frame while position sync is on.
 */
using UnityEngine;

public class TransformSync : MonoBehaviour
{
    [SerializeField] private GameObject m_target;
    [Space]
    [SerializeField] private bool m_usePositionSync = true;
    
     void Update()
     {
        if(m_usePositionSync) transform.position = m_target.transform.position;
     }
    
    
}
