using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sort menu a list opens from its sort button: one tile (the TilePrefabName prefab) for each
/// sort option of the list's category, the chosen one marked. Picking an option keeps it as the
/// category's order (picking the chosen one again turns the order round), closes the menu and
/// calls the list back to sort itself again. The choice is kept in PlayerPrefs, for the inventory
/// sorts to read: "SortPopup_" + category + "_SortType" (a SortTypeEnum name) and
/// "SortPopup_" + category + "_Reversed" (1 when turned round). PopupRoot, left empty, is made as a
/// child; the tiles go under TileParent (PopupRoot when empty).
/// </summary>
public class SortPopupController : Singleton<SortPopupController>
{
	public enum Category
	{
		Wrestler,
		Poster
	}

	/// <summary>
	/// One option of the menu: the order it sorts by and the localization key of its name.
	/// </summary>
	[Serializable]
	public class SortOption
	{
		public SortTypeEnum SortType;
		public string NameKey;

		public SortOption()
		{
		}

		public SortOption(SortTypeEnum sortType, string nameKey)
		{
			SortType = sortType;
			NameKey = nameKey;
		}
	}

	public GameObject PopupRoot;
	public Transform TileParent;
	public string TilePrefabName = "frontEnd_sort_type_tile";
	public UITweenController ShowTween;
	public UITweenController HideTween;

	public SortOption[] WrestlerOptions =
	{
		new SortOption(SortTypeEnum.Talent, "!!SORT_TALENT"),
		new SortOption(SortTypeEnum.Level, "!!SORT_LEVEL"),
		new SortOption(SortTypeEnum.Rarity, "!!SORT_RARITY"),
		new SortOption(SortTypeEnum.Alphabetical, "!!SORT_ALPHABETICAL"),
		new SortOption(SortTypeEnum.GemFocus, "!!SORT_GEM_FOCUS"),
		new SortOption(SortTypeEnum.Era, "!!SORT_ERA"),
		new SortOption(SortTypeEnum.Newest, "!!SORT_NEWEST"),
		new SortOption(SortTypeEnum.Favorites, "!!SORT_FAVORITES")
	};

	public SortOption[] PosterOptions =
	{
		new SortOption(SortTypeEnum.Rarity, "!!SORT_RARITY"),
		new SortOption(SortTypeEnum.TrainingPoint, "!!SORT_TP"),
		new SortOption(SortTypeEnum.SellValue, "!!SORT_SELL_VALUE"),
		new SortOption(SortTypeEnum.WrestlerToRecruit, "!!SORT_WRESTLER_TO_RECRUIT")
	};

	private readonly List<SortTypeTileScript> mTiles = new List<SortTypeTileScript>();
	private Category mCategory;
	private Action mOnSorted;
	private bool mOpen;

