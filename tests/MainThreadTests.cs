// Job DATA4: work handed to the main thread from another thread runs in the next frame's Update.
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MainThreadTests
    {
        [Fact]
        public void WorkPostedFromAnotherThreadRunsOnTheNextFrame()
        {
            using (var run = new GameRun())
            {
                int mainThread = Thread.CurrentThread.ManagedThreadId;
                int ranOn = 0;
                MainThread queue = Singleton<MainThread>.Instance;
                var poster = new Thread(() => queue.Call(() => ranOn = Thread.CurrentThread.ManagedThreadId));
                poster.Start();
                poster.Join();
                Assert.Equal(0, ranOn);
                run.Do("frames 1");
                Assert.Equal(mainThread, ranOn);
            }
        }
    }
}
