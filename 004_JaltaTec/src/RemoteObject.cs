/*
 * Gives the remote types that derive from it a shared identifier and name.
 */
using System;
using UnityEngine.Assertions;

[Serializable]
public class RemoteObject
{
    public string Id;
    public string Name;
}
