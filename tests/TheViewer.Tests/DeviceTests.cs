using System.Reflection;
using EngineHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The device platform the code checks: the Oculus entitlement.</summary>
    public class DeviceTests : EngineTest
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OculusPlatformManager_locks_the_menu_and_quits_after_its_toasts_unless_entitled(bool entitled)
        {
            FreshStatics(typeof(FlatToast), typeof(VrToast), typeof(GlobalToastPoster));
            try
            {
                OculusHost.Entitled = entitled;
                CanvasGroup menu = null;
                Engine.Build(() =>
                {
                    // The flat toast as the scene holds it: a canvas group with a text, ready to post.
                    var toast = new GameObject("FlatToast", typeof(RectTransform), typeof(CanvasGroup));
                    new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.SetParent(toast.transform, false);
                    var flat = toast.AddComponent<FlatToast>();
                    typeof(Toast<FlatToast>).GetField("IsAlwaysReady", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(flat, true);

                    var manager = new GameObject("OculusPlatformManager").AddComponent<OculusPlatformManager>();
                    Engine.FillReferences(manager.gameObject);
                    menu = manager.GetComponentInChildren<CanvasGroup>();
                });

                // Two toasts of 2 s with their fades take about 6 s of game time.
                Engine.RunUntil(() => Engine.QuitRequested || Time.unscaledTime > 10f, 3f);

                Assert.Equal(entitled, menu.interactable);
                Assert.Equal(!entitled, Engine.QuitRequested);
            }
            finally
            {
                OculusHost.Entitled = false;
                FreshStatics(typeof(FlatToast), typeof(VrToast), typeof(GlobalToastPoster));
            }
        }
    }
}
