using System.Collections.Generic;
using EngineHost;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Toasts posted through GlobalToastPoster, shown one after another by the flat toast.</summary>
    public class ToastTests : EngineTest
    {
        public override void Dispose()
        {
            FreshStatics(typeof(FlatToast), typeof(VrToast), typeof(GlobalToastPoster));
            base.Dispose();
        }

        [Fact]
        public void Toasts_wait_for_the_scene_start_fade_then_show_one_at_a_time_in_posting_order()
        {
            FreshStatics(typeof(FlatToast), typeof(VrToast), typeof(GlobalToastPoster));
            // The flat toast as the scene holds it: posting waits for the scene's start fade to finish.
            Text text = null;
            ImageTimedFader startFade = null;
            Engine.Build(() =>
            {
                var toast = new GameObject("FlatToast", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<FlatToast>();
                text = new GameObject("Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
                text.transform.SetParent(toast.transform, false);
                Engine.FillReferences(toast.gameObject);
                startFade = toast.transform.Find("m_sceneStartFader").GetComponent<ImageTimedFader>();
            });
            int emptied = 0;
            GlobalToastPoster.E_QueueEmptied += () => emptied++;

            GlobalToastPoster.Post("Please connect a headset");
            GlobalToastPoster.Post("Hi");
            GlobalToastPoster.Post("Can't follow host: Missing tour", 4f);
            Engine.RunFor(2f);
            Assert.True(string.IsNullOrEmpty(text.text));

            startFade.OnFinished.Invoke();
            float start = Time.time;
            var shown = new List<string>();
            Assert.True(Engine.RunUntil(() =>
            {
                if (!string.IsNullOrEmpty(text.text) && (shown.Count == 0 || shown[shown.Count - 1] != text.text))
                    shown.Add(text.text);
                return emptied > 0;
            }, 5f));

            // Each toast: 0.5 s fade in, its time shown (at least 2 s), 0.5 s fade out; the blocked queue retries once a second.
            Assert.Equal(new[] { "Please connect a headset", "Can't follow host: Missing tour" }, shown);
            Assert.InRange(Time.time - start, 8f, 9.1f);
        }
    }
}
