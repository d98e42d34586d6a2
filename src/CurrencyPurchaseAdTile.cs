/*
 * Base for tappable purchase tiles: on Start it wires the Button on the same object to the
 * overridable TileClicked and caches the CanvasGroup. EnableButton then toggles interactability
 * and sets alpha to 1 or 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyPurchaseAdTile : CurrencyPurchaseTile
{
	protected CanvasGroup canvasGroup;

	protected Button button;

	private void Start ()
	{
		Setup ();
	}

	public virtual void TileClicked ()
	{
	}

	protected virtual void Setup ()
	{
		button = (gameObject.GetComponent (typeof(Button)) as Button);
		if ((Object)button != (Object)null)
		{
			button.onClick.AddListener ((UnityEngine.Events.UnityAction)delegate
			{
				TileClicked ();
			});
		}
		canvasGroup = (gameObject.GetComponent (typeof(CanvasGroup)) as CanvasGroup);
	}

	public virtual void OnEnable ()
	{
	}

	public virtual void OnDisable ()
	{
	}

	/// <summary>
	/// Both components are optional; a call made before Start has run Setup finds them null and
	/// changes nothing.
	/// </summary>
	public void EnableButton (bool b)
	{
		if ((Object)button != (Object)null)
		{
			button.interactable = b;
		}
		if ((Object)canvasGroup != (Object)null)
		{
			canvasGroup.alpha = (b ? 1f : 0.5f);
		}
	}
}
