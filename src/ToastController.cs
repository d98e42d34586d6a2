using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short notices shown over every screen, one at a time, each for a few seconds, in the order they
/// came. While block is set, new notices wait and show once it is cleared; Stop drops the notices
/// of one kind. A notice is not queued twice while the same one is up or waiting. Tapping a
/// notice hides it and opens its link, if it has one. The notice is ToastText (a child made when
/// the field is left empty).
/// </summary>
public class ToastController : Singleton<ToastController>
{
	private const float ShowSeconds = 3f;
	private const string SimpleTextId = "SimpleText";
	private const string ItemReceivedId = "ItemReceived";
	private const string AllianceHelpReceivedId = "AllianceHelpReceived";

	private class Toast
	{
		public string Id;
		public string Text;
		public string Link;
	}

	public Text ToastText;

	/// <summary>
	/// While set, notices are held back (the one up stays for its time).
	/// </summary>
	public bool block;

	private readonly List<Toast> mQueue = new List<Toast>();
	private Toast mCurrent;
	private float mTimeLeft;

	/// <summary>
	/// Shows the text (a strings table key or the text itself). Tapping it opens the link, if
	/// given (a deep link such as "dat.Action.alliance" in the game's URL scheme).
	/// </summary>
	public static void ShowSimpleText(string text, string link = null)
	{
		Instance.Add(SimpleTextId, LORNETIALocalization.Get(text), link);
	}

	public static void ShowItemReceived()
	{
		Instance.Add(ItemReceivedId, Localize("!!TOAST_ITEM_RECEIVED", "Item received!"), null);
	}

	public static void ShowAllianceHelpReceived()
	{
		Instance.Add(AllianceHelpReceivedId, Localize("!!TOAST_ALLIANCE_HELP_RECEIVED", "Your faction sent help!"), null);
	}

	/// <summary>
	/// Drops the waiting notices of this kind ("SimpleText", "ItemReceived",
	/// "AllianceHelpReceived") and hides the one up if it is of this kind.
	/// </summary>
	public void Stop(string id)
	{
		mQueue.RemoveAll(toast => toast.Id == id);
		if (mCurrent != null && mCurrent.Id == id)
		{
			HideCurrent();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (!KeepOnlyFirst())
		{
			return;
		}
		if (ToastText == null)
		{
			GameObject go = new GameObject("ToastText", typeof(RectTransform));
			go.transform.SetParent(transform, false);
			ToastText = go.AddComponent<Text>();
		}
		Button button = ToastText.GetComponent<Button>();
		if (button == null)
		{
			button = ToastText.gameObject.AddComponent<Button>();
		}
		button.onClick.AddListener(OnClickToast);
		ToastText.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (mCurrent != null)
		{
			mTimeLeft -= Time.unscaledDeltaTime;
			if (mTimeLeft <= 0f)
			{
				HideCurrent();
			}
		}
		ShowNext();
	}

	private void Add(string id, string text, string link)
	{
		if (IsSame(mCurrent, id, text) || mQueue.Exists(toast => IsSame(toast, id, text)))
		{
			return;
		}
		mQueue.Add(new Toast { Id = id, Text = text, Link = link });
		ShowNext();
	}

	private void ShowNext()
	{
		if (mCurrent != null || block || mQueue.Count == 0)
		{
			return;
		}
		mCurrent = mQueue[0];
		mQueue.RemoveAt(0);
		mTimeLeft = ShowSeconds;
		ToastText.text = mCurrent.Text ?? string.Empty;
		ToastText.gameObject.SetActive(true);
	}

	private void HideCurrent()
	{
		mCurrent = null;
		ToastText.gameObject.SetActive(false);
	}

	private void OnClickToast()
	{
		if (mCurrent == null)
		{
			return;
		}
		string link = mCurrent.Link;
		HideCurrent();
		if (!string.IsNullOrEmpty(link))
		{
			// The game's own link scheme: the device hands it back to the game's deep link
			// handling.
			Application.OpenURL(link);
		}
		ShowNext();
	}

	private static bool IsSame(Toast toast, string id, string text)
	{
		return toast != null && toast.Id == id && toast.Text == text;
	}

	/// <summary>
	/// The text for a key, or the fallback while the strings table has none.
	/// </summary>
	private static string Localize(string key, string fallback)
	{
		string text = LORNETIALocalization.Get(key);
		return string.IsNullOrEmpty(text) || text == key ? fallback : text;
	}
}
