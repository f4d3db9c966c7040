/*
 * Runs a pooled 2D projectile. SetProjectileType sets up its colliders, sprite, light, team,
 * attack stats, lifetime and an optional per-step hook for one PROJECTILE_TYPE, and SetMovement
 * then picks how it travels. Each FixedUpdate counts the lifetime down and, for most attack stats,
 * ends the projectile once its center has sat inside ground for three straight steps; otherwise it
 * runs MovementFn, then GraphicEffectFn, then the sprite spin. Hit reports come in through
 * InformAttackResult and expiry goes through _ProjLifeTimeExpired. Both are routed by
 * projectile_type to a _Handle method that plays effects, may spawn follow-up objects, bounces or
 * ignores the report, and usually ends in _CleanUp, which releases the light and recycles the
 * object. Static fields are shared by all instances: the javelin repel throttle, the bullet hit
 * streak and the expiry result.
 */
using System;
using UnityEngine;

public class ProjectileLogic : MonoBehaviour, IOwnHitbox {
    /// <summary>
    /// Chooses which mover SetMovement installs. STRAIGHT keeps a constant velocity. GRAVITY_THROWN
    /// adds the gravity argument to vertical velocity every step. STRAIGHT_BUILDUP starts at 1% of
    /// the requested velocity and multiplies it by the gravity argument each step until it reaches
    /// full speed.
    /// </summary>
    public enum PROJECTILE_MOVE {
        STRAIGHT,
        GRAVITY_THROWN,
        STRAIGHT_BUILDUP
    }
    /// <summary>
    /// Each value selects one setup in SetProjectileType, one reaction in InformAttackResult and,
    /// for some, a special expiry in _ProjLifeTimeExpired. Related values share a case and are told
    /// apart inside it by comparing p_type. P1_SLING_ROCK_0 and P1_ACID_SPIT_V2 are inputs only:
    /// SetProjectileType stores P1_SLING_ROCK and P1_ACID_SPIT in their place, so the later
    /// switches never see the variant names.
    /// </summary>
    public enum PROJECTILE_TYPE {
        NONE,

        BLUE_LASER_BEAM,
        VOLT_BALL, RED_LASER_BEAM,

        P1_SLING_ROCK_0, P1_SLING_ROCK, P1_SLING_ROCK_2,
        P1_JAVELIN, P1_JAVELIN_CHARGED, P1_SHADOW_JAVELIN,
        P1_WHELP_ROCK, P1_ARBOAR_ROCK, P1_BOAR_ROCK, P1_TROLL_ROCK,
        P1_BLOW_DART, P1_CACTI_DART, P1_MUTANT_DART,
        P1_GALE_ARROW, P1_GALE_ARROW_2, P1_SHADOW_ARROW, P1_KNIGHT_ARROW, P1_KNIGHT_JAVELIN, P1_PLATE_ARROW, P1_HARPY_FEATHER, 
        P1_HARPY_ROCK, P1_HARPY_WOOD, P1_HARPY_BOMB, P1_SHRAPNEL,
        P1_BIT_BOT_BULLET, P1_JAV_PARTICLE, P1_TURRET_BULLET,
        P1_SLIME_BOSS_SPIT_1,P1_SLIME_BOSS_SPIT_2, P1_ACID_SPIT, P1_ACID_SPIT_V2, P1_LAVA_ROCK, P1_CHANDELIER, 
        P1_FIRE_SPIT, P1_DURI_FRUIT_BULLET, P1_NINJA_STAR, P1_BOSS_STAR,
        P1_FELL_ROCK, P1_FELL_ROCK_2, P1_FELL_ROCK_3, P1_FELL_ROCK_4, P1_BOSS_TOAD_BOULDER, P1_BOSS_TOAD_ROCK, P1_DUG_ROCK, P1_PERRO_POO,
        P1_TROLL_NET, P1_QUEEN_WEB, P1_QUEEN_WEB_2,
        P1_ARBOAR_SPORE, P1_ARBOAR_SPLINT,
        P1_BORG_FIRE, P1_SHADOW_ROCK,
        P1_KOBOLD_BULLET, P1_KOBOLD_BULLET_END, P1_SCRAPPER_BULLET, P1_SCRAPPER_BULLET_V2, P1_MOTHER_BULLET, P1_KATASH_BULLET, 
        P1_KOBOLD_MISSILE, P1_KOBOLD_MISSILE2, P1_MOTHER_MISSILE,
        P1_GALE_BULLET, P1_GALE_MISSILE,
        P1_PLATE_LASER, P1_WRECKER_LASER, P1_STELLANITE_BEAM,

        PHALANX_BOMBARD, PHALANX_SHRAPNEL, PHALANX_NEST, 
        PHALANX_FEATHER_CCW, PHALANX_FEATHER_CW, PHALANX_HOMING, PHALANX_V_SHOT, PHALANX_CLUSTER, PHALANX_CLUSTER_SHARD, PHALANX_HOMING_ALT

    }
    /// <summary>
    /// Messages that other objects can pass to SendOuterMessage. Only P1_JAV_EXPLODE is defined,
    /// and only the charged javelin checks for it.
    /// </summary>
    public enum PROJ_OUTER_MSG {
        P1_JAV_EXPLODE
    }

    /// <summary>
    /// The stored type that drives every reaction switch. It differs from the p_type passed in only
    /// for the two variant values that are folded into a base type.
    /// </summary>
    private PROJECTILE_TYPE projectile_type;
    /// <summary>
    /// Called on every live physics step. Awake installs the straight mover so FixedUpdate always
    /// has one to call, and SetMovement replaces it.
    /// </summary>
    private Action MovementFn;
    /// <summary>
    /// Optional per-step hook that runs after MovementFn. Besides drawing trails, some hooks steer
    /// by rewriting _velocity or run a phased state machine, so changing one can change how the
    /// projectile flies. SetProjectileType clears it before each setup.
    /// </summary>
    private Action GraphicEffectFn;
    public SpriteRenderer _sprite;
    private Transform _sprite_transform;

    private Animator _anim;
    public Hitbox _hitbox;
    private Transform _transform;
    private Rigidbody2D _rb;
    private BoxCollider2D _bc;
    private CircleCollider2D _cc;
    private Light proj_light;

    /// <summary>
    /// Set by _CleanUp and cleared by SetProjectileType. While it is set, InformAttackResult
    /// ignores every report, so a recycled instance cannot react twice.
    /// </summary>
    private bool _cleaned_up = false;
    /// <summary>
    /// Degrees added to the sprite child's z rotation each step. Zero skips the rotation entirely.
    /// </summary>
    private float _rotate_each_frame = 0;
    /// <summary>
    /// Serves two roles. SetAttackerAttrs loads it with the allowed bounce count, which
    /// _ReflectProjectile counts down. The cluster and alternate homing types reuse it as a phase
    /// number (0, 5, 10, 15, 20) for their state machines.
    /// </summary>
    private int _state_phase = 99;
    /// <summary>
    /// Seconds left to live, reduced by Time.deltaTime on each FixedUpdate. The alternate homing
    /// hook and the feather exit hook read it back to work out elapsed time.
    /// </summary>
    private float _life_duration;
    /// <summary>
    /// Current velocity in units per second, applied through Rigidbody2D.MovePosition by the
    /// movers. Steering hooks and reflections overwrite it.
    /// </summary>
    private Vector2 _velocity;
    /// <summary>
    /// Target velocity for STRAIGHT_BUILDUP. _velocity snaps to it once its magnitude reaches this
    /// one's.
    /// </summary>
    private Vector2 _goal_velocity;
    /// <summary>
    /// The parabolic mover adds this to vertical velocity per second, while the buildup mover uses
    /// the same field as a per-step multiplier.
    /// </summary>
    private float _gravity;
    /// <summary>
    /// Position at the end of the last live step. _ReflectProjectile casts from here along the
    /// step's travel to find the surface that was hit.
    /// </summary>
    private Vector3 _previous_position;

    /// <summary>
    /// Step counter shared by whichever hook is installed. Each trail hook resets it on its own
    /// period, and the cluster state machine also uses it to time its phases.
    /// </summary>
    private int _misc_graphic_counter = 0;
    /// <summary>
    /// A single PROJ_END result shared by all instances. Awake rebuilds it, and it is passed to
    /// reaction handlers when a projectile expires or when the cluster bursts on its own.
    /// </summary>
    private static Hurtbox.AttackResult _lifetime_expired_result;
    /// <summary>
    /// Consecutive FixedUpdate steps in which the projectile's position lies inside ground. Any
    /// step outside ground resets it to zero, and so does SetAttackerAttrs.
    /// </summary>
    private int _frames_clipping_thru_ground = 0;

    /// <summary>
    /// Speed the cluster steers with. It decays through the cluster's phases and is set to zero
    /// before the burst.
    /// </summary>
    private float _alt_top_spd = 0;
    /// <summary>
    /// Color string and direction that the current hook passes to its particle calls. The setups
    /// that install a hook assign them alongside it.
    /// </summary>
    private string _fx_color = null;
    private DIRECTION _fx_dir;

    /// <summary>
    /// The last graphic id passed to _SetGraphic. It is either an animator state integer or an
    /// index into projectile_sprites, and _SetGraphicAgain reapplies it.
    /// </summary>
    private int _debug_anim_id = 0;

    /// <summary>
    /// Static pair that tracks gale bullet hit streaks across all instances: the time of the last
    /// hurtbox hit, and how many hits in a row came less than 0.1 s apart.
    /// </summary>
    private static float _TIME_PREV_G_BULLET_HIT;
    private static int _G_BULLET_SUCC_HIT;

    /// <summary>
    /// Caches the components this class drives every step. The SpriteRenderer and Animator are
    /// looked up in children and the rest on this object, so _sprite.transform needs a child
    /// SpriteRenderer to exist.
    /// </summary>
    void Awake() {
        this.gameObject.SetActive(true);
        _transform = this.transform;
        _rb = GetComponent<Rigidbody2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _sprite_transform = _sprite.transform;
        _anim = GetComponentInChildren<Animator>();
        _hitbox = GetComponent<Hitbox>();
        _bc = GetComponent<BoxCollider2D>();
        _cc = GetComponent<CircleCollider2D>();
        // Default mover, so FixedUpdate has something to call before SetMovement runs.
        MovementFn = _MoveFn_Straight;
        // Marks the hitbox's cleanup method as PROJECTILE for the Hitbox code that reads
        // _cleanup_method.
        _hitbox._cleanup_method = Hitbox.CLEANUP_METHOD.PROJECTILE;

        // This static field is replaced on every Awake; each new copy carries only the PROJ_END
        // status.
        _lifetime_expired_result = new Hurtbox.AttackResult();
        _lifetime_expired_result.atk_status = Hitbox.ATK_STATUS.PROJ_END;
    }

    /// <summary>
    /// Resets state left over from a previous use, configures the object for p_type and returns
    /// this, so SetMovement can be chained as the nest and cluster handlers do. Call it before
    /// SetMovement and before any OuterMod method, because the SetAttackerAttrs call inside it
    /// replaces the hitbox's attack stats and team. proj_logic_owner is stored as the hitbox's
    /// logic_holder and may be null.
    /// </summary>
    public ProjectileLogic SetProjectileType(PROJECTILE_TYPE p_type, Transform proj_logic_owner = null) {
        // Clearing the flag lets InformAttackResult react again for this new use of the object.
        _cleaned_up = false;
        // Seeds the reflection raycast origin with the spawn point, so a bounce on the very first
        // step still has a start position.
        _previous_position = _transform.position;
        projectile_type = p_type;
        _hitbox.attack_stats.atk_class = Hitbox.ATK_CLASS.PROJECTILE;
        // Releases any light from a previous use before a case requests a new one.
        _CleanLight();
        GraphicEffectFn = null;
        // The tag, transform and sprite rotations, animator speed, sprite scale and sprite offset
        // are all reset here. Hooks and tweens from an earlier use may have changed them, and each
        // case expects to start from this base.
        tag = GL.tag_untagged;
        _transform.localEulerAngles = Vector3.zero;
        _sprite_transform.localEulerAngles = Vector3.zero;
        _anim.speed = 1;
        _sprite_transform.localScale = Vector3.one;
        _sprite.transform.localPosition = Vector3.zero;
        _hitbox.logic_holder = proj_logic_owner;
        // Each case enables one collider and sizes it, sets rigidbody values and the graphic, and
        // calls SetAttackerAttrs with team, stat, lifetime in seconds and bounce count. Some cases
        // also add a light, an effect hook or a tween. Most cases make the body kinematic, so
        // motion comes from the movers' MovePosition calls rather than from rigidbody gravity.
        switch (p_type) {
            case PROJECTILE_TYPE.BLUE_LASER_BEAM:
                _UseSquareCollider(true);
                _bc.size = new Vector2(1, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.gravityScale = 0;
                _rb.isKinematic = true;
                _SetGraphic(true, 1, null, null, true);
                // Friendly laser with a 4 s life and 3 bounces. The bounce count is spent by
                // _HandleBlueLaserRxn through _ReflectProjectile.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["gale_jolt_bullet"], 4f, 3);
                GetLight(GL.C_HexToColor("00ffff"), 3f, 1f);
                break;
            case PROJECTILE_TYPE.VOLT_BALL:
                _UseSquareCollider(false);
                _cc.radius = 1f * 0.35f;
                _cc.offset = Vector2.zero;
                _SetGraphic(true, 2, null, null, true);
                // The volt ball has 1 bounce, so its first reflection already ends it.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["flysentry_volt_ball"], 3f, 1);
                GetLight(GL.C_HexToColor("ffff00"), 3f, 1f);
                break;
            case PROJECTILE_TYPE.RED_LASER_BEAM:
                _UseSquareCollider(true);
                _bc.size = new Vector2(1, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.gravityScale = 0;
                _rb.isKinematic = true;
                _SetGraphic(true, 3, null, null, true);
                // The red laser has 2 bounces, so its second reflection ends it.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["keeper_red_laser_beam"], 3f, 2);
                GetLight(Color.red, 3f, 1f);
                break;
            case PROJECTILE_TYPE.P1_SLING_ROCK:
            case PROJECTILE_TYPE.P1_SLING_ROCK_0:
            case PROJECTILE_TYPE.P1_SLING_ROCK_2:
                // Some types switch to tag_ignore; the others keep tag_untagged from the reset
                // above.
                this.tag = GL.tag_ignore;
                _UseSquareCollider(false);
                _cc.radius = 0.15f;
                _cc.offset = Vector2.zero;
                _rb.gravityScale = 1.5f;
                _rb.isKinematic = true;
                _SetGraphic(true, 4, null, null, true);
                // The _0 variant uses its own stat, a 1.5 s life and no bounces. It is then stored
                // as P1_SLING_ROCK, so it shares that type's expiry and hit reactions.
                if (p_type == PROJECTILE_TYPE.P1_SLING_ROCK_0) {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["alex_sling_rock"], 1.5f, 0);
                    projectile_type = PROJECTILE_TYPE.P1_SLING_ROCK;
                } else {
                    // The two gale sling rocks share a 4 s life and 3 bounces and differ only in
                    // the stat key the ternary picks.
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map[p_type == PROJECTILE_TYPE.P1_SLING_ROCK_2 ? "gale_sling_rock2" : "gale_sling_rock"], 4f, 3);
                }
                break;
            case PROJECTILE_TYPE.P1_JAVELIN:
            case PROJECTILE_TYPE.P1_JAVELIN_CHARGED:
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.5f, 0.125f);
                // The javelin's box is 0.5 × 0.125 and shifted 0.75 units along local x, so its
                // hit area sits ahead of the pivot.
                _bc.offset = new Vector2(0.75f, 0);
                _rb.isKinematic = true;
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map[p_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED ? "p1_javelin_charged" : "p1_javelin_normal"], 3f, 0);
                // Only the charged javelin gets the animated graphic and the air splitter trail.
                // NONE as _fx_dir is passed through to the trail particles.
                if (p_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED) {
                    _SetGraphic(true, 11, null, null, true);
                    _fx_color = "00ffff";
                    _fx_dir = DIRECTION.NONE;
                    GraphicEffectFn = _GraphicEffect_AirSplitter;
                }
                else {
                    // The plain javelin uses a static sprite and the adaptive light material,
                    // because use_all_bright is false.
                    _SetGraphic(true, 10, null, null, false);
                }
                break;
            case PROJECTILE_TYPE.P1_SHADOW_JAVELIN:
                _UseSquareCollider(true);
                // The shadow javelin reuses sprite 10 with a longer box, 1.5 × 0.125, offset 0.2
                // along x.
                _bc.size = new Vector2(1.5f, 0.125f);
                _bc.offset = new Vector2(0.2f, 0);
                _rb.isKinematic = true;
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_shadow_javelin"], 3f, 0);
                _SetGraphic(true, 10, null, null, false);
                break;

