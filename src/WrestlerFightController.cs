using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The 3D fight in the ring: the loaded wrestler models of both teams and the active one of each,
/// their spawn points, the ring (environment) animator, and the animation sequences the battle
/// waits on. Animations are driven through animator parameters and triggers; the battle learns
/// that a sequence is over through the finish callback.
/// </summary>
/// <remarks>
/// A sequence ends when a sequence-end state exits or a clip event allows the turn to go on
/// (OnAnimSequenceCompleted). A sequence that no animation reports back on ends on the first frame
/// after its callback was set on which no active wrestler is playing a clip to its end.
/// </remarks>
public class WrestlerFightController : Singleton<WrestlerFightController>
{
	private const int TEAM_COUNT = 2;

	/// <summary>
	/// Where each team's wrestlers are placed: 0 the user's side, 1 the opponent's.
	/// </summary>
	public Transform[] WrestlerSpawnPoints;

	/// <summary>
	/// The backdrop behind the ring; the loot bonus turns it and hangs its effect on it.
	/// </summary>
	public Transform BackgroundSpawnPoint;

	/// <summary>
	/// The ring; its animator plays the environment's side of each sequence.
	/// </summary>
	public GameObject EnvironmentObj;

	/// <summary>
	/// The override controller every battle wrestler shares a copy of.
	/// </summary>
	public RuntimeAnimatorController StyleOverrideController;

	/// <summary>
	/// How far, in normalized time, a skip event moves a clip ahead.
	/// </summary>
	public float wrestler_anim_skip_value = 0.1f;

	/// <summary>
	/// When set, a clip event flagged AnimFinished ends the sequence before its last state.
	/// </summary>
	public bool AllowTurnInterrupt = true;

	/// <summary>
	/// Number of animation variations of each combo tier, 0 to 4.
	/// </summary>
	public int[] ComboVariationCount = { 1, 1, 1, 1, 1 };

	/// <summary>
	/// One more than the number of victory variations (callers pick 1 to count - 1).
	/// </summary>
	public int VictoryVariationCount = 2;

	/// <summary>
	/// One more than the number of pin variations (callers pick 1 to count - 1).
	/// </summary>
	public int PinVariationCount = 2;

	/// <summary>
	/// The active wrestler of each team.
	/// </summary>
	public WrestlerModel[] Wrestlers = new WrestlerModel[TEAM_COUNT];

	/// <summary>
	/// Every loaded wrestler of each team, in team order.
	/// </summary>
	public List<WrestlerModel>[] WrestlersByType = { new List<WrestlerModel>(), new List<WrestlerModel>() };

	/// <summary>
	/// Every loaded wrestler, at the same index as its player in WPGame.AllPlayers.
	/// </summary>
	public List<WrestlerModel> AllWrestlers = new List<WrestlerModel>();

	private EventDelegate.Callback m_AnimSequenceFinishCallback;

	private int m_AnimSequenceFrame;

	private bool m_AnimEventInterrupt;

	/// <summary>
	/// The triggers of the fighters' moves and the last sequence trigger played, which are reset
	/// once a multi-actor animation is over.
	/// </summary>
	private List<string> m_AbilityAnimTriggers = new List<string>();

	private string m_LastAnimTrigger;

	private Animator m_VictoryAnimator;

	/// <summary>
	/// Benched wrestlers already sent to the empty state, so they are not sent again each frame.
	/// </summary>
	private HashSet<WrestlerModel> m_EmptyResetWrestlers = new HashSet<WrestlerModel>();

