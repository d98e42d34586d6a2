using UnityEngine;

/// <summary>
/// A box holding one won item: on the gacha result screen and on the post-match loot grid. The
/// item's tile (made by ItemManager) sits inside, hidden under the box's cover until
/// RevealContent; post-match loot also stays locked until enough loot gems unlock it. Sold and
/// recruited overlays mark what the player did with the item.
/// </summary>
public class GachaContainerTileScript : MonoBehaviour
{
	public GachaContainerTileMode TileMode = GachaContainerTileMode.Gacha;

	/// <summary>
	/// Where the item's tile is made, and where it moves when it is drawn attached to the tile
	/// before it (a skin grouped with its poster).
	/// </summary>
	public Transform TileSpawnPoint;
	public Transform GroupedTileSpawnPoint;

	public GameObject Cover;
	public GameObject LockedOverlay;
	public GameObject SoldOverlay;
	public GameObject RecruitedOverlay;

	public UITweenController RevealTween;
	public AudioClip RevealSound;

	/// <summary>
	/// The item's tile, once Populate made it.
	/// </summary>
	public GameObject mTileObj;

	/// <summary>
	/// Set by the result screen when the player sold or recruited the item.
	/// </summary>
	public bool IsSold;

	public bool IsRecruited;

	private bool mLocked;
	private bool mRevealed;

	/// <summary>
	/// Makes the item's tile; covered keeps it hidden under the cover until RevealContent.
	/// </summary>
	public void Populate(RewardEntry entry, PosterTileMode posterMode, bool covered = true)
	{
		IsSold = false;
		IsRecruited = false;
		mRevealed = false;

		Transform parent = TileSpawnPoint != null ? TileSpawnPoint : transform;
		parent.DestroyAllChildren();
		mTileObj = Singleton<ItemManager>.Instance.PopulateItemPanel(parent.gameObject, entry, posterMode, CurrencyTileScript.TileMode.WithAmount);
		if (mTileObj != null)
		{
			mTileObj.ChangeLayer(gameObject.layer);
			mTileObj.SetActive(!covered);
		}
		if (Cover != null)
		{
			Cover.SetActive(covered);
		}
		RefreshOverlay();
	}

	/// <summary>
	/// Opens the box and shows the item, with the reveal tween and sound when animate is set. A
	/// locked box stays shut.
	/// </summary>
	public void RevealContent(bool animate = true)
	{
		if (mLocked)
		{
			return;
		}
		mRevealed = true;
		if (Cover != null)
		{
			Cover.SetActive(false);
		}
		if (mTileObj != null)
		{
			mTileObj.SetActive(true);
		}
		if (animate)
		{
			if (RevealTween != null)
			{
				RevealTween.Play();
			}
			if (RevealSound != null)
			{
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(RevealSound);
			}
		}
		RefreshOverlay();
	}

	/// <summary>
	/// Moves the item's tile to the grouped spot, so it is drawn attached to the tile before it.
	/// </summary>
	public void SetTileSpawnPointPosition()
	{
		if (mTileObj != null && GroupedTileSpawnPoint != null)
		{
			mTileObj.transform.SetParent(GroupedTileSpawnPoint, false);
			mTileObj.transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Post-match loot: the box stays locked (and shut) until Unlock.
	/// </summary>
	public void LockLoot()
	{
		mLocked = true;
		RefreshOverlay();
	}

	public void Unlock()
	{
		mLocked = false;
		RefreshOverlay();
	}

	/// <summary>
	/// Redraws the lock, sold and recruited overlays, and the overlay of a poster tile inside.
	/// </summary>
	public void RefreshOverlay()
	{
		if (LockedOverlay != null)
		{
			LockedOverlay.SetActive(mLocked);
		}
		if (SoldOverlay != null)
		{
			SoldOverlay.SetActive(mRevealed && IsSold);
		}
		if (RecruitedOverlay != null)
		{
			RecruitedOverlay.SetActive(mRevealed && IsRecruited);
		}
		if (mTileObj != null)
		{
			PosterTileScript poster = mTileObj.GetComponentInChildren<PosterTileScript>(true);
			if (poster != null)
			{
				poster.RefreshOverlay();
			}
		}
	}
}
