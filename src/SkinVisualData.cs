using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The look of one skin of a superstar group: its name and icon and the character and texture
/// bundles that dress the model. The group's own (default) look has an empty ID, so its bundles
/// are the group's default ones.
/// </summary>
public class SkinVisualData
{
	private SSGroupData mGroup;
	private string mSkinDataID;
	private AssetBundle mCharacterAssetBundle;

	/// <summary>
	/// A visual of the group. The ID names the visual's bundles (empty for the group's own look);
	/// skinDataID is the skin it belongs to (empty for the default look).
	/// </summary>
	public SkinVisualData(SSGroupData group, string id, string skinDataID, string skinName, string skinIcon)
	{
		mGroup = group;
		ID = id ?? string.Empty;
		mSkinDataID = skinDataID ?? string.Empty;
		SkinName = skinName ?? string.Empty;
		SkinIcon = skinIcon ?? string.Empty;
	}

	public string ID { get; private set; }

	public string SkinName { get; private set; }

	/// <summary>
	/// The loose texture shown as the skin's icon.
	/// </summary>
	public string SkinIcon { get; private set; }

	/// <summary>
	/// The character bundle once loaded, else null.
	/// </summary>
	public AssetBundle characterAssetBundle
	{
		get { return mCharacterAssetBundle; }
	}

	/// <summary>
	/// The ID of the skin this visual belongs to; empty for the group's own look.
	/// </summary>
	public string GetSkinDataID()
	{
		return mSkinDataID;
	}

	/// <summary>
	/// The group's character bundle name for this visual.
	/// </summary>
	public string GetCharacterAssetBundleName()
	{
		return mGroup != null ? mGroup.GetCharacterAssetBundleName(ID) : string.Empty;
	}

	/// <summary>
	/// Loads (downloading when needed) this visual's character bundle and keeps it; a non-empty
	/// visualId loads that visual's bundle instead. The callback gets the bundle, null when it
	/// could not be had.
	/// </summary>
	public IEnumerator LoadCharacterAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object callbackParam = null, string visualId = "")
	{
		string bundleName = mGroup != null ? mGroup.GetCharacterAssetBundleName(string.IsNullOrEmpty(visualId) ? ID : visualId) : string.Empty;
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, bundleName, delegate(AssetBundle bundle, object param)
		{
			mCharacterAssetBundle = bundle;
			if (callback != null)
			{
				callback(bundle, param);
			}
		}, callbackParam);
	}

	public void UnloadCharacterAssetBundle()
	{
		if (mCharacterAssetBundle != null)
		{
			LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(mCharacterAssetBundle, false);
			mCharacterAssetBundle = null;
		}
	}

	/// <summary>
	/// Loads the group's superstar texture bundle for this visual.
	/// </summary>
	public IEnumerator LoadSSTextureAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object callbackParam = null)
	{
		if (mGroup == null)
		{
			return EmptyRoutine();
		}
		return mGroup.LoadSSTextureAssetBundleCoroutine(callback, callbackParam, ID);
	}

	private static IEnumerator EmptyRoutine()
	{
		yield break;
	}
}
