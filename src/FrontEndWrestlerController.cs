/*
 * Manages the 3D wrestler models shown behind the front-end menus. It keeps six parallel slots of
 * wrestler data, spawned model and animator, loads the roster background that goes with a
 * wrestler, and switches among the wrestler cameras. SpawnWrestlerModel is the main path: it fades
 * to black, reuses or unloads the slot's model, loads the asset bundle and prefab, instantiates it
 * under the slot's spawn point, sets up its animator, then shows the face-side camera. The
 * IsModelLoadingDone flag makes overlapping spawn coroutines wait for each other. Other methods
 * drive animations, props, cloth and class-colored effects on models already loaded, and Start
 * preloads UI prefabs behind a dark panel.
 */
using UnityEngine;
using System.Collections;
using DigitalRuby.ThunderAndLightning;
using System.Collections.Generic;

public class FrontEndWrestlerController : Singleton<FrontEndWrestlerController> {

    /// <summary>
    /// Mutable holder passed as the callback parameter so LoadResourceCallback can hand the loaded
    /// object back to the waiting coroutine; one instance is reused for the fallback load, whose
    /// result overwrites the first.
    /// </summary>
    private class LoadResourceCallbackParam {
        public object loadedResource = null;
    }

    [SerializeField] private GameObject environmentSpawn;
    public GameObject LockerRoomObj;

    public GameObject FuseEvo_BG;
    public GameObject LightPrefab;
    private Animator lightAnim;

    public Color[] classColors;

    /// <summary>
    /// Name of the roster background now instantiated; LoadRosterEnvironment compares against it to
    /// skip reloading the same one.
    /// </summary>
    public string current_roster_bg { get; private set; }

    public string currentClass
    {
        get
        {
            // Reads slot 0, so it requires a wrestler to be loaded there.
            return mLoadedWrestlers[0].GetClassName();
        }
    }

    public GameObject GetLoadedModel(PlayerType player)
    {
    	// Casts the player type straight to a slot index, so its value must fall in 0 to 5.
    	return mLoadedWrestlerModels[(int)player];
    }

	public GameObject GetLoadedModel (int _index)
	{
		// Only the upper bound is checked; 6 matches the slot arrays' length.
		if (_index >= 6) {
			return null;
		}
		return mLoadedWrestlerModels [_index];
	}

	public GameObject EnvironmentSpawn
	{
		get {
			return environmentSpawn;
		}
		set {
			environmentSpawn = value;
		}
	}


	public bool EnableLowResSprites
	{
		get {
			return enable_low_res_sprites;
		}
		protected set {
			enable_low_res_sprites = value;
		}
	}

	[SerializeField] bool PrepCamEnabled;

	[SerializeField] private bool rosterCamEnabled;
	public bool RosterCamEnabled
	{
		get {
			return rosterCamEnabled;
		}
		protected set {
			rosterCamEnabled = value;
		}
	}

	[SerializeField] bool DefaultCamMode;

    /// <summary>
    /// The arrays below are parallel and indexed by slot 0 to 5; slot n's model is instantiated
    /// under SpawnPoints[n] and moved onto its layer.
    /// </summary>
    [SerializeField] Transform[] SpawnPoints = new Transform[6];
    private WrestlerItem[] mLoadedWrestlers = new WrestlerItem[6];
    private GameObject[] mLoadedWrestlerModels = new GameObject[6];
    private Animator[] mLoadedWrestlerAnim = new Animator[6];
    private GameObject[] mLoadedRosterBGs = new GameObject[6];

    private List<int> mOpponentSlots = new List<int>();
    
    /// <summary>
    /// SwitchWrestlerCam enables the entry whose index equals the mode's integer value; index 1 is
    /// the camera the hub, display and fuse-evo methods work with.
    /// </summary>
    [SerializeField] private Camera[] wrestlerCams= new Camera[3];
    public Camera[] WrestlerCams
    {
    	get
    	{
    		return wrestlerCams;
    	}
    	set {
    		wrestlerCams = value;
    	}
    }


	[SerializeField]
	private float CamMovingDuration = 0.5f;

	[SerializeField]
	private float CamShakeAmount = 2f;

	[SerializeField]
	private float CamShakeDuration = 2f;

	[SerializeField]
	private bool enable_low_res_sprites = true;

