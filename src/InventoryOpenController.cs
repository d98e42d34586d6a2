using System.Collections;

public class InventoryOpenController : LORNETIASingleton<InventoryOpenController>
{
	bool mInputLock;

	public void GrabBag(GrabBag bag)
	{
		StartCoroutine(DoOpenGrabBag(bag));
	}

	IEnumerator DoOpenGrabBag(GrabBag bag)
	{
		SetInputLock(true);

		//If the player swipes right on the inventory screen and then hits open from the all opens result, the inventory screen wont disappear immediately
		if (Singleton<UIManager>.Instance.TopScreen().m_PrefabShortName == "frontEnd_inventory_modal")
		{
			Singleton<UIManager>.Instance.QueuePop(false);
		}

		// Waits until the queued pop has run so the grab bag screen is pushed on top of the screen
		// below the inventory, not onto the inventory modal itself.
		while (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)
		{
			yield return null;
		}

		GrabBagInfo grabBagInf = new GrabBagInfo();
		grabBagInf.SetUnclaimedGrabBag(bag);

		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();

		info.Add("grabbag", grabBagInf);

		Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", info);

		SetInputLock(false);
	}

	/// <summary>
	/// Tracks its own lock state so Lock and Unlock stay paired, and calling it twice with the same
	/// value does nothing.
	/// </summary>
	void SetInputLock(bool _lock)
	{
		if (mInputLock != _lock)
		{
			mInputLock = _lock;
			if (mInputLock)
			{
				InputLock.Lock();
			}
			else
			{
				InputLock.Unlock();
			}
		}
	}

	/// <summary>
	/// Releases a lock still held if the object dies while the coroutine is mid-wait, so input is
	/// not left locked.
	/// </summary>
	public override void OnDestroy()
	{
		SetInputLock(false);

		base.OnDestroy();
	}
}
