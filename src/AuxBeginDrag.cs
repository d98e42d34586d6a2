using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the start of a drag on its object (e.g. a scroller) on to whoever listens, so a screen
/// can stop its own automatic scrolling when the player takes over.
/// </summary>
public class AuxBeginDrag : MonoBehaviour, IBeginDragHandler
{
	public event Action<PointerEventData> onBeginDrag;

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (onBeginDrag != null)
		{
			onBeginDrag(eventData);
		}
	}
}
