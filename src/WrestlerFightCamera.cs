/*
 * Positions the fight camera each LateUpdate, unless it is suspended or disabled. It either
 * follows two animated targets (position from the first, aim at the second) or snaps back to two
 * origin transforms. While following, the position can be scaled about the world origin by a
 * factor from both wrestlers' body sizes and a pin-zoom modifier, arriving smoothly or by jumping
 * when far. Most public methods set parameters or triggers on the StyleCam align-node animator, so
 * the names used must exist in that controller. Start captures the viewport that
 * RestoreBattleCamera returns to after ExpandBattleCamera, and shake, pin and suspend each keep
 * their own flag or timer fields.
 */
using UnityEngine;
using System;
using DG.Tweening;

[System.Serializable]
public class CamAttributes {
        public Transform[] FightCamTargets;
        public Animator CamAlignNodeAnim;
        public Transform CamFlipParent;
}

public class WrestlerFightCamera : Singleton<WrestlerFightCamera> {

        /// <summary>
        /// Element 0 is the resting position and element 1 is the look-at point used when
        /// BackToOrigin is set.
        /// </summary>
        public Transform[] FightCamOrigin;
        public Camera FightCam;
        public CamAttributes StyleCam;
        public GameObject CameraNode;
        public GameObject RayCastObject;
        public bool RayCastLine;
        public Camera UICam;
        public Camera UIParticleCam;

        public bool FollowAnimation;
        public bool BackToOrigin;

        /// <summary>
        /// Near clip distances chosen by SetClipPlane; idle uses the larger value and action the
        /// smaller.
        /// </summary>
        public float ClipPlaneIdle = 2.1f;
        public float ClipPlaneAction = 0.2f;

        /// <summary>
        /// Factors applied to the followed point about the world origin: at 1.3, a point (0, 2, -5)
        /// becomes (0, 2.6, -6.5).
        /// </summary>
        public float Camera_Scale_Large = 1.3f;
        public float Camera_Scale_Normal = 1.0f;
        public float Camera_Scale_Small = 1.0f;

        public float Camera_Offset_Large = 1.3f;
        public float Camera_Offset_Small = -1.0f;

        private BodyGroup mP1_Size;
        private BodyGroup mP2_Size;

        public float Camera_Offset_Normal;

        // Target setup
        float mTargetScale = 1.0f;
        /// <summary>
        /// If the scaled target is farther than this from the camera, it jumps there instead of
        /// lerping.
        /// </summary>
        public float TargetScaleThreshold = 3.0f;

        public bool Camera_Use_Scale = false;
        public bool Use_Smooth_Scaling = true;
        public float Camera_Scale_Speed = 2.0f;
        /// <summary>
        /// Obstacles count only within DistanceToFade times the current scale from the ray origin,
        /// for example 2 x 1.3 = 2.6 units for a large wrestler.
        /// </summary>
        public float DistanceToFade = 2.0f;

        /// <summary>
        /// Last scaled position computed by UpdateTargetScale; ForceUpdateTargetScale snaps the
        /// camera straight to it.
        /// </summary>
        Vector3 mTargetPosition;
        /// <summary>
        /// Toggled through EnableFade by rope-fade animation events; when false, DetectObstacle
        /// does nothing.
        /// </summary>
        bool mEnableRayCast = true;

        // Player 1 target
        GameObject mP1Target;

        public GameObject VictoryNode;
        public float PinZoomStep = 0.3f;
        public float PinScaleSpeed = 10f;
        /// <summary>
        /// Multiplies the target position during a pin; below 1 it pulls the camera toward the
        /// world origin. It returns to 1 once the camera arrives or on reset.
        /// </summary>
        private float mPinModifier = 1.0f;

        public GameObject LootBonus_VFX;
        private GameObject mLootVFX;

