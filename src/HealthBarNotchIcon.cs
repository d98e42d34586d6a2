/*
 * Drives a loot icon on a health bar notch through three display states: hidden, icon, and icon
 * with max text. Init acts only when the state changes, playing a show tween and sound, or
 * launching a flying effect through BattleHudController instead. busyCounter counts tweens still
 * running, which IsBusy reports.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBarNotchIcon : MonoBehaviour
{
	public Image iconImage;
	public Image connectorImage;
	public Text maxText;

	public UITweenController showTween;
	public UITweenController showMaxedTween;

	public AudioClip LootIconSound;

	public PlayerState owner { get; set; }
	private int busyCounter = 0;
	private bool launchedFX = false;

	/// <summary>
	/// Starts at -1 so the first Init always applies its state.
	/// </summary>
	private int shown = -1;
	public void Init(bool iconVisible, bool greyIcon, bool maxVisible, bool launchFX, PlayerState _owner, bool hideConnector = false)
	{
		owner = _owner;
		// For example, iconVisible with greyIcon gives 2, iconVisible alone gives 1, and no
		// iconVisible gives 0.
		int show = iconVisible && (maxVisible || greyIcon) ? 2 : (iconVisible ? 1 : 0);
		if (shown != show)
		{
			shown = show;
			switch (shown)
			{
			case 0:
				if (iconImage != null)
				{
					iconImage.enabled = false;
                }
				if (maxText != null)
				{
					maxText.enabled = false;
				}
				if (connectorImage != null)
				{
					connectorImage.gameObject.SetActive(!hideConnector);
				}
                break;
            case 1:
				// With launchFX the icon is not enabled here, yet the state is still recorded as
				// 1; the effect launches at most once per component because launchedFX is never
				// reset.
				if (launchFX)
				{
					if (!launchedFX)
					{
						launchedFX = true;
						int idx = BattleHudController.Instance.GetNextHealthCountdownLootIconIndex();
						// A negative index means no loot icon slot is free, so nothing is counted
						// or launched.
						if (idx >= 0)
						{
							BattleHudController.Instance.IncrementHealthCountdownLootIconCount();
							BattleHudController.Instance.LaunchFXForLootIcon(this.transform.parent, idx, owner);
						}
					}
					break;
				}
				else
				{
					if (iconImage != null)
					{
						iconImage.enabled = true;
					}
					if (maxText != null)
					{
						maxText.enabled = false;
					}
					if (showTween != null)
					{
						// Balanced by TweenDoneCallback when the tween ends.
						++busyCounter;
						showTween.PlayWithCallback(TweenDoneCallback);
						LORNETIASoundPlayer.Instance.PlayOneShot(LootIconSound);
					}
					break;
				}
			case 2:
				if (launchFX)
				{
					break;
                }
				else { 
				if (iconImage != null)
					{
						iconImage.enabled = true;
					}
					if (maxText != null)
					{
						maxText.enabled = true;
					}
					if (showMaxedTween != null)
					{
						++busyCounter;
						showMaxedTween.PlayWithCallback(TweenDoneCallback);
					}
					break;
				}
			}
		}
	}

	private void TweenDoneCallback()
	{
		--busyCounter;
	}

	public bool IsBusy()
	{
		return busyCounter > 0;
	}

	public Transform GetLootGemTransform()
	{
		return iconImage != null ? iconImage.transform : transform;
	}

	public bool IsVisible()
	{
		return iconImage != null && iconImage.enabled && (maxText == null || !maxText.enabled);
	}

	public void Hide()
	{
		// Moves to state 0 and shows the connector, since hideConnector defaults to false.
		this.Init(false, false, false, false, owner);
	}

	public void LaunchAddFX()
	{
		this.transform.InstantiateAsChild(BattleHudController.Instance.FlyAddPrefab);
	}
}
