using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stack of UI screens. Pushes and pops are queued and worked through in order, one at a time,
/// from the frame after they are queued. A push makes the screen from its prefab (UIPrefabs) under
/// the screen root, takes focus from the screen under it (OnLostFocus), then runs the new screen's
/// Setup, PushRoutine and PostPush. A pop runs the screen's PopRoutine, destroys it, and gives focus
/// back to the screen under it (OnFocus). Also holds the release's feature switches.
/// </summary>
public class UIManager : Singleton<UIManager>
{
	#region Feature switches
	public bool DevR15_BETA_Active;
	public bool DevR16_Active;
	public bool DevFactionV2_Active;
	public bool DevTrainer_Active;
	public bool DevSkin_Active;
	public bool DevTargetOffer_Active;
	public bool FactionWars_r14_Active;
	public bool HCContracts_Active;
	public bool Consumable_r11_Active;
	public bool PVP_Hub_V2_Active;
	public bool InterstitialAds_Active;
	public bool Pubnub_Access_Manager_Active;
	#endregion

	/// <summary>
	/// Where pushed screens are placed; this object when left empty.
	/// </summary>
	[SerializeField]
	private Transform m_ScreenRoot;

	/// <summary>
	/// Raised when a push (false) or a pop (true) is queued, with the type of the screen it is for
	/// (null for a pop with no screen on the stack).
	/// </summary>
	public event Action<Type, bool> onScreenQueued;

	private enum ScreenOpKind
	{
		Push,
		Pop,
		PopToType,
		PopScreen,
		PopToBottom,
		PopAll
	}

	private class ScreenOp
	{
		public ScreenOpKind Kind;
		public string ShortName;
		public UIScreen Prefab;
		public UIScreen.ScreenInfo Info;
		public UIScreen Screen;
		public Type ScreenType;
		public bool Tween = true;
	}

	/// <summary>
	/// The screens, bottom first.
	/// </summary>
	private readonly List<UIScreen> mStack = new List<UIScreen>();
	private readonly List<ScreenOp> mQueue = new List<ScreenOp>();

	/// <summary>
	/// Screens made ahead by WarmupScreen, inactive until pushed, by short name.
	/// </summary>
	private readonly Dictionary<string, UIScreen> mWarmScreens = new Dictionary<string, UIScreen>();

	private bool mBusy;

	public static UIManager INST
	{
		get { return Instance; }
	}

	/// <summary>
	/// True while a queued push or pop is being carried out.
	/// </summary>
	public bool isScreenBusy
	{
		get { return mBusy; }
	}

	/// <summary>
	/// The pushes and pops queued and not started yet.
	/// </summary>
	public int QueueCount
	{
		get { return mQueue.Count; }
	}

	private Transform ScreenRoot
	{
		get { return m_ScreenRoot != null ? m_ScreenRoot : transform; }
	}

	private void Update()
	{
		if (!mBusy && mQueue.Count > 0)
		{
			StartCoroutine(WorkQueue());
		}
	}

	private void OnDisable()
	{
		// Deactivating the object stops the queue's coroutine; Update starts it again once the
		// object is back.
		if (!gameObject.activeInHierarchy)
		{
			mBusy = false;
		}
	}

	#region Queue
	/// <summary>
	/// Queues the push of the screen made from the prefab of this short name (or from its warmed
	/// screen). An unknown name queues nothing.
	/// </summary>
	public void QueuePush(string shortName, UIScreen.ScreenInfo info = null)
	{
		if (string.IsNullOrEmpty(shortName))
		{
			Debug.LogWarning("UIManager: push of a screen with no name ignored");
			return;
		}
		UIScreen warm;
		Type type;
		UIScreen prefab = null;
		if (mWarmScreens.TryGetValue(shortName, out warm) && warm != null)
		{
			type = warm.GetType();
		}
		else
		{
			prefab = UIPrefabs.GetPrefab<UIScreen>(shortName);
			if (prefab == null)
			{
				return;
			}
			type = prefab.GetType();
		}
		Enqueue(new ScreenOp { Kind = ScreenOpKind.Push, ShortName = shortName, Prefab = prefab, Info = info }, type, false);
	}

	/// <summary>
	/// Queues the push of a screen made from this prefab.
	/// </summary>
	public void QueuePush(UIScreen prefab, UIScreen.ScreenInfo info = null)
	{
		if (prefab == null)
		{
			Debug.LogError("UIManager: push of a missing screen prefab ignored");
			return;
		}
		string shortName = string.IsNullOrEmpty(prefab.m_PrefabShortName) ? prefab.gameObject.name : prefab.m_PrefabShortName;
		Enqueue(new ScreenOp { Kind = ScreenOpKind.Push, ShortName = shortName, Prefab = prefab, Info = info }, prefab.GetType(), false);
	}

