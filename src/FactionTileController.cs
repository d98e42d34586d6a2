using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The faction tile at the top of the faction screens: the faction's logo, name, level, members
/// and power. On the faction home screen the tile is a button (to the faction's details). The
/// Update methods redraw one value when it changes; for the player's own faction they read the
/// live alliance data.
/// </summary>
public class FactionTileController : MonoBehaviour
{
	public Image logoImage;
	public LORNETIAText nameText;
	public LORNETIAText levelText;
	public LORNETIAText memberCountText;
	public LORNETIAText powerText;
	public Button tileButton;

	private FactionTileData mData;

	/// <summary>
	/// Shows the faction; clickable makes the tile a button that raises the data's onClick.
	/// </summary>
	public void Populate(FactionTileData data, bool clickable)
	{
		mData = data;
		if (tileButton != null)
		{
			tileButton.interactable = clickable;
		}
		AllianceData alliance = GetAlliance();
		if (alliance == null)
		{
			return;
		}
		if (logoImage != null && !string.IsNullOrEmpty(alliance.Symbol))
		{
			logoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(alliance.Symbol);
		}
		if (nameText != null)
		{
			nameText.text = alliance.Name;
		}
		UpdateFactionLevel();
		UpdateMemberCount();
		UpdateFactionPower((int)alliance.Power);
	}

	public void UpdateFactionLevel()
	{
		AllianceData alliance = GetAlliance();
		if (alliance != null && levelText != null)
		{
			levelText.text = alliance.Level.ToString();
		}
	}

	/// <summary>
	/// Shows members and the faction's room, such as "12/30".
	/// </summary>
	public void UpdateMemberCount()
	{
		AllianceData alliance = GetAlliance();
		if (alliance != null && memberCountText != null)
		{
			memberCountText.text = alliance.MemberCount + "/" + alliance.MaxMemberCount;
		}
	}

	public void UpdateFactionPower(int power)
	{
		if (powerText != null)
		{
			powerText.text = UnityUtils.FormatTruncateLargeNum(power);
		}
	}

	public void OnClick()
	{
		if (mData != null && tileButton != null && tileButton.interactable)
		{
			mData.OnClick();
		}
	}

	/// <summary>
	/// The tile's faction; the player's own faction is read from the alliance manager, whose data
	/// is replaced when the server sends it anew.
	/// </summary>
	private AllianceData GetAlliance()
	{
		if (mData == null || mData.alliance == null)
		{
			return null;
		}
		AllianceData playerAlliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		if (playerAlliance != null && playerAlliance.hasRealAllianceName() && playerAlliance.ID == mData.alliance.ID)
		{
			return playerAlliance;
		}
		return mData.alliance;
	}
}
