/*
 * Keeps two saved layouts for a canvas, one for VR and one for a flat screen, and applies one of
 * them at Start depending on XRSettings.enabled. The Save methods snapshot this object's
 * RectTransform and every RectTransform found under it into serialized fields. The Load methods
 * write those snapshots back in a fixed order. The dictionaries are keyed by the live
 * RectTransform, so each entry points at an object in the same scene or prefab.
 */
using System.Linq;
using JaltaTec.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace JaltaTec
{
    public class CanvasVRMode : MonoBehaviour
    {
        /// <summary>
        /// Per-child layout for VR mode, rebuilt by SaveAsVRMode and applied by LoadVRSettings.
        /// </summary>
        [SerializeField]
        public RectTransformDataDict vrRectTransforms = new RectTransformDataDict();

        [SerializeField]
        public RectTransformDataDict nonVRRectTransforms = new RectTransformDataDict();

        /// <summary>
        /// Layout of this object's own RectTransform in VR mode, kept apart from the child
        /// dictionaries.
        /// </summary>
        [SerializeField]
        private RectTransformData canvasDataVRMode;

        [SerializeField]
        private RectTransformData canvasDataNonVRMode;

        private void Start()
        {
            // Chosen only once; switching XR on or off later needs an explicit Load call.
            if (XRSettings.enabled)
            {
                LoadVRSettings();
            }
            else
            {
                LoadNonVRSettings();
            }
        }

        public void SaveAsVRMode()
        {
            SaveTransforms(vrRectTransforms);
            SaveCanvasData(out canvasDataVRMode);
        }

        public void SaveAsNonVRMode()
        {
            SaveTransforms(nonVRRectTransforms);
            SaveCanvasData(out canvasDataNonVRMode);
        }

        public void LoadVRSettings()
        {
            // The canvas is placed first and the children after it, because child positions are
            // world-space and moving the canvas afterwards would shift them.
            LoadCanvasData(ref canvasDataVRMode);
            LoadTransform(vrRectTransforms);
        }

        public void LoadNonVRSettings()
        {
            LoadCanvasData(ref canvasDataNonVRMode);
            LoadTransform(nonVRRectTransforms);
        }

        private void SaveTransforms(RectTransformDataDict transformsDict)
        {
            // Cleared first so that objects removed since the last save leave no entries.
            transformsDict.Clear();

            var finder = new RecursiveComponentFinder<RectTransform>(transform, false);
            var results = finder.GetResults();

            foreach (var rectTransform in results)
            {
                // Position and Rotation are stored in world space while Scale is local; Rect keeps
                // the size that is reapplied on load.
                RectTransformData rectTransformData = new RectTransformData
                {
                    Parent = rectTransform.parent,
                    Pivot = rectTransform.pivot,
                    AnchorMin = rectTransform.anchorMin,
                    AnchorMax = rectTransform.anchorMax,
                    Position = rectTransform.position,
                    Rotation = rectTransform.rotation,
                    Scale = rectTransform.localScale,
                    Rect = rectTransform.rect,
                };

                transformsDict.Add(rectTransform, rectTransformData);
            }
        }

        private void SaveCanvasData(out RectTransformData data)
        {
            RectTransform canvasRT = GetComponent<RectTransform>();
            data = new RectTransformData
            {
                Parent = canvasRT.parent,
                Pivot = canvasRT.pivot,
                AnchorMin = canvasRT.anchorMin,
                AnchorMax = canvasRT.anchorMax,
                Position = canvasRT.position,
                Rotation = canvasRT.rotation,
                Scale = canvasRT.localScale,
                Rect = canvasRT.rect,
            };
        }

        private void LoadTransform(RectTransformDataDict transformsDict)
        {
            // Iterates over a copy so that entries can be removed inside the loop.
            foreach (var pair in transformsDict.ToList())
            {
                var rectTransform = pair.Key;
                var value = pair.Value;

                // Seems to be here in some legacy code or editor prefab.
                // If we remove old component without removing from the array, we get null values lost in array. To prevent this use this hack
                if (rectTransform == null || value == null)
                {
                    // Entries are enumerated from a copy, so removing one here is safe.
                    transformsDict.Remove(rectTransform);
                    continue;
                }

                // A saved null parent means the current parent is kept.
                if (value.Parent != null && value.Parent != rectTransform.parent)
                {
                    rectTransform.SetParent(value.Parent);
                }

                // Pivot and anchors are set before position, so the world-space position written
                // last puts the pivot exactly at the saved point.
                rectTransform.localScale = value.Scale;
                rectTransform.rotation = value.Rotation;
                rectTransform.pivot = value.Pivot;
                rectTransform.anchorMin = value.AnchorMin;
                rectTransform.anchorMax = value.AnchorMax;
                rectTransform.position = value.Position;
                // Size is applied after the anchors because SetSizeWithCurrentAnchors computes
                // sizeDelta from them; e.g. stretched anchors with a parent 400 wide and a saved
                // width of 300 give sizeDelta.x = -100.
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.Rect.width);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.Rect.height);
            }
        }

        /// <summary>
        /// Follows the same steps as LoadTransform, applied to this object's own RectTransform.
        /// </summary>
        private void LoadCanvasData(ref RectTransformData data)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();

            if (data.Parent != null && data.Parent != rectTransform.parent)
            {
                rectTransform.SetParent(data.Parent);
            }

            rectTransform.localScale = data.Scale;
            rectTransform.rotation = data.Rotation;
            rectTransform.pivot = data.Pivot;
            rectTransform.anchorMin = data.AnchorMin;
            rectTransform.anchorMax = data.AnchorMax;
            rectTransform.position = data.Position;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, data.Rect.width);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, data.Rect.height);
        }
    }
}
