/*
 * Implements one node of a menu tree whose other nodes are looked up by MenuType through
 * BottomMenuController. Showing walks down from a menu to its current sub-menu for a given number
 * of levels. Along the way it sends MenuInitializeFunc once and MenuShowFunc, and plays show
 * tweens. At the final level it records menu history, preferring a default tab if one is set.
 * Hiding plays hide tweens and recursively hides all sub-menus and tab menus. Whether a menu
 * counts as active combines a lazily found root GameObject with a flag that show and hide calls
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Text.RegularExpressions;


public class MenuBaseScript : MonoBehaviour {
	[SerializeField]
	private MenuType Type;

	[SerializeField]
	private bool mForceHideBottomMenu = false;

	[SerializeField]
	public GameObject mRootAssigned;

	public UITweenController[] HideTweens;

	public UITweenController[] ShowTweens;

	/// <summary>
	/// When set, OnBackButton calls this instead of returning to the layer above.
	/// </summary>
	public Action	onBackButtonOverride = null;

	/// <summary>
	/// Set and cleared by the parent's AddTabMenu and RemoveTabMenu.
	/// </summary>
	private bool	mTab = false;

	// Menu State
	private bool mNeedInitialize = true;
	/// <summary>
	/// When false, Hide and HideWithCallback still send MenuHideFunc, turn off the raycaster and
	/// hide children, but play no hide tweens.
	/// </summary>
	private bool mAutoHideWhenParentHide = true;
	private bool	mActive = false;
	/// <summary>
	/// Read only by Hide and HideWithCallback, where it forces the hide branch to run even if the
	/// root is inactive or missing.
	/// </summary>
	private bool	mAlwaysPlayShowTween = false;

	private List<MenuBaseScript> mSubMenues;
	private List<MenuBaseScript> mTabMenues;

	private MenuType ParentType;
	/// <summary>
	/// The sub-menu that ShowMenuWithLayerDepth descends into; AddSubMenu sets it to the first
	/// sub-menu added.
	/// </summary>
	private MenuType CurrentMenu = global::MenuType.Main;
	/// <summary>
	/// None means no default tab; ShowTabMenu only overwrites this once it is something other than
	/// None.
	/// </summary>
	private MenuType CurrentTabMenu = global::MenuType.None;
	/// <summary>
	/// Starts at -1 and is only read or written through InheritedCount here.
	/// </summary>
	private int mShowInheritedCount = -1;

	

	/// <summary>
	/// Cached lazily by IsActive, RootGameObject, the show methods and the hide methods, through
	/// GetRootGameObject.
	/// </summary>
	private GameObject mRoot = null;
	
	#region mutators
	public MenuType MenuType { get { return Type; } }
	
	public bool ForceHideBottomMenu { get { return mForceHideBottomMenu; } }
	
	public void SetRootGameObject(GameObject _go)
	{
		mRoot = _go;
	}
	
	public bool IsTabMenu { get { return mTab; } }
	
	/// <summary>
	/// True only when the root is active in the hierarchy and the last show or hide call on this
	/// menu was a show. For example, right after Hide the root may still be active while its tween
	/// plays, yet this returns false. It also returns false when no root can be found.
	/// </summary>
	public bool IsActive
	{
		get
		{
			if( mRoot == null )
			{
				if(mRootAssigned != null)
				{
					mRoot = mRootAssigned;
				}
				else
				{
					GetRootGameObject();
				}
			}
			
			if( mRoot == null )
				return false;
			else if( mRoot.activeInHierarchy == true && mActive == false )
				return false;
			else
				return mRoot.activeInHierarchy;
		}
	}
	
	public bool AutoHide
	{
		get{ return mAutoHideWhenParentHide; }
		set{	mAutoHideWhenParentHide = value; }
	}
	
	public int InheritedCount
	{
		get{	return mShowInheritedCount; }
		set{	mShowInheritedCount = value;	}
	}

	public bool AlwaysPlayShowTween
	{
		get{	return mAlwaysPlayShowTween;	}
		set{	mAlwaysPlayShowTween = value;	}
	}

	public MenuType MenuParent { get { return ParentType; } set { ParentType = value; } }
	#endregion
	
	/// <summary>
	/// Uses the same lookup as IsActive; returns null when neither an assigned root nor a matching
	/// object exists.
	/// </summary>
	public GameObject RootGameObject
	{
		get
		{
			if( mRoot != null )
				return mRoot;

			if( mRootAssigned != null )
			{
				mRoot = mRootAssigned;
			}
			
			if( mRoot == null )
				GetRootGameObject();
			
			return mRoot;
		}
	}
	
	public MenuType GetCurrentTabMenu { get{	return CurrentTabMenu;	} }

	/// <summary>
	/// Looks only at show tweens, so a menu that is playing its hide tween reports false.
	/// </summary>
	public bool isShowing
	{
		get
		{
			if(ShowTweens != null)
			{
				for(int i = 0 ; i < ShowTweens.Length ; ++i)
				{
					if(ShowTweens[i].AnyTweenPlaying())
						return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// For the menu types not listed here that have at least one show and one hide tween, the back
	/// call is registered when the first show tween finishes and removed when the first hide tween
	/// finishes. The back button therefore only acts on such a menu between those two points. Main
	/// is marked active here without going through a show call.
	/// </summary>
	void Start()
	{
		if( Type != global::MenuType.Main && 
		    Type != global::MenuType.Home && 
		    Type != global::MenuType.Alliance_Chat_InBottomMenu && 
		    Type != global::MenuType.More && 
		    Type != global::MenuType.Roster_SS && 
		    Type != global::MenuType.Mailbox && 
		    Type != global::MenuType.PVECylinderMap && 
		    ShowTweens != null && 
		    ShowTweens.Length > 0 && 
		    HideTweens != null && 
		    HideTweens.Length > 0)
		{
			ShowTweens[0].OnFinished.Add( new EventDelegate(delegate()
			                                                {
				Singleton<BackButtonManager>.Instance.AddBackCall(OnBackButton);
			} ) );
			
			HideTweens[0].OnFinished.Add( new EventDelegate(delegate()
			                                                {
				Singleton<BackButtonManager>.Instance.RemoveBackCall(OnBackButton);
			} ) );
		}
		else if( Type == global::MenuType.Main )
		{
			mActive = true;
		}
	}
	
	/// <summary>
	/// Searches in this order: the assigned root, then the first direct child whose name ends in
	/// "_Root", then this object itself if its own name ends that way. Grandchildren are not
	/// searched. If nothing matches, mRoot stays null.
	/// </summary>
	void GetRootGameObject()
	{
		if( mRootAssigned != null )
		{
			mRoot = mRootAssigned;
			return;
		}

		for( int i = 0; i < gameObject.transform.childCount; i++ )
		{
			Transform childTransform = gameObject.transform.GetChild(i);
			
			if( childTransform != null )
			{
				GameObject child = childTransform.gameObject;
				
				if( Regex.IsMatch(child.name, @"_Root$") )
				{
					mRoot = child;
					break;	//	찾았으므로
				}
			}
		}
		
		if( mRoot == null && Regex.IsMatch(gameObject.name, @"_Root$") )
		{
			mRoot = gameObject;
		}
	}
	
	#region Submenu
	/// <summary>
	/// Returns false for a type the controller does not know, or for a menu already added. The
	/// child's AutoHide and parent type are overwritten on every successful add.
	/// </summary>
	public bool AddSubMenu(MenuType _type, bool _auto_hide = true)
	{
		MenuBaseScript menu = Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		if( menu == null ) return false;
		
		if( mSubMenues == null ) mSubMenues = new List<MenuBaseScript>();
		if( mSubMenues.Contains(menu) == true ) return false;
		
		if( mSubMenues.Count < 1 )
			CurrentMenu = _type;
		
		menu.AutoHide = _auto_hide;
		
		menu.MenuParent = this.Type;

		mSubMenues.Add(menu);
		
		if( CurrentMenu == global::MenuType.None )
			CurrentMenu = menu.Type;
		
		return true;
	}
	
	/// <summary>
	/// Leaves CurrentMenu, and the removed menu's MenuParent and AutoHide, unchanged.
	/// </summary>
	public bool RemoveSubMenu(MenuType _type)
	{
		MenuBaseScript menu = Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		
		if( menu == null ) return false;
		
		if( mSubMenues != null && mSubMenues.Contains(menu) == true )
		{
			mSubMenues.Remove(menu);
			return true;
		}
		
		return false;
	}
	#endregion
	
	#region TabMenu
	/// <summary>
	/// Unless _set_as_default_tab is true, CurrentTabMenu stays as it was; it stays None if no tab
	/// was ever made the default.
	/// </summary>
	public bool AddTabMenu(MenuType _type, bool _set_as_default_tab = false)
	{
		MenuBaseScript menu = Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		if( menu == null ) return false;
		
		if( mTabMenues == null ) mTabMenues = new List<MenuBaseScript>();
		if( mTabMenues.Contains(menu) == true ) return false;

		menu.MenuParent = Type;
		menu.mTab = true;
		
		mTabMenues.Add(menu);
		
		if( _set_as_default_tab == true )
			CurrentTabMenu = menu.Type;
		
		return true;
	}
	
	public bool RemoveTabMenu(MenuType _type)
	{
		MenuBaseScript menu = Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		
		if( menu == null ) return false;
		
		if( mTabMenues != null && mTabMenues.Contains(menu) == true )
		{
			menu.mTab = false;
			mTabMenues.Remove(menu);
			return true;
		}
		
		return false;
	}
	#endregion
	
	/// <summary>
	/// _depth is the number of sub-menu levels still to descend. For example, depth 2 on A shows A,
	/// then A's current sub-menu B at depth 1, then B's current sub-menu C at depth 0. Only C then
	/// records history. A negative depth shows nothing, but it still enables the raycaster and
	/// marks the menu active.
	/// </summary>
	public void ShowMenuWithLayerDepth(int _depth)
	{
		EnableRaycaster(true);
		
		mActive = true;

		if( mRoot == null )
			GetRootGameObject();

		if( mNeedInitialize )
		{
			// Runs before the first MenuShowFunc, so receivers can set up once before any show.
			gameObject.SendMessage("MenuInitializeFunc", null, SendMessageOptions.DontRequireReceiver);
			mNeedInitialize = false;
		}

		bool root_active = false;
		if( mRoot != null && mRoot.activeInHierarchy == true )
			root_active = true;

		if( Type == global::MenuType.Main && _depth == 0 )
		{
			Singleton<BottomMenuController>.Instance.ShowBottomMenuButtons();
		}

		// Tweens and show messages are skipped when the root is already active, so re-showing a
		// visible menu does not replay them.
		if( _depth >= 0 && root_active == false )
		{
			if( ShowTweens != null )
			{
				foreach( UITweenController tween in ShowTweens )
				{
					if( tween != null )
						tween.Play();
				}

				// The menu joins the controller's active list only when the ShowTweens array has
				// at least one entry.
				if( ShowTweens.Length > 0 )
					Singleton<BottomMenuController>.Instance.AddMenuToActiveMenuList(this);
			}
			
			gameObject.SendMessage("MenuShowFunc", null, SendMessageOptions.DontRequireReceiver);
			
			// SendMessage reaches only components on the target GameObject, so each direct child
			// is messaged separately.
			foreach(Transform child in gameObject.transform)
			{
				child.gameObject.SendMessage("MenuShowFunc", null, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		if( _depth > 0 && mSubMenues != null )
		{
			foreach( MenuBaseScript menu in mSubMenues )
			{
				if( menu != null && menu.Type == CurrentMenu )
					menu.ShowMenuWithLayerDepth(_depth - 1);
			}
		}
		
		if( _depth == 0 )
		{
			bool set_to_current_menu = true;

			// When a default tab resolves to a menu, that tab is shown and goes into history in
			// place of this menu.
			if( mTabMenues != null && CurrentTabMenu != global::MenuType.None )
			{
				MenuBaseScript menu = Singleton<BottomMenuController>.Instance.GetMenuBase(CurrentTabMenu);
				
				if( menu != null )
				{
					menu.ShowTabMenu();
					Singleton<BottomMenuController>.Instance.SetMenuHistory(menu, false);
					set_to_current_menu = false;
				}
			}
			
			if( set_to_current_menu )
			{
				Singleton<BottomMenuController>.Instance.SetMenuHistory(this, false);
			}
			
			if( ForceHideBottomMenu )
				Singleton<BottomMenuController>.Instance.HideMenuIfShowing();
		}
	}
	
	public void SetMenuHistory(string _type)
	{
		MenuType type = global::MenuType.None;
		
		try
		{
			// Enum.Parse is case-sensitive and throws on unknown or empty names; any such failure
			// makes this method do nothing.
			type = (MenuType)MenuType.Parse(typeof(MenuType), _type);
		}
		catch
		{
			return;
		}
		
		Singleton<BottomMenuController>.Instance.SetMenuHistory(type);
	}
	
	/// <summary>
	/// Returns early if already active. Otherwise it hides every other active tab of the same
	/// parent and updates the parent's current tab, but only if the parent already had one. It then
	/// shows itself at depth 0, which records the history.
	/// </summary>
	public void ShowTabMenu()
	{
		if( IsActive )
			return;
		
		EnableRaycaster(true);
		
		MenuBaseScript parent = Singleton<BottomMenuController>.Instance.GetMenuBase(MenuParent);
		
		if( parent != null && parent.mTabMenues != null )
		{
			foreach( MenuBaseScript menu in parent.mTabMenues )
			{
				if( MenuType != menu.MenuType )
				{
					if( menu.IsActive )
						menu.Hide();
				}
			}
			
			if( parent.CurrentTabMenu != global::MenuType.None )
				parent.CurrentTabMenu = MenuType;
		}
		
		ShowMenuWithLayerDepth(0);
	}
	
	/// <summary>
	/// Plays the tweens only; it changes no active state and sends no messages.
	/// </summary>
	public void ForceShow()
	{
		if(ShowTweens != null)
		{
			foreach( UITweenController tween in ShowTweens )
			{
				if( tween != null )
					tween.Play();
			}
		}
	}
	
	/// <summary>
	/// Plays hide tweens only; it does not clear the active flag or touch children.
	/// </summary>
	public void ForceHide()
	{
		if(HideTweens != null)
		{
			foreach( UITweenController tween in HideTweens )
			{
				if( tween != null )
					tween.Play();
			}
		}
	}
	
	/// <summary>
	/// Unlike ShowMenuWithLayerDepth, plays show tweens even when the root is already active. It
	/// does not enable the raycaster, message children, join the active list or check tabs. At
	/// depth 0 it always records this menu in history.
	/// </summary>
	public void ShowMenuWithLayerDepthForceTween(int _depth)
	{
		mActive = true;
		
		if( mRoot == null )
			GetRootGameObject();
		
		if( mNeedInitialize )
		{
			gameObject.SendMessage("MenuInitializeFunc", null, SendMessageOptions.DontRequireReceiver);
			mNeedInitialize = false;
		}
		
		if( Type == global::MenuType.Main && _depth == 0 )
		{
			Singleton<BottomMenuController>.Instance.ShowBottomMenuButtons();
		}
		
		if( _depth >= 0 )
		{
			if( ShowTweens != null )
			{
				foreach( UITweenController tween in ShowTweens )
				{
					if( tween != null )
						tween.Play();
				}
			}
			
			gameObject.SendMessage("MenuShowFunc", null, SendMessageOptions.DontRequireReceiver);
		}
		
		if( _depth > 0 && mSubMenues != null )
		{
			foreach( MenuBaseScript menu in mSubMenues )
			{
				if( menu != null && menu.Type == CurrentMenu )
					menu.ShowMenuWithLayerDepthForceTween(_depth - 1);
			}
		}
		
		if( _depth == 0 )
		{
			Singleton<BottomMenuController>.Instance.SetMenuHistory(this, false);
			if( ForceHideBottomMenu )
				Singleton<BottomMenuController>.Instance.HideMenuIfShowing();
		}
	}
	
	/// <summary>
	/// Hides sub-menus and tabs but leaves this menu's own state and tweens untouched.
	/// </summary>
	public void HideChildren()
	{
		if( mSubMenues != null )
		{
			foreach( MenuBaseScript menu in mSubMenues )
			{
				if( menu != null )
					menu.Hide();
			}
		}
		
		if( mTabMenues != null )
		{
			foreach( MenuBaseScript menu in mTabMenues )
			{
				if( menu != null )
					menu.Hide();
			}
		}
		
	}
	
	public void Hide()
	{
		// Cleared first so IsActive reports false for the whole hide tween.
		mActive = false;
		
		if( mRoot == null )
			GetRootGameObject();

		bool root_active = true;

		if( mRoot == null )
		{
			root_active = false;
		}
		else
		if( mRoot.activeInHierarchy == false )
		{
			root_active = false;
		}

		if( AlwaysPlayShowTween == true )
			root_active = true;

		if( root_active == true )
		{
			gameObject.SendMessage("MenuHideFunc", null, SendMessageOptions.DontRequireReceiver);

			if(mAutoHideWhenParentHide && HideTweens != null)
			{
				foreach( UITweenController tween in HideTweens )
				{
					if( tween != null )
						tween.Play();
				}
			}
			
			EnableRaycaster(false);
		}

		// Children are hidden even when this menu's own hide branch was skipped.
		if( mSubMenues != null )
		{
			foreach( MenuBaseScript menu in mSubMenues )
			{
				if( menu != null )
					menu.Hide();
			}
		}

		if( mTabMenues != null )
		{
			foreach( MenuBaseScript menu in mTabMenues )
			{
				if( menu != null )
					menu.Hide();
			}
		}
	}

	/// <summary>
	/// The callback is attached to the hide tween only when AutoHide is on and there is exactly one
	/// hide tween. With zero, or two or more, hide tweens none is played here, and the callback
	/// runs at the end, after the children are hidden.
	/// </summary>
	public void HideWithCallback( EventDelegate.Callback callback )
	{
		bool have_callback_tweener = false;

		mActive = false;
		if( mRoot == null )
			GetRootGameObject();
		
		bool root_active = true;

		if( mRoot == null )
		{
			root_active = false;
		}
		else
		if( mRoot.activeInHierarchy == false )
		{
			root_active = false;
		}

		if( AlwaysPlayShowTween == true )
			root_active = true;
		
		if( root_active == true )
		{
			gameObject.SendMessage("MenuHideFunc", null, SendMessageOptions.DontRequireReceiver);

			if( mAutoHideWhenParentHide && HideTweens != null && HideTweens.Length == 1 )
			{
				HideTweens[0].PlayWithCallback(callback, true);
				have_callback_tweener = true;
			}
			
			EnableRaycaster(false);
		}
		
		if( mSubMenues != null )
		{
			foreach( MenuBaseScript menu in mSubMenues )
			{
				if( menu != null )
					menu.Hide();
			}
		}
		
		if( mTabMenues != null )
		{
			foreach( MenuBaseScript menu in mTabMenues )
			{
				if( menu != null )
					menu.Hide();
			}
		}

		//	Invoke 를 기다린게 아니라면 , 바로 callback 을 호출 시킨다
		if( have_callback_tweener == false && callback != null )
			callback();
	}

	public void ShowSingleMenuAndHideCurrentMenu( string _type )
	{
		Singleton<BottomMenuController>.Instance.ShowSingleMenu( _type, true, false );
	}

	/// <summary>
	/// After the controller call, re-enables this menu's own raycaster so its UI keeps receiving
	/// pointer input.
	/// </summary>
	public void ShowSingleMenuOverlapOnExistingMenu( string _type )
	{
		Singleton<BottomMenuController>.Instance.ShowSingleMenu( _type, false, false );
		EnableRaycaster(true);
	}

	/// <summary>
	/// Does nothing when this GameObject has no GraphicRaycaster.
	/// </summary>
	public void EnableRaycaster(bool show)
	{
		GraphicRaycaster gr = GetComponent<GraphicRaycaster>();
		if (gr != null)
			gr.enabled = show;
	}

	public void BackToAboveLayerMenu()
	{
		Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();
	}

	public void BackToPreviousMenu()
	{
		Singleton<BottomMenuController>.Instance.BackToPreviousMenu();
	}

	/// <summary>
	/// Registered with BackButtonManager from the first show tween's finish handler set up in
	/// Start.
	/// </summary>
	private void OnBackButton()
	{
		if( onBackButtonOverride != null )
		{
			onBackButtonOverride();
		}
		else
		{
			Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();	
		}
	}

	public void ShowSingleTabMenu(string _type)
	{
		Singleton<BottomMenuController>.Instance.ShowTabMenu(_type);
	}
	
	public void ShowIndependentMenu(string _type)
	{
		Singleton<BottomMenuController>.Instance.ShowIndependentMenu(_type);
	}

	/// <summary>
	/// Unlike isShowing, also counts hide tweens.
	/// </summary>
	public bool CheckMenuTweenActivity() {
		foreach(UITweenController tween in ShowTweens) {
			if(tween.AnyTweenPlaying()) {
				return true;
			}
		}

		foreach(UITweenController tween in HideTweens) {
			if(tween.AnyTweenPlaying()) {
				return true;
			}
		}
		return false;
	}

	public void OnClickButton(string _type)
	{
		Singleton<BottomMenuController>.Instance.OnClickButton(_type);	
	}
}
