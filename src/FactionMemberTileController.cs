/*
 * Fills one faction roster tile and keeps its last-online label current. Populate copies the
 * member's name, role, level, rank, power and last-online text into the labels and sets the delay
 * before the next refresh. Update counts that delay down each frame and rewrites the last-online
 * label once the session is ready. OnClick forwards taps to the data's callback, and
 * OnTapTotalTalent shows a tooltip with the stored power value.
 */
using UnityEngine;
using System;
using EnhancedUI.EnhancedScroller;

public class FactionMemberTileController : MonoBehaviour
{
	//These variables can be hooked up to the UI components in the prefab	
	[Header("Faction Member Tile")]
	[SerializeField] private LORNETIAText memberName;
	[SerializeField] private LORNETIAText level;
	[SerializeField] private LORNETIAText role;
	[SerializeField] private LORNETIAText power;
	[SerializeField] private LORNETIAText teamwork;
	[SerializeField] private LORNETIAText rank;
	[SerializeField] private LORNETIAText lastOnline;
	[SerializeField] private UIToolTipController.Config tooltipCovfefe;
	[SerializeField] private GameObject tooltipTarget;

	private Int32 powerVal;
	public FactionMemberTileData data;
	private float timeUtilNextUpdate = 30f;

	public void Populate (FactionMemberTileData _data)
	{
		if (_data != null) {
			this.data = _data;

			this.memberName.text = _data.UserData.Name;
			this.role.text = _data.UserData.GetRoleName();
			this.level.text = _data.UserData.PlayerLevel.ToString();
			// A rank of int.MaxValue is displayed as a dash instead of a number.
			if (_data.UserData.PlayerRankInFaction == int.MaxValue) {
				this.rank.text = "-";
			} else {
				this.rank.text = _data.UserData.PlayerRankInFaction.ToString();
			}
			// The raw power is kept so the tooltip can show the full value rather than the
			// truncated label.
			powerVal = _data.UserData.PlayerPower;
			this.power.text = UnityUtils.FormatTruncateLargeNum(powerVal);

			this.lastOnline.text = _data.UserData.GetLastOnlineText();
			// Adding rank % 10 spreads refreshes across tiles: rank 23 gives 33 seconds, rank 40
			// gives 30, and int.MaxValue gives 37.
			this.timeUtilNextUpdate = 30f + data.UserData.PlayerRankInFaction % 10;
		}
	}

	void Update()
	{
		this.timeUtilNextUpdate -= Time.deltaTime;
		// The timer keeps falling while the session is not ready, so the refresh happens on the
		// first frame after it becomes ready.
		if (this.timeUtilNextUpdate <= 0 && Singleton<SessionManager>.HasInstance && Singleton<SessionManager>.Instance.IsReady()) {
			this.timeUtilNextUpdate = 30f;
			this.lastOnline.text = this.data.UserData.GetLastOnlineText();
		}
	}

	public void OnClick()
	{
		if ( this.data != null )
			this.data.OnClick();     
	}

	public void OnTapTotalTalent (){
		string txt = LORNETIALocalization.Get("!!ROSTER_TOTAL_TALENT");
		// N0 adds group separators and no decimals, so 1234567 shows as 1,234,567 in an en-US
		// culture.
		txt = txt.Replace("<val>", powerVal.ToString("N0"));
		Singleton<UIToolTipController>.Instance.Show(tooltipTarget, tooltipCovfefe, txt);
	}
}
