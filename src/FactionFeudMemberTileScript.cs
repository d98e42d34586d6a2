/*
 * Fills one row of a faction feud member list, either from a live member record or from a
 * leaderboard entry. It writes each UI field only when that field is assigned. Populate stores the
 * member and its ID, fills the text fields, and switches between the war score and feud score icon
 * and label pairs based on the feud manager's state. PopulateLeaderboard sets the row index and
 * shows a flag when the entry's name matches the local player's name. onClickMember hands the
 * stored member to the fight card screen, and RedrawFactionFeudData repopulates with no score
 * override.
 */
using UnityEngine;
using UnityEngine.UI;


public class FactionFeudMemberTileScript : MonoBehaviour
{
	[Header("Data")]

	public Text Val_ListNum;
	public Text Val_Rank;
	public Text Val_Level;
	public Text Val_MemberName;
	public Text Val_MemberRole;
	public Text Val_MemberLevel;
	public Text Val_TalentScore;
	public Text Val_LastOnline;
	public Text Val_CostToJoin;
	public Text Val_ClaimedBy;
	public Text Val_Superstars;
	public Image WarScoreIcon;
	public Image FeudWarScoreIcon;
	public Text Val_WarScore;
	public Text Val_FeudWarScore;

	public GameObject MyFlag;

	[Header("Ready / Non Ready")]

	public GameObject TalentRoot;
	public GameObject NoTalentRoot;
	public GameObject ReadyRoot;
	public GameObject NotReadyRoot;

	[Header("Available / Unavailable")]
	public GameObject AvailableRoot;
	public GameObject UnavailableRoot;

	/// <summary>
	/// Set by Populate and passed to the fight card screen by onClickMember; PopulateLeaderboard
	/// leaves it unchanged.
	/// </summary>
	public FactionFeudMember Entry;
	public string memberID;

	bool mIsMyself;
	/// <summary>
	/// Zero-based row position; the shown number is index + 1, so 4 displays "5". Populate reads it
	/// but never sets it, so callers assign it before populating.
	/// </summary>
	public int index;

	/// <summary>
	/// A warScoreOverride of -1 shows entry.warScore; any other value, including 0, is shown in its
	/// place.
	/// </summary>
	public void Populate(FactionFeudMember entry, int warScoreOverride = -1)
	{
		Entry = entry;
		memberID = entry.ID;

		// assign data fields
		if (Val_Rank)
		{
			Val_Rank.text = entry.GetRank().ToString();
		}

		if (Val_Level)
		{
			Val_Level.text = entry.GetLevel().ToString();
		}

		if (Val_MemberName)
		{
			Val_MemberName.text = (string.IsNullOrEmpty(entry.name) ? string.Empty : entry.name);
		}

		if (Val_MemberRole)
		{
			// Blank when GetRole returns null or empty; otherwise the localized text comes from
			// data.Role rather than from GetRole's result.
			Val_MemberRole.text = (string.IsNullOrEmpty(entry.GetRole()) ? string.Empty : AllianceUserData.LoadLocalizedRole(entry.data.Role));
		}

		if (Val_MemberLevel)
		{
			// The emptiness test uses GetLevel, but the text shown is data.PlayerLevel.
			Val_MemberLevel.text = (entry.GetLevel() == 0 ? string.Empty : entry.data.PlayerLevel.ToString());
		}

		if (Val_TalentScore)
		{
			Val_TalentScore.text = entry.totalTalent.ToString();
		}

		if (Val_LastOnline)
		{
			Val_LastOnline.text = entry.GetLastOnline();
		}

		if (Val_Superstars) {
			Val_Superstars.text = LORNETIALocalization.Get("!!SUPERSTARS") + ": " + entry.GetUninjuredWrestlerCount().ToString() + " / " + entry.GetTotalWrestlerCount().ToString();
		}

		// In Brawling the war score icon and label are shown and the feud score pair hidden; in
		// every other state the reverse holds.
		if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Brawling)
		{
			// The Feud Score Icon should be hidden...
			if(FeudWarScoreIcon != null)
			{
				FeudWarScoreIcon.gameObject.SetActive(false);
			}

			// ... and the War Score Icon should be shown.
			if(WarScoreIcon != null)
			{
				WarScoreIcon.gameObject.SetActive(true);
			}

			// The Feud Score Label should be hidden...
			if(Val_FeudWarScore != null)
			{
				Val_FeudWarScore.gameObject.SetActive(false);
			}

			// ... and the War Score Label should be shown.
			if(Val_WarScore != null)
			{
				Val_WarScore.gameObject.SetActive(true);
			}

			// now put the values into the appropriate (now showing) fields
			if (Val_WarScore)
			{
				if (warScoreOverride == -1)
				{
					Val_WarScore.text = entry.warScore.ToString();
				}
				else
				{
					Val_WarScore.text = warScoreOverride.ToString();
				}
			}
		}
		else
		{
			// The Feud Score Icon should be shown...
			if(FeudWarScoreIcon != null)
			{
				FeudWarScoreIcon.gameObject.SetActive(true);
			}

			// ... and the War Score Icon should be hidden.
			if(WarScoreIcon != null)
			{
				WarScoreIcon.gameObject.SetActive(false);
			}

			// The Feud Score Label should be shown...
			if(Val_FeudWarScore != null)
			{
				Val_FeudWarScore.gameObject.SetActive(true);
			}

			// ... and the War Score Label should be hidden.
			if(Val_WarScore != null)
			{
				Val_WarScore.gameObject.SetActive(false);
			}

			// now put the values into the appropriate (now showing) fields
			if (Val_FeudWarScore)
			{
				if (warScoreOverride == -1)
				{
					Val_FeudWarScore.text = entry.warScore.ToString();
				}
				else
				{
					Val_FeudWarScore.text = warScoreOverride.ToString();
				}
			}

		}

