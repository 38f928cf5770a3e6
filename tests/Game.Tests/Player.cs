using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh player for each test: empty engine, own data folder, the log captured.</summary>
    public abstract class Player : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected Player()
        {
            Engine.Reset();
            Engine.PersistentDataPath = DataPath;
            Engine.Scenes.Clear();
            Host.SceneTable.Register();
            Console.SetOut(log);
        }

        protected string Log { get { return log.ToString(); } }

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
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
