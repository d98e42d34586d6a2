using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tile of one alliance roster row: a member (name, rank name, last time online) or a player
/// asking to join. A member ranked below the player gets the admin button, which opens the panel
/// to promote, demote or remove them through the roster.
/// </summary>
public class AllianceMemberTileController : MonoBehaviour
{
	public LORNETIAText nameText;
	public LORNETIAText rankText;
	public LORNETIAText lastOnlineText;

	/// <summary>
	/// Opens the admin panel; shown only for members the player outranks.
	/// </summary>
	public Button adminButton;

	/// <summary>
	/// The promote, demote and remove buttons.
	/// </summary>
	public GameObject adminPanel;

	/// <summary>
	/// Shown on the row of a player asking to join.
	/// </summary>
	public GameObject requestRoot;

	/// <summary>
	/// Marks the player's own row.
	/// </summary>
	public GameObject myEntryRoot;

	private string mMemberId;
	private string mMemberName;
	private AllianceRosterController mRoster;

	public void Populate(AllianceMemberTileCell cell)
	{
		if (cell != null)
		{
			UpdateMemberInfo(cell.name, cell.id, cell.rank, cell.lastOnline, cell.rosterController, cell.myEntry);
		}
	}

	public void PopulateInvite(AllianceMemberTileCell cell)
	{
		if (cell != null)
		{
			UpdateInvitedInfo(cell.name, cell.id, cell.rosterController);
		}
	}

	/// <summary>
	/// Shows a member: name, the name of the rank's role and the last-online text. The admin
	/// button shows when the row is not the player's and the player outranks the member.
	/// </summary>
	public void UpdateMemberInfo(string memberName, string memberId, int rank, string lastOnline, AllianceRosterController roster, bool isPlayer = false)
	{
		mMemberId = memberId;
		mMemberName = memberName;
		mRoster = roster;

		UnityUtils.SetText(nameText, memberName);
		UnityUtils.SetText(rankText, AllianceUserData.LoadLocalizedRole(AllianceUserData.RankToRole(rank)));
		UnityUtils.SetText(lastOnlineText, lastOnline);

		AllianceUserData player = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
		bool canManage = !isPlayer && player != null && player.Rank > rank;
		UnityUtils.SetActive(adminButton != null ? adminButton.gameObject : null, canManage);
		UnityUtils.SetActive(adminPanel, false);
		UnityUtils.SetActive(requestRoot, false);
		UnityUtils.SetActive(myEntryRoot, isPlayer);
	}

	/// <summary>
	/// Shows a player asking to join: the name and the request mark, without admin buttons.
	/// </summary>
	public void UpdateInvitedInfo(string memberName, string memberId, AllianceRosterController roster)
	{
		mMemberId = memberId;
		mMemberName = memberName;
		mRoster = roster;

		UnityUtils.SetText(nameText, memberName);
		UnityUtils.SetText(rankText, string.Empty);
		UnityUtils.SetText(lastOnlineText, LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL"));
		UnityUtils.SetActive(adminButton != null ? adminButton.gameObject : null, false);
		UnityUtils.SetActive(adminPanel, false);
		UnityUtils.SetActive(requestRoot, true);
		UnityUtils.SetActive(myEntryRoot, false);
	}

	public void OnClickAdmin()
	{
		if (adminPanel != null)
		{
			adminPanel.SetActive(!adminPanel.activeSelf);
		}
	}

	public void OnClickPromote()
	{
		UnityUtils.SetActive(adminPanel, false);
		if (mRoster != null)
		{
			mRoster.PromoteUser(mMemberId, mMemberName);
		}
	}

	public void OnClickDemote()
	{
		UnityUtils.SetActive(adminPanel, false);
		if (mRoster != null)
		{
			mRoster.DemoteUser(mMemberId);
		}
	}

	public void OnClickKick()
	{
		UnityUtils.SetActive(adminPanel, false);
		if (mRoster != null)
		{
			mRoster.KickUser(mMemberId);
		}
	}
}
