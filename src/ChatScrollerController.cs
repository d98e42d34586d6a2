using System;
using System.Collections;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// The scroller of a chat: rows of different tile prefabs (MultiViewScrollerController) filled
/// from a chat channel (loadMore). Scrolling up to the top asks the channel for older messages;
/// OnLoadStatusChanged tells whether a load is running (for a spinner). ScrollToPosition glides to
/// a position over a few frames, with autoScrolling set meanwhile.
/// </summary>
public class ChatScrollerController : MultiViewScrollerController
{
	/// <summary>
	/// How near the top (in scroll units) the reader must come for older messages to be loaded.
	/// </summary>
	[SerializeField] private float loadMoreThreshold = 10f;

	/// <summary>
	/// How long ScrollToPosition takes, in seconds.
	/// </summary>
	[SerializeField] private float scrollToDuration = 0.3f;

	/// <summary>
	/// The channel whose messages this scroller shows and pages through.
	/// </summary>
	[NonSerialized] public ChatChannelLoadMoreMessages loadMore;

	/// <summary>
	/// Raised with true when a load of messages starts and with false when it ends.
	/// </summary>
	public event Action<bool> OnLoadStatusChanged;

	/// <summary>
	/// True while ScrollToPosition is gliding.
	/// </summary>
	public bool autoScrolling { get; private set; }

	private bool m_Loading;
	private bool m_Resetting;
	private float m_LastScrollPosition;
	private Coroutine m_ScrollCoroutine;
	private bool m_Hooked;

	private void Start()
	{
		if (myScroller != null && !m_Hooked)
		{
			myScroller.scrollerScrolled += OnScrollerScrolled;
			m_Hooked = true;
		}
	}

	private void OnDestroy()
	{
		if (myScroller != null && m_Hooked)
		{
			myScroller.scrollerScrolled -= OnScrollerScrolled;
			m_Hooked = false;
		}
	}

	/// <summary>
	/// Asks the channel for count messages in direction (-1 older, 1 newer) from timeToken (-1 for
	/// the newest). Returns false, and asks nothing, without a channel or while a load is running.
	/// </summary>
	public bool LoadMoreChatMessages(int direction, long timeToken, int count)
	{
		if (loadMore == null || m_Loading)
		{
			return false;
		}
		m_Loading = true;
		RaiseLoadStatusChanged(true);
		if (!loadMore.LoadMoreChatMessages(direction, timeToken, count, OnLoadMoreDone))
		{
			OnLoadMoreDone(false, direction, 0);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Glides to the scroll position over scrollToDuration (at once when the scroller is not
	/// active).
	/// </summary>
	public void ScrollToPosition(float position)
	{
		if (m_ScrollCoroutine != null)
		{
			StopCoroutine(m_ScrollCoroutine);
			m_ScrollCoroutine = null;
		}
		if (!gameObject.activeInHierarchy || scrollToDuration <= 0f)
		{
			autoScrolling = false;
			myScroller.ScrollPosition = position;
			return;
		}
		m_ScrollCoroutine = StartCoroutine(ScrollToPositionRoutine(position));
	}

	/// <summary>
	/// A reset places the rows again without counting as the reader scrolling.
	/// </summary>
	public override void Reset(bool keepPosition)
	{
		m_Resetting = true;
		base.Reset(keepPosition);
		m_Resetting = false;
		m_LastScrollPosition = myScroller.ScrollPosition;
	}

	private IEnumerator ScrollToPositionRoutine(float target)
	{
		autoScrolling = true;
		float start = myScroller.ScrollPosition;
		float elapsed = 0f;
		while (elapsed < scrollToDuration)
		{
			myScroller.ScrollPosition = Mathf.Lerp(start, target, elapsed / scrollToDuration);
			yield return null;
			elapsed += Time.deltaTime;
		}
		// The last step is taken once the glide is over, so its scroll event finds autoScrolling off.
		autoScrolling = false;
		m_ScrollCoroutine = null;
		myScroller.ScrollPosition = target;
	}

	/// <summary>
	/// When the reader scrolls up into the top threshold, the messages before the first one shown
	/// are asked for (if the channel has any left).
	/// </summary>
	private void OnScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
	{
		float last = m_LastScrollPosition;
		m_LastScrollPosition = scrollPosition;
		if (m_Resetting || autoScrolling || m_Loading || loadMore == null)
		{
			return;
		}
		if (last <= loadMoreThreshold || scrollPosition > loadMoreThreshold || !loadMore.ShouldLoadMoreChatMessages(-1))
		{
			return;
		}
		long? startTimeToken;
		long? endTimeToken;
		loadMore.GetStartEndTimes(out startTimeToken, out endTimeToken);
		if (startTimeToken.HasValue)
		{
			LoadMoreChatMessages(-1, startTimeToken.Value, loadMore.loadMoreMessageCount);
		}
	}

	private void OnLoadMoreDone(bool success, int direction, int messageCount)
	{
		m_Loading = false;
		RaiseLoadStatusChanged(false);
	}

	private void RaiseLoadStatusChanged(bool loading)
	{
		if (OnLoadStatusChanged != null)
		{
			OnLoadStatusChanged(loading);
		}
	}
}
