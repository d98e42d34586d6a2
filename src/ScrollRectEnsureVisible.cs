using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the ScrollRect on its object so that an item of its content sits at the middle of the
/// view, as far as the content reaches (the content never leaves the view), on the axes the
/// ScrollRect scrolls.
/// </summary>
public class ScrollRectEnsureVisible : MonoBehaviour
{
	private ScrollRect mScrollRect;
	private Coroutine mFollow;

	/// <summary>
	/// Centres the item now.
	/// </summary>
	public void CenterOnItem(RectTransform item)
	{
		StopFollow();
		Center(item);
	}

	/// <summary>
	/// Centres the item now and keeps it centred while the tween (say the item growing) plays.
	/// </summary>
	public void CenterOnItem(RectTransform item, UITweenController tween)
	{
		StopFollow();
		Center(item);
		if (tween != null && isActiveAndEnabled)
		{
			mFollow = StartCoroutine(Follow(item, tween));
		}
	}

	private void StopFollow()
	{
		if (mFollow != null)
		{
			StopCoroutine(mFollow);
			mFollow = null;
		}
	}

	private IEnumerator Follow(RectTransform item, UITweenController tween)
	{
		// The tween is started by the caller, possibly after this call, so a frame passes first.
		yield return null;
		while (item != null && tween != null && tween.AnyTweenPlaying())
		{
			Center(item);
			yield return null;
		}
		mFollow = null;
		if (item != null)
		{
			Center(item);
		}
	}

	private void Center(RectTransform item)
	{
		if (mScrollRect == null)
		{
			mScrollRect = GetComponent<ScrollRect>();
		}
		if (mScrollRect == null || item == null || mScrollRect.content == null)
		{
			return;
		}
		RectTransform view = mScrollRect.viewport != null ? mScrollRect.viewport : mScrollRect.transform as RectTransform;
		if (view == null)
		{
			return;
		}

		// The view, the content and the item's middle, all in the view's space.
		Rect viewRect = view.rect;
		Rect contentRect = InViewSpace(view, mScrollRect.content);
		Vector2 itemCenter = view.InverseTransformPoint(item.TransformPoint(item.rect.center));

		mScrollRect.StopMovement();
		for (int axis = 0; axis < 2; axis++)
		{
			if (!(axis == 0 ? mScrollRect.horizontal : mScrollRect.vertical))
			{
				continue;
			}
			float hidden = contentRect.size[axis] - viewRect.size[axis];
			if (hidden <= 0f)
			{
				continue;
			}
			// Where the content's near edge has to be for the item to sit at the view's middle.
			float contentMin = viewRect.center[axis] - (itemCenter[axis] - contentRect.min[axis]);
			float normalized = Mathf.Clamp01((viewRect.min[axis] - contentMin) / hidden);
			if (axis == 0)
			{
				mScrollRect.horizontalNormalizedPosition = normalized;
			}
			else
			{
				mScrollRect.verticalNormalizedPosition = normalized;
			}
		}
	}

	private static Rect InViewSpace(RectTransform view, RectTransform target)
	{
		Rect r = target.rect;
		Vector2 a = view.InverseTransformPoint(target.TransformPoint(new Vector3(r.xMin, r.yMin, 0f)));
		Vector2 b = view.InverseTransformPoint(target.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
		return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
	}
}
