using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tile of one alliance in the alliance search: its logo, name, level, members and whether it
/// is open; a click opens the alliance's details.
/// </summary>
public class AllianceAllianceTileController : MonoBehaviour
{
	public Image logoImage;
	public LORNETIAText nameText;
	public LORNETIAText levelText;
	public LORNETIAText memberCountText;
	public LORNETIAText recruitmentText;

	private AllianceData mAlliance;

	public void UpdateAllianceInfo(AllianceData alliance)
	{
		mAlliance = alliance;
		if (alliance == null)
		{
			return;
		}
		if (logoImage != null && !string.IsNullOrEmpty(alliance.Symbol))
		{
			logoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(alliance.Symbol);
		}
		UnityUtils.SetText(nameText, alliance.Name);
		UnityUtils.SetText(levelText, alliance.Level.ToString());
		UnityUtils.SetText(memberCountText, alliance.MemberCount + "/" + alliance.MaxMemberCount);
		UnityUtils.SetText(recruitmentText, RecruitmentText(alliance.RecruitmentStatus));
	}

	/// <summary>
	/// Opens the alliance's details screen.
	/// </summary>
	public void OnClick()
	{
		if (mAlliance == null)
		{
			return;
		}
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add(FactionDetailsController.infoKey_Faction, mAlliance);
		Singleton<UIManager>.Instance.QueuePush(FactionDetailsController.prefabName, info);
	}

	private static string RecruitmentText(string status)
	{
		switch (status)
		{
			case "open":
				return LORNETIALocalization.Get("!!FACTION_RECRUITMENT_OPEN");
			case "closed":
				return LORNETIALocalization.Get("!!FACTION_RECRUITMENT_CLOSED");
			case "request_only":
				return LORNETIALocalization.Get("!!FACTION_RECRUITMENT_REQUEST_ONLY");
		}
		return string.Empty;
	}
}
