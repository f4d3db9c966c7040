using UnityEngine;

/// <summary>
/// Attack zone that hits hurtboxes, other hitboxes, liftables and terrain, then reports the outcome
/// to the IOwnHitbox on its logic holder, if that holder has one.
/// </summary>
public class Hitbox : MonoBehaviour
{
    #region *-.. [ hitbox enums and structs ] ..-*
    public enum ATK_STATUS
    {
        NONE,
        HURT_RECEIVED,
        HURT_ABSORBED,
        PROJ_CONTINUE,
        PROJ_END,
        PROJ_ABSORBED,
        PROJ_REFLECTED,
        ATK_SUCCESS,
        ATK_REBOUND
    }
    public enum COLLIDE_PT_CALC_MODE
    {
        DEFAULT,
        HURTBOX,
        HITBOX,
        HITBOX_OFFSET_B
    }
    public enum PROJ_RXN_TO_GROUND
    {
        NO_RXN_PASS_THRU,
        EXTINGUISH,
        REFLECT
    }
    public enum HITBOX_MATERIAL
    {
        NONE,
        GALE_METAL_WPN,
        ELECTRIC_JOLT,
        BOMB_BLAST,
        CUT_STAB,
        WIND_PUSH,
        THROWN_SOLID_2,
        P1_ENEMY,
        P1_BAT,
        P1_ROCK,
        P1_STAB,
        P1_BOMB,
        THROWN_SOLID_1,
    }
    public enum ATK_EFFECT
    {
        NONE,
        PHYSICAL,
        ELECTRIC,
        BOMB,
        SLASH,
        FLAME,
        LIGHT,
        TUG,
        IGNORE_DEF,
        WIND_PUSH,
        COMBOES,
        BOX_DESTROYER,
        BOSS_MOVE,
        SUPER_EFFECTIVE,
    }
    public enum TEAM_ORIENTATION
    {
        FRIENDLY,
        ENEMY,
        NEUTRAL
    }