        // shake timer
        public float CameraShakeDuration = 0.5f;
        private bool mDoCameraShake = false;
        public float CameraShakePower = 0.1f;
        /// <summary>
        /// The shake timer drops by deltaTime times this, so a 0.5 duration lasts 0.5 s at falloff
        /// 1 and 0.25 s at falloff 2.
        /// </summary>
        public float CameraShakeFalloff = 1f;
        private Vector3 mOriginalCameraPos;
        private float mCameraShakeTimer = 0f;
        /// <summary>
        /// Normal Camera_Scale_Speed, saved so a pin's faster speed can be undone.
        /// </summary>
        private float mScaleSpeed;

        private bool mPinEffectActive;

        bool CameraSuspendFlag = false;
        float CameraSuspendTimer = 0f;
        public float CameraSuspendDuration = 0.5f;

        /// <summary>
        /// Shifts the fade ray's target along world z from the tracked pelvis.
        /// </summary>
        public float FadeTargetZOffset = 0f;

        /// <summary>
        /// Records the starting viewport for RestoreBattleCamera; a culling mask of 0 makes the
        /// fight camera render no layers when battle camera is disabled.
        /// </summary>
        void Start() {
                mViewportRectH = FightCam.rect.height;
                mViewportRectY = FightCam.rect.y;

                mScaleSpeed = Camera_Scale_Speed;

                if(Singleton<WPGame>.HasInstance && Singleton<WPGame>.Instance.disableBattleCamera)
                        FightCam.cullingMask = 0;
        }

        public void EnableFade(bool flag) {
                mEnableRayCast = flag;
        }

        /// <summary>
        /// Freezes LateUpdate for CameraSuspendDuration seconds from now; calling again restarts
        /// the window.
        /// </summary>
        public void StartCameraSuspend() {
                CameraSuspendFlag = true;
                CameraSuspendTimer = Time.time;
        }

        /// <summary>
        /// Shifts the align animator's current state on the given layer by the skip value, using
        /// hash 0 to change time without switching state, mirroring the wrestler's skip.
        /// </summary>
        public void JumpNormalizedTime(int target_layer) {
                CamAttributes cam_attr = GetCamAttributes();
                AnimatorStateInfo stateInfo = cam_attr.CamAlignNodeAnim.GetCurrentAnimatorStateInfo(target_layer);
                int full_hash = stateInfo.shortNameHash;
                float nTime = stateInfo.normalizedTime;

                //jump start anim skip
                if(Singleton<WrestlerFightController>.HasInstance)
                        cam_attr.CamAlignNodeAnim.Play(0, target_layer, nTime + Singleton<WrestlerFightController>.Instance.wrestler_anim_skip_value);
                else if(Singleton<WrestlerFightPreview>.HasInstance)
                        cam_attr.CamAlignNodeAnim.Play(0, target_layer, nTime + Singleton<WrestlerFightPreview>.Instance.wrestler_anim_skip_value);
        }

        /// <summary>
        /// Also clears an expired suspension as a side effect. Suspended at t=10 with a 0.5
        /// duration, it returns false at 10.4, then returns true at 10.51 and clears the flag.
        /// </summary>
        public bool AllowCameraUpdate() {
                if(Singleton<WPGame>.HasInstance && Singleton<WPGame>.Instance.disableBattleCamera)
                        return false;
                if(!CameraSuspendFlag) return true;

                if(Time.time - CameraSuspendTimer > CameraSuspendDuration) {
                        CameraSuspendFlag = false;
                        return true;
                }

                return false;
        }

        public void SetClipPlane(bool isIdle) {
                FightCam.nearClipPlane = !isIdle ? ClipPlaneAction : ClipPlaneIdle;
        }

        public void DoCameraZoomEffect(float zoom_factor) {
                // Scales the world position about the origin; in follow mode the next LateUpdate
                // overwrites it.
                FightCam.transform.position = zoom_factor * FightCam.transform.position;
        }