	protected override void Awake()
	{
		base.Awake();

		// An instance made without a scene gets its own spawn points and controller.
		if (WrestlerSpawnPoints == null || WrestlerSpawnPoints.Length < TEAM_COUNT)
		{
			WrestlerSpawnPoints = new Transform[TEAM_COUNT];
		}
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			if (WrestlerSpawnPoints[i] == null)
			{
				WrestlerSpawnPoints[i] = new GameObject("WrestlerSpawnPoint_" + i).transform;
				WrestlerSpawnPoints[i].SetParent(transform, false);
			}
		}
		if (BackgroundSpawnPoint == null)
		{
			BackgroundSpawnPoint = new GameObject("BackgroundSpawnPoint").transform;
			BackgroundSpawnPoint.SetParent(transform, false);
		}
		if (StyleOverrideController == null)
		{
			StyleOverrideController = new AnimatorOverrideController();
		}
	}

	private void Update()
	{
		if (m_AnimSequenceFinishCallback != null && Time.frameCount > m_AnimSequenceFrame && !IsPlayingClip())
		{
			OnAnimSequenceCompleted();
		}
	}

	#region Sequences

	/// <summary>
	/// Sets what runs when the next animation sequence ends, replacing any callback still waiting.
	/// </summary>
	public void SetAnimSequenceFinishCallback(EventDelegate.Callback callback)
	{
		m_AnimSequenceFinishCallback = callback;
		m_AnimSequenceFrame = Time.frameCount;
	}

	/// <summary>
	/// Ends the current sequence: the waiting callback runs once and is cleared before it runs, so
	/// it may set the next one.
	/// </summary>
	public void OnAnimSequenceCompleted()
	{
		EventDelegate.Callback callback = m_AnimSequenceFinishCallback;
		m_AnimSequenceFinishCallback = null;
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Set when a clip event ended the sequence early; a new state clears it.
	/// </summary>
	public void SetAnimEventInterrupt(bool interrupt)
	{
		m_AnimEventInterrupt = interrupt;
	}

	public bool GetAnimEventInterrupt()
	{
		return m_AnimEventInterrupt;
	}

	/// <summary>
	/// Plays a move or combo sequence: both active wrestlers, the camera and the ring get the
	/// trigger, with the attacker's side and the variation. For a combo tier the attacker's strike
	/// exclusions replace a variation that does not suit its idle pose.
	/// </summary>
	public void PlayWrestlerAnims(string triggerName, PlayerType player, float variation, int tier, AbilityData data)
	{
		if (string.IsNullOrEmpty(triggerName))
		{
			return;
		}

		int attackerIndex = player.IntValue;
		WrestlerModel attacker = GetActiveWrestler(attackerIndex);
		if (tier >= 0 && attacker != null && attacker.exclusion != null && attacker.animator != null)
		{
			int idleState = attacker.animator.GetInteger("Idle_Type_Position");
			variation = attacker.exclusion.ProcessExclusionList(tier, (int)variation, idleState);
		}

		m_LastAnimTrigger = triggerName;
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			Animator animator = GetActiveAnimator(i);
			if (animator != null)
			{
				animator.SetFloat("Attacker_Var", attackerIndex);
				animator.SetFloat("Anim_Var", variation);
				animator.SetTrigger(triggerName);
			}
		}

		Animator camAnimator = GetCameraAnimator();
		if (camAnimator != null)
		{
			camAnimator.SetFloat("Anim_Var", variation);
			camAnimator.SetTrigger(triggerName);
		}
		TriggerEnvironment(triggerName);
	}

	/// <summary>
	/// Tells the camera which side attacks in the coming sequence.
	/// </summary>
	public void SetAttackerVariationToCamera(int player)
	{
		Animator camAnimator = GetCameraAnimator();
		if (camAnimator != null)
		{
			camAnimator.SetFloat("Attacker_Var", player);
		}
	}

	/// <summary>
	/// After a move's animation: clears the move triggers and the last sequence trigger on every
	/// wrestler and the camera, so one not taken cannot start a sequence later.
	/// </summary>
	public void CleanupMultiActorAnimations()
	{
		List<string> triggers = new List<string>(m_AbilityAnimTriggers);
		if (!string.IsNullOrEmpty(m_LastAnimTrigger) && !triggers.Contains(m_LastAnimTrigger))
		{
			triggers.Add(m_LastAnimTrigger);
		}
		m_LastAnimTrigger = null;

		Animator camAnimator = GetCameraAnimator();
		foreach (string trigger in triggers)
		{
			foreach (WrestlerModel wrestler in AllWrestlers)
			{
				if (wrestler != null && wrestler.animator != null)
				{
					wrestler.animator.ResetTrigger(trigger);
				}
			}
			if (camAnimator != null)
			{
				camAnimator.ResetTrigger(trigger);
			}
		}
	}

	/// <summary>
	/// Fires a trigger on every loaded wrestler whose animator is running (benched ones are off).
	/// </summary>
	public void ForceTriggerAllWrestlers(string trigger)
	{
		foreach (WrestlerModel wrestler in AllWrestlers)
		{
			if (wrestler != null && wrestler.animator != null && wrestler.animator.enabled)
			{
				wrestler.animator.SetTrigger(trigger);
			}
		}
	}

	public void TriggerEnvironment(string trigger)
	{
		Animator environment = GetEnvironmentAnim();
		if (environment != null)
		{
			environment.SetTrigger(trigger);
		}
	}

	/// <summary>
	/// Sets the combo tier on the active wrestlers and the camera; tiers count from 1 here and from
	/// 0 in the animators, as the camera's RegisterTierIndex does.
	/// </summary>
	public void RegisterTierIndex(int tier)
	{
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			Animator animator = GetActiveAnimator(i);
			if (animator != null)
			{
				animator.SetFloat("Tier_Index", (float)(tier - 1));
				animator.SetInteger("Tier_ID", tier - 1);
			}
		}
		if (HasCamera())
		{
			Singleton<WrestlerFightCamera>.Instance.RegisterTierIndex(tier);
		}
	}

	/// <summary>
	/// The charge-up animation of the player whose turn it is, on the wrestlers and the camera.
	/// </summary>
	public void SetChargeTrigger()
	{
		int playerIndex = Singleton<WPGame>.Instance.GetCurrentPlayerIndex();
		if (playerIndex < 0)
		{
			return;
		}
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			Animator animator = GetActiveAnimator(i);
			if (animator != null)
			{
				animator.SetFloat("Charge_Type", (float)playerIndex);
				animator.SetTrigger("Charge_Trigger");
			}
		}
		if (HasCamera())
		{
			Singleton<WrestlerFightCamera>.Instance.SetChargeTrigger();
		}
	}

	/// <summary>
	/// Whether the next sequence continues the same side's turn; set on every loaded wrestler.
	/// </summary>
	public void BroadcastExtraTurn(bool extraTurn)
	{
		foreach (WrestlerModel wrestler in AllWrestlers)
		{
			if (wrestler != null && wrestler.animator != null && wrestler.animator.GetBool("ExtraTurn") != extraTurn)
			{
				wrestler.animator.SetBool("ExtraTurn", extraTurn);
			}
		}
	}

	/// <summary>
	/// Whether a side is about to be pinned, on the active wrestlers and the camera.
	/// </summary>
	public void SetPinAlert(bool alert)
	{
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			Animator animator = GetActiveAnimator(i);
			if (animator != null)
			{
				animator.SetBool("Pin_Alert", alert);
			}
		}
		if (HasCamera())
		{
			Singleton<WrestlerFightCamera>.Instance.SetPinAlert(alert);
		}
	}

	#endregion

	#region Victory

	/// <summary>
	/// The winning team celebrates: every wrestler of that side is shown and plays its victory
	/// variation, and the camera moves to the victory node.
	/// </summary>
	public void StartVictoryAnimation(PlayerType winner, int variation)
	{
		int team = winner.IntValue;
		m_VictoryAnimator = GetActiveAnimator(team);
		if (team >= 0 && team < TEAM_COUNT)
		{
			int matchType = (int)WPGame.GetSpecialMatchType();
			foreach (WrestlerModel wrestler in WrestlersByType[team])
			{
				if (wrestler == null || wrestler.animator == null)
				{
					continue;
				}
				wrestler.gameObject.SetActive(true);
				wrestler.animator.enabled = true;
				wrestler.animator.SetInteger("Victory_Type", matchType);
				wrestler.animator.SetInteger("Victory_Var", variation);
				wrestler.animator.SetTrigger("Victory");
			}
		}
		if (HasCamera())
		{
			Singleton<WrestlerFightCamera>.Instance.StartVictoryAnimation();
		}
	}

	/// <summary>
	/// The length in seconds of the winner's current victory state; 0 before a victory starts.
	/// </summary>
	public void GetVictoryAnimLength(out float length)
	{
		length = (m_VictoryAnimator != null) ? m_VictoryAnimator.GetCurrentAnimatorStateInfo(0).length : 0f;
	}

	/// <summary>
	/// Destroys every wrestler model once the match screen no longer shows them.
	/// </summary>
	public void DestroySS()
	{
		foreach (WrestlerModel wrestler in AllWrestlers)
		{
			if (wrestler != null)
			{
				Destroy(wrestler.gameObject);
			}
		}
		AllWrestlers.Clear();
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			WrestlersByType[i].Clear();
			Wrestlers[i] = null;
		}
		m_EmptyResetWrestlers.Clear();
		m_VictoryAnimator = null;
	}

	#endregion

	#region Animator parameters

	/// <summary>
	/// Gives the active wrestlers (all loaded ones with allWrestlers) their side as Player_ID and
	/// Player_Index, which their states and the camera branch on.
	/// </summary>
	public void UpdateMechanimPlayerIndex(bool allWrestlers)
	{
		for (int team = 0; team < TEAM_COUNT; team++)
		{
			SetPlayerIndex(Wrestlers[team], team);
			if (allWrestlers)
			{
				foreach (WrestlerModel wrestler in WrestlersByType[team])
				{
					SetPlayerIndex(wrestler, team);
				}
			}
		}
	}

	/// <summary>
	/// Tells each fighting wrestler the body size of the one it faces (Opponent_Size_Index and
	/// Opponent_Size_ID), so paired moves use the clips for that size. An index of 0 or more picks
	/// that team member, as the one tagging in; -1 keeps the active wrestler.
	/// </summary>
	public void UpdateMechanimLayersForSize(int userIndex, int opponentIndex)
	{
		WrestlerModel user = GetTeamWrestler((int)PlayerType.User, userIndex);
		WrestlerModel opponent = GetTeamWrestler((int)PlayerType.Opponent, opponentIndex);
		if (user == null || opponent == null || user.animator == null || opponent.animator == null)
		{
			return;
		}
		SetOpponentSize(user.animator, opponent.animator.GetInteger("Size_ID"));
		SetOpponentSize(opponent.animator, user.animator.GetInteger("Size_ID"));
	}

	/// <summary>
	/// Whose turn it is (Player_Turn_ID), on the active wrestlers and the camera.
	/// </summary>
	public void UpdateMechanimTurnIndex(PlayerType turn)
	{
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			Animator animator = GetActiveAnimator(i);
			if (animator != null)
			{
				animator.SetInteger("Player_Turn_ID", turn.IntValue);
			}
		}
		if (HasCamera())
		{
			Singleton<WrestlerFightCamera>.Instance.UpdateTurnID(turn.IntValue);
		}
	}

	/// <summary>
	/// Makes sure the active wrestlers are shown, animating and carry their side's index;
	/// returnToIdle also sends them to idle.
	/// </summary>
	public void EnsureIndexStatus(bool returnToIdle)
	{
		for (int team = 0; team < TEAM_COUNT; team++)
		{
			WrestlerModel wrestler = Wrestlers[team];
			if (wrestler == null)
			{
				continue;
			}
			wrestler.gameObject.SetActive(true);
			if (wrestler.animator != null)
			{
				wrestler.animator.enabled = true;
				if (returnToIdle)
				{
					wrestler.animator.SetTrigger("Idle");
				}
			}
		}
		UpdateMechanimPlayerIndex(false);
	}

	/// <summary>
	/// Sends each benched team member to the empty state once, so it plays nothing while hidden.
	/// </summary>
	public void EmptyResetNonActiveWrestlers()
	{
		for (int team = 0; team < TEAM_COUNT; team++)
		{
			foreach (WrestlerModel wrestler in WrestlersByType[team])
			{
				if (wrestler == null || wrestler == Wrestlers[team] || wrestler.animator == null || m_EmptyResetWrestlers.Contains(wrestler))
				{
					continue;
				}
				m_EmptyResetWrestlers.Add(wrestler);
				wrestler.animator.Play("Empty_Reset");
			}
		}
	}

	/// <summary>
	/// After a tag: the new active wrestlers take their side's index and each other's size, and a
	/// wrestler that left the ring may be sent to the empty state again.
	/// </summary>
	public void UpdateWrestlerSwitch()
	{
		m_EmptyResetWrestlers.Clear();
		UpdateMechanimPlayerIndex(false);
		UpdateMechanimLayersForSize(-1, -1);
	}

	#endregion

	#region Rotation, camera and ring

	public void ResetWrestlerRotationsOnTurn()
	{
		Quaternion rotation = Quaternion.Euler(Vector3.zero);
		WrestlerSpawnPoints[1].localRotation = WrestlerSpawnPoints[0].localRotation = rotation;
	}

	/// <summary>
	/// The user's turn faces forward; any other side turns both wrestlers 180 degrees about Y.
	/// </summary>
	public void SetWrestlersRotation(int player_index)
	{
		Quaternion rotation = (player_index == (int)PlayerType.User) ? Quaternion.Euler(Vector3.zero) : Quaternion.Euler(new Vector3(0f, 180f, 0f));
		WrestlerSpawnPoints[1].localRotation = WrestlerSpawnPoints[0].localRotation = rotation;
	}

	/// <summary>
	/// Mirrors the fight camera along its depth axis for the opponent's side.
	/// </summary>
	public void FlipCamera(bool flip)
	{
		if (!HasCamera() || Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamFlipParent == null)
		{
			return;
		}
		Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamFlipParent.SetLocalScaleZ(flip ? -1f : 1f);
	}

	/// <summary>
	/// Turns the ring 180 degrees about Y (X and Z scale flipped) for the opponent's side.
	/// </summary>
	public void FlipEnvironment(bool flip)
	{
		if (EnvironmentObj == null)
		{
			return;
		}
		float scale = flip ? -1f : 1f;
		EnvironmentObj.transform.SetLocalScaleZ(scale);
		EnvironmentObj.transform.SetLocalScaleX(scale);
	}

	/// <summary>
	/// The ring's animator, or null when there is no ring.
	/// </summary>
	public Animator GetEnvironmentAnim()
	{
		return (EnvironmentObj != null) ? EnvironmentObj.GetComponent<Animator>() : null;
	}

	#endregion

	#region Props and animation loading

	/// <summary>
	/// Shows or hides every object under parent (inactive ones too) whose name holds nameFilter,
	/// skipping those whose name holds excludeFilter.
	/// </summary>
	public void HideChildObject(Transform parent, string nameFilter, string excludeFilter, bool hide)
	{
		if (parent == null || string.IsNullOrEmpty(nameFilter))
		{
			return;
		}
		foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
		{
			if (child == parent || !child.name.Contains(nameFilter))
			{
				continue;
			}
			if (!string.IsNullOrEmpty(excludeFilter) && child.name.Contains(excludeFilter))
			{
				continue;
			}
			child.gameObject.SetActive(!hide);
		}
	}

	/// <summary>
	/// Hides the wrestlers' move props; clip events show them while a move uses them.
	/// </summary>
	public void InitAbilityProp()
	{
		foreach (WrestlerModel wrestler in AllWrestlers)
		{
			if (wrestler != null)
			{
				HideChildObject(wrestler.transform, "Ability_Prop", null, true);
			}
		}
	}

	/// <summary>
	/// Notes the animation triggers of the player's moves for this fight.
	/// </summary>
	public void PopulateAbilityAnimationList(PlayerState player)
	{
		if (player == null)
		{
			return;
		}
		foreach (AbilityState ability in player.AbilitySet)
		{
			if (ability == null || ability.Item == null || ability.Item.Form == null)
			{
				continue;
			}
			string trigger = ability.Item.Form.AnimTrigger;
			if (!string.IsNullOrEmpty(trigger) && !m_AbilityAnimTriggers.Contains(trigger))
			{
				m_AbilityAnimTriggers.Add(trigger);
			}
		}
	}

	/// <summary>
	/// The move clips come with the wrestlers' shared controller, so none are swapped in here.
	/// </summary>
	public void LoadRuntimeAbilityAnimations()
	{
	}

	/// <summary>
	/// The idle clips come with the wrestlers' shared controller, so none are swapped in here.
	/// </summary>
	public void LoadRuntimeIdleAnimations()
	{
	}

	/// <summary>
	/// Swaps each wrestler's own victory clips (a VictoryAnimationPackage on its model) into the
	/// shared controller's slots for its side (1 for the user's, 2 for the opponent's), one
	/// wrestler a frame. Team members after the first leave the lead's clips in place.
	/// </summary>
	public IEnumerator LoadRuntimeVictoryAnimations()
	{
		for (int team = 0; team < TEAM_COUNT; team++)
		{
			List<WrestlerModel> members = new List<WrestlerModel>(WrestlersByType[team]);
			for (int i = 0; i < members.Count; i++)
			{
				WrestlerModel wrestler = members[i];
				if (wrestler == null || wrestler.animator == null || !(wrestler.animator.runtimeAnimatorController is AnimatorOverrideController))
				{
					continue;
				}
				VictoryAnimationPackage package = wrestler.GetComponentInChildren<VictoryAnimationPackage>();
				if (package != null)
				{
					package.LoadAnimationPackage(wrestler.animator, team + 1, i > 0);
				}
				yield return null;
			}
		}
	}

	#endregion

	#region Helpers

	private WrestlerModel GetActiveWrestler(int team)
	{
		return (team >= 0 && team < Wrestlers.Length) ? Wrestlers[team] : null;
	}

	private Animator GetActiveAnimator(int team)
	{
		WrestlerModel wrestler = GetActiveWrestler(team);
		return (wrestler != null) ? wrestler.animator : null;
	}

	/// <summary>
	/// The team member at index, or the team's active wrestler for -1.
	/// </summary>
	private WrestlerModel GetTeamWrestler(int team, int index)
	{
		if (index < 0)
		{
			return GetActiveWrestler(team);
		}
		List<WrestlerModel> members = WrestlersByType[team];
		return (index < members.Count) ? members[index] : null;
	}

	/// <summary>
	/// True while an active wrestler's base layer plays a clip that has not yet ended (not a loop).
	/// </summary>
	private bool IsPlayingClip()
	{
		for (int i = 0; i < TEAM_COUNT; i++)
		{
			Animator animator = GetActiveAnimator(i);
			if (animator != null && animator.isActiveAndEnabled)
			{
				AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
				if (!state.loop && state.normalizedTime < 1f)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void SetPlayerIndex(WrestlerModel wrestler, int team)
	{
		if (wrestler != null && wrestler.animator != null)
		{
			wrestler.animator.SetInteger("Player_ID", team);
			wrestler.animator.SetFloat("Player_Index", (float)team);
		}
	}

	private void SetOpponentSize(Animator animator, int size)
	{
		animator.SetFloat("Opponent_Size_Index", (float)size);
		animator.SetInteger("Opponent_Size_ID", size);
	}

	/// <summary>
	/// True when the scene has a fight camera with its animated attributes.
	/// </summary>
	private bool HasCamera()
	{
		return Singleton<WrestlerFightCamera>.HasInstance
			&& Singleton<WrestlerFightCamera>.Instance.GetCamAttributes() != null
			&& Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim != null;
	}

	private Animator GetCameraAnimator()
	{
		return HasCamera() ? Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim : null;
	}

	#endregion
}