    public enum ATK_CLASS
    {
        DISJOINT,   // generic attack that hurts charas from afar
        BODY,       // body that charas can pass over, melee/close-range mostly
        PROJECTILE  // just a fast version of disjoint. pass or destroy hitbox on rxns to colliders
    }
    public enum CLEANUP_METHOD
    {
        OWNED,      // owned by its logic holder, but instanced with the actor spawner
        BORROWED,   // for pre-existing hitboxes that the actor logic wants to borrow
        PROJECTILE  // affects how the hitbox handles its ground rxns
    }
    /// <summary>
    /// Per-attack settings. Every activation writes a fresh activation_ID into this struct, so a
    /// copy taken before Activate holds a stale ID.
    /// </summary>
    public struct AttackStat
    {
        public ATK_STATUS atk_status;    // BOTH incoming and outgoing, TO HURTBOX
        public ATK_CLASS atk_class;     // incoming, determines what hitbox does after collision @ other logic
        public ATK_EFFECT atk_effect1;   // incoming, to help player win rock paper scissors against enemies
        public ATK_EFFECT atk_effect2;   // incoming, to help player win rock paper scissors against enemies
        public string side_effects;     // see hurtbox for more info
        public HITBOX_MATERIAL hitbox_material;    // used for displaying the ipeas hurtbox rxns
        public PROJ_RXN_TO_GROUND proj_rxn_to_ground;
        public COLLIDE_PT_CALC_MODE collide_calc_mode;     // hitbox?, or hurtbox?
        public int damage_amount;
        public int max_damage_limit;                // so that this particular hitbox can hurt
        public bool multi_directional_knock;
        public float knock_back_angle;          // if multi directional, then this field is ignored
        public float knock_back_angle_variance; // if multi directional, then this field is ignored
        public float knock_back_force;
        public float extra_priority;            // hitbox vs hitbox eval, allows us to control clang eval
        public bool reflectable;                // you have to crack stone door because it is NOT reflectable
        public bool absorbable;                 // this attack class cannot be absorbed
        public string atk_immune_tag;            // for any attack with the same tag, do not harm/process
        public string color;
        public int activation_ID;               // to stop this attack from hitting the same hurtbox twice
        /// <summary>
        /// A multi-directional knockback points from the attacking hitbox toward my_position, so
        /// the angle fields are ignored. Otherwise knock_back_angle is used, and
        /// knock_back_angle_variance is not read here.
        /// </summary>
        public Vector2 GetKnockback(Vector3 attacking_hitbox_pos, Vector3 my_position)
        {
            if (multi_directional_knock)
            {
                return GL.C_GetVector2FromAngle(GL.M_Vector2ToAngle(my_position - attacking_hitbox_pos), knock_back_force);
            }
            else
            {
                return GL.C_GetVector2FromAngle(knock_back_angle, knock_back_force);
            }
        }
        public bool HasAttackEffect(ATK_EFFECT atk_effect_to_check)
        {
            return (atk_effect1 == atk_effect_to_check) || (atk_effect2 == atk_effect_to_check);
        }
        /// <summary>
        /// True only when both effect slots hold this effect, so NONE/NONE counts as exclusively
        /// NONE.
        /// </summary>
        public bool IsExclusivelyThisAtkEffect(ATK_EFFECT atk_effect_to_check)
        {
            return (atk_effect1 == atk_effect_to_check) && (atk_effect2 == atk_effect_to_check);
        }
        public string GetPrettyPrint(string atk_name = null)
        {
            if (atk_name == null)
            {
                atk_name = "no name atk";
            }
            atk_name += " : atk_class=" + atk_class + "/ DMG=" + damage_amount + " / MAX_DMG=" + max_damage_limit + "/ kb_force=" + knock_back_force +
                        "/ hit_material=" + hitbox_material + "/ effects=" + atk_effect1 + "," + atk_effect2 +
                        "/ proj_rxn_ground=" + proj_rxn_to_ground +
                        "/ kb_angle=" + knock_back_angle + "/ is_reflectable=" + reflectable + "/ is_absorbable=" + absorbable +
                        "/ xtra_priority=" + extra_priority + "/ color=" + color;
            return atk_name;
        }
    }
    #endregion
    private Transform _transform;
    public Transform logic_holder;   // assigned on pooling
    private IOwnHitbox _my_hit;          // called depending on inhertance

    #region *-.. [ saved attributes ] ..-*
    public TEAM_ORIENTATION team_orientation;
    public AttackStat attack_stats;
    public CLEANUP_METHOD _cleanup_method;
    #endregion

    #region *-.. [ runtime logic variables ] ..-*
    /// <summary>
    /// Static, so the counter is shared by all hitboxes. Hurtboxes compare this ID to tell a
    /// repeated touch from one activation apart from a new activation.
    /// </summary>
    private static int _GLOBAL_ACTIVATION_ID = 0;       // each time we activate a hitbox, increment this, assign to attack stat
    /// <summary>
    /// Damage budget left in the current activation. Each hit subtracts the damage it dealt, and
    /// the hitbox ends when the budget reaches zero or below.
    /// </summary>
    private int _max_damage_counter;
    private float _time_til_deactivation;
    private bool _can_ignore_a_hurt_layer = false;
    private int _num_layer_to_ignore = -1;
    #endregion

    #region *-.. [ track own collider references ] ..-*
    public BoxCollider2D _bc;                         // make public for debugging
    public CircleCollider2D _cc;                      // make public for debugging
    private COLLISION_TYPE _collision_type;           // call DelayedActivationCall to make this flip
    #endregion

    #region *-.. [ terrain nonsense static ] ..-*
    /// <summary>
    /// Static throttle shared by all hitboxes, so one spread attack touching many terrain tiles
    /// plays the impact effect at most once per 0.1s for each material.
    /// </summary>
    private static float _prev_terrain_hit_time = 0f;
    private static Hurtbox.HURTBOX_MATERIAL _prev_terrain_material = Hurtbox.HURTBOX_MATERIAL.NONE;
    #endregion

