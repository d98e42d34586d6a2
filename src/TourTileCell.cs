/*
 * Holds what one tour tile in a scroller displays: index, star progress, league, boss, recommended
 * score and theme.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TourTileCell : ScrollerDataBase
{
    public int Index;
    public StarProgress Progress;
    public LeagueData League;
    public WrestlerData BossWrestler;
    public int RecommendedTalentScore;
    public string BGTheme;
    public Color BossGemColor;
    public bool BossDefeated;

    public TourTileCell()
    {
        BossWrestler = null;
    }
}
