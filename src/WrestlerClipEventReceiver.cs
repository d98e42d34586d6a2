/*
 * Turns animation events fired from a wrestler's clips into sound, visual effects, damage,
 * animator parameters and fight-camera requests. PlayIndexedEvent looks up a data entry by the
 * event's int parameter and runs each enabled action in a fixed order. The effect it spawns and
 * the damage it gets back both feed SpawnDamageLabel, so the number appears where the effect
 * landed. The other handlers unpack an AnimationEvent's string, int or float fields and forward
 * them to overloads that can also be called directly. Start caches the Animator that most handlers
 * use, and every child lookup goes through FindChildObject, which also searches inactive
 * descendants.
 */
using UnityEngine;
using UnityEngine.UI;

public class WrestlerClipEventReceiver : MonoBehaviour {

        /// <summary>
        /// Animator on this same GameObject, cached in Start; TriggerFacialAnimation fetches it
        /// again if it is still null when called.
        /// </summary>
        Animator mAnim;
        WrestlerAnimOffset mAnimOffset;
        /// <summary>
        /// True only when an enabled WrestlerAnimOffset already existed at Start; AnimOffsetSwitch
        /// then keeps that component instead of destroying and re-adding one.
        /// </summary>
        bool mAnimOffsetFlag = false;

        void Start() {
                mAnim = gameObject.GetComponent<Animator>();
                mAnimOffset = gameObject.GetComponent<WrestlerAnimOffset>();

                bool frontend = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.FrontEnd;
                // The three branches reduce to one rule: the flag is true only when the component
                // exists and is enabled, so a missing or disabled component both give false.
                if(mAnimOffset == null) {
                        mAnimOffsetFlag = false;
                }
                else if(mAnimOffset.enabled) {
                        mAnimOffsetFlag = true;
                }
                else if(!mAnimOffset.enabled) {
                        mAnimOffsetFlag = false;
                }
        }

