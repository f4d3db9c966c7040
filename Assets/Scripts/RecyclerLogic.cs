/*
 * A Unity component for a recycler machine that prices and sells the player's equipped tool item.
 * Each physics step, FixedUpdate box-casts under the sucker for the player. When the equipped item
 * is a sellable tool, it passes price times stack count to SetPriceDisplay, which flickers random
 * digits for a quarter second before settling on the total. InformStringEvent (its message text is
 * unused) sells the item and shakes the machine, and _ReleaseMoney, handed to the chute wobble as
 * a callback, spawns the coin pickups. Cash from a sale made while an earlier payout is still
 * pending waits in _backup_money until that payout is released.
 */
using UnityEngine;
using TMPro; // Needed to use TMP text.

public class RecyclerLogic : MonoBehaviour, IMessageInterface
{
    public Transform base_transform;
    public Transform sucker_transform;
    public Transform chute_transform;
    public Transform sold_item_transform;
    public SpriteRenderer sold_item_sprite;
    public SpriteRenderer light_sprite;
    public TextMeshPro price_display;

    /// <summary>
    /// Passed as the anchor argument of the sucker shake on a successful sale.
    /// </summary>
    private static Vector3 _SUCKER_ANCHOR = new Vector3(-0.8425f, 0.75f, 0f);

    /// <summary>
    /// Last scanned tool and count, so FixedUpdate only re-prices when either changes; both are
    /// cleared whenever the display drops to zero, so stepping back in with the same tool prices it
    /// again.
    /// </summary>
    private int _prev_scanned_ITEM_ID;
    private int _prev_scanned_ITEM_COUNT;
    /// <summary>
    /// Target total for the display; used both as the early-out check and as the text shown when
    /// the flicker tween finishes.
    /// </summary>
    private int _goal_num_to_display;
    /// <summary>
    /// _money_to_eject is paid by the next _ReleaseMoney; while it is nonzero, further sales
    /// accumulate in _backup_money. Example: sell 30, then 20 and 10 before the chute fires: the
    /// first release ejects 30 and then moves 30 into _money_to_eject.
    /// </summary>
    private int _money_to_eject;
    private int _backup_money;
    /// <summary>
    /// Throttles how often the flicker picks a new random number.
    /// </summary>
    private float _wait_timer;



    /// <summary>
    /// Until the first price is set, the display reads "--".
    /// </summary>
    public void Initialize()
    {
        _money_to_eject = 0;
        _backup_money = 0;
        _prev_scanned_ITEM_ID = 0;
        _prev_scanned_ITEM_COUNT = 0;
        _goal_num_to_display = 0;
        price_display.text = "--";
    }
    public void SetPriceDisplay(int num_to_display)
    {
        // Most relevant check - we don't need to do anything if nothing has changed.
        if (num_to_display == _goal_num_to_display)
        {
            return;
        }

        _goal_num_to_display = num_to_display;
        // For a zero price, "--" stays, because no tween runs to replace it.
        price_display.text = "--";

        /// Pointless to animate tweens toward 0.
        if (num_to_display == 0)
        {
            PT2.sound_g.PlayUncommonSfx("recycler_display", base_transform.position, 1f, 0f, 1.3f);
            _prev_scanned_ITEM_ID = 0;
            _prev_scanned_ITEM_COUNT = 0;
        }
        else
        {
            _wait_timer = 0f;
            PT2.sound_g.PlayUncommonSfx("recycler_display", base_transform.position, 1f, 0f, 
                GL.M_RandomPitch(1f, 0.1f));
            // Drives _TweenPriceDisplay with a value going from 0 to 1 over 0.25 seconds.
            LeanTween.SafeValue(_TweenPriceDisplay, 0f, 1f, 0.25f);
        }
    }
    private void _TweenPriceDisplay(float time_in_tween)
    {
        // Only the final tween value writes the real total; every earlier call is part of the
        // flicker.
        if (time_in_tween == 1f)
        {
            price_display.text = _goal_num_to_display.ToString();
        }
        else
        {
            _wait_timer += Time.deltaTime;
            if (_wait_timer > 0.025f)
            {
                _wait_timer = 0f;
                // The integer Random.Range excludes its upper bound, so the flicker shows 0 to 98.
                price_display.text = Random.Range(0, 99).ToString();
            }
        }
    }

    //#####################################################
    // INTERFACE METHODS (IMessageInterface)
    //#####################################################
    public void InformStringEvent(string message)
    {
        // The sprite is updated before any checks, so it also changes on refused sales.
        sold_item_sprite.sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[PT2.save_file.tool_hud_ID].graphic_id];

        int num_of_recycle_particle_objects = ObjectPoolExtensions.CountSpawned(
            PT2.item_gen.pickup_prefab);
        
        // More than 100 spawned pickups refuses the sale, with the same wobble, buzz and red light
        // as a zero-value sale. The light fades back to idle after 0.5 seconds.
        if (num_of_recycle_particle_objects > 100)
        {
            PT2.juicer.J_RotateSineWobble(sucker_transform, 0.4f, 5f, 2, false);
            PT2.sound_g.PlayUncommonSfx("p1_door_locked_scifi", transform.position, 1f, 0f, 1.2f);
            light_sprite.color = Color.red;
            LeanTween.SafeDelayedCall(0.5f, _RestoreInteractiveCapability);
            return;
        }

