using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The standard frame of a popup screen (PopupContentScreen): its title, an OK button, a purchase
/// button (label, with its cost and currency icon as the children "Cost" and "CurrencyIcon"), a
/// close button and a label for an empty list. ConfigureStyle puts it in its plain state, with the
/// action buttons and the empty label hidden; the content then shows the ones it needs. OK closes
/// the popup screen and then raises onClickOK; purchase raises onClickPurchase and leaves the popup
/// up (the purchase's own flow takes it away); close closes the popup screen. Parts left empty are
/// made as children named after their fields.
/// </summary>
public class PopupFrameController : MonoBehaviour
{
	public Text titleText;
	public Button buttonOK;
	public Button buttonPurchase;
	public Button buttonClose;

	/// <summary>
	/// Shown by the content when it has nothing to list.
	/// </summary>
	public GameObject EmptyLabel;

	/// <summary>
	/// Shrinks the frame away; played by the content.
	/// </summary>
	public UITweenController shrinkHidePopupTween;

	public event Action onClickOK;
	public event Action onClickPurchase;

	private bool mBuilt;

	private void Awake()
	{
		BuildParts();
	}

	public void ConfigureStyle()
	{
		BuildParts();
		shrinkHidePopupTween.StopAndReset();
		buttonOK.gameObject.SetActive(false);
		buttonPurchase.gameObject.SetActive(false);
		buttonClose.gameObject.SetActive(true);
		EmptyLabel.SetActive(false);
	}

	public void ChangeTitleText(string title)
	{
		BuildParts();
		titleText.text = title ?? string.Empty;
	}

	public void PopulateOkButton(string label)
	{
		BuildParts();
		LabelOf(buttonOK).text = label ?? string.Empty;
	}

	/// <summary>
	/// The purchase button's label, its cost and its currency icon (a sprite resource name, none
	/// when empty) drawn at iconScale.
	/// </summary>
	public void PopulatePurchaseButton(string label, string cost, string currencyIcon, float iconScale)
	{
		BuildParts();
		LabelOf(buttonPurchase).text = label ?? string.Empty;
		ChildPart<Text>(buttonPurchase.transform, "Cost").text = cost ?? string.Empty;
		Image icon = ChildPart<Image>(buttonPurchase.transform, "CurrencyIcon");
		icon.sprite = string.IsNullOrEmpty(currencyIcon) ? null : Resources.Load<Sprite>(currencyIcon);
		icon.transform.localScale = Vector3.one * iconScale;
		icon.gameObject.SetActive(icon.sprite != null);
	}

	private void OnClickOK()
	{
		CloseScreen();
		if (onClickOK != null)
		{
			onClickOK();
		}
	}

	private void OnClickPurchase()
	{
		if (onClickPurchase != null)
		{
			onClickPurchase();
		}
	}

	private void CloseScreen()
	{
		UIScreen screen = GetComponentInParent<UIScreen>();
		if (screen != null)
		{
			screen.CloseScreen();
		}
	}

	private void BuildParts()
	{
		if (mBuilt)
		{
			return;
		}
		mBuilt = true;
		titleText = Part(titleText, "titleText");
		buttonOK = Part(buttonOK, "buttonOK");
		buttonPurchase = Part(buttonPurchase, "buttonPurchase");
		buttonClose = Part(buttonClose, "buttonClose");
		if (EmptyLabel == null)
		{
			EmptyLabel = new GameObject("EmptyLabel", typeof(RectTransform));
			EmptyLabel.transform.SetParent(transform, false);
		}
		if (shrinkHidePopupTween == null)
		{
			shrinkHidePopupTween = gameObject.AddComponent<UITweenController>();
		}
		buttonOK.onClick.AddListener(OnClickOK);
		buttonPurchase.onClick.AddListener(OnClickPurchase);
		buttonClose.onClick.AddListener(CloseScreen);
	}

	private T Part<T>(T current, string name) where T : Component
	{
		return current != null ? current : ChildPart<T>(transform, name);
	}

	/// <summary>
	/// The component on the parent's child of this name; the child (or the component) is made
	/// when missing.
	/// </summary>
	private static T ChildPart<T>(Transform parent, string name) where T : Component
	{
		Transform child = parent.Find(name);
		if (child == null)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			child = go.transform;
		}
		T part = child.GetComponent<T>();
		return part != null ? part : child.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// The button's own text, put on it when it has none (its children hold the cost).
	/// </summary>
	private static Text LabelOf(Button button)
	{
		Text label = button.GetComponent<Text>();
		return label != null ? label : button.gameObject.AddComponent<Text>();
	}
}
