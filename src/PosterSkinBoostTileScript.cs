/*
 * Fills one skin boost row: it counts the skins available to a superstar, compares that with the
 * count the boost needs, and writes a "have/need: description" label coloured by whether the
 * threshold is met.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

public class PosterSkinBoostTileScript : MonoBehaviour {
    public Text BoostLabel;
    public Color IncompleteColor;
    public Color CompleteColor;

    private WrestlerItem wrestler;
    private SkinBoostsData skinBoostData;

    public void Populate( WrestlerItem currWrestler, SkinBoostsData skinboostdata)
    {
        wrestler = currWrestler;
        skinBoostData = skinboostdata;

        // Get Recruit's SkinIDs + Player-Owned Set
        int skinCount = wrestler.acquiredSkinIDs.Length + 1; // 1 because original skin is always available

        // Counts the saved Skins entries for the same superstar group, added only when the
        // wrestler is not player-owned: 2 acquired plus the original plus 3 saved gives 6, and a
        // boost needing 5 reads "6/5: …" in CompleteColor.
        int skinTeam = 0;
        List<SkinData> skinDatabase = PlayerInfoScript.Instance.SaveData.ResourcesData.Skins;
        foreach (SkinData data in skinDatabase)
        {
            if (data.SSGroupID == wrestler.Form.GroupID)
            {
                ++skinTeam;
            }
        }
        if (!wrestler.IsPlayerOwned)
        {
            skinCount += skinTeam;
        }

        bool isCurrEnough = skinCount >= skinBoostData.SkinCount;

        BoostData boosts = BoostDataManager.Instance.GetData(skinBoostData.BoostID);
        BuffData buffdata = new BuffData(new BoostItem(boosts));

        StringBuilder boostlabel = new StringBuilder();
        boostlabel.Append(skinCount);
        boostlabel.Append("/");
        boostlabel.Append(skinBoostData.SkinCount);
        boostlabel.Append(": ");
        boostlabel.Append( LORNETIALocalization.Get(buffdata.Desc) );

        BoostLabel.text = boostlabel.ToString();
        BoostLabel.color = isCurrEnough ? CompleteColor : IncompleteColor;
    }
}