	/// <summary>
	/// Starts true; SpawnWrestlerModel clears it while building a model so a second spawn waits
	/// instead of loading at the same time.
	/// </summary>
	private bool IsModelLoadingDone = true;

	public Canvas EvoCanvas;


    private void Start()
    {
    	// Turns every wrestler camera off before anything loads, enabling only one whose index
    	// equals None's value, if any.
    	SwitchWrestlerCam(WrestlerCamMode.None);

    	if(LightPrefab!=null)
    		lightAnim = LightPrefab.GetComponent<Animator>();
		
		FuseEvo_BG.SetActive(false);

		// The dark panel stays up until PreloadUIScreens finishes.
		Singleton<ICWaitIndicator>.Instance.ShowDarkPanelWithoutInputlock();

        StartCoroutine(PreloadUIScreens());
    }

    public bool isPreloadScreensDone;
    IEnumerator PreloadUIScreens() {

        // Read as pairs: the even entry is only a flag that, when non-null, makes the following
        // prefab also be warmed up and then removed from UIPrefabs; with every flag null here,
        // each of the 10 prefabs is only preloaded.
        string[] prefabNames = {
            null,
            "frontEnd_roster_default",
            null,
            "frontEnd_event",
            null,
            "frontEnd_roster_ss",
            null,
            "frontEnd_roster_move_default",
            null,
            "frontEnd_roster_move_upgrade",
			null,
			"frontEnd_event_info",
			null,
			"frontEnd_battle",
			null,
			"frontEnd_gacha_main",
			null,
			"frontEnd_tour_select",
			null, "frontEnd_cylinder"
        };

        // Steps by two, so the array length must stay even or i+1 runs past the end.
        for (int i = 0; i < prefabNames.Length; i+=2) {
            string sWarmup = prefabNames[i];
            string sPrefabName = prefabNames[i+1];

            // Preload
            yield return StartCoroutine(UIPrefabs.PreloadPrefab(sPrefabName));
            if (sWarmup != null) {
                Singleton<UIManager>.Instance.WarmupScreen(sPrefabName);

                UIPrefabs.RemovePrefab(sPrefabName);
            }
        }
            
        // Set before the panel is hidden, so code polling it can rely on all preloads being
        // complete.
        isPreloadScreensDone = true;

        bool play_hide = true;

        // When the front end is active with a deep-link jump pending, the dark panel is left
        // shown.
        if((LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd()) && Singleton<DeepLinkManager>.Instance.JumpActive){
            play_hide = false;
        }
        if(play_hide)
            Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock(true);
    }


    public void DisplayFrontEndWrestler(bool flag)
	{

		// Toggles the camera's GameObject, not just the component, and does nothing when camera 1
		// is absent.
		if (WrestlerCams!=null && WrestlerCams.Length>1 &&WrestlerCams [1] != null) {
			WrestlerCams [1].gameObject.SetActive (flag);
		}
	}

  public void LoadEraRosterEnvironment(WrestlerItem wrestler)
  {
      WrestlerSSGroupInfo SS_Group = wrestler.Form.SSGroup;

      // Uses the skin group's roster background when it names one that loads, resetting its world
      // rotation; otherwise the locker room is loaded with a local x rotation of 270 degrees.
      if((SS_Group.RosterBG != null) && LoadRosterEnvironment(SS_Group.RosterBG))
      {
          LockerRoomObj.transform.rotation = Quaternion.identity;
      }
      else
      {
          LoadLockerRoom();
      }
  }

  public bool LoadRosterEnvironment(string roster_bg_name)
  {
      // A matching name is treated as already loaded and succeeds without reloading.
      if(current_roster_bg == roster_bg_name)
      {
          return true;
      }

      Object prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("Environment/Roster_BG/" + roster_bg_name);
      // A missing resource returns false and leaves the current environment in place, so the
      // caller can fall back.
      if(prefab == null) { return false; }

      // The old environment is destroyed before the new one is created under EnvironmentSpawn, so
      // only one exists at a time.
      if(LockerRoomObj != null) { Destroy(LockerRoomObj); }
      LockerRoomObj = UnityExtensions.InstantiateAsChild(EnvironmentSpawn, prefab) as GameObject;

      current_roster_bg = roster_bg_name;

      return true;
  }

   public void LoadLockerRoom() {
       if(LoadRosterEnvironment("LockerRoom"))
       {
           Quaternion newRot = Quaternion.identity;
           newRot.eulerAngles = new Vector3(270f, 0f, 0f);
           LockerRoomObj.transform.localRotation = newRot;
       }
   }

