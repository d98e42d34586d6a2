using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Card of one move (ability): its gem frame, icon, name and level, with selected, equipped,
/// locked, upgrade-ready and max-level marks. Set CardType and Wrestler before Populate. A click
/// calls the callback set with SetOnClickCallback, except on DisplayOnly cards; pointer enter and
/// exit call their callbacks (used while dragging moves onto slots).
/// </summary>
public class MoveTileScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public delegate void TileDelegate(MoveTileScript tile);

	public MoveCardType CardType = MoveCardType.DisplayOnly;

	/// <summary>
	/// The wrestler whose move this is.
	/// </summary>
	public WrestlerItem Wrestler;

	public Image MoveImage;
	public Image AbilityIcon;
	public Text NameText;
	public GameObject EmptyGroup;
	public GameObject LevelGroup;
	public Text LevelText;
	public GameObject LevelMaxGroup;
	public GameObject UpgradeReadyGroup;
	public GameObject LockedGroup;
	public GameObject Highlight;
	public GameObject EquipMark;
	public UITweenController LevelUpTween;
	public GameObject LevelUpVfx;

	public TileDelegate OnPointerEnterCallback;
	public TileDelegate OnPointerExitCallback;

	private TileDelegate mOnClick;
	private bool mSelected;

	/// <summary>
	/// The move shown; null for an empty slot.
	/// </summary>
	public AbilityItem AItem { get; private set; }

	/// <summary>
	/// The equip slot the card stands for; -1 when it stands for none.
	/// </summary>
	public int Slot { get; private set; }

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	/// <summary>
	/// Shows a move card's frame (its gem colour), icon and name on the parts given, where present.
	/// </summary>
	public static void ShowMoveCard(Image moveImage, Image abilityIcon, Text nameText, AbilityData move)
	{
		if (moveImage != null)
		{
			moveImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetMoveCardFameSprite(move.CType);
		}
		if (abilityIcon != null && !string.IsNullOrEmpty(move.MoveCardIconTexture))
		{
			abilityIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(move.MoveCardIconTexture, typeof(Sprite)) as Sprite;
		}
		if (nameText != null)
		{
			nameText.text = move.Name;
		}
	}

	/// <summary>
	/// Shows the move (null for an empty slot) for the equip slot given (-1 for none).
	/// </summary>
	public void Populate(AbilityItem ability, int slot = -1)
	{
		AItem = ability;
		Slot = slot;
		bool hasMove = ability != null && ability.Form != null;
		if (EmptyGroup != null)
		{
			EmptyGroup.SetActive(!hasMove);
		}
		if (AbilityIcon != null)
		{
			AbilityIcon.gameObject.SetActive(hasMove);
		}
		if (hasMove)
		{
			ShowMoveCard(MoveImage, AbilityIcon, NameText, ability.Form);
			ShowLevel(true, ability.AbilityLevel);
		}
		else
		{
			if (NameText != null)
			{
				NameText.text = string.Empty;
			}
			ShowLevel(false, 0);
			ShowLevelMax(false);
			ShowUpgradeReady(false);
		}
		SetLockedGroup(false);
		if (LevelUpVfx != null)
		{
			LevelUpVfx.SetActive(false);
		}
		RefreshOverlay();
	}

	/// <summary>
	/// Shows the selected highlight, and on Equip cards whether the move is in the wrestler's
	/// equipped set.
	/// </summary>
	public void RefreshOverlay()
	{
		if (Highlight != null)
		{
			Highlight.SetActive(mSelected);
		}
		if (EquipMark != null)
		{
			EquipMark.SetActive(CardType == MoveCardType.Equip && IsEquiped());
		}
	}

	public void SetSelectedStatus(bool selected)
	{
		mSelected = selected;
		RefreshOverlay();
	}

	/// <summary>
	/// Holds a single listener; each call replaces the previous one.
	/// </summary>
	public void SetOnClickCallback(TileDelegate callback)
	{
		mOnClick = callback;
	}

	public void OnClick()
	{
		if (CardType == MoveCardType.DisplayOnly)
		{
			return;
		}
		if (mOnClick != null)
		{
			mOnClick(this);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (OnPointerEnterCallback != null)
		{
			OnPointerEnterCallback(this);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (OnPointerExitCallback != null)
		{
			OnPointerExitCallback(this);
		}
	}

	public void ShowUpgradeReady(bool show)
	{
		if (UpgradeReadyGroup != null)
		{
			UpgradeReadyGroup.SetActive(show);
		}
	}

	public void ShowLevelMax(bool show)
	{
		if (LevelMaxGroup != null)
		{
			LevelMaxGroup.SetActive(show);
		}
	}

	public void SetLockedGroup(bool locked)
	{
		if (LockedGroup != null)
		{
			LockedGroup.SetActive(locked);
		}
	}

	/// <summary>
	/// Shows "Lv" and the level, or hides the level.
	/// </summary>
	public void ShowLevel(bool show, int level)
	{
		if (LevelGroup != null)
		{
			LevelGroup.SetActive(show);
		}
		if (LevelText != null)
		{
			LevelText.text = LORNETIALocalization.Get("!!LV") + level.ToString();
		}
	}

	/// <summary>
	/// Shows the new level with the level-up effect; at the level cap the max mark shows too.
	/// </summary>
	public void StartLevelupVfx(int level, bool maxlevel)
	{
		ShowLevel(true, level);
		ShowLevelMax(maxlevel);
		if (LevelUpVfx != null)
		{
			LevelUpVfx.SetActive(false);
			LevelUpVfx.SetActive(true);
		}
		if (LevelUpTween != null)
		{
			LevelUpTween.Play();
		}
	}

	private bool IsEquiped()
	{
		if (AItem == null || AItem.Form == null || Wrestler == null || Wrestler.AbilitySet == null)
		{
			return false;
		}
		foreach (AbilityItem equiped in Wrestler.AbilitySet)
		{
			if (equiped != null && equiped.Form != null && equiped.Form.ID == AItem.Form.ID)
			{
				return true;
			}
		}
		return false;
	}
}
