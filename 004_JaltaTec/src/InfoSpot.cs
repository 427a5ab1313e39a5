/*
 * Serializable data for an info hotspot. It holds a title, a description that may contain
 * BBCode-style tags or HTML, and a line-wrapping flag, on top of SceneElement's placement and id.
 */
using System;
using AngleSharp;
using AngleSharp.Dom;
using Photon.Realtime;
using JaltaTec.Pano;
using UnityEngine.EventSystems;
using BBCode = System.Text.RegularExpressions.Regex;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine.Networking;
using Networking;
using System.Net.NetworkInformation;

[Serializable]
public class InfoSpot : SceneElement
{
    [SerializeField]
    private string _title;
    [SerializeField]
    private string _description;
    /// <summary>
    /// InfoSpotView uses this to choose between wrapping and overflow, and to narrow the label.
    /// </summary>
    [SerializeField]
    private bool _breakLines;
    public string Title
    {
        get => _title;
        set => _title = value;
    }
    public string Description
    {
        get => _description;
        set => _description = value;
    }
    public bool BreakLines
    {
        get => _breakLines;
        set => _breakLines = value;
    }
}
