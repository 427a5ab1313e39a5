using EngineHost;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.Management;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>VR and flat viewing in the main scene: the VR tab's choice, the canvas layouts, the headset-off transition.</summary>
    public class VrModeTests : EngineTest
    {
        public override void Dispose()
        {
            // Without this, the loader would stay running into the next test.
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();   // XR off again for the next test
            base.Dispose();
        }

        private const string Tabs = "HUDCanvas/HUD/ViewMenuPicker/";

        private static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 2f), path);
            Ui.Click(GameObject.Find(path));
        }

        [Fact]
        public void The_VR_tab_switches_to_VR_and_back_with_the_canvas_layouts_and_taking_the_headset_off_turns_XR_off_until_back_to_VR()
        {
            LoadMainScene();
            ViewLocalPano("harbour");
            var toast = (RectTransform)GameObject.Find("Canvas/Toast").transform;
            // The flat layout's toast position, compared after the switch to VR and back.
            Vector3 flat = toast.position;
            Engine.Input.Press(KeyCode.Escape);
            Engine.RunFrames(3);
            Assert.True(HUDController.IsHUDOpen);

            Click(Tabs + "VRTab");
            Assert.NotNull(GameObject.Find(Tabs + "VRAskView"));
            Click(Tabs + "VRAskView/CBDVRController/Dialog/VRButton");
            Assert.True(CBDVRController.VRon);
            Assert.True(Engine.RunUntil(() => XRSettings.enabled, 2f));
            Assert.NotNull(GameObject.Find(Tabs + "VRAskView/CBDVRController/LoadingIcon"));
            Assert.NotEqual(flat, toast.position);
            // The VR canvas layout scales the toast to 0.6, compared to 3 decimals.
            Assert.Equal(0.6f, toast.localScale.x, 3);

            // Switching tabs and back reopens the VR question dialog.
            Click(Tabs + "ToursTab");
            Click(Tabs + "VRTab");
            Click(Tabs + "VRAskView/CBDVRController/Dialog/FlatButton");
            Assert.False(CBDVRController.VRon);
            Assert.True(Engine.RunUntil(() => !XRSettings.enabled, 2f));
            Assert.Equal(flat, toast.position);
            Assert.Equal(1f, toast.localScale.x, 3);

            // With XR running (VR chosen again), taking the headset off (Escape) turns XR off; back to VR turns it on.
            Click(Tabs + "ToursTab");
            Click(Tabs + "VRTab");
            Click(Tabs + "VRAskView/CBDVRController/Dialog/VRButton");
            Assert.True(Engine.RunUntil(() => XRSettings.enabled, 2f));
            bool finished = false;
            // True when a transition starts. The callback reports its end.
            Assert.True(VRModeTransitionController.Instance.MakeTransition("Take the headset off", () => finished = true));
            // The headset comes off one second into the transition.
            Engine.RunFor(1f);
            Engine.Input.Press(KeyCode.Escape);
            Engine.RunFrames(3);
            // Taking the headset off turns XR off within those frames, before the transition ends.
            Assert.False(XRSettings.enabled);
            // 2.1 s after the start, the transition has finished.
            Engine.RunFor(1.1f);
            Assert.True(finished);
            Click("Canvas/VRModeTransition/BackToVRButton");
            Assert.True(Engine.RunUntil(() => !VRModeTransitionController.Instance.IsDuringTransition, 3f));
            Assert.True(XRSettings.enabled);
        }
    }
}
