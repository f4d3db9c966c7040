/// <summary>
/// Item ids of the tool variants that recolour the player's gear, compared with SaveFile.tool_hud_ID.
/// SF is the sling item 28 that GaleLogicOne.StateChange.cs also tests by number (faster reticule).
/// </summary>
public enum LOOT_TYPE
{
    SF = 28,    // sling variant
    VF = 39,    // lamp variant
    OH = 40     // fishing rod, plain colours
}