        /// <summary>
        /// Runs every action named by one data entry. Damage is applied before the label is
        /// spawned, and prop and fade disables run before their enables, so an entry that sets both
        /// ends enabled.
        /// </summary>
        public void PlayIndexedEvent(AnimationEvent animationEvent) {
                // The event's int parameter is the key into the shared event data table; every
                // branch below is chosen by fields of the returned entry.
                AnimationEventData event_data = AnimationEventDataManager.Instance.GetData(animationEvent.intParameter);
                GameObject vfx_obj = null;
                int damage_val = 0;

                // A negative IDIndex marks an entry that does nothing, so it returns before any
                // sound, effect or state change.
                if(event_data.IDIndex < 0) {
                        return;
                }
                // Negative sound and VFX indices mean "none"; 0 is a valid index and does play.
                if(event_data.SoundIndex >= 0) {
                        PlayIndexedGenericSound(event_data.SoundIndex);
                }
                if(event_data.VFXIndex >= 0) {
                        // Kept so the damage label further down can be placed at this effect's
                        // world position.
                        vfx_obj = PlayIndexedVFX(event_data.VFXBoneName, event_data.VFXIndex);
                }
                // damage_val stays 0 when there is no damage percent or no game instance, and a
                // zero value later suppresses the damage label.
                if(event_data.DamagePercent > 0f && Singleton<WPGame>.HasInstance) {
                        damage_val = AttackAnimationEvent(event_data.DamagePercent);
                }
                if(event_data.FacialAnim != string.Empty) {
                        TriggerFacialAnimation(event_data.FacialAnim);
                }
                // Ends the move early only when the controller currently allows turn interrupts:
                // it marks the interrupt, reports the sequence complete, then sets Anim_Interrupt
                // so the wrestler's state machine can leave the clip.
                if(event_data.AnimFinished && Singleton<WrestlerFightController>.Instance != null && Singleton<WrestlerFightController>.Instance.AllowTurnInterrupt) {
                        Singleton<WrestlerFightController>.Instance.SetAnimEventInterrupt(true);
                        Singleton<WrestlerFightController>.Instance.OnAnimSequenceCompleted();
                        mAnim.SetBool("Anim_Interrupt", true);
                }
                if(event_data.RopeFadeDisabled && Singleton<WrestlerFightCamera>.HasInstance) {
                        Singleton<WrestlerFightCamera>.Instance.EnableFade(false);
                }
                if(event_data.RopeFadeEnabled && Singleton<WrestlerFightCamera>.HasInstance) {
                        Singleton<WrestlerFightCamera>.Instance.EnableFade(true);
                }
                if(event_data.PropDisabled) {
                        SetAbilityProp(false);
                }
                if(event_data.PropEnabled) {
                        SetAbilityProp(true);
                }
                // All three are needed: a positive damage value, a spawned effect to anchor on,
                // and a camera to project with. For example, a 50% hit whose effect failed to
                // spawn shows no number.
                if(damage_val > 0 && vfx_obj != null && Singleton<WrestlerFightCamera>.Instance != null) {
                        SpawnDamageLabel(vfx_obj, damage_val);
                }
                if(event_data.SuspendCamera && Singleton<WrestlerFightCamera>.HasInstance) {
                        Singleton<WrestlerFightCamera>.Instance.StartCameraSuspend();
                }

                // Moves layer 0 forward in normalized time; with hash 0, Animator.Play changes the
                // current state's time instead of switching state. At 0.30 with a skip value of
                // 0.25 it resumes at 0.55. The fight controller's skip value wins over the
                // preview's when both exist.
                if(event_data.SkipAnim) {
                        AnimatorStateInfo stateInfo = mAnim.GetCurrentAnimatorStateInfo(0);
                        float nTime = stateInfo.normalizedTime;
                        if(Singleton<WrestlerFightController>.HasInstance)
                                mAnim.Play(0, 0, nTime + Singleton<WrestlerFightController>.Instance.wrestler_anim_skip_value);
                        else if(Singleton<WrestlerFightPreview>.HasInstance)
                                mAnim.Play(0, 0, nTime + Singleton<WrestlerFightPreview>.Instance.wrestler_anim_skip_value);

                        int target_layer = mAnim.GetInteger("Player_ID"); //since wrestler anim index == camera layer index
                        // The camera's align animator is advanced by the same skip on the matching
                        // layer, so camera and wrestler stay in step.
                        if(Singleton<WrestlerFightCamera>.HasInstance)
                                Singleton<WrestlerFightCamera>.Instance.JumpNormalizedTime(target_layer);
                }

                // The ring animator is set to the wrestler's normalized time plus the skip, not
                // its own time, which keeps the ring synced to the wrestler. Wrestler at 0.4 with
                // a skip of 0.2 plays the ring from 0.6.
                if(event_data.SkipRing) {
                        AnimatorStateInfo stateInfo = mAnim.GetCurrentAnimatorStateInfo(0);
                        float nTime = stateInfo.normalizedTime;

                        if(Singleton<WrestlerFightController>.HasInstance) {
                                Animator env_anim = Singleton<WrestlerFightController>.Instance.GetEnvironmentAnim();
                                if(env_anim != null)
                                        env_anim.Play(0, 0, nTime + Singleton<WrestlerFightController>.Instance.wrestler_anim_skip_value);
                        }
                        else if(Singleton<WrestlerFightPreview>.HasInstance) {
                                Animator env_anim = Singleton<WrestlerFightPreview>.Instance.GetEnvironmentAnim();
                                if(env_anim != null)
                                        env_anim.Play(0, 0, nTime + Singleton<WrestlerFightPreview>.Instance.wrestler_anim_skip_value);
                        }
                }
        }

        public void SetAbilityProp(bool flag) {
                // Searches from the Animator's object rather than this transform; if no child
                // named Ability_Prop is found, nothing changes.
                Transform prop = FindChildObject(mAnim.gameObject.transform, "Ability_Prop");
                if(prop == null) return;
                prop.gameObject.SetActive(flag);
        }

        public void HideUnhideOBJ(AnimationEvent animationEvent) {
                HideUnhideOBJ(animationEvent.intParameter, animationEvent.stringParameter);
        }

        /// <summary>
        /// Any nonzero flag shows the child and 0 hides it, so 2 shows it as well; filterName must
        /// match a child's name exactly.
        /// </summary>
        public GameObject HideUnhideOBJ(int flag, string filterName) {
                Transform obj = FindChildObject(transform, filterName);
                int value_conv = flag == 0 ? (int)0 : (int)1;
                bool flag_conv = value_conv == 0 ? false : true;
                if(obj)
                        obj.gameObject.SetActive(flag_conv);

                return null;
        }

        public void PlayIndexedVFX(AnimationEvent animationEvent) {
                PlayIndexedVFX(animationEvent.stringParameter, animationEvent.intParameter);
        }

        /// <summary>
        /// Spawns the effect at the bone's world pose, then parents it to the bone so it follows
        /// the animation. Local rotation is reset to identity to match the bone's orientation. It
        /// returns null if the bone is not found or VFXManager gives nothing.
        /// </summary>
        public GameObject PlayIndexedVFX(string bone_name, int index) {
                Transform parent = FindChildObject(transform, bone_name);
                if(parent) {
                        GameObject obj = Singleton<VFXManager>.Instance.PlayVFX(index, parent.position, parent.rotation);
                        if(obj != null) {
                                obj.transform.parent = parent;
                                obj.transform.localRotation = Quaternion.identity;
                                return obj;
                        }
                }

                return null;
        }

