/*
 * Draws pulsing frames around named UI elements for the tutorial. Start indexes the serialized
 * targets by Name_ and builds one hidden, sliced, center-less frame Image per target into a pool
 * queue. Highlight takes a frame from the pool and lays it over its target with a looping scale
 * tween. Dehighlight kills that tween, hides the frame and returns it to the pool. HighlightInfo
 * is the JSON shape of one timed highlight.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class TutorialHighlighter : MonoBehaviour
{
    [SerializeField] Sprite m_highlighterFrame = default;

    [SerializeField] UIObject[] m_tutorialObjects = default;
    
    private Dictionary<UIObject.Name, UIObject> m_tutorialObjectsByName = new Dictionary<UIObject.Name, UIObject>(20);
    private Queue<RectTransform> m_highlighters = new Queue<RectTransform>(5);

    private void Start()
    {
        for (int i = 0; i < m_tutorialObjects.Length; i++)
        {
            var target = m_tutorialObjects[i];

            // Dictionary.Add throws on a duplicate key, so each Name_ may appear only once in
            // m_tutorialObjects.
            m_tutorialObjectsByName.Add(target.Name_, target);

            var highlighterGO = new GameObject("Highlighter");
            var highlighterTForm = highlighterGO.AddComponent<RectTransform>();
            var highlighterImage = highlighterGO.AddComponent<Image>();
            highlighterGO.AddComponent<CurvedUI.CurvedUIVertexEffect>();

            highlighterImage.type = Image.Type.Sliced;
            highlighterImage.fillCenter = false;
            highlighterImage.sprite = target.OverrideFrameSprite == null ? m_highlighterFrame : target.OverrideFrameSprite;

            // Frames start hidden; Highlight activates one when it takes it from the pool.
            highlighterGO.SetActive(false);

            m_highlighters.Enqueue(highlighterTForm);
        }
    }

    public void Highlight(UIObject.Name objectName)
    {
        // A name with no configured target is ignored, here and in Dehighlight.
        if (!m_tutorialObjectsByName.TryGetValue(objectName, out var target))
            return;

        var highlighter = m_highlighters.Dequeue();
        highlighter.gameObject.SetActive(true);

        SetupHighlighterOnTarget(highlighter, target);
    }

    public void Dehighlight(UIObject.Name objectName)
    {
        if (!m_tutorialObjectsByName.TryGetValue(objectName, out var target))
            return;

        // A target with no frame attached is left alone, so a repeated Dehighlight does nothing.
        if (target.Highlighter != null)
        {
            m_highlighters.Enqueue(target.Highlighter);
            target.Highlighter.gameObject.SetActive(false);
            // Kill(false) stops the pulse without jumping to its end value; the next
            // SetupHighlighterOnTarget sets the scale afresh.
            target.HighlighterTweener.Kill(false);
            target.Highlighter = null;
        }
    }

    public void SetupHighlighterOnTarget(RectTransform highlighter, UIObject target)
    {
        var targetTForm = target.TForm;
        // The frame is 7 units larger than the target on each axis: a 100 x 40 rect gives
        // (100+7)/100 = 1.07 and (40+7)/40 = 1.175. A zero width or height makes the factor
        // infinite.
        var targetScale = new Vector3(
            (targetTForm.rect.width + 7f) / targetTForm.rect.width,
            (targetTForm.rect.height + 7f) / targetTForm.rect.height,
            1f
            );

        // Sharing the parent, anchors, size, pivot and anchored position makes the frame overlay
        // the target in the same layout space.
        highlighter.SetParent(targetTForm.parent);
        highlighter.localScale = targetScale;
        highlighter.position = targetTForm.position;
        highlighter.anchorMax = targetTForm.anchorMax;
        highlighter.anchorMin = targetTForm.anchorMin;
        highlighter.anchoredPosition3D = targetTForm.anchoredPosition3D;
        highlighter.rotation = targetTForm.rotation;
        highlighter.sizeDelta = targetTForm.sizeDelta;
        highlighter.pivot = targetTForm.pivot;

        target.Highlighter = highlighter;
        // Pulses between the enlarged scale and the target's own scale, 0.5 s each way, with -1
        // loops, so it runs until Dehighlight kills it.
        target.HighlighterTweener = highlighter.DOScale(targetTForm.localScale, .5f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutCubic);
    }

    [Serializable]
    public class UIObject
    {
        public RectTransform TForm;
        public Name Name_;
        public Sprite OverrideFrameSprite;

        /// <summary>
        /// Runtime-only state: Unity does not serialize auto-properties, so these stay null until
        /// SetupHighlighterOnTarget assigns them.
        /// </summary>
        public RectTransform Highlighter { get; set; }
        public Tweener HighlighterTweener { get; set; }

        public enum Name
        {
            SharedExperienceButton,
            ImagePickerButton,
            ContentPanel,
            MuteButton,
            TutorialButton
        }
    }

    public class HighlightInfo
    {
        public float StartTime;
        public float Duration;

        [JsonIgnore]
        public UIObject.Name _Name;

        /// <summary>
        /// The JSON "Name" string is parsed into _Name; Enum.Parse here is case-sensitive and
        /// throws on any name outside UIObject.Name.
        /// </summary>
        [JsonProperty("Name")]
        public string NameString
        {
            get => _Name.ToString();
            set => _Name = (UIObject.Name)Enum.Parse(typeof(UIObject.Name), value);
        }
    }
}
