using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// The member list of the faction details screen: one FactionMemberTileData row per member whose
/// data is known, highest role first and, within a role, strongest first.
/// </summary>
public class FactionRosterController : MonoBehaviour
{
	public MultiViewScrollerController memberScroller;

	/// <summary>
	/// The scroller's object (its padding is changed by the details screen).
	/// </summary>
	public RectTransform memberListRootObject;

	private List<FactionMemberTileData> mRows = new List<FactionMemberTileData>();

	/// <summary>
	/// Lists the alliance's members again.
	/// </summary>
	public void refreshRosterList(AllianceData allianceData)
	{
		ClearRows();
		if (allianceData == null)
		{
			ShowRows(false);
			return;
		}
		string playerId = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
		foreach (string memberId in allianceData.MemberIds)
		{
			AllianceUserData userData = Singleton<AllianceManager>.Instance.GetAllianceUserData(memberId);
			if (userData == null)
			{
				continue;
			}
			FactionMemberTileData row = new FactionMemberTileData();
			row.UserData = userData;
			row.rosterController = this;
			row.myEntry = memberId == playerId;
			row.DataPopulateCallback = PopulateMemberTile;
			row.onClick = OpenMemberProfile;
			mRows.Add(row);
		}
		ShowRows(false);
	}

	/// <summary>
	/// Takes these members' data anew (after a change of roles, say) and redraws the list where it
	/// is.
	/// </summary>
	public void UpdateMemberTileInfo(List<string> memberIds)
	{
		if (memberIds == null)
		{
			return;
		}
		foreach (FactionMemberTileData row in mRows)
		{
			if (row.UserData != null && memberIds.Contains(row.UserData.Id))
			{
				AllianceUserData userData = Singleton<AllianceManager>.Instance.GetAllianceUserData(row.UserData.Id);
				if (userData != null)
				{
					row.UserData = userData;
				}
			}
		}
		ShowRows(true);
	}

	private void OnDestroy()
	{
		ClearRows();
	}

	private void ShowRows(bool keepPosition)
	{
		mRows.Sort(CompareMembers);
		if (memberScroller != null)
		{
			memberScroller.SetData(mRows.ToArray());
			memberScroller.Reset(keepPosition);
		}
	}

	private void ClearRows()
	{
		foreach (FactionMemberTileData row in mRows)
		{
			row.DataPopulateCallback -= PopulateMemberTile;
		}
		mRows.Clear();
	}

	/// <summary>
	/// A member tile's click opens the member's profile in the faction listed.
	/// </summary>
	private void OpenMemberProfile(FactionMemberTileData row)
	{
		FactionDetailsController details = GetComponentInParent<FactionDetailsController>();
		FactionPlayerProfileController.OpenPlayerProfile(row.UserData.Id, details != null ? details.Alliance : null, false);
	}

	private void PopulateMemberTile(EnhancedScrollerCellView cellView, ScrollerDataBase data, GameObject go)
	{
		FactionMemberTileController tile = go.GetComponent<FactionMemberTileController>();
		if (tile != null)
		{
			tile.Populate(data as FactionMemberTileData);
		}
	}

	/// <summary>
	/// Higher role rank first, then more power, then name.
	/// </summary>
	private static int CompareMembers(FactionMemberTileData a, FactionMemberTileData b)
	{
		int rankA = AllianceUserData.RoleToRank(a.UserData.Role);
		int rankB = AllianceUserData.RoleToRank(b.UserData.Role);
		if (rankA != rankB)
		{
			return rankB.CompareTo(rankA);
		}
		if (a.UserData.PlayerPower != b.UserData.PlayerPower)
		{
			return b.UserData.PlayerPower.CompareTo(a.UserData.PlayerPower);
		}
		return string.CompareOrdinal(a.UserData.Name, b.UserData.Name);
	}
}
