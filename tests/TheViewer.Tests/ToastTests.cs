using System.Collections.Generic;
using System.Reflection;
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
            // The refusal below leaves Application.Quit subscribed to the static queue-emptied event.
            typeof(GlobalToastPoster).GetField("E_QueueEmptied", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            base.Dispose();
        }

        [Fact]
        public void Without_the_entitlement_both_toasts_show_in_turn_and_then_the_app_quits()
        {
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
            OculusHost.Entitled = false;
            var manager = new GameObject("OculusPlatform").AddComponent<OculusPlatformManager>();
            Engine.FillReferences(manager.gameObject);

            var shown = new List<string>();
            Engine.RunFor(2f);
            Assert.True(string.IsNullOrEmpty(text.text));
            startFade.OnFinished.Invoke();
            float start = Time.time;
            Assert.True(Engine.RunUntil(() =>
            {
                if (!string.IsNullOrEmpty(text.text) && (shown.Count == 0 || shown[shown.Count - 1] != text.text))
                    shown.Add(text.text);
                return Engine.QuitRequested;
            }, 5f));

            Assert.Equal(new[] { "Missing application entitlement", "Terminating application..." }, shown);
            // Each toast: 0.5 s fade in, 2 s shown, 0.5 s fade out; the blocked queue retries once a second.
            Assert.InRange(Time.time - start, 6f, 7.1f);
        }
    }
}