		// now put the values into the remaining fields
		if (Val_WarScore)
		{
			if (warScoreOverride == -1)
			{
				Val_WarScore.text = entry.warScore.ToString();
			}
			else
			{
				Val_WarScore.text = warScoreOverride.ToString();
			}
		}

		if (Val_ListNum != null) 
		{
			Val_ListNum.text = (index + 1).ToString ();
		}

		

    }

	/// <summary>
	/// newIndex defaults to 0, so omitting it numbers the row 1.
	/// </summary>
	public void PopulateLeaderboard(FactionFeudLeaderboardMemberEntryData entry, int newIndex = 0)
	{
		// assign data fields
		index = newIndex;

		if (Val_Rank)
		{
			Val_Rank.text = entry.rank.ToString();
		}

		if (Val_MemberName)
		{
			Val_MemberName.text = entry.name;
		}

		if (Val_MemberRole)
		{
			Val_MemberRole.text = AllianceUserData.LoadLocalizedRole(entry.role);
		}

		if (Val_MemberLevel)
		{
			Val_MemberLevel.text = entry.level.ToString();
		}

		if (Val_WarScore)
		{
			Val_WarScore.text = entry.score.ToString();
		}

		if (Val_ListNum != null) 
		{
			Val_ListNum.text = (index + 1).ToString ();
		}

		if(MyFlag != null)
		{
			// Cleared before the check so a flag from an earlier call does not stay on when the
			// name no longer matches.
			MyFlag.SetActive(false);

			// Matched by display name against the saved player data, not by member ID.
			if (entry.name == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name)
			{
				MyFlag.SetActive(true);
			}
		}
	}

	public void onClickMember()
	{
		// Does nothing unless both a current feud and an opponent matchup are set.
		if ((Singleton<FactionFeudManager>.Instance.curFactionFeud != null) && ((Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)))
		{
			UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
			info.Add("FactionFeud", Singleton<FactionFeudManager>.Instance.curFactionFeud);
			info.Add("FactionFeudMember", Entry);
			info.Add("FactionFeudMemberAllianceName", Singleton<FactionFeudManager>.Instance.curOpponentMatchup.name);
			// The member is always marked as an opponent here, whichever list the tile belongs to.
			info.Add("IsOpponentFactionFeudMember", true);
			Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_fightcard", info);
		}
	}

    public void RedrawFactionFeudData(FactionFeudMember entry)
    {
        // No override is passed, so the score shown is entry.warScore.
        Populate(entry);
    }
}
