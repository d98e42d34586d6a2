using System.Collections.Generic;

/// <summary>
/// One row of indexed animation events: what a clip event on a wrestler does when it fires with
/// this row's index (WrestlerClipEventReceiver.PlayIndexedEvent). Index fields of -1 do nothing.
/// </summary>
public class AnimationEventData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The row's index; a negative value makes the whole row a no-op.
	/// </summary>
	public int IDIndex { get; private set; }

	/// <summary>
	/// Index of the generic sound to play, or -1.
	/// </summary>
	public int SoundIndex { get; private set; }

	/// <summary>
	/// Index of the effect to spawn on VFXBoneName, or -1.
	/// </summary>
	public int VFXIndex { get; private set; }

	public string VFXBoneName { get; private set; }

	/// <summary>
	/// Percent of the move's damage dealt at this event; 0 deals none.
	/// </summary>
	public float DamagePercent { get; private set; }

	/// <summary>
	/// Name of a FacialAnimTrigger to play; empty for none.
	/// </summary>
	public string FacialAnim { get; private set; }

	/// <summary>
	/// True when the animation sequence may end at this event.
	/// </summary>
	public bool AnimFinished { get; private set; }

	public bool RopeFadeDisabled { get; private set; }

	public bool RopeFadeEnabled { get; private set; }

	public bool PropDisabled { get; private set; }

	public bool PropEnabled { get; private set; }

	/// <summary>
	/// True when the fight camera holds still for a moment from this event.
	/// </summary>
	public bool SuspendCamera { get; private set; }

	/// <summary>
	/// True when the wrestler's clip jumps ahead by the fight controller's skip value.
	/// </summary>
	public bool SkipAnim { get; private set; }

	/// <summary>
	/// True when the ring animation jumps ahead to the wrestler's time plus the skip value.
	/// </summary>
	public bool SkipRing { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		IDIndex = TFUtils.LoadInt(dict, "IDIndex", -1);
		SoundIndex = TFUtils.LoadInt(dict, "SoundIndex", -1);
		VFXIndex = TFUtils.LoadInt(dict, "VFXIndex", -1);
		VFXBoneName = TFUtils.LoadString(dict, "VFXBoneName", string.Empty);
		DamagePercent = TFUtils.LoadFloat(dict, "DamagePercent", 0f);
		FacialAnim = TFUtils.LoadString(dict, "FacialAnim", string.Empty);
		AnimFinished = TFUtils.LoadBool(dict, "AnimFinished", false);
		RopeFadeDisabled = TFUtils.LoadBool(dict, "RopeFadeDisabled", false);
		RopeFadeEnabled = TFUtils.LoadBool(dict, "RopeFadeEnabled", false);
		PropDisabled = TFUtils.LoadBool(dict, "PropDisabled", false);
		PropEnabled = TFUtils.LoadBool(dict, "PropEnabled", false);
		SuspendCamera = TFUtils.LoadBool(dict, "SuspendCamera", false);
		SkipAnim = TFUtils.LoadBool(dict, "SkipAnim", false);
		SkipRing = TFUtils.LoadBool(dict, "SkipRing", false);
	}
}