    public WrestlerItem GetLoadedWrestlerItem(int _index)
    {
    	if (_index >= mLoadedWrestlers.Length) {
    		return null;
    	}
    	return mLoadedWrestlers[_index];
    }

    /// <summary>
    /// The poster tile shown beside the model while a poster is picked for recruiting.
    /// </summary>
    public PosterTileScript RecruitPosterTile;

    public void PopulateRecruitPosterTile(PosterData poster)
    {
        // Shows and fills the tile only when one is assigned.
        if (RecruitPosterTile != null)
        {
            RecruitPosterTile.gameObject.SetActive(true);
            RecruitPosterTile.Populate(poster);
        }
    }

    public void HideRecruitPosterTile()
    {
        if (RecruitPosterTile != null)
        {
            RecruitPosterTile.gameObject.SetActive(false);
        }
    }

    public bool ModelLoadingDone
    {

    	get
    	{
    		return IsModelLoadingDone;
    	}
    	set
    	{
    		IsModelLoadingDone = value;
    	}
    }

    void LoadResourceCallback(object obj, object param)
    {
        // param must be a LoadResourceCallbackParam; the loaded object is stored in it for the
        // coroutine to read.
        var p = param as LoadResourceCallbackParam;
        p.loadedResource = obj;
    }

    /// <summary>
    /// n picks the slot, 0 to 5; loadLockerRoom forces the locker room instead of the wrestler's
    /// roster background, and a null wrestler just empties the slot.
    /// </summary>
    public IEnumerator SpawnWrestlerModel(WrestlerItem wrestler, int n, bool recruit = false, bool prep = false, bool loadLockerRoom=false)
    {
		var tr = SpawnPoints[n];

        if (wrestler == null)
        {
            UnloadWrestlerModel(n);
            yield break;
        }

		// The same wrestler already in the slot means nothing to do, except in dev-skin mode when
		// the skin differs from the last spawn.
		if (wrestler == mLoadedWrestlers [n]) {

			if (Singleton<UIManager>.Instance.DevSkin_Active) {
				if (wrestler.EquipedSkinVisual.ID == prevSkinVisual ) {
					yield break;
				}
			} 
			else {
				yield break;
			}	
		}

		bool blackFadeDone = false;
		// The loop waits until the black fade reports completion before the slot is touched.
		WrestlerScreenFadeController.Instance.ShowBlackFade(delegate{blackFadeDone = true;}, false, 0.2f);
		while(!blackFadeDone)
			yield return null;

		var StartTime = Time.realtimeSinceStartup;

        if(mLoadedWrestlers[n] != null)
        {
        	// A different skin group needs a new model; the same group reuses the existing one,
        	// unless dev-skin mode sees a changed skin.
        	if (wrestler.Form.SSGroup != mLoadedWrestlers [n].Form.SSGroup) {
				UnloadWrestlerModel (n);
			} else {
				if (Singleton<UIManager>.Instance.DevSkin_Active) {
					if (wrestler.EquipedSkinVisual.ID != prevSkinVisual) {
						UnloadWrestlerModel(n);
					}
				}
				else if (!mLoadedWrestlerModels [n].activeInHierarchy) {
					mLoadedWrestlerModels [n].SetActive (true);
				}
			}
        }

		// Waits for any other spawn still building a model, since both share the loading flag and
		// the environment object.
		while(!IsModelLoadingDone)
			yield return null;


        // Only an empty slot is built; a reused model goes straight to the camera switch and
        // fade-out.
        if(mLoadedWrestlerModels[n] == null)
        {
			IsModelLoadingDone = false;

			Object prefab = null;

			if (loadLockerRoom) {
				LoadLockerRoom ();
			} else {
				LoadEraRosterEnvironment (wrestler);
			}


			// In dev-skin mode a wrestler with no skin visual first gets EquipSkin with an empty
			// id, before its skin id is read below.
			if (Singleton<UIManager>.Instance.DevSkin_Active)
				if (wrestler.EquipedSkinVisual == null) {
					wrestler.EquipSkin(string.Empty);
				}
				
            // Outside dev-skin mode the bundle is loaded with an empty visual id; in dev-skin mode
            // with the equipped skin's id, and a non-default skin also loads its texture bundle.
            string visualId = !Singleton<UIManager>.Instance.DevSkin_Active ? string.Empty : wrestler.EquipedSkinVisual.ID;
            yield return StartCoroutine(wrestler.Form.LoadCharacterAssetBundleCoroutine(visualId));

            if(Singleton<UIManager>.Instance.DevSkin_Active)
                if(!wrestler.IsEquipedSkinVisualDefault())
                    yield return StartCoroutine(wrestler.Form.LoadSSTextureAssetBundleCoroutine(wrestler.EquipedSkinVisual.ID));

			LoadResourceCallbackParam param = new LoadResourceCallbackParam();
			AssetBundleType bundleType = AssetBundleType.None;
			if (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB()) {
				bundleType = AssetBundleType.OnDemandBundle; 
			}
			// Loads the entrance prefab from the wrestler's character bundle, using the on-demand
			// bundle type when the manager asks for it, and waits on the returned id.
			int enumId = LORNETIASingleton<LORNETIAResourceManager>.Instance.StartLoadResourceCoroutine("Characters/" + wrestler.EntrancePrefab, null, wrestler.Form.GetCharacterAssetBundleName(visualId), LoadResourceCallback, param, true, bundleType, true, false, false);
			yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.EnumerateLoadResourceCoroutine(enumId);
			object asset = param.loadedResource;
			// If the entrance prefab does not load, the regular prefab is tried from the same
			// bundle.
			if(asset == null)
			{
				enumId = LORNETIASingleton<LORNETIAResourceManager>.Instance.StartLoadResourceCoroutine("Characters/" + wrestler.Prefab, null, wrestler.Form.GetCharacterAssetBundleName(visualId), LoadResourceCallback, param, true, bundleType, true, false, false);
				yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.EnumerateLoadResourceCoroutine(enumId);
				asset = param.loadedResource;
			}
			prefab = asset as Object;

			// The bundle is unloaded once the prefab object is in hand, before instantiation.
			wrestler.Form.UnloadCharacterAssetBundle();

			yield return null;

            mLoadedWrestlerModels[n] = UnityExtensions.InstantiateAsChild(tr, prefab as GameObject);
			mLoadedWrestlerModels[n].AddComponent<AutoReleaseMaterial>();
			LowEndManager.FixShadersInWrestler(mLoadedWrestlerModels[n], false);
            UnityExtensions.ChangeLayer(mLoadedWrestlerModels[n], tr.gameObject.layer);

			Animator anim = mLoadedWrestlerModels[n].GetComponent<Animator>();

            RuntimeAnimatorController roster_animator = null;
            // When the wrestler names an intro animator, a copy of the shared override controller
            // is filled from a bundle or from resources, depending on whether asset bundles are in
            // use; otherwise the prefab's own controller stays.
            if(wrestler.IntroWrestlerAnimator != string.Empty)
            {
                roster_animator = Instantiate(RosterAnimHolder.Instance.RosterOverrideController) as RuntimeAnimatorController;

                if(LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
                {
                    yield return StartCoroutine(RosterAnimHolder.Instance.LoadRosterPackageCo(roster_animator, wrestler));
                }
                else
                {
                    RosterAnimHolder.Instance.LoadRosterPackageFromResource(roster_animator, wrestler);
                }
            }
            if(roster_animator != null)
            {
                anim.runtimeAnimatorController = roster_animator;
            }
            
			mLoadedWrestlerAnim[n]  = anim;
			mLoadedWrestlers[n] = wrestler;

			// The size scale feeds both this animator parameter and, below, the model's uniform
			// local scale.
			anim.SetFloat("Wrestler_Scale", wrestler.Form.SizeScale);

			WrestlerAnimOffset mOffsetFlag= mLoadedWrestlerAnim [n].gameObject.GetComponent<WrestlerAnimOffset>();
			// AnimOffset mirrors whether the model carries a WrestlerAnimOffset component.
			if (mOffsetFlag) {
				anim.SetBool ("AnimOffset", true);
			} else {
				anim.SetBool ("AnimOffset", false);
			}

			RosterSpinWithMouse spinScript = mLoadedWrestlerModels[n].AddComponent<RosterSpinWithMouse>();

			mLoadedWrestlerModels[n].transform.localScale = new Vector3(wrestler.Form.SizeScale,wrestler.Form.SizeScale,wrestler.Form.SizeScale);
        }

		// Runs for both a newly built and a reused model.
		FrontEndWrestlerController.Instance.SwitchWrestlerCam(WrestlerCamMode.FaceSide);

		WrestlerScreenFadeController.Instance.HideBlackFade(null, false, 0.3f);

		// The next call compares against this id to detect a skin change in dev-skin mode.
		if (Singleton<UIManager>.Instance.DevSkin_Active) {
			prevSkinVisual = wrestler.EquipedSkinVisual.ID;
		}

		// The early exits never cleared the flag, so only this path needs to restore it.
		IsModelLoadingDone = true;
    }

	public void HideWrestlerInSSHub(){

		// Turns off camera 1 and the BoxCollider on each loaded model's root.
		wrestlerCams [1].enabled = false;

		for (int i = 0; i < mLoadedWrestlerModels.Length; i++) {
			var mc = mLoadedWrestlerModels[i];
			if (mc != null) {
				BoxCollider pslColl = mc.GetComponent<BoxCollider> ();
				if (pslColl != null) {
					pslColl.enabled = false;
				}
			}
		}
	}

	public void ShowWrestlerInSSHub(){

		// Low-end devices leave camera 1 off; colliders are re-enabled either way.
		if (!KFFLODManager.IsLowEndDevice()) {
			wrestlerCams [1].enabled = true;
		}
		
		for (int i = 0; i < mLoadedWrestlerModels.Length; i++) {
			var mc = mLoadedWrestlerModels[i];
			if (mc != null) {
				BoxCollider pslColl = mc.GetComponent<BoxCollider> ();
				if (pslColl != null) {
					pslColl.enabled = true;
				}
			}
		}
	}

	public void PlayBattleStartAnimForAll()
	{
		// Fires Roster_Taunt on every slot that has an animator.
		foreach (var animator in mLoadedWrestlerAnim)
        {
            if(animator != null)
            {
                animator.SetTrigger("Roster_Taunt");
            }
        }
	}

    public void PlayWrestlerAnim(string animName, int n)
    {
		if (mLoadedWrestlerAnim [n] != null) {
			mLoadedWrestlerAnim [n].SetTrigger (animName);
		}

    }

	public void FrontEndLightAnim(){
		
		if (!KFFLODManager.IsLowEndDevice()) {
			// Relies on lightAnim cached in Start from LightPrefab.
			lightAnim.SetTrigger ("Light_Darken");
		}

	}

	public void PlayWrestlerFuseEvoAnim(string animName, int n){
		
		// Skipped entirely on low-end devices.
		if(!KFFLODManager.IsLowEndDevice()){
			
			string wrestlerClass = mLoadedWrestlers [n].GetClassName ();

			Animator wrestlerAnim = mLoadedWrestlerAnim[n];
			Animator camAnim = wrestlerCams[1].GetComponent<Animator>();
			GameObject wrestlerModel = mLoadedWrestlerModels[n];

			// Hides the model's prop objects before the animation starts.
			HideUnhideProp (true, n);

			if (wrestlerAnim != null) {
				// The same trigger name drives the wrestler, camera 1 and light animators
				// together.
				wrestlerAnim.SetTrigger (animName);
				camAnim.SetTrigger (animName);


				lightAnim.SetTrigger(animName);

				wrestlerAnim.SetBool("ClothSmbFlag",true);

			}

			string vfxName = "VFX_"+animName;
			// The path joins animation and class names, e.g. animName Evo with class Striker gives
			// VFX/PowerUp/VFX_Evo_Striker; a missing prefab is skipped.
			GameObject prefab_powerUp = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("VFX/PowerUp/"+vfxName+"_"+wrestlerClass) as GameObject;
			if (prefab_powerUp != null) {
				var vfx_powerUp = UnityExtensions.InstantiateAsChild (wrestlerModel.transform, prefab_powerUp);
				vfx_powerUp.transform.position = wrestlerModel.transform.position;
			}
		}
	}

	public IEnumerator WrestlerRotationReset(int n){
		
		if (!KFFLODManager.IsLowEndDevice()) {

			Transform wrestler = mLoadedWrestlerModels [n].transform;
			
			float rotY = wrestler.localEulerAngles.y; 



			// Eases the local Y rotation to 0 the shorter way round: each frame adds the remaining
			// angle times 3 times deltaTime, snapping to 0 within 0.01 degrees of either end. At
			// deltaTime 0.02, 90 becomes 90 - 5.4 = 84.6, while 300 is 60 short of 360 and becomes
			// 303.6.
			while (Mathf.Abs(rotY) > 0) {

				float direction = 0.0f;
				direction = rotY > 180.0f ? 360.0f - rotY : -rotY;

				rotY += direction * Time.deltaTime * 3.0f;

				if (rotY < 0.01f || rotY > 359.99f)
					rotY = 0.0f;

				if (wrestler != null)
					wrestler.localEulerAngles = new Vector3 (0.0f, rotY, 0.0f);

				yield return null;
			}
		}
	}

	public  GameObject GetBurningPoster(int n){

		string wrestlerClass = mLoadedWrestlers [n].GetClassName ();
	
		GameObject vfx_poster = null;
		// Returns null on low-end devices; otherwise builds the burn poster under the evo
		// flying-token parent, frozen at animator speed 0 until TriggerBurning, textured with the
		// evo poster sprite and tinted with the slot's class color.
		if (!KFFLODManager.IsLowEndDevice ()) {
			GameObject vfx_posterPrefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource ("VFX/PowerUp/VFX_Poster_Burn") as GameObject;
			vfx_poster = UnityExtensions.InstantiateAsChild(Singleton<EvoSequenceController>.Instance.FlyingTokenParent.transform, vfx_posterPrefab);
			Animator vfx_burnAnim = vfx_poster.GetComponentInChildren<Animator>();
			vfx_burnAnim.speed = 0.0f;
			Renderer vfx_burnRender = vfx_poster.GetComponentInChildren<Renderer>();
			// Reading renderer.material gives this instance its own material copy, so the texture
			// and color leave the shared asset unchanged.
			Material vfx_burnMat = vfx_burnRender.material;
			vfx_burnMat.mainTexture = Singleton<EvoSequenceController>.Instance.PosterSprite.texture;

			Color burningColor = new Color();
			ClassColorAssign (wrestlerClass, out burningColor);

			vfx_burnMat.SetColor ("_BurnColor", burningColor);

			return vfx_poster;
		}
		return vfx_poster;
	}

	public  void TriggerBurning(GameObject vfx_poster, int n){
		// Expects a poster from GetBurningPoster; unfreezes its animator and spawns the
		// class-specific effect at its PosterEffect_Spawn child.
		Animator vfx_burnAnim = vfx_poster.GetComponentInChildren<Animator> ();
		vfx_burnAnim.speed = 1.0f;

		string wrestlerClass = mLoadedWrestlers [n].GetClassName ();

		GameObject posterEffect = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource ("VFX/PowerUp/VFX_PosterEffect_"+wrestlerClass) as GameObject;
		GameObject spawnPoint = UnityExtensions.FindInChildren (vfx_poster, "PosterEffect_Spawn");
		GameObject posterEffectExplode = UnityExtensions.InstantiateAsChild(spawnPoint.transform, posterEffect);

	}

	public void FuseEvoVFXLowRes(GameObject vfx_lowEnd, string wrestlerClass){
		
		// Acts only on low-end devices, tinting every particle system's start color and lightning
		// bolt, inactive ones included, with the class color.
		if (KFFLODManager.IsLowEndDevice ()) {
			
			Color burningColor = new Color();
			ClassColorAssign (wrestlerClass, out burningColor);

			ParticleSystem[] vfx_sprites = vfx_lowEnd.GetComponentsInChildren<ParticleSystem>(true);
			foreach (ParticleSystem ps in vfx_sprites) {
				var main = ps.main;
				main.startColor = burningColor;
			}

			LightningBoltPrefabScript[] vfx_lightBolts = vfx_lowEnd.GetComponentsInChildren<LightningBoltPrefabScript>(true);
			foreach (LightningBoltPrefabScript lb in vfx_lightBolts) {
				lb.LightningTintColor = burningColor;
			}
		}

	}

	/// <summary>
	/// Maps the six class names to classColors 0 to 5, so the array needs six entries; any other
	/// name leaves the default-constructed color.
	/// </summary>
	public void ClassColorAssign(string wrestlerClassName, out Color classColor){
		
		classColor = new Color();

		if (wrestlerClassName == "Acrobat") {
			classColor = classColors [0];
		} else if (wrestlerClassName == "Powerhouse") {
			classColor = classColors [1];
		} else if (wrestlerClassName == "Showboat") {
			classColor = classColors [2];
		} else if (wrestlerClassName == "Striker") {
			classColor = classColors [3];
		} else if (wrestlerClassName == "Technician") {
			classColor = classColors [4];
		} else if (wrestlerClassName == "Trickster") {
			classColor = classColors [5];
		}

	}

	public void HideUnhideProp(bool hide, int n = 0){
		GameObject wrestlerModel = mLoadedWrestlerModels [n];
		Animator wrestlerAnim = mLoadedWrestlerAnim[n];
		// Toggles every descendant whose name contains Prop, inactive ones included, skipping
		// objects with a Joint component; n defaults to slot 0.
		Transform[] transforms = wrestlerModel.GetComponentsInChildren<Transform>(true);
		foreach (Transform trans in transforms) {
			GameObject context = trans.gameObject;
			if (trans.GetComponent<Joint> () == null) {
				if (hide && context.name.Contains ("Prop")) {
					context.SetActive (false);
				} else if (!hide && context.name.Contains ("Prop")) {
					context.SetActive (true);
				}
			}
		}


	}

    public void UnloadWrestlerModel(int n)
    {
        if(mLoadedWrestlerModels[n] != null)
        {
            Destroy(mLoadedWrestlerModels[n]);
        }

        // All three per-slot entries are cleared even when no model existed, so the slot reads as
        // empty afterwards.
        mLoadedWrestlerModels[n] = null;
        mLoadedWrestlers[n] = null;
		mLoadedWrestlerAnim[n] = null;
    }

	public void SwitchWrestlerCam(WrestlerCamMode camMode)
    {
        // PrepCamEnabled always ends false; the other two flags record whether FaceSide or Default
        // was chosen.
        PrepCamEnabled = false;
		RosterCamEnabled = (camMode == WrestlerCamMode.FaceSide);
		DefaultCamMode = (camMode == WrestlerCamMode.Default);

        for (int i = 0; i < WrestlerCams.Length; i++)
        {
            WrestlerCams[i].enabled = false;
        }
        // All cameras are disabled first, so at most one stays on; a mode whose value matches no
        // index leaves them all off.
        for (int i = 0; i < WrestlerCams.Length; i++)
        {
            if (i == (int)camMode)
            {
                WrestlerCams[i].enabled = true;
            }
        }
    }

    private void PopulateOpponentSlots(SpecialMatchType matchType)
    {
        // Rebuilds the opponent slot list for a match type; any type not listed gets the single
        // slot 2.
        mOpponentSlots.Clear();

        if (matchType == SpecialMatchType.SixMenTagMatch)
        {
            mOpponentSlots.Add(4);
            mOpponentSlots.Add(5);
            mOpponentSlots.Add(6);
        }
        else if (matchType == SpecialMatchType.FatalFourWay)
        {
            mOpponentSlots.Add(2);
            mOpponentSlots.Add(3);
            mOpponentSlots.Add(4);
        }
        else if (matchType == SpecialMatchType.TripleThreat)
        {
            mOpponentSlots.Add(2);
            mOpponentSlots.Add(3);
        }
        else if (matchType == SpecialMatchType.TagTeam)
        {
            mOpponentSlots.Add(3);
            mOpponentSlots.Add(4);
        }
        else
        {
            mOpponentSlots.Add(2);
        }
    }

	public void EnableCloth(bool enable, GameObject wrestlerModel = null){

		// With no model given, slot 0's model is used; if that slot is empty too, nothing happens.
		if (wrestlerModel == null) {
			wrestlerModel = mLoadedWrestlerModels [0];
		}

		if (wrestlerModel == null) {
			return;
		}

		// Includes inactive cloth components.
		Cloth[] clothes = wrestlerModel.GetComponentsInChildren<Cloth> (true);
		foreach (var cloth in clothes) {
			cloth.enabled = enable;
		}
	}

	/// <summary>
	/// Skin id from the last completed spawn in dev-skin mode.
	/// </summary>
	string prevSkinVisual;

	public void CameraShake(Camera cam, float amount, float time){
		// Shakes the camera's GameObject position by the same amount on all three axes via iTween.
		iTween.ShakePosition(cam.gameObject, iTween.Hash("amount", new Vector3(amount,amount,amount), "time", time));
	}
}
