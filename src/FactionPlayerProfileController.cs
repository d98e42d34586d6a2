using System.Collections;
using UnityEngine;

/// <summary>
/// The profile of a player seen from a faction (frontEnd_faction_player_profile): name, faction
/// and role, level, power and when last online, from the faction's member data. A profile opened
/// from a join request marks the player as asking to join instead of showing a role.
/// </summary>
public class FactionPlayerProfileController : UIScreen
{
	public const string PREFAB_NAME = "frontEnd_faction_player_profile";

	private const string KEY_UDID = "udid";
	private const string KEY_ALLIANCE = "alliance";
	private const string KEY_IS_REQUEST = "isRequest";

	public LORNETIAText nameText;
	public LORNETIAText factionNameText;
	public LORNETIAText roleText;
	public LORNETIAText levelText;
	public LORNETIAText powerText;
	public LORNETIAText lastOnlineText;

	/// <summary>
	/// Shown for a player who asked to join the faction.
	/// </summary>
	public GameObject requestRoot;

	/// <summary>
	/// Opens the profile of the player with this ID in the faction; isRequest when the player is
	/// asking to join it.
	/// </summary>
	public static void OpenPlayerProfile(string udid, AllianceData alliance, bool isRequest)
	{
		if (string.IsNullOrEmpty(udid))
		{
			return;
		}
		ScreenInfo info = new ScreenInfo();
		info.Add(KEY_UDID, udid);
		info.Add(KEY_ALLIANCE, alliance);
		info.Add(KEY_IS_REQUEST, isRequest);
		Singleton<UIManager>.Instance.QueuePush(PREFAB_NAME, info);
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		string udid = info != null ? info.TryGet<string>(KEY_UDID) : null;
		AllianceData alliance = info != null ? info.TryGet<AllianceData>(KEY_ALLIANCE) : null;
		bool isRequest = info != null && info.TryGet<bool>(KEY_IS_REQUEST);
		Populate(Singleton<AllianceManager>.Instance.GetAllianceUserData(udid), alliance, isRequest);
		return base.PushRoutine(info);
	}

	/// <summary>
	/// A player the faction has no data for shows empty fields.
	/// </summary>
	private void Populate(AllianceUserData user, AllianceData alliance, bool isRequest)
	{
		SetText(nameText, user != null ? user.Name : string.Empty);
		SetText(factionNameText, alliance != null && alliance.hasRealAllianceName() ? alliance.Name : string.Empty);
		SetText(roleText, user != null && !isRequest ? user.GetRoleName() : string.Empty);
		SetText(levelText, user != null ? user.PlayerLevel.ToString() : string.Empty);
		SetText(powerText, user != null ? LORNETIALocalization.GetFormattedNumber(user.PlayerPower) : string.Empty);
		SetText(lastOnlineText, user != null ? user.GetLastOnlineText() : string.Empty);
		if (requestRoot != null)
		{
			requestRoot.SetActive(isRequest);
		}
	}

	private static void SetText(LORNETIAText label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}
}
