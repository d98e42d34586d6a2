/*
 * Builds and runs the map sidebar of link buttons. On push it asks SidebarLinkDataManager for the
 * active map links and instantiates one hidden button per link under SidebarLinkParent. It wires
 * each button either to an offer modal or to its URI, and starts staggered sparkle coroutines for
 * the first sidebarLinkMaxCount buttons. Every frame UpdateSidebarLinks treats the first
 * sidebarLinkMaxCount list entries as the visible slots. It shows hidden buttons whose advert
 * timer is still running, and hides expired ones, moving them to the end of the list so the
 * remaining links take turns. The static ShowSidebar plays the intro or outro tween on an existing
 * instance, or queues the screen when asked to create it.
 */
using System;
using EnhancedUI.EnhancedScroller;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PVESidebarController : UIScreen
{
	public const string prefabName = "frontEnd_pve_sidebar";
	
	public SidebarLinkButton sidebarLinkButton;
	public GameObject sidebarLinkButtonPrefab;
	
	private List<SidebarLinkButton> sidebarLinkList;
	public GameObject SidebarLinkParent;
	public GameObject SidebarOffset;
	public GameObject isOffsetDetermined;
	
	public int sidebarLinkMaxCount = 3;
	public float sidebarSparkleDelay = 0.5f;
	
	private int rewardAmount = 0;
	
	public override void Setup()
	{
		// Only the single template button is hidden here; sidebarLinkButton itself must be
		// assigned, since it is dereferenced before the null check.
		if (sidebarLinkButton.ButtonParent != null)
		{
			sidebarLinkButton.ButtonParent.SetActive(false);
		}
	}
	
	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		this.LoadSidebarLinkButtons();
		PreventTweens = true; //to lock sidebar tween;

		// The offset is applied before the base push runs, so the sidebar already sits at its
		// final position when the screen appears.
		UpdateOffset();
		return base.PushRoutine(info);
	}
	
	public override IEnumerator PopRoutine()
	{
		PreventTweens = false; //to unlock sidebar tween;
		
		return base.PopRoutine();
	}
	
	public void Update()
	{
		this.UpdateSidebarLinks();
	}
	
	void LoadSidebarLinkButtons()
	{
		List<SidebarLinkData> sidebarLinks = new List<SidebarLinkData>();
		if (SidebarLinkDataManager.Instance != null)
		{
			// If the manager returns no links, or the prefab or parent is unassigned, any buttons
			// from an earlier push are kept as they are.
			sidebarLinks = SidebarLinkDataManager.Instance.GetActiveLinks(SidebarLinkLocation.Map, SidebarLinkType.All);
			
			if (sidebarLinks.Count > 0 && this.sidebarLinkButtonPrefab != null && this.SidebarLinkParent != null)
			{
				// Destroys the buttons from an earlier push so that pushing the screen again does
				// not stack duplicate buttons under the parent.
				if (this.sidebarLinkList != null)
				{
					foreach (SidebarLinkButton sidebarLink in this.sidebarLinkList)
					{
						UnityEngine.Object.Destroy(sidebarLink.ButtonParent);
					}
					this.sidebarLinkList.Clear();
				}
				
				this.sidebarLinkList = new List<SidebarLinkButton>();
				for (int i = 0; i < sidebarLinks.Count; i++)
				{
					SidebarLinkButton newSidebarLinkButton = new SidebarLinkButton();
					// The button object comes from the SidebarLinkBtn of the
					// SidebarLinkButtonScript on the freshly instantiated prefab.
					newSidebarLinkButton = this.SidebarLinkParent.gameObject.InstantiateAsChild(this.sidebarLinkButtonPrefab).GetComponent<SidebarLinkButtonScript>().SidebarLinkBtn;
					if (newSidebarLinkButton != null)
					{
						newSidebarLinkButton.Populate(sidebarLinks[i], SidebarLinkLocation.Map);
						
						if(sidebarLinks[i].Type == SidebarLinkType.Offer && !string.IsNullOrEmpty(sidebarLinks[i].OfferId))
						{
							// For offers, instead of opening the Uri, we need to possibly get a new uri from the
							// backend when requested, so let's hook that up
							newSidebarLinkButton.button.onClick.AddListener(() =>
							{
								// The lambda captures the loop-local button, so each listener
								// reads its own offer ID, and it does so at click time rather than
								// when the button is built.
								Singleton<StoreMain>.Instance.OpenOfferModal(newSidebarLinkButton.GetOfferID());				
							});
						}
						else
						{
							// This is a normal link, so just open the Uri
							newSidebarLinkButton.button.onClick.AddListener(newSidebarLinkButton.OpenUriLink);
						}
						
						newSidebarLinkButton.ResetAdvertTimer();
						// Buttons start inactive; UpdateSidebarLinks later reveals them with their
						// show tween.
						newSidebarLinkButton.ButtonParent.SetActive(false);
						this.sidebarLinkList.Add(newSidebarLinkButton);
					}
				}
				
				for (int i = 0; i < this.sidebarLinkList.Count && i < this.sidebarLinkMaxCount; i++)
				{
					// Sparkle delays grow linearly. With the default 0.5 the first three buttons
					// sparkle at 0.5, 1.0 and 1.5 seconds; buttons past sidebarLinkMaxCount get no
					// sparkle.
					StartCoroutine(this.sidebarLinkList[i].ActivateSparkleWithDelay((this.sidebarSparkleDelay + ((float)i * this.sidebarSparkleDelay))));
				}
			}
		}
	}
	
	void UpdateSidebarLinks()
	{
		if (this.sidebarLinkList != null && this.sidebarLinkList.Count > 0)
		{
			for (int i = 0; i < this.sidebarLinkList.Count && i < this.sidebarLinkMaxCount; i++)
			{
				// A hidden button in a visible slot is shown only while its advert timer is still
				// running and no show tween is already playing, so the tween is not restarted
				// every frame.
				if (!this.sidebarLinkList[i].ButtonParent.activeInHierarchy && !this.sidebarLinkList[i].advertTimerExpired)
				{
					SidebarLinkButton linkButton = this.sidebarLinkList[i];
					if (linkButton != null && !linkButton.ShowButtonTween.AnyTweenPlaying())
					{
						this.sidebarLinkList[i].DoShowTween();
					}
				}
				else if (this.sidebarLinkList[i].advertTimerExpired && this.sidebarLinkList.Count > this.sidebarLinkMaxCount)
				{
					SidebarLinkButton linkButton = this.sidebarLinkList[i];
					
					if (linkButton != null && !linkButton.HideButtonTween.AnyTweenPlaying())
					{
						// Clearing first keeps finish handlers from piling up each time the hide
						// tween is started again.
						linkButton.HideButtonTween.OnFinished.Clear();
						linkButton.HideButtonTween.OnFinished.Add(new EventDelegate(() => { linkButton.ButtonParent.SetActive(false); }));
						linkButton.HideButtonTween.OnFinished.Add(new EventDelegate(() => { linkButton.ResetAdvertTimer(); }));
						// The remove-then-add moves the button to the end of the list. With
						// [A,B,C,D] and a maximum of 3, an expired A becomes [B,C,D,A], and D then
						// falls into a visible slot on the next frame.
						linkButton.HideButtonTween.OnFinished.Add(new EventDelegate(() => { this.sidebarLinkList.Remove(linkButton); }));
						linkButton.HideButtonTween.OnFinished.Add(new EventDelegate(() => { this.sidebarLinkList.Add(linkButton); }));
						linkButton.HideButtonTween.Play();
					}
				}
			}
			
			// This pass covers every active button, including one past the slot limit whose hide
			// tween is still playing.
			foreach (SidebarLinkButton linkButton in this.sidebarLinkList)
			{
				if (linkButton != null && linkButton.ButtonParent.activeInHierarchy)
				{
					linkButton.Update();
					
					if (!linkButton.isDataSet)
					{
						this.sidebarLinkList.Remove(linkButton);
						UnityEngine.Object.Destroy(linkButton.ButtonParent);
						// Breaking is needed because the list was modified while it is being
						// enumerated; as a result, at most one data-less button is removed per
						// frame.
						break;
					}
				}
			}
		}
	}
	
	#region hack for changing sidebarlink position
	public void UpdateOffset()
	{
		// The sidebar is moved down 28 units only while a FightClubController screen is present.
		FightClubController fc = UIManager.Instance.TryGetScreen<FightClubController>();
		
		if (fc == null)
		{
		    SidebarOffset.transform.localPosition = Vector3.zero;
		}
		else
		{
		    SidebarOffset.transform.localPosition = new Vector3(0f, -28f, 0f);
		}
	}
	#endregion
	
	public void OnClickSidebarLink()
	{
		this.sidebarLinkButton.OpenUriLink();
		// Stores the amount that OnPopupClose later passes on; it is not reset here, so later
		// closes report 1 again.
		this.rewardAmount = 1;
	}
	
	public void ResetLinkData()
	{
		if (sidebarLinkButton != null)
		{
			sidebarLinkButton.ForceDataReset();
		}
	}
	
	/// <summary>
	/// When no sidebar exists, only a call with both show and createIfNeeded queues a new one; a
	/// hide request then does nothing. With an instance, the intro or outro tween plays if it is
	/// assigned.
	/// </summary>
	public static void ShowSidebar(bool show, bool createIfNeeded = false)
	{
		PVESidebarController sb = UIManager.Instance.TryGetScreen<PVESidebarController>();
		if (sb == null)
		{
			if(show && createIfNeeded)
			{
				// IF THIS SHOWS UP IN STACK FOR FRONTEND_HOME,
				// THEN WE MADE A MISTAKE SOMEWHERE
				UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>(prefabName), null);
			}
		}
		else
		{
			if(show)
			{
				if(sb.IntroTween)
				{
					sb.IntroTween.Play();
				}
			}
			else
			{
				if(sb.OutroTween)
				{
					sb.OutroTween.Play();
				}
			}
		}
	}

    public void OnPopupClose()
	{
		if (BottomMenuController.Instance != null)
		{
			// rewardAmount is 0 unless OnClickSidebarLink has run on this instance.
			BottomMenuController.Instance.CreateMapExpPresentation(0f, this.rewardAmount, MapExperienceController.RewardType.HardCurrency);
		}
	}
}
