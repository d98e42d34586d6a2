using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's shared popup: one object shown over every screen (not a screen on the UIManager
/// stack), reached as Singleton&lt;SimplePopupController&gt;.Instance. It shows one popup at a
/// time: a message (one button), a prompt (two buttons), an input (one or two text fields) or a
/// warning (with a "don't show again" toggle). A click on a button marks the popup closing, runs
/// that button's callback, then plays HideTween; the popup is hidden when it ends.
/// A popup asked for while another of the same or a higher priority is up, or while one is
/// closing, waits in a queue (highest priority first, then in order of asking); one of a higher
/// priority takes the popup at once, and the one it displaced goes back to the head of the queue.
/// The objects it shows are its serialized fields (Title, Body, Button1, ...); any left empty are
/// made as children named after the field, so it also works as a bare object. Content objects are
/// active only while a popup is up; the controller's own object stays active.
/// </summary>
public partial class SimplePopupController : Singleton<SimplePopupController>
{
	/// <summary>
	/// Higher values win: a popup is never replaced by one of a lower or equal priority.
	/// </summary>
	public enum PopupPriority
	{
		/// <summary>
		/// No popup is up (GetPopupPriority only).
		/// </summary>
		NONE,
		Normal,
		ServerError,
		/// <summary>
		/// The suspension popups, whose button quits the game or leaves the blocked feature.
		/// </summary>
		QuitButton,
		/// <summary>
		/// The popup is closing: its callback has run and its hide tween is playing. Nothing
		/// replaces it; popups asked for meanwhile show once it has gone.
		/// </summary>
		Untouchable
	}

	public delegate void PopupButtonCallback();

	/// <summary>
	/// One popup asked for: what it shows and what its buttons call. ShowPrompt returns it so that
	/// its owner can take it away again (RemovePopup).
	/// </summary>
	public class PopupData
	{
		internal string Title;

		/// <summary>
		/// Null hides the body (an input popup has none).
		/// </summary>
		internal string Body;
		internal string Button1Text;

		/// <summary>
		/// Null hides the second button.
		/// </summary>
		internal string Button2Text;
		internal PopupButtonCallback Button1Callback;
		internal PopupButtonCallback Button2Callback;

		/// <summary>
		/// Run when the popup is closed without a button of its own (OnClickClose, the close
		/// button, the back key).
		/// </summary>
		internal PopupButtonCallback CloseCallback;
		internal PopupPriority Priority;
		internal bool ShowCloseButton;
		internal bool IgnoreBackButton;
		internal InputFieldConfig InputConfig;
		internal InputFieldConfig SecondaryInputConfig;
		internal string InputPlaceholder;
		internal string SecondaryInputPlaceholder;
		internal bool ShowToggle;

		/// <summary>
		/// Given the toggle's state when the first button is clicked.
		/// </summary>
		internal Action<bool> ToggleCallback;
	}

	/// <summary>
	/// An input field's character limit (0 for none) and the text it starts with.
	/// </summary>
	public class InputFieldConfig
	{
		internal readonly int CharacterLimit;
		internal readonly string Text;

		public InputFieldConfig(int characterLimit, string text)
		{
			CharacterLimit = characterLimit;
			Text = text;
		}
	}

	/// <summary>
	/// One button of a context menu (ShowNewContext).
	/// </summary>
	public class NewButtonContext
	{
		public enum ButtonColor
		{
			Green
		}

		public string Title;
		public PopupButtonCallback OnClickCallback;
		public ButtonColor BtnColor;
	}

	public Text Title;
	public Text Body;

	/// <summary>
	/// Holds content a caller adds under the body (an offer tile); hidden each time a popup shows.
	/// </summary>
	public GameObject CellPanel_Root;
	public UnityEngine.UI.InputField SecondaryInputField;
	public UnityEngine.UI.InputField InputField;
	public Toggle WarningToggle;
	public Button Button1;
	public Button Button2;
	public Button CloseButton;
	public UITweenController ShowTween;
	public UITweenController HideTween;

	private readonly List<PopupData> mQueue = new List<PopupData>();
	private PopupData mCurrent;
	private bool mClosing;
	private bool mShowTweenPlaying;
	private bool mBackCallAdded;
	private int mInputLimit;
	private int mSecondaryInputLimit;
	private GameObject mContextMenu;

