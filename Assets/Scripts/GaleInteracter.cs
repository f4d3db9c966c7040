/*
 * Handles what the player's trigger box touches: water entry, submersion and exit, currency
 * pickups, and loot that is added to the save file's inventory. It also stores one checkpoint and
 * can move the player back to it, optionally dropping them onto the ground below.
 * ScanForInteractSigns fills two interaction slots from the colliders overlapping the parent's box
 * and shows a matching HUD sign, which LateUpdate keeps from being mirrored. Apply_TIDAL_effects
 * parses comma-separated effect strings into health, stamina and attack changes with sounds,
 * popups and particle tweens. The two above-head display methods share one timer and offset, so
 * popups shown close together stack upward.
 */
using System;
using UnityEngine;
using Rewired;

[DisallowMultipleComponent]
public class GaleInteracter : MonoBehaviour
{
    private string[] CSV_SEPERATOR = new string[] { "||||" };
    public enum STAT_UPGRADE { HEALTH_UPGRADE, STAMINA_UPGRADE, BATTERY_UPGRADE }

    /// <summary>
    /// Resolved in Start rather than Awake, from the object returned by PT2.gale_script, so that
    /// reference must exist by the time Start runs.
    /// </summary>
    public IScriptActionMoveable iscript;
    public GaleStats stats;
    public SpriteRenderer gale_sprite;
    private Transform _transform;
    public BoxCollider2D _bc;
    /// <summary>
    /// The parent's box collider, whose corners bound the area that ScanForInteractSigns searches.
    /// </summary>
    private BoxCollider2D _platbox;
    /// <summary>
    /// The four checkpoint fields are written only by RecordCheckpoint and read by
    /// ReturnToCheckpoint. Before the first record they hold defaults: a zero position, and a null
    /// facing that leads to a random facing.
    /// </summary>
    private Vector3 _checkpoint_location;
    private int _checkpoint_camera_config;
    private string _checkpoint_gale_facing;
    private bool _checkpoint_flush;

    /// <summary>
    /// The UP and A slots are filled by ScanForInteractSigns and cleared together by
    /// NoInteractionsCurrently.
    /// </summary>
    public GameObject _up_interact_object;
    public GameObject _a_interact_object;
    public SpriteRenderer _interact_sign;
    

    /// <summary>
    /// Time of the last splash that played, used to drop any splash that comes within 0.1 seconds
    /// of it.
    /// </summary>
    private float _last_splash_time;
    /// <summary>
    /// Both fields are shared by DisplayNumAboveHead and DisplaySymbolAboveHead, so a number and a
    /// symbol shown close together stack on each other.
    /// </summary>
    private float _prev_damage_showtime;
    private float _current_offset;
    /// <summary>
    /// Counts the particles spawned by the current heal or attack tween. It is reset to 0 just
    /// before each tween starts.
    /// </summary>
    private int _partice_fx_counter;

    private void Awake()
    {
        _transform = transform;
        // Requires a parent that has a BoxCollider2D. Without one, _platbox is null and the
        // interact scan fails.
        _platbox = _transform.parent.GetComponent<BoxCollider2D>();
        _bc = GetComponent<BoxCollider2D>();
        // GetComponentInChildren checks this object before its children, so the sign is the first
        // SpriteRenderer found here or below.
        _interact_sign = GetComponentInChildren<SpriteRenderer>();
        _interact_sign.enabled = false;
    }