            case PROJECTILE_TYPE.P1_ARBOAR_SPORE:
            case PROJECTILE_TYPE.P1_ARBOAR_SPLINT:
                _UseSquareCollider(false);
                _cc.radius = 0.21875f;
                _cc.offset = Vector2.zero;
                _rb.gravityScale = 1.5f;
                _rb.isKinematic = true;
                // Spores and splints share a static graphic and a smoke trail; the ternary picks
                // the splint or fire stat.
                _SetGraphic(false, 21, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map[p_type == PROJECTILE_TYPE.P1_ARBOAR_SPLINT ? "p1_arboar_splint" : "p1_arboar_fire"], 6, 0);
                _fx_color = GL.white_color;
                _fx_dir = DIRECTION.UP;
                GraphicEffectFn = _GraphicEffect_Smoke;
                break;

            case PROJECTILE_TYPE.P1_BORG_FIRE:
            case PROJECTILE_TYPE.P1_SHADOW_ROCK:
                tag = GL.tag_ignore;
                _UseSquareCollider(false);
                _cc.radius = 0.21875f;
                _cc.offset = Vector2.zero;
                _rb.gravityScale = 1.5f;
                _rb.isKinematic = true;
                // Borg fire gets an animated graphic and a dot trail. Shadow rock reuses the sling
                // rock graphic. Both allow 3 bounces, which _HandleBorgFireRxn spends.
                if (p_type == PROJECTILE_TYPE.P1_BORG_FIRE) {
                    _SetGraphic(true, 17, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_borg_fire"], 6, 3);
                    _fx_color = GL.red_color;
                    _fx_dir = DIRECTION.NONE;
                    GraphicEffectFn = _GraphicEffect_Dot;
                } else {
                    _SetGraphic(true, 4, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_shadow_rock"], 6, 3);
                }
                break;

            case PROJECTILE_TYPE.P1_WHELP_ROCK:
            case PROJECTILE_TYPE.P1_ARBOAR_ROCK:
            case PROJECTILE_TYPE.P1_BOAR_ROCK:
            case PROJECTILE_TYPE.P1_TROLL_ROCK:
                _UseSquareCollider(false);
                // Radius 0.5 × 0.5 = 0.25 for all four enemy rocks.
                _cc.radius = 0.5f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.gravityScale = 1.5f;
                _rb.isKinematic = true;
                if (p_type == PROJECTILE_TYPE.P1_WHELP_ROCK) {
                    _SetGraphic(true, 5, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_sand_drake_rock"], 2, 0);
                }
                else if (p_type == PROJECTILE_TYPE.P1_BOAR_ROCK) {
                    _SetGraphic(false, 25, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_boar_rock"], 2, 0);
                }
                else if (p_type == PROJECTILE_TYPE.P1_ARBOAR_ROCK) {
                    _SetGraphic(false, 26, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_arboar_rock"], 2, 0);
                }
                else {
                    // The troll rock uses the same sprite id as the arboar rock but a different
                    // render order string, handed on to GL.ResolveSpriteRenderOrder.
                    _SetGraphic(false, 26, null, "game_objects,61", true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_troll_rock"], 2, 0);
                }
                break;

            case PROJECTILE_TYPE.P1_BLOW_DART:
            case PROJECTILE_TYPE.P1_CACTI_DART:
            case PROJECTILE_TYPE.P1_MUTANT_DART:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                // Dart box is 0.25 × 1.75 = 0.4375 wide and 0.1875 tall.
                _bc.size = new Vector2(0.25f * 1.75f, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                if (p_type == PROJECTILE_TYPE.P1_BLOW_DART) {
                    _SetGraphic(false, 4, null, null, true);
                    // Darts pass an initial delay as the fifth argument to SetAttackerAttrs, which
                    // forwards it to the hitbox's Activate call.
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_blow_dart"], 3, 0, 0.04f);
                } else {
                    _SetGraphic(false, 10, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map[p_type == PROJECTILE_TYPE.P1_MUTANT_DART ? "p1_mutant_dart" : "p1_cacti_dart"], 3, 0, 0.025f);
                }
                break;
            case PROJECTILE_TYPE.P1_TROLL_NET:
                _UseSquareCollider(false);
                _cc.radius = 1.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 24, null, "fg_tiles,30", true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_troll_rope"], 5, 0);
                // A scale wobble tween from PT2.juicer is applied to the net's sprite; the setup
                // ends here with no effect hook.
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 1f, 0.5f, 3, LeanTweenType.linear, null);
                break;
            case PROJECTILE_TYPE.P1_QUEEN_WEB:
            case PROJECTILE_TYPE.P1_QUEEN_WEB_2:
                _UseSquareCollider(false);
                _cc.radius = 0.4f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 29, null, "fg_tiles,32", true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_bug_queen_web"], 5, 0);
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 1f, 0.5f, 3, LeanTweenType.linear, null);
                _fx_color = GL.white_color;
                _fx_dir = DIRECTION.NONE;
                // Only queen webs get the dot hook. _HandleP1QueenWeb later compares
                // GraphicEffectFn with _GraphicEffect_Dot to tell a web from the troll net, so
                // this assignment also decides that reaction.
                GraphicEffectFn = _GraphicEffect_Dot;
                break;
            case PROJECTILE_TYPE.P1_KNIGHT_JAVELIN:
                _UseSquareCollider(true);
                _bc.size = new Vector2(1.5f, 0.15f);
                _bc.offset = new Vector2(0.375f, 0);
                _rb.isKinematic = true;
                _SetGraphic(false, 13, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_spearknight_javelin"], 3f, 0);
                // The knight javelin wobbles its sprite's rotation through a tween instead of
                // spinning it per step.
                PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 3, 3, false, LeanTweenType.linear, null);
                break;
            case PROJECTILE_TYPE.P1_HARPY_FEATHER:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.8125f, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 17, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_harpy_feather"], 1.5f, 0);
                // Tilts only the sprite by 45 degrees; the box collider stays aligned with the
                // projectile transform.
                _sprite_transform.localEulerAngles = new Vector3(0, 0, 45);
                break;
            case PROJECTILE_TYPE.P1_GALE_ARROW:
            case PROJECTILE_TYPE.P1_GALE_ARROW_2:
            case PROJECTILE_TYPE.P1_SHADOW_ARROW:
            case PROJECTILE_TYPE.P1_KNIGHT_ARROW:
            case PROJECTILE_TYPE.P1_PLATE_ARROW:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.8125f, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                // Arrows share one box and differ in stat and team. Gale arrows are FRIENDLY, the
                // plate arrow is NEUTRAL, and knight and shadow arrows are ENEMY.
                if (p_type == PROJECTILE_TYPE.P1_GALE_ARROW) {
                    _SetGraphic(false, 12, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["gale_arrow"], 1f, 0);
                }
                else if (p_type == PROJECTILE_TYPE.P1_GALE_ARROW_2) {
                    _SetGraphic(false, 12, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["gale_arrow2"], 1f, 0);
                }
                else if (p_type == PROJECTILE_TYPE.P1_KNIGHT_ARROW) {
                    _SetGraphic(false, 12, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_bowknight_arrow"], 3f, 0);
                }
                else if (p_type == PROJECTILE_TYPE.P1_PLATE_ARROW) {
                    _SetGraphic(false, 5, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_plate_arrow"], 3f, 0);
                } else {
                    _SetGraphic(false, 12, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_shadow_arrow"], 3f, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_TURRET_BULLET:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                // Box is 0.5 × 1.25 = 0.625 by 0.25 × 1.25 = 0.3125.
                _bc.size = new Vector2(0.5f * 1.25f, 0.25f * 1.25f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _rb.gravityScale = 0;
                _SetGraphic(true, 14, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_turret_bullet"], 1.5f, 0);
                _fx_color = GL.red_color;
                _fx_dir = DIRECTION.NONE;
                GraphicEffectFn = _GraphicEffect_Sparks;
                break;
            case PROJECTILE_TYPE.P1_BIT_BOT_BULLET:
            case PROJECTILE_TYPE.P1_JAV_PARTICLE:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.5f * 1.25f, 0.25f * 1.25f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _rb.gravityScale = 0;
                // The javelin particle is a FRIENDLY bullet that lives only 0.25 s; the bit bot
                // bullet is an ENEMY bullet with a 3 s life.
                if (p_type == PROJECTILE_TYPE.P1_JAV_PARTICLE) {
                    _SetGraphic(true, 1, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_javelin_particle"], 0.25f, 0);
                } else {
                    _SetGraphic(true, 6, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_bit_bot_bullet"], 3, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_PLATE_LASER:
            case PROJECTILE_TYPE.P1_WRECKER_LASER:
                _UseSquareCollider(true);
                _bc.size = new Vector2(1, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(true, 3, null, null, true);
                if (p_type == PROJECTILE_TYPE.P1_WRECKER_LASER) {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_wrecker_laser"], 3, 0);
                } else {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_plate_laser"], 3, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_STELLANITE_BEAM:
                _UseSquareCollider(true);
                _bc.size = new Vector2(1, 0.1875f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(true, 18, null, null, true);
                // The stellanite beam reuses the gale_sling_rock stat, with a 1 s life and no
                // bounces.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["gale_sling_rock"], 1f, 0);
                break;
            case PROJECTILE_TYPE.P1_ACID_SPIT:
            case PROJECTILE_TYPE.P1_ACID_SPIT_V2:
                _UseSquareCollider(false);
                _cc.radius = 0.6f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(true, 8, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_acid_air"], 20f, 0);
                // The V2 variant adds a smoke trail and is then stored as P1_ACID_SPIT, so both
                // share _HandleP1Acid.
                if (p_type == PROJECTILE_TYPE.P1_ACID_SPIT_V2) {
                    _fx_color = "00ff00";
                    _fx_dir = DIRECTION.UP;
                    GraphicEffectFn = _GraphicEffect_Smoke;
                    projectile_type = PROJECTILE_TYPE.P1_ACID_SPIT;
                }
                break;
            case PROJECTILE_TYPE.P1_LAVA_ROCK:
                _UseSquareCollider(false);
                _cc.radius = 1f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 0, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_lava_rock"], 20f, 0);
                _fx_color = GL.red_color;
                _fx_dir = DIRECTION.UP;
                GraphicEffectFn = _GraphicEffect_Smoke;
                break;
            case PROJECTILE_TYPE.P1_CHANDELIER:
                _UseSquareCollider(false);
                _cc.radius = 1.85f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.gravityScale = 1.5f;
                _rb.isKinematic = true;
                _SetGraphic(false, 15, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_chandelier"], 2, 0);
                break;
            case PROJECTILE_TYPE.P1_FIRE_SPIT:
                _UseSquareCollider(false);
                _cc.radius = 0.25f * 0.75f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 14, null, "fg_tiles,11", true);
                // Random lifetime of 0.75 + 0.5 × Random.value, which is 0.75 to 1.25 s; for
                // example, 0.4 gives 0.95 s.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_firefish_spit"], .75f + .5f * UnityEngine.Random.value, 0);
                _fx_color = GL.red_color;
                _fx_dir = DIRECTION.UP;
                GraphicEffectFn = _GraphicEffect_Smoke;
                break;
            case PROJECTILE_TYPE.P1_DUG_ROCK:
                _UseSquareCollider(false);
                _cc.radius = 1f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 2, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_dug_rock"], 20f, 0);
                break;
            case PROJECTILE_TYPE.P1_PERRO_POO:
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.5f * 0.25f, 0.75f * 0.25f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 6, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_perro_poo"], 10f, 0);
                break;
            case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1:
            case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2:
                _UseSquareCollider(false);
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _cc.radius = 0.5f * 1f;
                if (p_type == PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1) {
                    _SetGraphic(false, 9, "4fccff", null, false);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_slime_boss_spit1"], 20f, 0);
                } else {
                    _SetGraphic(false, 9, "49ff11", null, false);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_slime_boss_spit2"], 20f, 0);
                }
                // The spit starts at quarter size, and the LeanTween call grows the sprite object
                // back to full size over 0.5 s.
                _sprite_transform.localScale = 0.25f * Vector3.one;
                LeanTween.scale(this._sprite.gameObject, Vector3.one, 0.5f);
                break;
            case PROJECTILE_TYPE.P1_HARPY_ROCK:
            case PROJECTILE_TYPE.P1_HARPY_WOOD:
            case PROJECTILE_TYPE.P1_HARPY_BOMB:
                _rb.isKinematic = true;
                // Wood uses a 1 × 1 box, while rock and bomb use a 0.5 radius circle.
                // InformAttackResult later passes harpy_rock_type 0, 1 and 2 for wood, rock and
                // bomb.
                if (p_type == PROJECTILE_TYPE.P1_HARPY_WOOD) {
                    _UseSquareCollider(true);
                    _bc.size = new Vector2(1f, 1f);
                    _bc.offset = Vector2.zero;
                    _SetGraphic(false, 20, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_harpy_wood"], 10f, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_HARPY_ROCK) {
                    _UseSquareCollider(false);
                    _cc.offset = Vector2.zero;
                    _cc.radius = 0.5f;
                    _SetGraphic(false, 19, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_harpy_rock"], 10f, 0);
                } else {
                    _UseSquareCollider(false);
                    _cc.offset = Vector2.zero;
                    _cc.radius = 0.5f;
                    _SetGraphic(true, 13, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_harpy_bomb"], 10f, 0);
                }
                break;
            case PROJECTILE_TYPE.PHALANX_NEST:
                _rb.isKinematic = true;
                _UseSquareCollider(false);
                _cc.offset = Vector2.zero;
                // The nest's 3-unit radius circle is the largest collider set up here.
                _cc.radius = 3f;
                _SetGraphic(false, 28, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_nest"], 10, 0);
                break;
            case PROJECTILE_TYPE.P1_FELL_ROCK:
            case PROJECTILE_TYPE.P1_FELL_ROCK_2:
            case PROJECTILE_TYPE.P1_FELL_ROCK_3:
            case PROJECTILE_TYPE.P1_FELL_ROCK_4:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(false);
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _cc.radius = 0.46875f;
                // The four fell rocks share one circle and differ in sprite. The fourth uses the
                // p1_mother_rock stat and half the life of the others.
                if (p_type == PROJECTILE_TYPE.P1_FELL_ROCK) {
                    _SetGraphic(false, 22, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_fell_rock"], 20, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_FELL_ROCK_2) {
                    _SetGraphic(false, 19, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_fell_rock"], 20, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_FELL_ROCK_3) {
                    _SetGraphic(false, 23, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_fell_rock"], 20, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_FELL_ROCK_4) {
                    _SetGraphic(false, 27, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_mother_rock"], 10, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER:
            case PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK:
                _UseSquareCollider(false);
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                if (p_type == PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK) {
                    // Toad rock radius is 0.625; the boulder's is 1.6 × 0.625 = 1.0.
                    _cc.radius = 1f * 0.625f;
                    _SetGraphic(false, 8, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_boss_toad_rock"], 20, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER) {
                    _cc.radius = 1.6f * 0.625f;
                    _SetGraphic(false, 7, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_boss_toad_boulder"], 20, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_SHRAPNEL:
            case PROJECTILE_TYPE.PHALANX_SHRAPNEL:
                _UseSquareCollider(false);
                _cc.radius = 0.35f * 0.625f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                if (p_type == PROJECTILE_TYPE.P1_SHRAPNEL) {
                    _SetGraphic(true, 6, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_shrapnel"], 3, 0);
                    _fx_color = GL.red_color;
                    _fx_dir = DIRECTION.UP;
                    GraphicEffectFn = _GraphicEffect_Smoke;
                } else {
                    _SetGraphic(true, 30, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_shrap"], 3, 0);
                    _fx_color = GL.white_color;
                    _fx_dir = DIRECTION.NONE;
                    GraphicEffectFn = null;
                }
                break;
            case PROJECTILE_TYPE.P1_KOBOLD_BULLET:
            case PROJECTILE_TYPE.P1_KOBOLD_BULLET_END:
            case PROJECTILE_TYPE.P1_SCRAPPER_BULLET:
            case PROJECTILE_TYPE.P1_SCRAPPER_BULLET_V2:
            case PROJECTILE_TYPE.P1_MOTHER_BULLET:
            case PROJECTILE_TYPE.P1_KATASH_BULLET:
            case PROJECTILE_TYPE.P1_GALE_BULLET:
                _UseSquareCollider(false);
                _cc.radius = 0.35f * 0.625f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                // Every bullet starts with graphic 9. The katash and mother branches call
                // _SetGraphic again, and the later id is the one kept because _SetGraphicAgain
                // reapplies _debug_anim_id.
                _SetGraphic(true, 9, null, null, true);
                if (p_type == PROJECTILE_TYPE.P1_GALE_BULLET) {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_gale_bullet"], 0.6f, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_KATASH_BULLET) {
                    _SetGraphic(true, 19, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_katash_bullet"], 5, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_KOBOLD_BULLET) {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_kobold_bullet"], 5, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_KOBOLD_BULLET_END) {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_kobold_bullet_end"], 5, 0);
                } else if (p_type == PROJECTILE_TYPE.P1_MOTHER_BULLET) {
                    _SetGraphic(true, 34, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_mother_bullet"], 5, 0);
                } else {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_scrapper_bullet"], 5, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_DURI_FRUIT_BULLET:
                _UseSquareCollider(false);
                _cc.radius = 0.4f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _SetGraphic(false, 1, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_boss_duri_bullet"], 5, 0);
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.25f, 2, LeanTweenType.linear, null);
                break;
            case PROJECTILE_TYPE.P1_NINJA_STAR:
            case PROJECTILE_TYPE.P1_BOSS_STAR:
                _UseSquareCollider(false);
                _cc.radius = 0.625f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                if (p_type == PROJECTILE_TYPE.P1_BOSS_STAR) {
                    _SetGraphic(false, 11, null, "fg_tiles,30", true);    
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_boss_drake_star"], 5, 0);
                }
                else {
                    _SetGraphic(false, 11, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_ninja_star"], 5, 0);
                }
                break;
            case PROJECTILE_TYPE.P1_KOBOLD_MISSILE:
            case PROJECTILE_TYPE.P1_KOBOLD_MISSILE2:
            case PROJECTILE_TYPE.P1_GALE_MISSILE:
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.75f, 0.75f);
                _bc.offset = Vector2.zero;
                _rb.gravityScale = 0.0f;
                _rb.isKinematic = true;
                _SetGraphic(true, 12, null, null, true);
                // The gale missile is a FRIENDLY missile with a 1.1 s life. Both kobold missiles
                // share the kobold stat and a 5 s life. All three trail smoke.
                if (p_type == PROJECTILE_TYPE.P1_GALE_MISSILE) {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_gale_missile"], 1.1f, 0);
                } else {
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_kobold_missile"], 5, 0);
                }
                _fx_color = GL.red_color;
                _fx_dir = DIRECTION.NONE;
                GraphicEffectFn = _GraphicEffect_Smoke;
                break;
            case PROJECTILE_TYPE.P1_MOTHER_MISSILE:
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.75f, 0.75f);
                _bc.offset = Vector2.zero;
                _rb.gravityScale = 0.0f;
                _rb.isKinematic = true;
                _SetGraphic(true, 15, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_kobold_missile"], 5, 0);
                _fx_color = "c20ef4";
                _fx_dir = DIRECTION.NONE;
                GraphicEffectFn = _GraphicEffect_Sparks2;
                break;

            case PROJECTILE_TYPE.PHALANX_BOMBARD:
                _UseSquareCollider(true);
                _bc.size = new Vector2(0.625f, 0.75f);
                _bc.offset = Vector2.zero;
                _rb.gravityScale = 0.0f;
                _rb.isKinematic = true;
                _SetGraphic(true, 20, null, null, true);
                // Random life of 1.4 + 0.25 × Random.value seconds; for example, 0.5 gives 1.525
                // s.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_bomb"], 1.4f + 0.25f * UnityEngine.Random.value, 0);
                _fx_color = GL.white_color;
                _fx_dir = DIRECTION.NONE;
                GraphicEffectFn = _GraphicEffect_Smoke;
                break;
            case PROJECTILE_TYPE.PHALANX_HOMING:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(false);
                _cc.radius = 0.75f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _rb.gravityScale = 0.0f;
                _SetGraphic(true, 21, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_homing"], 5, 0);
                _fx_color = "ff3ce7";
                _fx_dir = DIRECTION.NONE;
                // The homing hook both trails and steers, rewriting _velocity toward
                // PT2.gale_script's position on every step.
                GraphicEffectFn = _ExtraStateFn_PhalanxHoming;
                break;

            case PROJECTILE_TYPE.PHALANX_V_SHOT:
            case PROJECTILE_TYPE.PHALANX_CLUSTER_SHARD:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                _bc.size = new Vector2(1.5f * 0.5f, 0.875f * 0.5f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _rb.gravityScale = 0.0f;
                if (p_type == PROJECTILE_TYPE.PHALANX_V_SHOT) {
                    _SetGraphic(true, 22, null, null, true);
                    _fx_color = "ffd101";
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_v_shot"], 3, 0);
                    GraphicEffectFn = _GraphicEffect_Sparks;
                }
                else {
                    _SetGraphic(true, 24, null, null, true);
                    SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_clust_shard"], 2, 0);
                    GraphicEffectFn = _GraphicEffect_Dot;
                }
                break;
            case PROJECTILE_TYPE.PHALANX_CLUSTER:
                _UseSquareCollider(false);
                _cc.radius = 1 * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.gravityScale = 0.0f;
                _rb.isKinematic = true;
                _SetGraphic(true, 23, null, "fg_effects,200", true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_cluster"], 8, 0);
                _fx_color = GL.cyan_color;
                _fx_dir = DIRECTION.NONE;
                // These lines run after SetAttackerAttrs, which had set _state_phase to the bounce
                // count. Here it becomes phase 0 of the cluster state machine, and 15 becomes the
                // starting steering speed.
                _alt_top_spd = 15;
                _state_phase = 0;
                GraphicEffectFn = _ExtraStateFn_PhalanxCluster;
                break;
            case PROJECTILE_TYPE.PHALANX_HOMING_ALT:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(false);
                _cc.radius = 0.75f * 0.5f;
                _cc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _rb.gravityScale = 0.0f;
                _SetGraphic(true, 25, null, null, true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_homing_alt"], 3, 0);
                _fx_color = GL.yellow_color;
                _fx_dir = DIRECTION.NONE;
                // Resets the shared counter and the phase for _ExtraStateFn_PhalanxHoming2. Its
                // timing uses 3 - _life_duration, which matches the 3 s life set on the line
                // above.
                _misc_graphic_counter = 0;
                _state_phase = 0;
                GraphicEffectFn = _ExtraStateFn_PhalanxHoming2;
                break;
            case PROJECTILE_TYPE.PHALANX_FEATHER_CCW:
            case PROJECTILE_TYPE.PHALANX_FEATHER_CW:
                this.tag = GL.tag_ignore;
                _UseSquareCollider(true);
                _bc.size = new Vector2(2.75f, 0.625f);
                _bc.offset = Vector2.zero;
                _rb.isKinematic = true;
                _rb.gravityScale = 0.0f;
                _SetGraphic(true, 26, null, "fg_tiles,30", true);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_phalanx_feather"], 10.1f, 0);
                // CW and CCW differ only in the hook, which turns the whole transform by +4 or -4
                // degrees per step.
                if (p_type == PROJECTILE_TYPE.PHALANX_FEATHER_CW) {
                    GraphicEffectFn = _ExtraStateFn_PhalanxFeather_CW;
                } else {
                    GraphicEffectFn = _ExtraStateFn_PhalanxFeather_CCW;
                }
                break;
            case PROJECTILE_TYPE.NONE:
                // NONE gets the none stat and a 0.1 s life but no collider, rigidbody or graphic
                // setup, so it keeps whatever the pooled object last had, and _SetGraphicAgain
                // reapplies the previous _debug_anim_id. InformAttackResult ignores this type.
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["none"], 0.1f, 0);
                break;
            default:
                // Every named enum value has a case, so only an integer cast to an undefined value
                // reaches this throw.
                throw new Exception("SetProjectileType doesn't recognize requested enum PROJECTILE_TYPE");
        }
        // Reapplies the last graphic id after the switch. When a case called _SetGraphic more than
        // once, this is the id that stays.
        _SetGraphicAgain();
        return this;
    }
    /// <summary>
    /// Applies _debug_anim_id the same way _SetGraphic did, choosing the path by whether the
    /// animator is enabled right now.
    /// </summary>
    private void _SetGraphicAgain() {
        if (_anim.enabled) {
            _anim.SetInteger(GL.anim, _debug_anim_id);
        } else {
            _sprite.sprite = PT2.sprite_lib.projectile_sprites[_debug_anim_id];
        }
        
    }
    /// <summary>
    /// Sets tint, sprite, sorting and material. Animated graphics enable the animator and select
    /// the state through the GL.anim integer parameter. Static graphics disable the animator and
    /// assign projectile_sprites at the same id directly. A null color means white. A null render
    /// order means sort_layer_game_objects at order 56; otherwise the string is passed to
    /// GL.ResolveSpriteRenderOrder. use_all_bright chooses between the two light_eng material
    /// groups.
    /// </summary>
    private void _SetGraphic(bool is_animated, int anim_sprite_id, string string_color = null, string sprite_render_order = null, bool use_all_bright = true) {
        _sprite.color = (string_color == null ? Color.white : GL.C_HexToColor(string_color));

        _debug_anim_id = anim_sprite_id;
        if (is_animated) {
            _anim.enabled = true;
            _anim.SetInteger(GL.anim, anim_sprite_id);
        } else {
            _anim.enabled = false;
            _sprite.sprite = PT2.sprite_lib.projectile_sprites[anim_sprite_id];
        }

        if (sprite_render_order == null) {
            _sprite.sortingLayerID = GL.sort_layer_game_objects;
            _sprite.sortingOrder = 56;
        } else {
            GL.ResolveSpriteRenderOrder(_sprite, sprite_render_order);
        }

        _sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
    }
    /// <summary>
    /// Enables exactly one of the two colliders: true selects the box, false the circle.
    /// </summary>
    private void _UseSquareCollider(bool use_square) {
        _bc.enabled = use_square;
        _cc.enabled = !use_square;
    }



    /// <summary>
    /// Gets a light from PT2.light_eng.RequestBulbLight, sets its type and parents it to the
    /// projectile at local depth z_val (default -2), so it follows the projectile until _CleanLight
    /// detaches and recycles it. Returns this for chaining.
    /// </summary>
    public ProjectileLogic GetLight(Color32 color, float range = 5f, float intensity = 1.5f, float z_val = -2f, 
        LightType light_type = UnityEngine.LightType.Point) {
        proj_light = PT2.light_eng.RequestBulbLight(color, range, intensity);
        proj_light.type = light_type;
        proj_light.transform.parent = this._transform;
        proj_light.transform.localPosition = new Vector3(0, 0, z_val);

        return this;
    }

    /// <summary>
    /// Replaces the hitbox's team and attack stats, loads the bounce count into _state_phase and
    /// the lifetime into _life_duration, and clears the ground-clipping count. It then activates
    /// the hitbox with the lifetime plus 0.1 s and initial_delay. Anything written to attack_stats
    /// before this call stays on the old stats, so knock-back and OuterMod changes must come after
    /// it.
    /// </summary>
    public ProjectileLogic SetAttackerAttrs(Hitbox.TEAM_ORIENTATION team_orientation, Hitbox.AttackStat attack_stat, 
        float duration_of_projectile, int allowed_num_bounces, float initial_delay = 0f) {
        _hitbox.team_orientation = team_orientation;
        _hitbox.attack_stats = attack_stat;
        _state_phase = allowed_num_bounces;
        _life_duration = duration_of_projectile;
        _frames_clipping_thru_ground = 0;
        _hitbox.Activate(duration_of_projectile + 0.1f, initial_delay);
        return this;
    }

    /// <summary>
    /// Writes knock-back angle and variance onto the current attack stats, stores gravity, facing
    /// and per-step spin, then installs a mover with its starting velocity and rotates the
    /// transform to proj_euler_angle. When face_right is false, GL.flipped_x becomes the local
    /// scale; several reactions read the sign of localScale.x to place effects ahead of the
    /// projectile. Must follow SetProjectileType, or its SetAttackerAttrs discards these knock-back
    /// values.
    /// </summary>
    public ProjectileLogic SetMovement(PROJECTILE_MOVE movement_type, Vector2 velocity,
                float knock_angle = 0f, float proj_euler_angle = 0, float gravity = 0f, bool face_right = true, 
                float rotate_each_frame = 0, float knock_angle_variance = 0f) {
        _hitbox.attack_stats.knock_back_angle = knock_angle;
        _hitbox.attack_stats.knock_back_angle_variance = knock_angle_variance;
        _gravity = gravity;
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        _rotate_each_frame = rotate_each_frame;
        switch (movement_type) {
            case PROJECTILE_MOVE.STRAIGHT:
                MovementFn = _MoveFn_Straight;
                _velocity = velocity;
                _transform.localEulerAngles = new Vector3(0,0,proj_euler_angle);
                break;
            case PROJECTILE_MOVE.GRAVITY_THROWN:
                MovementFn = _MoveFn_Parabolic;
                _velocity = velocity;
                _transform.localEulerAngles = new Vector3(0,0,proj_euler_angle);
                break;
            case PROJECTILE_MOVE.STRAIGHT_BUILDUP:
                MovementFn = _MoveFn_StraightBuildup;
                _goal_velocity = velocity;
                // Buildup starts at 1% of the goal; a goal of (20, 0) starts at (0.2, 0).
                _velocity = 0.01f * velocity;
                _transform.localEulerAngles = new Vector3(0,0,proj_euler_angle);
                break;
            default:
                // Reached only by a PROJECTILE_MOVE integer cast to an undefined value.
                throw new Exception("Unsupported PROJECTILE_MOVEMENT requested! Make sure you're using the right projectile SetMovement function!");
        }
        return this;
    }

    /// <summary>
    /// Advances the projectile as if num_updates physics steps had passed. For the straight mover
    /// it moves the transform directly by velocity × fixedDeltaTime × steps, and use_float_value
    /// allows a fractional count through float_num_updates; velocity (10, 0), fixedDeltaTime 0.02
    /// and 3 steps move it 0.6 units right. Any other mover is called num_updates times, so gravity
    /// and buildup accumulate, and the float count is ignored.
    /// </summary>
    public void SimulateForward(int num_updates, bool use_float_value = false, float float_num_updates = 1.0f) {
        if (MovementFn == _MoveFn_Straight) {
            if (use_float_value) {
                _transform.position += new Vector3(_velocity.x * Time.fixedDeltaTime * float_num_updates, _velocity.y * Time.fixedDeltaTime * float_num_updates, 0);
            } else {
                _transform.position += new Vector3(_velocity.x * Time.fixedDeltaTime * num_updates, _velocity.y * Time.fixedDeltaTime * num_updates, 0);
            }
        } else if (MovementFn != null) {
            while (num_updates > 0) {
                MovementFn();
                num_updates--;
            }
        }
    }

    /// <summary>
    /// Adds _gravity × deltaTime to vertical velocity, then moves by the new velocity. For example,
    /// vy 10, gravity -15 and deltaTime 0.02 give vy 9.7 and a rise of 0.194 this step. Inside
    /// FixedUpdate, Time.deltaTime equals the fixed step.
    /// </summary>
    private void _MoveFn_Parabolic() {
        _velocity.y += _gravity * Time.deltaTime;
        _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
    }
    private void _MoveFn_Straight() {
        _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
    }
    /// <summary>
    /// While below the goal speed, multiplies velocity by _gravity each step and snaps to
    /// _goal_velocity once the goal's magnitude is reached. With goal magnitude 10, start 0.1 and
    /// factor 1.2, step 25 gives about 9.54 and step 26 gives about 11.45, so full speed arrives on
    /// step 26. A factor of 1 or less never reaches the goal. A zero goal skips the block, because
    /// 0 &lt; 0 is false.
    /// </summary>
    private void _MoveFn_StraightBuildup() {
        float magnitude_flying_toward_goal = _goal_velocity.magnitude;
        if (_velocity.magnitude < magnitude_flying_toward_goal) {
            _velocity *= _gravity;
            if (_velocity.magnitude >= magnitude_flying_toward_goal) {
                _velocity = _goal_velocity;
            }
        }
        _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
    }
    private void _MoveFn_StraightScan() {
        float dist = Mathf.Abs(_velocity.x * Time.deltaTime);
        RaycastHit2D hit_info;
        if (_velocity.x < 0) {
            hit_info = Physics2D.Raycast(_transform.position + new Vector3(-1f, 0, 0), _velocity, dist, 
            GL.mask_GROUND | GL.mask_HURTBOX); 
        } else {
            hit_info = Physics2D.Raycast(_transform.position + new Vector3(1f, 0, 0), _velocity, dist, 
            GL.mask_GROUND | GL.mask_HURTBOX); 
        }
        if (hit_info) {
            float frac_full_move = hit_info.distance / dist;
            _rb.MovePosition(_rb.position + new Vector2(_velocity.x * (Time.deltaTime * frac_full_move), _velocity.y * Time.deltaTime));
        } else {
            _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
        }
    }

    /// <summary>
    /// Emits on every fourth call: the counter climbs to 4, emits, then resets to 0. The gale
    /// missile gets a custom graphic burst with random rotation and scale tweens; every other type
    /// gets a cloud in _fx_color and _fx_dir.
    /// </summary>
    private void _GraphicEffect_Smoke() {
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3) {
            _misc_graphic_counter = 0;
            if (projectile_type == PROJECTILE_TYPE.P1_GALE_MISSILE) {
                var scale_vec = new Vector3(0.7f, 0.7f, 0.7f);
                PT2.p_g.NEWTYPE_GraphicBurst(true, 8, _transform.position, GL.C_HexToColor(_fx_color), 0.5f, 360f*UnityEngine.Random.value, 0.5f, 0.3f)
                                .SetMotion_CustomTweens(
                                    new Vector3(0, 0.25f, 0f), 0.7f, 0.35f, 360f * UnityEngine.Random.value, 
                                    scale_vec, scale_vec, 0f, new Vector3(0, 0.25f, 0f)
                                );
            }
            else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.5f * Vector2.one, 
                            _fx_dir, _fx_color);
            }
        }
    }
    /// <summary>
    /// Steers toward PT2.gale_script's position. The target direction at speed 15 is blended 5%
    /// into the current velocity each step, and the blend goes through GL.M_Vector2MakeSum1 and is
    /// scaled by top_speed. Knock-back always follows the angle to the target. The trail runs first
    /// and uses smoke, its default.
    /// </summary>
    private void _ExtraStateFn_PhalanxHoming() {
        _GraphicEffect_AirSplitter2();
        float top_speed = 15f;
        float turn_lerp = 0.05f;
        float angle_to_phalanx = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
        Vector2 vector_to_phalanx = GL.M_AngleToVector2(angle_to_phalanx, top_speed);
        _hitbox.attack_stats.knock_back_angle = angle_to_phalanx;

        _velocity = Vector2.Lerp(_velocity, vector_to_phalanx, turn_lerp);
        _velocity = top_speed * GL.M_Vector2MakeSum1(_velocity);
    }
    /// <summary>
    /// Three phases timed by time_alive = 3 - _life_duration. Phase 0 homes like the basic homing
    /// shot until 0.65 s, then halts and enters phase 10 with knock-back set to 90 degrees. After
    /// 1.15 s it aims once at PT2.gale_script's position at speed 28, switches animator state,
    /// spins at -20 degrees per step and enters phase 20, which only trails particles. A hit or
    /// expiry goes through _HandlePhalanxHomingRxn2 in any phase.
    /// </summary>
    private void _ExtraStateFn_PhalanxHoming2() {
        float time_alive = 3f - _life_duration;
        if (_state_phase == 0) {
            _GraphicEffect_AirSplitter2(false);
            float top_speed = 15f;
            float turn_lerp = 0.05f;
            float angle_to_phalanx = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
            _hitbox.attack_stats.knock_back_angle = angle_to_phalanx;
            Vector2 vector_to_phalanx = GL.M_AngleToVector2(angle_to_phalanx, top_speed);

            _velocity = Vector2.Lerp(_velocity, vector_to_phalanx, turn_lerp);
            _velocity = top_speed * GL.M_Vector2MakeSum1(_velocity);
            if (time_alive > 0.65f) {
                _state_phase = 10;
                // The spin slows by 1% only once, at the moment it halts.
                _rotate_each_frame *= 0.99f;
                _velocity = Vector2.zero;
                _hitbox.attack_stats.knock_back_angle = 90f;
            }
        }
        if (_state_phase == 10 && time_alive > 1.15f) {
            _state_phase = 20;
            float angle_to_phalanx = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
            _velocity = GL.M_AngleToVector2(angle_to_phalanx, 28);
            _hitbox.attack_stats.knock_back_angle = angle_to_phalanx;
            // The spark burst passes the new dash velocity to the particle call at the moment of
            // launch.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, _velocity, DIRECTION.UP, GL.green_color);
            _anim.SetInteger(GL.anim, 28);
            _rotate_each_frame = -20f;
        }
        if (_state_phase == 20) {
            _GraphicEffect_AirSplitter2(false);
        }
    }
    /// <summary>
    /// Turns the whole transform, collider included, by -4 degrees per step; the CW hook below uses
    /// +4.
    /// </summary>
    private void _ExtraStateFn_PhalanxFeather_CCW() {
        _transform.localEulerAngles = new Vector3(0, 0, _transform.localEulerAngles.z - 4);
    }
    private void _ExtraStateFn_PhalanxFeather_CW() {
        _transform.localEulerAngles = new Vector3(0, 0, _transform.localEulerAngles.z + 4);
    }
    /// <summary>
    /// Runs for the 0.25 s left after a feather hit. true_time goes from 0 to 1 as _life_duration
    /// falls from 0.25 to 0. Alpha stays 1 for the first half, then falls as _life_duration /
    /// 0.125; 0.0625 s left gives true_time 0.75 and alpha 0.5. Each step the sprite jumps to one
    /// of four offsets 0.125 units away or to the center, 20% each, while its scale grows from 0.75
    /// to 1.5.
    /// </summary>
    private void _ExtraStateFn_PhalanxFeather_Exit() {
        {
            float true_time = (0.25f - _life_duration) / 0.25f;
            float gradual_fade = true_time < 0.5f ? 1 : _life_duration / 0.125f;
            _sprite.color = new Color(1, 1, 1, gradual_fade);
            float rand_val = UnityEngine.Random.value;
            if (rand_val < 0.2f) {
                _sprite.transform.localPosition = new Vector3(0, 0.125f, 0);
            } else if (rand_val < 0.4f) {
                _sprite.transform.localPosition = new Vector3(0, -0.125f, 0);
            }
            else if (rand_val < 0.6f) {
                _sprite.transform.localPosition = new Vector3(0.125f, 0f, 0);
            }
            else if (rand_val < 0.8f) {
                _sprite.transform.localPosition = new Vector3(-0.125f, 0f, 0);
            }
            else {
                _sprite.transform.localPosition = Vector3.zero;
            }
            _sprite.transform.localScale = Vector3.Lerp(new Vector3(0.75f, 0.75f, 1f), new Vector3(1.5f, 1.5f, 1f), true_time);
        }
    }
    /// <summary>
    /// Four phases timed by _misc_graphic_counter, with steering at _alt_top_spd after the phase
    /// checks. A phase that ends on a step also starts the next phase's block in the same call,
    /// because the later checks see the new value. Phase 0 lasts 176 steps and decays speed by 0.4%
    /// per step, so 15 × 0.996^176 is about 7.4 when it ends, with a cloud every third step. The
    /// phases after it are described where they begin.
    /// </summary>
    private void _ExtraStateFn_PhalanxCluster() {
        _misc_graphic_counter++;
        if (_state_phase == 0) {
            _alt_top_spd *= 0.996f;
            if (_misc_graphic_counter > 175) {
                _anim.speed = 0.75f;
                _misc_graphic_counter = 0;
                _state_phase = 5;
            }
            if (_misc_graphic_counter % 3 == 0) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.NONE, GL.cyan_color);
            }
        }
        // Phase 5 multiplies speed by about 0.896 per step, so the 7.4 left after phase 0 falls to
        // about 0.03 over its 51 steps. It also damps the spin. At the end it shakes the sprite,
        // plays a sound and zeroes every rotation.
        if (_state_phase == 5) {
            _alt_top_spd *= 0.996f;
            _alt_top_spd *= 0.9f;
            _rotate_each_frame *= 0.98f;
            if (_misc_graphic_counter > 50) {
                _misc_graphic_counter = 0;
                _state_phase = 10;
                PT2.juicer.J_ShakeZero(_sprite_transform, 1f, 0.0625f, LeanTweenType.linear, null);
                PT2.sound_g.PlayUncommonSfx("megalith_prefire", _transform.position, 1f, 0.4f, 0.7f, 0f);
                _transform.localEulerAngles = Vector3.zero;
                _sprite_transform.localEulerAngles = Vector3.zero;
                _rotate_each_frame = 0;
            }
            if (_misc_graphic_counter % 6 == 0) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.NONE, GL.cyan_color);
            }
        }
        // Phase 10 grows the sprite by 0.5% per step and cycles clouds up, down, left and right by
        // counter mod 4. After 26 steps it sets speed to zero, changes animation and enters phase
        // 15.
        if (_state_phase == 10) {
            _sprite_transform.localScale = new Vector3(_sprite_transform.localScale.x * 1.005f, 
                                                       _sprite_transform.localScale.y * 1.005f, 1f);
            _alt_top_spd *= 0.995f;
            if (_misc_graphic_counter > 25) {
                _misc_graphic_counter = 0;
                _state_phase = 15;
                _alt_top_spd = 0;
                _anim.SetInteger(GL.anim, 27);
            }
            if (_misc_graphic_counter % 4 == 0) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.65f * Vector2.one, DIRECTION.UP, GL.cyan_color);
            }
            else if (_misc_graphic_counter % 4 == 1) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.65f * Vector2.one, DIRECTION.DOWN, GL.cyan_color);
            }
            else if (_misc_graphic_counter % 4 == 2) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.65f * Vector2.one, DIRECTION.LEFT, GL.cyan_color);
            } 
            else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.65f * Vector2.one, DIRECTION.RIGHT, GL.cyan_color);
            }
        }
        // Phase 15 keeps growing the sprite and bursts through _HandlePhalanxCluster once the
        // counter passes 25, using the shared expiry result.
        if (_state_phase == 15) {
            _sprite_transform.localScale = new Vector3(_sprite_transform.localScale.x * 1.005f, 
                                                       _sprite_transform.localScale.y * 1.005f, 1f);
            if (_misc_graphic_counter > 25) {
                _HandlePhalanxCluster(_lifetime_expired_result);
            }
        }

        // Steering runs in every phase. Once _alt_top_spd is zero, the final line scales the
        // velocity to zero and the cluster holds still.
        float turn_lerp = 0.05f;
        float angle_to_phalanx = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
        Vector2 vector_to_phalanx = GL.M_AngleToVector2(angle_to_phalanx, _alt_top_spd);

        _velocity = Vector2.Lerp(_velocity, vector_to_phalanx, turn_lerp);
        _velocity = _alt_top_spd * GL.M_Vector2MakeSum1(_velocity);
    }
    private void _ExtraStateFn_PhalanxShield() {
        float timer = 60 - _life_duration;
        timer *= 2;
        Vector3 base_pt = PT2.director.name_transform_map["phalanx"].GetComponent<PhalanxLogic>().mouth_barrel_transform.position;
        Vector3 end_pt = PT2.director.name_transform_map["phalanx"].position;
        Vector3 clockwise_pt = Vector3.Lerp(base_pt, end_pt, Mathf.Min(0.25f * timer, 1f));
        float random_spin_offset = timer * 140f;
        float spperr = Mathf.Min(4f, timer);
        _transform.position = GL.M_GetPointOnCircle(clockwise_pt, spperr, random_spin_offset);
    }
    /// <summary>
    /// On every fourth call, spawns two lingering particles 1.5 units ahead in the facing
    /// direction, taken from the sign of localScale.x: one with Vector2.up and one with its
    /// negation.
    /// </summary>
    private void _GraphicEffect_AirSplitter() {
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3) {
            _misc_graphic_counter = 0;
            Vector3 scoot = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 1.5f : -1.5f), _transform.position.y, 0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, scoot, 2, Vector2.up, 
                        _fx_dir, _fx_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, scoot, 2, -Vector2.up, 
                        _fx_dir, _fx_color);
        }
    }
    /// <summary>
    /// Six-call cycle: one particle at count 3 with the upward direction and one at count 6 with
    /// the downward one, then the counter resets. use_smoke chooses clouds in _fx_color over
    /// lingering particles.
    /// </summary>
    private void _GraphicEffect_AirSplitter2(bool use_smoke = true) {
        _misc_graphic_counter++;
        if (_misc_graphic_counter == 3) {
            if (use_smoke) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.UP, _fx_color);
            } else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, _transform.position, 2, Vector2.up, 
                        _fx_dir, _fx_color);
            }

        }
        if (_misc_graphic_counter > 5) {
            if (use_smoke) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.DOWN, _fx_color);
            } else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, _transform.position, 2, -Vector2.up, 
                        _fx_dir, _fx_color);
            }
            _misc_graphic_counter = 0;
        }
    }
    /// <summary>
    /// Every fourth call, one lingering particle is placed at a deviated position from
    /// GL.M_GetLocationWithDevi and given a deviated direction.
    /// </summary>
    private void _GraphicEffect_Sparks() {
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3) {
            _misc_graphic_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, Vector2.one), 2, GL.M_GetLocationWithDevi(Vector2.zero, Vector2.one), 
                        _fx_dir, _fx_color);
        }
    }
    /// <summary>
    /// Same period as _GraphicEffect_Sparks, but the particle gets Vector2.zero as its direction.
    /// </summary>
    private void _GraphicEffect_Sparks2() {
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3) {
            _misc_graphic_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, Vector2.one), 2, Vector2.zero, 
                        _fx_dir, _fx_color);
        }
    }
    /// <summary>
    /// Every fourth call, one lingering particle at the projectile's own position.
    /// </summary>
    private void _GraphicEffect_Dot() {
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3) {
            _misc_graphic_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, _transform.position, 2, Vector2.zero, 
                        _fx_dir, _fx_color);
        }
    }

    /// <summary>
    /// Returns a light taken through GetLight. Null does nothing. A light already inactive in the
    /// hierarchy is only forgotten. An active light is unparented first so it stops following this
    /// object, then recycled. Either way the reference ends as null, so a second call does nothing.
    /// </summary>
    private void _CleanLight() {
        if (proj_light == null) {
            return;
        }

        if (!proj_light.gameObject.activeInHierarchy) {
            proj_light = null;
            return;
        }

        proj_light.transform.parent = null;
        proj_light.Recycle();
        proj_light = null;
    }

    void FixedUpdate() {
        // The lifetime counts down even on the step that ends it, and it can go below zero.
        _life_duration -= Time.deltaTime;
        // Skipped when the attack stat lets the projectile pass through ground. Only the center
        // point is tested. A step outside ground resets the count, so only three steps in a row
        // inside ground (count 3 > 2) force the PROJ_END reaction.
        if (_hitbox.attack_stats.proj_rxn_to_ground != Hitbox.PROJ_RXN_TO_GROUND.NO_RXN_PASS_THRU) {
            if (Physics2D.OverlapPoint(_transform.position, GL.mask_GROUND)) {
                _frames_clipping_thru_ground += 1;
            } else {
                _frames_clipping_thru_ground = 0;
            }

            if (_frames_clipping_thru_ground > 2) {
                _ForceProjectileToEnd();
            }
        }

        // Expiry wins over movement: on the expiring step the projectile neither moves nor runs
        // its hook.
        if (_life_duration <= 0) {
            _ProjLifeTimeExpired();   
        } else {
            // Hooks that steer change _velocity after this step's move, so the new heading takes
            // effect from the next step.
            MovementFn();
            if (GraphicEffectFn != null) {
                GraphicEffectFn();
            }
            if (_rotate_each_frame != 0) {
                _sprite.transform.localEulerAngles = new Vector3(0,0,_sprite.transform.localEulerAngles.z + _rotate_each_frame);
            }
            // Recorded only on live steps, for _ReflectProjectile's raycast.
            _previous_position = _transform.position;
        }
    }

    /// <summary>
    /// Decides what an expiring projectile does, passing the shared PROJ_END result to handlers.
    /// Explosive types burst, phalanx types run their hit reaction, and a group of arrows, rocks,
    /// webs and stars leaves a white cloud. Any type without a case just cleans up.
    /// SendOuterMessage also calls this for the plain javelin.
    /// </summary>
    private void _ProjLifeTimeExpired() {
        switch (projectile_type) {
            case PROJECTILE_TYPE.P1_GALE_MISSILE:
                // The gale missile explodes on expiry exactly as it would on a hit.
                _HandleP1KoboldMissile(_lifetime_expired_result, true);
                break;
            case PROJECTILE_TYPE.P1_GALE_BULLET:
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "ff0000");
                _CleanUp();
                break;

            case PROJECTILE_TYPE.P1_SLING_ROCK:
            case PROJECTILE_TYPE.P1_SLING_ROCK_2:
            case PROJECTILE_TYPE.P1_GALE_ARROW:
            case PROJECTILE_TYPE.P1_GALE_ARROW_2:
            case PROJECTILE_TYPE.P1_SHADOW_ARROW:
            case PROJECTILE_TYPE.P1_KNIGHT_ARROW:
            case PROJECTILE_TYPE.P1_KNIGHT_JAVELIN:
            case PROJECTILE_TYPE.P1_HARPY_FEATHER:
            case PROJECTILE_TYPE.P1_JAV_PARTICLE:
            case PROJECTILE_TYPE.P1_NINJA_STAR:
            case PROJECTILE_TYPE.P1_QUEEN_WEB:
            case PROJECTILE_TYPE.P1_QUEEN_WEB_2:
            case PROJECTILE_TYPE.P1_BORG_FIRE:
            case PROJECTILE_TYPE.P1_SHADOW_ROCK:
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, GL.white_color);
                _CleanUp();
                break;
            case PROJECTILE_TYPE.P1_SHADOW_JAVELIN:
                _CleanUp();
                break;

            case PROJECTILE_TYPE.P1_JAVELIN:
            case PROJECTILE_TYPE.P1_JAVELIN_CHARGED:
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, GL.white_color);
                _CleanUp();
                break;

