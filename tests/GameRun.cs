// Starts the game as the host program does, in a data folder of its own, for one test.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameRun(string assetsPath = null)
        {
            GameHost.Host.Start(DataPath, assetsPath);
        }

        public string Do(string command) { return GameHost.Host.Execute(command); }

        /// <summary>Runs frames until the condition holds, failing after the limit.</summary>
        public void RunUntil(Func<bool> condition, int limit = 600)
        {
            for (int i = 0; i < limit && !condition(); i++) Engine.Frame();
            Assert.True(condition(), "condition not reached in " + limit + " frames");
        }

        public void Dispose()
        {
            GameHost.Host.Stop();
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
