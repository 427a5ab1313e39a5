/*
 * MonoBehaviour that carries one public Networking.ISessionController field on its GameObject.
 */
using UnityEngine;

public class SessionControllerHolder : MonoBehaviour
{
    public Networking.ISessionController SessionController;
}