        /// <summary>
        /// Saves the normal speed only on the first call, so repeated pins don't store
        /// PinScaleSpeed as normal. A PinZoomStep of 0.3 gives a 0.7 modifier.
        /// </summary>
        public void DoCameraPinEffect(int count) {
                mPinModifier = 1.0f - PinZoomStep;
                if(!mPinEffectActive) mScaleSpeed = Camera_Scale_Speed;
                mPinEffectActive = true;
                Camera_Scale_Speed = PinScaleSpeed;
        }

        /// <summary>
        /// With reset_speed false, only the zoom is undone; the pin speed and active flag stay
        /// until a full reset.
        /// </summary>
        public void ResetCameraPinEffect(bool reset_speed = true) {
                this.mPinModifier = 1.0f;
                if(reset_speed) {
                        Camera_Scale_Speed = mScaleSpeed;
                        mPinEffectActive = false;
                }
        }

        /// <summary>
        /// Needs a current active quest. It moves the flip parent to the victory node and recentres
        /// CameraNode for single matches, then sets Victory_Type before firing Victory_Cam so the
        /// trigger sees the right type.
        /// </summary>
        public void StartVictoryAnimation() {
                CamAttributes cam_attr = GetCamAttributes();

                // Move The Cam To Node
                QuestData quest_data = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                SpecialMatchType match_type = quest_data.MatchType;

                if(VictoryNode != null) {
                        cam_attr.CamFlipParent.transform.position = VictoryNode.transform.position;
                }

                if(match_type == SpecialMatchType.Single) {
                        CameraNode.transform.localPosition = new Vector3(0, 0, 0);
                }

                // Set Anim Param
                cam_attr.CamAlignNodeAnim.SetInteger("Victory_Type", (int)WPGame.GetSpecialMatchType());
                cam_attr.CamAlignNodeAnim.SetTrigger("Victory_Cam");
        }

        /// <summary>
        /// Turns off smooth scaling so scaled moves apply at once, turns the background spawn point
        /// to -90 on y, and spawns the loot effect under it; StopLootBonus undoes the smoothing
        /// change and the effect.
        /// </summary>
        public void StartLootBonus() {
                Use_Smooth_Scaling = false;

                CamAttributes cam_attr = GetCamAttributes();
                Singleton<WrestlerFightController>.Instance.BackgroundSpawnPoint.localEulerAngles = new Vector3(0, -90, 0);
                Transform trans = Singleton<WrestlerFightController>.Instance.BackgroundSpawnPoint;

                cam_attr.CamAlignNodeAnim.SetTrigger("LootBonus_Cam");
                mLootVFX = Instantiate(LootBonus_VFX, trans) as GameObject;
                mLootVFX.transform.localRotation = new Quaternion(0, 0, 0, 0);
        }

        public void StopLootBonus() {
                Use_Smooth_Scaling = true;
                if(mLootVFX != null)
                        Destroy(mLootVFX);
        }

        // Camera Shake on impact
        public void DoCameraShake() {
                // Shakes are skipped during tutorials; the current local position becomes the rest
                // point restored afterward.
                if(Singleton<TutorialController>.Instance.IsAnyTutorialActive()) {
                        return;
                }
                mDoCameraShake = true;
                mOriginalCameraPos = FightCam.transform.localPosition;
                mCameraShakeTimer = CameraShakeDuration;
        }

        /// <summary>
        /// Each frame offsets the camera by a random point within CameraShakePower of the rest
        /// point until the timer runs out, then restores it. Because LateUpdate runs this last, the
        /// shake position replaces that frame's follow position. A tutorial starting mid-shake ends
        /// it immediately.
        /// </summary>
        public void ProcessCameraShake() {
                if(!mDoCameraShake) return;
                if(Singleton<TutorialController>.Instance.IsAnyTutorialActive()) {
                        mCameraShakeTimer = 0f;
                        FightCam.transform.localPosition = mOriginalCameraPos;
                        mDoCameraShake = false;
                        return;
                }
                if(mCameraShakeTimer > 0) {
                        FightCam.transform.localPosition = mOriginalCameraPos + UnityEngine.Random.insideUnitSphere * CameraShakePower;
                        mCameraShakeTimer -= Time.deltaTime * CameraShakeFalloff;
                }
                else {
                        mCameraShakeTimer = 0f;
                        FightCam.transform.localPosition = mOriginalCameraPos;
                        mDoCameraShake = false;
                }
        }