        // A return of 0 is treated as a refused sale.
        int cash_gained = PT2.save_file.SellToolEquippedItem();

        if (cash_gained == 0)
        {
            PT2.juicer.J_RotateSineWobble(sucker_transform, 0.4f, 5f, 2, false);
            PT2.sound_g.PlayUncommonSfx("p1_door_locked_scifi", transform.position, 1f, 0f, 1.2f);
            light_sprite.color = Color.red;
            LeanTween.SafeDelayedCall(0.5f, _RestoreInteractiveCapability);
            return;
        }

        if (_money_to_eject == 0)
        {
            _money_to_eject += cash_gained;
        }
        else
        {
            _backup_money += cash_gained;
        }

        PT2.juicer.J_ShakeAdvanced(sucker_transform, _SUCKER_ANCHOR, 0.4f, 0.0625f, 0, false);
        PT2.gale_script.SendGaleCommand(GALE_CMD.WOBBLE);
        PT2.sound_g.PlayUncommonSfx("recycler_processing", transform.position, 1f, 0f,
            GL.M_RandomPitch(1f, 0.1f));
        Vector3 displacement_relative_to_gale = PT2.gale_script.GetTransform().position - sold_item_transform.position;
        // The sold item slides toward Gale's current position over 0.25 seconds.
        PT2.juicer.J_DisplaceTween(sold_item_transform, displacement_relative_to_gale, 0.25f, LeanTweenType.easeInQuad);

        // In addition to shaking the main body of the recycler, we can also all schedule a wobble for the chute.
        PT2.juicer.J_ShakeAdvanced(base_transform, Vector3.zero, 0.6f, 0.03125f, 0, false, LeanTweenType.linear, null, 0.35f);
        // Tying _ReleaseMoney to the chute wobble makes the coins appear as part of that
        // animation, not immediately.
        PT2.juicer.J_RotateSineWobbleAdvanced(chute_transform, Vector3.zero, 0.6f, 3f, 3, true, false, LeanTweenType.linear, _ReleaseMoney, 0.85f);

        light_sprite.color = Color.green;
        // The green light lasts longer than the red one (1.1 seconds against 0.5) before fading to
        // the idle colour.
        LeanTween.SafeDelayedCall(1.1f, _RestoreInteractiveCapability);
    }
    private void _RestoreInteractiveCapability()
    {
        // Fades from whatever colour is current to translucent cyan, the idle colour after either
        // outcome.
        PT2.juicer.J_ColorLerp(light_sprite, false, light_sprite.color, new Color(0f, 1f, 1f, 0.7f), 0.25f);
    }
    private void _ReleaseMoney()
    {
        PT2.juicer.J_ShakeAdvanced(chute_transform, new Vector3(2.21f, -0.36f, 0f), 0.25f, 0.03125f, 0, false);
        PT2.sound_g.PlayCommonSfx(209, transform.position, 1f, 0f, 1.3f);
        Vector3 spawn_pos = new Vector3(chute_transform.position.x + 1.125f, chute_transform.position.y + 1.375f, 0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, spawn_pos, 1, Vector2.one, DIRECTION.UP);
        // The final flag is true only when more than 90 coins are ejected.
        PT2.item_gen.SpawnPickups(PickupLogic.PICKUP_CLASS.P1_RAI, _money_to_eject, spawn_pos, _money_to_eject > 90);
        PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.RECYCLER_GAINS, _money_to_eject, 99999);
        // Promote any queued cash so the next release pays it; otherwise nothing remains pending.
        if (_backup_money != 0)
        {
            _money_to_eject = _backup_money;
            _backup_money = 0;
        }
        else
        {
            _money_to_eject = 0;
        }
    }
    /// <summary>
    /// Integer events are ignored by this machine.
    /// </summary>
    public void InformEvent(int event_id) { }
    //#####################################################
    // END OF INTERFACE METHODS (IMessageInterface)
    //#####################################################

    private void FixedUpdate()
    {
        // Detect the player's toolski.
        if (Physics2D.BoxCast(new Vector2(sucker_transform.position.x, sucker_transform.position.y - 2f), 
            new Vector2(1.5f, 2f), 0f, Vector2.zero, 0f, GL.mask_PLAYER))
        {
            int tool_id = PT2.save_file.tool_hud_ID;

            // Filter out defaults and locked items.
            if (tool_id < 5 || DB.ITEM_DEFS[tool_id].classification != ItemGridLogic.ITEM_CLASS.TOOL 
                || DB.ITEM_DEFS[tool_id].commands.IndexOf("NO_DISCARD") != -1)
            {
                SetPriceDisplay(0);
                return;
            }

            // The count is looked up by tool_hud_DI, a separate index from the item id.
            int item_count = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true)[PT2.save_file.tool_hud_DI];
            
            if (tool_id == _prev_scanned_ITEM_ID && item_count == _prev_scanned_ITEM_COUNT)
            {
                return;
            }

            _prev_scanned_ITEM_ID = tool_id;
            _prev_scanned_ITEM_COUNT = item_count;

            // Example: a price of 15 with 3 in the stack displays 45.
            SetPriceDisplay(DB.ITEM_DEFS[tool_id].price * item_count);
        }
        else
        {
            // Player outside the box: the display resets, and the scan cache is cleared by
            // SetPriceDisplay.
            SetPriceDisplay(0);
        }
    }
}
