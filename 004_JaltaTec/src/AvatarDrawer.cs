using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One stroke drawn with an AvatarPointer: records the path of the pointer's tip while drawing,
/// stays for a few seconds after the stroke ends, then expires (at once on a pano change).
/// </summary>
public class AvatarDrawer : MonoBehaviour
{
    private const float MinPointDistance = 0.005f;
    private const float LifetimeAfterStroke = 5f;

    private readonly List<Vector3> _points = new List<Vector3>();
    private Transform _tip;

    public IReadOnlyList<Vector3> Points => _points;
    public Color Color { get; private set; }

    /// <summary>Starts a stroke that follows the tip.</summary>
    public void Begin(Transform tip, Color color)
    {
        _tip = tip;
        Color = color;
        AddTipPoint();
    }

    /// <summary>Stops following the tip; the stroke expires after its lifetime.</summary>
    public void End()
    {
        if (_tip == null)
        {
            return;
        }

        _tip = null;
        Invoke(nameof(Expire), LifetimeAfterStroke);
    }

    public void Expire()
    {
        _tip = null;
        Destroy(gameObject);
    }

    private void LateUpdate()
    {
        if (_tip != null)
        {
            AddTipPoint();
        }
    }

    private void AddTipPoint()
    {
        var point = _tip.position;
        if (_points.Count == 0 || (point - _points[_points.Count - 1]).sqrMagnitude >= MinPointDistance * MinPointDistance)
        {
            _points.Add(point);
        }
    }
}