	/// <summary>
	/// Queues the pop of the screen that is on top when the pop is carried out. With tween false
	/// it leaves without its outro tween.
	/// </summary>
	public void QueuePop(bool tween = true)
	{
		UIScreen top = TopScreen();
		Enqueue(new ScreenOp { Kind = ScreenOpKind.Pop, Tween = tween }, top != null ? top.GetType() : null, true);
	}

	/// <summary>
	/// Queues the pop of every screen above the topmost screen of type T, which gets focus back.
	/// </summary>
	public void QueuePop<T>() where T : UIScreen
	{
		Enqueue(new ScreenOp { Kind = ScreenOpKind.PopToType, ScreenType = typeof(T) }, typeof(T), true);
	}

	/// <summary>
	/// Queues the pop of every screen on the stack.
	/// </summary>
	public void QueuePopToClearStack()
	{
		UIScreen top = TopScreen();
		Enqueue(new ScreenOp { Kind = ScreenOpKind.PopAll }, top != null ? top.GetType() : null, true);
	}

	/// <summary>
	/// Queues the pop of this screen and of any screen above it (UIScreen.CloseScreen). A screen
	/// that is not on the stack runs its PopRoutine and is destroyed.
	/// </summary>
	internal void QueueClose(UIScreen screen)
	{
		if (screen == null || screen.mCloseQueued || screen.mRemoved)
		{
			return;
		}
		screen.mCloseQueued = true;
		Enqueue(new ScreenOp { Kind = ScreenOpKind.PopScreen, Screen = screen }, screen.GetType(), true);
	}

	/// <summary>
	/// Queues the pop of every screen above the bottom one (UIScreen.Home).
	/// </summary>
	internal void QueueHome()
	{
		UIScreen top = TopScreen();
		Enqueue(new ScreenOp { Kind = ScreenOpKind.PopToBottom }, top != null ? top.GetType() : null, true);
	}

	private void Enqueue(ScreenOp op, Type screenType, bool pop)
	{
		mQueue.Add(op);
		if (onScreenQueued != null)
		{
			onScreenQueued(screenType, pop);
		}
	}
	#endregion

	#region Stack
	/// <summary>
	/// The screen on top, or null when the stack is empty.
	/// </summary>
	public UIScreen TopScreen()
	{
		Prune();
		return mStack.Count > 0 ? mStack[mStack.Count - 1] : null;
	}

	/// <summary>
	/// The screen under the top one, or null.
	/// </summary>
	public UIScreen UnderTopScreen()
	{
		Prune();
		return mStack.Count > 1 ? mStack[mStack.Count - 2] : null;
	}

	/// <summary>
	/// The top screen and the one under it (which a pop would bring to the top); either may be
	/// null.
	/// </summary>
	public UIScreen[] GetTopScreenDelta()
	{
		return new UIScreen[] { TopScreen(), UnderTopScreen() };
	}

	/// <summary>
	/// The topmost screen of type T on the stack, or null.
	/// </summary>
	public T TryGetScreen<T>() where T : UIScreen
	{
		Prune();
		for (int i = mStack.Count - 1; i >= 0; i--)
		{
			T screen = mStack[i] as T;
			if (screen != null)
			{
				return screen;
			}
		}
		return null;
	}

	/// <summary>
	/// The same as TryGetScreen: the topmost screen of type T, or null.
	/// </summary>
	public T GetScreen<T>() where T : UIScreen
	{
		return TryGetScreen<T>();
	}

	/// <summary>
	/// Makes the screen of this short name ahead of its push, inactive; the next push of that
	/// name uses it. Its prefab may then be removed from UIPrefabs.
	/// </summary>
	public void WarmupScreen(string shortName)
	{
		UIScreen warm;
		if (string.IsNullOrEmpty(shortName) || (mWarmScreens.TryGetValue(shortName, out warm) && warm != null))
		{
			return;
		}
		UIScreen prefab = UIPrefabs.GetPrefab<UIScreen>(shortName);
		if (prefab == null)
		{
			return;
		}
		UIScreen screen = Instantiate(prefab, ScreenRoot, false);
		screen.name = shortName;
		screen.m_PrefabShortName = shortName;
		screen.gameObject.SetActive(false);
		mWarmScreens[shortName] = screen;
	}

	/// <summary>
	/// Drops the screens destroyed by something else.
	/// </summary>
	private void Prune()
	{
		mStack.RemoveAll(screen => screen == null);
	}
	#endregion

	#region Work
	private IEnumerator WorkQueue()
	{
		mBusy = true;
		while (mQueue.Count > 0)
		{
			ScreenOp op = mQueue[0];
			mQueue.RemoveAt(0);
			Prune();
			switch (op.Kind)
			{
			case ScreenOpKind.Push:
				yield return DoPush(op);
				break;
			case ScreenOpKind.Pop:
				yield return PopDownTo(mStack.Count - 1, op.Tween);
				break;
			case ScreenOpKind.PopToType:
				int index = mStack.FindLastIndex(screen => op.ScreenType.IsInstanceOfType(screen));
				if (index < 0)
				{
					Debug.LogWarning("UIManager: no " + op.ScreenType.Name + " on the stack to pop to");
				}
				else
				{
					yield return PopDownTo(index + 1, true);
				}
				break;
			case ScreenOpKind.PopScreen:
				yield return DoClose(op.Screen);
				break;
			case ScreenOpKind.PopToBottom:
				yield return PopDownTo(1, true);
				break;
			case ScreenOpKind.PopAll:
				yield return PopDownTo(0, true);
				break;
			}
		}
		mBusy = false;
	}

