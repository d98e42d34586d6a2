using UnityEngine;

/// <summary>
/// The chat window: its panel (chatRoot, the window's own object when empty) and the scroller of
/// its messages. Instance is the window while one is in the scene, null otherwise.
/// </summary>
public class WLUIChatController : MonoBehaviour
{
	/// <summary>
	/// The window that is open or can be opened; null while there is none.
	/// </summary>
	public static WLUIChatController Instance { get; private set; }

	public GameObject chatRoot;

	public ChatScrollerController chatScroller;

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// True while the window is shown.
	/// </summary>
	public bool IsChatOpen()
	{
		GameObject root = chatRoot != null ? chatRoot : gameObject;
		return root.activeInHierarchy;
	}

	/// <summary>
	/// A player was unblocked: the rows are laid out again (in place) so that player's messages,
	/// shown as blocked until now, show their text.
	/// </summary>
	public void OnUnblockedPlayer(string uuid)
	{
		if (chatScroller != null && chatScroller.gameObject.activeInHierarchy)
		{
			chatScroller.Reset(true);
		}
	}
}
