/*
 * Fills a help screen with the current faction feud's scoring values each time it is pushed. It
 * reads the scoring rows for that feud's scoring ID and writes each recognised parameter into its
 * matching text label. Labels with no matching row keep their existing text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FactionFeudBrawlHelpScript : UIScreen
{
    public Text ScoreDesc1Text;

    public Text ScoreAmt1Text;
    public Text ScoreAmt2Text;
    public Text ScoreAmt3Text;
    public Text ScoreAmt4Text;
    public Text ScoreAmt5Text;
    public Text ScoreAmt6Text;
    
    public override void Setup ()
    {
    }

    public override IEnumerator PushRoutine (ScreenInfo info)
    {
        Populate ();
        
        return base.PushRoutine (info);
    }
    
    private void Populate ()
    {
        FactionFeudData curFeud = Singleton<FactionFeudManager>.Instance.curFactionFeud;
        // Rows are matched by parameter name; unknown parameters are skipped.
        List<FactionFeudScoringData> scoringData = FactionFeudScoringDataManager.Instance.getDataForScoringId(curFeud.scoringID);
        
        foreach (FactionFeudScoringData data in scoringData)
        {
            switch (data.Parameter)
            {
                case "FW_Damage":
                    // The damage row fills two labels: the description, with InValue inserted into
                    // the localized header, and the first amount.
                    ScoreDesc1Text.text = string.Format(LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER1"), data.InValue.ToString());
                    ScoreAmt1Text.text = "+ " + data.OutValue.ToString();
                    break;
                case "FW_DefeatOpponent_StarRating":
                    // The star rating in InValue picks the label: 1, 2 and 3 stars go to amounts
                    // 2, 3 and 4; other ratings are ignored.
                    switch (data.InValue)
                    {
                        case 1:
                            {
                                ScoreAmt2Text.text = "+ " + data.OutValue.ToString();
                            }
                            break;
                        case 2:
                            {
                                ScoreAmt3Text.text = "+ " + data.OutValue.ToString();
                            }
                            break;
                        case 3:
                            {
                                ScoreAmt4Text.text = "+ " + data.OutValue.ToString();
                            }
                            break;
                    }
                    break;
                case "FW_GemMatchBonus":
                    // InValue is the match size: 4 fills amount 5 and 5 fills amount 6; other
                    // sizes are ignored.
                    switch (data.InValue)
                    {
                        case 4:
                            {
                                ScoreAmt5Text.text = "+ " + data.OutValue.ToString();
                            }
                            break;
                        case 5:
                            {
                                ScoreAmt6Text.text = "+ " + data.OutValue.ToString();
                            }
                            break;
                    }
                    break;
            }
        }
    }
}
