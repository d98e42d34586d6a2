using System.Collections;
using UnityEngine;

/// <summary>
/// A screen shown as a popup inside the standard frame (popupFrame): the frame's close button and
/// the device back key close it while it is on the stack. The frame is the one among the screen's
/// children, or a child "PopupFrame" made when there is none.
/// </summary>
public class PopupContentScreen : UIScreen
{
	public PopupFrameController popupFrame;

	private bool mBackCallAdded;

	private void Awake()
	{
		FindFrame();
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		FindFrame();
		if (!mBackCallAdded)
		{
			Singleton<BackButtonManager>.Instance.AddBackCall(Back);
			mBackCallAdded = true;
		}
		return base.PushRoutine(info);
	}

	public override IEnumerator PopRoutine()
	{
		ReleaseBackCall();
		return base.PopRoutine();
	}

	private void OnDestroy()
	{
		ReleaseBackCall();
	}

	private void FindFrame()
	{
		if (popupFrame != null)
		{
			return;
		}
		popupFrame = GetComponentInChildren<PopupFrameController>(true);
		if (popupFrame == null)
		{
			GameObject go = new GameObject("PopupFrame", typeof(RectTransform));
			go.transform.SetParent(transform, false);
			popupFrame = go.AddComponent<PopupFrameController>();
		}
	}

	private void ReleaseBackCall()
	{
		if (mBackCallAdded && Singleton<BackButtonManager>.HasInstance)
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall(Back);
		}
		mBackCallAdded = false;
	}
}
