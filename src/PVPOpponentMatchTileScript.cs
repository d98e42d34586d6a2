using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One opponent the player can pick on the PvP offensive screen: the opponent's name, talent and
/// league, the rank points a win or a loss moves, and their wrestlers in two slots, with the
/// rock-paper-scissors advantage marks and a badge when a wrestler has a link bonus.
/// </summary>
public class PVPOpponentMatchTileScript : MonoBehaviour
{
	public Text PlayerNameLabel;

	public Text TalentLabel;

	public Text LeagueNameLabel;

	public Text RankPointWinLabel;

	public Text RankPointLoseLabel;

	public PVEPrepScreenWrestlerSlot OpponentSlot1;

	public PVEPrepScreenWrestlerSlot OpponentSlot2;

	/// <summary>
	/// Shown when one of the opponent's wrestlers has a link bonus.
	/// </summary>
	public GameObject LinkBadge;

	/// <summary>
	/// Played when the tile is filled for the first time.
	/// </summary>
	public UITweenController ShowTween;

	/// <summary>
	/// Called when the talent button is clicked.
	/// </summary>
	public Action onClickTalent;

	/// <summary>
	/// The opponent shown; null before Populate.
	/// </summary>
	public WPOpponentData data { get; private set; }

	/// <summary>
	/// The opponent's wrestlers, in lineup order.
	/// </summary>
	public List<WrestlerItem> opponentItems { get; private set; } = new List<WrestlerItem>();

	/// <summary>
	/// The two opponent slots.
	/// </summary>
	public PVEPrepScreenWrestlerSlot[] slotScripts
	{
		get { return new PVEPrepScreenWrestlerSlot[] { OpponentSlot1, OpponentSlot2 }; }
	}

	/// <summary>
	/// Shows this opponent; isNewTile plays the show tween of a tile just made.
	/// </summary>
	public void Populate(WPOpponentData opponent, bool isNewTile = false)
	{
		data = opponent;
		opponentItems = new List<WrestlerItem>();
		if (opponent != null && opponent.wrestlerData != null)
		{
			foreach (WPOpponentWrestlerData wrestlerData in opponent.wrestlerData)
			{
				if (wrestlerData != null)
				{
					opponentItems.Add(new WrestlerItem(wrestlerData, 0, false));
				}
			}
		}

		UnityUtils.SetText(PlayerNameLabel, opponent != null ? opponent.playerName : string.Empty);
		UnityUtils.SetText(TalentLabel, opponent != null ? opponent.talent.ToString() : string.Empty);
		UnityUtils.SetText(LeagueNameLabel, opponent != null ? LORNETIALocalization.Get(string.IsNullOrEmpty(opponent.currentLeagueName) ? "Unranked" : opponent.currentLeagueName) : string.Empty);
		UnityUtils.SetText(RankPointWinLabel, opponent != null ? "+" + opponent.rankpointWinDelta : string.Empty);
		UnityUtils.SetText(RankPointLoseLabel, opponent != null ? opponent.rankpointLoseDelta.ToString() : string.Empty);

		PVEPrepScreenWrestlerSlot[] slots = slotScripts;
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] != null)
			{
				slots[i].Populate(i < opponentItems.Count ? opponentItems[i] : null, true);
			}
		}
		UpdateLinkBadge();

		if (isNewTile && ShowTween != null)
		{
			ShowTween.Play();
		}
	}

	public void OnClickTalent()
	{
		if (onClickTalent != null)
		{
			onClickTalent();
		}
	}

	/// <summary>
	/// Stops the advantage mark updates of the slots.
	/// </summary>
	public void StopRPSCoroutine()
	{
		foreach (PVEPrepScreenWrestlerSlot slot in slotScripts)
		{
			if (slot != null)
			{
				slot.StopRPSCoroutine();
			}
		}
	}

	/// <summary>
	/// After wait seconds (none when 0), and once the tile is shown, redraws the slots' advantage
	/// marks against the player's lineup.
	/// </summary>
	public IEnumerator UpdateRPSFXSequence(float wait = 0f)
	{
		if (wait != 0f)
		{
			yield return new WaitForSeconds(wait);
		}
		while (this != null && !gameObject.activeInHierarchy)
		{
			yield return null;
		}
		if (this == null)
		{
			yield break;
		}
		foreach (PVEPrepScreenWrestlerSlot slot in slotScripts)
		{
			if (slot != null)
			{
				slot.UpdateRPSFX();
			}
		}
	}

	/// <summary>
	/// Shows the link badge when one of the opponent's wrestlers has a link bonus.
	/// </summary>
	public void UpdateLinkBadge()
	{
		if (LinkBadge == null)
		{
			return;
		}
		bool hasLink = false;
		foreach (WrestlerItem wrestler in opponentItems)
		{
			if (wrestler != null && Singleton<LinkBonusController>.Instance.GetLinkBoostWithWrestler(wrestler, true) != null)
			{
				hasLink = true;
				break;
			}
		}
		LinkBadge.SetActive(hasLink);
	}
}
