using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One member in a feud team lineup (the war animations show a whole team with these): the
/// member's name, level, roster talent and war score, with optional marks for a claimed member and
/// an injured roster. When both the talent and the war score are shown they take turns in the
/// same place (ContentSwapLoop). A slot without a member shows as empty.
/// </summary>
public class FactionFeudMemberLineupTileScript : MonoBehaviour
{
	/// <summary>
	/// Seconds each of the talent and the war score stays shown while they take turns.
	/// </summary>
	private const float CONTENT_SWAP_SECONDS = 2f;

	[Header("Data")]
	public Text Val_MemberName;
	public Text Val_Level;
	public Text Val_TalentScore;
	public Text Val_WarScore;

	[Header("Roots")]
	public GameObject NameRoot;
	public GameObject TalentRoot;
	public GameObject WarScoreRoot;
	public GameObject ClaimedRoot;
	public GameObject InjuredRoot;
	public GameObject AllyRoot;
	public GameObject OpponentRoot;
	public GameObject EmptyRoot;
	public Button TileButton;

	[Header("Tweens")]
	public UITweenController ResetHideTween;
	public UITweenController ShowPopTween;

	public FactionFeudMember Entry;

	private bool mShowTalent;
	private bool mShowWarScore;
	private bool mIsAlly;
	private Coroutine mSwapCoroutine;

	/// <summary>
	/// Fills the tile. A warScoreOverride other than -1 replaces the member's war score. isAlly
	/// picks the ally or the opponent look; the show flags pick the claimed mark (when someone has
	/// claimed the member), the injured mark (when no wrestler of the roster can fight), the name,
	/// the talent and the war score; clickable lets a click open the member's fight card.
	/// </summary>
	public void Populate(FactionFeudMember member, int warScoreOverride, bool isAlly, bool showClaim, bool showInjured, bool showName, bool showTalent, bool showWarScore, bool clickable)
	{
		StopContentSwap();
		Entry = member;
		mIsAlly = isAlly;
		bool isEmpty = member == null || string.IsNullOrEmpty(member.ID);

		UnityUtils.SetActive(EmptyRoot, isEmpty);
		UnityUtils.SetActive(AllyRoot, !isEmpty && isAlly);
		UnityUtils.SetActive(OpponentRoot, !isEmpty && !isAlly);
		if (TileButton != null)
		{
			TileButton.interactable = clickable && !isEmpty;
		}

		mShowTalent = showTalent && !isEmpty;
		mShowWarScore = showWarScore && !isEmpty;
		UnityUtils.SetActive(NameRoot, showName && !isEmpty);
		UnityUtils.SetActive(TalentRoot, mShowTalent);
		UnityUtils.SetActive(WarScoreRoot, mShowWarScore && !mShowTalent);
		UnityUtils.SetActive(ClaimedRoot, showClaim && !isEmpty && !string.IsNullOrEmpty(member.claimedByID));
		UnityUtils.SetActive(InjuredRoot, showInjured && !isEmpty && member.GetTotalWrestlerCount() > 0 && member.GetUninjuredWrestlerCount() == 0);
		if (isEmpty)
		{
			return;
		}

		UnityUtils.SetText(Val_MemberName, member.name);
		UnityUtils.SetText(Val_Level, member.GetLevel() > 0 ? member.GetLevel().ToString() : string.Empty);
		UnityUtils.SetText(Val_TalentScore, member.totalTalent.ToString());
		UnityUtils.SetText(Val_WarScore, (warScoreOverride != -1 ? warScoreOverride : member.warScore).ToString());
	}

	/// <summary>
	/// Lets the talent and the war score take turns while both are shown (for as long as the tile
	/// is active); with only one of them it stays.
	/// </summary>
	public void ContentSwapLoop()
	{
		StopContentSwap();
		if (mShowTalent && mShowWarScore && gameObject.activeInHierarchy)
		{
			mSwapCoroutine = StartCoroutine(ContentSwapRoutine());
		}
	}

	/// <summary>
	/// Opens the member's fight card (for an opponent while the player's team is in a brawl).
	/// </summary>
	public void OnClickMember()
	{
		if (Entry == null || mIsAlly)
		{
			return;
		}
		FactionFeudManager manager = Singleton<FactionFeudManager>.Instance;
		if (manager.curFactionFeud != null && manager.curOpponentMatchup != null)
		{
			UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
			info.Add("FactionFeud", manager.curFactionFeud);
			info.Add("FactionFeudMember", Entry);
			info.Add("FactionFeudMemberAllianceName", manager.curOpponentMatchup.name);
			info.Add("IsOpponentFactionFeudMember", true);
			Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_fightcard", info);
		}
	}

	private IEnumerator ContentSwapRoutine()
	{
		bool showingTalent = true;
		while (true)
		{
			UnityUtils.SetActive(TalentRoot, showingTalent);
			UnityUtils.SetActive(WarScoreRoot, !showingTalent);
			yield return new WaitForSeconds(CONTENT_SWAP_SECONDS);
			showingTalent = !showingTalent;
		}
	}

	private void StopContentSwap()
	{
		if (mSwapCoroutine != null)
		{
			StopCoroutine(mSwapCoroutine);
			mSwapCoroutine = null;
		}
	}

	private void OnDisable()
	{
		mSwapCoroutine = null;
	}
}
