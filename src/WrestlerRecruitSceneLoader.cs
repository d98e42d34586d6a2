using UnityEngine;

/// <summary>
/// Holds the wrestler recruit scene (the 3D presentation of a newly recruited wrestler) and makes
/// it from its prefab the first time it is asked for.
/// </summary>
public class WrestlerRecruitSceneLoader : Singleton<WrestlerRecruitSceneLoader>
{
	/// <summary>
	/// The recruit scene; its WrestlerRecruitSequenceController runs the presentation.
	/// </summary>
	public GameObject RecruitScenePrefab;

	private WrestlerRecruitSequenceController mController;

	/// <summary>
	/// The recruit scene's controller, made under this object when it is not there yet; null
	/// when there is no scene to make.
	/// </summary>
	public WrestlerRecruitSequenceController GetController()
	{
		if (mController == null)
		{
			mController = GetComponentInChildren<WrestlerRecruitSequenceController>(true);
		}
		if (mController == null && RecruitScenePrefab != null)
		{
			GameObject scene = transform.InstantiateAsChild(RecruitScenePrefab);
			mController = scene.GetComponentInChildren<WrestlerRecruitSequenceController>(true);
		}
		return mController;
	}
}
