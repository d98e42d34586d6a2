/*
 * Fills one tile with an icon, a stack count and an optional click action, and can play a separate
 * evolution tween.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UnlockFeatureTileController : MonoBehaviour
{
    [Header("Unlock Feature Tile")]
    [SerializeField]
    private KFFText Stack;
    [SerializeField]
    private GameObject goStack;
    [SerializeField]
    private GameObject lvlUpIndicator;
	[SerializeField]
	private UITweenController showEvoTween;
	[SerializeField]
	private Image Icon;

    private Action mOnClick;

    public void Populate(Sprite _sp, int _count, Action _onclick = null)
    {
        Icon.sprite = _sp;
        // A null sprite hides the icon object; nothing here turns it back on.
        if (Icon.sprite == null)
        {
            Icon.gameObject.SetActive(false);
        }
        // The badge appears only for counts above 1, though its text is always set.
        goStack.SetActive(_count > 1);
        Stack.text = _count.ToString();
        mOnClick = _onclick;
    }

    public void OnClick()
    {
        if (mOnClick != null)
        { mOnClick(); }
    }

	public void ShowForEvo()
	{
		showEvoTween.Play();
	}
}
