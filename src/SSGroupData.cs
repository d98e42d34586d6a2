using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One superstar group row (db_SSGroup.json): what every form (rarity and tier) of one superstar
/// shares, such as name, bio, portraits, body and the prefabs and intro of the character, and
/// the asset bundles that hold them.
/// </summary>
/// <remarks>
/// Name, Title, Bio and the two dialogue lines are localization keys in the row and are looked
/// up when read. Bundle names follow from the prefab: "character_&lt;prefab&gt;" (or
/// "character_&lt;visual&gt;" for a skin visual), "roster_&lt;prefab&gt;" and
/// "sstexture_&lt;prefab or visual&gt;", in lower case.
/// </remarks>
public class SSGroupData : WrestlerSSGroupInfo, ILoadableData
{
	private string _ID;
	private string _Name;
	private string _Title;
	private string _Bio;
	private string _DialogueIntro;
	private string _DialogueVictory;
	private string _PortraitTexture;
	private string _PortraitTextureBig;
	private string _LogoTexture;
	private string _WrestlerGroup;
	private string _Prefab;
	private string _EntrancePrefab;
	private BodyGroup _BodyGroup = BodyGroup.Medium;
	private float _SizeScale = 1f;
	private string _IntroP1Trigger;
	private string _IntroP2Trigger;
	private string _IntroProp;
	private string _IntroFX;
	private string _IntroLights;
	private string _IntroWrestlerAnimator;
	private string _SuperstarStyle;
	private string _SkinBoostGroupID;

	private AssetBundle _characterAssetBundle;
	private AssetBundle _rosterAssetBundle;
	private AssetBundle _ssTextureAssetBundle;

	public string ID { get { return _ID; } }

	public string Name { get { return Localize(_Name); } }

	public string Title { get { return Localize(_Title); } }

	public string Bio { get { return Localize(_Bio); } }

	/// <summary>
	/// What the superstar says when a fight begins.
	/// </summary>
	public string dialogueIntro { get { return Localize(_DialogueIntro); } }

	/// <summary>
	/// What the superstar says after beating the player.
	/// </summary>
	public string dialogueVictory { get { return Localize(_DialogueVictory); } }

	public string PortraitTexture { get { return _PortraitTexture; } }

	public string PortraitTextureBig { get { return _PortraitTextureBig; } }

	/// <summary>
	/// Resources path of the group's logo sprite.
	/// </summary>
	public string LogoTexture { get { return _LogoTexture; } }

	/// <summary>
	/// The folder of the group's prefabs under Characters.
	/// </summary>
	public string WrestlerGroup { get { return _WrestlerGroup; } }

	public string Prefab { get { return _Prefab; } }

	public string EntrancePrefab { get { return _EntrancePrefab; } }

	public BodyGroup BodyGroup { get { return _BodyGroup; } }

	public float SizeScale { get { return _SizeScale; } }

	public string IntroP1Trigger { get { return _IntroP1Trigger; } }

	public string IntroP2Trigger { get { return _IntroP2Trigger; } }

	public string IntroProp { get { return _IntroProp; } }

	public string IntroFX { get { return _IntroFX; } }

	public string IntroLights { get { return _IntroLights; } }

	public string IntroWrestlerAnimator { get { return _IntroWrestlerAnimator; } }

	/// <summary>
	/// The superstar's fighting style code.
	/// </summary>
	public string SuperstarStyle { get { return _SuperstarStyle; } }

	/// <summary>
	/// The boost group that the group's skins give.
	/// </summary>
	public string SkinBoostGroupID { get { return _SkinBoostGroupID; } }

	/// <summary>
	/// The character bundle once loaded, else null.
	/// </summary>
	public AssetBundle characterAssetBundle { get { return _characterAssetBundle; } }

	/// <summary>
	/// The roster bundle once loaded, else null.
	/// </summary>
	public AssetBundle rosterAssetBundle { get { return _rosterAssetBundle; } }

	/// <summary>
	/// The looks of the group the player can show: the group's own look first, then the look of
	/// each skin of the group the player owns. A new list on each read, so callers may sort it.
	/// </summary>
	public List<SkinVisualData> SkinVisuals
	{
		get
		{
			List<SkinVisualData> visuals = new List<SkinVisualData>();
			visuals.Add(new SkinVisualData(this, string.Empty, string.Empty, Name, _PortraitTexture));
			PlayerInfoScript player = Singleton<PlayerInfoScript>.HasInstance ? Singleton<PlayerInfoScript>.Instance : null;
			if (player != null && player.SaveData != null && player.SaveData.ResourcesData != null && player.SaveData.ResourcesData.Skins != null)
			{
				foreach (SkinData skin in player.SaveData.ResourcesData.Skins)
				{
					if (skin != null && skin.SSGroupID == _ID && skin.SkinVisual != null && !visuals.Contains(skin.SkinVisual))
					{
						visuals.Add(skin.SkinVisual);
					}
				}
			}
			return visuals;
		}
	}

