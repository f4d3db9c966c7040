/*
 * Turns hits from Hitbox into damage and impact effects. DoDamageToHurtbox drops repeat hits from
 * the same hitbox activation, applies defense, picks a contact point and passes a full
 * AttackResult to the IOwnHurtbox found on logic_holder. It then returns a smaller result to the
 * calling hitbox, which uses final_damage_transferred to wear down its own damage limit. Impact
 * effects come from a static table keyed by hitbox material plus hurtbox material, so
 * Load_IPEAS_RxnsFromCSV must fill it before IPEAS runs, or the lookup throws. The layer switches
 * in Activate decide whether hitboxes treat this object as a hurtbox at all.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Hurtbox : MonoBehaviour
{
    private Transform _transform;
    private IOwnHurtbox _hurtable;
    public Hitbox.TEAM_ORIENTATION team_orientation;
    public HURTBOX_MATERIAL hurtbox_material;

    #region *-.. [ struct and hurtbox enum defs ] .. -*
    /// <summary>
    /// Member names are also CSV column headers and the second half of each IPEAS key, so renaming
    /// one changes which column Load_IPEAS_RxnsFromCSV reads.
    /// </summary>
    public enum HURTBOX_MATERIAL
    {
        NONE,
        HIDE,
        TOUGH_HIDE,
        WEAK_HIDE,
        ROCK,
        WEAK_ROCK,
        DIRT,
        WOOD,
        METALLIC,
        CLOUD,
        CRYSTAL,
        GLASS,
        BONE,
        LIFT_WOOD_S,
        LIFT_WOOD_L,
        LIFT_METAL_S,
        LIFT_METAL_L,
        LIFT_METAL_H,
        LIFT_METAL_W,
        LIFT_CERAMIC_S,
        LIFT_CERAMIC_L,
        FORCE_FIELD_ORANGE_SMALL,
        IRON,
    }
    /// <summary>
    /// DoDamageToHurtbox builds two of these: a complete one for the owning logic and a partial one
    /// (status, effects, mask, damage, damaged party) for the hitbox.
    /// </summary>
    public struct AttackResult
    {
        public Hitbox.ATK_STATUS atk_status;
        public Hitbox.ATK_CLASS atk_class;     // incoming, determines what hitbox does after collision @ other logic
        public Hitbox.ATK_EFFECT atk_effect1;
        public Hitbox.ATK_EFFECT atk_effect2;
        public string side_effects;     // string to handle any extraordinary side effects to hitting this hurtbox (mainly for chara atk results)
        public int collided_layer_mask;
        public int final_damage_transferred;
        public int dmg_to_limb;
        public Vector2 knock_back;
        public string atk_immune_tag;
        public Hurtbox damaged_party;    // the Hurtbox damaged (me!)

        public bool HasAttackEffect(Hitbox.ATK_EFFECT atk_effect_to_check)
        {
            return (atk_effect1 == atk_effect_to_check) || (atk_effect2 == atk_effect_to_check);
        }
        /// <summary>
        /// True only when both slots hold the effect: WIND_PUSH,WIND_PUSH gives true,
        /// WIND_PUSH,NONE gives false.
        /// </summary>
        public bool IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT atk_effect_to_check)
        {
            return (atk_effect1 == atk_effect_to_check) && (atk_effect2 == atk_effect_to_check);
        }
    }
    #endregion

    public int limb_number;
    public int defense;
    public float poise;
    /// <summary>
    /// When set, Hitbox still deals damage but returns before telling its own owner about the
    /// result; Activate and SetColliderSize both clear it.
    /// </summary>
    public bool ipeas_only;

    #region *-.. [ track own collider references ] ..-*
    private BoxCollider2D _bc;                        // circle collider *should* be the standard
    private CircleCollider2D _cc;                     // circle collider *should* be the standard
    #endregion

    public Transform logic_holder;

    #region *-.. [ allow for multiple hits ] ..-*
    private float _last_attack_time;               // time since last attack was had on us, for combined atks you need to add a static activation id to atk
    public float allowance_time_between_atks = 0.1f;
    /// <summary>
    /// Starting at int.MinValue means the first activation ID handed out by Hitbox, 0, can never
    /// match on the first hit.
    /// </summary>
    private int _last_attack_act_id = int.MinValue;   // to ensure proper invul times per hitbox activation
    #endregion

    #region *-.. [ Immune Atk Tags ] ..-*
    public string immune_tag;
    /// <summary>
    /// Stays null until the first IMMUNE_TAG_add; while null, IMMUNE_TAG_contains compares against
    /// the single immune_tag field instead.
    /// </summary>
    private HashSet<string> immune_tags_set;
    #endregion

    void Awake()
    {
        // logic_holder must be assigned before Awake, and it must carry an IOwnHurtbox, because
        // DoDamageToHurtbox calls _hurtable without a null check.
        _hurtable = logic_holder.GetComponent(typeof(IOwnHurtbox)) as IOwnHurtbox;
        _transform = transform;
        _bc = GetComponent<BoxCollider2D>();
        if (_bc == null)
        {
            _cc = GetComponent<CircleCollider2D>();
        }
    }

    public void SetColliderSize(Vector2 size, Vector2 offset = default(Vector2))
    {
        ipeas_only = false;

        if (_bc != null)
        {
            _bc.size = size;
            _bc.offset = offset;
        }
        else
        {
            _cc.radius = size.x;
            _cc.offset = offset;
        }
    }

    /// <summary>
    /// Hitbox only treats colliders on the hurtbox layer as hurtboxes, so IGNORE turns hits off. A
    /// delay of 0 schedules nothing. With allow_hurting false, a delay of 0.5 and a delay of 2, the
    /// object is ignored until 0.5 s, hurtable until 2 s, then ignored again.
    /// </summary>
    public void Activate(bool allow_hurting = true, float activate_in_N_secs = 0f, float deactivate_in_N_secs = 0f)
    {
        ipeas_only = false;

        if (allow_hurting)
        {
            gameObject.layer = GL.num_layer_HURTBOX;
        }
        else
        {
            gameObject.layer = GL.num_layer_IGNORE;
        }
        if (activate_in_N_secs != 0f)
        {
            LeanTween.SafeDelayedCall(activate_in_N_secs, _ActivateHurtbox);
        }
        if (deactivate_in_N_secs != 0f)
        {
            LeanTween.SafeDelayedCall(deactivate_in_N_secs, _DeActivateHurtbox);
        }
    }
    private void _ActivateHurtbox()
    {
        gameObject.layer = GL.num_layer_HURTBOX;
    }
    private void _DeActivateHurtbox()
    {
        gameObject.layer = GL.num_layer_IGNORE;
    }

    public AttackResult DoDamageToHurtbox(Hitbox.AttackStat attack_stats, Vector3 hitbox_position)
    {
        // never hurt for invul frame duration
        if (attack_stats.activation_ID == _last_attack_act_id && (Time.time - _last_attack_time) < allowance_time_between_atks)
        {
            // Same activation inside the window is dropped. With allowance 0.1, a hit at 1.00 s
            // and a re-entry at 1.05 s returns NONE. A different activation ID passes at once.
            return new AttackResult() { atk_status = Hitbox.ATK_STATUS.NONE };
        }

        // Updated only for accepted hits, so the window is measured from the last hit that landed.
        _last_attack_time = Time.time;
        _last_attack_act_id = attack_stats.activation_ID;

        int final_dmg_val;
        if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.IGNORE_DEF))
        {
            final_dmg_val = attack_stats.damage_amount;
        }
        else
        {
            final_dmg_val = attack_stats.damage_amount - defense;
        }
        // Damage never goes below 1, so damage 3 against defense 5 gives 1. A pure WIND_PUSH
        // attack is allowed 0, so it does not reduce the hitbox's damage counter.
        if (final_dmg_val < 1)
        {
            if (attack_stats.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH))
            {
                final_dmg_val = 0;
            }
            else
            {
                final_dmg_val = 1;
            }
        }

        Vector3 col_approx_pt;
        // the "perfect" calc, little leeway in dmg application, GL keeps goin down
        if (attack_stats.collide_calc_mode == Hitbox.COLLIDE_PT_CALC_MODE.DEFAULT)
        {
            col_approx_pt = _transform.position;

            // Linecast from hitbox to this hurtbox's centre. The first point where the line enters
            // this hurtbox becomes the contact point; if the line misses it, the centre is kept.
            RaycastHit2D[] hits = Physics2D.LinecastAll(hitbox_position, _transform.position, GL.mask_HURTBOX);
            for (int i = 0; i < hits.Length; i++)
            {
                Hurtbox hurt_ref = hits[i].collider.GetComponent<Hurtbox>();
                if (hurt_ref == this)
                {
                    col_approx_pt = hits[i].point;
                    break;
                }
            }
        }
        else if (attack_stats.collide_calc_mode == Hitbox.COLLIDE_PT_CALC_MODE.HITBOX || 
                 attack_stats.collide_calc_mode == Hitbox.COLLIDE_PT_CALC_MODE.HITBOX_OFFSET_B)
        {
            // Uses the position Hitbox passed, which in HITBOX_OFFSET_B mode already includes the
            // box collider offset mirrored by scale.
            col_approx_pt = hitbox_position;
        }
        else
        {
            col_approx_pt = _transform.position;
        }

        // A higher poise reduces knockback. Poise 0 is treated as no reduction. This value is
        // computed but not used, since knock_back is worked out separately below.
        float poise_divisor = poise != 0f ? poise : 1f;
        float actual_knock_applied = attack_stats.knock_back_force / poise_divisor;

        if (actual_knock_applied <= 0f)
        {
            actual_knock_applied = 0f;
        }

        AttackResult atk_result = new AttackResult();
        atk_result.final_damage_transferred = final_dmg_val;
        atk_result.atk_status = Hitbox.ATK_STATUS.HURT_RECEIVED;
        atk_result.atk_effect1 = attack_stats.atk_effect1;
        atk_result.atk_effect2 = attack_stats.atk_effect2;
        // Direction for multi-directional knock is measured from the hitbox to the owner's
        // position, not to this hurtbox. Force 10 with poise 2 gives a knockback of length 5.
        atk_result.knock_back = attack_stats.GetKnockback(hitbox_position, logic_holder.position) / poise_divisor;
        atk_result.dmg_to_limb = limb_number;
        atk_result.collided_layer_mask = GL.mask_HITBOX;
        atk_result.atk_class = attack_stats.atk_class;
        atk_result.damaged_party = this;
        atk_result.atk_immune_tag = attack_stats.atk_immune_tag;
        atk_result.side_effects = attack_stats.side_effects;

        // The owner's return value only picks the destroyed or normal reaction in the IPEAS call
        // below.
        bool success = _hurtable.ReceiveAttackResult(atk_result);

        // this is the logic that gets to the other caller
        AttackResult hurt_atk_result = new AttackResult();
        // Status does not depend on the owner's answer: projectiles always continue and other
        // classes always succeed.
        if (attack_stats.atk_class == Hitbox.ATK_CLASS.PROJECTILE)
        {
            hurt_atk_result.atk_status = Hitbox.ATK_STATUS.PROJ_CONTINUE;
        }
        else
        {
            hurt_atk_result.atk_status = Hitbox.ATK_STATUS.ATK_SUCCESS;
        }
        hurt_atk_result.damaged_party = this;
        hurt_atk_result.atk_effect1 = attack_stats.atk_effect1;
        hurt_atk_result.atk_effect2 = attack_stats.atk_effect2;
        hurt_atk_result.collided_layer_mask = GL.mask_HURTBOX;
        hurt_atk_result.final_damage_transferred = final_dmg_val;

        // visual effects after impact!!! ipeas
        Hurtbox.IPEAS(col_approx_pt, success, this.hurtbox_material, attack_stats.hitbox_material, attack_stats.color);

        return hurt_atk_result;
    }

    #region *-.. [ Making Immunity Tags Work with Hurtbox ] ..- *
    /// <summary>
    /// Adding the first tag creates the set, and from then on the immune_tag field is no longer
    /// consulted.
    /// </summary>
    public void IMMUNE_TAG_add(string immune_tag_to_add)
    {
        if (immune_tags_set == null)
        {
            immune_tags_set = new HashSet<string>();
        }
        immune_tags_set.Add(immune_tag_to_add);
    }
    public void IMMUNE_TAG_remove(string immune_tag_to_remove)
    {
        if (immune_tags_set == null)
        {
            return;
        }
        immune_tags_set.Remove(immune_tag_to_remove);
    }
    public void IMMUNE_TAG_clear()
    {
        if (immune_tags_set == null)
        {
            return;
        }
        immune_tags_set.Clear();
    }
    /// <summary>
    /// Hitbox calls this only with a non-empty tag.
    /// </summary>
    public bool IMMUNE_TAG_contains(string immune_tag_to_check)
    {
        if (immune_tags_set != null)
        {
            return immune_tags_set.Contains(immune_tag_to_check);
        }
        else
        {
            return immune_tag_to_check == immune_tag;
        }
    }
    #endregion
    #region *-.. [ Impact Effects and Sound (IPEAS) ] ..-*
    private static Dictionary<string, string> _ipeas_map = new Dictionary<string, string>();
    /// <summary>
    /// Each row's NAME must be a HITBOX_MATERIAL name: blank names are skipped and unknown names
    /// throw. For each HURTBOX_MATERIAL except NONE, the cell in the column of that name is stored
    /// under the hitbox name followed by the hurtbox name. A missing column throws from the row
    /// indexer.
    /// </summary>
    public static void Load_IPEAS_RxnsFromCSV()
    {
        List<Dictionary<string, string>> entries = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - IPEAS");
        for (int i = 0; i < entries.Count; i++)
        {
            string first_col_key = entries[i]["NAME"];
            if (first_col_key == string.Empty)
            {
                continue;
            }
            else if (!Enum.IsDefined(typeof(Hitbox.HITBOX_MATERIAL), first_col_key))
            {
                throw new Exception("Hitbox material defined in CSV is not a valid Hitbox Material!");
            }
            else
            {
                foreach (HURTBOX_MATERIAL h in Enum.GetValues(typeof(HURTBOX_MATERIAL)))
                {
                    if (h == HURTBOX_MATERIAL.NONE)
                    {
                        continue;
                    }
                    string prospective_key = h.ToString();
                    _ipeas_map[first_col_key + prospective_key] = entries[i][prospective_key];
                }
            }
        }
        entries.Clear();
    }
    public static void IPEAS(Vector3 world_point, bool is_destroyed, HURTBOX_MATERIAL h_mat, Hitbox.HITBOX_MATERIAL b_mat, string field = null)
    {
        // important for player-based ipeas!!!
        if (h_mat == HURTBOX_MATERIAL.NONE || b_mat == Hitbox.HITBOX_MATERIAL.NONE)
        {
            return;
        }

        // Same concatenation order as the loader, hitbox material first, so the keys line up.
        string material_key = b_mat.ToString() + h_mat.ToString();
        // Indexing throws if the table was never loaded or the pair has no entry.
        string material_cmds = _ipeas_map[material_key];

        // A cell is either a plain command list or three '#' parts: always, not destroyed,
        // destroyed. "a#b#c" gives "a|b" when not destroyed, "#b#c" gives "c" when destroyed, and
        // "a##" gives "a".
        string[] sanity_check = material_cmds.Split('#');
        if (sanity_check.Length == 1)    // regular case
        {
            material_cmds = sanity_check[0];
        }
        else if (sanity_check.Length == 3)  // sanity check case
        {
            bool is_first_used = false;
            if (!string.IsNullOrEmpty(sanity_check[0]))
            {
                is_first_used = true;
                material_cmds = sanity_check[0];
            }
            else
            {
                material_cmds = string.Empty;
            }

            int indx_to_use = is_destroyed ? 2 : 1;
            if (!string.IsNullOrEmpty(sanity_check[indx_to_use]))
            {
                if (is_first_used)
                {
                    material_cmds = material_cmds + "|" + sanity_check[indx_to_use];
                }
                else
                {
                    material_cmds = sanity_check[indx_to_use];
                }
            }
        }
        else
        {
            throw new Exception("Malformed IPEAS CSV cmd data. Rxns must be separated into 3 discrete pieces via '#' or not separated at all!");
        }

        // Commands are split on '|' and their arguments on ','. The first atom picks the handler,
        // and the remaining atoms and the world point are passed on.
        string[] all_cmds = material_cmds.Split('|');
        foreach (string cmd in all_cmds)
        {
            string[] parse_atoms = cmd.Split(',');
            switch (parse_atoms[0])
            {
                case "cpart":
                    {
                        PT2._GIS_HandleCustomParticles(parse_atoms, world_point, field);
                        break;
                    }
                case "common_sfx":
                    {
                        PT2._GIS_HandleSfx(parse_atoms, true, world_point, false);
                        break;
                    }
                case "uncommon_sfx":
                    {
                        PT2._GIS_HandleSfx(parse_atoms, false, world_point, false);
                        break;
                    }
                case "action_shake":
                    {
                        PT2._GIS_HandleActionShake(parse_atoms);
                        break;
                    }
                case "action_pause":
                    {
                        PT2.director.ActionPause(PT2.GIS_ParseFloat(parse_atoms[1]));
                        break;
                    }
                default:
                    {
                        // This returns from the whole method, so an unknown or empty command also
                        // skips every command after it in the list.
                        return;
                    }
            }
        }
        return;
    }
    #endregion

}
