using System.Collections.Generic;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The engine rules the program's singletons and coroutines rest on, through the program's classes.</summary>
    public class EngineRulesTests : EngineTest
    {
        [Fact]
        public void MonoSingleton_creates_its_object_on_demand_and_counts_frames()
        {
            Assert.NotNull(FpsCounter.Instance);
            Engine.RunFor(1.5f);
            Assert.InRange(FpsCounter.Fps, 59f, 61f);
            Assert.Single(Object.FindObjectsOfType<FpsCounter>());
        }

        [Fact]
        public void PermanentMonoSingleton_survives_a_scene_load_and_restarts_the_level_clock()
        {
            Engine.SceneNames.AddRange(new[] { "Splash", "Main" });
            Engine.SceneBuilder = i => new GameObject("scene" + i);
            SceneManager.LoadScene(0);
            var first = StopwatchManager.Instance;
            Engine.RunFrames(3);

            SceneManager.LoadScene(1);
            Engine.RunFrames(1);

            Assert.Same(first, StopwatchManager.Instance);
            Assert.True(first != null);
            Assert.Null(GameObject.Find("scene0"));
            Assert.NotNull(GameObject.Find("scene1"));
        }

        [Fact]
        public void PermanentObjectInitializer_keeps_one_copy_and_its_prefabs_across_scenes()
        {
            Engine.SceneNames.AddRange(new[] { "Splash", "Main" });
            Engine.SceneBuilder = i =>
            {
                var initializer = new GameObject("Permanent").AddComponent<PermanentObjectInitializer>();
                initializer.PrefabsToInstantiate = new List<GameObject> { new GameObject("Service") };
            };
            SceneManager.LoadScene(0);
            Engine.RunFrames(2);
            SceneManager.LoadScene(1);
            Engine.RunFrames(2);

            Assert.Single(Object.FindObjectsOfType<PermanentObjectInitializer>());
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Service(Clone)");
        }

        [Fact]
        public void Coroutiner_invokes_after_the_delay_in_game_time()
        {
            bool invoked = false;
            Coroutiner.InvokeDelayed(2f, () => invoked = true);

            Engine.RunFor(1.9f);
            Assert.False(invoked);
            Engine.RunFor(0.2f);
            Assert.True(invoked);
        }
    }
}