    #region *-.. [ all initialization ] ..-*
    void Awake()
    {
        _transform = transform;
        // The owner is looked up here and again when the hitbox is borrowed. A holder without
        // IOwnHitbox leaves _my_hit null, and results are then never reported.
        _my_hit = logic_holder == null ? null : logic_holder.GetComponent(typeof(IOwnHitbox)) as IOwnHitbox;
        _bc = GetComponent<BoxCollider2D>();
        _cc = GetComponent<CircleCollider2D>();
        // Hitboxes start hidden and only appear through Activate.
        gameObject.SetActive(false);
    }
    #endregion
    #region *-.. [ update ] ..-*
    void Update()
    {
        // Runs only while the object is active. Once the time is up, BORROWED and PROJECTILE
        // hitboxes go back to the pool, and OWNED ones are just switched off so their holder can
        // reuse them.
        _time_til_deactivation -= Time.deltaTime;

        // If time til deactivation reaches, it is meant we should invalidate this object
        // 3 Possible ways the object handles its deactivation
        if (_time_til_deactivation <= 0f)
        {
            if (_cleanup_method == CLEANUP_METHOD.BORROWED || _cleanup_method == CLEANUP_METHOD.PROJECTILE)
            {
                gameObject.Recycle();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
    #endregion
    #region *-.. [ Private Call for Hitbox Activation to Engage ] ..-*
    /// <summary>
    /// Turns back on the single collider kind that Activate recorded when it applied the start
    /// delay.
    /// </summary>
    private void _DelayedActivationCall()
    {
        if (_collision_type == COLLISION_TYPE.BOX)
        {
            _bc.enabled = true;
        }
        else if (_collision_type == COLLISION_TYPE.CIRCLE)
        {
            _cc.enabled = true;
        }
        else
        {
            // call poly hitbox o.o
#pragma warning disable 0618
            this.GetComponent<PolygonCollider2D>().enabled = true;
#pragma warning restore 0618
        }

    }
    #endregion
    #region *-.. [ Public Methods for Activation / Deactivation ] ..-*

#pragma warning disable 0618
    /// <summary>
    /// Each call resets the damage budget, takes a new activation ID and clears any DoNotHarmLayer
    /// filter. DoNotHarmLayer therefore has to be called after Activate to have any effect.
    /// </summary>
    public void Activate(float time_active = 0.1f, float initial_delay = 0f)
    {
        _max_damage_counter = attack_stats.max_damage_limit;
        _time_til_deactivation = time_active;
        attack_stats.activation_ID = _GLOBAL_ACTIVATION_ID;
        _GLOBAL_ACTIVATION_ID++;
        _can_ignore_a_hurt_layer = false;
        gameObject.SetActive(true);

        // With a start delay, the first collider found enabled is switched off, checking box, then
        // circle, then polygon, and it is switched back on later. If neither the box nor the
        // circle is enabled, a PolygonCollider2D is assumed to exist.
        if (initial_delay != 0f)
        {
            // deactivate all colliders
            if (_bc != null && _bc.enabled)
            {
                _bc.enabled = false;
                _collision_type = COLLISION_TYPE.BOX;
            }
            else if (_cc != null && _cc.enabled)
            {
                _cc.enabled = false;
                _collision_type = COLLISION_TYPE.CIRCLE;
            }
            else
            {
                this.GetComponent<PolygonCollider2D>().enabled = false;
                _collision_type = COLLISION_TYPE.POLYGON;
            }

            // set leantween delayed call
            LeanTween.SafeDelayedCall(initial_delay, _DelayedActivationCall);
        }
    }
#pragma warning restore 0618

    /// <summary>
    /// The remaining time is stored even when the object is already inactive, so it carries into
    /// the next Update only if Activate does not overwrite it.
    /// </summary>
    public void Deactivate(float time_til_deactivation = 0f)
    {
        _time_til_deactivation = time_til_deactivation;

        // if already off, then ignore trying to deactivate
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        // Zero or a negative time tears the hitbox down at once. A positive time is left for
        // Update to count down.
        if (time_til_deactivation <= 0f)
        {
            if (_cleanup_method == CLEANUP_METHOD.BORROWED || _cleanup_method == CLEANUP_METHOD.PROJECTILE)
            {
                gameObject.Recycle();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Lasts only until the next Activate.
    /// </summary>
    public void DoNotHarmLayer(int num_layer_to_ignore)
    {
        _can_ignore_a_hurt_layer = true;
        _num_layer_to_ignore = num_layer_to_ignore;
    }
    #endregion
    #region *-.. [  Trigger Enter Collisions and Ground Rxn Handling ] ..-*
    void OnTriggerEnter2D(Collider2D other)
    {
        Hurtbox.AttackResult atk_result;
        // The early returns below run before any damage or budget bookkeeping, so water, the
        // ignored layer and interactive objects never use up the damage budget.
        int other_layer = other.gameObject.layer;

        // we immediately return if layer is water, we do not do anything to water lay0ors
        if (other_layer == GL.num_layer_WATER)
            return;
        if (_can_ignore_a_hurt_layer && _num_layer_to_ignore == other_layer)
            return;
        // we immediately return if layer is an interactive, 
        // can be a button/switch, an ipeas-based logic, or an event trigger
        if (other_layer == GL.num_layer_INTERACTIVE)
            return;

        // hurtbox collision case
        if (other_layer == GL.num_layer_HURTBOX)
        {
            // get colliding hurtbox, run damage calc routines on it
            Hurtbox hurt_box = other.GetComponent<Hurtbox>();

            // fail safe, ignore col if it comes from your own logic holder or immune tag
            if (logic_holder != null && logic_holder == hurt_box.logic_holder)
                return;
            // if not empty, and if hitbox atk immune tag matches that of other hurtbox, ignore the col
            if (!string.IsNullOrEmpty(attack_stats.atk_immune_tag) && hurt_box.IMMUNE_TAG_contains(attack_stats.atk_immune_tag))
                return;
            // a check to allow for friendly fire / anti friendly fire atks
            if (this.team_orientation != TEAM_ORIENTATION.NEUTRAL)
            {
                // NEUTRAL attackers skip this check, so they can hit any team.
                if (this.team_orientation == hurt_box.team_orientation)
                    return;
            }

            // HITBOX_OFFSET_B reads _bc directly, so it needs a box collider. The x offset is
            // mirrored when the hitbox faces left, that is when localScale.x is negative. For
            // example, offset.x 0.5 at scale -1 gives position.x - 0.5.
            if (attack_stats.collide_calc_mode == COLLIDE_PT_CALC_MODE.HITBOX_OFFSET_B)
            {
                float offset_x = _transform.localScale.x > 0f ? _bc.offset.x : -_bc.offset.x;

                Vector3 my_pt = new Vector3(_transform.position.x + offset_x,
                                            _transform.position.y + _bc.offset.y, 0f);

                atk_result = hurt_box.DoDamageToHurtbox(attack_stats, my_pt);
            }
            else
            {
                atk_result = hurt_box.DoDamageToHurtbox(attack_stats, _transform.position);
            }

            // Hurtboxes that only show effects return here, so they never reduce the damage budget
            // or notify the owner.
            if (hurt_box.ipeas_only)
            {
                return;
            }

            // NONE means the hurtbox is inside its invulnerability window for this activation, so
            // the hit costs no budget.
            if (atk_result.atk_status == Hitbox.ATK_STATUS.NONE)
            {
                return;
            }

            // Overwrites the result that DoDamageToHurtbox returned, which leaves dmg_to_limb
            // unset.
            atk_result.dmg_to_limb = hurt_box.limb_number;
        }
        // hitbox collision case
        else if (other_layer == GL.num_layer_HITBOX)
        {
            Hitbox hit_box = other.GetComponent<Hitbox>();
            // a check to allow for friendly fire / anti friendly fire atks
            if (this.team_orientation != TEAM_ORIENTATION.NEUTRAL)
            {
                // Body-class attacks never clash, so contact between bodies or between a body and
                // a weapon never bounces them apart.
                if (this.team_orientation == hit_box.team_orientation)
                    return;
            }
            // do not allow for easily unfair cases (until we have incoming atk clasess such as super armor), filter body collisions
            if (attack_stats.atk_class == ATK_CLASS.BODY || hit_box.attack_stats.atk_class == ATK_CLASS.BODY)
            {
                return;
            }
            // Both hitboxes receive this callback, so only the one with the larger instance ID
            // resolves the clash for the pair, unless that one ignores this hitbox's layer.
            if (GetInstanceID() < hit_box.GetInstanceID() &&
                !(hit_box._can_ignore_a_hurt_layer && hit_box._num_layer_to_ignore == gameObject.layer))
                return;
            // The other hitbox reports its own result to its owner itself. Only the outcome for
            // this side comes back here, and clashes deal 0 damage.
            atk_result = hit_box.ResolveHitboxesClang(attack_stats);
        }
        // liftable case, passes pt of collision to body logic
        else if (other_layer == GL.num_layer_LIFTABLE)
        {
            BoxLogic box_logic = other.GetComponent<BoxLogic>();
            if (attack_stats.atk_class == ATK_CLASS.BODY && box_logic.thrown_by_player)
            {
                // do not allow body hitboxes to destroy/impact liftables thrown by the player
                return;
            }

            Vector3 lift_box_hit_pt = other.transform.position;
            // The linecast finds the nearer edge of the liftable for effect placement. If nothing
            // is hit, the liftable's centre is used.
            RaycastHit2D hit_info = Physics2D.Linecast(_transform.position, lift_box_hit_pt, GL.mask_LIFTABLE);

            if (hit_info)
                lift_box_hit_pt = hit_info.point;

            atk_result = box_logic.GetAttackResultAgainstLiftable(attack_stats, _transform.position, this, false);

            // The effect is chosen after damage is applied, so a box broken by this hit plays its
            // defeated variant.
            bool lift_defeated = (!box_logic.is_indestructible && box_logic.hp <= 0);
            Hurtbox.IPEAS(lift_box_hit_pt, lift_defeated, box_logic._hurtbox_material, attack_stats.hitbox_material);
        }
        // terrain collision
        else if (other_layer == GL.num_layer_GROUND)
        {
            atk_result = _GetAttackResultForGroundRxn(other);
        }
        else
        {
            return;
        }

        // determine whether this attack should no longer be registered, and deactivate this hitbox
        _max_damage_counter -= atk_result.final_damage_transferred;
        // A hit with 0 damage still counts when the budget is already at 0 or below, so a
        // max_damage_limit of 0 ends the hitbox on its first registered contact. For example, a
        // limit of 3 lets through three 1-damage hits.
        if (_max_damage_counter <= 0)
        {
            // Projectiles are not deactivated here. The owner receives PROJ_END and handles
            // teardown itself.
            if (attack_stats.atk_class == ATK_CLASS.PROJECTILE)
            {
                atk_result.atk_status = ATK_STATUS.PROJ_END;
            }
            else
            {
                // does not apply to projectiles since they destroy eventually!
                Deactivate();
            }
        }

        // if non null (non projectile SO)
        if (_my_hit != null)
        {
            // return the attack result to self :3 (for projectiles, the result goes here to determine final outcome)
            _my_hit.InformAttackResult(atk_result);
        }
    }
    /// <summary>
    /// The result's final_damage_transferred stays 0, so terrain hits never use up the damage
    /// budget.
    /// </summary>
    private Hurtbox.AttackResult _GetAttackResultForGroundRxn(Collider2D other)
    {
        Hurtbox.AttackResult atk_result = new Hurtbox.AttackResult();
        atk_result.collided_layer_mask = GL.mask_GROUND;

        // Bomb and boss-move effects damage terrain whatever the attack class. Disjoint attacks
        // always do, and body attacks do only when they have one of those effects.
        bool do_dmg_to_terrain = attack_stats.HasAttackEffect(ATK_EFFECT.BOMB) || attack_stats.HasAttackEffect(ATK_EFFECT.BOSS_MOVE);

        if (attack_stats.atk_class == ATK_CLASS.PROJECTILE)
        {
            switch (attack_stats.proj_rxn_to_ground)
            {
                case PROJ_RXN_TO_GROUND.NO_RXN_PASS_THRU:
                    {
                        atk_result.atk_status = ATK_STATUS.PROJ_CONTINUE;
                        break;
                    }
                case PROJ_RXN_TO_GROUND.EXTINGUISH:
                    {
                        atk_result.atk_status = ATK_STATUS.PROJ_END;
                        break;
                    }
                case PROJ_RXN_TO_GROUND.REFLECT:
                    {
                        atk_result.atk_status = ATK_STATUS.PROJ_REFLECTED;
                        break;
                    }
            }
        }
        else if (attack_stats.atk_class == ATK_CLASS.DISJOINT)
        {
            do_dmg_to_terrain = true;
        }
        else
        {
            atk_result.atk_status = ATK_STATUS.NONE;
        }

        if (do_dmg_to_terrain)
        {
            TerrainLogic terrain_logic = other.GetComponent<TerrainLogic>();
            if (terrain_logic != null)
            {
                terrain_logic.DealDmgToTerrain(attack_stats);
                // Plays the effect if 0.1s have passed since the last terrain effect or the
                // material has changed, which keeps the effect from repeating every frame.
                if (((Time.time - _prev_terrain_hit_time) > 0.1f) ||
                     terrain_logic._hurt_material != _prev_terrain_material)
                {
                    // temp, eff0rt here, transform.position as approx are applicable if actor (since objs are small)
                    Hurtbox.IPEAS(_transform.position, false, terrain_logic._hurt_material, attack_stats.hitbox_material);
                    _prev_terrain_hit_time = Time.time;
                    _prev_terrain_material = terrain_logic._hurt_material;
                }
            }
        }

        return atk_result;
    }
    #endregion
    #region *-.. [ Resolving two-toned hitbox on hitbox clang... ] ..-*
    /// <summary>
    /// Called on the hitbox that was hit. Whichever side has the larger knockback plus
    /// extra_priority wins. If the two scores are within 3 of each other, both lose.
    /// </summary>
    public Hurtbox.AttackResult ResolveHitboxesClang(AttackStat other_attack)
    {
        Hurtbox.AttackResult my_atk_rslt = new Hurtbox.AttackResult();
        Hurtbox.AttackResult other_atk_rslt = new Hurtbox.AttackResult();

        my_atk_rslt.atk_status = ATK_STATUS.PROJ_CONTINUE;      // default: project continue
        // For example, 10+0 against 6+2 gives 2, which is under 3, so the result is a clash. 10+0
        // against 5+0 gives 5, so this side wins.
        float my_k4ularity = attack_stats.knock_back_force + attack_stats.extra_priority -
                             (other_attack.knock_back_force + other_attack.extra_priority);

        bool is_my_atk_victorious, is_other_atk_victorious;
        if (Mathf.Abs(my_k4ularity) < 3f)    // clang
        {
            is_my_atk_victorious = false;
            is_other_atk_victorious = false;
        }
        else if (my_k4ularity > 0)
        {
            is_my_atk_victorious = true;
            is_other_atk_victorious = false;
        }
        else
        {
            is_my_atk_victorious = false;
            is_other_atk_victorious = true;
        }

        if (attack_stats.atk_class == ATK_CLASS.PROJECTILE)
        {
            // A projectile that loses or clashes ends. A melee attack that loses or clashes
            // rebounds.
            my_atk_rslt.atk_status = is_my_atk_victorious ? ATK_STATUS.PROJ_CONTINUE : ATK_STATUS.PROJ_END;
        }
        else
        {
            my_atk_rslt.atk_status = is_my_atk_victorious ? ATK_STATUS.ATK_SUCCESS : ATK_STATUS.ATK_REBOUND;
        }

        if (other_attack.atk_class == ATK_CLASS.PROJECTILE)
        {
            other_atk_rslt.atk_status = is_other_atk_victorious ? ATK_STATUS.PROJ_CONTINUE : ATK_STATUS.PROJ_END;
        }
        else
        {
            other_atk_rslt.atk_status = is_other_atk_victorious ? ATK_STATUS.ATK_SUCCESS : ATK_STATUS.ATK_REBOUND;
        }

        my_atk_rslt.collided_layer_mask = GL.mask_HITBOX;
        other_atk_rslt.collided_layer_mask = GL.mask_HITBOX;

        // cross-attach atk_immune_tags
        my_atk_rslt.atk_immune_tag = other_attack.atk_immune_tag;
        other_atk_rslt.atk_immune_tag = attack_stats.atk_immune_tag;

        // if this hitbox has an in-house logic to inform of hitbox clang results, then tell that self logic as well
        if (_my_hit != null)
        {
            _my_hit.InformAttackResult(my_atk_rslt);
        }

        // lets only ret attack result for "other" hitbox. then that hitbox can determine whether this
        // this hitbox impacted its logic in any way. reduces the number of calls to the InformAttackResult fxn
        return other_atk_rslt;
    }

    #endregion
    #region *-.. [ Borrow Hitbox and Cooldown Cycle] ..-*
    /// <summary>
    /// Called before hitbox activation. 
    /// Use this for hitbox borrowing, allowing you to use and recycled pooled hitboxes, with different attacks
    /// hitbox lifetime handled by the previous call. enjoy!
    /// </summary>
    /// <param name="hitbox_duration"></param>
    /// <param name="use_box_collider"></param>
    /// <param name="size"></param>
    /// <param name="borrowed_attack_stats"></param>
    public void SetBorrowedHitboxProperties(float hitbox_duration, bool use_box_collider, Vector2 size, AttackStat borrowed_attack_stats,
                                            Transform borrowing_logic_holder, Hitbox.TEAM_ORIENTATION new_team_orientation,
                                            float angle = 0f)
    {
        // Takes over a pooled hitbox for a new attack and activates it immediately with no start
        // delay. It needs both a box and a circle collider, because each one is set explicitly.
        attack_stats = borrowed_attack_stats;
        _cleanup_method = CLEANUP_METHOD.BORROWED;
        _transform.eulerAngles = new Vector3(0f, 0f, angle);

        if (use_box_collider)
        {
            _bc.enabled = true; _cc.enabled = false;
            _bc.size = size;
        }
        else
        {
            _bc.enabled = false; _cc.enabled = true;
            // A circle uses only size.x, as its radius.
            _cc.radius = size.x;
        }

        team_orientation = new_team_orientation;
        logic_holder = borrowing_logic_holder;
        _my_hit = logic_holder == null ? null : logic_holder.GetComponent(typeof(IOwnHitbox)) as IOwnHitbox;

        Activate(hitbox_duration);
    }

    public void SetColliderSize(bool is_box, float width, float height, Vector2 offset = default(Vector2))
    {
        if (is_box)
        {
            _bc.size = new Vector2(width, height);
            _bc.offset = offset;
        }
        else
        {
            // A circle uses only the width, as its radius, and the height is ignored.
            _cc.radius = width;
            _cc.offset = offset;
        }
    }
    #endregion
}
