using UnityEngine;

/// <summary>
/// Added to a wrestler model on the roster screens: dragging across the screen turns the model
/// about its vertical axis.
/// </summary>
public class RosterSpinWithMouse : MonoBehaviour
{
	/// <summary>
	/// Degrees turned per pixel dragged.
	/// </summary>
	public float DegreesPerPixel = 0.5f;

	private bool mDragging;
	private float mLastX;

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			mDragging = true;
			mLastX = Input.mousePosition.x;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			mDragging = false;
		}

		if (mDragging)
		{
			float x = Input.mousePosition.x;
			transform.Rotate(0f, (mLastX - x) * DegreesPerPixel, 0f);
			mLastX = x;
		}
	}
}
