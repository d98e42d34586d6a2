using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame
{
	public partial class TeamInfo
	{
		/// <summary>
		/// One consumable the team can use this match: which one, how many uses remain, and the
		/// ability it fires.
		/// </summary>
		public class ConsumableInfo
		{
			public string consumableId;

			/// <summary>
			/// Uses left in this match (the smaller of the per-type limit and the inventory count
			/// when the match was set up).
			/// </summary>
			public ObscuredInt count;

			public AbilityState abilityState;

			public ConsumableInfo(string consumableId, int count, AbilityState abilityState)
			{
				this.consumableId = consumableId;
				this.count = count;
				this.abilityState = abilityState;
			}
		}

		/// <summary>
		/// The team's wrestlers; Setup assigns the user or opponent side.
		/// </summary>
		public PlayerState[] players;

		/// <summary>
		/// The team's consumables in slot order; SetupConsumables fills only team 0's.
		/// </summary>
		public List<ConsumableInfo> Consumables = new List<ConsumableInfo>();

		/// <summary>
		/// Loot gems the team destroyed; it decides the loot earned.
		/// </summary>
		public ObscuredInt lootGemCount;

		/// <summary>
		/// Loot gems whose fly effect has reached the counter, which the loot icons show.
		/// </summary>
		public ObscuredInt displayedLootGemCount;

		/// <summary>
		/// Loot gems cleared on the board so far, used to pick the next loot icon target.
		/// </summary>
		public ObscuredInt destroyedLootGemCount;

		/// <summary>
		/// Gems the team matched, counting each gem's multiplier.
		/// </summary>
		public ObscuredInt gemCount;

		public ObscuredInt fourMatchCount;

		public ObscuredInt fiveMatchCount;

		public ObscuredInt resurrectCount;

		/// <summary>
		/// Times a wrestler of the team kicked out of a pin.
		/// </summary>
		public ObscuredInt pinnedKickoutCount;

		/// <summary>
		/// A team with no names and no wins; Setup gives it its players.
		/// </summary>
		public TeamInfo()
		{
		}

		/// <summary>
		/// The consumable in that slot, or null when the slot is past the team's list.
		/// </summary>
		public ConsumableInfo GetConsumableInfo(int slot)
		{
			if (slot < 0 || slot >= Consumables.Count)
			{
				return null;
			}
			return Consumables[slot];
		}

		/// <summary>
		/// Takes uses off the consumable in that slot, never below zero. A slot past the list is
		/// ignored.
		/// </summary>
		public void ReduceConsumableCount(int slot, int amount)
		{
			ConsumableInfo info = GetConsumableInfo(slot);
			if (info == null)
			{
				return;
			}
			int remaining = (int)info.count - amount;
			info.count = (remaining < 0) ? 0 : remaining;
		}
	}
}
