using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The screen-wide area that takes taps while a card pack is opened; each tap goes to every
/// subscribed observer (the pack being opened).
/// </summary>
public class GachaClickArea : Singleton<GachaClickArea>, IPointerClickHandler
{
	private readonly List<GachaClickAreaObserver> mObservers = new List<GachaClickAreaObserver>();

	/// <summary>
	/// Adds an observer; one already subscribed is not added twice.
	/// </summary>
	public void Subscribe(GachaClickAreaObserver observer)
	{
		if (observer != null && !mObservers.Contains(observer))
		{
			mObservers.Add(observer);
		}
	}

	public void UnSubscribe(GachaClickAreaObserver observer)
	{
		mObservers.Remove(observer);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A copy, since an observer may unsubscribe while it handles the tap.
		foreach (GachaClickAreaObserver observer in mObservers.ToArray())
		{
			observer.OnClickGacha();
		}
	}
}
