/*
 * Provides the lazily created WrestlerData manager for Blueprints/db_Wrestler.json. It also has
 * static helpers that pack rarity and tier into one number, unpack it, and build a localized
 * rarity label.
 */
using System;
using System.IO;
using UnityEngine;

public class WrestlerDataManager : DataManager<WrestlerData> {
		public WrestlerDataManager(string path)
		{
			FilePath = path;
			// Registers each manager whose ids WrestlerData.Populate resolves, plus
			// TokenDataManager.
			AddDependency(XPTableDataManager.Instance);
			AddDependency(AbilityDataManager.Instance);
			AddDependency(PassiveAbilityDataManager.Instance);
			AddDependency(EraAndStableDataManager.Instance);
			AddDependency(TokenDataManager.Instance);
            AddDependency(SSGroupDataManager.Instance);
		}
		
		private static WrestlerDataManager _instance;
		public static WrestlerDataManager Instance
		{
			get
			{
				if (_instance == null)
				{
					string bluePrintPath = Path.Combine("Blueprints", "db_Wrestler.json");
					_instance = new WrestlerDataManager(bluePrintPath);
				}
				return _instance;
			}
		}

		public static int TierRarityToInt(int rarity, WrestlerTier tier)
		{
			int tierCount	= Enum.GetNames(typeof(WrestlerTier)).Length;
			// Tier values are taken to run from 0 to tierCount-1. E.g. with 3 names, rarity 4 and
			// tier value 2 give 3*3+2 = 11, and TierRarityFromInt(11) returns tier 2 and rarity 4.
			return (rarity - 1) * tierCount + (int)tier;
		}

		public static void TierRarityFromInt(int value, out int rarity, out WrestlerTier tier)
		{
			int tierCount	= Enum.GetNames(typeof(WrestlerTier)).Length;
			tier			= (WrestlerTier)(value % tierCount);
			rarity			= (value / tierCount) + 1;
		}

		public static string TierRarityToString(int rarity, WrestlerTier tier)
		{
			string result	= string.Empty;
			switch (tier)
			{
				case WrestlerTier.Bronze:	result = LORNETIALocalization.Get("!!RARITY_BRONZE"); break;
				case WrestlerTier.Silver:	result = LORNETIALocalization.Get("!!RARITY_SILVER"); break;
				case WrestlerTier.Gold:		result = LORNETIALocalization.Get("!!RARITY_GOLD"); break;
			}
			// A tier with no case leaves the string empty, so the result is empty.
			result = result.Replace("<rarity>", rarity.ToString());
			return result;
		}

	}
