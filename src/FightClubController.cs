using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fight card screen: a fight card's hub (frontEnd_fight_card_hub, given "FightCard") or a
/// faction feud member's card (frontEnd_factionfeud_fightcard, given "FactionFeud",
/// "FactionFeudMember", "FactionFeudMemberAllianceName" and "IsOpponentFactionFeudMember"). It
/// shows the card's title and team and tints itself in the card's colours.
/// </summary>
public class FightClubController : UIScreen
{
	public Text TitleText;
	public Text TotalTalentText;
	public Image[] BGColor1Images;
	public Image[] AccentColor1Images;

	private FightCard mFightCard;
	private FactionFeudData mFeud;
	private FactionFeudMember mFeudMember;
	private string mFeudMemberAllianceName;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		if (info != null)
		{
			mFightCard = info.TryGet<FightCard>("FightCard");
			mFeud = info.TryGet<FactionFeudData>("FactionFeud");
			mFeudMember = info.TryGet<FactionFeudMember>("FactionFeudMember");
			mFeudMemberAllianceName = info.TryGet<string>("FactionFeudMemberAllianceName");
		}
		Refresh();
		return base.PushRoutine(info);
	}

	public override void OnFocus()
	{
		Refresh();
		base.OnFocus();
	}

	/// <summary>
	/// The title the top bar shows: a feud member's name with their faction's, or the fight
	/// card's league name (localized); empty without either.
	/// </summary>
	public string GetCardTitle()
	{
		if (mFeudMember != null)
		{
			if (string.IsNullOrEmpty(mFeudMemberAllianceName))
			{
				return mFeudMember.name;
			}
			return mFeudMember.name + " - " + mFeudMemberAllianceName;
		}
		if (mFightCard != null && mFightCard.League != null)
		{
			return LORNETIALocalization.Get(mFightCard.League.Name);
		}
		return string.Empty;
	}

	private void Refresh()
	{
		if (TitleText != null)
		{
			TitleText.text = GetCardTitle();
		}

		int talent = 0;
		if (mFeudMember != null)
		{
			talent = mFeudMember.totalTalent;
		}
		else if (mFightCard != null)
		{
			talent = mFightCard.LockedTotalTalent;
			if (talent == 0)
			{
				foreach (WrestlerItem wrestler in mFightCard.Wrestlers)
				{
					if (wrestler != null)
					{
						talent += wrestler.Talent;
					}
				}
			}
		}
		if (TotalTalentText != null)
		{
			TotalTalentText.text = talent.ToString();
		}

		Color background = Color.white;
		Color accent = Color.white;
		if (mFightCard != null)
		{
			background = mFightCard.Data.PrimaryColor_1;
			accent = mFightCard.Data.SecondaryColor_1;
		}
		else if (mFeud != null)
		{
			background = mFeud.primaryColor1;
			accent = mFeud.secondaryColor1;
		}
		Tint(BGColor1Images, background);
		Tint(AccentColor1Images, accent);
	}

	private static void Tint(Image[] images, Color color)
	{
		if (images == null)
		{
			return;
		}
		foreach (Image image in images)
		{
			if (image != null)
			{
				image.color = color;
			}
		}
	}
}
