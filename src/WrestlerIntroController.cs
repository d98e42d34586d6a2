/*
 * Builds and plays the pre-match intro scenes. For each player, each tag team or a recruit
 * preview, it creates the entrance wrestler model under an IntroWrestlerUnit spawn point. It then
 * adds per-wrestler animator, camera, prop, FX and light content and sets light culling masks so
 * each unit is lit by its own lights. Init, InitTag and InitForRecruit build a scene after
 * clearing earlier content, PlayWrestlerAnims and PlayWrestlerTagAnims fire animator triggers, and
 * Update keeps the intro cameras on their animated align nodes. InitIndividualUnit sets the
 * p1/p2_used_lights flags that the light-mask methods read, so masks must be applied after units
 * are built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WrestlerIntroController : MonoBehaviour
{
	/// <summary>
	/// Init fills these by the index of AllPlayers, and InitTag and LoadTagIntroPackage treat
	/// element 0 as the user side and element 1 as the opponent side, so the array must hold at
	/// least two units.
	/// </summary>
	public IntroWrestlerUnit[] IntroWrestlerUnits;
	public IntroWrestlerUnit RecruitWrestlerUnit;
	
	public Light[] Default_Lights;
	public Light[] Recruit_Lights;
	
	public bool use_json_data;
	
	/// <summary>
	/// Pool of non-exclusive tag intros, rebuilt by SetupRandomTagLists each time InitTag runs.
	/// </summary>
	public List<TagIntroData> TagIntroList;
	/// <summary>
	/// Upper bound (exclusive) for the "Tag_Intro_Var" integer; with the default of 1 the variation
	/// is always 0.
	/// </summary>
	public int TagVariationCount = 1;
	/// <summary>
	/// Index picked by the previous GetRandomTagIntro call, so the next call can avoid picking it
	/// twice in a row; -1 means nothing picked yet.
	/// </summary>
	public int last_random_index = -1;
	/// <summary>
	/// Uniform local scales given to Small and Large body-group wrestlers in tag intros; other body
	/// groups keep their prefab scale.
	/// </summary>
	public Vector3 SmallScaleSize = new Vector3(0.92f, 0.92f, 0.92f);
	public Vector3 LargeScaleSize = new Vector3(1.08f, 1.08f, 1.08f);
	/// <summary>
	/// Only the x and y components are read, by InitTagUnits, to place the camera align node for
	/// Large wrestlers.
	/// </summary>
	public Vector3 LargeCameraOffset = new Vector3(0.0f, 0.0f, 0.0f);
	
	/// <summary>
	/// Set while building units when a wrestler's intro light rig was loaded for that side;
	/// DisableDefaultLights and DisableRecruitLights read these to decide what the shared lights
	/// may still light.
	/// </summary>
	private bool p1_used_lights = false;
	private bool p2_used_lights = false;
	private LayerMask p1_only = (LayerMask)8192;//Player_1
	private LayerMask p2_only = (LayerMask)16384;//Player_2
	/// <summary>
	/// A culling mask of 0 lights no layers; it is used when both sides have their own intro
	/// lights, so the shared lights light nothing.
	/// </summary>
	private LayerMask p1_p2_both = (LayerMask)0;
	private LayerMask p1_p2_none = (LayerMask)24576;//Player_1 + Player_2
	private LayerMask recruit_only = (LayerMask)524288;//Recruit
	
	private bool mIsAnimFinished;
	/// <summary>
	/// When true, Update moves each intro camera onto its align node every frame;
	/// EnableIntroCameras overwrites it, so it can turn the following back on even on a low-end
	/// device.
	/// </summary>
	public bool FollowAnimation = true;
	
	void Awake()
	{
		// Low-end devices start without camera following, which skips the per-frame AlignCam work.
		if(KFFLODManager.IsLowEndDevice())
		{
			FollowAnimation = false;
		}
		
		TagIntroList = new List<TagIntroData>();
		
		foreach (IntroWrestlerUnit unit in IntroWrestlerUnits)
		{
			unit.Init();
		}
		// The recruit unit is only initialised outside battle; in battle the fight camera is
		// turned off so the intro cameras render instead, and the battle HUD is hidden except on
		// low-end devices.
		if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
		{
			Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = false;
			if(!KFFLODManager.IsLowEndDevice())
			{
				Singleton<BattleHudController>.Instance.EnableBattleHudCanvas(false);
			}
		}
		else
		{
			RecruitWrestlerUnit.Init();
		}
	}
	
	/// <summary>
	/// Builds one intro unit per non-null player, pairing AllPlayers[i] with IntroWrestlerUnits[i].
	/// The default-light mask is set only after every unit is built, because InitIndividualUnit is
	/// what sets the used-light flags it reads. The roster bundles are unloaded last, once every
	/// model and controller has been created from them.
	/// </summary>
	public void Init()
	{
		ResetWrestlerUnits();
		
		// Flags are cleared before building, so a side counts as having its own lights only if
		// this Init loaded a light rig for it.
		p1_used_lights = false;
		p2_used_lights = false;
		int activePlayerCount = 0;
		for (int i = 0; i < Singleton<WPGame>.Instance.AllPlayers.Length; i++)
		{
			PlayerState player = Singleton<WPGame>.Instance.AllPlayers[i];
			if (player != null)
			{
				IntroWrestlerUnits[i].Wrestler = player;
				InitIndividualUnit(player.Wrestler, IntroWrestlerUnits[i]);
				activePlayerCount++;
			}
		}
		DisableDefaultLights();
		
		for (int i = 0; i < Singleton<WPGame>.Instance.AllPlayers.Length; i++)
		{
			PlayerState player = Singleton<WPGame>.Instance.AllPlayers[i];
			if (player != null)
			{
				player.Wrestler.Form.UnloadRosterAssetBundle();	
			}
		}
	}
	
	/// <summary>
	/// Builds the two tag-team units: unit 0 gets the user team and unit 1 the opponents, each with
	/// the first member as Wrestler and the second as TagPartner. Wrestler and TagPartner must be
	/// assigned before InitTagUnits, which compares against TagPartner to choose position offsets.
	/// Only the TagTeam match type builds anything, and both teams must have at least two members.
	/// </summary>
	public void InitTag()
	{
		SetupRandomTagLists();
		
		ResetWrestlerUnits();
		SpecialMatchType mode = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType;
		if (mode == SpecialMatchType.TagTeam)
		{
			PlayerState[] p1Team = Singleton<WPGame>.Instance.UserPlayers;
			PlayerState[] p2Team = Singleton<WPGame>.Instance.OpponentPlayers;
			
			IntroWrestlerUnits[0].Wrestler = Singleton<WPGame>.Instance.UserPlayers[0];
			IntroWrestlerUnits[0].TagPartner = Singleton<WPGame>.Instance.UserPlayers[1];
			IntroWrestlerUnits[1].Wrestler = Singleton<WPGame>.Instance.OpponentPlayers[0];
			IntroWrestlerUnits[1].TagPartner = Singleton<WPGame>.Instance.OpponentPlayers[1];
			
			InitTagUnits(p1Team, IntroWrestlerUnits[0]);
			InitTagUnits(p2Team, IntroWrestlerUnits[1]);
		}
	}	
	
	/// <summary>
	/// Chooses the mask for the recruit lights: if either side loaded its own intro lights the mask
	/// is 0 (they light nothing), otherwise they light only the Recruit layer. Passing hide forces
	/// 0 in every case. Example: after InitForRecruit loads a light rig, p1_used_lights is true, so
	/// the recruit lights get mask 0 and only the rig's lights affect the model.
	/// </summary>
	public void DisableRecruitLights(bool hide=false)
	{
		if (Recruit_Lights.Length == 0)
		{
			return;
		}
		
		LayerMask light_culling_mask;
		if (p1_used_lights || p2_used_lights)
		{
			light_culling_mask = p1_p2_both;
		}
		else
		{
			light_culling_mask = recruit_only;
		}
		
		if (hide)
		{
			light_culling_mask = p1_p2_both;
		}
		
		for (int i = 0; i < Recruit_Lights.Length; i++)
		{
			Recruit_Lights[i].cullingMask = light_culling_mask;
		}
	}
	
	/// <summary>
	/// Limits the shared default lights to the side that has no intro lights of its own. Example:
	/// only player 1 loaded a rig, so the default lights get the Player_2 mask and light only
	/// player 2. If neither side loaded a rig, they light both player layers; if both did, they
	/// light nothing.
	/// </summary>
	public void DisableDefaultLights()
	{
		if (Default_Lights.Length == 0)
		{
			return;
		}
		
		LayerMask light_culling_mask;
		if (p1_used_lights && p2_used_lights)
		{
			light_culling_mask = p1_p2_both;
		}
		else if (p1_used_lights && !p2_used_lights)
		{
			light_culling_mask = p2_only;
		}
		else if (!p1_used_lights && p2_used_lights)
		{
			light_culling_mask = p1_only;
		}
		else
		{
			light_culling_mask = p1_p2_none;
		}
		
		for (int i = 0; i < Default_Lights.Length; i++)
		{
			Default_Lights[i].cullingMask = light_culling_mask;
		}
	}
	
	/// <summary>
	/// Shows or hides the recruit unit's loaded intro light rig, if any, together with every light
	/// in Recruit_Lights.
	/// </summary>
	public void ActivateAllRecruitLights(bool flag)
	{
		if (RecruitWrestlerUnit.IntroLightObj != null)
		{
			RecruitWrestlerUnit.IntroLightObj.SetActive(flag);
		}
		
		for (int i= 0; i < Recruit_Lights.Length; i++)
		{
			Recruit_Lights[i].gameObject.SetActive(flag);
		}
	}
	
	
	/// <summary>
	/// Builds the recruit preview. The model is left inactive and the background hidden, so nothing
	/// shows until PlayWrestlerAnims activates the model. A null wrestler only clears the unit and
	/// resets the light state. Asset bundles are unloaded only after the model and controllers have
	/// been created from them.
	/// </summary>
	public void InitForRecruit(WrestlerData wrestler)
	{
		p1_used_lights = false;
		p2_used_lights = false;
		
		ResetWrestlerUnit(RecruitWrestlerUnit);
		
		if (wrestler != null)
		{
			// The wrestler data is wrapped in an item with 0 as the second constructor argument,
			// because InitIndividualUnit works from WrestlerItem.
			WrestlerItem wrestler_item = new WrestlerItem(wrestler, 0);
			InitIndividualUnit(wrestler_item, RecruitWrestlerUnit, true);
			RecruitWrestlerUnit.WrestlerObj.GetComponent<Animator>().SetFloat("Wrestler_Scale", 1.0f);
			RecruitWrestlerUnit.WrestlerObj.SetActive(false);
			ShowBackgroundObjects(false);
		}
		
		if (wrestler != null)
		{
			wrestler.UnloadCharacterAssetBundle();
			wrestler.UnloadRosterAssetBundle();
		}
		
		// This runs after InitIndividualUnit so the recruit-light mask sees whether a light rig
		// was loaded, and then all recruit lights are turned off.
		DisableRecruitLights(false);
		ActivateAllRecruitLights(false);
	}
		
	/// <summary>
	/// Creates one wrestler's intro under the unit's spawn point and moves it to the spawn point's
	/// layer, so layer-based cameras and light masks treat it as part of that unit. The JSON-driven
	/// extras need use_json_data: a per-wrestler animator and camera controller, the intro prop
	/// with its screens and FX, the ring animator and the intro lights. Loading a rig sets the
	/// used-light flags for the wrestler's side. If the model prefab fails to load, WrestlerObj is
	/// left null.
	/// </summary>
	private void InitIndividualUnit(WrestlerItem wrestler, IntroWrestlerUnit unit, bool isRecruit = false)
	{
		GameObject wrestlerOrigin = null;
		GameObject wrestlerObj = null;
		AssetBundleType wrestler_asset_bundleType = AssetBundleType.None;
		
		bool using_SSOD_assets = false;
		// When the resource manager reports on-demand bundles, the model comes from the wrestler's
		// character bundle; otherwise it is loaded by resource path only.
		if(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
		{
			using_SSOD_assets = true;
		}
		if(using_SSOD_assets)
		{
			wrestlerObj = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(wrestler.Form.characterAssetBundle, "Characters/" + wrestler.EntrancePrefab, AssetBundleType.OnDemandBundle, false) as GameObject;
		}
		else
		{
			wrestlerObj = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Characters/" + wrestler.EntrancePrefab) as GameObject;
		}
		
		if (wrestlerObj != null)
		{
			wrestlerOrigin = unit.WrestlerSpawnPoint.InstantiateAsChild(wrestlerObj);
			LowEndManager.FixShadersInWrestler(wrestlerOrigin, false);
			wrestlerOrigin.ChangeLayer(unit.WrestlerSpawnPoint.gameObject.layer);
		}
		unit.WrestlerObj = wrestlerOrigin;
		
		
		//From JSON data
		if (use_json_data)
		{
			if (wrestler.IntroWrestlerAnimator != string.Empty)
			{
				RuntimeAnimatorController wrestlerController = null;
				// The shared override controller is copied with Instantiate, so filling it for
				// this wrestler does not change the controller other wrestlers use.
				wrestlerController = Instantiate(Singleton<RosterAnimHolder>.Instance.RosterOverrideController) as RuntimeAnimatorController;
				Singleton<RosterAnimHolder>.Instance.LoadRosterPackageFromResource(wrestlerController, wrestler);	
				if (wrestlerController != null)
				{
					Animator wrestlerAnimator = wrestlerOrigin.GetComponent<Animator>();
					wrestlerAnimator.runtimeAnimatorController = wrestlerController;
				}
			}
			
			RuntimeAnimatorController camController = null;
			camController = Instantiate(Singleton<RosterAnimHolder>.Instance.RosterCamOverrideController) as RuntimeAnimatorController;
			Singleton<RosterAnimHolder>.Instance.LoadRosterPackageFromResource(camController, wrestler);	
			if (camController != null)
			{
				unit.CamAlignNodeAnimator.runtimeAnimatorController = camController;
			}
			
			
			// The prop is parented to the spawn point, so ResetWrestlerUnit removes it with the
			// other spawn-point children.
			if (wrestler.IntroProp != string.Empty)
			{
				GameObject propObj = null;				
				GameObject propOrigin = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Environment/Arena/" + wrestler.IntroProp);
				if (propOrigin != null)
				{
					propObj = unit.WrestlerSpawnPoint.InstantiateAsChild(propOrigin);
				}				
				unit.IntroPropObj = propObj;
				if(unit.IntroPropObj != null)
				{
					if (isRecruit)
					{
						// Only for the recruit preview: every renderer whose material name
						// contains "Arena_Screens" and has no texture gets one loaded by
						// SharedSpritesHolder; inactive children are included.
						MeshRenderer[] arena_renderers = unit.IntroPropObj.GetComponentsInChildren<MeshRenderer>(true);
						foreach (MeshRenderer mesh in arena_renderers)
						{
							if(!mesh.material.name.Contains("Arena_Screens"))
							{
								continue;
							}
							if(mesh.sharedMaterial.mainTexture == null)
							{
								Singleton<SharedSpritesHolder>.Instance.LoadArenaTexture(string.Empty,mesh.sharedMaterial);
							}
						}
					}
				}
				
				// LOAD FX
				if(unit.IntroPropObj != null && wrestler.IntroFX != string.Empty)
				{
					// The FX prefab goes under the prop's direct "VFX" child; if the prop has no
					// such child, no FX is created.
					Transform vfxObj = unit.IntroPropObj.transform.Find("VFX");
					if(vfxObj != null)
					{
						GameObject fxOrigin = null;
						GameObject fxObj = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("VFX/Intro/" + wrestler.IntroFX);
						if (fxObj != null)
						{
							fxOrigin = vfxObj.InstantiateAsChild(fxObj);
						}
					}
				}
				
				// The layer is changed after the FX is attached, so the new FX is included in the
				// layer change on the prop.
				unit.IntroPropObj.ChangeLayer(unit.WrestlerSpawnPoint.gameObject.layer);
			}
			
			// Any prop that has an Animator becomes the unit's RingAnim and gets its own copy of
			// the roster rope controller, which PlayWrestlerAnims then triggers together with the
			// wrestler.
			if(unit.IntroPropObj != null)
			{
				Animator ring_anim = unit.IntroPropObj.GetComponent<Animator>();
				unit.RingAnim = ring_anim;
				RuntimeAnimatorController ringController = null;
				if (ring_anim != null)
				{
					ringController = Instantiate(Singleton<RosterAnimHolder>.Instance.RosterRopeOverrideController) as RuntimeAnimatorController;
					Singleton<RosterAnimHolder>.Instance.LoadRosterPackageFromResource(ringController, wrestler);
					if (ringController != null)
					{
						ring_anim.runtimeAnimatorController = ringController;
					}
				}
			}
			
			// Intro light rigs are skipped on low-end devices, which leaves both used-light flags
			// false and the default lights on.
			if (wrestler.IntroLights != string.Empty && !KFFLODManager.IsLowEndDevice())
			{
				GameObject lightObj = null;
				
				GameObject lightOrigin = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Environment/Lights/" + wrestler.IntroLights);
				if (lightOrigin != null)
				{
					lightObj = unit.WrestlerSpawnPoint.InstantiateAsChild(lightOrigin);
				}
				
				if(lightObj != null && lightObj.GetComponent<IntroLightController>())
				{
					IntroLightController il_controller = lightObj.GetComponent<IntroLightController>();
					il_controller.WrestlerIntroLightControl(unit);
				}
				
				
				unit.IntroLightObj = lightObj;
				// Every light in the rig gets a mask of only the spawn point's layer, so it lights
				// this unit and nothing else.
				SetLightCullingLayerRecursively(unit.IntroLightObj, unit.WrestlerSpawnPoint.gameObject.layer);
				
				if (lightObj != null)
				{
					// In battle the side is found by comparing against Players[0] and Players[1];
					// outside battle (the recruit preview) the rig always counts as player 1's.
					if(LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
					{
						if (Singleton<WPGame>.Instance.Players[0].Wrestler == wrestler)
						{
							p1_used_lights = true;
						}
						if (Singleton<WPGame>.Instance.Players[1].Wrestler == wrestler)
						{
							p2_used_lights = true;
						}
						
						// check in case we didn't find the wrestler. Use both lights anyway to avoid black screen
						if (!p1_used_lights && !p2_used_lights)
						{
							p1_used_lights = true;
							p2_used_lights = true;
						}
					}
					else
					{
						p1_used_lights = true;
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Copies every non-exclusive entry from TagIntroDataManager, in manager order, into
	/// TagIntroList after clearing it.
	/// </summary>
	private void SetupRandomTagLists()
	{
		TagIntroList.Clear();
		
		for (int i = 0; i < TagIntroDataManager.Instance.GetDataCount(); i++)
		{
			if (TagIntroDataManager.Instance.GetData(i).Exclusive)
			{
				continue;
			}
			TagIntroList.Add(TagIntroDataManager.Instance.GetData(i));
		}
	}
	
	/// <summary>
	/// Picks a random pool entry but never the same index twice in a row. Example: with 3 entries
	/// and last index 2, a roll of 2 becomes 3, wraps to 0 and is returned. An entry whose prefab
	/// name is "Default" is recorded as the last pick but returns null. An empty pool also returns
	/// null.
	/// </summary>
	private TagIntroData GetRandomTagIntro()
	{
		if (TagIntroList.Count <= 0)
		{
			return null;
		}
		
		int index = UnityEngine.Random.Range(0, TagIntroList.Count);
		if (index == last_random_index)
		{
			index++;
			if (index >= TagIntroList.Count)
			{
				index = 0;
			}
		}
		last_random_index = index;
		
		if (TagIntroList[index].PrefabFileName == "Default")
		{
			return null;
		}
		
		return TagIntroList[index];
	}
	
	/// <summary>
	/// Maps the chosen member's class name to a class tag prefab name; targetIndex must be 0 or 1
	/// in a group of at least two.
	/// </summary>
	private string GetClassTagIntro(PlayerState[] player_group, int targetIndex)
	{
		string player_wrestlerClass = player_group[targetIndex].Wrestler.GetClassData().Name;
		string player_tagPrefab = GetClassTagIntroPrefab(player_wrestlerClass);
		return player_tagPrefab;
	}
	
	/// <summary>
	/// Uses the first matching colour substring in the order shown, so a name containing both
	/// "BLUE" and "RED" gives "TagIntro_Gen_Acrobats". A name with none of the colours gives null.
	/// </summary>
	private string GetClassTagIntroPrefab(string wrestlerClass)
	{
		string prefab = "TagIntro_Gen_";
		if (wrestlerClass.Contains("BLUE"))
		{
			return (prefab + "Acrobats");
		}
		else if (wrestlerClass.Contains("GREEN"))
		{
			return (prefab + "Technicians");
		}
		else if (wrestlerClass.Contains("RED"))
		{
			return (prefab + "Powerhouses");
		}
		else if (wrestlerClass.Contains("YELLOW"))
		{
			return (prefab + "Showboats");
		}
		else if (wrestlerClass.Contains("BLACK"))
		{
			return (prefab + "Strikers");
		}
		else if (wrestlerClass.Contains("PURPLE"))
		{
			return (prefab + "Tricksters");
		}
		return null;
	}
	
	/// <summary>
	/// Scans the exclusive entries of TagIntroDataManager. A non-single entry whose A and B group
	/// IDs equal the two members' IDs is returned at once and sets the special name plates for that
	/// side, even when mustMatch is false. With mustMatch false, the last entry keyed to just the
	/// targeted member (the other group ID empty) is kept and returned if no exact pair appears.
	/// With mustMatch true, only an exact pair can give a non-null result.
	/// </summary>
	private TagIntroData FindExlusiveTagIntro(PlayerState[] player_group, bool mustMatch = true, int targetIndex = 0)
	{
		string p1GroupId = player_group[0].Wrestler.Form.GroupID;
		string p2GroupId = player_group[1].Wrestler.Form.GroupID;
		TagIntroData exclusiveIntro = null;
		
		for (int i = 0; i < TagIntroDataManager.Instance.GetDataCount(); i++)
		{
			TagIntroData tag = TagIntroDataManager.Instance.GetData(i);
			
			// Exclusive animations
			if (tag.Exclusive)
			{
				// WA-WB tag
				if (!tag.Single)
				{
					// Exact match for WA-WB tag
					if (tag.WrestlerA_GroupID == p1GroupId && tag.WrestlerB_GroupID == p2GroupId)
					{
						// Set up names for Name Plate
						if (player_group == Singleton<WPGame>.Instance.UserPlayers)
						{
							// Name-plate slot 0 is used when the group is the same array reference
							// as UserPlayers; any other array uses slot 1.
							Singleton<IntroPanelLoader>.Instance.GetController().SetupSpecialNamePlates(tag.SpecialName, 0);
						}
						else
						{
							Singleton<IntroPanelLoader>.Instance.GetController().SetupSpecialNamePlates(tag.SpecialName, 1);
						}
						return tag;
					}
					
					// Use for anim for one wrestler
					if (!mustMatch && targetIndex == 0)
					{
						if (tag.WrestlerA_GroupID == p1GroupId && tag.WrestlerB_GroupID == string.Empty)
						{
							exclusiveIntro = tag;
						}
					}
					else if (!mustMatch && targetIndex == 1)
					{
						if (tag.WrestlerB_GroupID == p2GroupId && tag.WrestlerA_GroupID == string.Empty)
						{
							exclusiveIntro = tag;
						}
					}
				}
				// Check for singles 
				else if (tag.Single)
				{
					if (!mustMatch && targetIndex == 0)
					{
						if (p1GroupId == tag.WrestlerA_GroupID && tag.WrestlerB_GroupID == string.Empty)
						{
							exclusiveIntro = tag;
						}
					}
					else if (!mustMatch && targetIndex == 1)
					{
						// Single entries store their wrestler in slot A, so the partner
						// (targetIndex 1) is matched against WrestlerA_GroupID here.
						if (p2GroupId == tag.WrestlerA_GroupID && tag.WrestlerB_GroupID == string.Empty)
						{
							exclusiveIntro = tag;
						}
					}	
				}
			}
		}
		
		return exclusiveIntro;
	}
	
	/// <summary>
	/// Applies tag-intro clips to the unit in priority order: an exact pair intro, then a
	/// per-member exclusive intro for either member paired with the other's class intro or
	/// exclusive intro, then class intros for both. Returns the exclusive entry that was used, or
	/// null when only class intros were applied; InitTagUnits uses that result to choose the prop
	/// and ring animator.
	/// </summary>
	private TagIntroData LoadTagIntroAnimations(PlayerState[] player_group, IntroWrestlerUnit unit)
	{		
		// Check for special WA-WB tag animations
		TagIntroData exclusiveTagIntro = FindExlusiveTagIntro(player_group, true, 0);
		if (exclusiveTagIntro != null)
		{
			TagIntroData tagIntroP1 = exclusiveTagIntro;
			// The same prefab is passed for both members, so the wrestler takes its A clip and the
			// partner its B clip from two copies of one package.
			LoadTagIntroPrefab(tagIntroP1.PrefabFileName, tagIntroP1.PrefabFileName, unit);
			
			// Prefab names containing "P1" or "P2" put both models at their spawn point's origin,
			// replacing the size offsets InitTagUnits set earlier.
			if (tagIntroP1.PrefabFileName.Contains("P1") || tagIntroP1.PrefabFileName.Contains("P2"))
			{
				unit.WrestlerObj.transform.localPosition = new Vector3(0f, 0f, 0f);
				unit.TagPartnerObj.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			return exclusiveTagIntro;
		}
		// Check for WA-default class tags to avoid random tag intro
		else
		{
			TagIntroData exclusiveTagIntroP1 = FindExlusiveTagIntro(player_group, false, 0);
			TagIntroData exclusiveTagIntroP2 = FindExlusiveTagIntro(player_group, false, 1);
			
			string classTagIntroP1 = GetClassTagIntro(player_group, 0);
			string classTagIntroP2 = GetClassTagIntro(player_group, 1);
			
			// Has P1 WA--Default tag combination
			if (exclusiveTagIntroP1 != null)
			{
				// Break up WA / class tags
				if (exclusiveTagIntroP2 == null)
				{
					// Example: the wrestler has an exclusive single-style intro and the partner
					// does not, so the wrestler's clips come from that intro and the partner's B
					// clip from the partner's class prefab.
					LoadTagIntroPrefab(exclusiveTagIntroP1.PrefabFileName, classTagIntroP2, unit);
				}
				// Combination WA / WA
				else
				{
					LoadTagIntroPrefab(exclusiveTagIntroP1.PrefabFileName, exclusiveTagIntroP2.PrefabFileName, unit);
				}
				return exclusiveTagIntroP1;
			}
			// Has P2 WA--Default tag combination
			else if (exclusiveTagIntroP2 != null && exclusiveTagIntroP1 == null)
			{
				LoadTagIntroPrefab(classTagIntroP1, exclusiveTagIntroP2.PrefabFileName, unit);
				return exclusiveTagIntroP2;
			}			
			else if (exclusiveTagIntroP1 == null && exclusiveTagIntroP2 == null)
			{
				LoadTagIntroPrefab(classTagIntroP1, classTagIntroP2, unit);
			}
		}
		return exclusiveTagIntro;
	}
	
	
	/// <summary>
	/// Single-package form: a null entry does nothing; otherwise only the entry's prefab is loaded,
	/// so one package supplies both A and B clips, limited by index_only.
	/// </summary>
	private void LoadTagIntroPrefab(TagIntroData data, IntroWrestlerUnit unit, int index_only=-1)
	{
		if(data == null)
		{
			return;
		}
		LoadTagIntroPrefab(data.PrefabFileName, null, unit, index_only);
	}
	
	/// <summary>
	/// Creates the prefabs as children only to read their TagIntroAnimationPackage clips, then
	/// destroys them again. If prefab1 does not load, nothing is applied even when prefab2 does. If
	/// prefab2 loads but has no package, nothing is applied either.
	/// </summary>
	private void LoadTagIntroPrefab(string prefab1, string prefab2, IntroWrestlerUnit unit, int index_only=-1)
	{
		GameObject prefabObj1 = null;
		GameObject prefabObj2 = null;
		
		GameObject prefabOrigin1 = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("TagIntros/" + prefab1);
		GameObject prefabOrigin2 = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("TagIntros/" + prefab2);
		if (prefabOrigin1 != null)
		{
			prefabObj1 = gameObject.InstantiateAsChild(prefabOrigin1);
			TagIntroAnimationPackage prefabPackage1 = prefabObj1.GetComponent<TagIntroAnimationPackage>();

			TagIntroAnimationPackage prefabPackage2 = null;
			if (prefabOrigin2 != null)
			{
				prefabObj2 = gameObject.InstantiateAsChild(prefabOrigin2);
				prefabPackage2 = prefabObj2.GetComponent<TagIntroAnimationPackage>();
			}
			
			if (prefabPackage1 != null && (prefabObj2 == null || prefabPackage2 != null))
			{
				LoadTagIntroPackage(prefabPackage1, prefabPackage2, unit, index_only);
			}
			
			DestroyObject(prefabObj1);
			if (prefabObj2 != null)
			{
				DestroyObject(prefabObj2);
			}
		}
	}

	/// <summary>
	/// Puts package clips into the dummy slots of the unit's override controllers. The slot suffix
	/// is 02 for IntroWrestlerUnits[1] and 01 otherwise, e.g. "Intro_Tag_Dummy02_B". index_only -1
	/// writes both A and B, 0 only A, 1 only B. The wrestler's controller always gets A and gets B
	/// only without package2; with package2 the partner's controller gets only B from it. Camera
	/// clips are written only when index_only is negative.
	/// </summary>
	public void LoadTagIntroPackage(TagIntroAnimationPackage package, TagIntroAnimationPackage package2, IntroWrestlerUnit unit, int index_only = -1)
	{		
		int index = 1;
		Animator wrestlerAnimator = unit.WrestlerObj.GetComponent<Animator>();
		Animator tagPartnerAnimator = unit.TagPartnerObj.GetComponent<Animator>();
		Animator camAnimator = unit.CamAlignNodeAnimator;
		string animPrefix = "Intro_Tag_Dummy0";
		// A controller that is not an override controller gives null here and is skipped below, so
		// that animator keeps its clips.
		AnimatorOverrideController wrestlerController = wrestlerAnimator.runtimeAnimatorController as AnimatorOverrideController;
		AnimatorOverrideController partnerController = tagPartnerAnimator.runtimeAnimatorController as AnimatorOverrideController;
		AnimatorOverrideController camController = camAnimator.runtimeAnimatorController as AnimatorOverrideController;
		
		if (unit == IntroWrestlerUnits[1])
		{
			index = 2;
		}
	
		if (wrestlerController != null)
		{
			string dummy_anim_A_name = animPrefix + index + "_A";
			string dummy_anim_B_name = animPrefix + index + "_B";
						
			// The current overrides are read first so each dummy slot's original clip can be found
			// by name and used as the key for the new clip.
			AnimationClipOverrides overrides = new AnimationClipOverrides(wrestlerController.overridesCount);
			wrestlerController.GetOverrides(overrides);
			
			List<KeyValuePair<AnimationClip, AnimationClip>> previousOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(2);
			if (index_only < 0 || index_only == 0)
			{
				previousOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(dummy_anim_A_name), package.TagIntro_A));
			}
			if (package2 == null)
			{
				if (index_only < 0 || index_only == 1)
				{
					previousOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(dummy_anim_B_name), package.TagIntro_B));
				}
			}
			wrestlerController.ApplyOverrides(previousOverrides);
		}
		if (partnerController != null)
		{
			string dummy_anim_A_name = animPrefix + index + "_A";
			string dummy_anim_B_name = animPrefix + index + "_B";
			
			AnimationClipOverrides overrides = new AnimationClipOverrides(partnerController.overridesCount);
			partnerController.GetOverrides(overrides);
			
			
			List<KeyValuePair<AnimationClip, AnimationClip>> partnerOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(2);
			if (package2 == null)
			{
				if (index_only < 0 || index_only == 0)
				{
					partnerOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(dummy_anim_A_name), package.TagIntro_A));
				}
				if (index_only < 0 || index_only == 1)
				{
					partnerOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(dummy_anim_B_name), package.TagIntro_B)); 
				}
			}
			else
			{
				if (index_only < 0 || index_only == 1)
				{
					partnerOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(dummy_anim_B_name), package2.TagIntro_B));
				}
			}
			partnerController.ApplyOverrides(partnerOverrides);
		}
		// The camera gets both team camera clips from the first package, "Intro_Tag_01_Cam" and
		// "Intro_Tag_02_Cam", whichever unit this is.
		if (camController != null && index_only < 0)
		{
			AnimationClipOverrides overrides = new AnimationClipOverrides(camController.overridesCount);
			camController.GetOverrides(overrides);
			
			List<KeyValuePair<AnimationClip, AnimationClip>> camOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(2);
			camOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip("Intro_Tag_01_Cam"), package.TagIntro_Cam));
			camOverrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip("Intro_Tag_02_Cam"), package.TagIntro_Cam_P2)); 
			
			camController.ApplyOverrides(camOverrides);
		}
	}
	
	
	/// <summary>
	/// Creates every member of a tag group under the unit's spawn point, scales and offsets them by
	/// body group, and gives them their own animator controllers. Then it loads the tag-intro clips
	/// and the prop. Member 0 becomes WrestlerObj and any later member becomes TagPartnerObj. The
	/// clips are applied only after the loop, because LoadTagIntroPackage reads both models'
	/// animators.
	/// </summary>
	private void InitTagUnits(PlayerState[] player_group, IntroWrestlerUnit unit)
	{
		for (int i = 0; i < player_group.Length; i++)
		{
			GameObject instantiated_wrestler = null;
			
			WrestlerItem wrestler = player_group[i].Wrestler;
			
			bool isTagPartner;
			if (player_group[i] == unit.TagPartner)
			{
				isTagPartner = true;
			}
			else
			{
				isTagPartner = false;
			}
			
			
			BodyGroup wrestler_size = player_group[i].Wrestler.Form.Group;
			float pos_x_diff = 0.2f;
			float pos_z_diff = 0.07f;
			GameObject wrestlerObj = null;
	        // When the developer skin option is on, the equipped skin's character bundle is used
	        // for on-demand loading instead of the form's bundle.
	        SkinVisualData variant = Singleton<UIManager>.Instance.DevSkin_Active ? wrestler.EquipedSkinVisual : null;

			bool using_SSOD_assets = false;
			if(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
			{
				using_SSOD_assets = true;
			}
			if(using_SSOD_assets)
			{
				wrestlerObj = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(variant != null ? variant.characterAssetBundle : wrestler.Form.characterAssetBundle, "Characters/" + wrestler.EntrancePrefab, AssetBundleType.OnDemandBundle, false) as GameObject;
			}
			else
			{
				wrestlerObj = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Characters/" + wrestler.EntrancePrefab) as GameObject;
			}
			
			if (wrestlerObj != null)
			{
				instantiated_wrestler = unit.WrestlerSpawnPoint.InstantiateAsChild(wrestlerObj);
				LowEndManager.FixShadersInWrestler(instantiated_wrestler, false);
			}

			// Small models are scaled to SmallScaleSize and moved +0.2 on z; Large models are
			// scaled to LargeScaleSize and moved -0.2 on z. The 0.07 side offset goes on x, with
			// opposite signs for the wrestler and the partner. Other body groups keep the prefab's
			// scale and position.
			if (wrestler_size == BodyGroup.Small)
			{
				instantiated_wrestler.transform.localScale = SmallScaleSize;
				
				//CLIENT CONCERN: This offset is temporarily done to make the orientation of the wrestlers look better 
				float x_local_pos;
				if (!isTagPartner)
				{
					x_local_pos = pos_z_diff;
				}
				else
				{
					x_local_pos = -pos_z_diff;
				}
				instantiated_wrestler.transform.localPosition = new Vector3(x_local_pos, 0f, pos_x_diff);
			}
			else if (wrestler_size == BodyGroup.Large)
			{
				instantiated_wrestler.transform.localScale = LargeScaleSize;

				//CLIENT CONCERN: This offset is temporarily done to make the orientation of the wrestlers look better 
				float x_local_pos;
				if (!isTagPartner)
				{
					x_local_pos = -pos_z_diff;
				}
				else
				{
					x_local_pos = pos_z_diff;
				}
				instantiated_wrestler.transform.localPosition = new Vector3(x_local_pos, 0f, -pos_x_diff);
				
				//cameraofffsetforlargemodels
				Vector3 camera_pos = unit.CamAlignNodeAnimator.transform.localPosition;
				float cam_offset_x = LargeCameraOffset.x;
				float cam_offset_y = camera_pos.y;
				float cam_offset_z = LargeCameraOffset.y;
				if (unit == IntroWrestlerUnits[1])
				{
					cam_offset_x = -cam_offset_x;
					cam_offset_y = LargeCameraOffset.y;
				}
				unit.CamAlignNodeAnimator.transform.localPosition = new Vector3(cam_offset_x,cam_offset_y, cam_offset_z);
			}
			
			instantiated_wrestler.ChangeLayer(unit.WrestlerSpawnPoint.gameObject.layer);
	
			//From JSON data
			if (wrestler.IntroWrestlerAnimator != string.Empty)
			{
				RuntimeAnimatorController wrestlerController = null;
				wrestlerController = Instantiate(Singleton<RosterAnimHolder>.Instance.RosterOverrideController) as RuntimeAnimatorController;
				Singleton<RosterAnimHolder>.Instance.LoadRosterPackageFromResource(wrestlerController, wrestler);	
				if (wrestlerController != null)
				{
					Animator wrestlerAnimator = instantiated_wrestler.GetComponent<Animator>();
					wrestlerAnimator.runtimeAnimatorController = wrestlerController;
				}
			}
			
			// Every tag model is given a WrestlerAnimOffset component if the prefab lacks one, and
			// its "Prop" and "Puppet" children are hidden through WrestlerFightController.
			WrestlerAnimOffset anim_offset = instantiated_wrestler.GetComponent<WrestlerAnimOffset>();
			if (anim_offset == null)
			{
				anim_offset = instantiated_wrestler.AddComponent<WrestlerAnimOffset>();
			}
			Singleton<WrestlerFightController>.Instance.HideChildObject(instantiated_wrestler.transform, "Prop", "Puppet", true);
			
			if (i == 0)
			{
				unit.WrestlerObj = instantiated_wrestler;
			}
			else
			{
				unit.TagPartnerObj = instantiated_wrestler;
			}
		}		
		
		TagIntroData exclusiveTagIntro = LoadTagIntroAnimations(player_group, unit);
		
		
		// An exclusive intro can name its own prop; otherwise the generic "Stage_Intro" prop is
		// used.
		if (exclusiveTagIntro != null && exclusiveTagIntro.IntroProp != string.Empty)
		{
			GameObject propObj = null;
			GameObject propOrigin = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Environment/Arena/" + exclusiveTagIntro.IntroProp);
			if (propOrigin != null)
			{
				propObj = unit.WrestlerSpawnPoint.InstantiateAsChild(propOrigin);
			}
			unit.IntroPropObj = propObj;
			
		}
		else
		{
			GameObject propObj = null;
			GameObject propOrigin = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Environment/Arena/" + "Stage_Intro");
			if (propOrigin != null)
			{
				propObj = unit.WrestlerSpawnPoint.InstantiateAsChild(propOrigin);
			}
			unit.IntroPropObj = propObj;
		}
		
		unit.IntroPropObj.ChangeLayer(unit.WrestlerSpawnPoint.gameObject.layer);
		// A ring animator is taken from the prop only when the exclusive intro names one, and its
		// controller is loaded directly from the roster animators path.
		if (exclusiveTagIntro != null && unit.IntroPropObj != null && exclusiveTagIntro.IntroPropAnimator != string.Empty)
		{
			Animator ringAnimator = unit.IntroPropObj.GetComponent<Animator>();
			unit.RingAnim = ringAnimator;
			if (ringAnimator != null)
			{
				RuntimeAnimatorController ringController = (RuntimeAnimatorController)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Animators/Rosters/" + exclusiveTagIntro.IntroPropAnimator);
				if (ringController != null)
				{
					ringAnimator.runtimeAnimatorController = ringController;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Puts the object and all its descendants on newLayer, and sets every Light found to light
	/// only that layer. Example: newLayer 5 gives cullingMask 1 &lt;&lt; 5 = 32.
	/// </summary>
	private void SetLightCullingLayerRecursively(GameObject obj, int newLayer){

		if (obj == null)
		{
			return; 
		}
		obj.layer = newLayer;
		//Light handling
		Light light = obj.GetComponent<Light>();
		if(light != null)
		{
			light.cullingMask = 1 << newLayer;
		}
		
		foreach (Transform child in obj.transform)
		{
			if (child == null)
			{
				continue; 
			}
			
			SetLightCullingLayerRecursively(child.gameObject, newLayer); 
		}
	}
	
	/// <summary>
	/// When flag is false, hides the direct "FX_Fireworks" child of the object if there is one;
	/// when flag is true, nothing changes.
	/// </summary>
	private void CheckForFireworkObject(GameObject obj, bool flag)
	{
		if (obj == null)
		{
			return; 
		}
		
		if (flag == false)
		{
			Transform FX = obj.transform.Find("FX_Fireworks");				
			if (FX != null)
			{
				FX.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Finds the unit whose Wrestler is this player, turns on its camera and sets the camera
	/// animator's "Player_ID" before firing the trigger.
	/// </summary>
	public void PlayWrestlerAnims(string triggerName, PlayerState wrestler, int player_index = 0)
	{
		IntroWrestlerUnit unit = GetWrestlerUnit(wrestler);
		unit.Cam.enabled = true;
		unit.CamAlignNodeAnimator.SetInteger("Player_ID", player_index);
		PlayWrestlerAnims(triggerName, unit);
	}
	
	/// <summary>
	/// The unit is found through the group's first member, which InitTag set as the unit's
	/// Wrestler. The camera is set up even when a model is missing, and the return comes only
	/// before the triggers. Both models get the same random variation, so the wrestler's and
	/// partner's animations stay in step.
	/// </summary>
	public void PlayWrestlerTagAnims(PlayerState[] player_group, int tagteam = 0)
	{
		IntroWrestlerUnit unit = GetWrestlerUnit(player_group[0]);
		if (unit == null)
		{
			return;
		}
		
		if (unit.Cam != null)
		{
			unit.Cam.enabled = true;
			unit.CamAlignNodeAnimator.SetInteger("Player_ID", tagteam);
		}
		
		if (unit.WrestlerObj == null || unit.TagPartnerObj == null)
		{
			return;
		}		
		
		Animator wrestler_a_anim = unit.WrestlerObj.GetComponent<Animator>();
		Animator wrestler_b_anim = unit.TagPartnerObj.GetComponent<Animator>();
		wrestler_a_anim.SetTrigger("Tag_Intro_A");
		wrestler_b_anim.SetTrigger("Tag_Intro_B");
		
		wrestler_a_anim.SetInteger("TagTeam", tagteam);
		wrestler_b_anim.SetInteger("TagTeam", tagteam);
		
		int random_var = UnityEngine.Random.Range(0, TagVariationCount);
		
		wrestler_a_anim.SetInteger("Tag_Intro_Var", random_var);
		wrestler_b_anim.SetInteger("Tag_Intro_Var", random_var);
		
		unit.CamAlignNodeAnimator.SetTrigger("Tag_Intro");
		
		if (unit.RingAnim != null)
		{
			unit.RingAnim.SetTrigger("Tag_Intro");
		}
	}
	
	/// <summary>
	/// Shows the wrestler model, which InitForRecruit leaves inactive, and fires one trigger on the
	/// wrestler, the IntroLightController singleton's light animator when one exists, the camera
	/// align node and the ring animator.
	/// </summary>
	public void PlayWrestlerAnims(string triggerName, IntroWrestlerUnit currentUnit)
	{
		currentUnit.WrestlerObj.SetActive(true);
		
		Animator wrestlerAnim = currentUnit.WrestlerObj.GetComponent<Animator>();
		wrestlerAnim.SetTrigger(triggerName);
		Animator lightAnim = null;
		if(Singleton<IntroLightController>.HasInstance)
		{
			lightAnim = Singleton<IntroLightController>.Instance.light_animator();
		}
		if (lightAnim != null)
		{
			lightAnim.SetTrigger(triggerName);
		}
		
		currentUnit.CamAlignNodeAnimator.SetTrigger(triggerName);
		
		if (currentUnit.RingAnim != null)
		{
			currentUnit.RingAnim.SetTrigger(triggerName);
		}
	}
	
	private IntroWrestlerUnit GetWrestlerUnit(PlayerState wrestler)
	{
		IntroWrestlerUnit unit = UnityExtensions.Find<IntroWrestlerUnit>(IntroWrestlerUnits, delegate(IntroWrestlerUnit m) { return m.Wrestler == wrestler; });
		
		return unit;
	}
	
	/// <summary>
	/// Only units that have a camera are cleared; the recruit unit is cleared only in the front
	/// end.
	/// </summary>
	public void ResetWrestlerUnits()
	{
		foreach (IntroWrestlerUnit unit in IntroWrestlerUnits)
		{
			if(unit.Cam != null)
			{
				ResetWrestlerUnit(unit);
			}
		}
		
		if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
		{
			ResetWrestlerUnit(RecruitWrestlerUnit);
		}
	}
	
	/// <summary>
	/// Destroys the parent of each camera align node, which removes the whole camera rig for that
	/// unit and not just the align node.
	/// </summary>
	public void RemoveIntroCam()
	{
		foreach (IntroWrestlerUnit unit in IntroWrestlerUnits)
		{
			Destroy(unit.CamAlignNodeAnimator.transform.parent.gameObject);
		}
	}
	
	/// <summary>
	/// Removes the wrestler and partner models, resets the unit's references and destroys
	/// everything under the spawn point, including props, FX and light rigs. Unity's Destroy takes
	/// effect at the end of the frame, so these objects stay in the hierarchy until then.
	/// </summary>
	public void ResetWrestlerUnit(IntroWrestlerUnit unit)
	{
		Destroy(unit.WrestlerObj);
		Destroy(unit.TagPartnerObj);
		unit.Reset();
		foreach (Transform child in unit.WrestlerSpawnPoint.transform)
		{
			Destroy(child.gameObject);
		}
	}
	
	/// <summary>
	/// Example: isRecruit false switches the cameras of the first two units; isRecruit true loops
	/// zero times and switches only the recruit camera. FollowAnimation is set to the same value in
	/// both cases.
	/// </summary>
	public void EnableIntroCameras(bool enable, bool isRecruit = false)
	{
		int unitCountLoop = 2;
		
		if (isRecruit)
		{
			unitCountLoop = 0;
		}
		
		for (int i = 0; i < unitCountLoop; i++)
		{
			IntroWrestlerUnit unit = IntroWrestlerUnits[i];
			unit.Cam.enabled = enable;
		}
		
		if (isRecruit)
		{
			RecruitWrestlerUnit.Cam.enabled = enable;
		}
		
		FollowAnimation = enable;
	}
	
	/// <summary>
	/// With targetTexture set to null, the intro cameras render straight to the screen instead of
	/// to a render texture.
	/// </summary>
	public void RemoveRenderTargetFromIntroCameras()
	{
		for (int i = 0; i < IntroWrestlerUnits.Length; i++)
		{
			IntroWrestlerUnit unit = IntroWrestlerUnits[i];
			unit.Cam.targetTexture = null;
		}
	}
	
	public void OnAnimSequenceCompleted()
	{
		mIsAnimFinished = true;
	}

	void Update()
	{
		if (FollowAnimation)
		{
			for (int i = 0; i < IntroWrestlerUnits.Length; i++)
			{
				IntroWrestlerUnit unit = IntroWrestlerUnits[i];
				if (unit.Cam != null)
				{
					AlignCam(unit);
				}
			}
			
			if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
			{
				AlignCam(RecruitWrestlerUnit);
			}
		}
	}
	
	/// <summary>
	/// The camera copies the node's world position and rotation and then turns 180 degrees about
	/// its own up axis, because the quaternion is multiplied on the right. Example: a node yawed 30
	/// degrees gives a camera yawed 210 degrees, facing back along the node's forward.
	/// </summary>
	private void AlignCam(IntroWrestlerUnit unit)
	{
		Vector3 pos = unit.CamAlignNode.position;
		unit.Cam.transform.position = pos;
		
		Quaternion quaternion = unit.CamAlignNode.rotation;
		Vector3 a = quaternion.eulerAngles;

		quaternion *= Quaternion.Euler(Vector3.up * 180f);
		
		unit.Cam.transform.rotation = quaternion;
	}
	
	/// <summary>
	/// Searches from the model's parent, so particle systems and animators on sibling props, FX and
	/// lights under the same spawn point are paused as well.
	/// </summary>
	public void PauseAll(GameObject wrestlerModel)
	{
		ParticleSystem[] particles = wrestlerModel.transform.parent.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem part in particles)
		{
			part.Pause();
		}
		
		Animator[] animators = wrestlerModel.transform.parent.GetComponentsInChildren<Animator>();
		foreach (Animator anim in animators)
		{
			anim.speed = 0f;
		}
	}
	
	public void EnableCloth(bool enable, GameObject wrestlerModel)
	{
		if (wrestlerModel == null)
		{
			return;
		}
		
		// Inactive children are included, so cloth on hidden parts is switched too.
		Cloth[] cloths = wrestlerModel.GetComponentsInChildren<Cloth>(true);
		for (int i = 0; i < cloths.Length; i++)
		{
			cloths[i].enabled = enable;
		}
	}
	
	/// <summary>
	/// Shows or hides the ramp, ring and intro prop of every intro unit and of the recruit unit,
	/// skipping any that are not set.
	/// </summary>
	public void ShowBackgroundObjects(bool show)
	{
		foreach (IntroWrestlerUnit unit in IntroWrestlerUnits)
		{
			if (unit.RampObj != null)
			{
				unit.RampObj.SetActive(show);
			}
			if (unit.RingObj != null)
			{
				unit.RingObj.SetActive(show);
			}
			if (unit.IntroPropObj != null)
			{
				unit.IntroPropObj.SetActive(show);
			}
		}
		if (RecruitWrestlerUnit.RampObj != null)
		{
			RecruitWrestlerUnit.RampObj.SetActive(show);
		}
		if (RecruitWrestlerUnit.RingObj != null)
		{
			RecruitWrestlerUnit.RingObj.SetActive(show);
		}
		if (RecruitWrestlerUnit.IntroPropObj != null)
		{
			RecruitWrestlerUnit.IntroPropObj.SetActive(show);
		}
	}
	
	/// <summary>
	/// Turns off the camera of the unit whose wrestler model is the animator's own GameObject; an
	/// animator on a child object matches no unit and nothing changes.
	/// </summary>
	public void DisableCameraAfterIntroAnim(Animator anim)
	{
		IntroWrestlerUnit unit = UnityExtensions.Find<IntroWrestlerUnit>(IntroWrestlerUnits, delegate(IntroWrestlerUnit m) { return m.WrestlerObj == anim.gameObject;});
		
		if (unit != null)
		{
			unit.Cam.enabled = false;
		}
	}
}
