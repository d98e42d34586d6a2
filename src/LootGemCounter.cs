/*
 * Shows the first team's destroyed loot gem count against the next loot drop threshold and counts
 * how many drops that count has earned. Awake gives each child icon its slot index and caches a
 * shared gold sprite. Update rewrites the label only when the team's count changes. The static
 * helpers compare a gem count against the three thresholds in MiscParams, and the label picks its
 * denominator from that earned count.
 */
using UnityEngine;

public class LootGemCounter : Singleton<LootGemCounter>
{
    public LootGemIcon[] lootGemIcons;
    public LootGemIcon mainLootGemIcon;
    public LORNETIAText counterLabel;
    public UnityEngine.UI.Image lootIcon;
    public UnityEngine.UI.Image countGlow;
   
    /// <summary>
    /// A sentinel value, so the first Update sees a change (unless the team's count is itself
    /// -12345) and writes the label.
    /// </summary>
    private int lootGemCount = -12345;
    private Sprite goldLootSprite;
 
   
	// Use this for initialization
	void Awake ()
	{
	    // Each icon's slot index selects which of the three thresholds it checks against, and null
	    // slots are skipped without shifting later indices.
	    for (int i = 0; i < lootGemIcons.Length; i++)
	    {
            if (lootGemIcons[i] != null)
	        {
	            lootGemIcons[i].Init(i);
            }   
	    }
	    

	    // The gold sprite is cached only when the shared holder has one, so Update's swap is
	    // skipped when it is missing.
	    if (Singleton<SharedSpritesHolder>.Instance.GoldLootIcon != null)
	    {
	        goldLootSprite = Singleton<SharedSpritesHolder>.Instance.GoldLootIcon;
	    }

	}

	// Update is called once per frame
	void Update ()
	{
	    // Every link from the game down to the first team is checked because the label reads only
	    // team 0.
	    if (WPGame.Instance != null && WPGame.Instance.Teams != null && WPGame.Instance.Teams.Length > 0 && WPGame.Instance.Teams[0] != null && counterLabel != null)
        {            
            string finalString = string.Empty;
	        int curLootCount = (int) WPGame.Instance.Teams[0].lootGemCount;

            // The label is rebuilt only on a change of count, not every frame.
            if (curLootCount != lootGemCount)
            {                            
                lootGemCount = curLootCount;                
                
                // The earned count picks the next threshold to show. With thresholds 5, 10 and 20,
                // a count of 3 earns 0 and shows "3/5", a count of 12 earns 2 and shows "12/20",
                // and a count of 20 earns 3 and shows the localized max text.
                int lootCount = GetEarnedLootCount();
                switch (lootCount)
                {
                    case 0:
                        finalString = lootGemCount + "/" + MiscParams.OneLootDropReq;
                        break;
                    case 1:
                        finalString = lootGemCount + "/" + MiscParams.TwoLootDropReq;
                        break;
                    default:
                    {
                        if (lootGemCount < MiscParams.ThreeLootDropReq)
                        {
                            finalString = lootGemCount + "/" + MiscParams.ThreeLootDropReq;
                        }
                        else
                        {
                            finalString = LORNETIALocalization.Get("!!MAX");
                        }

                        // From two earned drops onward, both the icon and its glow switch to the
                        // gold sprite.
                        if (goldLootSprite != null)
                        {
                            lootIcon.sprite = goldLootSprite;
                            countGlow.sprite = goldLootSprite;
                        }
                        break;
                    }

                }

                counterLabel.text = finalString;
            }           
        }		       
	}

    /// <summary>
    /// Returns the main icon whenever the first team exists and the icon is set, otherwise null.
    /// </summary>
    public LootGemIcon GetNextLootGemTarget(int lootGemCount)
    {
        if (WPGame.Instance == null || WPGame.Instance.Teams == null || WPGame.Instance.Teams.Length < 1 || WPGame.Instance.Teams[0] == null)
        {
            return null;
        }


        if (mainLootGemIcon != null)
        {
            return mainLootGemIcon;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the number of loot drops earned by the first team
    /// </summary>
    /// <returns></returns>
    public static int GetEarnedLootCount()
    {
        return GetEarnedLootCountForTeam(0);
    }

    /// <summary>
    /// An out-of-range or negative index, or a missing team, counts as zero drops.
    /// </summary>
    public static int GetEarnedLootCountForTeam(int teamIndex)
    {
        if (WPGame.Instance == null || WPGame.Instance.Teams == null || teamIndex < 0 || teamIndex >= WPGame.Instance.Teams.Length || WPGame.Instance.Teams[teamIndex] == null)
        {
            return 0;
        }

        return GetEarnedLootCountForNumDestroyedLootGems((int)WPGame.Instance.Teams[teamIndex].lootGemCount);
    }

    /// <summary>
    /// Counts how many of the three thresholds the given count meets. Thresholds of zero or below
    /// never count, so the result is from 0 to 3. For example, thresholds 5, 0 and 20 with a count
    /// of 7 give 1.
    /// </summary>
    public static int GetEarnedLootCountForNumDestroyedLootGems(int lootGemCount)
    {
        if (WPGame.Instance == null || WPGame.Instance.Teams == null || WPGame.Instance.Teams.Length < 1 || WPGame.Instance.Teams[0] == null)
        {
            return 0;
        }
          

        int count = 0;
        int[] requirements = new int[3] { MiscParams.OneLootDropReq, MiscParams.TwoLootDropReq, MiscParams.ThreeLootDropReq };
        for (int i = 0; i < 3; i++)
        {
            if (requirements[i] > 0 && lootGemCount >= requirements[i])
            {
                count++;
            }
        }

        return count;
    }



    /// <summary>
    /// Clears the label and then restores its previous text in two assignments, so the visible text
    /// ends as it started.
    /// </summary>
    public void HACKFixLabel()
    {
        if (counterLabel != null)
        {
            string oldStr = counterLabel.text;
            counterLabel.text = string.Empty;
            counterLabel.text = oldStr;
        }
    }
}
