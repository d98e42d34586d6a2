using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The roster screen (frontEnd_roster_default): the player's wrestlers, either browsed or picked
/// from for a slot. The "Mode" screen info value, a MenuMode name, tells which. Each push fills
/// its grid (FullView) from the player's roster and posters.
/// </summary>
public class RosterInventoryController : UIScreen
{
	/// <summary>
	/// What the roster is opened for.
	/// </summary>
	public enum MenuMode
	{
		/// <summary>
		/// Plain browsing, when no mode is given.
		/// </summary>
		Roster,
		WrestlerSelect,
		PVP_Offensive,
		PVP_Defensive,
		PVP_DefenseSelect
	}

	/// <summary>
	/// Roster orders the player's choice is saved as.
	/// </summary>
	public enum SortType
	{
		Stardom
	}

	/// <summary>
	/// The grid of the player's wrestlers and posters the screen shows.
	/// </summary>
	public RosterFullViewController FullView;

	private MenuMode mMode = MenuMode.Roster;

	/// <summary>
	/// How many wrestlers the player's collection holds.
	/// </summary>
	public int COLLECTION_COUNT
	{
		get
		{
			PlayerInfoScript info = Singleton<PlayerInfoScript>.Instance;
			if (info == null || info.SaveData == null || info.SaveData.ResourcesData == null)
			{
				return 0;
			}
			return info.SaveData.ResourcesData.Wrestlers.Count;
		}
	}

	public MenuMode GetCurrentInventoryMode()
	{
		return mMode;
	}

	/// <summary>
	/// Reads the mode from the "Mode" value; a missing or unknown name opens the plain roster.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		mMode = MenuMode.Roster;
		string mode = info != null ? info.TryGet<string>("Mode") : null;
		if (!string.IsNullOrEmpty(mode))
		{
			try
			{
				mMode = (MenuMode)Enum.Parse(typeof(MenuMode), mode);
			}
			catch (ArgumentException)
			{
				Debug.LogWarning("RosterInventoryController: unknown mode " + mode);
			}
		}
		if (FullView != null)
		{
			FullView.MenuShowFunc();
		}
		OpenLineupPicker(info);
		return base.PushRoutine(info);
	}

	/// <summary>
	/// Opened for a PVP line-up's slot, the roster shows the wrestler picker (WrestlerSelectBanner)
	/// of the screen asking: the attack screen's (PVPOffensiveSSController, which sets both its
	/// line-ups) or the defence screen's (PVPDefensiveSSController), with the wrestler of the other
	/// slot ("ExcludeSS") blocked. A pick fills the slot and closes the picker, and the roster with it.
	/// </summary>
	private void OpenLineupPicker(ScreenInfo info)
	{
		WrestlerSelectBanner banner = WrestlerSelectBanner.GetDefaultBanner();
		if (banner == null || (mMode != MenuMode.PVP_Offensive && mMode != MenuMode.PVP_Defensive && mMode != MenuMode.PVP_DefenseSelect))
		{
			return;
		}
		WrestlerSelectBanner.SelecMode pick = mMode == MenuMode.PVP_DefenseSelect ? WrestlerSelectBanner.SelecMode.PvP_Defense : WrestlerSelectBanner.SelecMode.PvP_Offense;
		banner.Open(pick, null, CloseScreen, info.TryGet<WrestlerItem>("ExcludeSS"));
	}
}
