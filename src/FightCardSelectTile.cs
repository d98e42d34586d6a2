/*
 * A Unity UI tile that shows one fight card. Populate fills the league title, the joined status,
 * the theme colours, the edge and tile art, and a skyline picked from the league's map template,
 * then rewinds the end tween. Update writes the time left into the timer text each frame. When the
 * time reaches zero, it shows the localized ended string once, plays the end tween if one is set,
 * and calls endCallback with this tile. OnClick opens the fight card hub with this card unless the
 * fight card menu is locked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FightCardSelectTile : MonoBehaviour
{
	public Text eventTitleText;
	public Text progressText;
	public Text timerText = null;
	public Image OTAImage = null;
	public Image skylineImage = null;
	public GameObject newStackObject = null;

	public Image[] BGColor1Images = null;
	public Image[] BGColor2Images = null;
	public Image[] AccentColor1Images = null;
	public Image[] AccentColor2Images = null;
	public Image[] DarkFades = null;

	public Image OTAEdge1 = null;

	public Image ChainLink = null;
	public UITweenController endTween = null;
	
	/// <summary>
	/// Stops Update from running the end handling again; Populate clears it so a reused tile counts
	/// down afresh.
	/// </summary>
	bool mIsEnded = false;
	public Action<FightCardSelectTile> endCallback;

	/// <summary>
	/// Looked up by Populate and shown by Update once the time runs out.
	/// </summary>
	private string strEnded = string.Empty;

	// Accessors
	public FightCard currentFightCard {get; private set;}
	
	void OnEnable()
	{		
	}

	void OnDisable()
	{
		// Stops any coroutines running on this behaviour while the tile is disabled.
		this.StopAllCoroutines();
	}

	public void Populate(FightCard card)
	{
		strEnded = LORNETIALocalization.Get("!!ENDED");

		currentFightCard = card;
		if(null != currentFightCard){
			if (eventTitleText) {
				eventTitleText.text = LORNETIALocalization.Get(currentFightCard.League.Name);
			}
			
			if (progressText) {
				if (currentFightCard.Joined) {
					progressText.text = LORNETIALocalization.Get("!!FC_JOINED");
				} else {
					progressText.text = LORNETIALocalization.Get("!!FC_NOT_JOINED");
				}
			}
			
			if (null != OTAEdge1) {
				//Load Edges
				if (!string.IsNullOrEmpty(currentFightCard.Data.CardHubImageOTA)) {
					LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.CardHubImageOTA, this.OTAEdge1);
					OTAEdge1.gameObject.SetActive(true);
				} else {
					OTAEdge1.gameObject.SetActive(false);
				}
			}
			
			//Load Colors
			if(BGColor1Images.Length > 0){
				foreach(Image bgImage in BGColor1Images){
					bgImage.color = currentFightCard.Data.PrimaryColor_1;
				}
			}
			if(BGColor2Images.Length > 0){
				foreach(Image bgImage in BGColor2Images){
					bgImage.color = currentFightCard.Data.PrimaryColor_2;
				}
			}
			
			if(AccentColor1Images.Length > 0){
				foreach(Image acImage in AccentColor1Images){
					acImage.color = currentFightCard.Data.SecondaryColor_1;
				}
			}
			
			if(AccentColor2Images.Length > 0){
				foreach(Image acImage in AccentColor2Images){
					acImage.color = currentFightCard.Data.SecondaryColor_2;
				}
			}
			
			if (null != ChainLink) {
				// Modulates the image's current colour, so the result depends on the colour it
				// holds when Populate runs.
				ChainLink.color = HSVColorUtility.ModulateColorForGrayscale(ChainLink.color, 0.5f);
			}
			// Lowers each fade's current luminance by 0.72 (passed as -0.72f); null entries are
			// skipped.
			foreach (var img in DarkFades) {
				if (null != img) {
					img.color = HSVColorUtility.ModulateLuminanceByPercent(img.color, -0.72f);
				}
			}

			LeagueData league = currentFightCard.League;
			MapNodeTemplateData templateData = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID, 0);
			if (null != templateData) {
				string bgTheme = templateData.BGTheme;
				// A null theme falls back to "Generic", and "Orlando_Tut" maps to "Orlando", so
				// that theme loads "UI/Skylines/Skyline_Orlando"; with no template data the
				// skyline is left unchanged.
				if (bgTheme == null) {
					bgTheme = "Generic";
				} else if (bgTheme == "Orlando_Tut"){
					bgTheme = "Orlando";
				}
				string skylinePath = "UI/Skylines/Skyline_" + bgTheme;
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(skylinePath, skylineImage);
			}
			
			if (null != OTAImage) {
				if (!string.IsNullOrEmpty(currentFightCard.Data.BattleHubTileArt)) {
					LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.BattleHubTileArt, this.OTAImage);
				} else {
					// Default to standard image
					LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage("UI/FightCards/FrontEnd_Fight_Panel_FightCard_Background", this.OTAImage);
				}
			}
		}

		if(null != endTween){
			endTween.ResetToBeginning();
		}
		
		// Lets Update resume the countdown for the newly populated card.
		mIsEnded = false;
	}
	
	public void OnClick()
	{
		bool isAvailable = Singleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.FightCard);
		// A locked menu is handed to BottomMenuController and the hub screen is not pushed.
		if(!isAvailable){
			Singleton<BottomMenuController>.Instance.HandleOnClickLockedMenu(MenuType.FightCard);
			return;
		}
		
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		// The card travels to the hub screen under the key "FightCard".
		info.Add("FightCard", currentFightCard);
		
		Singleton<UIManager>.Instance.QueuePush("frontEnd_fight_card_hub", info);
	}
	
	//-------------------------------------------------------------------------
	void Update()
	{
		if (mIsEnded)
			return;
		
		uint duration = currentFightCard.GetTimeRemaining();
		// The remaining time is unsigned, so zero is the only value that ends the card; otherwise
		// it is cast to int for the days string.
		if (duration > 0) {
			timerText.text = PlayerInfoScript.BuildSeasonDaysString((int)duration);
			return;
		} else {
			// Set before the tween or callback runs, so the end handling fires only once while the
			// tween plays over later frames.
			mIsEnded = true;
			timerText.text = strEnded;

			if (null != endTween) {
				// The callback waits until the tween finishes; without a tween it is called at
				// once below.
				endTween.PlayWithCallback(() => { 
					if (null != endCallback)
						endCallback(this);
				});
			} else {
				if (null != endCallback)
					endCallback(this);
			}
		}
	}
}
