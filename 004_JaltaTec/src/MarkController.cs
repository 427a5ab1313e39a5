using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Places a short-lived mark in the panorama (where the user looks, or at a given point) and shares
/// it with the other session players through NetClient's MarkPlacement event; shows theirs too.
/// </summary>
public class MarkController : MonoBehaviour
{
    private const string POSITION_KEY = "position";

    [SerializeField] private GameObject _markPrefab;
    [SerializeField] private float _markDistance = 2f;
    [SerializeField] private float _markLifetime = 3f;

    private readonly Hashtable _markEventData = new Hashtable { { POSITION_KEY, null } };

    private void OnEnable()
    {
        NetClient.E_MarkPlacementReceived += OnMarkPlacementReceived;
    }

    private void OnDisable()
    {
        NetClient.E_MarkPlacementReceived -= OnMarkPlacementReceived;
    }

    /// <summary>Marks the point straight ahead of the main camera.</summary>
    public void PlaceMark()
    {
        var head = Camera.main.transform;
        PlaceMarkAt(head.position + head.forward * _markDistance);
    }

    public void PlaceMarkAt(Vector3 position)
    {
        ShowMark(position);

        if (NetClient.IsInRoomWithPlayers)
        {
            _markEventData[POSITION_KEY] = position;
            NetClient.RaiseEvent(NetClient.Event.MarkPlacement, _markEventData);
        }
    }

    private void OnMarkPlacementReceived(EventData eventData)
    {
        if (eventData.CustomData is Hashtable data && data[POSITION_KEY] is Vector3 position)
        {
            ShowMark(position);
        }
    }

    /// <summary>The mark faces the viewer and is removed after its lifetime.</summary>
    private void ShowMark(Vector3 position)
    {
        var camera = Camera.main;
        var rotation = camera != null && position != camera.transform.position
            ? Quaternion.LookRotation(position - camera.transform.position, Vector3.up)
            : Quaternion.identity;
        var mark = _markPrefab != null ? Instantiate(_markPrefab, position, rotation) : new GameObject("Mark");
        mark.transform.position = position;
        mark.transform.rotation = rotation;
        mark.SetActive(true);
        StartCoroutine(RemoveMark(mark));
    }

    private IEnumerator RemoveMark(GameObject mark)
    {
        yield return new WaitForSeconds(_markLifetime);
        Destroy(mark);
    }
}
