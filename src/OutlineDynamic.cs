/*
 * Extends the UI Outline effect so its colour and distance follow the sibling Text at run time.
 * Start records the starting text colour, font size and outline distance. Each Update compares the
 * text with the last colour and size it saw. On the first frame, on any change, or every frame
 * while AutoSetGlobalSize is on, it recomputes the colour (black or white by brightness, or
 * inverted) and the distance (scaled with font size, or offset for ancestor scales below the
 * Canvas). Outside play mode Update only handles the MakeEffectSizePixelPerfect checkbox.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OutlineDynamic : Outline
{
	[Header("Dynamic Settings")]
	[Tooltip("When the font size changes the effect size will change to match.  Size change is in relation to initial setting.")]
	public bool AutoSetRelativeSize = false;
	[Tooltip("Effect size will stay pixel perfect as long as Canvas is found.  Note: this updates every frame.  Overrides AutoSetRelativeSize")]
	public bool AutoSetGlobalSize = false;
	[Space(5)]
	[Tooltip("Force effect color to be either black or white.  Used to ensure colorized text maintain readability regadless of value.")]
	public bool AutoSetBlackOrWhite = false;
	[Tooltip("Force effect color to inverse of text color.  Overrides AutoSetBlackOrWhite")]
	public bool AutoSetInvertedColor = false;

	[Header("EDITOR: Make Pixel Perfect")]
	[Tooltip("Check to convert the current effect distance to a pixel perfect value, accounting for ancestor scales.")]
	public bool MakeEffectSizePixelPerfect = false;

	private Color initialTextColor;
	private Color lastKnownTextColor;
	private int initialFontSize;
	private int lastKnownFontSize;
	private Vector2 initialEffectSize;
	private bool initialAdjustmentsApplied = false;

	private Text text;

	private void Start () 
	{
		text = gameObject.GetComponent<Text>();
		if (text != null)
		{
			initialTextColor = text.color;
			lastKnownTextColor = initialTextColor;
			initialFontSize = text.fontSize;
			lastKnownFontSize = initialFontSize;
			initialEffectSize = new Vector2(effectDistance.x, effectDistance.y);
		}
	}

	private void Update ()
	{
		if (text != null)
		{
			// Outside play mode the checkbox acts as a one-shot button: it clears itself and
			// converts the current distance.
			if (Application.isPlaying == false)
			{
				if (MakeEffectSizePixelPerfect == true)
				{
					MakeEffectSizePixelPerfect = false;
					// The current distance becomes the base value, so the conversion starts from
					// whatever is set now.
					initialEffectSize = new Vector2(effectDistance.x, effectDistance.y);
					effectDistance = GetPixelPerfectEffectSize();
				}
				return;
			}
			
			bool updateAdjustments = false;
			if (initialAdjustmentsApplied == false)
			{
				updateAdjustments = true;
				initialAdjustmentsApplied = true;
			}
			
			if (lastKnownTextColor != text.color)
			{
				updateAdjustments = true;
				lastKnownTextColor = text.color;
			}
			
			if (lastKnownFontSize != text.fontSize)
			{
				updateAdjustments = true;
				lastKnownFontSize = text.fontSize;
			}
			
			if (AutoSetGlobalSize == true) 
			{
				updateAdjustments = true;
			}
			
			if (updateAdjustments == true)
			{
				// These flags are cleared on the component itself, so the overriding option wins
				// for good, not just for this frame.
				if (AutoSetInvertedColor == true)
				{
					AutoSetBlackOrWhite = false;
				}
				
				if (AutoSetBlackOrWhite == true || AutoSetInvertedColor == true)
				{
					UpdateOutlineColor();
				}
				
				if (AutoSetGlobalSize == true) 
				{
					AutoSetRelativeSize = false;
				}
				
				if (AutoSetRelativeSize == true || AutoSetGlobalSize == true) 
				{
					UpdateOutlineSize();
				}
			}
		}
	}

	private void UpdateOutlineColor()
	{
		if (AutoSetBlackOrWhite == true)
		{
			// Reads the current text colour, so a later colour change can flip the outline.
			// Example: (0.9, 0.8, 0.2) averages to about 0.63, which gives
			// black.
			float avg = (text.color.r + text.color.g + text.color.b) / 3.0f;
			// An average of exactly 0.5 yields white.
			if (avg > 0.5f)
			{
				effectColor = Color.black;
			}
			else
			{
				effectColor = Color.white;
			}
		}
		
		if (AutoSetInvertedColor == true)
		{
			// The alpha comes from the text; for example, a text colour of (0.9, 0.8, 0.2) gives
			// an outline of (0.1, 0.2, 0.8).
			Color newColor = new Color(1.0f - text.color.r, 1.0f - text.color.g, 1.0f - text.color.b, text.color.a);
			effectColor = newColor;
		}
	}

	private void UpdateOutlineSize()
	{
		if (AutoSetRelativeSize == true)
		{
			// The distance scales with font size: an initial size of 20 with distance (2, 2) and a
			// current size of 30 gives a ratio of 0.667 and a distance of (3, 3).
			float sizeRatio = (initialFontSize * 1.0f) / (text.fontSize * 1.0f);
			Vector2 newEffectSize = new Vector2(initialEffectSize.x / sizeRatio, initialEffectSize.y / sizeRatio);
			effectDistance = newEffectSize;
		}
		
		if (AutoSetGlobalSize == true)
		{
			effectDistance = GetPixelPerfectEffectSize();
		}
	}

	private Vector2 GetPixelPerfectEffectSize()
	{
		bool lookingForParentCanvas = false;
		Transform ancestor = transform;
		List<Vector3> ancestorScaleList = new List<Vector3>();
		Vector2 newSize = Vector2.zero;
		
		while (lookingForParentCanvas == false)
		{
			// The list holds this object's own scale and each ancestor's scale up to, but not
			// including, the object with the Canvas.
			ancestorScaleList.Add(ancestor.localScale);
			
			if (ancestor.parent == null)
			{
				// With no Canvas ancestor, the base distance is returned unchanged.
				return initialEffectSize;
			}
			
			if (ancestor.parent.GetComponent<Canvas>() != null)
			{
				lookingForParentCanvas = true;
			}
			else
			{
				ancestor = ancestor.parent.transform;
			}
		}
		
		Vector2 normScale = Vector3.one;
		for (int i = ancestorScaleList.Count - 1; i >= 0; i--)
		{
			// Multiplying the reciprocals cancels the scale built up in the hierarchy: an object
			// of scale 1 under a parent of scale 0.5 gets a factor of 2, so (1, 1) becomes (2, 2).
			normScale = new Vector2(normScale.x * (1.0f / ancestorScaleList[i].x), normScale.y * (1.0f / ancestorScaleList[i].y));
		}

		return new Vector2(initialEffectSize.x * normScale.x, initialEffectSize.y * normScale.y);
	}
}