        /// <summary>
        /// Camera Helper Function
        /// </summary>
        /// <returns>The cam attributes.</returns>
        public CamAttributes GetCamAttributes() {
                return StyleCam;
        }

        public void SetExtraTurn(bool flag) {
                CamAttributes cam_attr = GetCamAttributes();
                bool current_flag = cam_attr.CamAlignNodeAnim.GetBool("ExtraTurn");
                // Writes the bool only when it differs from the animator's current value.
                if(current_flag != flag) cam_attr.CamAlignNodeAnim.SetBool("ExtraTurn", flag);
        }

        public void SetChargeTrigger() {
                // The current player's index is sent as the float Charge_Type alongside the
                // trigger.
                int player_index = Singleton<WPGame>.Instance.GetCurrentPlayerIndex();

                CamAttributes cam_attr = GetCamAttributes();
                cam_attr.CamAlignNodeAnim.SetTrigger("Charge_Trigger");
                cam_attr.CamAlignNodeAnim.SetFloat("Charge_Type", (float)player_index);
        }

        public void RegisterTierIndex(int tier) {
                CamAttributes cam_attr = GetCamAttributes();
                // Tiers arrive 1-based and are stored 0-based, both as a float and an int: tier 1
                // becomes 0.
                cam_attr.CamAlignNodeAnim.SetFloat("Tier_Index", (float)(tier - 1));
                cam_attr.CamAlignNodeAnim.SetInteger("Tier_ID", tier - 1);
        }

        public void SetPinAlert(bool flag) {
                CamAttributes cam_attr = GetCamAttributes();
                cam_attr.CamAlignNodeAnim.SetBool("Pin_Alert", flag);
        }

        public void UpdateWrestlerSizeParameters() {
                // Caches both players' body groups for AdjustScaleBasedOnSize, which reads them
                // every frame; call this again whenever a wrestler changes.
                BodyGroup p1_body_size = Singleton<WPGame>.Instance.Players[0].Wrestler.Form.Group;
                BodyGroup p2_body_size = Singleton<WPGame>.Instance.Players[1].Wrestler.Form.Group;

                mP1_Size = p1_body_size;
                mP2_Size = p2_body_size;
        }

        public void UpdateTurnID(int turn) {
                CamAttributes cam_attr = GetCamAttributes();
                cam_attr.CamAlignNodeAnim.SetInteger("Player_Turn_ID", turn);
        }

        public void SetPlayer2Layer(bool flag) {
                CamAttributes cam_attr = GetCamAttributes();
                // While the animator's Lock_Layer bool is set, layer 1's weight is left untouched.
                if(cam_attr.CamAlignNodeAnim.GetBool("Lock_Layer")) {
                        return;
                }
                if(flag)
                        cam_attr.CamAlignNodeAnim.SetLayerWeight(1, 100.0f);
                else
                        cam_attr.CamAlignNodeAnim.SetLayerWeight(1, 0.00f);
        }

        /*Battle Camera Viewport Transition*/
        private float mViewportRectH;
        private float mViewportRectY;
        public float TargetViewportRectH = 1.0f;
        public float TimeToAnimateCamRect = 1;

        /// <summary>
        /// Also clears any pin zoom before switching the viewport to full screen.
        /// </summary>
        public void ExpandBattleCamera() {
                ResetCameraPinEffect();

                Rect viewport = FightCam.rect;
                viewport.height = 1;
                viewport.y = 0;
                FightCam.rect = viewport;
        }

