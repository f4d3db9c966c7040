/*
 * Drives a HUD row of battery cells plus a numeric readout. Awake takes the child named
 * "BatteryGraphic" as cell 0 and clones it into a row of twelve cells spaced along x. It also
 * caches the counter text and background. J_InitializeBatteryHud sets the capacity and which cells
 * start full. J_SetCurrentBatterySupply then counts every 100 units of supply as one full cell,
 * prints the remainder, and fades only the cells whose state changed. J_ApplyBatteryUpgradeToHud
 * reveals the next hidden cell and widens the background if needed. All three share
 * _max_battery_count and _last_view_batteries_active.
 */
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;

public class BatteryHudLogic : MonoBehaviour {
    private Transform _transform;
    private TextMeshPro _battery_counter_text;
    private Transform   _battery_bg_transform;
    private SpriteRenderer[] _battery_sprites;
    
    /// <summary>
    /// Length of the sprite array; once capacity reaches this, upgrades do nothing.
    /// </summary>
    private const  int   MAX_BATTERY_POSSIBLE = 12;
    /// <summary>
    /// World-space x gap between cloned cells, also used as local padding when sizing the
    /// background.
    /// </summary>
    private const float  BATTERY_OFFSET = 0.50f;

    private int _max_battery_count;
    /// <summary>
    /// How many cells were shown full last time, so only the difference is faded.
    /// </summary>
    private int _last_view_batteries_active;

    private Color color_empty;
    private Color color_full;
    // Use this for initialization
    void Awake () {
        _transform = transform;
        _battery_sprites = new SpriteRenderer[MAX_BATTERY_POSSIBLE];

        // Iterates direct children only.
        foreach (Transform tr in _transform) {
            if (tr.name == "BatteryGraphic") {
                Transform batt_back_parent = tr.parent;
                Vector3   batt_back_pos = tr.position;
                Vector3   batt_back_scale = tr.localScale;

                _battery_sprites[0] = tr.GetComponent<SpriteRenderer>();

                for (int i = 1; i < MAX_BATTERY_POSSIBLE; i++) {
                    Transform new_back;
                    new_back = Instantiate(tr.gameObject).transform;
                    new_back.parent = batt_back_parent;
                    // Clone i sits i gaps to the right of the original, e.g. clone 3 at original x
                    // + 1.5.
                    new_back.position = new Vector3(batt_back_pos.x + (i * BATTERY_OFFSET), 
                        batt_back_pos.y, batt_back_pos.z);
                    new_back.localScale = batt_back_scale;
                    _battery_sprites[i] = new_back.GetComponent<SpriteRenderer>();
                }
            }
            else if (tr.name == "BatteryCounter") {
                _battery_counter_text = tr.GetComponent<TextMeshPro>();
            }
            else if (tr.name == "BatteryBG") {
                _battery_bg_transform = tr;
            }
        }

        color_empty = GL.C_HexToColor("242242", 155);
        color_full = GL.C_HexToColor("6cfafc", 255);
    }

    public void J_SetCurrentBatterySupply(float amount) {
        if (amount < 0) {
            amount = 0.0f;
        }

        // Example: amount 250 gives 2 full cells and a remainder of 50, shown as "50.0".
        int batteries = Mathf.FloorToInt(amount/100.0f);
        float remainder = GL.M_PositiveFloatMod(amount, 100.0f);

        // The readout is refreshed on every call, even when the cell count is unchanged.
        _battery_counter_text.text = remainder.ToString("00.0");
        if (_last_view_batteries_active == batteries) {     // No need to update sprites
            return;
        }
        else if (_last_view_batteries_active < batteries) { // Flashback Green
            // Example: going from 1 to 3 full cells fades indices 1 and 2 from empty to full over
            // 0.1 s.
            for (int i = _last_view_batteries_active; i < batteries; i++) {
                PT2.juicer.J_ColorLerp(_battery_sprites[i], false, color_empty, color_full, 0.1f);
            }
        }
        else {                                              // Flashback Red
            // Example: dropping from 3 to 1 fades indices 1 and 2 back to the empty colour.
            for (int i = batteries; i < _last_view_batteries_active; i++) {
                PT2.juicer.J_ColorLerp(_battery_sprites[i], false, color_full, color_empty, 0.1f);
            }
        }

        _last_view_batteries_active = batteries;
    }

    public void J_ApplyBatteryUpgradeToHud() {
        if (_max_battery_count == MAX_BATTERY_POSSIBLE) {   // Max out
            return;
        }

        // Index _max_battery_count is the first hidden cell; it starts transparent and fades in to
        // the empty colour over 0.5 s.
        _battery_sprites[_max_battery_count].color = Color.clear;
        _battery_sprites[_max_battery_count].enabled = true;
        PT2.juicer.J_ColorLerp(_battery_sprites[_max_battery_count],false, Color.clear, color_empty, 0.5f);
        _max_battery_count++;

        // Required width is the new last cell's local x plus 1.5 gaps, e.g. local x 2.0 needs
        // 2.75. The background only grows, compared against its x scale.
        float new_max_x_offset = _battery_sprites[_max_battery_count-1].transform.localPosition.x + (BATTERY_OFFSET + (BATTERY_OFFSET/2.0f));
        if (new_max_x_offset > _battery_bg_transform.localScale.x) {
            LeanTween.scale(_battery_bg_transform.gameObject, new Vector3(new_max_x_offset, 1.0f, 1.0f), 0.25f);
            PT2.juicer.J_BCFlashAdvanced(_battery_bg_transform.GetComponent<SpriteRenderer>(), false, 
                GL.C_HexToColor("00ff00", 255), Color.black, 0.5f, 4, LeanTweenType.linear, null, true);
        }
    }

    /// <summary>
    /// Capacity defaults to 2 cells and supply to zero.
    /// </summary>
    public void J_InitializeBatteryHud(int max_battery_capacity = 2, float current_battery_supply = 0.0f) {
        _max_battery_count = max_battery_capacity;
        // Example: supply 150 marks 1 cell as full.
        _last_view_batteries_active = Mathf.FloorToInt(current_battery_supply/100.0f);

        // Cells below capacity are shown full or empty; all others are hidden.
        for (int i = 0; i < MAX_BATTERY_POSSIBLE; i++) {
            if (i < max_battery_capacity) {
                _battery_sprites[i].enabled = true;
                if (i < _last_view_batteries_active) {
                    _battery_sprites[i].color = color_full;
                }
                else {
                    _battery_sprites[i].color = color_empty;
                }
            }
            else {
                _battery_sprites[i].enabled = false;
            }
        }
    }
}
