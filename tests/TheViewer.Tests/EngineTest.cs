using System;
using System.IO;
using EngineHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TheViewer.Tests
{
    /// <summary>
    /// Base of the tests that run the program's classes on the engine stand-in: a fresh data folder and a
    /// reset engine per test, frames as fast as they run.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "theviewer-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Engine.Reset(DataFolder);
            PhotonCloud.Reset();
            HostMap.Clear();
            Engine.RealTime = false;
            Engine.SceneNames.Clear();
            Engine.SceneBuilder = null;
        }

        public virtual void Dispose()
        {
            Engine.Reset(DataFolder);
            PhotonCloud.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
