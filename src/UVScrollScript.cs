using UnityEngine;

/// <summary>
/// Scrolls the texture of the renderer on its object (a map path line, for example) by
/// uvAnimationRate texture widths a second; a rate of zero holds it still.
/// </summary>
public class UVScrollScript : MonoBehaviour
{
	public Vector2 uvAnimationRate = Vector2.zero;

	private Renderer mRenderer;
	private Vector2 mOffset = Vector2.zero;

	void Awake()
	{
		mRenderer = GetComponent<Renderer>();
	}

	void LateUpdate()
	{
		if (mRenderer == null || uvAnimationRate == Vector2.zero)
		{
			return;
		}
		mOffset += uvAnimationRate * Time.deltaTime;
		// Only the fraction matters to a repeating texture; keeping it small keeps it precise.
		mOffset = new Vector2(mOffset.x - Mathf.Floor(mOffset.x), mOffset.y - Mathf.Floor(mOffset.y));
		mRenderer.material.mainTextureOffset = mOffset;
	}
}
