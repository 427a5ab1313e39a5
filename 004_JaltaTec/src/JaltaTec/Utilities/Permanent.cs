/*
 * Keeps its GameObject alive across scene loads by marking it in Awake.
 */
using UnityEngine;

namespace JaltaTec.Utilities
{
    public class Permanent : MonoBehaviour
    {

        // Use this for initialization
        void Awake()
        {
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
    }
}
