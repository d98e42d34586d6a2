/*
 * Runs the superstar evolve and awaken screen, plus a fuse-result display that reuses the same
 * star and move widgets. Populate builds one tile per required token from the evo table and
 * decides whether evolving is possible. OnClickEvo then shows a shortage popup, a money popup, or
 * a confirmation prompt. Confirming sends a server op, and its success callback starts
 * FinishEvoAndGoBack, which animates tokens, stars, new moves and the max level, then waits for a
 * click. Fuse mode, chosen through ScreenInfo in PushRoutine, runs FinishFuseAndGoBack instead.
 * The coroutines coordinate through EvoVfxStart, mTweenActive and mWaitForClick, and input is
 * confined to this screen by disabling every other GraphicRaycaster.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class RosterTokenEvoController : UIScreen 
{
	#region Editor
	[Header("Evolve")]
	public GameObject TilePrefab;
	public GridLayoutGroup TileGrid;
	public TokenData Token;
	public Text MaxLevelAfterEvo;
	#endregion
	
	/// <summary>
	/// Reset to Evo on every push and replaced only by a "Mode" entry in the ScreenInfo;
	/// PushRoutine reads it to pick the branch.
	/// </summary>
	private MenuMode mMode;
	
	[SerializeField] private GameObject mWrestlerInfoObject;
	[SerializeField] private LORNETIAText mTextEvo;
	[SerializeField] private LORNETIAText mButtonText;
	
	[SerializeField] private GameObject mRarityStarPrefab, mRarityStarRoot;
	[SerializeField] private List<RarityStarTileScript> mRarityStars = new List<RarityStarTileScript>();
	
	[SerializeField] private GameObject mMoveTilePrefab;
	[SerializeField] private GameObject[] mMoveTileRoot;
	
	[SerializeField] private GameObject mMaxLevelUpRoot;
	
	[SerializeField] private UITweenController mEvoIntro;
	
	[SerializeField] private UITweenController mFuseIntro;
	[SerializeField] private UITweenController mFuseLabelIntro;
	
	[SerializeField] private GameObject[] mTokenInfoObject;
	
	[SerializeField] private GameObject mSellPanel_Prefab;
	
	/// <summary>
	/// The superstar shown in evo mode. Populate sets it from its argument, or from the player's
	/// current wrestler when the argument is null.
	/// </summary>
	private WrestlerItem mTargetSS;
	private WrestlerTier mStartedTier;
	
	//evo find
	private List<TokenTileScript> TokenTiles = new List<TokenTileScript>();
	private Dictionary<TokenData, int> TokenInfo = new Dictionary<TokenData, int>();
	
	private List<MoveMiniTileScript> MoveTiles = new List<MoveMiniTileScript>();
	
	/// <summary>
	/// True only when every main and secondary requirement resolves to known token data and the
	/// player's stock covers the amount. Recomputed by each Populate call.
	/// </summary>
	private bool mEvoActive;
	/// <summary>
	/// Starts at int.MaxValue, so the not-enough-money branch of OnClickEvo catches any balance
	/// below that until Populate stores the real cost.
	/// </summary>
	private int mEvoCostInSoftCurrency = int.MaxValue;
	/// <summary>
	/// Nine-stat snapshot taken at confirmation, later sent to analytics alongside the post-evo
	/// stats.
	/// </summary>
	private int[] mPrevStats;
	
	/// <summary>
	/// Delays in seconds for the finish coroutines. In fuse mode mFuseTweenWait also shifts the
	/// start of every star animation.
	/// </summary>
	[SerializeField] private float mInitialWait = 0.5f;
	[SerializeField] private float mTokenVfxInterval = 0.18f;
	[SerializeField] private float mMoveUnlockTweenWait = 1.0f;
	[SerializeField] private float mLevelTextUpdateWait = 0.5f;
	[SerializeField] private float mContinueButtonTweenWait = 1.5f;
	[SerializeField] private float mFuseTweenWait = 1.0f;
	
	/// <summary>
	/// The item as it was before evolving. FinishEvoAndGoBack compares it with the refreshed save
	/// entry to find new moves and trainer slots, then clears it after the closing click.
	/// </summary>
	private WrestlerItem mEvoPrevWrestler;
	
	//for disabling
	private HashSet<UnityEngine.UI.GraphicRaycaster> disabledRaycasters = new HashSet<UnityEngine.UI.GraphicRaycaster>();
	
	/// <summary>
	/// Chosen in OnClickEvo: true when CanEvolve is false. It controls the awakening achievement,
	/// the analytics flags, and skipping the survey.
	/// </summary>
	private bool mAwakening;
	
	/// <summary>
	/// Set true just before a tween is played with OnAnimationFinish as its callback; the coroutine
	/// then polls it each frame until the callback clears it.
	/// </summary>
	private bool mTweenActive;

	public enum MenuMode
	{
		Evo,
		Fuse
	}
	
	/// <summary>
	/// Gate for StarUpgradeSequence: each star coroutine polls it every 0.03 s. The evo path opens
	/// it only after the intro tween, while the fuse path opens it right after populating.
	/// </summary>
	private bool EvoVfxStart = false;
	/// <summary>
	/// Holds both finish coroutines at their last step until OnClickBack clears it.
	/// </summary>
	private bool mWaitForClick;
	
	/// <summary>
	/// Check whether SS Form has enough tokens for evolving
	/// </summary>
	/// <param name="_wrestler_id">SS Form id to check</param>
	/// <returns>is enough?</returns>
	public static bool IsEvoRequiredTokenMeet(string _wrestler_id)
	{
		// An unknown wrestler id returns false. Every main entry and then every secondary entry
		// must name known token data with stock at least equal to the amount, so needing 3 with 2
		// in stock returns false. Empty lists return true.
		var _data = WrestlerDataManager.Instance.GetData(_wrestler_id);
		if( _data != null )
		{
			var _req_token = EvoTableDataManager.Instance.GetEvoRequiredTokenInfo(_data.EvoParameter);
			TokenData _tData;
			int _amount, _curStock;
			for (int i = 0; i < _req_token.MainToken.Length; ++i) 
			{
				_tData = TokenDataManager.Instance.GetData(_req_token.MainToken[i].TokenID);
				if( _tData != null )
				{
					_amount = _req_token.MainToken[i].Amount;
					_curStock = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(_tData);
					if( _curStock < _amount )
						return false;
				}
				else
				{
					return false;
				}
			}
			
			for( int i = 0 ; i < _req_token.SecondaryToken.Length ; ++i )
			{
				_tData = TokenDataManager.Instance.GetData(_req_token.SecondaryToken[i].TokenID);
				if( _tData != null )
				{
					_amount = _req_token.SecondaryToken[i].Amount;
					_curStock = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(_tData);
					if( _curStock < _amount )
						return false;
				}
				else
				{
					return false;
				}
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Entry for evo mode, called from PushRoutine and again on every OnFocus. It locks input to
	/// this screen, clears the grid, unhooks the old tile callbacks, then rebuilds the tiles, the
	/// max-level text, the cost and the button label for the target.
	/// </summary>
	public void Populate(WrestlerItem _evo_target_wrestler = null)
	{
		InputLockExceptThis(true);
		
		mWrestlerInfoObject.SetActive(false);
		TokenInfo.Clear();
		ResetGrid();
		EvoVFXPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(EvoVFXPrefab) as GameObject;
		// Unhooks click callbacks from the previous tiles before the list is rebuilt, so each call
		// leaves one subscription per tile.
		TokenTilesCleanUp();
		
		// set target Superstar
		mTargetSS = _evo_target_wrestler;
		if( mTargetSS == null )
		{
			mTargetSS = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		}
		
		// Update screen according to SS info
		int _current_rarity = mTargetSS.Form.Rarity;
		int _current_tier = (int)mTargetSS.Form.Tier;
		EvoRequiredTokenInfo _tokenInfo = EvoTableDataManager.Instance.GetEvoRequiredTokenInfo(mTargetSS.Form.EvoParameter);
		
		// Starts true. Any missing token data or shortfall in either loop turns it false, and
		// nothing in the loops sets it back.
		mEvoActive = true;
		//populate main token
		for( int i = 0 ; i < _tokenInfo.MainToken.Length ; ++i )
		{
			TokenData _tokenData = TokenDataManager.Instance.GetData(_tokenInfo.MainToken[i].TokenID);
			if( _tokenData != null )
			{
				int _amount = _tokenInfo.MainToken[i].Amount;
				GameObject _go = TileGrid.transform.InstantiateAsChild(TilePrefab);
				TokenTileScript _tile = _go.GetComponent<TokenTileScript>();
				_tile.TileMode = TokenTileMode.DisplayOnly;
				
				_tile.Populate( _tokenData, _amount );
				_tile.OnClickCallback += OnClickTokenTile;
				// The badge shows the required amount, not the player's stock. The stock only
				// decides the gray-out below.
				_tile.StackCount.text = _tokenInfo.MainToken[i].Amount.ToString();
				TokenTiles.Add(_tile);
			
				int _cur_count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(_tokenData);
				if( _cur_count < _amount )
				{
					mEvoActive = false;
					_tile.SetGrayoutImage(true);
				}
				else
				{
					_tile.SetGrayoutImage(false);
				}
			}
			else
			{
				// An unknown token id adds no tile but still blocks evolving.
				mEvoActive = false;
			}
		}
		
		//populate secondary token
		for( int i = 0 ; i < _tokenInfo.SecondaryToken.Length ; ++i )
		{
			TokenData _tokenData = TokenDataManager.Instance.GetData(_tokenInfo.SecondaryToken[i].TokenID);
			if( _tokenData != null )
			{
				int _amount = _tokenInfo.SecondaryToken[i].Amount;
				GameObject _go = TileGrid.transform.InstantiateAsChild(TilePrefab);
				TokenTileScript _tile = _go.GetComponent<TokenTileScript>();
				_tile.TileMode = TokenTileMode.DisplayOnly;
				
				_tile.Populate( _tokenData, _amount );
				_tile.OnClickCallback += OnClickTokenTile;
				_tile.StackCount.text = _tokenInfo.SecondaryToken[i].Amount.ToString();
				TokenTiles.Add(_tile);
			
				int _cur_count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(_tokenData);
				if( _cur_count < _amount )
				{
					mEvoActive = false;
					_tile.SetGrayoutImage(true);
				}
				else
				{
					_tile.SetGrayoutImage(false);
				}
			}
			else
			{
				mEvoActive = false;
			}
		}
		
		//Set Max Level after Evo Text
		string _maxLevelText = string.Format("{0} / {1}", mTargetSS.Level, mTargetSS.Form.MaxLevelAfterEvo.ToString());	
		// Shows current level over the post-evo cap, e.g. level 45 with a cap of 60 reads "45 /
		// 60".
		MaxLevelAfterEvo.text = _maxLevelText;
		
		// Rarity is used one-based minus one as the first index (rarity 3 gives 2), and the tier's
		// enum value as the second; the result is truncated to int.
		mEvoCostInSoftCurrency = (int)EvoParams.Instance.EvoCostInSoftCurrency(_current_rarity - 1, _current_tier);
		EvoCost.text = mEvoCostInSoftCurrency.ToString();
		
		// The same CanEvolve test picks the prompt in OnClickEvo and the shortage text in
		// DontHaveAllEvoTokens; false means the action is an awakening.
		if(mTargetSS.CanEvolve() == true) 
		{
			mButtonText.text = LORNETIALocalization.Get("!!BUTTON_EVO");
		} 
		else 
		{
			mButtonText.text = LORNETIALocalization.Get("!!BUTTON_AWAKENING");
		}
	}
	
	public UnityEngine.UI.Text EvoCost;
	
	public GameObject EvoVFXPrefab;
	public AudioClip EvoSound;
	public AudioClip LevelUpSound;
	public AudioClip StarSound;
	
	private void ResetGrid()
	{
		TileGrid.transform.DestroyAllChildren();
	}
	
	#region Button Callbacks
	/// <summary>
	/// Checks run in a fixed order: tokens, then soft currency, then the prompt. Both prompts send
	/// confirm to EvoWrestler and cancel to EvoCancel; they differ only in text and in mAwakening.
	/// </summary>
	public void OnClickEvo()
	{
		int _current_rarity = mTargetSS.Form.Rarity;
		
		if(mEvoActive == false) 
		{
			DontHaveAllEvoTokens();
		} 
		else if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency < mEvoCostInSoftCurrency)
		{
			ShowNoMoneyPopup();
		}
		else if (mTargetSS.CanEvolve() == true) 
		{
			string _title = LORNETIALocalization.Get("!!EVO_TITLE");
			string _desc = LORNETIALocalization.Get("!!EVO_DESC");
			// Format arguments in order: cost, currency name, superstar name, current rarity, and
			// rarity plus one.
			_desc = string.Format(_desc, mEvoCostInSoftCurrency, LORNETIALocalization.Get("!!CURRENCY_SOFT"), mTargetSS.Form.Name, _current_rarity, _current_rarity + 1);
			
			mTextEvo.text = LORNETIALocalization.Get("!!EVO");
			mAwakening = false;
			Singleton<SimplePopupController>.Instance.ShowPrompt(
				_title, _desc,
				EvoWrestler, EvoCancel,
				SimplePopupController.PopupPriority.Normal  // order in priority
			);
		} 
		else 
		{
			string _title = LORNETIALocalization.Get("!!AWAKENING_TITLE");
			string _desc = LORNETIALocalization.Get("!!AWAKENING_DESC");
			WrestlerTier _next_ss_tier = (WrestlerTier)(int)(mTargetSS.Form.Tier+1);
			
			// The description shows the current tier and the enum value one step above it, both as
			// localized strings.
			_desc = string.Format(_desc, mEvoCostInSoftCurrency, LORNETIALocalization.Get("!!CURRENCY_SOFT"), mTargetSS.Form.Name, mTargetSS.Form.Tier.ToLocalizedString(), ((WrestlerTier)(int)(mTargetSS.Form.Tier+1)).ToLocalizedString());
			
			mTextEvo.text = LORNETIALocalization.Get("!!AWAKENING");
			mAwakening = true;
			Singleton<SimplePopupController>.Instance.ShowPrompt(
				_title, _desc,
				EvoWrestler, EvoCancel,
				SimplePopupController.PopupPriority.Normal  // order in priority
			);
		}
	}
	
	/// <summary>
	/// Confirm handler. It restarts the popup observer so input is re-confined once the prompt
	/// closes. It then snapshots the target and its stats before the request, because the finish
	/// coroutine needs the pre-evo values. The awakening achievement is recorded at confirmation,
	/// before any server reply.
	/// </summary>
	private void EvoWrestler()
	{
		StartCoroutine (SimpelPopupObserver ());
		mEvoPrevWrestler = mTargetSS;
		mPrevStats = GetPlayerStats(mEvoPrevWrestler);
		
		if(mAwakening) 
		{
			GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.AwakenWrestler,1);
		}
		
		if(mEvoPrevWrestler != null) {
			TFServerOp _op = Multiplayer.Multiplayer.EvoWrestler( 
				Singleton<SessionManager>.Instance.theSession, mEvoPrevWrestler.Form.ID, EvoCallback );
				
			// The wait for the EVO_WRESTLER message is registered before Execute sends the op.
			Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.EVO_WRESTLER ,null, _op );
			_op.Execute();
		}
	}
	#endregion
	/// <summary>
	/// Builds a star row sized to the next rarity. Stars at an index of at least StartedRarity are
	/// blank, and stars past the current rarity start hidden until their coroutine shows them.
	/// Example: started 2, current 3, next 4 gives stars 0–1 filled and 2–3 blank, with star 3
	/// hidden and delays 0, 0.2, 0.4 and 0.6 s after the gate opens.
	/// </summary>
	private void PopulateAfterEvoScreen(WrestlerItem wrestler)
	{
		WrestlerTier _next_tier;
		int _next_rarity;
		
		// check superstar's current and next rarity/tier.
		// Also, Set Stars and Evolve VFX
		int _started = wrestler.StartedRarity;
		wrestler.GetNextTierAndRarity(out _next_tier, out _next_rarity);
		mRarityStarRoot.transform.DestroyAllChildren();
		for(int i=0; i<_next_rarity; ++i) 
		{
			GameObject _star_obj = mRarityStarRoot.InstantiateAsChild(mRarityStarPrefab);
			RarityStarTileScript _star_script = _star_obj.GetComponent<RarityStarTileScript>();
			bool _is_empty = false;
			if(i > (_started-1))
			{
				_is_empty = true;
			}
			
			if(_is_empty)
			{
				_star_script.SetBlankStarColor(wrestler.Form.Tier);
			}
			else
			{
				_star_script.SetStarColor(wrestler.Form.Tier);
			}
			
			_star_obj.SetActive(i < wrestler.Form.Rarity);
			mRarityStars.Add(_star_script);
			// Each star waits 0.2 s more than the one before it, so the row fills left to right.
			StartCoroutine(StarUpgradeSequence(_star_script, _next_tier, 0.2f * i, _is_empty, i));
		}
			
		for(int i=0; i<mMoveTileRoot.Length; ++i) 
		{
			mMoveTileRoot[i].transform.DestroyAllChildren();
		}
		
		// After this loop MoveTiles.Count equals the pre-evo ability count, which
		// FinishEvoAndGoBack uses as the index of the first new move.
		MoveTiles.Clear();		
		for(int i=0; i<wrestler.GetUnlockedAbilityCount(); ++i) {
			AddMoveTile(wrestler, i);
		}
	}
	
	/// <summary>
	/// Fuse variant: the row is sized to the fused rarity but colored and shown per the original.
	/// Every star animates as filled in the fused tier, and each delay is offset by mFuseTweenWait.
	/// Move tiles come from the original item.
	/// </summary>
	private void PopulateAfterFuseScreen(WrestlerItem _org, WrestlerItem _fused)
	{
		int _started = _org.StartedRarity;
		WrestlerTier _fused_tier = _fused.Form.Tier;
		int _fused_rarity = _fused.Form.Rarity;
		
		mRarityStarRoot.transform.DestroyAllChildren();
		for(int i=0; i < _fused.Form.Rarity; ++i) 
		{
			GameObject _star_obj = mRarityStarRoot.InstantiateAsChild(mRarityStarPrefab);
			RarityStarTileScript _star_script = _star_obj.GetComponent<RarityStarTileScript>();
			bool _is_empty = false;
			if(i > (_started-1))
			{
				_is_empty = true;
			}
			
			if(_is_empty)
			{
				_star_script.SetBlankStarColor(_org.Form.Tier);
			}
			else
			{
				_star_script.SetStarColor(_org.Form.Tier);
			}
			
			_star_obj.SetActive(i < _org.Form.Rarity);
			mRarityStars.Add(_star_script);
			StartCoroutine(StarUpgradeSequence(_star_script, _fused_tier, 0.2f * i + mFuseTweenWait, false, i));
		}
			
		for(int i=0; i<mMoveTileRoot.Length; ++i) 
		{
			mMoveTileRoot[i].transform.DestroyAllChildren();
		}
		
		MoveTiles.Clear();		
		for(int i=0; i<_org.GetUnlockedAbilityCount(); ++i) 
		{
			AddMoveTile(_org, i);
		}
	}
	
	/// <summary>
	/// Takes the card at InnateCards[_count] and alternates columns by parity: indices 0, 2, 4 go
	/// to root 0 and 1, 3 go to root 1. mMoveTileRoot therefore needs at least two entries.
	/// </summary>
	private void AddMoveTile(WrestlerItem _wrestler, int _count) 
	{
		int count = _count % 2;
		GameObject move_tile_root_object = mMoveTileRoot[count].InstantiateAsChild(mMoveTilePrefab);
		MoveMiniTileScript script = move_tile_root_object.GetComponent<MoveMiniTileScript>();

		script.Populate(_wrestler.InnateCards[_count]);
		MoveTiles.Add(script);
	}
	#region Coroutines

	/// <summary>
	/// Waits for the gate, then its stagger, then shows the star, recolors it for the new tier and
	/// plays its tween. If the full-view roster screen exists, the star is mirrored there by index
	/// and by tile, and only in that case the star sound plays.
	/// </summary>
	private IEnumerator StarUpgradeSequence(RarityStarTileScript _tile, WrestlerTier _tier, float _wait, bool _empty, int _index)
	{
		RosterSuperstarFullViewController _screen = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarFullViewController>();
		
		// Wait for vfx
		while( EvoVfxStart == false )
			yield return new WaitForSeconds(0.03f);
		yield return new WaitForSeconds(_wait);
		_tile.gameObject.SetActive(true);
		
		if(_empty) 
		{
			_tile.SetBlankStarColor(_tier);
		}
		else 
		{
			_tile.SetStarColor(_tier);
		}
		
		_tile.EvolveTween.Play();
		
		if( _screen != null )
		{
			_screen.SetFusedStar(_index, _tier, _empty);
			_screen.SetFusedStar(_tile, _tier, _empty);
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(StarSound);
		}
	}

	private void OnAnimationFinish()
	{
		mTweenActive = false;
	}
	
	/// <summary>
	/// Reads WrestlerStat values 0 to 8 in order, so stats[i] holds (WrestlerStat)i.
	/// </summary>
	private int[] GetPlayerStats(WrestlerItem _w) 
	{
		int[] stats = new int[9];
		for (int i = 0; i < stats.Length; ++i) 
		{
			stats[i] = _w.GetStat((WrestlerStat)i);
		}
		return stats;
	}
	
	/// <summary>
	/// Runs after a successful server reply. Order: show the old state, consume tokens one by one,
	/// play the intro tween, release the stars, add new moves, update badges, raise the max level,
	/// send analytics, unlock input, wait for the click, then maybe open the survey.
	/// </summary>
	private IEnumerator FinishEvoAndGoBack()
	{
		InputLock.Lock();
		WrestlerItem wrestler = mEvoPrevWrestler;
		EvoVfxStart = false;
		// Populated from the pre-evo item so stars and moves start from the old state and the
		// additions animate.
		PopulateAfterEvoScreen(wrestler);
		
		yield return new WaitForSeconds(mInitialWait);
		foreach(TokenTileScript tt in TokenTiles)
		{
			tt.PlayConsumeTween();
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(EvoSound);
			yield return new WaitForSeconds(mTokenVfxInterval);
		}
		
		mTweenActive = true;			
		mEvoIntro.PlayWithCallback(OnAnimationFinish);
		while(mTweenActive)
			yield return null;
		
		// Opening the gate only after the intro tween ends makes every star coroutine start its
		// stagger from this point.
		EvoVfxStart = true;
		yield return new WaitForSeconds(mMoveUnlockTweenWait);
		
		// retrive updated information
		wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m=>m.Form.SSGroup.ID == mEvoPrevWrestler.Form.SSGroup.ID);
		// The refreshed entry is found by superstar group rather than by form, and its ability
		// count decides which move tiles are new.
		int new_ability_count = wrestler.GetUnlockedAbilityCount();
		// Starting at the old tile count adds only new moves. For example, 3 moves before and 4
		// after adds and animates index 3 only.
		for(int i = MoveTiles.Count; i < new_ability_count; ++i) 
		{
			AddMoveTile(wrestler, i);
			MoveTiles[i].PlayUpgradeTween();
		}
		
		// badge count computation
		var trainer_count_pre = MiscParams.GetTrainerSlotCountForWrestler(mEvoPrevWrestler.Form);
		var trainer_count_now = MiscParams.GetTrainerSlotCountForWrestler(wrestler.Form);
		// Badge stacks are raised only by positive differences in trainer slots or unlocked moves
		// between the old and new forms.
		int trainer_increase = trainer_count_now - trainer_count_pre;
		int move_increase = wrestler.GetUnlockedAbilityCount() - mEvoPrevWrestler.GetUnlockedAbilityCount();
		if( trainer_increase > 0 ) // trainer stack info update
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetSSBadgeStackInfo("SSBadge_Trainer", wrestler.Form.SSGroup.ID, trainer_increase);
		if( move_increase > 0 ) // move stack info update
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetSSBadgeStackInfo("SSBadge_Move", wrestler.Form.SSGroup.ID, move_increase);
		
		
		// Runs alongside this coroutine; the max-level text updates after mLevelTextUpdateWait.
		StartCoroutine(EvoMaxLevelUpSequence(wrestler));
		
		yield return new WaitForSeconds(mContinueButtonTweenWait);
		
		// Checks whether the new form already has the tokens for its next step; the result is
		// reported to analytics.
		bool bHasAllTokens = IsEvoRequiredTokenMeet(wrestler.Form.ID);
		
		RosterInventoryController _screen = Singleton<UIManager>.Instance.GetScreen<RosterInventoryController>();
		// Stays 0 when the roster inventory screen cannot be found.
		int _collection_count = 0;
		if( _screen != null )
		{
			_collection_count = _screen.COLLECTION_COUNT;
		}
		
		Singleton<WPAnalyticsManager>.Instance.TrackSSLevelup(wrestler, mPrevStats, GetPlayerStats(wrestler), !mAwakening, bHasAllTokens, mEvoCostInSoftCurrency, mAwakening, _collection_count, false);
		Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplumSS();
		
		// Input is released before the click wait, so OnClickBack can be pressed to end the wait.
		InputLock.ForceUnlock();
		
		// Wait for click to continue
		mWaitForClick = true;
		while(mWaitForClick)
			yield return null;
		mEvoPrevWrestler = null;
		
		//Ask for EVO survey to the users
		if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced("Survey4") && !mAwakening)
		{
			// Runs once per player, and only after an evolution, not an awakening. The flag is set
			// and saved before the jump.
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience("Survey4");
			Singleton<GameNoticeManager>.Instance.JumpToSurvey("!!Survey_Url4");
			Singleton<PlayerInfoScript>.Instance.SaveWP();
		}
	}

	/// <summary>
	/// Only success starts the finish sequence. On failure the screen stays as it was.
	/// </summary>
	private void EvoCallback(bool success, Dictionary<string, object> dict) 
	{
		if(success) 
		{
			StartCoroutine(FinishEvoAndGoBack());
		} 
	}
	
	/// <summary>
	/// Shows the new level over the new cap after a short wait, plays the level-up effect on
	/// mMaxLevelUpRoot when set, and always plays the sound.
	/// </summary>
	private IEnumerator EvoMaxLevelUpSequence(WrestlerItem wrestler)
	{
		yield return new WaitForSeconds(mLevelTextUpdateWait);
			
		string _maxLevelText = string.Format("{0} / {1}", wrestler.Level, wrestler.Form.MaxLevelAfterEvo.ToString());	
		MaxLevelAfterEvo.text = _maxLevelText;
		if(mMaxLevelUpRoot != null)
		{
			PlayLevelUpVFX(mMaxLevelUpRoot.transform);
		}
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LevelUpSound);
	}
	
	/// <summary>
	/// Fuse result sequence. It shows the original's level text, builds the stars, waits, plays the
	/// optional label tween, adds moves the fused item has beyond the original's count, raises the
	/// max level, syncs state data, then waits for the click.
	/// </summary>
	private IEnumerator FinishFuseAndGoBack(WrestlerItem _org, WrestlerItem _fused) 
	{
		InputLock.Lock();
		
		string _maxLevelText = string.Format("{0} / {1}", _org.Level.ToString(), _org.Form.MaxLevelAfterEvo.ToString());	
		MaxLevelAfterEvo.text = _maxLevelText;
		
		EvoVfxStart = false;
		PopulateAfterFuseScreen(_org, _fused);
		// Opened at once because the fuse stars already carry mFuseTweenWait in their delays.
		EvoVfxStart = true;
		
		yield return new WaitForSeconds(mFuseTweenWait);
		
		if(mFuseLabelIntro != null)
		{
			mTweenActive = true;			
			mFuseLabelIntro.PlayWithCallback(OnAnimationFinish);
			while(mTweenActive)
				yield return null;
		}
		
		// retrive updated information
		int new_ability_count = _fused.GetUnlockedAbilityCount();
		for(int i = MoveTiles.Count; i < new_ability_count; ++i) 
		{
			AddMoveTile(_fused, i);
			MoveTiles[i].PlayUpgradeTween();
		}
		
		StartCoroutine(EvoMaxLevelUpSequence(_fused));
		
		InputLock.ForceUnlock();
		
		// Update Data
		var gdata = Singleton<PlayerInfoScript>.Instance.StateData;
		// Each non-null slot holding the same superstar group is replaced by the saved item whose
		// form matches the fused form; if there is no saved match, the slot keeps its old value.
		for(int i=0; i<gdata.PlayerWrestlers.Length; ++i) 
		{
			if(gdata.PlayerWrestlers[i] != null && gdata.PlayerWrestlers[i].Form.SSGroup.ID == _fused.Form.SSGroup.ID ) 
			{
				WrestlerItem _w = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m=>m.Form.ID == _fused.Form.ID);
				if( _w != null )
				{
					gdata.PlayerWrestlers[i] = _w;
				}
			}
		}
		
		// Wait for click to continue
		mWaitForClick = true;
		while(mWaitForClick)
			yield return null;
	}
	#endregion
	
	/// <summary>
	/// Releases whichever finish coroutine is waiting for a click, then closes the screen.
	/// </summary>
	public void OnClickBack()
	{
		mWaitForClick = false;
		TweenAutomatically = true;
		CloseScreen();
	}
	
	/// <summary>
	/// Waits each frame until the popup controller reports Untouchable priority, then confines
	/// input to this screen again. It is started after each prompt or message on this screen
	/// closes.
	/// </summary>
	IEnumerator SimpelPopupObserver()
	{
		while(Singleton<SimplePopupController>.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.Untouchable)
		{
			yield return null;
		}
		
		InputLockExceptThis(true);
		yield break;
	}
	
	private void EvoCancel() {
		StartCoroutine (SimpelPopupObserver ());
	}
	#region Popup Generators
	private void ShowNotMaxYetPopup() {
		string _title = LORNETIALocalization.Get("!!NOT_MAX_TITLE");
		string _description = mTargetSS.Form.Name + LORNETIALocalization.Get("!!NOT_MAX_DESCRIPTION");
		
		Singleton<SimplePopupController>.Instance.ShowMessage( _title, _description, BackToEvolveMenu, SimplePopupController.PopupPriority.Normal );
		Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
	}

	private void DontHaveAllEvoTokens() {
		string _title = LORNETIALocalization.Get("!!NEED_TOKENS_TITLE");
		string localization_key;
		if(mTargetSS.CanEvolve() == true ) 
		{
			localization_key = "!!NEED_EVO_TOKENS_DESCRIPTION";
		} 
		else 
		{
			localization_key = "!!NEED_AWAKEN_TOKENS_DESCRIPTION";
		}
		string _description = string.Format( LORNETIALocalization.Get(localization_key), mTargetSS.Form.Name );

		Singleton<SimplePopupController>.Instance.ShowMessage( _title, _description, BackToEvolveMenu, SimplePopupController.PopupPriority.Normal );
		
		// The upsell appears only when the popup has a cell panel. The gem type index picks an
		// entry from the upsell list, and an index past its end falls back to the no-token sell
		// id. A bag already listed is shown at once; otherwise the list is requested first.
		if(Singleton<SimplePopupController>.Instance.CellPanel_Root != null)
		{
			int gem_type = Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(mTargetSS.GetMainGemType());
			
			string _gb_id = MiscParams.NoToken_SellItem_ID;
			if(gem_type < MiscParams.GrabBagID_Token_Upsell.Length)
			{
				_gb_id	= MiscParams.GrabBagID_Token_Upsell[gem_type];
			}
			
			if(Singleton<GrabBagManager>.Instance.purchaseableGrabBags.ContainsKey(_gb_id))
			{
				RequestPurchasableBagsCallback(true);
			}
			else
			{
				Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, RequestPurchasableBagsCallback, false);
			}
		}
		
		Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
	}
	
	/// <summary>
	/// Ignores success. It clears the panel, recomputes the same bag id from the gem type, and adds
	/// a sell panel for it.
	/// </summary>
	private void RequestPurchasableBagsCallback( bool success )
	{
		Singleton<SimplePopupController>.Instance.CellPanel_Root.transform.DestroyAllChildren();
		Singleton<SimplePopupController>.Instance.CellPanel_Root.SetActive(true);
		GameObject _table = null;
		
		int gem_type = Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(mTargetSS.GetMainGemType());
		
		string _gb_id = MiscParams.NoToken_SellItem_ID;
		if(gem_type < MiscParams.GrabBagID_Token_Upsell.Length)
		{
			_gb_id	= MiscParams.GrabBagID_Token_Upsell[gem_type];
		}
		
		_table = Singleton<GrabBagManager>.Instance.AddGrabBagSellPanel( OnProcessGrabBagTile , Singleton<SimplePopupController>.Instance.CellPanel_Root , mSellPanel_Prefab , _gb_id , null );
	}
	
	/// <summary>
	/// Always closes the popup. Only offer tiles push the grab bag screen with their bag info;
	/// other tiles just close it.
	/// </summary>
	public void OnProcessGrabBagTile( StoreTile tile )
	{
		Singleton<SimplePopupController>.Instance.OnClickClose();
		
		if( tile as StoreOfferTile )
		{
			StoreOfferTile _sellTile = tile as StoreOfferTile;
		
			ScreenInfo _screenInfo = new ScreenInfo();
			_screenInfo.Add("grabbag",_sellTile.grabBagInfo);
			Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", _screenInfo);
		}
	}

	private void ShowNoMoneyPopup() {
		string _title = LORNETIALocalization.Get("!!NEED_MONEY_TITLE");
		string _description = LORNETIALocalization.Get("!!NEED_MONEY_DESCRIPTION");
		
		Singleton<SimplePopupController>.Instance.ShowMessage( _title, _description, BackToEvolveMenu, SimplePopupController.PopupPriority.Normal );
		Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
	}
	
	private void BackToEvolveMenu() 
	{
		StartCoroutine(SimpelPopupObserver());
	}

	#endregion

	/// <summary>
	/// Creates the effect under the max-level text, then moves it under the particle canvas and
	/// onto that canvas's layer.
	/// </summary>
	public void PlayLevelUpVFX()
	{
		GameObject _effect = MaxLevelAfterEvo.transform.InstantiateAsChild(EvoVFXPrefab);
		_effect.transform.SetParent(Singleton<ParticleCanvasController>.Instance.transform);
		_effect.ChangeLayer(Singleton<ParticleCanvasController>.Instance.gameObject.layer);
	}
	
	/// <summary>
	/// Same as the other overload, but parents the effect to _tr while still using the particle
	/// canvas layer.
	/// </summary>
	public void PlayLevelUpVFX(Transform _tr)
	{
		GameObject _effect = MaxLevelAfterEvo.transform.InstantiateAsChild(EvoVFXPrefab);
		_effect.transform.SetParent(_tr);
		_effect.ChangeLayer(Singleton<ParticleCanvasController>.Instance.gameObject.layer);
	}
	
	/// <summary>
	/// Locking leaves only raycasters on this screen's own object enabled and records every other
	/// one it disables. Unlocking enables every raycaster found and every recorded one, then clears
	/// the record. Recorded entries that were destroyed meanwhile are skipped.
	/// </summary>
	private void InputLockExceptThis(bool shouldLock)
	{
		UnityEngine.UI.GraphicRaycaster[] raycasters = (UnityEngine.UI.GraphicRaycaster[])FindObjectsOfType(typeof(UnityEngine.UI.GraphicRaycaster));
		foreach (var raycaster in raycasters)
		{
			if (shouldLock)
			{
				raycaster.enabled = raycaster.gameObject == this.gameObject;
				if (!raycaster.enabled)
				{
					disabledRaycasters.Add(raycaster);
				}
			}
			else
			{
				raycaster.enabled = true;
			}
		}
		if (!shouldLock)
		{
			foreach (var raycaster in disabledRaycasters)
			{
				if(raycaster != null)
				{
					raycaster.enabled = true;
				}
			}
			disabledRaycasters.Clear();
		}
	}
	
	#region UIScreen
	public override void Setup()
	{
	}
	
	/// <summary>
	/// Reads Mode, SS_Org, SS_Fused and CurrentXp from ScreenInfo, each optional. A Mode string
	/// that is not a MenuMode name makes Enum.Parse throw. Without Mode, evo mode runs.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		mMode = MenuMode.Evo;
		
		string _ss_org_id = string.Empty;
		string _ss_fused_id = string.Empty;
		int _current_level = 1;
		
		if(info != null)
		{
			if(info.KeyExists("Mode")) 
			{
				string _mode = info.Get<string>("Mode");
				if(!string.IsNullOrEmpty(_mode))
				{
					mMode = (MenuMode)Enum.Parse(typeof(MenuMode),_mode);
				}
			}
			
			if(info.KeyExists("SS_Org"))
			{
				_ss_org_id = info.Get<string>("SS_Org");
			}
			
			if(info.KeyExists("SS_Fused"))
			{
				_ss_fused_id = info.Get<string>("SS_Fused");
			}
			
			if(info.KeyExists("CurrentXp"))
			{
				_current_level = info.Get<int>("CurrentXp");
			}
		}
		
		TweenAutomatically = true;
		
		switch(mMode)
		{
			case MenuMode.Evo:
			WrestlerItem _mainSS = null;
			
			foreach(GameObject obj in mTokenInfoObject) 
			{
				if(obj != null) 
				{
					obj.SetActive(true);
				}
			}
			
			mTextEvo.text = LORNETIALocalization.Get("");
			
			if(!string.IsNullOrEmpty(_ss_org_id))
			{
				// With no SS_Org the argument stays null, and Populate falls back to the current
				// wrestler.
				_mainSS = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(_ss_org_id);
			}
			
			Populate(_mainSS);
			break;
			
			case MenuMode.Fuse:
			TweenAutomatically = false;
			
			foreach(GameObject obj in mTokenInfoObject) 
			{
				if(obj != null) 
				{
					obj.SetActive(false);
				}
			}
			
			// Fuse mode builds new items from the ids instead of loading saved ones. The
			// original's Xp comes from CurrentXp (default 1), and the fused item is set to the
			// original's level.
			WrestlerItem _org = new WrestlerItem(_ss_org_id, 0);
			WrestlerItem _fused = new WrestlerItem(_ss_fused_id, 0);
			_org.Xp = _current_level;
			_fused.SetWrestlerLevel(_org.Level, 1);
			
			if(mFuseIntro != null) 
			{
				mFuseIntro.Play();
			}
			mTextEvo.text = LORNETIALocalization.Get("!!FUSE");
			StartCoroutine (FinishFuseAndGoBack(_org, _fused));
			break;
		}

		// The fuse coroutine keeps running after this returns.
		return base.PushRoutine(info);
	}

	/// <summary>
	/// Restores every raycaster this screen disabled and unhooks the tile callbacks before the base
	/// pop runs.
	/// </summary>
	public override IEnumerator PopRoutine()
	{
		TweenAutomatically = true;
		InputLockExceptThis(false);
		TokenTilesCleanUp();
		
		Singleton<FrontEndWrestlerController>.Instance.SwitchWrestlerCam(WrestlerCamMode.FaceSide);
		
		return base.PopRoutine();
	}
	
	private void TokenTilesCleanUp()
	{
		foreach (TokenTileScript tt in TokenTiles)
		{
			tt.OnClickCallback -= OnClickTokenTile;
		}
		TokenTiles.Clear();
	}
	
	/// <summary>
	/// Recomputes the token tiles, the evo state and the cost whenever the screen regains focus.
	/// </summary>
	public override void OnFocus()
	{
		Populate();
		base.OnFocus();
	}
	
	/// <summary>
	/// A tile whose NotEnoughGroup is active shows the shortage popup. Otherwise the token modal
	/// opens with the player's stock, which stays 0 when the token is not in the dictionary.
	/// </summary>
	private void OnClickTokenTile(TokenTileScript script)
	{
		TokenData _tData = script.Token;
		bool _checkLack = script.NotEnoughGroup.activeSelf;
	
		if(_checkLack == true)
		{
			DontHaveAllEvoTokens();
		}
		else
		{
			var _tokenDic = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Tokens;
			int _count = 0;
			_tokenDic.TryGetValue(_tData, out _count);
			
			InventoryModalsScript.ShowToken(_tData, _count, true, false, null);
		}
	}
    #endregion
}
