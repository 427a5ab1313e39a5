using System;
using System.Collections.Generic;
using System.IO;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.UI.BurgerMenu;
using StbImageSharp;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The HUD and its menus in the main scene: back key, burger menu, view-menu tabs, exit dialog, screenshot.</summary>
    public class MenuTests : EngineTest
    {
        /// <summary>
        /// Waits up to 2 s for the object, because menus and dialogs can appear a few frames after
        /// the click that opens them. The path is the failure message, so a timeout names the
        /// missing object.
        /// </summary>
        private static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 2f), path);
            Ui.Click(GameObject.Find(path));
        }

        /// <summary>
        /// Escape is the back key. The 3 frames let its handler and the menu change run before the
        /// caller asserts.
        /// </summary>
        private static void Back()
        {
            Engine.Input.Press(KeyCode.Escape);
            Engine.RunFrames(3);
        }

        [Fact]
        public void Escape_shows_the_HUD_whose_menus_switch_tabs_fullscreen_and_the_floor_plan_and_quit_after_Yes()
        {
            LoadMainScene();
            ViewLocalPano("harbour");
            var states = new List<string>();
            // Subscribed after the pano is shown, so only the state changes from here on are
            // recorded.
            StateManager.Instance.SubscribeToStateChangeEvent("HUD", () => states.Add("HUD"));
            StateManager.Instance.SubscribeToStateChangeEvent("Default", () => states.Add("Default"));

            Back();
            Assert.True(HUDController.IsHUDOpen);
            Click("HUDCanvas/HUD/ViewMenuPicker/SettingsTab");
            Assert.True(GameObject.Find("HUDCanvas/HUD/ViewMenuPicker/SettingsView/GyroToggle") != null);
            Assert.Null(GameObject.Find("HUDCanvas/HUD/Panel/GalleryView"));
            Click("HUDCanvas/HUD/ViewMenuPicker/ToursTab");
            Assert.NotNull(GameObject.Find("HUDCanvas/HUD/Panel/GalleryView"));

            Click("HUDCanvas/HUD/BurgerMenu/toggleMenu");
            Click("HUDCanvas/HUD/BurgerMenu/toggleFullscreen");   // the desktop player starts full-screen
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Click("HUDCanvas/HUD/BurgerMenu/toggleFullscreen");
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);

            // A gallery's floor plan (set as a pano of that gallery sets it): its button opens it in place of the HUD.
            string plan = Path.Combine(DataFolder, "plan.jpg");
            // The plan needs a readable image under the Id given to its ContentInfo below, so the
            // pano image is copied under that name.
            File.Copy(Path.Combine(DataFolder, "harbour.jpg"), plan);
            FloorPlanViewer.Instance.SetPlan(new MiniMap(new RemoteMiniMap { Id = "plan", Content = new ContentInfo { Id = "plan.jpg" } }, DataFolder + "/"));
            Click("HUDCanvas/HUD/BurgerMenu/toggleFloorplan");
            Assert.True(FloorPlanViewer.IsShowingFloorplan);
            // The floor plan replaces the HUD rather than opening over it.
            Assert.False(HUDController.IsHUDOpen);
            Back();
            Assert.False(FloorPlanViewer.IsShowingFloorplan);
            // Opening the HUD, the floor plan leaving it, and Back returning to it give exactly
            // these three changes in this order.
            Assert.Equal(new[] { "HUD", "Default", "HUD" }, states);

            Click("HUDCanvas/HUD/BurgerMenu/exit");
            // The exit button only opens the confirmation dialog. Quitting waits for Yes.
            Assert.False(Engine.QuitRequested);
            Click("Canvas/CloseAppDialog/YesButton");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void Each_quick_back_press_acts_once_showing_the_HUD_then_taking_it_back_to_the_landing_pano_and_a_held_one_does_nothing()
        {
            LoadMainScene();
            ViewLocalPano("harbour");
            ViewLocalPano("museum");

            // Escape held for half a second counts as no press, so the HUD stays closed.
            Engine.Input.KeyDown(KeyCode.Escape);
            Engine.RunFor(0.5f);
            Engine.Input.KeyUp(KeyCode.Escape);
            Engine.RunFrames(2);
            Assert.False(HUDController.IsHUDOpen);

            Back();
            Assert.True(HUDController.IsHUDOpen);
            // The 0.3 s gap keeps the two presses apart, so each acts once: the first opens the
            // HUD, the second goes back from the second pano to the first.
            Engine.RunFor(0.3f);
            Back();
            // Going back loads the earlier pano, which may take several seconds.
            Assert.True(Engine.RunUntil(() => ContentManager.Instance.ViewedPano.Name == "harbour" && ContentManager.Instance.IsReadyToLoadContent(), 5f));
            Assert.True(HUDController.IsHUDOpen);
        }

        [Fact]
        public void Burger_buttons_are_shown_and_marked_by_command_name_and_only_the_menu_toggle_stays_while_it_is_closed()
        {
            LoadMainScene();
            ViewLocalPano("harbour");
            Back();
            const string menu = "HUDCanvas/HUD/BurgerMenu/";
            // While the menu is closed, only its toggle exists.
            Assert.Null(GameObject.Find(menu + "exit"));
            Click(menu + "toggleMenu");
            Assert.NotNull(GameObject.Find(menu + "exit"));
            // Hidden by name until their condition holds: no floor plan, no shared session.
            Assert.Null(GameObject.Find(menu + "toggleFloorplan"));
            Assert.Null(GameObject.Find(menu + "toggleMic"));
            // Buttons are addressed by their command name, which is also their object name.
            BurgerMenuController.Instance.SetButtonVisibility("toggleMic", true);
            Assert.NotNull(GameObject.Find(menu + "toggleMic"));

            // The music command by name: muted, saved, its icon switched; and back.
            var audio = GameObject.Find(menu + "toggleAudio/Icon").GetComponent<UnityEngine.UI.Image>();
            // Kept to check that the icon sprite is switched and then restored as the same object.
            Sprite on = audio.sprite;
            Click(menu + "toggleAudio");
            Assert.True(BgmPlayer.IsMuted);
            Assert.True(JaltaTec.Settings.SettingsManager.CurrentUserSettings.BgmMuted);
            Assert.NotSame(on, audio.sprite);
            Click(menu + "toggleAudio");
            Assert.False(BgmPlayer.IsMuted);
            Assert.Same(on, audio.sprite);

            Click(menu + "toggleMenu");
            // Closing the menu also hides a button made visible by name.
            Assert.Null(GameObject.Find(menu + "toggleMic"));
            Assert.NotNull(GameObject.Find(menu + "toggleMenu"));
        }

        [Fact]
        public void R_takes_a_screenshot_through_the_radial_menu_into_a_jpeg_of_the_screen()
        {
            // The program keeps the folder (My Documents) from its first use: a home under the data folder for this test.
            string home = Environment.GetEnvironmentVariable("HOME");
            // HOME is redirected only while the documents folder is resolved and
            // ScreenShotManager's statics are reset, then restored at once for the rest of the
            // run.
            Environment.SetEnvironmentVariable("HOME", Path.Combine(DataFolder, "home"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "home", "Documents"));
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "theViewer", "Screenshots");
            FreshStatics(typeof(ScreenShotManager));
            Environment.SetEnvironmentVariable("HOME", home);
            // Shows that the redirect took effect, so no screenshot is written outside the data
            // folder.
            Assert.True(folder.StartsWith(DataFolder), folder);
            LoadMainScene();
            ViewLocalPano("harbour");

            Engine.Input.Press(KeyCode.R);
            // One press of R gives exactly one file.
            Assert.True(Engine.RunUntil(() => Directory.Exists(folder) && Directory.GetFiles(folder, "Screen_*.jpg").Length == 1, 2f));
            var image = ImageResult.FromMemory(File.ReadAllBytes(Directory.GetFiles(folder)[0]));
            // The screenshot has the full screen size.
            Assert.Equal((Screen.width, Screen.height), (image.Width, image.Height));
        }
    }
}
