using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the override controllers of the roster and intro scenes (the wrestler's, the camera's and
/// the ring ropes'), and fills copies of them with a wrestler's roster package: the animation
/// clips in the folder named by the wrestler's IntroWrestlerAnimator, each replacing the
/// controller's clip of the same name.
/// </summary>
public class RosterAnimHolder : Singleton<RosterAnimHolder>
{
	public AnimatorOverrideController RosterOverrideController;
	public AnimatorOverrideController RosterCamOverrideController;
	public AnimatorOverrideController RosterRopeOverrideController;

	/// <summary>
	/// A holder made without its controllers gets empty ones, so the copies callers make always
	/// exist.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (RosterOverrideController == null)
		{
			RosterOverrideController = new AnimatorOverrideController();
		}
		if (RosterCamOverrideController == null)
		{
			RosterCamOverrideController = new AnimatorOverrideController();
		}
		if (RosterRopeOverrideController == null)
		{
			RosterRopeOverrideController = new AnimatorOverrideController();
		}
	}

	/// <summary>
	/// Fills the override controller with the wrestler's package clips from Resources
	/// ("&lt;IntroWrestlerAnimator&gt;/&lt;clip name&gt;"); clips the package lacks stay as they are.
	/// </summary>
	public void LoadRosterPackageFromResource(RuntimeAnimatorController controller, WrestlerItem wrestler)
	{
		ApplyPackage(controller, wrestler, null);
	}

	/// <summary>
	/// The same from the roster asset bundle of the wrestler's group, loaded first; from Resources
	/// when the bundle cannot be had.
	/// </summary>
	public IEnumerator LoadRosterPackageCo(RuntimeAnimatorController controller, WrestlerItem wrestler)
	{
		AssetBundle bundle = null;
		if (wrestler != null && wrestler.Form != null)
		{
			yield return StartCoroutine(wrestler.Form.LoadRosterAssetBundleCoroutine());
			bundle = wrestler.Form.rosterAssetBundle;
		}
		ApplyPackage(controller, wrestler, bundle);
	}

	private static void ApplyPackage(RuntimeAnimatorController controller, WrestlerItem wrestler, AssetBundle bundle)
	{
		AnimatorOverrideController overrides = controller as AnimatorOverrideController;
		if (overrides == null || wrestler == null || string.IsNullOrEmpty(wrestler.IntroWrestlerAnimator))
		{
			return;
		}
		List<KeyValuePair<AnimationClip, AnimationClip>> clips = new List<KeyValuePair<AnimationClip, AnimationClip>>();
		overrides.GetOverrides(clips);
		for (int i = 0; i < clips.Count; i++)
		{
			AnimationClip original = clips[i].Key;
			if (original == null)
			{
				continue;
			}
			string path = wrestler.IntroWrestlerAnimator + "/" + original.name;
			AnimationClip clip = bundle != null ? bundle.LoadAsset<AnimationClip>(path) : null;
			if (clip == null)
			{
				clip = Resources.Load<AnimationClip>(path);
			}
			if (clip != null)
			{
				clips[i] = new KeyValuePair<AnimationClip, AnimationClip>(original, clip);
			}
		}
		overrides.ApplyOverrides(clips);
	}
}
