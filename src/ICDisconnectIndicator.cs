using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The "connection lost" panel shown when a server call that blocks the screen fails and may not
/// retry by itself. Its Retry button hides the panel and runs the retry it was given (or runs the
/// failed call again). An indicator made without its panel builds a plain one:
/// Panel/Title, Panel/Message and the button Panel/Retry.
/// </summary>
public class ICDisconnectIndicator : Singleton<ICDisconnectIndicator>
{
	public GameObject panel;
	public Text titleLabel;
	public Text messageLabel;
	public Button retryButton;

	private TFServerOp m_FailedOp;
	private Action m_RetryCallback;
	private bool m_Showing;

	protected override void Awake()
	{
		base.Awake();
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}

		if (panel == null)
		{
			BuildPanel();
		}
		if (retryButton != null)
		{
			retryButton.onClick.AddListener(OnClickRetry);
		}
		panel.SetActive(false);
	}

	private void BuildPanel()
	{
		panel = new GameObject("Panel", typeof(RectTransform));
		panel.transform.SetParent(transform, false);
		titleLabel = AddChild("Title").AddComponent<Text>();
		messageLabel = AddChild("Message").AddComponent<Text>();
		GameObject retry = AddChild("Retry");
		retry.AddComponent<Text>().text = LORNETIALocalization.Get("!!BUTTON_RETRY");
		retryButton = retry.AddComponent<Button>();
	}

	private GameObject AddChild(string childName)
	{
		GameObject child = new GameObject(childName, typeof(RectTransform));
		child.transform.SetParent(panel.transform, false);
		return child;
	}

	public bool IsShowing()
	{
		return m_Showing;
	}

	/// <summary>
	/// Shows the panel for the failed call; a later Show replaces the call and retry of an earlier
	/// one.
	/// </summary>
	public void Show(TFServerOp failedOp, Action retryCallback)
	{
		m_FailedOp = failedOp;
		m_RetryCallback = retryCallback;
		m_Showing = true;

		if (titleLabel != null)
		{
			titleLabel.text = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR");
		}
		if (messageLabel != null)
		{
			messageLabel.text = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC");
		}
		panel.SetActive(true);
		Debug.Log("ICDisconnectIndicator: " + LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC"));
	}

	/// <summary>
	/// Hides the panel and drops its retry.
	/// </summary>
	public void Hide()
	{
		m_Showing = false;
		m_FailedOp = null;
		m_RetryCallback = null;
		if (panel != null)
		{
			panel.SetActive(false);
		}
	}

	public void OnClickRetry()
	{
		if (!m_Showing)
			return;

		TFServerOp failedOp = m_FailedOp;
		Action retryCallback = m_RetryCallback;
		Hide();

		if (retryCallback != null)
		{
			retryCallback();
		}
		else if (failedOp != null)
		{
			failedOp.Execute();
		}
	}
}