        void TweenCameraHeight(float val) {
                // Camera.rect returns a Rect copy, so it is edited and assigned back; the same
                // holds for the helper below and the expand and restore methods.
                Rect viewport = FightCam.rect;
                viewport.height = val;
                FightCam.rect = viewport;
        }

        void TweenCameraRectY(float val) {
                Rect viewport = FightCam.rect;
                viewport.y = val;
                FightCam.rect = viewport;
        }

        public void RestoreBattleCamera() {
                Rect viewport = FightCam.rect;
                viewport.height = mViewportRectH;
                viewport.y = mViewportRectY;
                FightCam.rect = viewport;
        }

        public void TriggerTagSwitch() {
                CamAttributes cam_attr = GetCamAttributes();
                cam_attr.CamAlignNodeAnim.SetTrigger("Tag_Switch");
        }

        public void ForceCameraTrigger(string trigger) {
                CamAttributes cam_attr = GetCamAttributes();
                cam_attr.CamAlignNodeAnim.SetTrigger(trigger);
        }

        void AdjustScaleBasedOnSize() {
                // Once a non-tag-team match is over, the scale is forced to normal regardless of
                // sizes.
                if(Singleton<WPGame>.HasInstance && Singleton<WPGame>.Instance.isMatchOver) {
                        QuestData quest_data = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                        SpecialMatchType match_type = quest_data.MatchType;
                        if(match_type != SpecialMatchType.TagTeam) {
                                mTargetScale = Camera_Scale_Normal;
                                return;
                        }
                }

                // One large wrestler is enough for the large scale, while small needs both. Large
                // with Small gives 1.3, and Small with Small gives the small factor.
                if(mP1_Size == BodyGroup.Large || mP2_Size == BodyGroup.Large) {
                        mTargetScale = Camera_Scale_Large;
                }
                else if(mP1_Size == BodyGroup.Small && mP2_Size == BodyGroup.Small) {
                        mTargetScale = Camera_Scale_Small;
                }
                else {
                        mTargetScale = Camera_Scale_Normal;
                }
        }

        public void ForceUpdateTargetScale() {
                FightCam.transform.position = mTargetPosition;
        }

        /// <summary>
        /// Below 0.1 units the camera stays put and any pin modifier ends while keeping the pin
        /// speed. Beyond the threshold it jumps. Otherwise it lerps by speed times deltaTime, about
        /// 0.033 of the gap per frame at speed 2 and 60 fps, unless smoothing is off.
        /// </summary>
        private Vector3 UpdateTargetScale(Vector3 pos) {
                mTargetPosition = mTargetScale * pos * mPinModifier;
                float distance = Vector3.Distance(mTargetPosition, FightCam.transform.position);
                if(distance < 0.1f) {
                        if(mPinModifier != 1.0f) {
                                ResetCameraPinEffect(false);
                        }
                        return FightCam.transform.position;
                }
                else {
                        if(distance > TargetScaleThreshold) {
                                return mTargetPosition;
                        }
                        else {
                                if(Use_Smooth_Scaling) {
                                        Vector3 lerp_position = Vector3.Lerp(FightCam.transform.position, mTargetPosition, Camera_Scale_Speed * Time.deltaTime);
                                        return lerp_position;
                                }
                                else {
                                        return mTargetPosition;
                                }
                        }
                }
        }

        public void UpdatePinState() {
                CamAttributes cam_attr = GetCamAttributes();

                PlayerState p1 = Singleton<WPGame>.Instance.Players[0];
                PlayerState p2 = Singleton<WPGame>.Instance.Players[1];

                // Copies both players' pinned flags into the camera animator so it can pick pin
                // shots.
                cam_attr.CamAlignNodeAnim.SetBool("P1_PinState", (bool)p1.pinned);
                cam_attr.CamAlignNodeAnim.SetBool("P2_PinState", (bool)p2.pinned);
        }

