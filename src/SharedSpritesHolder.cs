/*
 * Holds sprites, textures, colors and effect prefabs assigned in the Inspector for shared use
 * across the UI, and maps game enums and reward entries onto entries in those arrays. Most getters
 * turn an enum into an array index in one of three ways: a direct cast, the fixed table in
 * GetGemTypeIndex, or the value's position in Enum.GetValues. Each array must therefore be
 * authored in the matching order. Awake replaces the gem modifier and gem idle effect prefabs with
 * the objects returned by the prefab manager, so getters called before Awake see the unprocessed
 * references. The reward and arena methods pass texture names to the resource manager, which fills
 * in the target Image or Material.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SharedSpritesHolder : Singleton<SharedSpritesHolder>
{
	public Sprite[] CardFrames;
	public Sprite[] PosterFrames;
	public Sprite NoTierContainerIcon;
	public Sprite[] TierContainerIcons;
	public GameObject[] RarityPosterRevealVFX;
	public Texture NoTierContainerPrefabTexture;
	public Texture[] TierContainerPrefabTexture;
	public Sprite[] RarityFrames;
	public Sprite[] RarityBlades;
	public Sprite NoTierRarityStarSprite;
	public Sprite EmptyStarSprite;
	public Sprite[] RarityStarSprite;
	public Sprite[] BlankRarityStarSprite;
	public Sprite MapRewardBadgeIcon;
	public Sprite MapRewardPosterIcon;
	public Sprite MapRewardTokenIcon;
	public Sprite[] GemIcons;
	public Sprite GoldLootIcon;
	public Color[] GemColors;
	public Sprite[] GemSpritesBlank;
	public Sprite[] GemSpritesIcon;
	public Sprite[] GemSpritesHardcore;
	public Sprite[] GemSpritesFXMask;
	public Sprite[] MoveCardFrames;
	public Sprite[] FactionMileStoneIcons;
	public PZGameGemModifierIcon gemModifierIconPrefab;
	public GameObject[] gemModifierInitiateFXPrefabs;
	public GameObject[] gemTypeIdleFXPrefabs;
	public GameObject LoadingIconPrefab;
	public Sprite[] WrestlerPortraits;
	public Sprite[] FactionMileStones;
	public Sprite[] MissionTypeIcons;
	public Sprite MissionLimitedTimeIcon;
	public Sprite[] SSEnhanceIcons;
	public Sprite[] RosterSectionIcons;
	
	/// <summary>
	/// Calls base.Awake first, then writes each FixPrefab result back into the same field or slot
	/// so that later getters hand out the processed prefab. The `as` casts yield null if FixPrefab
	/// returns an object of another type.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.gemModifierIconPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(gemModifierIconPrefab, true) as PZGameGemModifierIcon;
		for (int i = 0; i < gemModifierInitiateFXPrefabs.Length; i++)
		{
			this.gemModifierInitiateFXPrefabs[i] = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(gemModifierInitiateFXPrefabs[i], true) as GameObject;
		}
		for (int i = 0; i < gemTypeIdleFXPrefabs.Length; ++i)
		{
			gemTypeIdleFXPrefabs[i] = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(gemTypeIdleFXPrefabs[i], true) as GameObject;
		}
	}

	/// <summary>
	/// Badges use a sprite held here, which is applied at once and the image shown. Posters, tokens
	/// and currency supply a texture name that is loaded on demand into the image, with the
	/// callback and its parameter passed through. If there is neither a sprite nor a name, the
	/// callback still fires with nulls so the caller gets a completion. A null image returns
	/// without any callback.
	/// </summary>
	public void LoadMapRewardSpriteToImage(Image image, RewardEntry entry, Action<string, Texture, object> loadTextureCallback = null, object loadTextureCallbackParam = null)
	{
		if (image == null)
			return;

		string spriteName = null;
		Sprite sprite = null;

		// Any item type not listed here leaves both sprite and spriteName null and falls through
		// to the bare callback branch.
		switch (entry.ItemRewarded.ItemType)
		{
		case InventoryItemType.Badge:
			sprite = MapRewardBadgeIcon;
			break;
		case InventoryItemType.Poster:
			spriteName = entry.ItemRewarded.Poster.PosterTexture;
			break;
		case InventoryItemType.Token:
			spriteName = entry.ItemRewarded.Token.TokenTexture;
			break;
		case InventoryItemType.Currency:
			spriteName = entry.ItemRewarded.Currency.IconTexture;
			break;
		}

		if (sprite != null)
		{
			image.sprite = sprite;
			image.gameObject.SetActive(true);
			image.enabled = true;
		}
		else if (!string.IsNullOrEmpty(spriteName))
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(spriteName, image, null, loadTextureCallback, false, true, loadTextureCallbackParam, false);
		}
		else if (loadTextureCallback != null)
		{
			loadTextureCallback(null, null, loadTextureCallbackParam);
		}
	}

	/// <summary>
	/// Tier -1 means untiered. Any other tier is used directly as the array index, so tier 2 reads
	/// TierContainerIcons[2].
	/// </summary>
	public Sprite GetTierContainerIconSprite(RewardEntry entry)
	{
		if (entry.ItemRewarded.Tier == -1)
			return NoTierContainerIcon;
		else
			return TierContainerIcons[entry.ItemRewarded.Tier];
	}

	public Texture GetBigContainerPrefabTexture(RewardEntry entry)
	{
		if (entry.ItemRewarded.Tier == -1)
			return NoTierContainerPrefabTexture;
		else
			return TierContainerPrefabTexture[entry.ItemRewarded.Tier];
	}

	/// <summary>
	/// Rarity 0 has no effect. Higher rarities are shifted down by one, so rarity 1 reads
	/// RarityPosterRevealVFX[0].
	/// </summary>
	public GameObject GetRarityPosterPersistentVFX(RewardEntry entry)
	{
		if (entry.ItemRewarded.Rarity == 0)
			return null;
		else
			return RarityPosterRevealVFX[entry.ItemRewarded.Rarity - 1];
	}

	public Sprite GetGemSprite(GemType _gem)
	{
		return GemIcons[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem)];
	}

	/// <summary>
	/// Resolves the era's logo texture name and loads it as a Sprite. A non-null style appends an
	/// underscore and the style's first character, so a name "X" with style "big" loads "X_b".
	/// </summary>
	public Sprite GetClassGemSprite(int n, string style = null)
	{
		string name = GetClassIconNameFromEra(n);

		if (string.IsNullOrEmpty(name))
			return null;

		if (style != null)
			name += "_" + style[0];

		var sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(name, typeof(Sprite)) as Sprite;

		return sprite;
	}

	/// <summary>
	/// Eras 0 to 5 follow the same colour order as GetGemTypeIndex's Black to Purple. Any other
	/// number returns an empty string, which GetClassGemSprite treats as no sprite.
	/// </summary>
	public string GetClassIconNameFromEra(int n)
	{
		string tag = string.Empty;
		switch(n)
		{
		case 0:
			tag = "Color_Black";
			break;
		case 1:
			tag = "Color_Red";
			break;
		case 2:
			tag = "Color_Blue";
			break;
		case 3:
			tag = "Color_Green";
			break;
		case 4:
			tag = "Color_Yellow";
			break;
		case 5:
			tag = "Color_Purple";
			break;
		default:
			return string.Empty;
		}
		var data = EraAndStableDataManager.Instance.GetData(tag, true);
		return data.LogoTexture;
	}

	/// <summary>
	/// This fixed table indexes GemIcons, GemSpritesBlank, GemSpritesIcon, GemSpritesFXMask and
	/// MoveCardFrames. Each of those arrays needs eight entries to cover Rainbow. Any unlisted gem
	/// type also maps to 7.
	/// </summary>
	public int GetGemTypeIndex(GemType _gem)
	{
		switch (_gem)
		{
		case GemType.Black:
		{
			return ((int)0);
		}
		case GemType.Red:
		{
			return ((int)1);
		}
		case GemType.Blue:
		{
			return ((int)2);
		}
		case GemType.Green:
		{
			return ((int)3);
		}
		case GemType.Yellow:
		{
			return ((int)4);
		}
		case GemType.Purple:
		{
			return ((int)5);
		}

		case GemType.Loot:
		{
			return ((int)6);
		}

		case GemType.Rainbow:
		{
			return ((int)7);
		}
		default:
		{
			return ((int)7);
		}
		}
	}

	/// <summary>
	/// The enum's numeric value is used as the index, so RosterSectionIcons must follow the enum's
	/// value order.
	/// </summary>
	public Sprite GetInventorySectionIcon(RosterInventorySection.sectionType sec)
	{
		int n = (int)sec;
		return RosterSectionIcons[n];
	}

	/// <summary>
	/// Returns the modifier's position among the values returned by Enum.GetValues, which are
	/// sorted by underlying value, rather than the numeric value itself.
	/// </summary>
	public int GetGemModifierIndex(GemModifier modifier)
	{
		return System.Array.IndexOf(System.Enum.GetValues(typeof(GemModifier)), modifier);
	}

	void Start()
	{
		//stub
	}
	void Update()
	{
		//stub
	}
	public Sprite GetBlankGemSprite(GemType _gem)
	{
		return GemSpritesBlank[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem)];
	}

	public Sprite GetIconGemSprite(GemType _gem)
	{
		return GemSpritesIcon[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem)];
	}

	public Sprite GetFactionMileStoneIconSprite(ChatEntryInfo.EType _type)
	{
		return FactionMileStoneIcons[ (int) _type];
	}

	public Sprite GetHardcoreGemSprite(GemType _gem)
	{
		return null;
	}
	public Sprite GetGemFXMaskSprite(GemType _gem)
	{
		return GemSpritesFXMask[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem)];
	}

	public PZGameGemModifierIcon GetGemModifierIconPrefab(GemModifier gemModifier)
	{
		return gemModifierIconPrefab;
	}

	public GameObject GetGemModifierInitiateFXPrefab(GemModifier gemModifier)
	{
		return gemModifierInitiateFXPrefabs[GetGemModifierIndex(gemModifier)];
	}
	/// <summary>
	/// Uses position in Enum.GetValues(GemType), not GetGemTypeIndex. The two orders can differ, so
	/// gemTypeIdleFXPrefabs follows the enum's value order.
	/// </summary>
	public GameObject GetGemModifierIdleFXPrefab(GemType gemType)
	{
		return gemTypeIdleFXPrefabs[System.Array.IndexOf(System.Enum.GetValues(typeof(GemType)), gemType)];
	}
	/// <summary>
	/// Only the upper bound is checked. A tier at or past the array's length gives null instead of
	/// throwing. The three getters below follow the same pattern.
	/// </summary>
	public Sprite GetWrestlerTileBradeSprite(WrestlerTier _tier)
	{
		int n = (int)_tier;
		if (n < RarityBlades.Length)
		{
			return RarityBlades[n];
		}
		else
		{
			return null;
		}
	}
	public Sprite GetWrestlerTileFrameSprite(WrestlerTier _tier)
	{
		int n = (int)_tier;
		if (n < RarityFrames.Length)
		{
			return RarityFrames[n];
		}
		else
		{
			return null;
		}
	}
	public Sprite GetRarityStarSprite(WrestlerTier _tier)
	{
		int n = (int)_tier;
		if (n < RarityStarSprite.Length)
		{
			return RarityStarSprite[n];
		}
		else
		{
			return null;
		}
	}
	public Sprite GetBlankRarityStarSprite(WrestlerTier _tier)
	{
		int n = (int)_tier;
		if (n < BlankRarityStarSprite.Length)
		{
			return BlankRarityStarSprite[n];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Loot and Rainbow share colour slot 6. Any gem type not listed keeps the white default.
	/// </summary>
	public Color GetGemColor(GemType gemType)
	{
		var color = Color.white;
		switch (gemType)
		{
		case GemType.Black:
			color = GemColors[0];
			break;
		case GemType.Red:
			color = GemColors[1];
			break;
		case GemType.Blue:
			color =GemColors[2];
			break;
		case GemType.Green:
			color = GemColors[3];
			break;
		case GemType.Yellow:
			color = GemColors[4];
			break;
		case GemType.Purple:
			color = GemColors[5];
			break;
		case GemType.Loot:
			color = GemColors[6];
			break;
		case GemType.Rainbow:
			color = GemColors[6];
			break;
		}

		return color;
	}

	public Sprite GetMoveCardFameSprite(GemType gemType)
	{
		var index = GetGemTypeIndex(gemType);
		return MoveCardFrames[index];
	}

	public Sprite GetWrestlerPortrait(WrestlerItem wrestler)
	{
		return GetWrestlerPortrait(wrestler.PortraitTexture);
	}

	public Sprite GetWrestlerPortrait(WrestlerData wrestler)
	{
		return GetWrestlerPortrait(wrestler.SSGroup.PortraitTexture);
	}

	/// <summary>
	/// On low-end devices the lookup uses a "low_" prefix, so "Hero" becomes "low_Hero". The result
	/// is the sprite whose name matches, skipping null entries, or null if none matches.
	/// </summary>
	public Sprite GetWrestlerPortrait(string textureName)
	{
		var srpiteName = KFFLODManager.IsLowEndDevice() ? "low_" + textureName : textureName;

		var sprite = WrestlerPortraits.Find(m => m != null && m.name == srpiteName);
		return sprite;
	}

	public Sprite GetFactionMileStoneSprite(string textureName)
	{
		var srpiteName = KFFLODManager.IsLowEndDevice() ? "low_" + textureName : textureName;

		var sprite = FactionMileStones.Find(m => m != null && m.name == srpiteName);
		return sprite;
	}

	public Sprite GetMissionTypeIcon(MissionType missionType)
	{
		return MissionTypeIcons[(int)missionType];
	}

	public Sprite GetSSEnhanceTypeIcon(EnhanceInfo.InfoType _type)
	{
		return SSEnhanceIcons[(int)_type];
	}

	/// <summary>
	/// An empty name falls back to "Arena_Default_D". The name is then prefixed with the
	/// "3D/Arena/" resource folder before being loaded into the material's texture.
	/// </summary>
	public void LoadArenaTexture(string arena_texture_name, Material mat)
	{
		string arena_background_name = string.Empty;

		if (arena_texture_name == string.Empty)
		{
			arena_texture_name = "Arena_Default_D";
		}

		arena_background_name = "3D/Arena/" + arena_texture_name;

		if (arena_background_name != string.Empty)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureResourceToRawImage(arena_background_name, mat, null, null, false, true, null, false);
		}
	}
}