	private IEnumerator DoPush(ScreenOp op)
	{
		UIScreen screen = MakeScreen(op);
		if (screen == null)
		{
			yield break;
		}

		UIScreen previous = TopScreen();
		HideTitle(false, op.ShortName);
		if (previous != null)
		{
			Call(previous.OnLostFocus);
		}
		mStack.Add(screen);

		Call(screen.Setup);
		IEnumerator routine = null;
		try
		{
			routine = screen.PushRoutine(op.Info);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		if (routine != null)
		{
			yield return StartCoroutine(routine);
		}
		if (screen != null)
		{
			Call(screen.PostPush);
			ShowTitle(op.ShortName);
			// The screen's menu scripts hear that they are shown, as from a menu panel (MenuBaseScript).
			screen.gameObject.SendMessage("MenuShowFunc", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The warmed screen of the op's name, or a new one from its prefab, active under the root.
	/// </summary>
	private UIScreen MakeScreen(ScreenOp op)
	{
		UIScreen screen;
		if (mWarmScreens.TryGetValue(op.ShortName, out screen) && screen != null)
		{
			mWarmScreens.Remove(op.ShortName);
		}
		else
		{
			UIScreen prefab = op.Prefab != null ? op.Prefab : UIPrefabs.GetPrefab<UIScreen>(op.ShortName);
			if (prefab == null)
			{
				return null;
			}
			try
			{
				screen = Instantiate(prefab, ScreenRoot, false);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}
		screen.name = op.ShortName;
		screen.m_PrefabShortName = op.ShortName;
		screen.gameObject.SetActive(true);
		return screen;
	}

	/// <summary>
	/// Pops screens from the top until count are left; the one then on top gets focus back. The
	/// top screen leaves with its outro (unless tween is false), the ones under it without.
	/// </summary>
	private IEnumerator PopDownTo(int count, bool tween)
	{
		count = Mathf.Max(count, 0);
		if (mStack.Count <= count)
		{
			yield break;
		}
		UIScreen next = count > 0 ? mStack[count - 1] : null;
		HideTitle(true, next != null ? next.m_PrefabShortName : string.Empty);
		bool first = true;
		while (mStack.Count > count)
		{
			UIScreen screen = mStack[mStack.Count - 1];
			yield return RemoveScreen(screen, tween && first);
			first = false;
			Prune();
		}
		if (next != null && TopScreen() == next)
		{
			Call(next.OnFocus);
			ShowTitle(next.m_PrefabShortName);
		}
	}

	/// <summary>
	/// Tells the front end's title bar, when there is one, that the top screen is about to change
	/// to the screen of this name.
	/// </summary>
	private static void HideTitle(bool goBackward, string nextShortName)
	{
		if (Singleton<TopMenuTitleBarController>.HasInstance)
		{
			Call(() => Singleton<TopMenuTitleBarController>.Instance.HideTitleBar(goBackward, nextShortName));
		}
	}

	/// <summary>
	/// Has the front end's title bar, when there is one, show the title of the new top screen.
	/// </summary>
	private static void ShowTitle(string shortName)
	{
		if (Singleton<TopMenuTitleBarController>.HasInstance)
		{
			Call(() => Singleton<TopMenuTitleBarController>.Instance.ShowTitleBar(shortName));
		}
	}

	private IEnumerator DoClose(UIScreen screen)
	{
		if (screen == null || screen.mRemoved)
		{
			yield break;
		}
		int index = mStack.IndexOf(screen);
		if (index >= 0)
		{
			yield return PopDownTo(index, true);
		}
		else
		{
			yield return RemoveScreen(screen, true);
		}
	}

	/// <summary>
	/// Runs the screen's PopRoutine, takes it off the stack and destroys it.
	/// </summary>
	private IEnumerator RemoveScreen(UIScreen screen, bool tween)
	{
		if (screen.mRemoved)
		{
			mStack.Remove(screen);
			yield break;
		}
		screen.mRemoved = true;
		screen.mSkipOutro = !tween;
		IEnumerator routine = null;
		try
		{
			routine = screen.PopRoutine();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		if (routine != null)
		{
			yield return StartCoroutine(routine);
		}
		mStack.Remove(screen);
		if (screen != null)
		{
			Destroy(screen.gameObject);
		}
	}

	/// <summary>
	/// Calls into a screen; what it throws is logged and the queue goes on.
	/// </summary>
	private static void Call(Action action)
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
}