	public void Populate(Dictionary<string, object> dict)
	{
		_ID = TFUtils.TryLoadString(dict, "ID");
		_Name = TFUtils.TryLoadString(dict, "Name");
		_Title = TFUtils.TryLoadString(dict, "Title");
		_Bio = TFUtils.TryLoadString(dict, "Bio");
		_DialogueIntro = TFUtils.TryLoadString(dict, "DialogueIntro");
		_DialogueVictory = TFUtils.TryLoadString(dict, "DialogueVictory");
		_PortraitTexture = TFUtils.TryLoadString(dict, "PortraitTexture");
		_PortraitTextureBig = TFUtils.TryLoadString(dict, "PortraitTextureBig");
		_LogoTexture = TFUtils.TryLoadString(dict, "LogoTexture");
		_WrestlerGroup = TFUtils.TryLoadString(dict, "WrestlerGroup");
		_Prefab = TFUtils.TryLoadString(dict, "Prefab");
		_EntrancePrefab = TFUtils.TryLoadString(dict, "EntrancePrefab");
		_IntroP1Trigger = TFUtils.TryLoadString(dict, "IntroP1Trigger");
		_IntroP2Trigger = TFUtils.TryLoadString(dict, "IntroP2Trigger");
		_IntroProp = TFUtils.TryLoadString(dict, "IntroProp");
		_IntroFX = TFUtils.TryLoadString(dict, "IntroFX");
		_IntroLights = TFUtils.TryLoadString(dict, "IntroLights");
		_IntroWrestlerAnimator = TFUtils.TryLoadString(dict, "IntroWrestlerAnimator");
		_SuperstarStyle = TFUtils.TryLoadString(dict, "SuperstarStyle");
		_SkinBoostGroupID = TFUtils.TryLoadString(dict, "SkinBoostGroupID");
		RosterBG = TFUtils.TryLoadString(dict, "RosterBG");

		string body = TFUtils.TryLoadString(dict, "BodyGroup");
		if (!string.IsNullOrEmpty(body))
		{
			try
			{
				_BodyGroup = (BodyGroup)Enum.Parse(typeof(BodyGroup), body);
			}
			catch (ArgumentException)
			{
				Debug.LogWarning("SSGroupData: unknown BodyGroup '" + body + "' in " + _ID);
			}
		}

		string scale = TFUtils.TryLoadString(dict, "SizeScale");
		if (!string.IsNullOrEmpty(scale) && !float.TryParse(scale, NumberStyles.Float, CultureInfo.InvariantCulture, out _SizeScale))
		{
			Debug.LogWarning("SSGroupData: bad SizeScale '" + scale + "' in " + _ID);
			_SizeScale = 1f;
		}
	}

	/// <summary>
	/// The character bundle's name; a skin visual ID names the bundle of that skin instead.
	/// </summary>
	public string GetCharacterAssetBundleName(string visualId = "")
	{
		string baseName = string.IsNullOrEmpty(visualId) ? _Prefab : visualId;
		return BundleName("character_", baseName);
	}

	/// <summary>
	/// The character bundle if it is already there (downloaded and cached), else null.
	/// </summary>
	public AssetBundle LoadCharacterAssetBundle()
	{
		if (_characterAssetBundle == null)
		{
			_characterAssetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleByName(GetCharacterAssetBundleName());
		}
		return _characterAssetBundle;
	}

	/// <summary>
	/// Loads (downloading when needed) the character bundle and keeps it; the callback gets the
	/// bundle, null when it could not be had.
	/// </summary>
	public IEnumerator LoadCharacterAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object callbackParam = null, string visualId = "")
	{
		string bundleName = GetCharacterAssetBundleName(visualId);
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, bundleName, delegate(AssetBundle bundle, object param)
		{
			_characterAssetBundle = bundle;
			if (callback != null)
			{
				callback(bundle, param);
			}
		}, callbackParam);
	}

	public void UnloadCharacterAssetBundle()
	{
		Unload(ref _characterAssetBundle);
	}

	/// <summary>
	/// Loads the roster bundle (the group's roster art); the visual ID is not used for it.
	/// </summary>
	public IEnumerator LoadRosterAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object callbackParam = null, string visualId = "")
	{
		string bundleName = BundleName("roster_", _Prefab);
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, bundleName, delegate(AssetBundle bundle, object param)
		{
			_rosterAssetBundle = bundle;
			if (callback != null)
			{
				callback(bundle, param);
			}
		}, callbackParam);
	}

	public void UnloadRosterAssetBundle()
	{
		Unload(ref _rosterAssetBundle);
	}

	/// <summary>
	/// Loads the superstar texture bundle of the group, or of the skin visual when one is given.
	/// </summary>
	public IEnumerator LoadSSTextureAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object callbackParam = null, string visualId = "")
	{
		string bundleName = BundleName("sstexture_", string.IsNullOrEmpty(visualId) ? _Prefab : visualId);
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, bundleName, delegate(AssetBundle bundle, object param)
		{
			_ssTextureAssetBundle = bundle;
			if (callback != null)
			{
				callback(bundle, param);
			}
		}, callbackParam);
	}

	public void UnloadSSTextureAssetBundle()
	{
		Unload(ref _ssTextureAssetBundle);
	}

	private static string BundleName(string prefix, string baseName)
	{
		return string.IsNullOrEmpty(baseName) ? string.Empty : (prefix + baseName).ToLowerInvariant();
	}

	private static void Unload(ref AssetBundle bundle)
	{
		if (bundle != null)
		{
			LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(bundle, false);
			bundle = null;
		}
	}

	private static string Localize(string key)
	{
		return string.IsNullOrEmpty(key) ? string.Empty : LORNETIALocalization.Get(key);
	}
}
