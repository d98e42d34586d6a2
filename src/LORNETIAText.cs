using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Text that localizes itself, optionally upper-cases, and shrinks its font so the label fits its
/// RectTransform. Marker components on the same GameObject, read once at Start, choose the
/// behaviour.
/// </summary>
public class LORNETIAText : Text
{
	private int mOriginalFontSize;
	private LORNETIAText mText;
	private RectTransform mRectTransform;

	public static int MIN_FONTSIZE = 14;
	private int OverrideMinSize = -1;
	
	private bool Lock;
	private bool Caps;
	private bool BreakCheck;
	private bool NotLocalize;
	private bool forceRecalc;
	
	
	private string mPrevText;
	private float mPrevRectWidth;
	private float mCurrentRectWidth;
	
	protected override void Start()
	{
		if(Application.isPlaying)
		{
			LORNETIATextNotLocalize notLocalize = GetComponent<LORNETIATextNotLocalize>();
			
			//determines if we need to translate the text
			NotLocalize = notLocalize != null;
			if(!NotLocalize)
				text = LORNETIALocalization.Get(text);
			
			LORNETIATextAllCaps allCaps = GetComponent<LORNETIATextAllCaps>();
			Caps = allCaps != null;
			if(Caps)
				text = text.ToUpper();
			
			LORNETIATextLockSize lockSize = GetComponent<LORNETIATextLockSize>();
			Lock = lockSize != null;

			LORNETIATextBreakCheck breakCheck = GetComponent<LORNETIATextBreakCheck>();
			BreakCheck = breakCheck != null;
			
			LORNETIATextOverrideMinimumSize overrideMinimumSize = GetComponent<LORNETIATextOverrideMinimumSize>();
			if(overrideMinimumSize != null)
				OverrideMinSize = overrideMinimumSize.newMinimumSize;
			
			mText = GetComponent<LORNETIAText>();
			mOriginalFontSize = mText.fontSize;
			mRectTransform = GetComponent<RectTransform>();

			//sets size for the fontSize and does stuff
			if(!Lock)
			{
				AdjustSizeForString();
				base.Start();
			}
		}
	}
	
	
	
	//this is where the miracle occurs
	private void AdjustSizeForString()
	{
		//some parameters should just be set to be safe.  We can't RESIZE the size, so don't do anything
		if(Lock && !BreakCheck) return;		
		
		// Overflow means a single-line title, which is scaled in one step. Wrapping text is shrunk
		// one point at a time until it fits the height.
		if(mText.horizontalOverflow == HorizontalWrapMode.Overflow)
		{			
			if(Lock) return;
			AdjustForTitleType();
		}
		else
		{
			AdjustForDescriptionType();
		}	
	}
	
	private void AdjustForTitleType()
	{
		//this is the Unity4-provided method that allows us to see how large a fontSize would
		//have been required to fit the entire contents
		
		//this is not designed to cycle through to find a solution.  a Title string is just going to
		//be something that needs to not break - some previous piece should just be made shorter if
		//we need to do that
		
		//we set the FontSize back to the original
		mText.fontSize = mOriginalFontSize;
		
		float preferWidth = mText.preferredWidth;
		float rectWidth = RectTransformExtensions.GetWidth(mRectTransform);
		
		// The ratio is capped at 1, so titles only shrink. Example: width 150, preferred 300, font
		// 40 gives 20. Results at or below the minimum become the minimum.
		float diff = rectWidth / preferWidth;
		if(diff > 1.0f) 
			diff = 1.0f;
		
		int minSize = OverrideMinSize != -1 ? OverrideMinSize : MIN_FONTSIZE;
		int newSize = (int)(mOriginalFontSize * diff) <= minSize ? minSize : (int)(mOriginalFontSize * diff);
		
		mText.fontSize = newSize;
	}
	
	private void AdjustForDescriptionType()
	{
		//we set the FontSize back to the original
		fontSize = mOriginalFontSize;
		
		//this is to set the fontSize until we don't overflow the parent
		SetFontSizeForHeight();
	}
	
