/*
 * Serializable containers for a RectTransform layout snapshot, and a dictionary from each
 * RectTransform to its snapshot.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JaltaTec
{
    [Serializable]
    public class RectTransformDataDict : SerializableDictionary<RectTransform, RectTransformData>
    {
    }

    [Serializable]
    public class RectTransformData
    {
        /// <summary>
        /// Null means no reparenting on load; Position and Rotation hold world-space values and
        /// Scale a local one, as CanvasVRMode saves them.
        /// </summary>
        public Transform Parent;
        public Vector2 Pivot;
        public Vector2 AnchorMin;
        public Vector2 AnchorMax;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
        public Rect Rect;
    }
}
