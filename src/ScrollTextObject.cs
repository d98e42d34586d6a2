using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A one-line text that scrolls sideways (a ticker) when it is wider than its frame: it moves
/// left by ScrollSpeed units a second and starts again from the frame's right edge once it has
/// left the frame.
/// </summary>
public class ScrollTextObject : MonoBehaviour
{
	public Text ScrollText;

	/// <summary>
	/// The frame the text scrolls across; this object's when not set.
	/// </summary>
	public RectTransform Frame;

	public float ScrollSpeed = 60f;

	private float mPosition;

	/// <summary>
	/// Shows the text from its start.
	/// </summary>
	public void ResetText(string text)
	{
		if (ScrollText == null)
		{
			return;
		}
		ScrollText.text = text ?? string.Empty;
		mPosition = 0f;
		ApplyPosition();
	}

	void Update()
	{
		if (ScrollText == null || ScrollSpeed <= 0f)
		{
			return;
		}
		float frameWidth = GetFrameWidth();
		float textWidth = ScrollText.preferredWidth;
		if (textWidth <= frameWidth)
		{
			if (mPosition != 0f)
			{
				mPosition = 0f;
				ApplyPosition();
			}
			return;
		}
		mPosition -= ScrollSpeed * Time.deltaTime;
		if (mPosition < -textWidth)
		{
			mPosition = frameWidth;
		}
		ApplyPosition();
	}

	private float GetFrameWidth()
	{
		RectTransform frame = Frame != null ? Frame : transform as RectTransform;
		return frame != null ? frame.rect.width : 0f;
	}

	private void ApplyPosition()
	{
		RectTransform rect = ScrollText.rectTransform;
		rect.anchoredPosition = new Vector2(mPosition, rect.anchoredPosition.y);
	}
}