	private void SetFontSizeForHeight()
	{		
		float inputHeight = RectTransformExtensions.GetHeight(mRectTransform);
		
		int minSize = OverrideMinSize != -1 ? OverrideMinSize : MIN_FONTSIZE;
		
		if(!BreakCheck)
		{
			while(fontSize > minSize && preferredHeight > inputHeight)
				fontSize--;	
		}
		else
		{
			if(Lock)
			{
				// The minimum size does not apply here. Shrinking continues until the longest word
				// fits the width.
				while(!IsMidWordLineBreakPrevented())
					fontSize = fontSize - 1;
			}
			else
			{
				// Shrinks until the text fits the height and no word would be split, stopping at
				// the minimum size.
				while(fontSize > minSize && (preferredHeight > inputHeight || !IsMidWordLineBreakPrevented()))
					fontSize = fontSize - 1;
			}
		}
	}
	
	//Find out if we prevent mid-word Line breaks (that looks really bad) without going too small.
	private bool IsMidWordLineBreakPrevented()
	{
		// Swaps in the longest word to measure it, then restores the text. A zero-width rect
		// counts as fitting.
		string origText = mText.text;
		mText.text = GetLongestWord();
		
		float longWordPrefWidth = mText.preferredWidth;
		float rectWidth = RectTransformExtensions.GetWidth(mRectTransform);

		bool preventedBreak = true;
		if(longWordPrefWidth > rectWidth &&  rectWidth > 0)
			preventedBreak = false;
		
		mText.text = origText;
		return preventedBreak;
	}
	
	//this should really be something imported into Unity core...but \_(;.;)_/
	private float CalculateLongestWordWidth()
	{
		//preferred Text with is of the entire string - we're interested in only the longest word
		float preferWidth = mText.preferredWidth;
		
		//we need to calculate the number of characters in the entireSting
		int characterOfWholeString = mText.text.Length;
		
		//calculate the Character Width - I magicked in the 1.2 because most fonts have a wider width
		//than a height, so it makes sense for most Title Strings
		float entireStringCharWidth = (preferWidth / characterOfWholeString) * 1.20f;
		
		//we need to measure out the longest word, so we split out the text into individual words
		string[] words = mText.text.Split(" "[0]);
		
		//see if anything is today's longest word
		int lengthOfLongestWord = 0;
		for(int i = 0; i < words.Length; i++)
		{
			if(words[i].Length > lengthOfLongestWord)
				lengthOfLongestWord = words[i].Length;
		}

		return entireStringCharWidth * lengthOfLongestWord;
	}
	
	/// <summary>
	/// Splits on spaces only. Among equally long words, the first one wins.
	/// </summary>
	private string GetLongestWord()
	{
		string[] words = mText.text.Split(" "[0]);
		
		//see if anything is today's longest word
		string longestWord = string.Empty;
		for(int i = 0; i < words.Length; i++)
		{
			if(words[i].Length > longestWord.Length)
				longestWord = words[i];
		}
		
		return longestWord;
	}
	
	private void Update()
	{
		//only update when playing
		if(!Application.isPlaying)
			return;
		
		if(mText == null)
			return;
		
		//retrieves the RectTransform width
		mCurrentRectWidth = RectTransformExtensions.GetWidth(mRectTransform);
		
		// Recomputes only when the text or width changed, or after OverrideInitialFontSize.
		// Upper-casing runs before mPrevText is stored, so it does not trigger a second pass.
		if(mText.text != mPrevText || mPrevRectWidth != mCurrentRectWidth || forceRecalc)
		{
			if(Caps)
				mText.text = mText.text.ToUpper();
				
			AdjustSizeForString();
			
			mPrevText = mText.text;
			mPrevRectWidth = mCurrentRectWidth;
			
			if(forceRecalc)
				forceRecalc = false;
		}
	}
	
	/// <summary>
	/// Resets the size that shrinking starts from and forces a recalculation on the next Update.
	/// </summary>
	public void OverrideInitialFontSize(int newInitialFontSize)
	{
		mOriginalFontSize = newInitialFontSize;
		fontSize = newInitialFontSize;
		
		forceRecalc = true;
	}
}
