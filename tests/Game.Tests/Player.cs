using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A fresh start of the player for each test: empty engine and statics, its own data folder, the
    /// log captured, and the game server stand-in on the sample data when the test asks for it.
    /// </summary>
    public abstract class Player : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected static readonly string SampleData = Path.Combine(RepositoryRoot(), "stubs", "GameServer", "data");
        WebApplication server;

        protected Player()
        {
            Engine.Reset();
            ClearStatics();
            Engine.PersistentDataPath = DataPath;
            Engine.Scenes.Clear();
            Host.SceneTable.Register();
            Console.SetOut(TextWriter.Synchronized(log));
        }

        protected string Log { get { lock (Console.Out) return log.ToString(); } }

        static string RepositoryRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>What a new process would have: no singletons left from the last test.</summary>
        static void ClearStatics()
        {
            var types = typeof(Gemini.LoginController).Assembly.GetTypes()
                .SelectMany(t => new[] { t, t.BaseType }).Where(t => t != null && !t.ContainsGenericParameters).Distinct();
            foreach (var type in types)
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!field.IsInitOnly && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
                }
            }
            Gemini.SoundMapper.Reset();
            Gemini.SoundAttribute.Reset();
        }

        /// <summary>Starts the server stand-in on the sample data and points the game at it.</summary>
        protected string StartServer(string address = "http://127.0.0.1:0", string data = null)
        {
            server = GameServer.Program.Build(data ?? SampleData, address);
            server.StartAsync().Wait();
            var url = GameServer.Program.Address(server);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
            return url;
        }

        /// <summary>A copy of the sample data that the test may change, made once a test.</summary>
        protected string SampleCopy()
        {
            var data = Path.Combine(DataPath, "server");
            foreach (var source in Directory.GetFiles(SampleData, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(data, Path.GetRelativePath(SampleData, source));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                if (!File.Exists(copy)) File.Copy(source, copy);
            }
            return data;
        }

        protected void StopServer()
        {
            server.StopAsync().Wait();
            server.DisposeAsync().AsTask().Wait();
            server = null;
        }

        /// <summary>From the Login scene to the web view's top page, as the program starts.</summary>
        protected void LogIn()
        {
            if (server == null) StartServer();
            Engine.LoadFirstScene("Login");
            Assert.True(RunUntil(() => Log.Contains("[webview] loaded"), 10f));
        }

        /// <summary>The page in the web view follows a link.</summary>
        protected void Tap(string link)
        {
            UnityEngine.Object.FindObjectOfType<UniWebView>().Tap(link);
            Engine.Frame();
        }

        /// <summary>Runs frames until the condition holds, at most the given game time.</summary>
        protected bool RunUntil(Func<bool> condition, float seconds)
        {
            float end = Time.time + seconds;
            while (!condition())
            {
                if (Time.time > end) return false;
                Engine.Frame();
            }
            return true;
        }

        public virtual void Dispose()
        {
            Console.SetOut(console);
            Engine.Reset();
            if (server != null) StopServer();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
