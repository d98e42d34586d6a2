/*
 * Shows the details of a poster's wrestler: name, title, rarity stars, logo and a grid of move
 * tiles, with one move selected at a time and shown in full. Callers store the poster with
 * ShowCardUpgradePanel, and MenuShowFunc builds the view from that stored Poster. The wrestler
 * shown is the player's owned copy when there is one, otherwise a new WrestlerItem made from the
 * poster's data. mAbilities, mMoveTileList and mSelectedMove share one index, which click handling
 * and RefreshSelectedMoveInfo both rely on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PosterRecruitController : Singleton<PosterRecruitController>
{
    public UITweenController            ShowTween;
    public UITweenController            HideTween;

    public PosterData                   Poster;
    public WrestlerData                 Wrestler;

    [SerializeField]
    private LORNETIAText                     mTextName;
    [SerializeField]
    private LORNETIAText                     mTextTitle;
    [SerializeField]
    private Image                       mLogoImage;
    [SerializeField]
    private Transform                   mRarityStarGrid;
    [SerializeField]
    private Transform                   mMovesGrid;
    [SerializeField]
    private Image                       mGemType;    
    [SerializeField]
    private LORNETIAText                     mTextMoveName;
    [SerializeField]
    private LORNETIAText                     mTextMoveLevel;
    [SerializeField]
    private LORNETIAText                     mTextMoveDescription;
    [SerializeField]
    private LORNETIAText                     mTextMoveCost;
    [SerializeField]
    private GameObject                  mMoveMiniTilePrefab;
    [SerializeField]
    private GameObject                  mMoveTilePrefab;
    [SerializeField]
    private MoveTileScript              mSelectedMoveInfo;    

    [SerializeField]
    private Image                       mColorBanner;

    public GameObject                   EraStablesPrefab;
    public Transform                    EraStablesGrid;

    public WrestlerItem                         mTempWrestler;
    public Image[]			    BadgeSlots;
    public Sprite[]			    BadgeShapeIcons;

    AbilityItem[]                       mAbilities;
    int                                 mSelectedMove;

    private List<MoveMiniTileScript>    mMoveTileList = new List<MoveMiniTileScript>();

    public void MenuShowFunc()
    {
        Populate(Poster);
    }

    /// <summary>
    /// Only stores the poster, and a null argument keeps the previous one.
    /// </summary>
    public void ShowCardUpgradePanel(PosterData poster = null)
    {
        if (poster != null)
            Poster = poster;
    }

    /// <summary>
    /// Needs Populate to have filled mAbilities with at least one move and set mSelectedMove in
    /// range. It shows that move's name, level, parsed description, first cost and gem sprite, then
    /// binds it to a display-only move tile for the displayed wrestler.
    /// </summary>
    void RefreshSelectedMoveInfo()
    {
        AbilityItem curMove = mAbilities[mSelectedMove];

        mTextMoveName.text = curMove.Form.Name;
        mTextMoveLevel.text = curMove.AbilityLevel.ToString();
        mTextMoveDescription.text = curMove.GetParsedDescription();

        mTextMoveCost.text = curMove.Cost1.ToString();        

        mGemType.sprite = Singleton<SharedSpritesHolder>.Instance.GetGemSprite(curMove.Form.CType);

        mSelectedMoveInfo.gameObject.SetActive(true);
        mSelectedMoveInfo.CardType = MoveCardType.DisplayOnly;

        mSelectedMoveInfo.Wrestler = mTempWrestler;
        mSelectedMoveInfo.Populate(curMove, -1);
    }

    public void Populate(PosterData poster = null)
    {
        // Gold is the star tier used when the poster names no wrestler to recruit.
        WrestlerTier currentTier = WrestlerTier.Gold;

        mSelectedMove = 0;

        // A null argument reuses the stored Poster, which MenuShowFunc relies on.
        if (poster != null)
            Poster = poster;

        mTempWrestler = null;

        if (Poster.WrestlerToRecruit != null)
        {
            // The player's owned copy is used when present so move levels match that copy;
            // otherwise a temporary item is built from the poster's wrestler data.
            mTempWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerFromFormId(Poster.WrestlerToRecruit.ID);

            if (mTempWrestler == null)
                mTempWrestler = new WrestlerItem(Poster.WrestlerToRecruit);

            currentTier = mTempWrestler.Form.Tier;
        }

        mSelectedMoveInfo.gameObject.SetActive(true);
        
        if (mTempWrestler != null)
        {
            mTextName.text  = mTempWrestler.Form.Name;
            mTextTitle.text = mTempWrestler.Form.Title;

            // The title colour follows the gem colour of the first innate move when that slot is
            // filled.
            if (mTempWrestler.InnateCards[0] != null)
                mTextTitle.color = mTempWrestler.InnateCards[0].Form.GetGemColorForText();
            
            int rarity = mTempWrestler.Form.Rarity;

            // Uses the same star rule as the poster screen, and each active star gets the sprite
            // for the wrestler's tier.
            for (int i = 0; i < mRarityStarGrid.childCount; i++)
            {
                Transform starTransform = mRarityStarGrid.GetChild(i);
                if (starTransform != null)
                {
                    if (i < rarity)
                    {
                        starTransform.gameObject.SetActive(true);

                        Image starImage = starTransform.gameObject.GetComponent<Image>();

                        if (starImage != null)
                            starImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(currentTier);
                    }
                    else
                        starTransform.gameObject.SetActive(false);
                }
            }

            Sprite logoSprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(mTempWrestler.Form.LogoTexture, typeof(Sprite));

            mLogoImage.sprite = logoSprite;

            mAbilities = Array.FindAll(mTempWrestler.InnateCards, a => a != null);

            mMovesGrid.DestroyAllChildren();
            mMoveTileList.Clear();

            // Null move slots are left out of mAbilities and get no tile, so mMoveTileList indices
            // match mAbilities.
            for (int i = 0; i < mAbilities.Length; i++)
            {
                if (mAbilities[i] == null)
                    continue;

                GameObject moveMiniPanel = mMovesGrid.transform.InstantiateAsChild(mMoveMiniTilePrefab);      // Instantiate Card Prefab holder
                
                MoveMiniTileScript moveMiniTileScript = moveMiniPanel.GetComponent<MoveMiniTileScript>();             // Get Move Tile Script
                
                moveMiniTileScript.Populate(mAbilities[i]);                                                            // Populate Tile Info
                
                // Marks only the tile at index 0 here, since mSelectedMove was reset at the start
                // of Populate.
                if (mSelectedMove == i)
                    moveMiniTileScript.SetSelectStatus(true);
                
                moveMiniTileScript.SetOnClickCallback(OnMiniTileClick);
                mMoveTileList.Add(moveMiniTileScript);
            }

            // This selects the first tile and starts the banner tween; a wrestler with no moves has
            // none to select.
            if (mMoveTileList.Count > 0)
            {
                OnMiniTileClick(mMoveTileList[mSelectedMove]);
                RefreshSelectedMoveInfo();
            }
        }
    }

    /// <summary>
    /// The tile must be one of mMoveTileList, and only tiles added there by Populate get this
    /// callback. Marks the tile selected and all others unselected, tweens the banner from its
    /// current colour to the move's gem colour, then refreshes the detail panel.
    /// </summary>
    public void OnMiniTileClick(MoveMiniTileScript tile)
    {        
        mSelectedMove = mMoveTileList.IndexOf(tile);
        mMoveTileList[mSelectedMove].SetSelectStatus(true);
        
        for (int i = 0; i < mMoveTileList.Count; i++)
        {
            if (i != mSelectedMove)
            {
                mMoveTileList[i].SetSelectStatus(false);
            }
        }

        Singleton<MoveUpgradeController>.Instance.StartColorBannerTween(mColorBanner, mColorBanner.color, mAbilities[mSelectedMove].Form.GetGemColor());

        RefreshSelectedMoveInfo();        
    }

    /// <summary>
    /// Returns to the menu layer above this one.
    /// </summary>
    public void OnClickBack()
    {
        BottomMenuController.Instance.BackToAboveLayerMenu();
    }
}
