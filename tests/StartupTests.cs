// Job ST1: the program's start checks the expansion files, then loads the connect scene; a failed
// check shows an alert whose retry checks again.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs the program from its start scene. With the shipped assets it reaches Connect at 60
    /// frames per second with no progress dialog left open. With a bare asset folder the expansion
    /// check fails until the test lets the start go on.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void TheStartLoadsTheConnectScene()
        {
            using (var run = new GameRun())
            {
                Assert.Equal("StartUpScene", SceneManager.GetActiveScene().name);
                run.RunUntil(() => SceneManager.GetActiveScene().name == "Connect");
                Assert.Equal(60, Application.targetFrameRate);
                Assert.Equal(SceneFlowManager.Scene.Connect, SceneFlowManager.Instance.GetCurrentScene());
                Assert.Null(GameObject.Find("EtceteraProgressDialog"));
            }
        }

        [Fact]
        public void MissingExpansionFilesShowAnAlertWhoseRetryChecksAgain()
        {
            // A fresh temporary folder holding only views.json gives a run without the expansion
            // files, so the start check fails.
            string assets = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(assets);
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Assets", "views.json"), Path.Combine(assets, "views.json"));
            try
            {
                using (var run = new GameRun(assets))
                {
                    run.RunUntil(() => GameObject.Find("EtceteraAlert") != null);
                    Assert.Contains("OBB download failed.", run.Do("show"));

                    // Retry shows the progress dialog at once and, with the files still absent,
                    // ends in the alert again.
                    run.Do("click EtceteraAlert/Retry");
                    Assert.NotNull(GameObject.Find("EtceteraProgressDialog"));
                    run.RunUntil(() => GameObject.Find("EtceteraAlert") != null);

                    // The StreamingAssets folder is made before Cancel is clicked, and the run is
                    // then expected to reach the connect scene.
                    Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets"));
                    run.Do("click EtceteraAlert/Cancel");
                    run.RunUntil(() => SceneManager.GetActiveScene().name == "Connect");
                }
            }
            finally
            {
                // Deleting in finally removes the temporary folder even when an assertion fails.
                Directory.Delete(assets, true);
            }
        }
    }
}
