/*
 * Runs a rotating character preview panel. When data is ready, Update calls Init once, which fills
 * preview_list (tutorial entries, the first set whose server-time window is open, or the default
 * set) and shows the entry at current_index. Each entry is shown either as a 3D model, loaded by a
 * coroutine under the actor group's spawn point, or as a 2D portrait on low-end devices with
 * low-res sprites enabled. A timer in Update advances current_index every preview_delay_timer
 * seconds. The swap runs exit tween, ExitControllerCallback, enter tween, then
 * EnterControllerCallback, which restarts the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SSPreviewController : MonoBehaviour
{
	/// <summary>
	/// Entries being cycled; created in Start unless InitWithSSID has already filled it, and
	/// rebuilt by UpdatePreviewList and InitWithSSID.
	/// </summary>
	public SSPreviewList preview_list;
	/// <summary>
	/// Fixed entries built in SetupTutorialPreviewList and used instead of live data while
	/// TutorialMode is set.
	/// </summary>
	public List<SSPreviewData> tut_preview_list;
	/// <summary>
	/// Set IDs already added by the current UpdatePreviewList pass; created in Start, so
	/// UpdatePreviewList needs Start to have run first.
	/// </summary>
	public List<string> registered_sets;
	/// <summary>
	/// Parent for the spawned actor group; when null, the group goes under this object's
	/// great-grandparent instead.
	/// </summary>
	public GameObject Group_Spawn_Node;

	/// <summary>
	/// Model now on screen; ExitControllerCallback destroys it and replaces it with next_ss_object.
	/// </summary>
	public GameObject current_ss_object;
	/// <summary>
	/// Model loaded by the coroutine and held inactive until the exit tween finishes.
	/// </summary>
	public GameObject next_ss_object;
	/// <summary>
	/// Index into preview_list of the entry shown; wraps to 0 past the end.
	/// </summary>
	public int current_index;
	public SSPreviewPanel current_panel;
	public UITweenController exit_controller;
	public UITweenController enter_controller;
	public Image SkinIcon;
	public UITweenController ShowSkinIncludedTween;
	public UITweenController HideSkinIncludedTween;

	public SSPreviewActorGroupScript preview_script;

	/// <summary>
	/// Time.time when the current preview began; the timer compares against it.
	/// </summary>
	private float mStartTimer;
	/// <summary>
	/// Cycling runs only while this is true; EnterControllerCallback sets it and the swap clears
	/// it, so at most one swap runs at a time.
	/// </summary>
	private bool mTimerFlag;
	/// <summary>
	/// Guards Init in Update so it runs only the first frame data is present.
	/// </summary>
	private bool mDataLoaded;

	// Loot image and stars
	public Image ClassIcon;
    public Text Talent;
    public Button JumpButton;
    public Text ButtonLabel;
    public Sprite[] StarSprites;

	// for low end devices
	public bool enable_low_res_sprites;
	/// <summary>
	/// Uniform scale for current_ss_object, applied in Update when its scale is zero.
	/// </summary>
	private float current_body_scale;
	/// <summary>
	/// Scale that goes with next_ss_object and moves to current_body_scale on swap.
	/// </summary>
	private float next_body_scale;
	public bool pause_preview;

	/// <summary>
	/// Passed by Init to ProcessPreview3dModel for the first model.
	/// </summary>
	public bool runAsCoroutine_First = false;

	/// <summary>
	/// Set by InitWithSSID so EnterControllerCallback never restarts cycling for a single fixed
	/// preview.
	/// </summary>
	private bool mNoTimer;

	/// <summary>
	/// Set by InitWithSSID so Start and Init keep its one-entry list instead of replacing it.
	/// </summary>
	private bool mDoNotUpdatePreviewList;

	/// <summary>
	/// True while the 3D load coroutine runs; every exit from it clears the flag.
	/// </summary>
	private bool mPreviewModelInProcess;
	public bool PreviewModelInProcess { get { return mPreviewModelInProcess; } }

	//	Tutorial specific items
	public bool TutorialMode;
	/// <summary>
	/// Spawned actor group, hidden and shown again with this component in OnDisable and OnEnable.
	/// </summary>
	private GameObject actor_group_obj;

	private float last_delay_timer;
	/// <summary>
	/// Seconds each preview stays up before the timer moves on.
	/// </summary>
	public float preview_delay_timer = 10f;
	private bool first_time = true;

	/// <summary>
	/// Builds the tutorial list before any preview list exists, so TutorialMode is settled before
	/// Init reads it.
	/// </summary>
	private void Start()
	{
		SetupTutorialPreviewList();

		if (!mDoNotUpdatePreviewList)
		{
			preview_list = new SSPreviewList();
		}

		// The 3D actor group is loaded unless the device is low-end and low-res sprites are
		// enabled; in that case the 2D portrait path is used.
		if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
		{
			LoadPreviewActorGroup();
		}

		registered_sets = new List<string>();
	}

	/// <summary>
	/// Adds three fixed entries and turns on TutorialMode while the first-time tutorial is not
	/// complete; OnEnable turns it off once it is.
	/// </summary>
	private void SetupTutorialPreviewList()
	{
		tut_preview_list = new List<SSPreviewData>();
		// Stars 1 and tier 3 later resolve, through GetDataFromWreslterID, to the ID
		// "SS_StarA_Tshirt_1Star_Bronze".
		InitTutListWithSSID("SS_StarA_Tshirt", tut_preview_list, 1, 3);
		InitTutListWithSSID("SS_StarB_Tattoo", tut_preview_list, 1, 3);
		InitTutListWithSSID("SS_StarC_Current", tut_preview_list, 1, 2);

		if ( !Singleton<TutorialController>.Instance.IsFTUEComplete( ) )
		{
			TutorialMode = true;
		}
	}

	/// <summary>
	/// Creates the 3D preview rig from a resource prefab and copies its spawn point, camera and
	/// render texture into current_panel for the load coroutine to use.
	/// </summary>
	private void LoadPreviewActorGroup()
	{
		GameObject obj = null;
		GameObject actor_group_object = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("UI/SSPreview/Preview_Actor_Group");

		if (actor_group_object != null)
		{
			if (Group_Spawn_Node != null)
			{
				obj = Group_Spawn_Node.InstantiateAsChild(actor_group_object);
			}
			else
			{
				// With no spawn node, the group is placed three parents up from this object; this
				// fails if that hierarchy is shorter.
				obj = gameObject.transform.parent.gameObject.transform.parent.gameObject.transform.parent.gameObject.InstantiateAsChild(
                    actor_group_object);
			}

			if (Group_Spawn_Node != null)
			{
				Group_Spawn_Node.SetActive(true);
			}
		}
			
		if (obj != null)
		{
			actor_group_obj = obj;
			preview_script = obj.GetComponent<SSPreviewActorGroupScript>();
		
			Quaternion q = Quaternion.identity;

			if (preview_script != null)
			{
				current_panel.spawn_point = preview_script.spawn_point;
				current_panel.panel_camera = preview_script.panel_camera;
				current_panel.texture_object = preview_script.texture_object;

				// Moves the texture from the spawned group onto this object so it sits in this
				// panel's UI.
				current_panel.texture_object.gameObject.transform.SetParent(gameObject.transform);

				q.eulerAngles = Vector3.zero;
				current_panel.texture_object.gameObject.transform.localRotation = q;

				// First sibling puts the texture before this object's other children in draw
				// order.
				current_panel.texture_object.gameObject.transform.SetAsFirstSibling();

				// Cancels this object's local offset: for a local position of (50, 20) the texture
				// moves by (-50, +20).
				current_panel.texture_object.gameObject.transform.AddLocalPositionX(-1.0f*gameObject.transform.localPosition.x);
				current_panel.texture_object.gameObject.transform.AddLocalPositionY(+1.0f*gameObject.transform.localPosition.y);
			}

			// The group itself is turned 180 degrees about Y.
			q.eulerAngles = new Vector3(0,180.0f,0);
			obj.transform.localRotation = q;
			obj.transform.SetAsFirstSibling();
		}
	}

	/// <summary>
	/// Builds one preview entry from a wrestler group ID, stars and tier through the same
	/// dictionary shape that SSPreviewData.Populate reads, and appends it to target_list.
	/// </summary>
	public void InitTutListWithSSID(string _ssid, List<SSPreviewData> target_list, int stars, int tier)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["ID"] 					= "Custom"+_ssid;		// it should be a unique value always, so ID is used.
		dict["WrestlerGroupID"] 	= _ssid;
		dict["Stars"] 				= stars;
		dict["Tier"] 				= tier;

		SSPreviewData new_data = new SSPreviewData();
		new_data.Populate(dict);

		target_list.Add(new_data);
	}

	/// <summary>
	/// Replaces the list with a single entry for the poster's recruitable wrestler, with an
	/// optional skin, and sets flags so Start and Init keep it and the timer never cycles. Returns
	/// with an empty list when the poster or wrestler is missing.
	/// </summary>
	public void InitWithSSID(string _ssid, SkinData skin = null)
	{
		preview_list = new SSPreviewController.SSPreviewList();

		PosterData poster_data = PosterDataManager.Instance.GetData(_ssid, true);
		if (poster_data == null)
		{
			return;
		}

		if (poster_data.WrestlerToRecruit == null)
		{
			return;
		}

		WrestlerData ssdata = poster_data.WrestlerToRecruit;

		if (ssdata == null)
		{
			return;
		}

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["ID"] 					= "Custom"+ssdata.ID;		// it should be a unique value always, so ID is used.
		dict["WrestlerGroupID"] 	= ssdata.GroupID;
		dict["Stars"] 				= ssdata.Rarity;
		// tier 0 is tier 3, tier 1 is tier 2, tier 2 is tier 1, so on and so forth...
		dict["Tier"] 				= 3;
		// Maps the item tier to the tier number that GetDataFromWreslterID reads back: BRONZE 3,
		// SILVER 2, GOLD 1; any other value keeps the default of 3.
		switch(ssdata.Tier)
		{
			case ItemTier.BRONZE:
				dict["Tier"] 		= 3;
				break;
			case ItemTier.SILVER:
				dict["Tier"] 		= 2;
				break;
			case ItemTier.GOLD:
				dict["Tier"] 		= 1;
				break;
		}


		SSPreviewData new_data = new SSPreviewData();
		new_data.Populate(dict);

		preview_list.AddSSPreview(new_data, skin);

		current_index = 0;
		mStartTimer = Time.time;
		mTimerFlag = false;
		mDoNotUpdatePreviewList = true;
		mNoTimer = true;
	}

	/// <summary>
	/// Redraws the current entry, choosing the 3D or 2D path by the same device test as Init.
	/// </summary>
	public void RefreshSS(bool runAsCoroutine = false)
	{
		if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
		{
			ProcessPreview3dModel(runAsCoroutine);
		}
		else
		{
			ProcessPreview2dPortrait();
		}
	}

	/// <summary>
	/// Clears the panel, rebuilds the list unless InitWithSSID locked it, starts the timer, and
	/// shows entry 0.
	/// </summary>
	public void Init()
	{
		current_index = 0;
		InitPanelInfo();

		if (!mDoNotUpdatePreviewList)
		{
			UpdatePreviewList();
			mStartTimer = Time.time;
			mTimerFlag = true;
		}

		if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
		{
			ProcessPreview3dModel(runAsCoroutine_First);
		}
		else
		{
			ProcessPreview2dPortrait();
		}

        if (ButtonLabel != null)
        {
            ButtonLabel.text = LORNETIALocalization.Get("!!BUTTON_FIND_IN_LOOT");
        }
	}

	/// <summary>
	/// Picks content: in tutorial mode, all tutorial entries. Otherwise it takes the first
	/// non-default set whose start and end times bracket server time, adds every entry with that
	/// set ID, and stops. If nothing was added, it uses the default set.
	/// </summary>
	public void UpdatePreviewList()
	{
		registered_sets.Clear();

		preview_list.Clear();

		if ( TutorialMode )
		{
			for ( int index = 0 ; index < tut_preview_list.Count ; ++ index )
			{
				preview_list.AddSSPreview( tut_preview_list[index], null );
			}
			return;
		}

		int count = SSPreviewDataManager.Instance.GetDataCount();

		for (int i = 0; i < count; i++)
		{
			SSPreviewData data = SSPreviewDataManager.Instance.GetData(i);

			if (data.SetID == "DefaultSet")
			{
				continue;
			}

			// Both bounds are strict, so an entry whose start or end equals server time is not
			// active.
			if (TFUtils.ServerTimeUtc < data.EndTime &&
			    TFUtils.ServerTimeUtc > data.StartTime &&
			    !IsSetRegistered(data.SetID))
			{
				registered_sets.Add(data.SetID);
				FindSetID(data.SetID, preview_list);
				break;
			}
		}

		if (preview_list.Count == 0)
		{
			SetDefaultSetList();
		}
	}

	private bool IsSetRegistered(string id)
	{
		for (int i = 0; i < registered_sets.Count; i++)
		{
			if (id == registered_sets[i])
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Adds every entry tagged DefaultSet, looking up skins from loot where dev skins are active.
	/// </summary>
	private void SetDefaultSetList()
	{
		preview_list.Clear();

		int count = SSPreviewDataManager.Instance.GetDataCount();

		for (int i = 0; i < count; i++)
		{
			SSPreviewData data = SSPreviewDataManager.Instance.GetData(i);

			if (data.SetID == "DefaultSet")
			{
				preview_list.AddSSPreviewWithSkinInLoot(data);
			}
		}
	}

	/// <summary>
	/// Appends every entry whose SetID matches, in data-manager order.
	/// </summary>
	private void FindSetID(string id, SSPreviewController.SSPreviewList target_list)
	{
		if (target_list == null)
		{
			return;
		}

		int count = SSPreviewDataManager.Instance.GetDataCount();

		for (int i = 0; i < count; i++)
		{
			SSPreviewData data = SSPreviewDataManager.Instance.GetData(i);

			if (data.SetID == id)
			{
				target_list.AddSSPreviewWithSkinInLoot(data);
			}
		}
	}

	/// <summary>
	/// Resolves preview data to wrestler data. With stars and tier both 0, it returns the first
	/// wrestler with a matching GroupID. Otherwise, or if none matched, it builds an ID such as
	/// group "G", stars 3, tier 2 giving "G_3Star_Silver" (tier 1 Gold, anything else Bronze) and
	/// returns the exact match, or null.
	/// </summary>
	public WrestlerData GetDataFromWreslterID(string group_id, int stars = 0, int tier = 0)
	{
        int data_count;
        int i;
        
        if (stars == 0 && tier == 0)
        {
            data_count = WrestlerDataManager.Instance.GetDataCount();

            for (i = 0; i < data_count; i++)
            {
                WrestlerData data = WrestlerDataManager.Instance.GetData(i);

                if (data.GroupID == group_id)
                {
                    return data;
                }
            }
        }

        string result_tier = "Bronze";
        if (tier == 2)
        {
            result_tier = "Silver";
        }
        else if (tier == 1)
        {
            result_tier = "Gold";
        }

        string final_id = group_id + "_" + stars + "Star" + "_" + result_tier;

        for (i = 0; i < WrestlerDataManager.Instance.GetDataCount(); i++)
        {
            WrestlerData data = WrestlerDataManager.Instance.GetData(i);

            if (data.ID == final_id)
            {
                return data;
            }
        }

		return null;
	}

	/// <summary>
	/// Runs when the exit tween ends. On the 3D path it destroys the old model, promotes the staged
	/// one, refreshes text and plays the enter tween. On the 2D path it loads the next portrait
	/// instead. Either way it then asks the memory manager to unload unused assets.
	/// </summary>
	public void ExitControllerCallback()
	{
		if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
		{

			if (current_ss_object != null)
			{
				Destroy(current_ss_object);
			}

			current_ss_object = next_ss_object;
			current_body_scale = next_body_scale;

			next_ss_object = null;

			if (current_ss_object != null)
			{
				current_ss_object.SetActive(true);
			}

			UpdatePanelInfo();

			if (enter_controller != null)
			{
				enter_controller.PlayWithCallback(EnterControllerCallback, true);
			}
			else
			{
				EnterControllerCallback();
			}
		}
		else
		{
			ProcessPreview2dPortrait();
		}

        LORNETIASingleton<LORNETIAMemoryManager>.Instance.StartCoroutine(LORNETIASingleton<LORNETIAMemoryManager>.Instance.UnloadUnusedAssetsCoroutine());
	}

	/// <summary>
	/// Ends a swap by restarting the delay from now; mNoTimer keeps cycling off for InitWithSSID
	/// previews.
	/// </summary>
	public void EnterControllerCallback()
	{
		mStartTimer = Time.time;
		mTimerFlag = true;
		if (mNoTimer)
		{
			mTimerFlag = false;
		}
	}

	/// <summary>
	/// Hides the parent of an empty sales text and shows it otherwise, testing the fields in order
	/// 1, 2, 3 and acting on the first that is not null.
	/// </summary>
	public void CheckSalesTextDisplay()
    {
        if (current_panel.sales_text_1 != null)
        {
            if (current_panel.sales_text_1.text == string.Empty)
            {
                current_panel.sales_text_1.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                current_panel.sales_text_1.transform.parent.gameObject.SetActive(true);
            }
        }
        else if (current_panel.sales_text_2 != null)
        {
            if (current_panel.sales_text_2.text == string.Empty)
            {
                current_panel.sales_text_2.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                current_panel.sales_text_2.transform.parent.gameObject.SetActive(true);
            }
        }
        else if (current_panel.sales_text_3 != null)
        {
            if (current_panel.sales_text_3.text == string.Empty)
            {
                current_panel.sales_text_3.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                current_panel.sales_text_3.transform.parent.gameObject.SetActive(true);
            }
        }
    }

	/// <summary>
	/// Blanks every panel text, hides the stars and the jump button; used before the first preview
	/// and on reset.
	/// </summary>
	public void InitPanelInfo()
	{
		if (current_panel.sales_text_1 != null)
		{
			current_panel.sales_text_1.text = string.Empty;
		}

		if (current_panel.sales_text_2 != null)
		{
			current_panel.sales_text_2.text = string.Empty;
		}

		if (current_panel.sales_text_3 != null)
		{
			current_panel.sales_text_3.text = string.Empty;
		}

		CheckSalesTextDisplay();

		if (current_panel.ss_name != null)
		{
			current_panel.ss_name.text = string.Empty;
		}

		if (current_panel.ss_nickname != null)
		{
			current_panel.ss_nickname.text = string.Empty;
		}

		if (current_panel.ss_talent != null)
		{
			current_panel.ss_talent.text = string.Empty;
		}

        if (StarSprites.Length > 0)
        {
            current_panel.DisplayStars(false, -1, null);
        }

		if (JumpButton != null)
        {
            JumpButton.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Fills the panel from preview_list[current_index], or blanks the texts when empty is true. It
	/// still reads wrestler data, so the current entry must resolve to a wrestler with at least one
	/// innate card.
	/// </summary>
	public void UpdatePanelInfo(bool empty = false) // make texts empty
	{
		if (current_panel.sales_text_1 != null)
		{
			current_panel.sales_text_1.text = !empty ? LORNETIALocalization.Get(preview_list[current_index].SalesText1) : string.Empty;
		}

		if (current_panel.sales_text_2 != null)
		{
			current_panel.sales_text_2.text = !empty ? LORNETIALocalization.Get(preview_list[current_index].SalesText2) : string.Empty;
		}

		if (current_panel.sales_text_3 != null)
		{
			current_panel.sales_text_3.text = !empty ? LORNETIALocalization.Get(preview_list[current_index].SalesText3) : string.Empty;
		}

		CheckSalesTextDisplay();

		WrestlerData wrestler_data = GetDataFromWreslterID(preview_list[current_index].WrestlerGroupID,
											        	   preview_list[current_index].Stars,
											        	   preview_list[current_index].Tier);

		if (current_panel.ss_name != null)
		{
			current_panel.ss_name.text = !empty ? LORNETIALocalization.Get(wrestler_data.Name) : string.Empty;
		}

		if (current_panel.ss_nickname != null)
		{
			current_panel.ss_nickname.text = !empty ? LORNETIALocalization.Get(wrestler_data.Title) : string.Empty;
			current_panel.ss_nickname.color = wrestler_data.InnateCards[0].GetGemColorForText();
		}

		WrestlerItem item = new WrestlerItem(wrestler_data, 0);
		// Talent shown is the value MaxOutWrestler returns for a fresh item built from this
		// wrestler.
		int max_talent = item.MaxOutWrestler();

		if (current_panel.ss_talent != null)
		{
			current_panel.ss_talent.text = !empty ? max_talent.ToString() : string.Empty;
		}

        if (StarSprites.Length > 0)
        {
            current_panel.DisplayStars(false, -1, null);
            // Star sprite comes from the tier: tier 1 uses index 0 and tier 3 uses index 2,
            // clamped so tier 0 gives 0 and tiers past the array give the last sprite.
            int tier_count = preview_list[current_index].Tier - 1;
            if (tier_count < 0)
            {
                tier_count = 0;
            }

            if (tier_count >= StarSprites.Length)
            {
                tier_count = StarSprites.Length - 1;
            }

            current_panel.DisplayStars(true, preview_list[current_index].Stars, StarSprites[tier_count]);
        }

        for (int i = 0; i < current_panel.ss_class_colored_sprites.Length; i++)
        {
            if (current_panel.ss_class_colored_sprites[i] != null)
            {
                current_panel.ss_class_colored_sprites[i].color = wrestler_data.InnateCards[0].GetGemColorForText();
            }
        }

        // The jump button is shown only when the entry has a deep link; the label is set only in
        // that case.
        if (string.IsNullOrEmpty(preview_list[current_index].DeeplinkUri))
        {
            if (JumpButton != null)
            {
                JumpButton.gameObject.SetActive(false);
            }
        }
        else
        {
            if (JumpButton != null)
            {
                JumpButton.gameObject.SetActive(true);
            }

            if (ButtonLabel != null)
            {
                ButtonLabel.text = !empty ? LORNETIALocalization.Get(preview_list[current_index].ButtonText) : string.Empty;
            }
        }

		// With dev skins active and a skin stored for this index, loads its icon and plays the
		// show tween; the hide tween runs when the preview swaps.
		if(UIManager.Instance.DevSkin_Active && ShowSkinIncludedTween != null && SkinIcon != null)
		{
			SkinData skin = preview_list.GetSkin(current_index);
			if(skin != null)
			{
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(skin.SkinVisual.SkinIcon,SkinIcon,null);
				ShowSkinIncludedTween.Play();
			}
		}
    }

    /// <summary>
    /// Low-end path: frees the 3D rig objects, loads the big portrait into character_texture, fills
    /// the panel and plays the enter tween. If character_texture is already gone it returns before
    /// any panel update, so cycling stops.
    /// </summary>
    public void ProcessPreview2dPortrait()
    {
        WrestlerData ssdata = GetDataFromWreslterID(preview_list[current_index].WrestlerGroupID,
                                                    preview_list[current_index].Stars,
                                                    preview_list[current_index].Tier);

        // Clear resources for 3d model
        if (current_panel.texture_object != null)
        {
            DestroyObject(current_panel.texture_object);
            current_panel.texture_object = null;
        }

        if (current_panel.panel_camera != null)
        {
            DestroyObject(current_panel.panel_camera);
            current_panel.panel_camera = null;
        }

        if (current_panel.actor_group != null)
        {
            DestroyObject(current_panel.actor_group);
            current_panel.actor_group = null;
            current_panel.spawn_point = null;
        }

        if (current_panel.character_texture == null)
        {
            return;
        }

        current_panel.character_texture.gameObject.SetActive(true);

        if (current_panel.character_texture != null)
        {
            if (current_panel.character_texture.sprite != null)
            {
                current_panel.character_texture.sprite = null;
            }

			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(ssdata.PortraitTextureBig,current_panel.character_texture,null);
        }

        UpdatePanelInfo();

        if (enter_controller != null)
        {
            enter_controller.PlayWithCallback(EnterControllerCallback, true);
        }
        else
        {
            EnterControllerCallback();
        }
    }

	/// <summary>
	/// Carries the result of an asynchronous load out of LoadResourceCallback so the coroutine can
	/// read it after the yield.
	/// </summary>
	private class LoadResourceCallbackParam
	{
		public object loadedResource = null;
	}

	private void LoadResourceCallback(object obj, object param)
	{
		LoadResourceCallbackParam cast_param = param as LoadResourceCallbackParam;
		cast_param.loadedResource = obj;
	}

	/// <summary>
	/// Starts the 3D load on this component, so stopping or disabling it ends the load too.
	/// </summary>
	public void ProcessPreview3dModel(bool runAsCoroutine = false)
    {
		StartCoroutine(ProcessPreview3dModelCoroutine(runAsCoroutine));
	}

	/// <summary>
	/// Loads and shows the model for the current entry. It resolves the wrestler by group ID only,
	/// ensures the character bundle (and the skin texture bundle for a non-default dev skin) is
	/// loaded, then loads the entrance prefab, falling back to the plain prefab. The result is
	/// instantiated inactive under the spawn point. The first model is shown at once; later ones
	/// are staged and swapped in through the exit tween.
	/// </summary>
	public IEnumerator ProcessPreview3dModelCoroutine(bool runAsCoroutine = true)
	{
		mPreviewModelInProcess = true;

		// The 3D and 2D paths do not share the panel: the portrait image is destroyed here as the
		// rig is on the 2D path.
		if (current_panel.character_texture != null)
		{
			DestroyObject(current_panel.character_texture.gameObject);
			current_panel.character_texture = null;
		}

		WrestlerData data = GetDataFromWreslterID(preview_list[current_index].WrestlerGroupID);

		if (data == null)
		{
			mPreviewModelInProcess = false;
			yield break;
		}
        
		if (current_panel.spawn_point == null)
		{
			mPreviewModelInProcess = false;
			yield break;
		}

		GameObject temp = null;
		UnityEngine.Object prefab = null;

		WrestlerItem wrestler = new WrestlerItem(data);
		// A skin stored with the entry overrides the wrestler's equipped visual for this preview.
		SkinData Skin = preview_list.GetSkin(current_index);
		if( Skin != null)
		{
			wrestler.EquipedSkinVisual = Skin.SkinVisual;
			wrestler.acquiredSkinIDs = new string[1]{Skin.SkinID};
		}

		AssetBundleType assetBundleType = AssetBundleType.None;
		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
		{
			assetBundleType = AssetBundleType.OnDemandBundle;
		}

		// An empty visual ID selects the default character bundle when dev skins are off.
		string visualId = UIManager.Instance.DevSkin_Active ? wrestler.EquipedSkinVisual.ID : string.Empty;

		if (data.characterAssetBundle == null)
		{
			yield return StartCoroutine(data.LoadCharacterAssetBundleCoroutine(visualId));
		}

		if (UIManager.Instance.DevSkin_Active && !wrestler.IsEquipedSkinVisualDefault() )
		{
			yield return StartCoroutine(wrestler.Form.LoadSSTextureAssetBundleCoroutine(wrestler.EquipedSkinVisual.ID));
		}

		LoadResourceCallbackParam param = new LoadResourceCallbackParam();
        int loadId = LORNETIASingleton<LORNETIAResourceManager>.Instance.StartLoadResourceCoroutine("Characters/" + wrestler.EntrancePrefab,
                                                                                          null,
                                                                                          wrestler.Form.GetCharacterAssetBundleName(visualId),
                                                                                          LoadResourceCallback,
                                                                                          param,
                                                                                          true,
                                                                                          assetBundleType);

        // The coroutine waits until the load ID finishes; the callback has filled param by then.
        yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.EnumerateLoadResourceCoroutine(loadId);

		object obj = param.loadedResource;
		if (obj == null)
		{
            loadId = LORNETIASingleton<LORNETIAResourceManager>.Instance.StartLoadResourceCoroutine("Characters/" + wrestler.Prefab,
                                                                                          null,
                                                                                          wrestler.Form.GetCharacterAssetBundleName(visualId),
                                                                                          LoadResourceCallback,
                                                                                          param,
                                                                                          true,
                                                                                          assetBundleType);

            yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.EnumerateLoadResourceCoroutine(loadId);

            obj = param.loadedResource;
        }
        prefab = (obj as UnityEngine.Object);

		if (prefab == null)
		{
			mPreviewModelInProcess = false;
			yield break;
		}

		// The bundle is unloaded once the prefab object is held, before instantiation.
		data.UnloadCharacterAssetBundle();
		if (prefab != null)
		{
            temp = current_panel.spawn_point.gameObject.InstantiateAsChild(prefab as GameObject) as GameObject;
			temp.AddComponent<AutoReleaseMaterial>();

			LowEndManager.FixShadersInWrestler(temp);

			temp.transform.rotation = current_panel.spawn_point.transform.rotation;
			// Kept inactive so the staged model stays hidden until the swap activates it.
			temp.SetActive(false);

			if (data.IntroWrestlerAnimator != string.Empty)
			{
				RuntimeAnimatorController roster_animator = null;
                // Works on a copy of the shared override controller so roster clips loaded for
                // this wrestler stay on this model.
                roster_animator = Instantiate(RosterAnimHolder.Instance.RosterOverrideController);

				if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
				{
					yield return StartCoroutine(RosterAnimHolder.Instance.LoadRosterPackageCo(roster_animator, wrestler));
				}
				else
				{
					RosterAnimHolder.Instance.LoadRosterPackageFromResource(roster_animator, wrestler);
				}
                if (roster_animator != null)
                {
                    Animator anim = temp.GetComponent<Animator>();
                    anim.runtimeAnimatorController = roster_animator;
                }
				data.UnloadRosterAssetBundle();
			}
		}
		else
		{
			UpdatePanelInfo(true);
		}

		if (current_panel.panel_camera == null)
		{
			mPreviewModelInProcess = false;
			yield break;
		}

		if (temp == null)
		{
			mPreviewModelInProcess = false;
			yield break;
		}

        if (preview_script != null && preview_script.introTween != null && !preview_script.inMainMenu)
        {
            preview_script.introTween.Play();
        }

		// Puts the model and all children on the layer of the panel camera's object.
		SetLayerRecursively(temp, current_panel.panel_camera.layer);

		// Nothing on screen yet, so the first model skips the exit tween.
		if (current_ss_object == null)
		{
			temp.SetActive(true);
			current_ss_object = temp;
			current_body_scale = data.SizeScale;
			UpdatePanelInfo();

			if (enter_controller != null)
			{
				enter_controller.PlayWithCallback(EnterControllerCallback, true);
			}
			else
			{
				EnterControllerCallback();
			}
		}
		else
		{
			next_ss_object = temp;
			next_body_scale = data.SizeScale;

			if (exit_controller != null)
			{
				exit_controller.PlayWithCallback(ExitControllerCallback, true);
			}
			else
			{
				ExitControllerCallback();
			}

			if(UIManager.Instance.DevSkin_Active && HideSkinIncludedTween != null && SkinIcon != null && SkinIcon.gameObject.activeInHierarchy)
			{
				HideSkinIncludedTween.PlayWithCallback((EventDelegate.Callback)delegate { SkinIcon.gameObject.SetActive(false); }, true);
			}
		}

		mPreviewModelInProcess = false;
	}

	/// <summary>
	/// Waits 0.3 seconds, then sets the DisableCloth bool on the given animator.
	/// </summary>
	private IEnumerator DisableClothAnimator(Animator anim)
	{
		yield return new WaitForSeconds(0.3f);
		anim.SetBool("DisableCloth", true);
	}
	
	/// <summary>
	/// Waits 0.6 seconds, then ends an entry exactly as a finished enter tween would, restarting
	/// the timer.
	/// </summary>
	public IEnumerator DelayedStart()
	{
		yield return new WaitForSeconds(0.6f);
		
		if (enter_controller != null)
		{
			enter_controller.PlayWithCallback(EnterControllerCallback, true);
		}
		else
		{
			EnterControllerCallback();
		}
	}

	/// <summary>
	/// Sets the layer on the object and, depth first, on every descendant.
	/// </summary>
	private void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (obj == null)
		{
			return;
		}

		obj.layer = newLayer;

		foreach (Transform child in obj.transform)
		{
			if (child == null)
			{
				continue;
			}

			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	/// <summary>
	/// Pausing stops the timer in place and turns cloth off. Resuming resets the start time, so the
	/// full delay runs again instead of swapping at once.
	/// </summary>
	public void PausePreview(bool flag)
	{
		pause_preview = flag;

		if (!flag)
		{
			mStartTimer = Time.time;
		}

		if (current_ss_object != null)
		{
			ActivateClothObject(current_ss_object.transform, !flag);
		}
	}

	/// <summary>
	/// Called each frame from Update. Once the delay has passed it clears the flag, so this fires
	/// once per swap, advances the index with wrap-around (with 3 entries, index 2 goes to 0), and
	/// starts the 3D load or the 2D exit tween.
	/// </summary>
	private void UpdatePreviewTimer()
	{
		if (!mTimerFlag)
		{
			return;
		}

		if (pause_preview)
		{
			return;
		}

		if (!enabled)
		{
			return;
		}

		if ((Time.time - mStartTimer) > preview_delay_timer)
		{
			mTimerFlag = false;
			current_index++;

			if (current_index >= preview_list.Count)
			{
				current_index = 0;
			}
            
			if (!KFFLODManager.IsLowEndDevice() || !enable_low_res_sprites)
			{
				ProcessPreview3dModel(true);
			}
			else
			{
				if (exit_controller != null)
				{
					exit_controller.PlayWithCallback(ExitControllerCallback, true);
				}
				else
				{
					ExitControllerCallback();
				}

				if(UIManager.Instance.DevSkin_Active && HideSkinIncludedTween != null && SkinIcon != null && SkinIcon.gameObject.activeInHierarchy)
				{
					HideSkinIncludedTween.PlayWithCallback(	(EventDelegate.Callback)	delegate { SkinIcon.gameObject.SetActive(false); }, true);
				}
				
			}
		}
	}

	/// <summary>
	/// Opens the entry's deep link, but not during any tutorial or when the index is outside the
	/// list.
	/// </summary>
	public void OnClickJump()
	{
        if (Singleton<TutorialController>.Instance.IsAnyTutorialActive())
        {
            return;
        }

        // Extra error guarding, but just in case
		if (preview_list == null)
		{
			return;
		}

        if (current_index >= preview_list.Count)
        {
            return;
        }

        if (ButtonLabel != null)
        {
            ButtonLabel.text = LORNETIALocalization.Get(preview_list[current_index].ButtonText);
        }
		// The stored deep link is a path without a scheme; the fixed prefix turns it into a full
		// Uri.
		Singleton<DeepLinkManager>.Instance.HandleOnDeepLinkRequested(new Uri("whiplash://"+preview_list[current_index].DeeplinkUri), true);
	}
 
	/// <summary>
	/// Waits delay seconds, then applies ActivateClothObject.
	/// </summary>
	public IEnumerator ActivateDelayedClothCoroutine(Transform target, bool flag, float delay)
	{
		yield return new WaitForSeconds(delay);

		ActivateClothObject(target, flag);
	}

	/// <summary>
	/// Switches every Cloth component under parent, inactive ones included.
	/// </summary>
	public void ActivateClothObject(Transform parent, bool flag)
	{
		Cloth[] cl_children = parent.GetComponentsInChildren<Cloth>(true);

		foreach (Cloth c in cl_children)
		{
			c.enabled = flag;
		}
	}

	/// <summary>
	/// Waits until any loading screen has finished preloading, runs Init once preview data exists,
	/// restores a zeroed model scale, then advances the timer.
	/// </summary>
	private void Update()
	{
		if ( Singleton<LoadingScreenController>.HasInstance && !Singleton<LoadingScreenController>.Instance.IsPreloadDone() )
        {
			return;
		}

		if (!mDataLoaded && SSPreviewDataManager.Instance.GetDataCount() > 0)
		{
			mDataLoaded = true;
			Init();
		}

		// A model at zero scale is given its wrestler's SizeScale on all three axes.
		if (current_ss_object != null && current_ss_object.transform.localScale == Vector3.zero)
		{
			current_ss_object.transform.localScale = new Vector3(current_body_scale, current_body_scale, current_body_scale);
		}

		UpdatePreviewTimer();
	}
	
	/// <summary>
	/// Stops cycling, hides the current model, clears the panel and rewinds the exit tween.
	/// </summary>
	private void ResetPreview()
	{
		mTimerFlag = false;

		if (current_ss_object != null)
		{
			current_ss_object.SetActive(false);
		}

		InitPanelInfo();
		if (exit_controller != null)
		{
			exit_controller.StopAndReset();
			exit_controller.End();
		}
	}

	/// <summary>
	/// Turns cloth off and hides the actor group while this component is disabled.
	/// </summary>
	private void OnDisable()
	{
		if (current_ss_object != null)
		{
			ActivateClothObject(current_ss_object.transform, false);
		}

		if (actor_group_obj != null)
		{
			actor_group_obj.SetActive(false);
		}
    }

    /// <summary>
    /// Restarts the delay on enable. If the tutorial finished while disabled, it leaves tutorial
    /// mode and rebuilds from live data.
    /// </summary>
    private void OnEnable()
    {
		mStartTimer = Time.time;

		if (TutorialMode && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			TutorialMode = false;
			ResetPreview();
			Init();
		}

		if (current_ss_object != null)
		{
        	ActivateClothObject(current_ss_object.transform, true);
		}

		if (actor_group_obj != null)
		{
			actor_group_obj.SetActive(true);
		}
	}

	/// <summary>
	/// Preview list that also keeps a skin, possibly null, for each entry added through
	/// AddSSPreview; GetSkin reads it by the same index.
	/// </summary>
	public class SSPreviewList : List<SSPreviewData>
	{
        private List<SkinData> skins = new List<SkinData>();

		public SSPreviewList()
		{
		}

		/// <summary>
		/// Looks up a skin from the entry's loot only when dev skins are active; otherwise it
		/// stores null.
		/// </summary>
		public void AddSSPreviewWithSkinInLoot(SSPreviewData ssPreview)
		{
            SkinData skin = null;
            if (UIManager.Instance.DevSkin_Active)
            {
			    skin = FindSkinInLoot(ssPreview);
            }
			AddSSPreview(ssPreview,skin);
		}

		public void AddSSPreview(SSPreviewData ssPreview, SkinData skin = null)
		{
			Add(ssPreview);
			skins.Add(skin);
		}

		/// <summary>
		/// Returns null for any index outside 0 to Count minus one.
		/// </summary>
		public SkinData GetSkin(int index)
		{
			if (index < 0 || Count <= index)
			{
				return null;
			}
			else
			{
				return skins[index];
			}
		}

		/// <summary>
		/// Reads the gacha event ID from the deep link and returns the first reward skin for the
		/// same wrestler group, or null.
		/// </summary>
		private static SkinData FindSkinInLoot(SSPreviewData data)
		{
            Uri UriParsed = new Uri("whiplash://"+data.DeeplinkUri);
            string path = UriParsed.LocalPath;
            
			// LocalPath starts with a slash, so for a link "host/E1" the path "/E1" splits into ""
			// and "E1", and entry[1] is the event ID.
			string [] entry = path.Split('/');
			if(entry.Length > 1)
			{
				string eventID = entry[1];
				
				GachaEventData EventData = GachaEventDataManager.Instance.GetData(eventID, true);
				if (EventData == null)
				{
					return null;
				}

				var possiblePool = EventData.WeightTable.AllPossibleRewards;

				foreach (RewardEntry reward in possiblePool)
				{
					if (reward.ItemRewarded.Skin != null &&
						reward.ItemRewarded.Skin.SSGroupID == data.WrestlerGroupID)
					{
						return reward.ItemRewarded.Skin;
					}
				}
			}
			return null;
		}
	}
}