	/// <summary>
	/// True while a popup is up, its closing included.
	/// </summary>
	public bool IsActive
	{
		get { return mCurrent != null; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (!KeepOnlyFirst())
		{
			return;
		}
		BuildParts();
		SetContentActive(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		ReleaseBackCall(true);
	}

	#region Show
	public void ShowMessage(string title, string body, PopupButtonCallback callback = null, string buttonText = null, PopupPriority priority = PopupPriority.Normal, bool ignoreBackButton = false, bool showCloseButton = false)
	{
		Show(new PopupData
		{
			Title = title,
			Body = body ?? string.Empty,
			Button1Text = buttonText ?? Localize("!!OK", "OK"),
			Button1Callback = callback,
			CloseCallback = callback,
			Priority = priority,
			IgnoreBackButton = ignoreBackButton,
			ShowCloseButton = showCloseButton
		});
	}

	public void ShowMessage(string title, string body, PopupButtonCallback callback, PopupPriority priority, bool ignoreBackButton = false)
	{
		ShowMessage(title, body, callback, null, priority, ignoreBackButton);
	}

	public void ShowMessage(string title, string body, bool ignoreBackButton)
	{
		ShowMessage(title, body, null, null, PopupPriority.Normal, ignoreBackButton);
	}

	/// <summary>
	/// A question with a yes and a no button. Closing it otherwise (close button, back key,
	/// OnClickClose) runs closeCallback only.
	/// </summary>
	public PopupData ShowPrompt(string title, string body, PopupButtonCallback yesCallback, PopupButtonCallback noCallback = null, string yesText = null, string noText = null, PopupPriority priority = PopupPriority.Normal, bool showCloseButton = false, PopupButtonCallback closeCallback = null)
	{
		return Show(new PopupData
		{
			Title = title,
			Body = body ?? string.Empty,
			Button1Text = yesText ?? Localize("!!YES", "Yes"),
			Button2Text = noText ?? Localize("!!NO", "No"),
			Button1Callback = yesCallback,
			Button2Callback = noCallback,
			CloseCallback = closeCallback,
			Priority = priority,
			ShowCloseButton = showCloseButton
		});
	}

	public PopupData ShowPrompt(string title, string body, PopupButtonCallback yesCallback, PopupButtonCallback noCallback, PopupPriority priority)
	{
		return ShowPrompt(title, body, yesCallback, noCallback, null, null, priority);
	}

	/// <summary>
	/// Asks for text: InputField (and SecondaryInputField when its config is given) start with
	/// their config's text and take no more characters than its limit; the placeholder shows
	/// while a field is empty. The callbacks read the text with GetInputValue and
	/// GetSecondaryInputValue. Closing it otherwise runs cancelCallback.
	/// </summary>
	public void ShowInput(string title, PopupButtonCallback okCallback, PopupButtonCallback cancelCallback, PopupPriority priority, string okText, string cancelText, InputFieldConfig inputConfig, InputFieldConfig secondaryInputConfig = null, string inputPlaceholder = null, string secondaryInputPlaceholder = null)
	{
		Show(new PopupData
		{
			Title = title,
			Button1Text = okText ?? Localize("!!OK", "OK"),
			Button2Text = cancelText ?? Localize("!!BUTTON_CANCEL", "Cancel"),
			Button1Callback = okCallback,
			Button2Callback = cancelCallback,
			CloseCallback = cancelCallback,
			Priority = priority,
			InputConfig = inputConfig ?? new InputFieldConfig(0, string.Empty),
			SecondaryInputConfig = secondaryInputConfig,
			InputPlaceholder = inputPlaceholder,
			SecondaryInputPlaceholder = secondaryInputPlaceholder
		});
	}

	/// <summary>
	/// A warning with a "don't show again" toggle (off when it shows). Confirming gives the
	/// toggle's state to toggleCallback, then runs confirmCallback; cancelling (or closing) runs
	/// cancelCallback only.
	/// </summary>
	public void ShowWarning(string title, string body, PopupButtonCallback confirmCallback, PopupButtonCallback cancelCallback, Action<bool> toggleCallback)
	{
		Show(new PopupData
		{
			Title = title,
			Body = body ?? string.Empty,
			Button1Text = Localize("!!OK", "OK"),
			Button2Text = Localize("!!BUTTON_CANCEL", "Cancel"),
			Button1Callback = confirmCallback,
			Button2Callback = cancelCallback,
			CloseCallback = cancelCallback,
			Priority = PopupPriority.Normal,
			ShowToggle = true,
			ToggleCallback = toggleCallback
		});
	}

	/// <summary>
	/// A server error: the message with the error code under it, at ServerError priority.
	/// </summary>
	public void ShowServerErrorMessage(string title, string body, string errorCode, PopupButtonCallback callback, string buttonText)
	{
		string text = body ?? string.Empty;
		if (!string.IsNullOrEmpty(errorCode))
		{
			text += "\n(" + errorCode + ")";
		}
		ShowMessage(title, text, callback, buttonText, PopupPriority.ServerError);
	}

	/// <summary>
	/// A menu of buttons at a world position, apart from the popup queue: a button closes the
	/// menu and runs its callback; a tap on the menu's background (or the back key) closes it.
	/// A new menu replaces the one up.
	/// </summary>
	public void ShowNewContext(Vector3 position, NewButtonContext[] buttons)
	{
		CloseContextMenu();
		if (buttons == null || buttons.Length == 0)
		{
			return;
		}
		mContextMenu = new GameObject("ContextMenu", typeof(RectTransform));
		mContextMenu.transform.SetParent(transform, false);
		mContextMenu.transform.position = position;
		mContextMenu.AddComponent<Button>().onClick.AddListener(CloseContextMenu);
		for (int i = 0; i < buttons.Length; i++)
		{
			NewButtonContext context = buttons[i];
			if (context == null)
			{
				continue;
			}
			GameObject go = new GameObject("ContextButton" + (i + 1), typeof(RectTransform));
			go.transform.SetParent(mContextMenu.transform, false);
			Button button = go.AddComponent<Button>();
			ColorBlock colors = button.colors;
			colors.normalColor = ColorOf(context.BtnColor);
			button.colors = colors;
			go.AddComponent<Text>().text = context.Title ?? string.Empty;
			button.onClick.AddListener(delegate
			{
				CloseContextMenu();
				if (context.OnClickCallback != null)
				{
					context.OnClickCallback();
				}
			});
		}
		AddBackCallOnTop();
	}
	#endregion

	#region Close
	/// <summary>
	/// Takes the popup away without running its callbacks: a queued one leaves the queue, the one
	/// up is hidden. False while it cannot be taken yet (its show or hide tween is playing); the
	/// owner tries again later. True when it was taken, or is no longer there.
	/// </summary>
	public bool RemovePopup(PopupData popupData)
	{
		if (popupData == null)
		{
			return true;
		}
		if (mQueue.Remove(popupData))
		{
			return true;
		}
		if (popupData != mCurrent)
		{
			return true;
		}
		if (mClosing || mShowTweenPlaying)
		{
			return false;
		}
		Close(null, false);
		return true;
	}

	/// <summary>
	/// Closes the popup up, running its close action: the callback of a message, the cancel
	/// callback of an input or a warning, the close callback of a prompt.
	/// </summary>
	public void OnClickClose()
	{
		if (mCurrent == null || mClosing)
		{
			return;
		}
		Close(mCurrent.CloseCallback, false);
	}

	private void OnClickButton1()
	{
		if (mCurrent == null || mClosing)
		{
			return;
		}
		Close(mCurrent.Button1Callback, true);
	}

	private void OnClickButton2()
	{
		if (mCurrent == null || mClosing)
		{
			return;
		}
		Close(mCurrent.Button2Callback, false);
	}

	private void OnBackButton()
	{
		if (mContextMenu != null)
		{
			CloseContextMenu();
			return;
		}
		if (mCurrent == null || mClosing || mCurrent.IgnoreBackButton)
		{
			// The popup keeps the back key from the screens under it.
			return;
		}
		OnClickClose();
	}
	#endregion

	#region Input values
	/// <summary>
	/// The text of InputField, no longer than its limit.
	/// </summary>
	public string GetInputValue()
	{
		return Limited(InputField.text, mInputLimit);
	}

	public string GetSecondaryInputValue()
	{
		return Limited(SecondaryInputField.text, mSecondaryInputLimit);
	}
	#endregion

	/// <summary>
	/// NONE when no popup is up, Untouchable while one is closing, else the priority of the one up.
	/// </summary>
	public PopupPriority GetPopupPriority()
	{
		if (mClosing)
		{
			return PopupPriority.Untouchable;
		}
		return mCurrent != null ? mCurrent.Priority : PopupPriority.NONE;
	}

	#region Queue
	private PopupData Show(PopupData data)
	{
		if (mCurrent == null && !mClosing)
		{
			Display(data);
		}
		else if (!mClosing && data.Priority > mCurrent.Priority)
		{
			mQueue.Insert(0, mCurrent);
			Display(data);
		}
		else
		{
			int index = mQueue.FindIndex(queued => queued.Priority < data.Priority);
			mQueue.Insert(index < 0 ? mQueue.Count : index, data);
		}
		return data;
	}

	private void Display(PopupData data)
	{
		mCurrent = data;

		Title.text = data.Title ?? string.Empty;
		Title.gameObject.SetActive(true);
		Body.text = data.Body ?? string.Empty;
		Body.gameObject.SetActive(data.Body != null);
		CellPanel_Root.SetActive(false);

		mInputLimit = ConfigureInput(InputField, data.InputConfig, data.InputPlaceholder);
		mSecondaryInputLimit = ConfigureInput(SecondaryInputField, data.SecondaryInputConfig, data.SecondaryInputPlaceholder);

		WarningToggle.isOn = false;
		WarningToggle.gameObject.SetActive(data.ShowToggle);

		LabelOf(Button1).text = data.Button1Text ?? string.Empty;
		Button1.gameObject.SetActive(true);
		LabelOf(Button2).text = data.Button2Text ?? string.Empty;
		Button2.gameObject.SetActive(data.Button2Text != null);
		CloseButton.gameObject.SetActive(data.ShowCloseButton);

		AddBackCallOnTop();

		mShowTweenPlaying = true;
		ShowTween.PlayWithCallback(OnShowTweenFinished);
	}

	private void OnShowTweenFinished()
	{
		mShowTweenPlaying = false;
	}

	/// <summary>
	/// Marks the popup closing, runs the callbacks, then plays the hide tween. The callbacks run
	/// before it, so they see the popup closing (Untouchable) and its input values.
	/// </summary>
	private void Close(PopupButtonCallback callback, bool runToggleCallback)
	{
		PopupData data = mCurrent;
		mClosing = true;
		if (runToggleCallback && data.ToggleCallback != null)
		{
			bool isOn = WarningToggle.isOn;
			Run(delegate { data.ToggleCallback(isOn); });
		}
		if (callback != null)
		{
			Run(delegate { callback(); });
		}
		if (this == null)
		{
			return;
		}
		if (ShowTween.AnyTweenPlaying())
		{
			ShowTween.End();
		}
		mShowTweenPlaying = false;
		HideTween.PlayWithCallback(OnHidden);
	}

	private void OnHidden()
	{
		if (!mClosing)
		{
			return;
		}
		mClosing = false;
		mCurrent = null;
		SetContentActive(false);
		if (mQueue.Count > 0)
		{
			PopupData next = mQueue[0];
			mQueue.RemoveAt(0);
			Display(next);
		}
		else
		{
			ReleaseBackCall(false);
		}
	}

	private static void Run(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
	#endregion

	#region Parts
	private void BuildParts()
	{
		Title = Part(Title, "Title");
		Body = Part(Body, "Body");
		if (CellPanel_Root == null)
		{
			CellPanel_Root = new GameObject("CellPanel_Root", typeof(RectTransform));
			CellPanel_Root.transform.SetParent(transform, false);
		}
		SecondaryInputField = Part(SecondaryInputField, "SecondaryInputField");
		InputField = Part(InputField, "InputField");
		WarningToggle = Part(WarningToggle, "WarningToggle");
		Button1 = Part(Button1, "Button1");
		Button2 = Part(Button2, "Button2");
		CloseButton = Part(CloseButton, "CloseButton");
		if (ShowTween == null)
		{
			ShowTween = gameObject.AddComponent<UITweenController>();
		}
		if (HideTween == null)
		{
			HideTween = gameObject.AddComponent<UITweenController>();
		}

		LabelOf(WarningToggle).text = Localize("!!DONT_SHOW_AGAIN", "Don't show this again");
		Button1.onClick.AddListener(OnClickButton1);
		Button2.onClick.AddListener(OnClickButton2);
		CloseButton.onClick.AddListener(OnClickClose);
		InputField.onValidateInput = delegate(string text, int index, char added)
		{
			return mInputLimit > 0 && text.Length >= mInputLimit ? '\0' : added;
		};
		SecondaryInputField.onValidateInput = delegate(string text, int index, char added)
		{
			return mSecondaryInputLimit > 0 && text.Length >= mSecondaryInputLimit ? '\0' : added;
		};
		WatchPlaceholder(InputField);
		WatchPlaceholder(SecondaryInputField);
	}

	private T Part<T>(T current, string name) where T : Component
	{
		if (current != null)
		{
			return current;
		}
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(transform, false);
		return go.AddComponent<T>();
	}

	private void SetContentActive(bool active)
	{
		Title.gameObject.SetActive(active);
		Body.gameObject.SetActive(active);
		CellPanel_Root.SetActive(active);
		SecondaryInputField.gameObject.SetActive(active);
		InputField.gameObject.SetActive(active);
		WarningToggle.gameObject.SetActive(active);
		Button1.gameObject.SetActive(active);
		Button2.gameObject.SetActive(active);
		CloseButton.gameObject.SetActive(active);
	}

	/// <summary>
	/// Shows the field with the config's text and limit, or hides it when there is no config.
	/// Returns the limit.
	/// </summary>
	private static int ConfigureInput(UnityEngine.UI.InputField field, InputFieldConfig config, string placeholder)
	{
		field.gameObject.SetActive(config != null);
		if (config == null)
		{
			return 0;
		}
		int limit = Mathf.Max(config.CharacterLimit, 0);
		field.text = Limited(config.Text ?? string.Empty, limit);
		Text placeholderText = PlaceholderOf(field);
		placeholderText.text = placeholder ?? string.Empty;
		placeholderText.gameObject.SetActive(string.IsNullOrEmpty(field.text));
		return limit;
	}

	private static void WatchPlaceholder(UnityEngine.UI.InputField field)
	{
		field.onValueChanged.AddListener(delegate(string text)
		{
			PlaceholderOf(field).gameObject.SetActive(string.IsNullOrEmpty(text));
		});
	}

	/// <summary>
	/// The field's child "Placeholder" text, made when missing.
	/// </summary>
	private static Text PlaceholderOf(UnityEngine.UI.InputField field)
	{
		Transform child = field.transform.Find("Placeholder");
		if (child == null)
		{
			GameObject go = new GameObject("Placeholder", typeof(RectTransform));
			go.transform.SetParent(field.transform, false);
			child = go.transform;
		}
		Text text = child.GetComponent<Text>();
		return text != null ? text : child.gameObject.AddComponent<Text>();
	}

	/// <summary>
	/// The text a control shows: its own, or its first child's; put on the control when it has
	/// none.
	/// </summary>
	private static Text LabelOf(Component control)
	{
		Text label = control.GetComponentInChildren<Text>(true);
		return label != null ? label : control.gameObject.AddComponent<Text>();
	}

	private static string Limited(string text, int limit)
	{
		text = text ?? string.Empty;
		return limit > 0 && text.Length > limit ? text.Substring(0, limit) : text;
	}

	private static Color ColorOf(NewButtonContext.ButtonColor color)
	{
		switch (color)
		{
		case NewButtonContext.ButtonColor.Green:
		default:
			return new Color(0.25f, 0.7f, 0.3f, 1f);
		}
	}

	/// <summary>
	/// The text for a key, or the fallback while the strings table has none.
	/// </summary>
	private static string Localize(string key, string fallback)
	{
		string text = LORNETIALocalization.Get(key);
		return string.IsNullOrEmpty(text) || text == key ? fallback : text;
	}
	#endregion

	#region Back key and context menu
	/// <summary>
	/// Puts the popup's back handler on top of the back key's stack (again), so that the popup
	/// shown last gets the key first.
	/// </summary>
	private void AddBackCallOnTop()
	{
		BackButtonManager manager = Singleton<BackButtonManager>.Instance;
		manager.RemoveBackCall(OnBackButton);
		manager.AddBackCall(OnBackButton);
		mBackCallAdded = true;
	}

	/// <summary>
	/// Takes the back handler away once neither a popup nor a context menu is up (or always).
	/// </summary>
	private void ReleaseBackCall(bool always)
	{
		if (!mBackCallAdded || (!always && (mCurrent != null || mContextMenu != null)))
		{
			return;
		}
		mBackCallAdded = false;
		if (Singleton<BackButtonManager>.HasInstance)
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall(OnBackButton);
		}
	}

	private void CloseContextMenu()
	{
		if (mContextMenu == null)
		{
			return;
		}
		mContextMenu.SetActive(false);
		Destroy(mContextMenu);
		mContextMenu = null;
		ReleaseBackCall(false);
	}
	#endregion
}
