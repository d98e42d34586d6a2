/*
 * Holds one wrestler's static definition, built from a table row whose cells are keyed by short
 * codes such as b0 or e8 and turned into typed fields by Populate. FromXml gathers an XML row's
 * attributes into a dictionary and passes it to Populate. Populate calls Init first, then parses
 * each known cell, resolving ids into objects through the other data managers' Instance lookups.
 * Stat bounds, growth factor and rarity are kept as ObscuredInt or ObscuredFloat and exposed as
 * plain numbers. Names, prefabs, textures, intro settings and asset bundle loading all come from
 * the SSGroupData chosen by the e8 cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class WrestlerData : ILoadableData
{
	public const int				ABILITIES_PER_WRESTLER		= 5;
	public const int				BADGES_PER_WRESTLER			= 5;
	/// <summary>
	/// Sizes the innate card and unlock level arrays, matching the ten cells c0 to c9 and d0 to d9
	/// that Populate reads.
	/// </summary>
	public const int				INNATE_PER_WRESTLER			= 10;
	public const int				MAX_CARD_TO_LEARN			= 5;
	public const int				MAX_LOADOUT					= 5;
	/// <summary>
	/// Sizes _Stables; Populate fills its six slots from cells a1 to a5 and a8.
	/// </summary>
	public const int				MAX_STABLE_COUNT			= 6;
	public const int				MAX_TOKEN_FOR_EVO_COUNT		= 5;

	private string					_ID;
	public  string					ID							{ get { return _ID; } }
	public  string					Name						{ get { return _SSGroup.Name; } }
	public  string					Title						{ get { return _SSGroup.Title; } }

	private ObscuredInt             _MinHP;
	public	int						MinHP						{ get { return (int)_MinHP; } }

	private ObscuredInt				_MaxHP;
	public 	int						MaxHP						{ get { return (int)_MaxHP; } }

	private ObscuredInt				_MinATK;
	public 	int						MinATK						{ get { return (int)_MinATK; } }

	private ObscuredInt				_MaxATK;
	public 	int						MaxATK						{ get { return (int)_MaxATK; } }

	private ObscuredInt				_MinRCV						= 0;
	public 	int						MinRCV						{ get { return (int)_MinRCV; } }

	private ObscuredInt				_MaxRCV						= 0;
	public 	int						MaxRCV						{ get { return (int)_MaxRCV; } }

	private ObscuredInt				_MinLCK						= 0;
	public 	int						MinLCK						{ get { return (int)_MinLCK; } }

	private ObscuredInt				_MaxLCK						= 0;
	public 	int						MaxLCK						{ get { return (int)_MaxLCK; } }

	private ObscuredInt				_MinPWR;
	public 	int						MinPWR						{ get { return (int)_MinPWR; } }

	private ObscuredInt				_MaxPWR;
	public 	int						MaxPWR						{ get { return (int)_MaxPWR; } }

	private ObscuredInt				_MinAGI;
	public 	int						MinAGI						{ get { return (int)_MinAGI; } }

	private ObscuredInt				_MaxAGI;
	public 	int						MaxAGI						{ get { return (int)_MaxAGI; } }

	private ObscuredInt				_MinTEC;
	public 	int						MinTEC						{ get { return (int)_MinTEC; } }

	private ObscuredInt				_MaxTEC;
	public 	int						MaxTEC						{ get { return (int)_MaxTEC; } }

	private ObscuredInt				_MinRES;
	public 	int						MinRES						{ get { return (int)_MinRES; } }

	private ObscuredInt				_MaxRES;
	public 	int						MaxRES						{ get { return (int)_MaxRES; } }

	private ObscuredInt				_MinCHT;
	public 	int						MinCHT						{ get { return (int)_MinCHT; } }

	private ObscuredInt				_MaxCHT;
	public 	int						MaxCHT						{ get { return (int)_MaxCHT; } }

	/// <summary>
	/// MaxLevel and MaxLevelAfterEvo both return this field, so both read 2 unless the row has an
	/// a7 cell.
	/// </summary>
	private int						_MaxLevelAfterEvo			= 2;
	public	int						MaxLevel					{ get { return _MaxLevelAfterEvo; } }

	private ObscuredFloat			_GrowthFactor;
	public	float					GrowthFactor				{ get { return (float)_GrowthFactor; } }

	/// <summary>
	/// Stays 1 unless the row has an a0 cell; it is combined with Tier in TierRarityToInt and
	/// TierRarityToString.
	/// </summary>
	private ObscuredInt				_Rarity						= 1;
	public  int						Rarity						{ get { return (int)_Rarity; } }

	/// <summary>
	/// The e5 cell writes both this and _MaxRarityAfterEvo from the same text, so they match once
	/// e5 is read; without e5 this one is 1 and _MaxRarityAfterEvo is 5.
	/// </summary>
	private ObscuredInt 			_EvoMaxRarity				= 1;
	public  int						EvoMaxRarity				{ get { return (int)_EvoMaxRarity; } }

	/// <summary>
	/// Builds a path of the form group/prefab/prefab, e.g. WrestlerGroup "G" and Prefab "P" give
	/// "G/P/P"; EntrancePrefab keeps the same folder and puts the entrance prefab name last.
	/// </summary>
	public  string					Prefab						{ get { return _SSGroup.WrestlerGroup + "/" +  _SSGroup.Prefab + "/" + _SSGroup.Prefab; } }
	public  string					RawPrefab					{ get { return _SSGroup.Prefab; } }
	public  string					EntrancePrefab				{ get { return _SSGroup.WrestlerGroup + "/" +  _SSGroup.Prefab + "/" + _SSGroup.EntrancePrefab; } }

	public  string					PortraitTexture				{ get { return _SSGroup.PortraitTexture; } }
	public  string					PortraitTextureBig			{ get { return _SSGroup.PortraitTextureBig; } }
	public  string					LogoTexture					{ get { return _SSGroup.LogoTexture; } }

	/// <summary>
	/// The shape of each of the five badge slots (1-based), -1 where the wrestler has no slot; read
	/// from the row's BadgeSlotShapes cell, e.g. "1,2,3,-1,-1".
	/// </summary>
	public  int[]					BadgeSlotShapes				= new int[] { -1, -1, -1, -1, -1 };

	private XPTableData				_XpTable;
	public  XPTableData XpTable
	{
		get { return _XpTable; }
	}

    // info about the 6 stables for this wrestler
	private EraAndStableData[]			_Stables					= new EraAndStableData[MAX_STABLE_COUNT];
	public EraAndStableData[] Stables
	{
		get { return _Stables; }
	}

	public int MaxLevelAfterEvo
	{
		get { return _MaxLevelAfterEvo; }
	}

	public BodyGroup Group
	{
		get { return _SSGroup.BodyGroup; }
	}

	public string WrestlerGroup
	{
		get { return _SSGroup.WrestlerGroup; }
	}

	public float   SizeScale
	{
		get { return _SSGroup.SizeScale; }
	}

	private int						_BuyCost					= 1;
	public	int						BuyCost						{ get { return _BuyCost; } }

	/// <summary>
	/// Stays 3 unless the row has b15; a b15 that does not parse gives 0 through GetIntValue.
	/// </summary>
	private	int						_AbilitySlot				= 3;
	public int						AbilitySlot				{ get { return _AbilitySlot; } }

	/// <summary>
	/// Set only after the cell loop, from an a9 cell of the form currency:cost; without a usable a9
	/// the currency is null and the cost 0.
	/// </summary>
	public CurrencyData				ContractBreakCurrency		{ get; private set; }
	public int						ContractBreakCost			{ get; private set; }

	private AbilityData[]			_InnateCards				= new AbilityData[INNATE_PER_WRESTLER];
	/// <summary>
	/// Returns a read-only wrapper over the internal array, so callers see the slots but cannot
	/// assign them; a slot whose c cell is missing is null.
	/// </summary>
	public IList<AbilityData>		InnateCards					
	{
		get { return Array.AsReadOnly(_InnateCards); }
	}

	/// <summary>
	/// Init sets every entry to 1 before parsing, so a card slot without a d cell unlocks at level
	/// 1.
	/// </summary>
	private int[]					_InnateCardUnlockLevels		= new int[INNATE_PER_WRESTLER];
	public IList<int>				InnateCardUnlockLevels
	{
		get { return Array.AsReadOnly(_InnateCardUnlockLevels); }
	}

	public AbilityData				PassiveAbility				{ get; private set; }
	public int						PassiveAbilityUnlockLevel	{ get; private set; }

	/// <summary>
	/// Filled from e2, with the maximum below filled from e3; each stays 1 when its cell is absent.
	/// </summary>
	private int						_MinTalentScoreStats		= 1;
	public int						MinTalentScoreStats			{	get { return _MinTalentScoreStats; }	}

	private int						_MaxTalentScoreStats		= 1;
	public int						MaxTalentScoreStats			{	get { return _MaxTalentScoreStats;}		}

	public string					IntroP1Trigger				{ get { return _SSGroup.IntroP1Trigger; } }
	public string					IntroP2Trigger				{ get { return _SSGroup.IntroP2Trigger; } }

	/// <summary>
	/// Filled from e4; 0 when the cell is absent or does not parse.
	/// </summary>
	private float					_HpRecoveryRate				= 0.0f;

	public float					HpRecoveryRate	{
		get { return _HpRecoveryRate; }
	}

	private int						_MaxRarityAfterEvo			= 5;
	public float MaxRarityAfterEvo
	{
		get { return _MaxRarityAfterEvo; }
	}

	public string					Bio							{ get { return _SSGroup.Bio; } }

	private int						_WrestlerSellValue;
	public 	int						SellValue					{ get { return _WrestlerSellValue; } }

	/// <summary>
	/// Raw e6 text, stored without parsing.
	/// </summary>
	private string					_EvoParameter;
	public 	string					EvoParameter				{ get { return _EvoParameter; } }

	public string					IntroProp					{ get { return _SSGroup.IntroProp; } }
	public string					IntroFX						{ get { return _SSGroup.IntroFX; } }
	public string					IntroLights					{ get { return _SSGroup.IntroLights; } }

	/// <summary>
	/// Raw e8 value, kept even when empty; _SSGroup is looked up only for a non-empty id.
	/// </summary>
	private string					_SSGroupID;
	public string					GroupID						
	{
		get { return _SSGroupID; }
	}

	/// <summary>
	/// Parsed from e9 by enum name; holds the enum's default value when the row has no e9.
	/// </summary>
	private WrestlerTier			_Tier;
	public WrestlerTier				Tier						{ get { return _Tier; } }

	public string					IntroWrestlerAnimator		{ get { return _SSGroup.IntroWrestlerAnimator; } }

    /// <summary>
    /// Each property and method that reads _SSGroup needs it to have been set by a non-empty e8
    /// cell.
    /// </summary>
    private SSGroupData				_SSGroup;
    public SSGroupData SSGroup {
        get { return _SSGroup; }
    }

	public AssetBundle				characterAssetBundle 	{ get { return _SSGroup.characterAssetBundle; } }

	public AssetBundle				rosterAssetBundle		{ get { return _SSGroup.rosterAssetBundle; } }

	/// <summary>
	/// Builds a wrestler from an XML table row: its attributes are the row's cells.
	/// </summary>
	public static WrestlerData FromXml(XmlReader reader)
	{
		// Collects each attribute name and value as strings; XML allows no duplicate attribute
		// names on one element, so no key is overwritten.
		Dictionary<string, object> dict = new Dictionary<string, object>();
		foreach (System.Xml.XmlAttribute attribute in reader.reader.Attributes)
		{
			dict[attribute.Name] = attribute.Value;
		}
		WrestlerData data = new WrestlerData();
		data.Populate(dict);
		return data;
	}

	/// <summary>
	/// Keys with no case fall to the default and are ignored. Numeric cells go through GetIntValue
	/// or GetFloatValue, so bad numbers become 0 instead of throwing, whereas e9 and the a9 cost
	/// use Parse and can throw.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		// Init runs first so the unlock levels start at 1 before the d cells and e1 overwrite
		// them. No other field is reset, so a second Populate on the same object keeps values for
		// any cells the new row lacks.
		Init();

		// Iteration order does not matter: each case writes only its own field, and a9 is handled
		// after the loop.
		foreach (KeyValuePair<string, object> pair in dict)
		{
			switch (pair.Key)
			{
				case "ID":				_ID						= (string)pair.Value;  break;
				// b0 to b13 are min/max pairs, with each minimum on an even key and its maximum on
				// the next odd key: HP, ATK, PWR, AGI, TEC, RES, CHT.
				case "b0":				_MinHP					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b1":				_MaxHP					= (ObscuredInt)GetIntValue((string)pair.Value); break;

				case "b2":				_MinATK					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b3":				_MaxATK					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				
				case "b4":				_MinPWR					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b5":				_MaxPWR					= (ObscuredInt)GetIntValue((string)pair.Value); break;

				case "b6":				_MinAGI					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b7":				_MaxAGI					= (ObscuredInt)GetIntValue((string)pair.Value); break;

				case "b8":				_MinTEC					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b9":				_MaxTEC					= (ObscuredInt)GetIntValue((string)pair.Value); break;

				case "b10":				_MinRES					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b11":				_MaxRES					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				
				case "b12":				_MinCHT					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "b13":				_MaxCHT					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				
				case "b14":				_GrowthFactor			= (ObscuredFloat)GetFloatValue((string)pair.Value); break;
				case "a0":				_Rarity					= (ObscuredInt)GetIntValue((string)pair.Value); break;
				// Looks up the XP table whose id is the a6 cell.
				case "a6":				_XpTable 				= XPTableDataManager.Instance.GetData((string)pair.Value, false); break;
				case "b15":				_AbilitySlot 			= GetIntValue((string)pair.Value); break;

				// Looks up the passive ability whose id is the e0 cell; e1 gives its unlock level.
				case "e0":				PassiveAbility 			= PassiveAbilityDataManager.Instance.GetData((string)pair.Value, true); break;
				case "e1":				PassiveAbilityUnlockLevel = GetIntValue((string)pair.Value); break;
				case "a7":				_MaxLevelAfterEvo = GetIntValue((string)pair.Value); break;

				case "e2":				_MinTalentScoreStats = GetIntValue((string)pair.Value); break;
				case "e3":				_MaxTalentScoreStats = GetIntValue((string)pair.Value); break;
										
				case "e4":				_HpRecoveryRate				= GetFloatValue((string)pair.Value); break;
				case "e5":				_MaxRarityAfterEvo			= GetIntValue((string)pair.Value); 
										_EvoMaxRarity				= (ObscuredInt)GetIntValue((string)pair.Value); break;
				case "e7":				_WrestlerSellValue			= GetIntValue((string)pair.Value); break;
				case "e6":				_EvoParameter				= (string)pair.Value; break;
				case "e8":				_SSGroupID					= (string)pair.Value;
										if (!string.IsNullOrEmpty(_SSGroupID))
										{
											// An empty e8 skips the lookup, leaving _SSGroup as it
											// was, which is null for a new object.
											_SSGroup					= SSGroupDataManager.Instance.GetData(_SSGroupID, false);
										}  break;
				
				// Enum.Parse matches names case-sensitively and throws ArgumentException for text
				// that names no WrestlerTier member.
				case "e9":				_Tier						= (WrestlerTier)Enum.Parse(typeof(WrestlerTier), (string)pair.Value); break;

				// a1 to a5 fill stable slots 0 to 4 and a8 fills slot 5; a slot with no cell stays
				// null.
				case "a1":				_Stables[0]					= EraAndStableDataManager.Instance.GetData((string)pair.Value, true); break;
				case "a2":				_Stables[1]					= EraAndStableDataManager.Instance.GetData((string)pair.Value, true); break;
				case "a3":				_Stables[2]					= EraAndStableDataManager.Instance.GetData((string)pair.Value, true); break;
				case "a4":				_Stables[3]					= EraAndStableDataManager.Instance.GetData((string)pair.Value, true); break;
				case "a5":				_Stables[4]					= EraAndStableDataManager.Instance.GetData((string)pair.Value, true); break;
				case "a8":				_Stables[5]					= EraAndStableDataManager.Instance.GetData((string)pair.Value, true); break;
			
				// c0 to c9 fill innate card slots 0 to 9; slot 0 also decides GetWrestlerClass.
				case "c0":				_InnateCards[0]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c1":				_InnateCards[1]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c2":				_InnateCards[2]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c3":				_InnateCards[3]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c4":				_InnateCards[4]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c5":				_InnateCards[5]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c6":				_InnateCards[6]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c7":				_InnateCards[7]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c8":				_InnateCards[8]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;
				case "c9":				_InnateCards[9]				= AbilityDataManager.Instance.GetData((string)pair.Value, false); break;

				case "d0":				_InnateCardUnlockLevels[0]	= GetIntValue((string)pair.Value); break;
				case "d1":				_InnateCardUnlockLevels[1]	= GetIntValue((string)pair.Value); break;
				case "d2":				_InnateCardUnlockLevels[2]	= GetIntValue((string)pair.Value); break;
				case "d3":				_InnateCardUnlockLevels[3]	= GetIntValue((string)pair.Value); break;
				case "d4":				_InnateCardUnlockLevels[4]	= GetIntValue((string)pair.Value); break;
				case "d5":				_InnateCardUnlockLevels[5]	= GetIntValue((string)pair.Value); break;
				case "d6":				_InnateCardUnlockLevels[6]	= GetIntValue((string)pair.Value); break;
				case "d7":				_InnateCardUnlockLevels[7]	= GetIntValue((string)pair.Value); break;
				case "d8":				_InnateCardUnlockLevels[8]	= GetIntValue((string)pair.Value); break;
				case "d9":				_InnateCardUnlockLevels[9]	= GetIntValue((string)pair.Value); break;

				
				// E.g. "2, 4" gives {2, 4, -1, -1, -1} once each entry is trimmed; entries past
				// the fifth are dropped and a non-numeric entry becomes 0.
				case "BadgeSlotShapes":	string[] shapes			= ((string)pair.Value).Split(',');
										for (int i = 0; i < BadgeSlotShapes.Length; i++) BadgeSlotShapes[i] = i < shapes.Length ? GetIntValue(shapes[i].Trim()) : -1;
										break;

				default:            break;
			}
		}

		// e.g. "x:250" looks up currency x and sets the cost to 250; any other number of
		// colon-separated parts leaves both unset, and a cost that is not an integer makes
		// int.Parse throw.
		if (dict.ContainsKey("a9"))
		{
			string currencyInfo			= dict["a9"] as string;
			string[] splittedData		= currencyInfo.Split(':');
			if (splittedData.Length == 2)
			{
				ContractBreakCurrency	= CurrencyDataManager.Instance.GetData(splittedData[0], true);
				ContractBreakCost		= int.Parse(splittedData[1]);
			}

        }
	}
	/// <summary>
	/// The class is the CType of the first innate card, the one set by cell c0.
	/// </summary>
	public GemType GetWrestlerClass()
	{
		if ( _InnateCards == null ) return GemType.None;
		if ( _InnateCards.Length <= 0 ) return GemType.None;
		AbilityData card = _InnateCards[0];
		return card.CType;
	}
	
		/// <summary>
		/// Maps each gem colour to the upper bound of one stat; any other GemType, including None,
		/// yields 0.
		/// </summary>
		public int GetMaxStatForGemType(GemType gt) {
			switch(gt){
			case GemType.Black:
				return MaxATK;
			case GemType.Red:
				return MaxPWR;
			case GemType.Blue:
				return MaxAGI;
			case GemType.Green:
				return MaxTEC;
			case GemType.Yellow:
				return MaxRES;
			case GemType.Purple:
				return MaxCHT;
			}
			return 0;
		}
	
		private void Init()
		{
			// init default
			for (int i = 0; i < _InnateCardUnlockLevels.Length; i++)
			{
				_InnateCardUnlockLevels[i] = 1;
			}
			PassiveAbilityUnlockLevel = 1;
		}

		/// <summary>
		/// Int32.TryParse sets 0 on failure, so null, empty, non-numeric or out-of-range text
		/// returns 0.
		/// </summary>
		public int GetIntValue(string str)
		{
			int result = 0;
			Int32.TryParse(str, out result);
			return result;
		}
	
		/// <summary>
		/// float.TryParse uses the current culture here, so the decimal separator read depends on
		/// the device; failure returns 0.
		/// </summary>
		public float GetFloatValue(string str)
		{
			float result = 0.0f;
			float.TryParse(str, out result);
			return result;
		}

		/// <summary>
		/// These asset bundle methods all forward to the SSGroupData; the coroutine versions pass
		/// null for the first two arguments and either the given visual id or an empty string.
		/// </summary>
		public string GetCharacterAssetBundleName(string visualId = "")
		{
			return _SSGroup.GetCharacterAssetBundleName(visualId);
		}

		public AssetBundle LoadCharacterAssetBundle() 
		{
			return _SSGroup.LoadCharacterAssetBundle();
		}

		public IEnumerator LoadCharacterAssetBundleCoroutine(string visualId = "")
		{
			return _SSGroup.LoadCharacterAssetBundleCoroutine(null, null, visualId);
		}

		public void UnloadCharacterAssetBundle() 
		{
			_SSGroup.UnloadCharacterAssetBundle();
		}

		public IEnumerator LoadRosterAssetBundleCoroutine()
		{
			return _SSGroup.LoadRosterAssetBundleCoroutine(null, null, string.Empty);
		}

		public void UnloadRosterAssetBundle()
		{
			_SSGroup.UnloadRosterAssetBundle();
		}

		public IEnumerator LoadSSTextureAssetBundleCoroutine(string visualId)
		{
			return _SSGroup.LoadSSTextureAssetBundleCoroutine(null, null, visualId);
		}

		public void UnloadSSTextureAssetBundle() 
		{
			_SSGroup.UnloadSSTextureAssetBundle();
		}

		/// <summary>
		/// Packs rarity and tier into one number through WrestlerDataManager, which holds the
		/// formula.
		/// </summary>
		public int TierRarityToInt()
		{
			return WrestlerDataManager.TierRarityToInt((int)_Rarity, _Tier);
		}

		public string TierRarityToString()
		{
			return WrestlerDataManager.TierRarityToString((int)_Rarity, _Tier);
		}

	}
