/*
 * Extends ScrollRect for a carousel. On Awake it caches the cell template's size if a template is
 * assigned, and its drag handlers pass each event straight to the base ScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectCarousel : ScrollRect
{
	public enum Direction
	{
		Horizontal,
		Vertical
	}

	public Direction direction;

	public RectTransform gridCellTemplate;
	public int gridCellCount = 3;

	public float snapVelocityThreshold = 777;
	public float snapSpeed = 1700;
	public float autoMoveSpeed = 1000;
	public AnimationCurve snapCurve;

	Vector2 mGridCellSize;
	RectTransform[] mGridCells;


	protected override void Awake()
	{
		base.Awake();

		// Without a template, mGridCellSize stays Vector2.zero.
		if (gridCellTemplate)
		{
			mGridCellSize = gridCellTemplate.GetSize();
		}
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
	}

	public override void OnDrag(PointerEventData eventData)
	{
		base.OnDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
	}
}
