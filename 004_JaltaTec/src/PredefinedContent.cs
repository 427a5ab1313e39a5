/*
 * Defines a project asset, created from the Content menu, that holds a fixed list of panos and
 * galleries.
 */
using System;
using System.Collections.Generic;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

[CreateAssetMenu(fileName = "NewPredefinedContent", menuName = "Content/PredefinedContent")]
public class PredefinedContent : ScriptableObject
{
    public List<Pano> Panos = new List<Pano>();
    public List<Gallery> Galleries = new List<Gallery>();
}