    private void Start()
    {
        iscript = PT2.gale_script.GetTransform().gameObject.GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        int other_layer = other.gameObject.layer;
        if (other_layer == GL.num_layer_WATER)
        {
            // Entering another water collider while the player already reports being in water
            // plays no second splash.
            if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_WATER))
            {
                _WaterSplashRxn();
            }
        }
        else if (other_layer == GL.num_layer_PICKUP)
        {
            _ApplyPickupEffect(other);
        }
        else if (other_layer == GL.num_layer_LOOT)
        {
            _AttemptGrabbingLoot(other);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.layer == GL.num_layer_WATER)
        {
            // Sent on every physics step the box stays in water, so the player script always has
            // the current submersion fraction for these two bounds.
            float percent = GL.C_GetWaterSubmersionPercent(_bc.bounds, other.bounds);
            PT2.gale_script.SendGaleCommand(GALE_CMD.TOUCH_WATER, percent);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == GL.num_layer_WATER)
        {
            // Leaving one water collider is not enough on its own. The splash and EXITED_WATER are
            // sent only when this check passes against the water mask for the box's current
            // position, size and offset.
            if (GL.C_PlatboxWillNotCollide(_transform.position, _bc.size, _bc.offset, GL.mask_WATER, 0.015f, null))
            {
                _WaterSplashRxn();
                PT2.gale_script.SendGaleCommand(GALE_CMD.EXITED_WATER, 0);
            }
        }
    }

    private void _ApplyPickupEffect(Collider2D pickup_collider)
    {
        // Every pickup is credited as PICKUP_CLASS.P1_RAI with the pickup's own amount, then its
        // object is recycled.
        PickupLogic new_pickup = pickup_collider.GetComponent<PickupLogic>();
        PT2.sound_g.PlayGlobalCommonSfx(135, 1f, 1f, 2);
        PT2.save_file.ApplyPickupEffect(PickupLogic.PICKUP_CLASS.P1_RAI, new_pickup.amount);
        pickup_collider.gameObject.Recycle();
    }

    /// <summary>
    /// There are three outcomes. If the inventory has room for the full quantity, all of it is
    /// added. If it has partial room and the loot allows partial grabs, only the room is added: for
    /// example, quantity 5 with room 3 adds 3 and calls Taken(false, 3). Otherwise nothing is added
    /// and an inventory-full message is shown. got_all is true in both of the first two cases, so
    /// it really means that something was added.
    /// </summary>
    private void _AttemptGrabbingLoot(Collider2D loot_collider)
    {
        LootLogic loot = loot_collider.GetComponent<LootLogic>();
        int amount_can_be_added = PT2.save_file.HowMuchCanBeAdded(loot.item_tool_id, loot.quantity);
        bool got_all = false;

        if (amount_can_be_added == loot.quantity)
        {
            PT2.save_file.AddItemToolOrStatusIdToInventory(loot.item_tool_id, loot.quantity);
            loot.Taken(true, 0);
            got_all = true;
        }
        else if (amount_can_be_added > 0 && loot.partially_grabbable)
        {
            PT2.save_file.AddItemToolOrStatusIdToInventory(loot.item_tool_id, amount_can_be_added);
            loot.Taken(false, amount_can_be_added);
            got_all = true;
        }
        else
        {
            loot.Taken(false, 0);
            PT2.sound_g.PlayGlobalCommonSfx(134, 1f, 1f, 2);
            PT2.display_messages.DisplayMessage(
                string.Format(DB.TRANSLATE_map["INVENTORY_FULL"], DB.ITEM_DEFS[loot.item_tool_id].item_name),
                DisplayMessagesLogic.MSG_TYPE.INVENTORY_FULL
                );
        }

        if (got_all)
        {
            ItemGridLogic.ItemOrToolDef item = DB.ITEM_DEFS[loot.item_tool_id];
            // The instructions start 14 characters after the keyword, which is the 13-character
            // "COLLECTED_GIS" plus one separator, and run to the next ';' or to the end. For
            // example, with the keyword at 0 and ';' at 20, Substring(14, 6) is taken.
            int collected_gis_pt = item.commands.IndexOf("COLLECTED_GIS");
            if (collected_gis_pt != -1)
            {
                int end_pt = item.commands.IndexOf(';', collected_gis_pt);
                if (end_pt == -1)
                {
                    end_pt = item.commands.Length;
                }
                string instructions = item.commands.Substring(collected_gis_pt + 14, end_pt - (collected_gis_pt + 14));
                PT2.GIS_ProcessInstructions(instructions, PT2.gale_script.GetTransform().position);
            }
            else
            {
                // The default pickup sound plays only when the item has no collection instructions
                // of its own.
                PT2.sound_g.PlayGlobalCommonSfx(133, 1f, 1f, 2);
            }

            PT2.thing_wheel.UpdateToolHudGraphics();
            PT2.thing_wheel.UpdateWheelGraphics();

            // IndexOf matches substrings, so any command text that contains "MUTE" suppresses the
            // message, and the same holds for "FREE" below.
            if (item.commands.IndexOf("MUTE") == -1)
            {
                string message;

                // On a full take, amount_can_be_added equals the quantity, so this branch covers
                // whole stacks as well as partial grabs above one.
                if (amount_can_be_added > 1)
                {
                    message = DB.TRANSLATE_map["ITEM_GET_MULTIPLE"];
                    message = string.Format(message, amount_can_be_added, item.item_name);
                }
                else
                {
                    message = DB.TRANSLATE_map["ITEM_GET"];

                    if (item.commands.IndexOf("FREE") != -1)
                    {
                        message = string.Format(message, "<sprite=30>" + item.item_name);
                    }
                    else
                    {
                        message = string.Format(message, item.item_name);
                    }
                }
                PT2.display_messages.DisplayMessage(message, DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET);
            }
        }
    }

    /// <summary>
    /// Only stores the values. Nothing moves until ReturnToCheckpoint is called.
    /// </summary>
    public void RecordCheckpoint(Vector3 new_checkpoint_location, int camera_config, string gale_dir_to_face, bool flush_against_ground)
    {
        _checkpoint_location = new_checkpoint_location;
        _checkpoint_camera_config = camera_config;
        _checkpoint_gale_facing = gale_dir_to_face;
        _checkpoint_flush = flush_against_ground;
    }

    public void ReturnToCheckpoint()
    {
        Vector3 position_data = _checkpoint_location;
        if (_checkpoint_flush)
        {
            // Casts up to 5 units down and keeps only the first hit. If a liftable object or an
            // enemy is hit first, no snap happens even when ground lies further below.
            RaycastHit2D ray_hit = Physics2D.Raycast(position_data, -Vector2.up, 5f, GL.mask_GROUND_LIFTABLE_OWP_ENEMY);
            if (ray_hit)
            {
                int leading_layer = ray_hit.collider.gameObject.layer;
                if (leading_layer == GL.num_layer_GROUND || leading_layer == GL.num_layer_ONEWAYPLATFORM)
                {
                    float half_gale_height = PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ).GetComponent<BoxCollider2D>().size.y / 2f;
                    // Moves the player's centre down so the box's bottom rests on the hit point.
                    // For example, a hit 3 units down with a box height of 1.2 gives a half-height
                    // of 0.6, so y drops by 2.4. The z value is set to 0 here.
                    float distance = ray_hit.distance - half_gale_height;
                    position_data = new Vector3(_checkpoint_location.x, _checkpoint_location.y - distance, 0);
                }
            }
        }

        PT2.camera_control.SwitchCameraConfig(_checkpoint_camera_config, 1, false, -1);
        Transform gale_transform = PT2.gale_script.GetTransform();
        gale_transform.position = position_data;
        // "left" flips the player, "right" uses the unit scale, and any other value, null
        // included, picks either one with even odds.
        if (_checkpoint_gale_facing == "left")
        {
            gale_transform.localScale = GL.flipped_x;
            return;
        }
        else if (_checkpoint_gale_facing == "right")
        {
            gale_transform.localScale = Vector3.one;
            return;
        }
        else
        {
            gale_transform.localScale = UnityEngine.Random.value < 0.5f ? Vector3.one : GL.flipped_x;
        }
    }

    //---------------- Interact Signs
    public void ScanForInteractSigns(Collider2D other_collider = null)
    {
        // When the player's status forbids signs, the slots are cleared as well as the sign
        // hidden, so no stale target stays selected.
        if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.CAN_SHOW_INTERACT_SIGNS))
        {
            NoInteractionsCurrently();
            return;
        }

        Collider2D[] collider_stack = Physics2D.OverlapAreaAll(
            GL.C_GetBoxCorner(_platbox, false, true),
            GL.C_GetBoxCorner(_platbox, true, false),
            GL.mask_NPC_INTERACTIVE
        );

        int num_triggers = 0;
        for (int i = 0; i < collider_stack.Length; i++)
        {
            if (collider_stack[i].tag == "trigger")
            {
                num_triggers++;
            }
        }

        // This also holds when nothing overlaps at all, since 0 equals 0. In either case the
        // collider passed in, if any, becomes the only candidate, whatever its layer or tag.
        if (collider_stack.Length == num_triggers)
        {
            if (other_collider != null)
            {
                collider_stack = new Collider2D[1];
                collider_stack[0] = other_collider;
            }
            else
            {
                NoInteractionsCurrently();
                return;
            }
        }

        _up_interact_object = null;
        _a_interact_object = null;

        bool there_is_an_npc = false;
        bool there_is_a_door = false;
        for (int i = 0; i < collider_stack.Length; i++)
        {
            Collider2D current_collider = collider_stack[i];

            // An "npc" always takes the A slot and blocks later "pipe_A" or "interest_pt" entries,
            // which only fill an empty slot. A "pipe_UP" or "door" overwrites the UP slot, so the
            // last one in overlap order wins. Other tags leave both slots untouched.
            switch (current_collider.tag)
            {
                case "trigger":
                    //do nothing.
                    break;
                case "pipe_A":
                    if (_a_interact_object == null)
                    {
                        _a_interact_object = current_collider.gameObject;
                    }
                    break;
                case "pipe_UP":
                    _up_interact_object = current_collider.gameObject;
                    there_is_a_door = false;
                    break;
                case "door":
                    _up_interact_object = current_collider.gameObject;
                    there_is_a_door = true;
                    break;
                case "npc":
                    _a_interact_object = current_collider.gameObject;
                    there_is_an_npc = true;
                    break;
                case "interest_pt":
                    if (_a_interact_object == null)
                    {
                        _a_interact_object = current_collider.gameObject;
                    }
                    break;
            }
        }

        if (_up_interact_object == null && _a_interact_object == null)
        {
            NoInteractionsCurrently();
            return;
        }

        int sign_num = -1;
        // An npc sign wins over any other A target, and any A target wins over the UP slot. A door
        // is checked for a lock only when it is still the one held in the UP slot.
        if (there_is_an_npc)
        {
            sign_num = 1;
        }
        else if (_a_interact_object != null)
        {
            sign_num = 4;
        }
        else if (_up_interact_object != null)
        {
            // A door collider is expected to carry a FunnelStart component; there_is_a_door is
            // cleared when a later pipe_UP replaces the door in the UP slot.
            if (there_is_a_door && _up_interact_object.GetComponent<FunnelStart>().IsLocked())
            {
                sign_num = 32;
            }
            else if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_MAP_MODE))
            {
                sign_num = 33;
            }
            else
            {
                sign_num = 0;
            }
        }


        if (sign_num == -1)
        {
            NoInteractionsCurrently();
            return;
        }

        // sign_num indexes the HUD sprite list, so the list must have at least 34 entries to cover
        // index 33.
        _interact_sign.sprite = PT2.sprite_lib.hud_sprites[sign_num];
        _interact_sign.enabled = true;
        PT2.juicer.J_ScaleSineWobble(_interact_sign.transform, 0.4f, 0.3f, 2, LeanTweenType.linear);
    }

    /// <summary>
    /// Hides the sign and clears both slots at once, so the sign's visibility and the slots never
    /// disagree.
    /// </summary>
    public void NoInteractionsCurrently()
    {
        _interact_sign.enabled = false;
        _up_interact_object = null;
        _a_interact_object = null;
    }

    //---------------- WATER EFFECTS
    private void _WaterSplashRxn()
    {
        // If a splash plays at 2.00 s, another at 2.05 s is ignored, while one at 2.11 s plays.
        if (Time.time - _last_splash_time < 0.1f) { return; }
        _last_splash_time = Time.time;

        PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
        string water_color = WaterLogic.default_water_splash_color;
        // water_color starts as the default and may be replaced through ref. A zero result skips
        // the surface splash animation but still emits the color bits.
        Vector3 water_surface = GL.E_FindWaterSurface(_transform.position, _bc.size.y, ref water_color);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, water_color);
        if (water_surface != Vector3.zero)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_surface, 0, Vector2.zero, DIRECTION.UP, water_color);
        }
    }

    //---------------- UI UPDATES
    public DamageNumberLogic DisplayNumAboveHead(int num_to_display, DamageNumberLogic.DISPLAY_STYLE display_style, bool restart_offset_position=false)
    {
        Vector3 position_data;
        float current_time = Time.time;
        if (restart_offset_position || current_time - _prev_damage_showtime > 1f)
        {
            _current_offset = 0f;
        }
        else
        {
            _current_offset += 1f;
        }

        position_data = new Vector3(0, 1f + _current_offset, 0);
        _prev_damage_showtime = current_time;

        // These two values are shown with their own symbols rather than as digits.
        if (num_to_display == 250)
        {
            return PT2.item_gen.DisplaySymbol(position_data, DamageNumberLogic.SYMBOL.NUM_250, display_style, PT2.gale_script.GetTransform());
        }
        if (num_to_display == 248)
        {
            return PT2.item_gen.DisplaySymbol(position_data, DamageNumberLogic.SYMBOL.NUM_248, display_style, PT2.gale_script.GetTransform());
        }
        return PT2.item_gen.DisplayNumber(position_data, num_to_display, display_style, PT2.gale_script.GetTransform());
    }

    public DamageNumberLogic DisplaySymbolAboveHead(DamageNumberLogic.SYMBOL symbol_to_display, DamageNumberLogic.DISPLAY_STYLE display_style, bool restart_offset_position = false)
    {
        Vector3 position_data;
        float current_time = Time.time;
        if (restart_offset_position || current_time - _prev_damage_showtime > 1f)
        {
            _current_offset = 0f;
        }
        else
        {
            _current_offset += 1f;
        }

        position_data = new Vector3(0, 1f + _current_offset, 0);
        _prev_damage_showtime = current_time;

        return PT2.item_gen.DisplaySymbol(position_data, symbol_to_display, display_style, PT2.gale_script.GetTransform());
    }

    /// <summary>
    /// Reads keyword and value pairs, where each keyword advances i to consume its value. For
    /// example, "hp,20,st,15" sets hp_inc to 20 and adds 15 stamina, capped at max_stamina. Tokens
    /// it does not recognise are skipped one at a time.
    /// </summary>
    public void Apply_TIDAL_effects(string tidal_EFFECT_string, bool display_fx=true)
    {
        if (string.IsNullOrEmpty(tidal_EFFECT_string)) { return; }
        string[] eff = tidal_EFFECT_string.Split(',');
        int hp_inc = 0;
        for (int i = 0; i < eff.Length; i++)
        {
            switch (eff[i])
            {
                case "hp":
                    i++;
                    // The value is assigned rather than added, so a later "hp" or "random_hp"
                    // entry replaces an earlier one. Health is changed only once, after the loop.
                    hp_inc = int.Parse(eff[i]);
                    break;
                case "st":
                    i++;
                    stats.stamina += float.Parse(eff[i]);
                    if (stats.stamina > stats.max_stamina)
                    {
                        stats.stamina = stats.max_stamina;
                    }
                    PT2.sound_g.PlayGlobalCommonSfx(223, 1f, 1f, 2);
                    PT2.hud_stamina.J_StaminaHeal();
                    if (display_fx)
                    {
                        _partice_fx_counter = 0;
                        LeanTween.value(gameObject, _TweenStaminaHealParticles, 0f, 1f, 0.5f);
                    }
                    break;
                case "st_regen":
                    i++;
                    stats.stamina_buff += float.Parse(eff[i]);
                    // Both buffs are capped at 1200 after each addition.
                    if (stats.stamina_buff > 1200f)
                    {
                        stats.stamina_buff = 1200f;
                    }
                    PT2.sound_g.PlayGlobalCommonSfx(223, 1f, 1f, 2);
                    PT2.hud_stamina.J_StaminaHeal();
                    if (display_fx)
                    {
                        _partice_fx_counter = 0;
                        LeanTween.value(gameObject, _TweenStaminaHealParticles, 0f, 1f, 0.5f);
                    }
                    break;
                case "atk_buff":
                    i++;
                    stats.attack_buff += float.Parse(eff[i]);
                    if (stats.attack_buff > 1200f)
                    {
                        stats.attack_buff = 1200f;
                    }
                    PT2.sound_g.PlayGlobalCommonSfx(223, 1f, 1f, 2);
                    PT2.gale_script.SendGaleCommand(GALE_CMD.APPLY_ATK_BUFF, 0);
                    if (display_fx)
                    {
                        _partice_fx_counter = 0;
                        LeanTween.value(gameObject, _TweenAttackParticles, 0f, 1f, 0.5f);
                    }
                    break;
                case "random_hp":
                    // Unity's integer Range excludes its maximum, so the result lies in -14..21,
                    // and a zero is turned into 1 so this entry always changes health.
                    hp_inc = UnityEngine.Random.Range(-14, 22);
                    if (hp_inc == 0)
                    {
                        hp_inc = 1;
                    }
                    break;
            }
        }
        if (hp_inc != 0)
        {
            stats.hp += hp_inc;
            if (stats.hp > stats.max_hp)
            {
                stats.hp = stats.max_hp;
            }
            
            if (hp_inc > 0)
            {
                if (display_fx)
                {
                    DisplayNumAboveHead(hp_inc, DamageNumberLogic.DISPLAY_STYLE.GALE_RECOVER);
                }
                // Heals of 51 or more, 11 to 50, and 1 to 10 each pick a different sound.
                int recover_sound = hp_inc > 50 ? 162 : (hp_inc > 10 ? 161 : 160);
                PT2.sound_g.PlayGlobalCommonSfx(recover_sound, 1f, 1f, 2);
            }
            else
            {
                if (display_fx)
                {
                    // The popup shows the loss as a positive number. Health is then floored at 1,
                    // so this effect cannot kill: 10 hp with -14 ends at 1, not -4.
                    DisplayNumAboveHead(-hp_inc, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE);
                }
                PT2.sound_g.PlayGlobalCommonSfx(163, 1f, 1f, 2);
                if (stats.hp < 1)
                {
                    stats.hp = 1;
                }
            }
            PT2.hud_heart.J_UpdateHealth(stats.hp, stats.max_hp);
        }
    }

    private void _TweenStaminaHealParticles(float tween_val)
    {
        // The tween runs from 0 to 1 over 0.5 s, so the rounded target climbs from 0 to 10. At
        // most one particle spawns per callback, so a frame that jumps the target from 2 to 8
        // still adds only one, and slow frames give fewer than 10.
        int tween_rounded = Mathf.RoundToInt(tween_val * 10);
        if (_partice_fx_counter < tween_rounded)
        {
            _partice_fx_counter++;
            Vector3 location = GL.M_GetLocationWithDevi(_transform.position, new Vector2(0.7f, 1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, location, 6, new Vector2(0f, 0.3f), DIRECTION.NONE, GL.green_color);
        }
    }

    private void _TweenAttackParticles(float tween_val)
    {
        int tween_rounded = Mathf.RoundToInt(tween_val * 10);
        if (_partice_fx_counter < tween_rounded)
        {
            _partice_fx_counter++;
            Vector3 location = GL.M_GetLocationWithDevi(_transform.position, new Vector2(0.7f, 1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, location, 7, new Vector2(0f, 0.5f), DIRECTION.NONE, GL.red_color);
        }
    }

    private void LateUpdate()
    {
        if (_interact_sign.enabled)
        {
            // Copying the parent's scale onto this child cancels a horizontal flip: a parent scale
            // of -1 times a child scale of -1 gives a world scale of 1, so the sign is not drawn
            // mirrored.
            _transform.localScale = _transform.parent.localScale;
        }
    }
}
