/*
 * Declares the one contract through which other code commands the player, reads its state and
 * objects, and changes its palette, stats, upgrades and abilities; its only member that returns a
 * Transform is GetTransform.
 */
using UnityEngine;

/// <summary>
/// The player's script as the rest of the game sees it (PT2.gale_script). GaleLogicOne implements it.
/// </summary>
public interface IGaleScript
{
    Transform GetTransform();
    /// <summary>
    /// When a caller leaves level out, the command is sent with 0.
    /// </summary>
    void SendGaleCommand(GALE_CMD gale_cmd, float level = 0f);
    bool QueryStatus(GALE_QUERY_STATUS query);
    float QueryFloat(GALE_QUERY_FLOAT query);
    /// <summary>
    /// Without an argument, the request is GALE_OBJ_REQ.GAME_OBJ.
    /// </summary>
    GameObject GetGaleObject(GALE_OBJ_REQ gale_obj_request = GALE_OBJ_REQ.GAME_OBJ);
    LiftableMover GetLiftableMover();
    void SetGaleModeOnLevelLoad(GALE_MODE gale_mode);
    void ChangePaletteAndStats(GALE_PALETTE_GROUP palette_part, int configuration, bool from_death = false);
    void ChangeColorsOnly(GALE_PALETTLE_INDEX palette_index, string color_string);
    void FinishColorSwap();
    void ApplyGaleUpgrade(GaleInteracter.STAT_UPGRADE upgrade_type);
    void EnableAbilitiesBasedOnInv(int[] status_inv);
    /// <summary>
    /// When no expiration_time is passed, 0.10f is used.
    /// </summary>
    char GetLastSpheralisNote(float expiration_time = 0.10f);
    void DebugCommand(int debug_cmd);
    void TIDAL_PerformAction(int item_tool_id, int data_index, string action, int tool_level, int item_graphic_index, float time_to_perform, string item_properties, string item_effects);
}
