using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
        // One data folder per test process, emptied for each test: the program keeps paths under it in static
        // fields (Directories, DeepLink.TempJsonPath...) that a real process computes once.
        private static readonly string ProcessDataFolder = Path.Combine(Path.GetTempPath(), "theviewer-tests", Guid.NewGuid().ToString("N"));
        protected readonly string DataFolder = ProcessDataFolder;

        protected EngineTest()
        {
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            Engine.Reset(DataFolder);
            // The content folders the program makes when it first names them.
            FreshStatics(typeof(Directories));
            FreshSingletons();
            PhotonCloud.Reset();
            HostMap.Clear();
            Engine.RealTime = false;
            Engine.SceneNames.Clear();
            Engine.SceneBuilder = null;
        }

        private Servers.LoopbackServer _server;

        public virtual void Dispose()
        {
            Engine.Reset(DataFolder);
            PhotonCloud.Reset();
            _server?.Dispose();
            HostMap.Clear();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the loopback gateway, content host and Kafka proxy on a copy of stubs/Servers/data (under the
        /// test's data folder) and maps the three host names to it; stopped at the end of the test.
        /// </summary>
        protected Servers.LoopbackServer StartServers()
        {
            var source = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "stubs", "Servers", "data")))
                source = Path.GetDirectoryName(source.TrimEnd(Path.DirectorySeparatorChar));
            source = Path.Combine(source, "stubs", "Servers", "data");
            var copy = Path.Combine(DataFolder, "server-data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            _server = Servers.LoopbackServer.Start(copy);
            foreach (var host in new[] { "gateway.vrgallery.example", "content.vrgallery.example", "analytics.vrgallery.example" })
                HostMap.Set(host, _server.BaseUrl);
            return _server;
        }

        /// <summary>
        /// Every scene singleton of the project (SingletonBasis&lt;T&gt;) back to a fresh process's state: a destroyed instance
        /// left from an earlier test still counts as present for MonoSingleton.Instance.
        /// </summary>
        protected static void FreshSingletons()
        {
            static bool IsSingleton(Type t)
            {
                for (; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonBasis<>)) return true;
                return false;
            }
            FreshStatics(typeof(SingletonBasis<>).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters && IsSingleton(t)).ToArray());
        }

        /// <summary>
        /// Gives the project's classes (and their project base classes) the static state of a fresh process: every
        /// static field back to its default, then the static initializers run again. Project statics outlive a test.
        /// </summary>
        protected static void FreshStatics(params Type[] types)
        {
            // Every initializer has run once before any is rerun, so one that subscribes to another class's event
            // (ContentLoader's) is not left subscribed twice.
            foreach (var type in types)
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var type in types)
            {
                for (var t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsLiteral && !f.IsInitOnly)
                            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    }
                    // (TypeInitializer.Invoke does not run an initializer that has already run.)
                    if (t.TypeInitializer != null)
                        unsafe { ((delegate*<void>)t.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
                }
            }
        }
    }
}
