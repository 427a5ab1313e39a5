using System.Linq;
using System.Reflection;
using EngineHost;
using JaltaTec;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The program's tile layout, gaze progress and fader on the UI stand-ins and the pointer.</summary>
    public class UiTests : EngineTest
    {
        private readonly Transform _canvas;

        public UiTests()
        {
            var events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<StandaloneInputModule>();
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            _canvas = canvas.transform;
        }

        /// <summary>A UI object under the parent (the canvas by default), of the given size at the given offset from the centre.</summary>
        private GameObject Element(string name, Vector2 size, Vector2 position = default, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent ?? _canvas, false);
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
            return go;
        }

        [Fact]
        public void ScrollViewContentManager_lays_out_added_tiles_in_lines_and_closes_gaps()
        {
            // A 300x200 content area, 3 tiles a line and 2 lines a view, padding 10 and spacing 3:
            // cells of (300 - 20 - 6) / 3 by (200 - 20 - 3) / 2.
            var view = Element("Scroll View", new Vector2(300, 200));
            var content = Element("Content", new Vector2(300, 200), default, view.transform);
            var manager = content.AddComponent<ScrollViewContentManager>();
            manager.ElementsPerLine = 3;
            manager.LinesPerView = 2;
            manager.Orientation = OrientationMode.Vertical;
            manager.ScrollRect = view.AddComponent<ScrollRect>();
            manager.ScrollRect.content = (RectTransform)content.transform;
            var tiles = Enumerable.Range(0, 5).Select(i => Element("Tile" + i, new Vector2(50, 50))).ToList();
            const float w = 274f / 3, h = 88.5f;
            Vector2 Slot(int i) => new Vector2(10 + (w + 3) * (i % 3) + w / 2, -10 - h - (h + 3) * (i / 3) + h / 2);

            manager.AddContent(tiles);

            for (int i = 0; i < tiles.Count; i++)
            {
                var rect = (RectTransform)tiles[i].transform;
                Assert.Same(content.transform, rect.parent);
                AssertClose(new Vector2(w, h), rect.rect.size);
                AssertClose(Slot(i), rect.anchoredPosition);
            }
            Assert.Equal(2, manager.LineCount);
            // Two lines, one spacing between them, top padding and a bottom padding of one cell.
            Assert.Equal(2 * h + 3 + 10 + h, ((RectTransform)content.transform).rect.height, 3);

            manager.RemoveContent((RectTransform)tiles[1].transform);
            manager.RemoveContent((RectTransform)tiles[4].transform);
            Engine.RunFrames(1);

            Assert.True(tiles[1] == null && tiles[4] == null);
            AssertClose(Slot(1), ((RectTransform)tiles[2].transform).anchoredPosition);
            AssertClose(Slot(2), ((RectTransform)tiles[3].transform).anchoredPosition);
            Assert.Equal(h + 10 + h, ((RectTransform)content.transform).rect.height, 3);
        }

        private static void AssertClose(Vector2 expected, Vector2 actual)
        {
            Assert.True(Vector2.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void ImageFillProgressor_fills_under_the_pointer_and_raises_its_event_once_full()
        {
            // Defaults: fills after 1 s active, then stays empty for 0.8 s of hover and fills over 0.5 s.
            var target = Element("Warp", new Vector2(100, 100));
            target.AddComponent<Image>();
            var progressor = target.AddComponent<ImageFillProgressor>();
            Engine.FillReferences(target);
            Image fill = target.transform.Find("progressImage").GetComponent<Image>();
            int filled = 0;
            progressor.E_OnProgressFilled += () => filled++;
            Assert.True(Ui.ScreenPoint(target, out Vector2 over));

            // As a warp shows it: progress cleared (an Image starts full), then activated.
            progressor.ClearProgress();
            progressor.SetActive(true);
            Engine.Input.MouseMove(over);
            Engine.RunFor(2.0f);
            Assert.InRange(fill.fillAmount, 0.3f, 0.5f);
            Assert.True(ImageFillProgressor.IsLoading);

            // Leaving before it is full drains it without the event.
            Engine.Input.MouseMove(over + new Vector2(300, 0));
            Engine.RunFor(1.2f);
            Assert.Equal(0f, fill.fillAmount);
            Assert.False(ImageFillProgressor.IsLoading);

            // Back under the pointer (past the activation delay) it fills in 1.3 s and fires once.
            Engine.Input.MouseMove(over);
            Engine.RunFor(1.2f);
            Assert.Equal(0, filled);
            Engine.RunFor(0.2f);
            Assert.Equal(1, filled);
            Engine.RunFor(1f);
            Assert.Equal((1, 1f), (filled, fill.fillAmount));
        }

        [Fact]
        public void RadialFader_fades_out_and_in_with_its_tweens_and_calls_back_each_time()
        {
            RadialFader fader = null;
            Engine.Build(() =>
            {
                fader = new GameObject("Fader").AddComponent<RadialFader>();
                Engine.FillReferences(fader.gameObject);
            });
            var material = (Material)typeof(RadialFader).GetField("m_radialMaterial", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fader);
            int fadedOut = 0, fadedIn = 0;
            fader.OnFadedOut.AddListener(() => fadedOut++);
            fader.OnFadedIn.AddListener(() => fadedIn++);

            // Fade out: 0.2 s delay, then the outer radius grows to 2 over 1 s; the inner one follows 0.3 s later.
            fader.FadeOut();
            Engine.RunFor(1.1f);
            Assert.Equal(0, fadedOut);
            Engine.RunFor(0.2f);
            Assert.Equal(1, fadedOut);
            Engine.RunFor(0.3f);
            Assert.Equal(2f, material.GetFloat("_RadiusMax"), 4);
            Assert.Equal(2f, material.GetFloat("_RadiusMin"), 4);

            // Fade in: the outer radius shrinks to 0 after a 0.3 s delay, the inner one to -0.1 at once.
            fader.FadeIn();
            Engine.RunFor(1.2f);
            Assert.Equal(0, fadedIn);
            Engine.RunFor(0.2f);
            Assert.Equal(1, fadedIn);
            Assert.Equal(0f, material.GetFloat("_RadiusMax"), 4);
            Assert.Equal(-0.1f, material.GetFloat("_RadiusMin"), 4);

            // The same tweens run again for the next fade.
            fader.FadeOut();
            Engine.RunFor(1.3f);
            Assert.Equal((2, 1), (fadedOut, fadedIn));
        }
    }
}