        /// <summary>
        /// Casts from RayCastObject toward player 1's pelvis (shifted in z) over exactly that
        /// distance. Each hit within the scaled fade distance that has MaterialTransparencyEffect
        /// is made transparent. It stops early when fading is off, no wrestler is loaded, or there
        /// is no target.
        /// </summary>
        void DetectObstacle() {
                if(!mEnableRayCast) return;
                if(Singleton<WrestlerFightController>.HasInstance && Singleton<WrestlerFightController>.Instance.Wrestlers[0] == null) {
                        return;
                }
                if(Singleton<WrestlerFightPreview>.HasInstance) {
                        var topscreen = Singleton<UIManager>.Instance.TopScreen() as MovesPreviewController;
                        if(topscreen != null && topscreen.Wrestlers[0] == null) return;
                }
                if(mP1Target == null) return;

                Vector3 target_p1 = mP1Target.transform.position;
                target_p1.z += FadeTargetZOffset;
                Vector3 dir = (target_p1 - RayCastObject.transform.position);
                float mag = dir.magnitude;

                RaycastHit[] hit_information;
                Ray raycast = new Ray(RayCastObject.transform.position, dir);
                hit_information = Physics.RaycastAll(raycast, mag);

                if(hit_information.Length > 0) {
                        for(int i = 0; i < hit_information.Length; i++) {
                                if(hit_information[i].distance > (DistanceToFade * mTargetScale)) {
                                        continue;
                                }
                                else {
                                        MaterialTransparencyEffect script = hit_information[i].collider.gameObject.GetComponent<MaterialTransparencyEffect>();
                                        if(script != null) {
                                                script.SetTransparency(true);
                                        }
                                }
                        }
                }
        }

        public void UpdateP1Target(bool force_update = false) {
                // The pelvis is looked up once and reused; pass force_update to fetch it again
                // after the wrestler changes. The fight controller is checked before the preview
                // screen.
                if(mP1Target != null && !force_update) return;
                if(Singleton<WrestlerFightController>.HasInstance && Singleton<WrestlerFightController>.Instance.Wrestlers[0] != null) {
                        mP1Target = Singleton<WrestlerFightController>.Instance.Wrestlers[0].pelvis;
                }
                else if(Singleton<WrestlerFightPreview>.HasInstance) {
                        var topscreen = Singleton<UIManager>.Instance.TopScreen() as MovesPreviewController;
                        if(topscreen != null && topscreen.Wrestlers[0] != null) {
                                mP1Target = topscreen.Wrestlers[0].pelvis;
                        }
                }
        }

        /// <summary>
        /// Order matters: the scale is chosen before positioning, the position is set before
        /// aiming, and the shake runs last so its offset applies after follow.
        /// </summary>
        void LateUpdate() {
                if(!AllowCameraUpdate()) return;

                AdjustScaleBasedOnSize();

                if(FollowAnimation) {
                        Vector3 anim_point = StyleCam.FightCamTargets[0].position;
                        // Previews always sit exactly on the animated point. In a fight, scaling
                        // applies when Camera_Use_Scale is set or either player is pinned.
                        if(Singleton<WrestlerFightPreview>.HasInstance) { //force set position for frontend previews
                                FightCam.transform.position = anim_point;
                        }
                        else if(Camera_Use_Scale || (PinMeter.Instance != null && PinMeter.Instance.IsPlayerPinned(0)) || (PinMeter.Instance != null && PinMeter.Instance.IsPlayerPinned(1))) {
                                FightCam.transform.position = UpdateTargetScale(anim_point);
                        }
                        else {
                                FightCam.transform.position = anim_point;
                        }

                        FightCam.transform.LookAt(StyleCam.FightCamTargets[1].position);
                }
                else if(BackToOrigin) {
                        FightCam.transform.position = FightCamOrigin[0].position;
                        FightCam.transform.LookAt(FightCamOrigin[1].transform.position);
                }

                UpdateP1Target();
                DetectObstacle();
                ProcessCameraShake();
        }
}