	public bool SortMenuOpen
	{
		get { return mOpen; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (PopupRoot == null)
		{
			PopupRoot = new GameObject("PopupRoot", typeof(RectTransform));
			PopupRoot.transform.SetParent(transform, false);
		}
		PopupRoot.SetActive(false);
	}

	/// <summary>
	/// Opens the menu of the category at the sort button; onSorted is called after a pick.
	/// </summary>
	public void Show(Category category, Transform sortButton, Action onSorted)
	{
		Open(category, sortButton, onSorted);
	}

	/// <summary>
	/// As Show above, for a list refresh that can keep its scroll position: a new order starts the
	/// list from its top, so it is called with false.
	/// </summary>
	public void Show(Category category, Transform sortButton, Action<bool> onSorted)
	{
		Open(category, sortButton, onSorted == null ? null : (Action)delegate { onSorted(false); });
	}

	public void OnClickClose()
	{
		if (!mOpen)
		{
			return;
		}
		mOpen = false;
		mOnSorted = null;
		if (Singleton<BackButtonManager>.HasInstance)
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClickClose);
		}
		if (HideTween != null && PopupRoot.activeInHierarchy)
		{
			HideTween.PlayWithCallback(FinishClose);
		}
		else
		{
			FinishClose();
		}
	}

	private void Open(Category category, Transform sortButton, Action onSorted)
	{
		mCategory = category;
		mOnSorted = onSorted;
		ClearTiles();
		PopupRoot.SetActive(true);
		if (sortButton != null)
		{
			PopupRoot.transform.position = sortButton.position;
		}
		MakeTiles();
		if (!mOpen)
		{
			mOpen = true;
			if (ShowTween != null)
			{
				ShowTween.Play();
			}
			if (Singleton<BackButtonManager>.HasInstance)
			{
				Singleton<BackButtonManager>.Instance.AddBackCall(OnClickClose);
			}
		}
	}

	private void MakeTiles()
	{
		SortTypeTileScript prefab = UIPrefabs.GetPrefab<SortTypeTileScript>(TilePrefabName);
		if (prefab == null)
		{
			return;
		}
		SortOption[] options = Options(mCategory);
		int chosen = ChosenIndex(mCategory);
		Transform parent = TileParent != null ? TileParent : PopupRoot.transform;
		for (int i = 0; i < options.Length; i++)
		{
			SortTypeTileScript tile = parent.InstantiateAsChild(prefab);
			tile.gameObject.SetActive(true);
			tile.ButtonIndex = i;
			tile.OnClickCallback = OnClickSortType;
			if (tile.SortName != null)
			{
				tile.SortName.text = LORNETIALocalization.Get(options[i].NameKey);
			}
			if (tile.DefaultBG != null && tile.SelectedBG != null)
			{
				tile.SetSelected(i == chosen);
			}
			Button button = tile.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(tile.OnClick);
			}
			mTiles.Add(tile);
		}
	}

	private void OnClickSortType(int index)
	{
		SortOption[] options = Options(mCategory);
		if (!mOpen || index < 0 || index >= options.Length)
		{
			return;
		}
		string prefix = PrefsPrefix(mCategory);
		string sortType = options[index].SortType.ToString();
		bool again = PlayerPrefs.GetString(prefix + "SortType", string.Empty) == sortType;
		bool reversed = again && PlayerPrefs.GetInt(prefix + "Reversed", 0) == 0;
		PlayerPrefs.SetString(prefix + "SortType", sortType);
		PlayerPrefs.SetInt(prefix + "Reversed", reversed ? 1 : 0);
		PlayerPrefs.Save();

		Action onSorted = mOnSorted;
		OnClickClose();
		if (onSorted != null)
		{
			onSorted();
		}
	}

	/// <summary>
	/// The index of the category's kept option; the first when none is kept (or it is no longer
	/// offered).
	/// </summary>
	private int ChosenIndex(Category category)
	{
		SortOption[] options = Options(category);
		string kept = PlayerPrefs.GetString(PrefsPrefix(category) + "SortType", string.Empty);
		for (int i = 0; i < options.Length; i++)
		{
			if (options[i].SortType.ToString() == kept)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// The order the player picked for the category and whether it is turned round; false when
	/// none was picked.
	/// </summary>
	public static bool TryGetChosenSort(Category category, out SortTypeEnum sortType, out bool reversed)
	{
		string kept = PlayerPrefs.GetString(PrefsPrefix(category) + "SortType", string.Empty);
		reversed = PlayerPrefs.GetInt(PrefsPrefix(category) + "Reversed", 0) == 1;
		sortType = SortTypeEnum.Rarity;
		if (string.IsNullOrEmpty(kept) || !Enum.IsDefined(typeof(SortTypeEnum), kept))
		{
			return false;
		}
		sortType = (SortTypeEnum)Enum.Parse(typeof(SortTypeEnum), kept);
		return true;
	}

	private SortOption[] Options(Category category)
	{
		SortOption[] options = category == Category.Poster ? PosterOptions : WrestlerOptions;
		return options ?? new SortOption[0];
	}

	private static string PrefsPrefix(Category category)
	{
		return "SortPopup_" + category + "_";
	}

	/// <summary>
	/// Takes the menu down once it has hidden, unless it was opened again meanwhile.
	/// </summary>
	private void FinishClose()
	{
		if (mOpen)
		{
			return;
		}
		ClearTiles();
		PopupRoot.SetActive(false);
	}

	private void ClearTiles()
	{
		foreach (SortTypeTileScript tile in mTiles)
		{
			if (tile != null)
			{
				Destroy(tile.gameObject);
			}
		}
		mTiles.Clear();
	}
}
