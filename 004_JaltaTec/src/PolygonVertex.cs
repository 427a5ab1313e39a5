/*
 * Represents one vertex of a polygon for ear clipping, linked to its neighbours and pointing by
 * index into a shared vertex list. For each vertex, IsInsidePolygon computes the turn at it,
 * CheckReflex turns that into a reflex flag, and CheckIfEarTip then tests the convex vertices
 * against the reflex ones, so the calls must come in that order. Only x and y are used.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolygonVertex
{
    public PolygonVertex prevVertex { get; set; }
    public PolygonVertex nextVertex { get; set; }

    public int index { get; set; }

    public float Winding { get; set; }
    public bool Reflex { get; set; }
    public bool IsEarTip { get; set; }

    public void CheckReflex(bool counterClockPoly)
    {
        if (counterClockPoly)
        {
            // Collinear vertices, with winding 0, count as reflex in both orientations.
            Reflex = Winding <= 0;
        }
        else
        {
            Reflex = Winding >= 0;
        }
    }

    /// <summary>
    /// Winding is the 2D cross product of the edges into and out of this vertex: u(0,0), v(1,0),
    /// w(1,1) gives 1*1 - 0*0 = 1, a left turn.
    /// </summary>
    public void IsInsidePolygon(List<Vector3> vertexes)
    {
        Vector3 u = vertexes[prevVertex.index];
        Vector3 v = vertexes[index];
        Vector3 w = vertexes[nextVertex.index];

        float area = (v.x - u.x) * (w.y - v.y) - (w.x - v.x) * (v.y - u.y);
        Winding = area;
    }

    /// <summary>
    /// A convex vertex is an ear unless some reflex vertex other than its two neighbours lies
    /// inside its triangle.
    /// </summary>
    public void CheckIfEarTip(List<Vector3> polygon, List<PolygonVertex> reflexVertices)
    {
        if (Reflex)
        {
            IsEarTip = false;
            return;
        }

        Vector3 a = polygon[prevVertex.index];
        Vector3 b = polygon[index];
        Vector3 c = polygon[nextVertex.index];

        foreach (var reflexVertex in reflexVertices)
        {
            int checkVertex = reflexVertex.index;
            if (checkVertex != prevVertex.index && checkVertex != nextVertex.index &&
                InTriangle(a, b, c, polygon[checkVertex]))
            {
                IsEarTip = false;
                return;
            }
        }

        IsEarTip = true;
    }

    static bool InTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 point)
    {
        // A point sitting exactly on a corner is not counted as inside.
        if ((point.x == a.x && point.y == a.y) || (point.x == b.x && point.y == b.y) ||
            (point.x == c.x && point.y == c.y))
        {
            return false;
        }
        else
        {
            // f is the signed triangle area, and s and t are scaled barycentric coordinates. For
            // a(0,0), b(1,0), c(0,1) and point (0.2,0.2), f is 0.5, s and t are each 0.2, and
            // their sum 0.4 is within 1, so the point is inside. Points on an edge also count as
            // inside.
            double f = 0.5f * (-b.y * c.x + a.y * (-b.x + c.x) + a.x * (b.y - c.y) + b.x * c.y);
            float sign = f < 0 ? -1 : 1;
            float s = (a.y * c.x - a.x * c.y + (c.y - a.y) * point.x + (a.x - c.x) * point.y) * sign;
            float t = (a.x * b.y - a.y * b.x + (a.y - b.y) * point.x + (b.x - a.x) * point.y) * sign;

            return s >= 0 && t >= 0 && (s + t) <= 2 * f * sign;
        }
    }
}