        public void PlayNamedVFX(AnimationEvent animationEvent) {
                PlayNamedVFX(animationEvent.stringParameter, animationEvent.intParameter);
        }

        /// <summary>
        /// input_string must be "Object:Effect" with at least one colon; anything after a second
        /// colon is ignored. The object part is either a child bone name or the literal "Null" for
        /// this object itself.
        /// </summary>
        public GameObject PlayNamedVFX(string input_string, int lowEndFlag) {
                char split = ':';
                string[] barray = input_string.Split(split);
                string obj_name = barray[0];
                string vfx_name = barray[1];
                // lowEndFlag 1 marks an effect that is skipped on low-end devices; any other value
                // plays it everywhere.
                bool result = (lowEndFlag == 1 && KFFLODManager.IsLowEndDevice()) ? true : false;
                if(!result) {
                        // With "Null" the effect spawns at this object's position, then is
                        // parented here and given this object's world rotation.
                        if(obj_name == "Null") {
                                GameObject obj = Singleton<VFXManager>.Instance.PlayVFX(vfx_name, transform.position, Quaternion.identity);
                                if(obj == null) return null;
                                // Children are moved to this object's layer so the effect renders
                                // with the wrestler's camera. This runs after the null check above.
                                Transform[] children = obj.GetComponentsInChildren<Transform>();
                                foreach(Transform child in children) {
                                        child.gameObject.layer = gameObject.layer;
                                }
                                if(obj != null) {
                                        obj.transform.parent = transform;
                                        obj.transform.rotation = transform.rotation;
                                        return obj;
                                }
                        }
                        else {
                                // Otherwise it attaches to the named child; if no child matches,
                                // nothing spawns and null is returned.
                                Transform parent = FindChildObject(transform, obj_name);

                                if(parent) {
                                        GameObject obj = Singleton<VFXManager>.Instance.PlayVFX(vfx_name, parent.position, parent.rotation);
                                        if(obj == null) return null;
                                        Transform[] children = obj.GetComponentsInChildren<Transform>();
                                        foreach(Transform child in children) {
                                                child.gameObject.layer = gameObject.layer;
                                        }
                                        if(obj != null) {
                                                obj.transform.parent = parent;
                                                obj.transform.localRotation = Quaternion.identity;
                                                return obj;
                                        }
                                }
                        }
                }

                return null;
        }

        /// <summary>
        /// "On" replaces any offset component it did not find at Start with a fresh one, enables it
        /// and gives animator layer 1 full weight. "Off" destroys only such replaceable components
        /// and hides the front-end prop. "LayerOff" just zeroes layer 1. Any other string is
        /// ignored.
        /// </summary>
        public void AnimOffsetSwitch(string onoff) {
                if(onoff == "On") {
                        if(!mAnimOffsetFlag) {
                                if(mAnimOffset) {
                                        Destroy(mAnimOffset);
                                }
                                mAnimOffset = gameObject.AddComponent<WrestlerAnimOffset>();
                        }
                        mAnimOffset.enabled = true;
                        mAnim.SetLayerWeight(1, 1f);
                }
                else if(onoff == "Off") {
                        if(!mAnimOffsetFlag) {
                                // When the flag is true, the component found at Start is kept as
                                // it is; only the prop hide below still runs.
                                Destroy(mAnimOffset);
                        }

                        Singleton<FrontEndWrestlerController>.Instance.HideUnhideProp(false);
                }
                else if(onoff == "LayerOff") {
                        mAnim.SetLayerWeight(1, 0f);
                }
        }

        /// <summary>
        /// Generic sound playback methods
        /// </summary>
        public void PlayIndexedGenericSound(int index) {
                Singleton<LORNETIASoundPlayer>.Instance.PlayIndexedGenericSound(index);
        }

        public void PlayRandomImpact() {
                Singleton<LORNETIASoundPlayer>.Instance.PlayRandomImpactSound();
        }

        /// <summary>
        /// Damage Calculation on Game Manager
        /// </summary>

        public int AttackAnimationEvent(float damagePercentage) {
                if(Singleton<WPGame>.HasInstance) {
                        // The receiver passes itself so the game can tell which wrestler attacked;
                        // the returned damage is what PlayIndexedEvent shows on the label.
                        return Singleton<WPGame>.Instance.OnAttackAnimationEvent(this, damagePercentage);
                }

                // Without a game instance no damage is dealt, and 0 keeps PlayIndexedEvent from
                // spawning a label.
                return 0;
        }