            case PROJECTILE_TYPE.P1_ARBOAR_SPORE:
            case PROJECTILE_TYPE.P1_ARBOAR_SPLINT:
                // Both spores and splints pass true here, so a spore that times out pops without
                // white bits or splinters.
                _HandleSporeRxn(_lifetime_expired_result, true);
                break;

            case PROJECTILE_TYPE.P1_WHELP_ROCK:
            case PROJECTILE_TYPE.P1_ARBOAR_ROCK:
            case PROJECTILE_TYPE.P1_BOAR_ROCK:
            case PROJECTILE_TYPE.P1_TROLL_ROCK:
                _HandleEnemyRockRxn(_lifetime_expired_result);
                break;

            case PROJECTILE_TYPE.P1_FIRE_SPIT:
                _HandleFireFishSpit(_lifetime_expired_result);
                break;
            case PROJECTILE_TYPE.PHALANX_HOMING:
                _HandlePhalanxHomingRxn(_lifetime_expired_result);
                break;
            case PROJECTILE_TYPE.PHALANX_HOMING_ALT:
                _HandlePhalanxHomingRxn2(_lifetime_expired_result);
                break;
            case PROJECTILE_TYPE.PHALANX_CLUSTER:
                _HandlePhalanxCluster(_lifetime_expired_result);
                break;
            case PROJECTILE_TYPE.PHALANX_CLUSTER_SHARD:
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.UP, GL.cyan_color);
                _CleanUp();
                break;
            case PROJECTILE_TYPE.PHALANX_BOMBARD:
                _HandleP1PhalanxBomb(_lifetime_expired_result);
                break;
            // Lasers, bullets, darts, feathers and the rest with no case end silently.
            default:
                _CleanUp();
                break;

        }
    }

    /// <summary>
    /// Entry point for hit reports, called from outside and also internally by
    /// _ForceProjectileToEnd. Once _cleaned_up is set, every report is ignored. Every type
    /// SetProjectileType can store has a case, so the throwing default is reached only by the two
    /// folded variant values or an undefined cast.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result) {
        if (_cleaned_up) { return; }
        switch (projectile_type) {
            case PROJECTILE_TYPE.NONE:
                return;
            case PROJECTILE_TYPE.BLUE_LASER_BEAM:
                _HandleBlueLaserRxn(attack_result);
                return;
            case PROJECTILE_TYPE.VOLT_BALL:
                _HandleVoltBallRxn(attack_result);
                return;
            case PROJECTILE_TYPE.RED_LASER_BEAM:
                _HandleRedLaserRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_SLING_ROCK:
            case PROJECTILE_TYPE.P1_SLING_ROCK_2:
                _HandleSlingRockRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_BORG_FIRE:
            case PROJECTILE_TYPE.P1_SHADOW_ROCK:
                _HandleBorgFireRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_SHADOW_JAVELIN:
                _HandleShadowJavelinRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_JAVELIN:
            case PROJECTILE_TYPE.P1_JAVELIN_CHARGED:
                _HandleJavelinRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_ARBOAR_SPORE:
                // A spore passes false so it may split; a splint passes true so it never splits
                // again.
                _HandleSporeRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_ARBOAR_SPLINT:
                _HandleSporeRxn(attack_result, true);
                return;
            case PROJECTILE_TYPE.P1_WHELP_ROCK:
            case PROJECTILE_TYPE.P1_ARBOAR_ROCK:
            case PROJECTILE_TYPE.P1_BOAR_ROCK:
            case PROJECTILE_TYPE.P1_TROLL_ROCK:
                _HandleEnemyRockRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_KNIGHT_JAVELIN:
                _HandleP1ThrownSpear(attack_result);
                return;
            case PROJECTILE_TYPE.P1_TROLL_NET:
            case PROJECTILE_TYPE.P1_QUEEN_WEB:
            case PROJECTILE_TYPE.P1_QUEEN_WEB_2:
                _HandleP1QueenWeb(attack_result);
                return;
            case PROJECTILE_TYPE.P1_GALE_ARROW:
            case PROJECTILE_TYPE.P1_GALE_ARROW_2:
            case PROJECTILE_TYPE.P1_SHADOW_ARROW:
                _HandleP1GaleArrow(attack_result);
                return;
            case PROJECTILE_TYPE.P1_BLOW_DART:
            case PROJECTILE_TYPE.P1_CACTI_DART:
            case PROJECTILE_TYPE.P1_MUTANT_DART:
            case PROJECTILE_TYPE.P1_KNIGHT_ARROW:
            case PROJECTILE_TYPE.P1_PLATE_ARROW:
            case PROJECTILE_TYPE.P1_HARPY_FEATHER:
                _HandleP1ArrowRxn(attack_result);
                return;
            case PROJECTILE_TYPE.P1_BIT_BOT_BULLET:
            case PROJECTILE_TYPE.P1_TURRET_BULLET:
            case PROJECTILE_TYPE.PHALANX_V_SHOT:
            case PROJECTILE_TYPE.PHALANX_CLUSTER_SHARD:
                // players_bullet false gives the enemy-colored rays; only the javelin particle
                // passes true.
                _HandleBitBotRxn(attack_result, false);
                return;
            case PROJECTILE_TYPE.PHALANX_HOMING:
                _HandlePhalanxHomingRxn(attack_result);
                return;
            case PROJECTILE_TYPE.PHALANX_CLUSTER:
                _HandlePhalanxCluster(attack_result);
                return;
            case PROJECTILE_TYPE.PHALANX_FEATHER_CCW:
            case PROJECTILE_TYPE.PHALANX_FEATHER_CW:
                _HandlePhalanxFeather(attack_result);
                return;
            case PROJECTILE_TYPE.PHALANX_HOMING_ALT:
                _HandlePhalanxHomingRxn2(attack_result);
                return;
            case PROJECTILE_TYPE.P1_JAV_PARTICLE:
                _HandleBitBotRxn(attack_result, true);
                return;
            case PROJECTILE_TYPE.P1_NINJA_STAR:
            case PROJECTILE_TYPE.P1_BOSS_STAR:
                _HandleP1NinjaStar(attack_result);
                return;
            case PROJECTILE_TYPE.P1_ACID_SPIT:
                _HandleP1Acid(attack_result);
                return;
            
            case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1:
                _HandleP1SlimeBossSpit(attack_result, false);
                return;
            case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2:
                _HandleP1SlimeBossSpit(attack_result, true);
                return;
            case PROJECTILE_TYPE.P1_LAVA_ROCK:
                _HandleP1LavaRock(attack_result);
                return;
            case PROJECTILE_TYPE.P1_CHANDELIER:
                _HandleP1Chandelier(attack_result);
                return;
            case PROJECTILE_TYPE.P1_FIRE_SPIT:
                _HandleFireFishSpit(attack_result);
                return;
            case PROJECTILE_TYPE.P1_HARPY_WOOD:
                // harpy_rock_type values: 0 for wood, 1 for rock, 2 for bomb.
                _HandleP1HarpyObj(attack_result, 0);
                return;
            case PROJECTILE_TYPE.P1_HARPY_ROCK:
                _HandleP1HarpyObj(attack_result, 1);
                return;
            case PROJECTILE_TYPE.PHALANX_NEST:
                _HandleP1PhalanxNest(attack_result);
                return;
            case PROJECTILE_TYPE.P1_HARPY_BOMB:
                _HandleP1HarpyObj(attack_result, 2);
                return;
            case PROJECTILE_TYPE.P1_FELL_ROCK:
            case PROJECTILE_TYPE.P1_FELL_ROCK_2:
            case PROJECTILE_TYPE.P1_FELL_ROCK_3:
                _HandleP1FellDugRock(attack_result, false);
                return;
            case PROJECTILE_TYPE.P1_FELL_ROCK_4:
                // The fourth fell rock passes its own cloud color string; the other fell rocks
                // leave it null.
                _HandleP1FellDugRock(attack_result, false, "783d73");
                return;
            case PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER:
                _HandleP1BossToadRock(attack_result, false);
                return;
            case PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK:
                _HandleP1BossToadRock(attack_result, true);
                return;
            case PROJECTILE_TYPE.P1_DUG_ROCK:
                _HandleP1FellDugRock(attack_result, true);
                return;
            case PROJECTILE_TYPE.P1_PERRO_POO:
                _HandleP1PerroPoo(attack_result);
                return;
            case PROJECTILE_TYPE.P1_SHRAPNEL:
                _HandleP1Shrapnel(attack_result, true);
                return;
            case PROJECTILE_TYPE.PHALANX_SHRAPNEL:
                _HandleP1Shrapnel(attack_result, false);
                return;
            case PROJECTILE_TYPE.P1_KOBOLD_BULLET:
            case PROJECTILE_TYPE.P1_KOBOLD_BULLET_END:
            case PROJECTILE_TYPE.P1_SCRAPPER_BULLET:
            case PROJECTILE_TYPE.P1_SCRAPPER_BULLET_V2:
            case PROJECTILE_TYPE.P1_MOTHER_BULLET:
            case PROJECTILE_TYPE.P1_KATASH_BULLET:
            case PROJECTILE_TYPE.P1_PLATE_LASER:
            case PROJECTILE_TYPE.P1_WRECKER_LASER:
            case PROJECTILE_TYPE.P1_STELLANITE_BEAM:
                _HandleP1KoboldBullet(attack_result);
                return;
            case PROJECTILE_TYPE.P1_GALE_BULLET:
                _HandleP1GaleBullet(attack_result);
                return;
            case PROJECTILE_TYPE.P1_DURI_FRUIT_BULLET:
                _HandleP1DuriFruitBullet(attack_result);
                return;
            case PROJECTILE_TYPE.P1_KOBOLD_MISSILE:
            case PROJECTILE_TYPE.P1_KOBOLD_MISSILE2:
                _HandleP1KoboldMissile(attack_result, false);
                return;
            case PROJECTILE_TYPE.P1_GALE_MISSILE:
                _HandleP1KoboldMissile(attack_result, true);
                return;
            case PROJECTILE_TYPE.P1_MOTHER_MISSILE:
                _HandleP1MotherMissile(attack_result);
                return;
            case PROJECTILE_TYPE.PHALANX_BOMBARD:
                _HandleP1PhalanxBomb(attack_result);
                return;
            default:
                throw new Exception("Unimplemented RXN function for projectile!");
        }
    }

    private void _ReflectProjectile(Hurtbox.AttackResult attack_result) {
        // Spends a bounce. At zero, the projectile ends through the normal PROJ_END path instead
        // of bouncing.
        _state_phase--;
        if (_state_phase <= 0) {
            _ForceProjectileToEnd();
            return;
        }
        var unit_vel = GL.M_Vector2MakeSum1(_velocity);
        // truncd_vel is the ratio between _velocity and its GL.M_Vector2MakeSum1 result. It is
        // read from the x component unless x is zero; then the y component is used, which avoids
        // dividing by zero.
        var truncd_vel = (_velocity.x != 0) ? Mathf.Abs(_velocity.x / unit_vel.x) : Mathf.Abs(_velocity.y / unit_vel.y);
        var forced_vel_travel =  _transform.position - _previous_position;
        // Casts along the last step's actual movement from _previous_position, up to 4 units,
        // against the layer mask the report came with.
        var hit_info = Physics2D.Raycast(_previous_position, forced_vel_travel, 4f, attack_result.collided_layer_mask);
        // On a hit, the travel is mirrored about the surface normal, reshaped and scaled by
        // truncd_vel, and the transform's rotation and the knock-back angle follow the new
        // heading. Without a hit the projectile keeps its old velocity, although the bounce is
        // still spent.
        if (hit_info) {
            _velocity = GL.M_Vector2MakeSum1(Vector3.Reflect(forced_vel_travel, hit_info.normal)) * truncd_vel;
            var rejected_angle = GL.M_Vector2ToAngle(_velocity);
            _transform.localEulerAngles = new Vector3(0,0,rejected_angle);
            _hitbox.attack_stats.knock_back_angle = rejected_angle;
        }
    }

    /// <summary>
    /// Builds a fresh result with only PROJ_END set and routes it through InformAttackResult.
    /// Clipping through ground or running out of bounces therefore ends each type with its usual
    /// reaction.
    /// </summary>
    private void _ForceProjectileToEnd() {
        var new_attack_result = new Hurtbox.AttackResult();
        new_attack_result.atk_status = Hitbox.ATK_STATUS.PROJ_END;
        InformAttackResult(new_attack_result);
    }

    /// <summary>
    /// PROJ_END, or a reflection with at most one bounce left, destroys the projectile. Otherwise
    /// it bounces and its knock-back becomes 70 degrees if it now moves right, 110 if left. Because
    /// the one-bounce case is killed here, _ReflectProjectile is only called with at least two
    /// bounces left and never reaches its own end path. PROJ_CONTINUE is ignored, and any other
    /// status leaves the projectile alive.
    /// </summary>
    private void _HandleBorgFireRxn(Hurtbox.AttackResult attack_result) {
        bool projectile_kill = false;
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            projectile_kill = true;
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED) {
            if (_state_phase <= 1) {
                projectile_kill = true;
            } else {
                PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, GL.M_RandomPitch(0.75f, 0.05f));
                _ReflectProjectile(attack_result);
                _hitbox.attack_stats.knock_back_angle = (_velocity.x > 0) ? 70f : 110f;
            }
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE) {
            return;
        }
        if (projectile_kill) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, GL.white_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.red_color);
            // The impact sound plays only when the report names no damaged party.
            if (attack_result.damaged_party == null) {
                PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, 0.9f);
            }
            _CleanUp();
        }
    }

    /// <summary>
    /// Same bounce rules as _HandleBorgFireRxn. Every report first calls GL.E_AlertNearbyAllies
    /// with 911 and a 7 × 5 area, even a PROJ_CONTINUE that is then ignored. The last reflection
    /// also calls BorrowHitboxUsingRef with the hitbox's _bc, 0.1f, its stats and its team before
    /// the rock breaks.
    /// </summary>
    private void _HandleSlingRockRxn(Hurtbox.AttackResult attack_result) {
        bool projectile_kill = false;
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(7f, 5f));
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            projectile_kill = true;
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED) {
            if (_state_phase <= 1) {
                PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
                projectile_kill = true;
            } else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1, Vector2.zero, DIRECTION.UP, "c2c2c2");
                PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                _ReflectProjectile(attack_result);
                _hitbox.attack_stats.knock_back_angle = (_velocity.x > 0) ? 70f : 110f;
            }
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE) {
            return;
        }
        if (projectile_kill) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
            if (attack_result.damaged_party == null) {
                PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, 0.9f);
            }
            _CleanUp();
        }
    }
    /// <summary>
    /// Ends on every report, including PROJ_CONTINUE. Only PROJ_END also calls BorrowHitboxUsingRef
    /// with the arrow's box collider, stats and team. The ally alert uses 911 and an 8 × 6 area.
    /// </summary>
    private void _HandleP1GaleArrow(Hurtbox.AttackResult attack_result) {
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(8f, 6f));
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.NONE);
        PT2.sound_g.PlayCommonSfx(197, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        _CleanUp();
    }
    /// <summary>
    /// Every report ends the projectile; the type only changes the particle calls. Cacti and mutant
    /// darts pass 1 for their bits, knight arrows pass 2 with white bits and a white cloud, and all
    /// others pass 3.
    /// </summary>
    private void _HandleP1ArrowRxn(Hurtbox.AttackResult attack_result) {
        if (projectile_type == PROJECTILE_TYPE.P1_CACTI_DART || projectile_type == PROJECTILE_TYPE.P1_MUTANT_DART) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1, Vector2.zero, DIRECTION.UP, "c2c2c2");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.NONE);
        } else if (projectile_type == PROJECTILE_TYPE.P1_KNIGHT_ARROW) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, GL.white_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.NONE, GL.white_color);
        } else {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.NONE);
        }
        PT2.sound_g.PlayCommonSfx(197, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        _CleanUp();
    }
    /// <summary>
    /// Casts 1.5 units along _velocity against ground and hurtboxes. If the first hit is a hurtbox
    /// flagged ipeas_only, that hurtbox is deactivated, the cast is repeated so it can reach what
    /// lies behind, and the hurtbox is reactivated. The result may be empty.
    /// </summary>
    private RaycastHit2D _SpecialJavelinScan(Vector3 javelin_scan_start) {
        var hit_info = Physics2D.Raycast(javelin_scan_start, _velocity, 1.5f, GL.mask_GROUND | GL.mask_HURTBOX);
        if (hit_info && (hit_info.collider.gameObject.layer == GL.num_layer_HURTBOX)) {
            var hit_info_hurtbox = hit_info.collider.GetComponent<Hurtbox>();
            if (hit_info_hurtbox.ipeas_only) {
                hit_info_hurtbox.Activate(false, 0, 0);
                hit_info = Physics2D.Raycast(javelin_scan_start, _velocity, 1.5f, GL.mask_GROUND | GL.mask_HURTBOX);
                hit_info_hurtbox.Activate(true, 0, 0);
                // Set back to true explicitly after Activate, so the flag ends as it began
                // whatever the reactivation did.
                hit_info_hurtbox.ipeas_only = true;
            }
        }
        return hit_info;
    }
    /// <summary>
    /// Plays spark and cloud effects at a point 0.65 units ahead in the facing direction, then
    /// reuses _JavelinRepelledRxn for the carcass and cleanup. The static throttle time is saved
    /// and restored around that call, so a shadow javelin's repel does not suppress a friendly
    /// javelin's repel effects during the next 0.1 s.
    /// </summary>
    private void _HandleShadowJavelinRxn(Hurtbox.AttackResult attack_result) {
        PT2.sound_g.PlayCommonSfx(102, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        var final_spark_spot = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 0.65f : -0.65f), _transform.position.y, 0);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, final_spark_spot, 0, Vector2.zero, DIRECTION.UP, GL.orange_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, final_spark_spot, -1, Vector2.one, (_velocity.x > 0) ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.white_color);
        float saved_repelled_time = _prev_javelin_repelled_time;
        _JavelinRepelledRxn(final_spark_spot);
        _prev_javelin_repelled_time = saved_repelled_time;
    }
    /// <summary>
    /// Time of the last repel effect from any javelin, shared by every instance, so repels less
    /// than 0.1 s apart play effects only once.
    /// </summary>
    private static float _prev_javelin_repelled_time = 0;
    /// <summary>
    /// Decides whether the javelin sticks, bounces off, explodes or breaks. A reflected report
    /// scans from the hitbox collider's center, then 0.0625 units above and below. Ground that is
    /// not stickable repels it, unless a charged javelin meets WEAK_ROCK, which explodes. Stickable
    /// ground, or ground without TerrainLogic, sets up the javelin tool there. A non-ground hit
    /// lends a friendly hitbox and explodes a charged javelin; no hit repels it 1 unit ahead.
    /// PROJ_END and PROJ_CONTINUE explode only the charged kind.
    /// </summary>
    private void _HandleJavelinRxn(Hurtbox.AttackResult attack_result) {
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(8f, 6f));
        var javelin_scan_start = _hitbox._bc.bounds.center;
        bool should_explode = false;
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED) {
            //This is a "pinkie zone check" of the bounds of the javelin as opposed to just _transform.position;
            var hit_info = _SpecialJavelinScan(javelin_scan_start);
            if (!hit_info) {
                hit_info = _SpecialJavelinScan(javelin_scan_start + new Vector3(0f, 2f * 0.03125f, 0));
            }
            if (!hit_info) {
                hit_info = _SpecialJavelinScan(javelin_scan_start + new Vector3(0f, -2f * 0.03125f, 0));
            }
            if (hit_info && (hit_info.collider.gameObject.layer == GL.num_layer_GROUND)) {
                var terrain_logic = hit_info.collider.gameObject.GetComponent<TerrainLogic>();
                if (terrain_logic != null && !terrain_logic._stickable) {
                    if (projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED && terrain_logic._hurt_material == Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK) {
                        PT2.sound_g.PlayCommonSfx(194, _transform.position, 1f, 0.3f, GL.M_RandomPitch(1.3f, 0.1f));
                        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION, javelin_scan_start, false);
                        _CleanUp();
                        return;
                    } else {
                        _JavelinRepelledRxn(hit_info.centroid);
                        return;
                    }
                } else {
                    // The tool object is disabled, moved to this position and then set with the
                    // velocity, the hit and the charged flag. The javelin itself still falls
                    // through to the sparks and cleanup below.
                    var gale_owp_tool = PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.P1_JAVELIN_TOOL);
                    var make_shift_owp_logic = gale_owp_tool.GetComponent<MakeShiftOWPLogic>();
                    make_shift_owp_logic.DisableJavelinOWP(true);
                    gale_owp_tool.transform.position = _transform.position;
                    make_shift_owp_logic.SetJavelinOWP(_velocity, hit_info, projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED);
                }
            } else {
                if (!hit_info) {
                    _JavelinRepelledRxn(new Vector2(_transform.localScale.x > 0 ? _transform.position.x + 1f : _transform.position.x - 1f, _transform.position.y));
                    return;
                } else {
                    PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, Hitbox.TEAM_ORIENTATION.FRIENDLY);
                    if (projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED) {
                        should_explode = true;
                    }
                }
            }
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END || attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE) {
            if (projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED) {
                should_explode = true;
            }
        }
        if (should_explode) {
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION, javelin_scan_start, false);
        } else {
            // A report against the hitbox mask also runs the repel reaction before the sparks.
            if (attack_result.collided_layer_mask == GL.mask_HITBOX) { _JavelinRepelledRxn(_transform.position); }
            
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, javelin_scan_start, 0, Vector2.zero, DIRECTION.UP, GL.orange_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, javelin_scan_start, -1, Vector2.one, (_velocity.x > 0) ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.white_color);
        }
        PT2.sound_g.PlayCommonSfx(102, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        _CleanUp();
    }
    /// <summary>
    /// Effects and a carcass with id -28 are produced only if more than 0.1 s has passed since any
    /// javelin's last repel; the projectile is cleaned up either way. The throw velocity is random,
    /// with x from -9 to 9 and y from 7.5 to 15. Random values 0.5 and then 0.2 give (0, 9). The
    /// carcass facing follows the sign of velocity x.
    /// </summary>
    private void _JavelinRepelledRxn(Vector2 collision_pt) {
        if (Time.time - _prev_javelin_repelled_time > 0.1f) {
            _prev_javelin_repelled_time = Time.time;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, 
                                            collision_pt, 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
            PT2.sound_g.PlayCommonSfx(194, _transform.position, 1f, 0.3f, GL.M_RandomPitch(1.3f, 0.1f));
            PT2.sound_g.PlayCommonSfx(92, _transform.position, 1f, 0.3f, GL.M_RandomPitch(1.1f, 0.1f));
            Vector2 random_throw_dir = new Vector2(-9 + 18 * UnityEngine.Random.value, 7.5f + 7.5f * UnityEngine.Random.value);
            PT2.item_gen.CreateCarcass( -28, _transform.position, random_throw_dir, true, _velocity.x < 0);
        }
        _CleanUp();
    }
    /// <summary>
    /// A spore shows white bits and, when the report names no damaged party, throws two splinters
    /// 0.65 units to the right and left and 0.75 units up. A splint skips both, so splinters never
    /// produce more splinters.
    /// </summary>
    private void _HandleSporeRxn(Hurtbox.AttackResult attack_result, bool is_splint = false) {
        if (!is_splint) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, GL.white_color);
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, GL.white_color);
        PT2.sound_g.PlayUncommonSfx("fire_fish_burst", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        if (attack_result.damaged_party == null && !is_splint) {
            BoarLogic.FireSporeSplinter(new Vector3(_transform.position.x + 0.65f, _transform.position.y + 0.75f, 0), true);
            BoarLogic.FireSporeSplinter(new Vector3(_transform.position.x - 0.65f, _transform.position.y + 0.75f, 0), false);
        }
        _CleanUp();
    }
    /// <summary>
    /// Every enemy rock breaks the same way on any report. The impact sound plays only when nothing
    /// was damaged.
    /// </summary>
    private void _HandleEnemyRockRxn(Hurtbox.AttackResult attack_result) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
        if (attack_result.damaged_party == null) {
            PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, 0.9f);
        }
        _CleanUp();
    }
    /// <summary>
    /// Plain stars always break. The boss star ignores a PROJ_CONTINUE report with no damaged party
    /// and breaks on anything else. The carcass with id -8 gets the same random throw range as the
    /// javelin's, and its facing follows the sign of the report's knock-back x.
    /// </summary>
    private void _HandleP1NinjaStar(Hurtbox.AttackResult attack_result) {
        if (projectile_type == PROJECTILE_TYPE.P1_BOSS_STAR) {
            bool not_landing = attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE;
            bool not_hitting = attack_result.damaged_party != null;
            if (not_landing && !not_hitting) { return; }
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
        PT2.sound_g.PlayUncommonSfx("p1_star_hit", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.3f, 0.05f));
        Vector2 random_throw_dir = new Vector2(-9 + 18 * UnityEngine.Random.value, 7.5f + 7.5f * UnityEngine.Random.value);
        PT2.item_gen.CreateCarcass( -8, _transform.position, random_throw_dir, true, attack_result.knock_back.x > 0);
        _CleanUp();
    }
    /// <summary>
    /// Keeps flying through a PROJ_CONTINUE report unless it damaged a FRIENDLY party or collided
    /// with exactly the liftable mask. Otherwise it breaks into a carcass with id -27, using the
    /// javelin's random throw range.
    /// </summary>
    private void _HandleP1ThrownSpear(Hurtbox.AttackResult attack_result) {
        bool not_landing = attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE;
        bool not_hitting = attack_result.damaged_party != null && attack_result.damaged_party.team_orientation == Hitbox.TEAM_ORIENTATION.FRIENDLY;
        bool not_hitting_wall = attack_result.collided_layer_mask == GL.mask_LIFTABLE;
        if (not_landing && !not_hitting && !not_hitting_wall) { return; }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
        PT2.sound_g.PlayUncommonSfx("p1_star_hit", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.3f, 0.05f));
        Vector2 random_throw_dir = new Vector2(-9 + 18 * UnityEngine.Random.value, 7.5f + 7.5f * UnityEngine.Random.value);
        PT2.item_gen.CreateCarcass( -27, _transform.position, random_throw_dir, true, _velocity.x < 0);
        _CleanUp();
    }
    /// <summary>
    /// Only a hit on a FRIENDLY party counts; any other report is ignored and the feather keeps
    /// turning. On a hit it stops, gets 0.25 s more life, changes animation, swaps its turn hook
    /// for the exit fade and scatters 8 lingering particles within 1 unit on each axis. When that
    /// time runs out, _ProjLifeTimeExpired has no feather case and just cleans up.
    /// </summary>
    private void _HandlePhalanxFeather(Hurtbox.AttackResult attack_result) {
        bool is_hitting = attack_result.damaged_party != null && attack_result.damaged_party.team_orientation == Hitbox.TEAM_ORIENTATION.FRIENDLY;
        if (!is_hitting) { return; }
        PT2.sound_g.PlayUncommonSfx("phalanx_feather", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        _velocity = Vector2.zero;
        _life_duration = 0.25f;
        _anim.SetInteger(GL.anim, 31);
        GraphicEffectFn = _ExtraStateFn_PhalanxFeather_Exit;
        for (int i = 0; i < 8; i++) {
            var rand_offset = new Vector3(this.transform.position.x-1+2*UnityEngine.Random.value, this.transform.position.y-1+2*UnityEngine.Random.value, 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, rand_offset, 0, Vector2.one, DIRECTION.UP, "a863db");
        }
    }
    /// <summary>
    /// A PROJ_CONTINUE report that damaged no FRIENDLY party and did not hit exactly the liftable
    /// mask is a landing check, not a capture. Anything else constricts: sound, a bits burst
    /// rotated with the sprite, clouds and cleanup.
    /// </summary>
    private void _HandleP1QueenWeb(Hurtbox.AttackResult attack_result) {
        bool not_landing = attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE;
        bool not_hitting = attack_result.damaged_party != null && attack_result.damaged_party.team_orientation == Hitbox.TEAM_ORIENTATION.FRIENDLY;
        bool not_hitting_wall = attack_result.collided_layer_mask == GL.mask_LIFTABLE;
        if (not_landing && !not_hitting && !not_hitting_wall) {
            // Only queen webs carry the dot hook, so on such a report they land as a creep of the
            // matching web type and end. The troll net returns and keeps flying.
            if (GraphicEffectFn == _GraphicEffect_Dot) {
                PT2.sound_g.PlayCommonSfx(39, _transform.position, 1f, 0f, GL.M_RandomPitch(1.45f, 0.05f));
                var factory_creep = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CREEP, _transform.position, DIRECTION.NONE);
                factory_creep.GetComponent<CreepLogic>().SetCreep(
                    projectile_type == PROJECTILE_TYPE.P1_QUEEN_WEB ? CreepLogic.CREEP_TYPE.P1_QUEEN_WEB : CreepLogic.CREEP_TYPE.P1_QUEEN_WEB_2, 
                    Vector2.zero);
                _CleanUp();
            }
            return;
        }
        PT2.sound_g.PlayUncommonSfx("rope_constrict", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));

        var bits_emitter = PT2.p_g.NEWTYPE_GraphicBurst(false, 41, _transform.position, Color.white, 1f, _sprite_transform.localEulerAngles.z, 
            0.125f, 0.125f);
        PT2.juicer.J_ScaleSineWobble(bits_emitter._transform, 0.125f, 1f, 2, LeanTweenType.linear, null);
        // A FRIENDLY victim gets the cloud and an X of two fading diagonals, each spanning 3 units
        // on both axes, centered on PT2.gale_script's position rather than on the web.
        if (not_hitting) {
            var smoke_spot = PT2.gale_script.GetTransform().position;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, smoke_spot, 2, Vector2.one, DIRECTION.UP, null);
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.FADING_LINE, new Vector3(smoke_spot.x-1.5f, smoke_spot.y+1.5f, 0), new Vector3(smoke_spot.x+1.5f, smoke_spot.y-1.5f, 0), GL.white_color);
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.FADING_LINE, new Vector3(smoke_spot.x+1.5f, smoke_spot.y+1.5f, 0), new Vector3(smoke_spot.x-1.5f, smoke_spot.y-1.5f, 0), GL.white_color);
        } else {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, null);
        }
        _CleanUp();
    }
    /// <summary>
    /// Always splashes and ends. Only a collision whose mask equals the ground mask exactly also
    /// leaves a poison ooze creep, which is given the current velocity.
    /// </summary>
    private void _HandleP1Acid(Hurtbox.AttackResult attack_result) {
        PT2.sound_g.PlayUncommonSfx("p1_poison_creep", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, "00ff00");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");
        if (attack_result.collided_layer_mask == GL.mask_GROUND) {
            var factory_creep = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CREEP, _transform.position, DIRECTION.NONE);
            factory_creep.GetComponent<CreepLogic>().SetCreep(CreepLogic.CREEP_TYPE.P1_POISON_OOZE, _velocity);
        }
        _CleanUp();
    }
    private void _HandleP1SlimeBossSpit(Hurtbox.AttackResult attack_result, bool is_poison_type) {
        if (is_poison_type) {
            // The splash color string matches the tint each spit got from _SetGraphic.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.3f * Vector2.one, DIRECTION.NONE, "49ff11");
        } else {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.3f * Vector2.one, DIRECTION.NONE, "4fccff");
        }
        
        bool can_spawn_more_slimes = true;
        if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemySlime")) {
            int current_slime_count = LevelBuildLogic.prefabs_in_memory["EnemySlime"].CountSpawned();
            can_spawn_more_slimes = current_slime_count > 10;
        } else {
            can_spawn_more_slimes = false;
        }
        var surface_result = GL.C_ScanXY_ForSurface(_transform.position, _velocity, GL.mask_GROUND_LIFTABLE, 5);
        //is falling down, height below is less than 1 tile and isn't an infinite platform
        bool is_stickable_slime = _velocity.y < 0 && Mathf.Abs(surface_result.y) < 1f && Mathf.Abs(surface_result.x) > 0.75f;
        if (!can_spawn_more_slimes && is_stickable_slime) {
            var factory_slime = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SLIME, 
                _transform.position, DIRECTION.NONE);
            factory_slime.GetComponent<SlimeLogic>().InitializeP1Slime(null, null, null, is_poison_type ? 1 : 0);
            PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.05f));
        } else {
            // A poison spit that does not become a slime ends through the acid reaction, which
            // does its own cleanup; the early return skips the second _CleanUp below.
            if (is_poison_type) {
                _HandleP1Acid(attack_result);
                return;
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 0, Vector2.one, DIRECTION.NONE);
            PT2.sound_g.PlayUncommonSfx("p1_slime_pop", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        }
        _CleanUp();
    }
    /// <summary>
    /// Always breaks, with a camera shake, a sound, a conical bits blast, particles, a loot drop
    /// keyed P1_CHANDELIER and a spark light. It then calls BorrowHitbox for 0.1f with the
    /// chandelier stat on the ENEMY team, while the falling chandelier itself was set up as
    /// FRIENDLY.
    /// </summary>
    private void _HandleP1Chandelier(Hurtbox.AttackResult attack_result) {
        PT2.camera_control.ActionShake(0.125f, 0.0625f, 2, 0, false);
        PT2.sound_g.PlayCommonSfx(176, _transform.position, 1f, 0.35f, GL.M_RandomPitch(1f, 0.1f));
        PT2.p_g.NEWTYPE_BitsConicalBlast(32, 90f, 90f, 4, _transform.position, GL.white_color, 15, 10);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 1, Vector2.zero, DIRECTION.UP, null);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, null);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "fedd00");

        PT2.item_gen.DropLoot(_transform.position, "P1_CHANDELIER", true);

        PT2.juicer.J_SparkLight(new Color32(255, 255, 255, 255), _transform.position, 0.4f, 4, 5f, 5f, -2f);

        PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, Vector2.one, DB.AT_map["p1_chandelier"], null, Hitbox.TEAM_ORIENTATION.ENEMY);

        _CleanUp();
    }
    /// <summary>
    /// Always breaks, with a shake, sounds and particles. Only a collision whose mask equals the
    /// ground mask exactly leaves a lava puddle creep, which is given the current velocity.
    /// </summary>
    private void _HandleP1LavaRock(Hurtbox.AttackResult attack_result) {
        PT2.camera_control.ActionShake(0.125f, 0.0625f, 2, 0, false);
        PT2.sound_g.PlayCommonSfx(27, _transform.position, 1f, 0.5f, 1.1f);

        PT2.sound_g.PlayUncommonSfx("p1_poison_creep", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 4, 0.9f * Vector2.one, DIRECTION.UP, "f68e56");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BLASTS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "ed1c24");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "d5b75e");
        
        if (attack_result.collided_layer_mask == GL.mask_GROUND) {
            var factory_creep = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CREEP, _transform.position, DIRECTION.NONE);
            factory_creep.GetComponent<CreepLogic>().SetCreep(CreepLogic.CREEP_TYPE.P1_LAVA_PUDDLE, _velocity);
        }
        _CleanUp();
    }
    /// <summary>
    /// A PROJ_CONTINUE report with no damaged party is ignored. Any report that names a damaged
    /// party only cleans up, with no burst. Everything else, including the shared expiry result,
    /// which names no damaged party, bursts: a light, a 0.6 × 0.6 hitbox using the
    /// p1_firefish_burst stat, and fire particles.
    /// </summary>
    private void _HandleFireFishSpit(Hurtbox.AttackResult attack_result) {
        bool not_landing = attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE;
        bool not_hitting = attack_result.damaged_party != null;
        if (not_landing && !not_hitting) { return; }
        if (not_hitting) {
            _CleanUp();
            return;
        }
        PT2.sound_g.PlayUncommonSfx("fire_fish_burst", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.juicer.J_BurstLight2(GL.C_HexToColor("ffff00"), _transform.position, 0.5f, 0f, 6, -2, 4, LeanTweenType.easeOutQuad, null, true);
        PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(0.6f, 0.6f), DB.AT_map["p1_firefish_burst"], null, Hitbox.TEAM_ORIENTATION.ENEMY);
        
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, 0.9f * Vector2.one, DIRECTION.UP, "f68e56");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BLASTS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "ed1c24");
        
        _CleanUp();
    }
    /// <summary>
    /// Always ends with a burst and bits, whatever the report says.
    /// </summary>
    private void _HandleP1PerroPoo(Hurtbox.AttackResult attack_result) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "714d29");
        _CleanUp();
    }
    /// <summary>
    /// harpy_rock_type 0 is wood: debris and a P1_BOX_S loot drop. Type 1 is rock: shake, sound and
    /// bits only when the mask is exactly ground or hurtbox, a different sound otherwise. Any other
    /// value is the bomb, which creates a P1_SHRAPNEL_BOMB_1 explosion. All three clean up.
    /// </summary>
    private void _HandleP1HarpyObj(Hurtbox.AttackResult attack_result, int harpy_rock_type) {
        if (harpy_rock_type == 0) {
            PT2.sound_g.PlayCommonSfx(15, _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, new Vector2(0, 6), DIRECTION.RIGHT);
            PT2.item_gen.DropLoot(_transform.position, "P1_BOX_S", true);
        } else if (harpy_rock_type == 1) {
            if (attack_result.collided_layer_mask == GL.mask_GROUND || attack_result.collided_layer_mask == GL.mask_HURTBOX) {
                PT2.sound_g.PlayUncommonSfx("p1_fall_rock", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
                PT2.camera_control.ActionShake(0.125f, 0.0625f, 2, 0, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, 
                                                _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "af765e");
            } else {
                PT2.sound_g.PlayCommonSfx(153, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 4, 0.9f * Vector2.one, DIRECTION.UP);
        } else {
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_SHRAPNEL_BOMB_1, _transform.position, false);
        }
        _CleanUp();
    }
    /// <summary>
    /// Only PROJ_END does anything; other reports leave the nest in place. On PROJ_END it bursts
    /// with particles, sounds, camera rotation and shake, sends GALE_CMD.SHOCK_WAVE_STUN to
    /// PT2.gale_script, then spawns aviads and webs before cleaning up.
    /// </summary>
    private void _HandleP1PhalanxNest(Hurtbox.AttackResult attack_result) {
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            NestLogic.ExplodeNestParticles(_transform.position, true, _sprite_transform.localEulerAngles.z);
            PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1f, 0.2f, 0.65f);
            PT2.sound_g.PlayUncommonSfx("p1_gut_explosion", transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
            PT2.camera_control.ActionRotate(0.4f, 8.5f, 2.0f, false);
            PT2.camera_control.ActionShake(1.2f, 0.12f, 2, 0, false);
            PT2.gale_script.SendGaleCommand(GALE_CMD.SHOCK_WAVE_STUN, 0);
            int i_av = PhalanxLogic.NumVarmints(false);
            // Fills slots from PhalanxLogic.NumVarmints' count up to 4, at 45, 135, 225 and 315
            // degrees on a radius 2 circle; a count of 1 fills slots 1 to 3. Even slots are
            // flipped. A count of 4 or more spawns none.
            for (int i = i_av; i < 4; i++) {
                float mtt = 45 + i * 90f;
                var factory_av = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_AVIAD, 
                    GL.M_GetPointOnCircle(transform.position, 2f, mtt), DIRECTION.NONE);
                bool flipm = i % 2 == 0;
                factory_av.GetComponent<VarmintLogic>().InitializeAviad(null, flipm, null, true, mtt);
            }
            // Eight queen webs ring the nest every 45 degrees at radius 1.5. They are thrown with
            // x in [-8, 8] and y in [10, 20], knock-back 90, gravity -15 and a spin of 10 degrees
            // per step. SetProjectileType runs before SetMovement, as required.
            for (int i = 0; i < 8; i++) {
                var basic_web = PT2.item_gen.SummonProjectile( GL.M_GetPointOnCircle(transform.position, 1.5f, i * 45f) );
                basic_web.SetProjectileType(PROJECTILE_TYPE.P1_QUEEN_WEB_2, null);
                basic_web.SetMovement(PROJECTILE_MOVE.GRAVITY_THROWN, new Vector2(-8f + 16f * UnityEngine.Random.value, 10f + 10 * UnityEngine.Random.value), 
                                        90f, 0, -15, true, 10f);
            }
            _CleanUp();
        }
    }
    /// <summary>
    /// A dug rock that hits a mask equal to ground becomes a dug rock object that keeps the
    /// sprite's rotation; otherwise it shatters with bits. Fell rocks get a heavy impact on exactly
    /// the ground or hurtbox mask and a lighter sound otherwise, then a cloud in cloud_color.
    /// </summary>
    private void _HandleP1FellDugRock(Hurtbox.AttackResult attack_result, bool is_dug_rock, string cloud_color = null) {
        if (is_dug_rock) {
            if (attack_result.collided_layer_mask == GL.mask_GROUND) {
                var factory_creep = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DUG_ROCK, _transform.position, DIRECTION.NONE);
                factory_creep.GetComponent<MakeShiftOWPLogic>().SetDugRock(_sprite.transform.localEulerAngles.z);
            } else {
                PT2.sound_g.PlayCommonSfx(153, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "c2c2c2");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
            }
        } else {
            if (attack_result.collided_layer_mask == GL.mask_GROUND || attack_result.collided_layer_mask == GL.mask_HURTBOX) {
                PT2.camera_control.ActionShake(0.125f, 0.0625f, 2, 0, false);
                PT2.sound_g.PlayUncommonSfx("p1_fall_rock", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
                // Only the first two fell rocks add colored bits. The third and fourth get just
                // the cloud, and the fourth's cloud takes the color string it passed in.
                if (projectile_type == PROJECTILE_TYPE.P1_FELL_ROCK) {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, 
                                                    _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "f3937b");
                } else if (projectile_type == PROJECTILE_TYPE.P1_FELL_ROCK_2) {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, 
                                                    _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "d5b75e");
                }
            } else {
                PT2.sound_g.PlayCommonSfx(153, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 4, 0.9f * Vector2.one, DIRECTION.UP, cloud_color);
        }
        _CleanUp();
    }

    /// <summary>
    /// Both sizes shake the camera and play the same sound. The rock and the boulder differ only in
    /// the third argument of each particle call.
    /// </summary>
    private void _HandleP1BossToadRock(Hurtbox.AttackResult attack_result, bool is_rock) {
        PT2.camera_control.ActionShake(0.125f, 0.0625f, 2, 0, false);
        PT2.sound_g.PlayUncommonSfx("p1_fall_rock", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
        if (is_rock) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, 
                _transform.position + new Vector3(0.4f, -0.5f, 0), 3, Vector2.zero, DIRECTION.UP, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, _transform.position, 2, GL.M_GetRandomVec2(20f), DIRECTION.NONE, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, null);
        } else {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, 
                _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, _transform.position, 3, GL.M_GetRandomVec2(20f), DIRECTION.NONE, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, null);
        }
        _CleanUp();
    }
    private void _HandleP1Shrapnel(Hurtbox.AttackResult attack_result, bool from_molemine) {
        // Reports that carry the immune tag shrap_blast are ignored, so that blast does not end
        // the shrapnel.
        if (attack_result.atk_immune_tag == "shrap_blast") { return; }
        PT2.sound_g.PlayUncommonSfx("bit_bot_bullet", _transform.position, 1f, 0.5f, GL.M_RandomPitch(0.875f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.white_color);

        if (from_molemine) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, 0.7f * Vector2.one, DIRECTION.UP, GL.red_color);
        }
        _CleanUp();
    }
    /// <summary>
    /// Shared by bullets and lasers. Only the scrapper V2 bullet also calls BorrowHitboxUsingRef
    /// with its box collider, stats and team.
    /// </summary>
    private void _HandleP1KoboldBullet(Hurtbox.AttackResult attack_result) {
        PT2.sound_g.PlayCommonSfx(117, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.white_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "ff0000");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
        if (projectile_type == PROJECTILE_TYPE.P1_SCRAPPER_BULLET_V2) {
            PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
        }
        _CleanUp();
    }
    /// <summary>
    /// Counts hurtbox hits that come less than 0.1 s after the previous one, across all gale
    /// bullets. Hits at 1.00, 1.05, 1.10, 1.15 and 1.20 s count 1 to 5, and the fifth resets the
    /// count and plays the attention burst with a 90-angle friendly hitbox. A gap of 0.1 s or more
    /// restarts the count at 1, and a non-hurtbox collision sets it to 0.
    /// </summary>
    private void _HandleP1GaleBullet(Hurtbox.AttackResult attack_result) {
        GL.E_AlertNearbyAllies(910, _transform.position, new Vector2(7f, 5f));
        bool should_draw_attention = false;
        if (attack_result.collided_layer_mask == GL.mask_HURTBOX) {
            float time_elapsed_since_prev_hit = Time.time - _TIME_PREV_G_BULLET_HIT;
            if (time_elapsed_since_prev_hit < 0.1f) {
                _G_BULLET_SUCC_HIT++;
                if (_G_BULLET_SUCC_HIT >= 5) {
                    _G_BULLET_SUCC_HIT = 0;
                    should_draw_attention = true;
                }
            } else {
                _G_BULLET_SUCC_HIT = 1;
            }
            _TIME_PREV_G_BULLET_HIT = Time.time;
        } else {
            _G_BULLET_SUCC_HIT = 0;
        }
        if (should_draw_attention) {
            PT2.sound_g.PlayCommonSfx(87, _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.cyan_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.cyan_color);
            PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position, Vector2.one, DB.AT_map["p1_gale_bullet"], null, Hitbox.TEAM_ORIENTATION.FRIENDLY, 90);
        } else {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.white_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "ff0000");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
            PT2.sound_g.PlayCommonSfx(117, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        }
        _CleanUp();
    }
    /// <summary>
    /// players_bullet only changes which color constant the rays use.
    /// </summary>
    private void _HandleBitBotRxn(Hurtbox.AttackResult attack_result, bool players_bullet) {
        PT2.sound_g.PlayUncommonSfx("bit_bot_bullet", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.white_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, players_bullet ? GL.cyan_color : GL.red_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
        if (!players_bullet && projectile_type == PROJECTILE_TYPE.P1_SCRAPPER_BULLET_V2) {
            PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
        }
        _CleanUp();
    }
    /// <summary>
    /// Every report ends the homing shot with a burst; it cannot bounce.
    /// </summary>
    private void _HandlePhalanxHomingRxn(Hurtbox.AttackResult attack_result) {
        PT2.sound_g.PlayUncommonSfx("fire_fish_burst", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "ff00ff");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
        _CleanUp();
    }
    private void _HandlePhalanxHomingRxn2(Hurtbox.AttackResult attack_result) {
        PT2.sound_g.PlayUncommonSfx("fire_fish_burst", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.green_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
        _CleanUp();
    }
    /// <summary>
    /// The caller's flag picks the gale missile explosion; otherwise the stored type picks between
    /// the two kobold explosions. Every report explodes and ends the missile.
    /// </summary>
    private void _HandleP1KoboldMissile(Hurtbox.AttackResult attack_result, bool is_gales_missile) {
        ItemGenerator.COMPLEX_THING boom;
        if (is_gales_missile) {
            boom = ItemGenerator.COMPLEX_THING.P1_GALE_MISSILE;
        } else if (projectile_type == PROJECTILE_TYPE.P1_KOBOLD_MISSILE) {
            boom = ItemGenerator.COMPLEX_THING.P1_KOBOLD_MISSILE;
        } else {
            boom = ItemGenerator.COMPLEX_THING.P1_KOBOLD_MISSILE_2;
        }
        PT2.item_gen.CreateExplosion(boom, _transform.position, false);
        _CleanUp();
    }
    private void _HandleP1MotherMissile(Hurtbox.AttackResult attack_result) {
        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_MOTHER_EXPLOSION, _transform.position, false);
        _CleanUp();
    }
    /// <summary>
    /// Eight shards start 0.5 units out at 45-degree steps and fly straight at the speed stored as
    /// the shard stat's knock_back_force, each with its knock-back angle and rotation equal to its
    /// direction. The cluster's own explosion follows, then cleanup. This runs for hits, for expiry
    /// and at the end of phase 15.
    /// </summary>
    private void _HandlePhalanxCluster(Hurtbox.AttackResult attack_result) {
        float shrap_speed = DB.AT_map["p1_phalanx_clust_shard"].knock_back_force;
        for (int i = 0; i < 8; i++) {
            float angle = i * 45f;
            var factory_proj = PT2.item_gen.SummonProjectile(GL.M_GetPointOnCircle(_transform.position, 0.5f, angle));
            factory_proj.SetProjectileType(PROJECTILE_TYPE.PHALANX_CLUSTER_SHARD, null);
            factory_proj.SetMovement(PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2(angle, shrap_speed), 
                                        angle, angle);
        }
        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.PHALANX_CLUSTER_BOMB, _transform.position, false);
        _CleanUp();
    }
    private void _HandleP1PhalanxBomb(Hurtbox.AttackResult attack_result) {
        // The bomb's explosion is created 1 unit below the projectile.
        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_PHALANX_BOMB, new Vector3(_transform.position.x, _transform.position.y - 1f, 0f), false);
        _CleanUp();
    }
    /// <summary>
    /// Always ends with a smash sound and juice particles.
    /// </summary>
    private void _HandleP1DuriFruitBullet(Hurtbox.AttackResult attack_result) {
        PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 0, Vector2.zero, DIRECTION.NONE);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position + new Vector3(0.4f, -0.5f, 0), 5, Vector2.zero, DIRECTION.UP, "b9cd5e");
        _CleanUp();
    }
    /// <summary>
    /// Every report first calls GL.E_AlertNearbyAllies with 910. PROJ_END, or a reflection with one
    /// bounce left, ends the laser, and the latter also calls BorrowHitboxUsingRef. Earlier
    /// reflections play one of two sound ids at even odds and bounce. PROJ_CONTINUE is ignored.
    /// </summary>
    private void _HandleBlueLaserRxn(Hurtbox.AttackResult attack_result) {
        GL.E_AlertNearbyAllies(910, _transform.position, new Vector2(7f, 5f));
        bool projectile_kill = false;
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            projectile_kill = true;
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED) {
            if (_state_phase <= 1) {
                PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
                projectile_kill = true;
            } else {
                PT2.sound_g.PlayCommonSfx(UnityEngine.Random.value > 0.5f ? 107 : 108 , _transform.position, 1f, 0.65f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                _ReflectProjectile(attack_result);
            }
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE) {
            return;
        }
        if (projectile_kill) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
            PT2.juicer.J_SparkLight(GL.C_HexToColor("00ffff", 255), _transform.position, 0.4f, 4, 5f, 2.5f);
            PT2.sound_g.PlayCommonSfx(2, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
            _CleanUp();
        }
    }
    /// <summary>
    /// Every reflection goes through _ReflectProjectile, which ends the laser through the PROJ_END
    /// branch once its 2 bounces are spent. The first reflection leaves 1 bounce, and the second
    /// drops the count to 0, which ends it.
    /// </summary>
    private void _HandleRedLaserRxn(Hurtbox.AttackResult attack_result) {
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT);
            PT2.juicer.J_SparkLight(Color.red, _transform.position, 0.4f, 4, 5f, 2.5f);
            PT2.sound_g.PlayCommonSfx(2, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.02f));
            _CleanUp();
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED) {
            _ReflectProjectile(attack_result);
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE) {
            return;
        }
    }
    /// <summary>
    /// Reflections bounce through _ReflectProjectile. With the 1 bounce from SetProjectileType, the
    /// first reflection already ends the ball through the PROJ_END branch.
    /// </summary>
    private void _HandleVoltBallRxn(Hurtbox.AttackResult attack_result) {
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT);
            PT2.juicer.J_SparkLight(GL.C_HexToColor("ffff00"), _transform.position, 0.4f, 4, 5f, 2.5f);
            PT2.sound_g.PlayCommonSfx(2, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.02f));
            _CleanUp();
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED) {
            _ReflectProjectile(attack_result);
        } else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE) {
            return;
        }
    }

    /// <summary>
    /// Releases the light, marks the instance so that later InformAttackResult calls return at
    /// once, and hands the object to Recycle. SetProjectileType must run again before the instance
    /// can react.
    /// </summary>
    private void _CleanUp() {
        _CleanLight();
        _cleaned_up = true;
        this.gameObject.Recycle();
    }

    /// <summary>
    /// Any water trigger ends the projectile with a splash; other layers are ignored here. The
    /// splash sits at the surface point found from the position and the active collider's height.
    /// Its size id is 2 for a height of 2 or more, 1 for 1 or more, and 0 otherwise; a 0.25 radius
    /// circle is 0.5 tall and gets 0. color_string starts as the water default and may be replaced
    /// through the ref argument.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.layer != GL.num_layer_WATER) { return; }

        string color_string = WaterLogic.default_water_splash_color;
        var temp_collider = _bc.enabled ? _bc.bounds : _cc.bounds;
        Vector3 water_surface_pt =  GL.E_FindWaterSurface(_transform.position, temp_collider.size.y, ref color_string);

        PT2.sound_g.PlayCommonSfx(141, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, color_string);

        int water_splash_id = (temp_collider.size.y >= 2) ? 2 : 
                              (temp_collider.size.y >= 1) ?  1 : 
                              0;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_surface_pt, water_splash_id, Vector2.zero, DIRECTION.UP, color_string);
        GL.E_ScareFish(_transform.position, 5f, 1);
        _CleanUp();
    }

    /// <summary>
    /// The plain javelin runs its expiry for any message; the charged javelin reacts only to
    /// P1_JAV_EXPLODE. Every other type ignores messages.
    /// </summary>
    public void SendOuterMessage(PROJ_OUTER_MSG projectile_outer_msg) {
        switch (projectile_type) {
            case PROJECTILE_TYPE.P1_JAVELIN:
                _ProjLifeTimeExpired();
                break;
            case PROJECTILE_TYPE.P1_JAVELIN_CHARGED:
                if (projectile_outer_msg == PROJ_OUTER_MSG.P1_JAV_EXPLODE) {
                    //When is spawned at wall, don't spawn inside wall
                    PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION, 
                        new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 1f : -1f), _transform.position.y, 0), false);
                    _CleanUp();
                }
                break;
        }
    }
    
    //IOwnHitbox
    public ProjectileLogic OuterMod_TeamOrientation(Hitbox.TEAM_ORIENTATION new_team_orientation) {
        // These IOwnHitbox modifiers write directly to the hitbox or to its current attack stats
        // and return this for chaining. Call them after SetProjectileType, whose SetAttackerAttrs
        // replaces both the team and the stats.
        _hitbox.team_orientation = new_team_orientation;
        return this;
    }
    public ProjectileLogic OuterMod_ImmuneTag(string new_immune_tag) {
        _hitbox.attack_stats.atk_immune_tag = new_immune_tag;
        return this;
    }
    /// <summary>
    /// mod_slot_1 true writes atk_effect1; false writes atk_effect2.
    /// </summary>
    public ProjectileLogic OuterMod_AttackEffect(Hitbox.ATK_EFFECT new_atk_effect, bool mod_slot_1 = true) {
        if (mod_slot_1) {
            _hitbox.attack_stats.atk_effect1 = new_atk_effect;
        } else {
            _hitbox.attack_stats.atk_effect2 = new_atk_effect;
        }
        return this;
    }
    public ProjectileLogic OuterMod_SpriteAngle(float angle) {
        // Sets only the sprite child's rotation. SetProjectileType resets it to zero, and a
        // nonzero _rotate_each_frame keeps adding to it from this angle.
        _sprite.transform.localEulerAngles = new Vector3(0, 0, angle);
        return this;
    }
}
