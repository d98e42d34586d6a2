/*
 * Shows battle status pop-ups one at a time for the current player. ShowStatusStack walks the
 * effect lists in a fixed order; for each one it sets mAnimating and calls a Show method. That
 * method fills the panel for the given side and plays its show tween. The tween's callback starts
 * WaitToClose, whose hide tween callback clears mAnimating so the coroutine can pause and move on.
 * mCurPlayer, mCurFXPrefab and mFXColor hold the status being shown, for WaitToClose and
 * TriggerParticleFX to read.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class StatusDisplayController : Singleton<StatusDisplayController> 
{
    public UnityEngine.UI.Text statusDescP1;
	public UnityEngine.UI.Text statusDescP2;
    public UnityEngine.UI.Text turnsLeftP1;
	public UnityEngine.UI.Text turnsLeftP2;
	public UnityEngine.UI.Text warningMessageText;
	public GameObject fxParentP1;
	public GameObject fxParentP2;
	public GameObject fxPrefabDamBoost;
	public GameObject fxPrefabDamReduce;
	public GameObject fxPrefabBleed;
	public GameObject fxPrefabStun;
	public GameObject fxPrefabHeal;
	public UITweenController showStatusP1Tween;
	public UITweenController hideStatusP1Tween;
	public UITweenController showStatusP2Tween;
	public UITweenController hideStatusP2Tween;
	public UITweenController showWarningMessage;
    /// <summary>
    /// Seconds a panel stays up before its hide tween starts; timeBetweenStatuses is the pause
    /// after the hide finishes.
    /// </summary>
    public float timeToShowStatus = 1.5f;
	public float timeBetweenStatuses = 0.5f;
	
	public enum StackType{ buff, debuff, status };
	private PlayerType mCurPlayer;
	/// <summary>
	/// Handshake flag: set by the coroutine before each status, cleared only by ResetAnimating at
	/// the end of the hide tween.
	/// </summary>
	private bool mAnimating = false;
	/// <summary>
	/// Chosen by each Show call and read by TriggerParticleFX; null means no particle effect.
	/// </summary>
	private GameObject mCurFXPrefab;
	private Color mFXColor;
	
    #region Start Status
    public void StartStatusStack()
    {
        StartCoroutine(ShowStatusStack());
	}
	#endregion

	#region Status Stack
	/// <summary>
	/// Order is damage boosts, buff effects, bleeds, debuff effects, other status effects except
	/// skip-turn, then the opponent's skip-turn effects. Each waits for its own show-hide cycle to
	/// finish.
	/// </summary>
	public IEnumerator ShowStatusStack()
	{
        PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;
        PlayerState opp = Singleton<WPGame>.Instance.OpponentPlayer;
		
		if(player.damageBoostList.Count > 0)
		{
			foreach(PlayerState.DamageBoostInfo dInfo in player.damageBoostList)
			{
				mAnimating = true;
				
				ShowDamageBoostStatus(dInfo,player.Type);
				// Polls once per frame; the loop ends only after the hide tween callback has run.
				while(mAnimating)
					yield return null;
				
				yield return new WaitForSeconds(timeBetweenStatuses);
			}
		}

        if (player.recurringEffectList.Count > 0)
		{
			foreach(PlayerState.RecurringEffectInfo rInfo in player.recurringEffectList)
			{
				if (CompareEffectDisplayType(StackType.buff, rInfo.Type)) 
				{
					mAnimating = true;

					ShowRecurringStatus(rInfo,player.Type);
					while(mAnimating)
						yield return null;
					
					yield return new WaitForSeconds(timeBetweenStatuses);
				}
			}
		}
		
		if(player.bleedList.Count > 0)
		{
			foreach(PlayerState.BleedInfo bInfo in player.bleedList)
			{
				mAnimating = true;

				ShowBleedStatus(bInfo,player.Type);
				while(mAnimating)
					yield return null;
				
				yield return new WaitForSeconds(timeBetweenStatuses);
			}
		}
		
		if(player.recurringEffectList.Count > 0)
        {
			foreach(PlayerState.RecurringEffectInfo rInfo in player.recurringEffectList)
			{
				if (CompareEffectDisplayType(StackType.debuff, rInfo.Type)) 
				{
					mAnimating = true;

					ShowRecurringStatus(rInfo,player.Type);
					while(mAnimating)
						yield return null;
					
					yield return new WaitForSeconds(timeBetweenStatuses);
				}
			}
			foreach(PlayerState.RecurringEffectInfo rInfo in player.recurringEffectList)
			{
				if (CompareEffectDisplayType(StackType.status, rInfo.Type) && rInfo.Type != "SkipNumberOfTurns") 
				{
					mAnimating = true;

					ShowRecurringStatus(rInfo,player.Type);
					while(mAnimating)
						yield return null;
					
					yield return new WaitForSeconds(timeBetweenStatuses);
				}
			}
		}

		// The opponent's skip-turn effects are shown on the current player's side, and are skipped
		// while that player is pinned or in submission.
		if(opp.recurringEffectList.Count > 0 && player.pinned != true && player.inSubmission != true)
		{
			foreach(PlayerState.RecurringEffectInfo rInfo in opp.recurringEffectList)
			{
				if (rInfo.Type == "SkipNumberOfTurns") 
				{
					mAnimating = true;

					ShowRecurringStatus(rInfo,player.Type);
					while(mAnimating)
						yield return null;
					
					yield return new WaitForSeconds(timeBetweenStatuses);
				}
			}
        }
    }
	#endregion
	
	public void ShowDamageBoostStatus(PlayerState.DamageBoostInfo statusInfo, PlayerType player)
	{
		// All four labels are cleared so the other side's panel never keeps text from an earlier
		// status.
		statusDescP1.text = string.Empty;
		statusDescP2.text = string.Empty;
		turnsLeftP1.text = string.Empty;
		turnsLeftP2.text = string.Empty;
		
		mCurPlayer = player;
		
		// Zero counts as a boost; the sign picks both the prefab and the localized template.
		mCurFXPrefab = (statusInfo.damageBoostPercent >= 0) ? fxPrefabDamBoost : fxPrefabDamReduce;
		
		mFXColor = Singleton<SharedSpritesHolder>.Instance.GetGemColor(statusInfo.color);
		// Truncates then drops the sign, so -25.7 becomes "25%".
		string percAmount = Mathf.Abs((int)statusInfo.damageBoostPercent) + "%";
		
		// Builds a rich-text tag in the gem's color around the gem type name and "!", which fills
		// slot {1} of the template; the percent fills {0}.
		StringBuilder colorText = new StringBuilder();
		colorText.Append("<color=");
		colorText.Append(GetColorHexString(statusInfo.color));
		colorText.Append(">");
		colorText.Append(statusInfo.color.ToString());
		colorText.Append("!</color>");
		
		string displayText = (statusInfo.damageBoostPercent >= 0) ? LORNETIALocalization.Get("!!BATTLE_STATUS_GEM_DAM_BOOST") : LORNETIALocalization.Get("!!BATTLE_STATUS_GEM_DAM_REDUCE");
		
		// Only User and Opponent have panels, and the tween chain that clears mAnimating starts
		// only in these branches.
		if(mCurPlayer == PlayerType.User)
		{
			statusDescP1.text = string.Format(displayText,percAmount, colorText.ToString());
			turnsLeftP1.text = statusInfo.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");
			showStatusP1Tween.PlayWithCallback(delegate {StartCoroutine(WaitToClose());}, true);
        } 
		else  if(mCurPlayer == PlayerType.Opponent) 
        {
			statusDescP2.text = string.Format(displayText,percAmount, colorText.ToString());
			turnsLeftP2.text = statusInfo.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");
			showStatusP2Tween.PlayWithCallback(delegate {StartCoroutine(WaitToClose());}, true);
        }
	}
	
	public void ShowBleedStatus(PlayerState.BleedInfo statusInfo, PlayerType player)
	{
		statusDescP1.text = string.Empty;
		statusDescP2.text = string.Empty;
		turnsLeftP1.text = string.Empty;
		turnsLeftP2.text = string.Empty;
		
		mCurPlayer = player;
		
		mCurFXPrefab = fxPrefabBleed;
		
		if(mCurPlayer == PlayerType.User)
		{
			statusDescP1.text = LORNETIALocalization.Get("!!BATTLE_STATUS_BLEEDING");
			turnsLeftP1.text = statusInfo.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");
			showStatusP1Tween.PlayWithCallback(delegate {StartCoroutine(WaitToClose());}, true);
		} 
		else  if(mCurPlayer == PlayerType.Opponent) 
		{
			statusDescP2.text = LORNETIALocalization.Get("!!BATTLE_STATUS_BLEEDING");
			turnsLeftP2.text = statusInfo.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");
			showStatusP2Tween.PlayWithCallback(delegate {StartCoroutine(WaitToClose());}, true);
		}
	}
	
	public void ShowRecurringStatus(PlayerState.RecurringEffectInfo statusInfo, PlayerType player)
	{
		statusDescP1.text = string.Empty;
		statusDescP2.text = string.Empty;
		turnsLeftP1.text = string.Empty;
		turnsLeftP2.text = string.Empty;
		
		mCurPlayer = player;
		
		// Unknown script names leave the prefab null and, through GetRecurringDisplayText, the
		// description empty.
		AssignFXPrefab(statusInfo.Type);
		
		if(mCurPlayer == PlayerType.User)
		{
			statusDescP1.text = GetRecurringDisplayText(statusInfo.Type);
			turnsLeftP1.text = statusInfo.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");
			showStatusP1Tween.PlayWithCallback(delegate {StartCoroutine(WaitToClose());}, true);
		} 
		else  if(mCurPlayer == PlayerType.Opponent) 
		{
			statusDescP2.text = GetRecurringDisplayText(statusInfo.Type);
			turnsLeftP2.text = statusInfo.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");
			showStatusP2Tween.PlayWithCallback(delegate {StartCoroutine(WaitToClose());}, true);
		}
	}
	
	/// <summary>
	/// Started from a show tween callback; mCurPlayer at that moment decides which panel is hidden.
	/// </summary>
	private IEnumerator WaitToClose()
	{
		yield return new WaitForSeconds(timeToShowStatus);
		
		if(mCurPlayer == PlayerType.User)
		{
			hideStatusP1Tween.PlayWithCallback(ResetAnimating, true);
		} 
		else  if(mCurPlayer == PlayerType.Opponent) 
		{
			hideStatusP2Tween.PlayWithCallback(ResetAnimating, true);
		}
	}
	
	private void ResetAnimating()
	{
		mAnimating = false;
	}
	
	public void ShowBattleWarning(string content = null)
	{
		// Null keeps the previous warning text and only replays the tween.
		if(content != null)
			warningMessageText.text = content;
		
		if(showWarningMessage != null)
			showWarningMessage.Play();
		
	}
	
	/// <summary>
	/// Only "ChangeMPByColorForHeal" is a buff; every other name, known or not, falls into status.
	/// </summary>
	private bool CompareEffectDisplayType(StackType stackType, string scriptName)
	{
		StackType scriptType = StackType.status;
		switch(scriptName)
		{
			case "ChangeMPByColorForHeal": scriptType = StackType.buff; break;
			case "SkipNumberOfTurns": scriptType = StackType.status; break;
		}
		
		if(stackType == scriptType)
			return true;
		
		return false;
	}
	
	private string GetRecurringDisplayText(string scriptName)
	{
		string displayText = string.Empty;
		switch(scriptName)
		{
			case "ChangeMPByColorForHeal": displayText = LORNETIALocalization.Get("!!BATTLE_STATUS_HEAL"); break;
			case "SkipNumberOfTurns": displayText = LORNETIALocalization.Get("!!BATTLE_STATUS_SKIPTURN"); break;
		}
		
		return displayText;
	}
	
	private void AssignFXPrefab(string scriptName)
	{
		mCurFXPrefab = null;
		switch(scriptName)
		{
			case "ChangeMPByColorForHeal": mCurFXPrefab = fxPrefabHeal; break;
			case "SkipNumberOfTurns": mCurFXPrefab = fxPrefabStun; break;
		}
	}
	
	/// <summary>
	/// Triggers the particle effect by playerIndex.
	/// </summary>
	/// <param name="playerIndex">0 - opponent, 1 - user</param>
	public void TriggerParticleFX(int playerIndex)
	{
		// Index 1 uses the P1 parent and any other value uses P2. Existing children are destroyed
		// first, so each side shows one effect at a time.
		if(mCurFXPrefab == null)
			return;
		
		GameObject parent = (playerIndex == 1) ? fxParentP1 : fxParentP2;
		parent.transform.DestroyAllChildren();
		GameObject particle = parent.transform.InstantiateAsChild(mCurFXPrefab);
		// Only damage boost or reduce effects are tinted with the gem color stored by
		// ShowDamageBoostStatus.
		if(mCurFXPrefab == fxPrefabDamBoost || mCurFXPrefab == fxPrefabDamReduce)
		{
			ParticleSystem[] particleEffects = particle.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem ps in particleEffects)
			{
				ps.startColor = mFXColor;
			}
		}
	}
	
	private string GetColorHexString(GemType type)
	{
		Color gemColor = Singleton<SharedSpritesHolder>.Instance.GetGemColor(type);
		
		// Channels are scaled to 0 to 255 and truncated, so (1, 0.5, 0) becomes "#FF7F00"; alpha
		// is left out.
		return System.String.Format("#{0:X2}{1:X2}{2:X2}", (int)(gemColor.r * 255), (int)(gemColor.g * 255), (int)(gemColor.b * 255));
	}
}
