/*
 * Fills a tooltip with one move tile for each non-null innate card of the wrestler passed in the
 * screen info. Tiles from any earlier population are destroyed first. Each tile is built from the
 * prefab named in the inspector and is given only the ability.
 */
using UnityEngine;
using UnityEngine.UI;

public class RosterSuperstarDetailsMovesTooltip : MonoBehaviour, UIToolTipScreen
{
    [Header("Moves Tooltip")]
    [SerializeField] private Transform moveTileGroup;
    [SerializeField] string moveTilePrefabName;

    public const string INFO_WRESTLER = "wrestler";

    public void Populate(UIScreen.ScreenInfo info)
    {
        // Get Info
        WrestlerItem wrestler = info.Get<WrestlerItem>(INFO_WRESTLER);

        // Remove Any old data
        moveTileGroup.DestroyAllChildren();

        // Add Tile for each move
        for (int i = 0; i < wrestler.InnateCards.Length; i++)
        {
            AbilityItem ability = wrestler.InnateCards[i];

            if (ability == null)
                continue;

            TrainerMoveTileController tile = moveTileGroup.InstantiateAsChild(UIPrefabs.GetPrefab(moveTilePrefabName)).GetComponent<TrainerMoveTileController>();
            // The preview state that the tile reports through its out parameter is not used
            // afterwards.
            AbilityItem.AbilityPreviewState state = AbilityItem.AbilityPreviewState.NO_CHANGE;

            tile.Populate(ability, null, null, out state);
        }
    }
}