        /// <summary>
        /// The string must exactly match a FacialAnimTrigger member name; unknown names are
        /// ignored, and any exception from parsing or the animator is swallowed. The trigger and
        /// the int ID are both set so the state machine can choose the face by ID.
        /// </summary>
        public void TriggerFacialAnimation(string trigger) {
                try {
                        if(System.Enum.IsDefined(typeof(FacialAnimTrigger), trigger)) {
                                FacialAnimTrigger facialAnimEvent = (FacialAnimTrigger)System.Enum.Parse(typeof(FacialAnimTrigger), trigger);


                                if(mAnim == null)
                                        mAnim = gameObject.GetComponent<Animator>();
                                if(mAnim != null) {
                                        mAnim.SetTrigger("FacialAnim_Trigger");
                                        mAnim.SetInteger("FacialAnim_ID", (int)facialAnimEvent);
                                }
                        }
                } catch(System.Exception) {
                }
        }

        /// <summary>
        /// Fires the trigger named by the string on the wrestler; a nonzero int also fires the same
        /// trigger name on the camera align animator, so both controllers need that parameter.
        /// </summary>
        public void FireNamedTrigger(AnimationEvent animationEvent) {
                mAnim.SetTrigger(animationEvent.stringParameter);
                if(animationEvent.intParameter != 0) {
                        Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.SetTrigger(animationEvent.stringParameter);
                }
        }

        /// <summary>
        /// A nonzero int gives true and 0 gives false; a nonzero float also mirrors the value to
        /// the camera animator. For example, int 1 and float 0 set only the wrestler's bool to
        /// true.
        /// </summary>
        public void SetNamedBoolean(AnimationEvent animationEvent) {
                bool flag = false;
                if(animationEvent.intParameter != 0) {
                        flag = true;
                }
                mAnim.SetBool(animationEvent.stringParameter, flag);
                if(animationEvent.floatParameter != 0) {
                        Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.SetBool(animationEvent.stringParameter, flag);
                }
        }

        /// <summary>
        /// Projects the effect into viewport space (0 to 1) and maps it to canvas coordinates
        /// centred on zero using half the canvas height. For a 1000x800 canvas and viewport point
        /// (0.75, 0.5), x = 750 - 500 = 250 and y = 200 - 200 = 0.
        /// </summary>
        void SpawnDamageLabel(GameObject obj, int damage_value) {
                Vector3 spawn_pos = obj.transform.position;
                var rect = Singleton<ParticleCanvasController>.Instance.rectTransform;
                // RectTransform is a reference type, so this is the same object and the next line
                // halves the live canvas height until it is restored below.
                var local_rect = rect;
                Vector2 canvas_size = rect.sizeDelta;

                local_rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.y * 0.5f);

                Vector2 viewportPoint = Singleton<WrestlerFightCamera>.Instance.FightCam.WorldToViewportPoint(spawn_pos);
                Vector2 worldObject_ScreenPosition = new Vector2(
                    ((viewportPoint.x * local_rect.sizeDelta.x) - (local_rect.sizeDelta.x * 0.5f)),
                    ((viewportPoint.y * local_rect.sizeDelta.y) - (local_rect.sizeDelta.y * 0.5f)));

                // rect is still halved here, so the lift is 0.4 of half the height: 160 in the
                // 800-high example.
                worldObject_ScreenPosition.y += rect.sizeDelta.y * 0.4f;
                // canvas_size is a Vector2 copy taken before the halving, so this puts back the
                // original size.
                rect.sizeDelta = canvas_size;

                Transform spawn_parent = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint;
                GameObject damage_label = Singleton<VFXManager>.Instance.vfx_damage_label;

                GameObject temp_obj = spawn_parent.transform.InstantiateAsChild(damage_label);
                // If the label prefab has no Text, it is spawned but is left unpositioned and
                // blank.
                Text text = temp_obj.GetComponentInChildren<Text>();
                if(text != null) {
                        text.rectTransform.anchoredPosition = worldObject_ScreenPosition;
                        text.text = damage_value.ToString();
                }
        }

        /// <summary>
        /// Walks this object and all descendants, inactive ones included, and returns the first
        /// match in GetComponentsInChildren order. With contains set, a substring also matches:
        /// "Hand" finds "Hand_L". It returns null when nothing matches.
        /// </summary>
        public Transform FindChildObject(Transform parent, string name, bool contains = false) {
                Transform[] trans = parent.GetComponentsInChildren<Transform>(true);
                for(int i = 0; i < trans.Length; i++) {
                        if(contains && trans[i].name.Contains(name)) {
                                return trans[i];
                        }
                        if(trans[i].name == name) {
                                return trans[i];
                        }
                }
                return null;
        }
}
