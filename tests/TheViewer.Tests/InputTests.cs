using System.Collections.Generic;
using EngineHost;
using JaltaTec;
using JaltaTec.CharacterControl;
using JaltaTec.InputManagement;
using JaltaTec.Settings;
using JaltaTec.UI;
using JaltaTec.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Mouse input read by the InputManager and handed out by state, as swipes and as view turns.</summary>
    public class InputTests : EngineTest
    {
        /// <summary>
        /// Two frames after the press and after the release let the input manager see each edge.
        /// Step i of frames moves i/frames of the way, so the drag lasts frames + 4 frames in all.
        /// </summary>
        private static void Drag(Vector2 from, Vector2 to, int frames)
        {
            Engine.Input.MouseMove(from);
            Engine.Input.MouseDown();
            Engine.RunFrames(2);
            for (int i = 1; i <= frames; i++)
            {
                Engine.Input.MouseMove(Vector2.Lerp(from, to, (float)i / frames));
                Engine.RunFrames(1);
            }
            Engine.Input.MouseUp();
            Engine.RunFrames(2);
        }

        [Fact]
        public void Taps_and_holds_reach_only_the_subscribers_of_the_current_state()
        {
            // As the main scene holds them: the state and input managers, and the hold-to-exit trigger of the viewer.
            FreshStatics(typeof(StateManager), typeof(InputManager));
            var state = new GameObject("StateManager").AddComponent<StateManager>();
            new GameObject("InputManager").AddComponent<InputManager>();
            var trigger = new GameObject("BackToMenu").AddComponent<BackToMenuTrigger>();
            Engine.FillReferences(trigger.gameObject);
            ImageTimedFader exitFade = trigger.ExitFade;
            var taps = new List<string>();
            state.SubscribeToStateInputEvent<InputEventArgs>(InputType.Select, a => taps.Add("Default"), "Default");
            state.SubscribeToStateInputEvent<InputEventArgs>(InputType.Toggle, a => taps.Add("HUD"), "HUD");
            Engine.RunFrames(2);

            // In the Default state a tap reaches only the Default subscriber.
            Engine.Input.Click(new Vector2(300, 300));
            Engine.RunFrames(3);
            // In the HUD state a tap reaches only the HUD subscriber, and a 2.5 s hold does not
            // start the exit fade.
            state.SetState("HUD");
            Engine.Input.Click(new Vector2(300, 300));
            Engine.Input.MouseDown();
            Engine.RunFor(2.5f);
            Engine.Input.MouseUp();
            Engine.RunFrames(2);
            Assert.Equal(new[] { "Default", "HUD" }, taps);
            Assert.False(exitFade.IsBusy);

            // Back in Default, the same hold starts the exit fade and adds no tap.
            state.SetState("Default");
            Engine.Input.MouseDown();
            Engine.RunFor(2.5f);
            Assert.True(exitFade.IsBusy);
            Assert.Equal(new[] { "Default", "HUD" }, taps);
        }

        [Theory]
        [InlineData(-300f, 20f, 10, MoveDirection.Left)]
        [InlineData(30f, 200f, 10, MoveDirection.Up)]
        [InlineData(60f, 0f, 10, MoveDirection.None)]
        [InlineData(-300f, 0f, 60, MoveDirection.None)]
        public void A_quick_drag_over_a_tenth_of_the_screen_height_swipes_along_its_larger_axis(float dx, float dy, int frames, MoveDirection expected)
        {
            // 1080 px high screen, 60 frames a second: 108 px within 0.6 s make a swipe; 60 frames is too slow.
            FreshStatics(typeof(StateManager), typeof(InputManager));
            // Height 1080 / 10 = 108 px. The cases: 300 px in 12 frames swipes left. 200 px up
            // beats 30 px across. 60 px is too short. 300 px over 64 frames (about 1.07 s) is too
            // slow.
            new GameObject("StateManager").AddComponent<StateManager>();
            new GameObject("InputManager").AddComponent<InputManager>();
            var swipes = new List<MoveDirection>();
            InputManager.E_Swiped += swipes.Add;
            Drag(new Vector2(900, 500), new Vector2(900 + dx, 500 + dy), frames);

            // No swipe expected means the list must stay empty.
            Assert.Equal(expected == MoveDirection.None ? new MoveDirection[0] : new[] { expected }, swipes);
        }

        [Fact]
        public void Dragging_the_mouse_turns_the_camera_rig_by_the_field_of_view_per_screen_height()
        {
            FreshStatics(typeof(StateManager), typeof(InputManager), typeof(Swipe));
            SettingsManager.LoadSettings();
            new GameObject("StateManager").AddComponent<StateManager>();
            new GameObject("InputManager").AddComponent<InputManager>();
            new GameObject("Swipe").AddComponent<Swipe>();
            var rig = new GameObject("CameraRig").AddComponent<CameraSwipe>();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            // 60 degrees per 1080 px height: 540 px gives 30 degrees, and 1620 px would give 90
            // degrees, clamped to 85.
            camera.fieldOfView = 60f;
            camera.transform.SetParent(rig.transform, false);
            Engine.RunFrames(2);

            // Half a screen height to the left turns the view 30 degrees to the right; 1.5 heights up hits the pitch limit.
            Drag(new Vector2(960, 540), new Vector2(420, 540), 5);
            Assert.Equal(30f, rig.transform.localEulerAngles.y, 1);
            Drag(new Vector2(960, 0), new Vector2(960, 1620), 5);
            Assert.Equal(85f, rig.transform.localEulerAngles.x, 1);
            // A vertical drag leaves the yaw from the first drag unchanged.
            Assert.Equal(30f, rig.transform.localEulerAngles.y, 1);
        }
    }
}
