// Job ST9: on a low-end device the battle turns off shadows and every light but the main one, and
// wrestlers' costly shaders are swapped for the mobile ones.
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Checks that low-end mode, started with a short delay during a battle, disables every light
    /// but the main one and clears the main light's shadows, and that FixShadersInWrestler swaps
    /// only the mobile bumped-specular material for the mobile diffuse-color shader.
    /// </summary>
    public class LowEndTests
    {
        [Fact]
        public void LowEndModeKeepsOnlyTheMainLightAndSwapsWrestlerShaders()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Light main = new GameObject("Main Light").AddComponent<Light>();
                Light fill = new GameObject("Fill Light").AddComponent<Light>();
                // Both lights start with soft shadows, so None on the main light afterwards can
                // only come from low-end mode.
                main.shadows = fill.shadows = LightShadows.Soft;

                LowEndManager.Instance.InitDelayed(0.1f);
                run.RunUntil(() => !fill.enabled, 30);
                Assert.True(main.enabled);
                Assert.Equal(LightShadows.None, main.shadows);

                GameObject wrestler = new GameObject("Wrestler");
                // The eyes material starts black, so the white tint checked later shows that the
                // swap also resets _TintColor.
                Material eyes = new Material(Shader.Find("Mobile/Bumped Specular"));
                eyes.SetColor("_TintColor", Color.black);
                Material other = new Material(Shader.Find("Unlit/Texture"));
                wrestler.AddComponent<MeshRenderer>().materials = new[] { eyes, other };

                LowEndManager.FixShadersInWrestler(wrestler, true);
                Material[] fixedMaterials = wrestler.GetComponent<MeshRenderer>().materials;
                Assert.Equal("LORNETIA/Mobile/Diffuse Color", fixedMaterials[0].shader.name);
                Assert.Equal(Color.white, fixedMaterials[0].GetColor("_TintColor"));
                // A material with any other shader is left as it was.
                Assert.Equal("Unlit/Texture", fixedMaterials[1].shader.name);
            }
        }
    }
}
