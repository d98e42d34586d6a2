using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of tabs over their panels, one panel open at a time. A tab's panel is set in place or made
/// on first opening from its ScreenPrefabName (UIPrefabs) under PanelParent. Opening a tab shows its
/// panel and Selected mark and plays its show tween; the UITabScreen on the panel, if any, gets
/// Setup the first time, Populate each time (with the screen info of the IUITabController above the
/// manager, which may also refuse a change) and OnIntroFinished when the tween has finished.
/// Closing a tab calls Cleanup and plays the hide tween before the panel is deactivated. Nothing
/// opens before the manager has started (been active once); the tab set by SetDefaultOnTab opens
/// then.
/// </summary>
public class UITabManager : MonoBehaviour
{
	[Serializable]
	public class Tab
	{
		/// <summary>
		/// Opens the tab when clicked.
		/// </summary>
		public Button Button;

		/// <summary>
		/// Shown while the tab is open.
		/// </summary>
		public GameObject Selected;

		public GameObject Panel;
		public string ScreenPrefabName;
		public TabTweens Tweens;

		/// <summary>
		/// The name the tab controller knows the tab by.
		/// </summary>
		public string Key
		{
			get
			{
				if (!string.IsNullOrEmpty(ScreenPrefabName))
				{
					return ScreenPrefabName;
				}
				return Panel != null ? Panel.name : string.Empty;
			}
		}
	}

	[SerializeField]
	private Tab[] m_Tabs;

	/// <summary>
	/// Where panels made from a prefab go; this object when left empty.
	/// </summary>
	[SerializeField]
	private Transform m_PanelParent;

	[SerializeField]
	private int m_DefaultTab;

	private int mCurrent = -1;
	private bool mStarted;
	private IUITabController mController;
	private bool[] mSetupDone;

	private void Start()
	{
		mStarted = true;
		mController = GetComponentInParent<IUITabController>();
		if (m_Tabs == null)
		{
			m_Tabs = new Tab[0];
		}
		mSetupDone = new bool[m_Tabs.Length];
		for (int i = 0; i < m_Tabs.Length; i++)
		{
			Tab tab = m_Tabs[i];
			if (tab == null)
			{
				continue;
			}
			if (tab.Button != null)
			{
				int index = i;
				tab.Button.onClick.AddListener(delegate { OnClickTab(index); });
			}
			SetTabShown(tab, false);
		}
		OnClickTab(m_DefaultTab);
	}

	/// <summary>
	/// Opens the tab of this index and closes the open one; does nothing before the manager has
	/// started, for the tab already open, or when the tab controller refuses.
	/// </summary>
	public void OnClickTab(int index)
	{
		if (!mStarted || index < 0 || index >= m_Tabs.Length || m_Tabs[index] == null || index == mCurrent)
		{
			return;
		}
		if (mController != null)
		{
			if (mCurrent >= 0 && !mController.CanTabBeClosed(m_Tabs[mCurrent].Key))
			{
				return;
			}
			if (!mController.CanTabBeOpened(m_Tabs[index].Key))
			{
				return;
			}
			mController.OnTabChangeStart();
		}
		int previous = mCurrent;
		mCurrent = index;
		if (previous >= 0)
		{
			CloseTab(m_Tabs[previous]);
		}
		OpenTab(index);
		if (mController != null)
		{
			mController.OnTabChanged();
		}
	}

	/// <summary>
	/// The tab that opens when the manager starts.
	/// </summary>
	public void SetDefaultOnTab(int index)
	{
		m_DefaultTab = index;
	}

	private void OpenTab(int index)
	{
		Tab tab = m_Tabs[index];
		if (tab.Panel == null && !string.IsNullOrEmpty(tab.ScreenPrefabName))
		{
			GameObject prefab = UIPrefabs.GetPrefab<GameObject>(tab.ScreenPrefabName);
			if (prefab != null)
			{
				tab.Panel = (m_PanelParent != null ? m_PanelParent : transform).InstantiateAsChild(prefab);
				tab.Panel.name = tab.ScreenPrefabName;
			}
		}
		SetTabShown(tab, true);

		UITabScreen screen = tab.Panel != null ? tab.Panel.GetComponent<UITabScreen>() : null;
		if (screen != null)
		{
			if (!mSetupDone[index])
			{
				mSetupDone[index] = true;
				screen.Setup();
			}
			UIScreen.ScreenInfo info = mController != null ? mController.GetScreenInfo(tab.Key) : null;
			if (info != null)
			{
				screen.Populate(info);
			}
		}

		UITweenController show = tab.Tweens != null ? tab.Tweens.ShowTween : null;
		if (show != null)
		{
			show.PlayWithCallback(delegate
			{
				if (screen != null && mCurrent == index)
				{
					screen.OnIntroFinished();
				}
			});
		}
		else if (screen != null)
		{
			screen.OnIntroFinished();
		}
	}

	private void CloseTab(Tab tab)
	{
		if (tab.Selected != null)
		{
			tab.Selected.SetActive(false);
		}
		UITabScreen screen = tab.Panel != null ? tab.Panel.GetComponent<UITabScreen>() : null;
		if (screen != null)
		{
			screen.Cleanup();
		}

		UITweenController hide = tab.Tweens != null ? tab.Tweens.HideTween : null;
		if (hide != null && tab.Panel != null && tab.Panel.activeInHierarchy)
		{
			hide.PlayWithCallback(delegate
			{
				// The tab may have been opened again while it was hiding.
				if (mCurrent < 0 || m_Tabs[mCurrent] != tab)
				{
					SetTabShown(tab, false);
				}
			});
		}
		else
		{
			SetTabShown(tab, false);
		}
	}

	private static void SetTabShown(Tab tab, bool shown)
	{
		if (tab.Panel != null)
		{
			tab.Panel.SetActive(shown);
		}
		if (tab.Selected != null)
		{
			tab.Selected.SetActive(shown);
		}
	}
}
