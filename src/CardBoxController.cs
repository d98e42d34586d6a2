using System.Collections;
using UnityEngine;

/// <summary>
/// The box of ten or more card packs on the multi-pack reveal. It drops to the base, waits for
/// the player to tap it (GachaSequenceController.OnTapBox calls Open), opens, and hands its tray
/// and first two cards to the reveal (OpenMultipleGachaController, the CardBoxObserver). A box
/// spawned with forceOpen set (fewer than ten packs) skips the drop and opens at once.
/// </summary>
public class CardBoxController : MonoBehaviour
{
	public bool forceOpen;

	public GameObject CardTray;
	public GameObject CenterCard;
	public GameObject RightCard;

	public Animator BoxAnimator;

	/// <summary>
	/// Seconds the drop, the opening and the last card's stamp take.
	/// </summary>
	public float DropSeconds = 0.6f;
	public float OpenSeconds = 0.8f;
	public float StampSeconds = 0.3f;

	private bool mTapped;

	/// <summary>
	/// The player tapped the box: it opens once it has landed.
	/// </summary>
	public void Open()
	{
		mTapped = true;
	}

	private IEnumerator Start()
	{
		CardBoxObserver observer = Singleton<OpenMultipleGachaController>.HasInstance ? Singleton<OpenMultipleGachaController>.Instance : null;
		bool forced = forceOpen;
		if (!forced)
		{
			if (BoxAnimator != null)
			{
				BoxAnimator.SetTrigger("Drop");
			}
			yield return new WaitForSeconds(DropSeconds);
			if (observer != null)
			{
				observer.TheBoxReachTheBase();
			}

			while (!mTapped && !forceOpen)
			{
				yield return null;
			}

			if (BoxAnimator != null)
			{
				BoxAnimator.SetTrigger("Open");
			}
			if (observer != null)
			{
				observer.StartOpenCardBox();
			}
			yield return new WaitForSeconds(OpenSeconds);
			if (observer != null)
			{
				observer.FinalCardDidStampOnScreen();
			}
			yield return new WaitForSeconds(StampSeconds);
		}
		if (observer != null)
		{
			observer.DidOpenCardBox(CardTray, CenterCard, RightCard, forced);
		}
	}
}
