/*
 * Runs pooled physics props of several kinds: hanging fruits, a nut, a tumbleweed, cacti bombs and
 * two grenades. Initialize maps a profile number to a kind. It sets the sprite material, tag, hp,
 * animation, collider sizes, physics material, hurtbox and hitbox, and installs a state function
 * that FixedUpdate runs each physics step. Hits arrive through ReceiveAttackResult, which
 * dispatches on _fruit_type to a per-kind handler that subtracts hp, applies knock-back and spin,
 * and on destruction may drop loot, write save-file object codes and recycle the GameObject.
 * Collision callbacks play bounce sounds from a per-kind budget, and water trigger callbacks swap
 * gravity and drag so bodies float. One instance can be reused for a different kind, so Initialize
 * resets the shared fields before each kind's setup.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles fruit-like physics entities (fruits, nuts, tumble weeds, bombs and grenades) which can be hit around, bounce, float in water and be destroyed
/// </summary>
public class FruitLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable
{
    //..............................
    FRUIT_TYPE _fruit_type;
    //..............................
    SpriteRenderer _sprite;
    Animator _anim;
    Transform _transform;

    /// <summary>
    /// Per-kind behaviour called once per physics step by FixedUpdate. Null means the body only
    /// reacts to physics and hits, as for a dropped duri or a boss fruit.
    /// </summary>
    System.Action StateFn;
    //..............................
    Rigidbody2D _rb;
    /// <summary>
    /// Solid circle that touches the ground and carries the shared physics material. Its bounds are
    /// also used to measure water submersion and to size splashes.
    /// </summary>
    CircleCollider2D _platbox; //platform box
    Hitbox _hitbox;
    Hurtbox _hurtbox;
    //..............................
    int hp;
    /// <summary>
    /// Seconds counter shared by the state functions. The tumbleweed uses a negative value as a
    /// pause after a hit. A cacti bomb starts it at a random 0 to 0.5 so its fuse length varies.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Small per-kind integer: the rolling direction for the tumbleweed (0 left, 1 right), the
    /// inflate stage for cacti bombs (0, 1, 2), and whether the wrecker grenade has shown its
    /// 4-second signal.
    /// </summary>
    int _multi_var1;
    /// <summary>
    /// Collisions left that still play an impact sound. Hanging kinds start at 0, so they stay
    /// silent until released or hit.
    /// </summary>
    int _allowed_bounces;
    /// <summary>For Duri Fruit and Moon Fruit, which start out in a state of "Hanging" before dropping and can later respawn in that mode</summary>
    Vector3 _hang_location;
    /// <summary>
    /// Static, so all instances share one pair of materials, loaded by the first Awake that finds
    /// them unset.
    /// </summary>
    static PhysicsMaterial2D pm2d_fruit_regular;
    static PhysicsMaterial2D pm2d_fruit_bouncy;
    //..............................
    bool _splashed_already;
    //..............................
    bool _misc_bool;
    /// <summary>
    /// Raw instruction text. The boss-fruit checks in _DuriFruitAtkResult and InformAttackResult
    /// compare it to "boss_fruit" by exact equality, whereas _InitDokiFruit searches it with
    /// Contains.
    /// </summary>
    string _instruction;
    /// <summary>
    /// Save-file identifier handed to POC_Write and OC_WriteAndDoGisCmd. For a tutorial duri it is
    /// replaced by the instruction string.
    /// </summary>
    string _object_code;
    string _GIS; //this field is used to trigger GIS for the "destroyed" state, so that on reloads the GIS can affect the game as well

    /// <summary>
    /// Caches components once per GameObject. The Animator is looked up on the SpriteRenderer's own
    /// child object, so both must sit on the same child.
    /// </summary>
    private void Awake()
    {
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();
        _rb = GetComponent<Rigidbody2D>();
        _platbox = GetComponent<CircleCollider2D>();
        _hitbox = GetComponentInChildren<Hitbox>();
        _hurtbox = GetComponentInChildren<Hurtbox>();

        // Only the first Awake in the session pays for the Resources lookup. Later ones see the
        // static already set.
        if (pm2d_fruit_regular == null)
        {
            pm2d_fruit_regular = Resources.Load<PhysicsMaterial2D>("Materials/Fruit_Regular");
            pm2d_fruit_bouncy = Resources.Load<PhysicsMaterial2D>("Materials/Fruit_Bouncy");
        }
    }

    /// <summary>
    /// Profiles 0 to 7 select a kind, and any other number throws. dir matters only to the
    /// tumbleweed, which throws on the default NONE. The first block undoes visual and water state
    /// left over from an earlier use of the pooled object.
    /// </summary>
    public void Initialize(int fruit_profile, string instruction = null, string object_code = null, string destroyed_GIS = null, DIRECTION dir = DIRECTION.NONE)
    {
        _instruction = instruction;
        _object_code = object_code;
        _GIS = destroyed_GIS;

        _wait_time = 0f;
        // Resets transform and sprite scale, offset and colour. Tweens from a previous life, such
        // as the cacti bomb's 1.35 scale and tint or the tumbleweed's fade, would otherwise carry
        // over.
        _transform.localScale = Vector3.one;
        _sprite.transform.localPosition = Vector3.zero;
        _sprite.transform.localScale = Vector3.one;
        _sprite.color = Color.white;
        // Cleared before kind setup. Duri, dekea nut and cacti bombs set their own tag again,
        // while the other kinds keep it null.
        _hurtbox.immune_tag = null;
        _hurtbox.Activate(true);

        // Without this, a recycled body that last left water abnormally could start with float
        // state already set.
        _in_deep_water_last_frame = false;
        _did_submersion_splash = false;

        //### MISC BOOL
        _misc_bool = false;

        // Each case also sets whether the platform circle collides with the player's
        // BoxCollider2D. This is written every time because the pooled object may previously have
        // been a kind with the opposite setting.
        switch (fruit_profile)
        {
            //DURI
            case 0:
                _InitDokiFruit(fruit_profile, instruction, object_code, destroyed_GIS);

                // False keeps physical collision with the player, so the player can stand on or
                // push this body.
                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), false);
                break;

            //CACTI BOMB (V1 or V2)
            case 1:
            // Profiles 1 and 4 share setup. _InitCactiBomb treats 1 as the first version and
            // anything else as CACTI_BOMB_V2.
            case 4:
                _InitCactiBomb(fruit_profile, instruction, object_code, destroyed_GIS);

                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), false);
                break;

            //WRECKER GRENADE
            case 2:
                _InitWreckerGrenade(fruit_profile, instruction, object_code, destroyed_GIS);

                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), false);
                break;

            //TUMBLE WEED
            case 3:
                _InitTumbleWeed(fruit_profile, dir, object_code, destroyed_GIS);

                // True makes the player pass through the tumbleweed's solid circle. Damage still
                // flows through its ENEMY hitbox.
                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), true);
                break;

            //MOON FRUIT
            case 5:
                _InitMoonFruit(fruit_profile, object_code, destroyed_GIS);

                // The moon fruit also ignores the player physically. It has no active hitbox, so
                // it never deals damage.
                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), true);
                break;

            //KOBOLD GRENADE
            case 6:
                _InitKoboldGrenade(fruit_profile, instruction, object_code, destroyed_GIS);

                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), false);
                break;

            //DEKEA NUT
            case 7:
                _InitDekeaNut(object_code, destroyed_GIS);

                Physics2D.IgnoreCollision(_platbox, PT2.gale_script.GetTransform().GetComponent<BoxCollider2D>(), false);
                break;

            // An unknown profile throws before any kind-specific state is written. The reset block
            // above has already run.
            default:
                throw new System.Exception("Unrecognized FRUIT type id: " + fruit_profile);
        }
    }

    /// <summary>
    /// Applies the three radii: the solid circle, the damage circle, and a square hurtbox whose
    /// side equals hurt_radius. It picks the shared material, sets drag (1 and 1 unless given), and
    /// clears the splash flag. Each Init method calls it after choosing gravity.
    /// </summary>
    void _SetPhysicsAttributes(float plat_radius, float dmg_radius, float hurt_radius, FruitPhysicsType physics_type, float linear_drag = 1f, float angular_drag = 1f)
    {
        _platbox.radius = plat_radius;
        _hitbox._cc.radius = dmg_radius;
        _hurtbox.SetColliderSize(new Vector2(hurt_radius, hurt_radius), Vector2.zero);

        switch (physics_type)
        {
            case FruitPhysicsType.REGULAR:
                _platbox.sharedMaterial = pm2d_fruit_regular;
                break;

            case FruitPhysicsType.BOUNCY:
                _platbox.sharedMaterial = pm2d_fruit_bouncy;
                break;
        }

        // Cycling the collider off and on makes the physics engine rebuild it with the new radius
        // and material.
        _platbox.enabled = false;
        _platbox.enabled = true;

        _rb.drag = linear_drag;
        _rb.angularDrag = angular_drag;

        // Gates the impact sounds in OnCollisionEnter2D, so each setup starts with sounds allowed.
        _splashed_already = false;
    }

    /// <summary>
    /// Fixed 30 hp and defense 4, the toughest of the fruit kinds. It always spawns hanging: zero
    /// gravity at its spawn point, with _STATE_FruitHanging waiting for it to be pushed.
    /// </summary>
    void _InitDekeaNut(string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.adaptive_light_group;

        //collide layers and tag
        tag = GL.tag_enemy_wall;

        //helper variables
        hp = 30;     _fruit_type = FRUIT_TYPE.DEKEA_NUT;
        //animation
        _anim.SetInteger(GL.anim, 13);
        //physics
        _rb.gravityScale = 0f;
        _allowed_bounces = 0;
        _hang_location = transform.position;
        StateFn = _STATE_FruitHanging;
        // Same radii and material as the duri and moon fruit.
        _SetPhysicsAttributes(0.42f, 0.45f, 0.46f, FruitPhysicsType.REGULAR);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        _hurtbox.defense = 4;
        _hurtbox.immune_tag = "duri";
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        //hitbox
        _hitbox.attack_stats = DB.AT_map["p1_dekea_nut"];
        _hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        _hitbox.Activate();

        // Keeps the nut's damage circle from harming objects on the LIFTABLE layer.
        _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
    }

    /// <summary>
    /// Reads optional flags from instruction. With null it hangs. "drop" makes it start falling,
    /// "boss_fruit" switches attack stats and removes the hanging state function, and "tutorial"
    /// makes its release write a save command. For example, "drop boss_fruit" falls at once with
    /// boss stats.
    /// </summary>
    void _InitDokiFruit(int fruit_profile, string instruction, string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.adaptive_light_group;

        //collide layers and tag
        tag = GL.tag_enemy_wall;

        //misc settings
        bool hanging_spawn = true;
        // Local flag, distinct from the _instruction field used later for the boss checks.
        bool _boss_fruit = false;
        if (instruction != null)
        {
            //defaults to true (Hanging) unless an [instruction] is provided
            hanging_spawn = !instruction.Contains("drop");

            //special boss fruit
            _boss_fruit = instruction.Contains("boss_fruit");

            // The tutorial fruit stores the whole instruction as its object code.
            // _STATE_FruitHanging then passes that text to OC_WriteAndDoGisCmd when the fruit
            // drops.
            if (instruction.IndexOf("tutorial") != -1)
            {
                _misc_bool = true;
                _object_code = instruction;
            }
        }

        //helper variables
        hp = 12 + UnityEngine.Random.Range(0, 12);     _fruit_type = FRUIT_TYPE.DURI;
        //animation
        _anim.SetInteger(GL.anim, 0);
        //physics
        if (hanging_spawn)
        {
            // Hanging: no gravity and no bounce sounds. The spawn point becomes the reference for
            // the 0.2-unit release check.
            _rb.gravityScale = 0f;
            _allowed_bounces = 0;
            _hang_location = transform.position;

            // A hanging boss fruit gets no state function, so being nudged never releases it. Only
            // a surviving hit, which sets gravity to 4 in _DuriFruitAtkResult, makes it fall.
            if (_boss_fruit)
            {
                StateFn = null;
            }
            else
            {
                StateFn = _STATE_FruitHanging;
            }
        }
        else
        {
            // Dropped spawn: falls at gravity 4 and plays two bounce sounds.
            _rb.gravityScale = 4f;
            _allowed_bounces = 2;
            StateFn = null;
        }
        _SetPhysicsAttributes(0.42f, 0.45f, 0.46f, FruitPhysicsType.REGULAR);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        _hurtbox.defense = 2;
        _hurtbox.immune_tag = "duri";
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        //hitbox
        if (_boss_fruit)
        {
            // Boss and normal fruit differ only in the attack stats looked up from DB.AT_map.
            _hitbox.attack_stats = DB.AT_map["p1_duri_fruit_boss"];
        }
        else
        {
            _hitbox.attack_stats = DB.AT_map["p1_duri_fruit"];
        }
        _hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        _hitbox.Activate();

        _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
    }

    /// <summary>
    /// Always-bright material, ghost tag and an ENEMY-team hurtbox, with hp from 20 to 38 since the
    /// int Random.Range excludes 19. The hitbox is deactivated, so it takes hits but never deals
    /// them.
    /// </summary>
    void _InitMoonFruit(int fruit_profile, string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.always_bright_group;

        //collide layers and tag
        tag = GL.tag_enemy_ghost;

        //helper variables
        hp = 20 + UnityEngine.Random.Range(0, 19);     _fruit_type = FRUIT_TYPE.MOONFRUIT;
        //animation
        _anim.SetInteger(GL.anim, 8);
        //physics
        _rb.gravityScale = 0f;
        _allowed_bounces = 0;
        _hang_location = transform.position;
        StateFn = _STATE_FruitHanging;
        _SetPhysicsAttributes(0.42f, 0.45f, 0.46f, FruitPhysicsType.REGULAR);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        _hurtbox.defense = 2;
        // Cleared explicitly so hits tagged "duri" can still damage it.
        _hurtbox.immune_tag = null;
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;
        //hitbox
        _hitbox.Deactivate();
    }

    /// <summary>
    /// Runs each physics step for hanging kinds. When collisions or hits move the body more than
    /// 0.2 units from where it spawned, it cracks loose: gravity 4, two bounce sounds, and no
    /// further state function.
    /// </summary>
    void _STATE_FruitHanging()
    {
        // The Vector3 arguments convert to Vector2, so only x and y distance count.
        if (Vector2.Distance(transform.position, _hang_location) > 0.2f)
        {
            PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

            _rb.gravityScale = 4f;
            _allowed_bounces = 2;
            StateFn = null;

            //misc
            if (_misc_bool)
            {
                // Only a tutorial duri writes here. Its object code holds the instruction text,
                // and it passes a null GIS at the moment it drops.
                PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
            }
        }
    }

    /// <summary>
    /// Returns true if this dekea nut was disabled
    /// </summary>
    bool _DekeaNutAtkResult(Hurtbox.AttackResult attack_result)
    {
        // A BOX_DESTROYER hit takes 100 hp and also the normal damage below, without a popup. For
        // example, a 30-hp nut hit for 5 ends at 30 - 100 - 5 = -75 and is destroyed.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOX_DESTROYER))
        {
            hp -= 100;
        }
        else if (attack_result.final_damage_transferred == 0)
        {
            // Zero damage still shows a grey zero so the hit reads as blocked.
            PT2.item_gen.DisplaySymbol(transform.position, DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY);
        }
        else
        {
            PT2.item_gen.DisplayNumber(transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        hp -= attack_result.final_damage_transferred;

        if (hp <= 0)
        {
            // If an earlier hit already recycled this object, this returns false so loot, saves
            // and recycling don't happen twice.
            if (ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }

            PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

            // Loot, sound, particles and both save writes all read _transform.position, so Recycle
            // comes last.
            PT2.item_gen.DropLoot(_transform.position, "P1_DEKEA_NUT");

            PT2.save_file.POC_Write(_object_code);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81", false);

            // Unlike POC_Write above, this call also carries _GIS, so the destroyed-state command
            // runs now and on later reloads.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS, _transform.position);
            gameObject.Recycle();

            return true;
        }

        // knock back
        _allowed_bounces = 2;
        _rb.gravityScale = 4f;
        _rb.velocity = attack_result.knock_back;
        // add torque if velocity is good
        if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
        {
            _rb.AddTorque(-50f + (100f * UnityEngine.Random.value));
        }
        else if (_rb.velocity.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        // set near-destruction
        if (hp <= 15)
        {
            // Switches the animation once hp is 15 or lower. For example, 30 hp hit for 16 leaves
            // 14.
            _anim.SetInteger(GL.anim, 14);
        }

        return false;
    }

    /// <summary>
    /// Returns true if this duri fruit was disabled
    /// </summary>
    bool _DuriFruitAtkResult(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOX_DESTROYER))
        {
            // As for the nut, BOX_DESTROYER removes 100 hp on top of the damage. A duri has at
            // most 23 hp, so such a hit always lands in the smash branch below.
            hp -= 100;
        }
        else if (attack_result.final_damage_transferred == 0)
        {
            PT2.item_gen.DisplaySymbol(transform.position, DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY);
        }
        else
        {
            PT2.item_gen.DisplayNumber(transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        hp -= attack_result.final_damage_transferred;

        if (hp <= 0)
        {
            if (ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }

            // Overkill decides the outcome. hp of -2 to 0 is a clean crack that drops loot and
            // calls POC_Write. -3 or lower is a smash with juice particles and no loot or
            // POC_Write. For example, 5 hp hit for 7 gives -2 and cracks, while a hit for 8 gives
            // -3 and smashes.
            if (hp > -3)
            {
                PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

                PT2.item_gen.DropLoot(_transform.position, "P1_DURI_FRUIT");

                PT2.save_file.POC_Write(_object_code);
            }
            else
            {
                PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));

                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position + new Vector3(0.4f, -0.5f), 5, Vector2.zero, DIRECTION.UP, "b9cd5e", false);
            }


            // Both outcomes add small liquid particles, write the destroyed state with _GIS, and
            // recycle.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81", false);

            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS, _transform.position);
            gameObject.Recycle();

            return true;
        }

        // knock back
        _allowed_bounces = 2;
        _rb.gravityScale = 4f;
        if (_instruction == "boss_fruit")
        {
            _rb.velocity = attack_result.knock_back;
        }
        else
        {
            _rb.velocity = attack_result.knock_back;
        }
        // add torque if velocity is good
        if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
        {
            _rb.AddTorque(-50f + (100f * UnityEngine.Random.value));
        }
        else if (_rb.velocity.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        // set near-destruction
        if (hp <= 10)
        {
            _anim.SetInteger(GL.anim, 1);
        }

        return false;
    }

    /// <summary>
    /// Like the duri handler but simpler. There is no BOX_DESTROYER bonus, a zero is still shown as
    /// a number, and destruction always drops loot.
    /// </summary>
    bool _MoonFruitAtkResult(Hurtbox.AttackResult attack_result)
    {
        PT2.item_gen.DisplayNumber(transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);

        hp -= attack_result.final_damage_transferred;

        if (hp <= 0)
        {
            if (ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }

            PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

            PT2.item_gen.DropLoot(_transform.position, "P1_MOON_FRUIT");

            PT2.save_file.POC_Write(_object_code);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81", false);

            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS, _transform.position);
            gameObject.Recycle();

            return true;
        }

        // knock back
        if (!_did_submersion_splash)
        {
            _allowed_bounces = 2;
            _rb.gravityScale = 4f;
        }
        _rb.velocity = attack_result.knock_back;
        // add torque if velocity is good
        if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
        {
            _rb.AddTorque(-50f + (100f * UnityEngine.Random.value));
        }
        else if (_rb.velocity.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        // set near-destruction
        _anim.SetInteger(GL.anim, hp <= 15 ? 10 : 9);

        return false;
    }

    /// <summary>
    /// 20 hp, defense 0 and a dirt hurtbox. It has a large bouncy circle of radius 0.75, gravity 1
    /// and no drag, so it keeps rolling. Only LEFT or RIGHT is accepted as a direction, stored as 0
    /// or 1 for _STATE_TumbleWeedRolling.
    /// </summary>
    void _InitTumbleWeed(int fruit_profile, DIRECTION move_direction, string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.adaptive_light_group;

        //collide layers and tag
        tag = GL.tag_enemy_ghost;

        //misc variables
        hp = 20;     _fruit_type = FRUIT_TYPE.TUMBLE_WEED;
        //animation
        _anim.SetInteger(GL.anim, 6);
        //physics
        _rb.gravityScale = 1f;
        _SetPhysicsAttributes(0.75f, 0.6f, 0.8f, FruitPhysicsType.BOUNCY, 0f, 0f);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
        _hurtbox.defense = 0;
        _hurtbox.immune_tag = null;
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;
        //state switching
        if (move_direction == DIRECTION.LEFT)
        {
            _multi_var1 = 0;
        }
        else if (move_direction == DIRECTION.RIGHT)
        {
            _multi_var1 = 1;
        }
        else
        {
            // Initialize defaults dir to NONE, so a tumbleweed spawned without a direction throws
            // here.
            throw new System.Exception("Unrecognized Direction ENUM requested of Tumble Weed!");
        }
        StateFn = _STATE_TumbleWeedRolling;
        //hitbox
        _hitbox.attack_stats = DB.AT_map["p1_tumble_weed"];
        _hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;
        _hitbox.Activate();

        _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
    }

    /// <summary>
    /// Each physics step after any pause, it pushes the spin by 4 and the horizontal speed by 0.2
    /// toward the chosen side. The caps are checked before adding, so values can pass them by one
    /// step, for example angular velocity 99 becomes 103. From rest it takes 20 steps to reach 4
    /// units per second.
    /// </summary>
    void _STATE_TumbleWeedRolling()
    {
        _wait_time += Time.deltaTime;

        // A hit sets _wait_time to -0.5, so driving stops for half a second and the knock-back can
        // play out.
        if (_wait_time < 0f)
        {
            return;
        }

        //left
        if (_multi_var1 == 0)
        {
            // Positive angular velocity is counterclockwise, which matches rolling left.
            if (_rb.angularVelocity < 100f)
            {
                _rb.angularVelocity += 4f;
            }
            if (_rb.velocity.x > -4f)
            {
                _rb.velocity = new Vector2(_rb.velocity.x - 0.2f, _rb.velocity.y);
            }
        }

        //right
        else
        {
            if (_rb.angularVelocity > -100f)
            {
                _rb.angularVelocity -= 4f;
            }
            if (_rb.velocity.x < 4f)
            {
                _rb.velocity = new Vector2(_rb.velocity.x + 0.2f, _rb.velocity.y);
            }
        }
    }

    /// <summary>
    /// Returns true if this tumbleweed was disabled
    /// </summary>
    bool _TumbleWeedAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Flame and bomb hits cost 100 extra hp and skip the popup, so they always burn through
        // its 20 hp.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME) || attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            hp -= 100;
        }
        else
        {
            PT2.item_gen.DisplayNumber(transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1, Vector2.zero, DIRECTION.UP, "7f5c44");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);

        // Pauses the rolling drive for 0.5 seconds, measured by _STATE_TumbleWeedRolling.
        _wait_time = -0.5f;
        hp -= attack_result.final_damage_transferred;

        if (hp <= 0)
        {
            // On death the hurtbox shuts off at once, so no further hits arrive during the fade.
            // The weed is flung at twice the knock-back, wobbled and faded for 0.5 seconds, and
            // only then finished by _TumbleWeedDestroyed.
            _hurtbox.Activate(false);

            _rb.velocity = 2f * attack_result.knock_back;
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.5f, 2);
            PT2.sound_g.PlayUncommonSfx("tumbleweed_hit", _transform.position, 1f, 0.2f, 0.7f);
            PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor(GL.white_color, 105), 0.5f);

            // The delayed call is tied to PT2.OBJ_CLR_ON_LVL_LOAD rather than to this object. The
            // method reports true right away, before the object is actually recycled.
            LeanTween.delayedCall(PT2.OBJ_CLR_ON_LVL_LOAD, 0.5f, _TumbleWeedDestroyed);
            return true;
        }

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.5f, 2);

        _rb.velocity = attack_result.knock_back;
        PT2.sound_g.PlayUncommonSfx("tumbleweed_hit", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));

        // Torque is set from the sign of the knock-back. Zero or leftward knock-back spins
        // counterclockwise.
        if (attack_result.knock_back.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        return false;
    }

    /// <summary>
    /// Delayed end of a tumbleweed's death. It drops loot, writes the destroyed state with _GIS,
    /// and recycles, without calling POC_Write.
    /// </summary>
    void _TumbleWeedDestroyed()
    {
        Debug.Log("TumbledWeedDestroyed Called!");

        PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

        PT2.item_gen.DropLoot(_transform.position, "P1_TUMBLEWEED");

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 5, Vector2.zero, DIRECTION.UP, "7f5c44");

        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS, _transform.position);
        gameObject.Recycle();
    }

    /// <summary>
    /// Profile 1 gives the first version and any other profile gives V2, which has different
    /// animation and attack stats. Both have 10 hp, gravity 4, ten bounce sounds and a bouncy
    /// material. With the random start offset, the burst comes between 4.7 and 5.2 seconds after
    /// setup.
    /// </summary>
    void _InitCactiBomb(int fruit_profile, string instruction, string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.adaptive_light_group;

        //collide layers and tag
        tag = GL.tag_enemy_wall;

        //helper variables
        hp = 10;
        _multi_var1 = 0;
        if (fruit_profile == 1)
        {
            _fruit_type = FRUIT_TYPE.CACTI_BOMB;
            //animation
            _anim.SetInteger(GL.anim, 2);
            //hitbox
            _hitbox.attack_stats = DB.AT_map["p1_cacti_bomb"];
        }
        else
        {
            _fruit_type = FRUIT_TYPE.CACTI_BOMB_V2;
            //animation
            _anim.SetInteger(GL.anim, 7);
            //hitbox
            _hitbox.attack_stats = DB.AT_map["p1_mutant_bomb"];
        }
        //physics
        _rb.gravityScale = 4f;
        // Ten bounces lets the falling-volume sounds in OnCollisionEnter2D cover a long, bouncy
        // fall.
        _allowed_bounces = 10;
        StateFn = _STATE_CactiBombCountingDown;
        _wait_time = 0.5f * UnityEngine.Random.value;
        _SetPhysicsAttributes(0.35f, 0.38f, 0.42f, FruitPhysicsType.BOUNCY, 0f, 0f);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        _hurtbox.defense = 2;
        _hurtbox.immune_tag = "cacti_bomb";
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        _hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        _hitbox.Activate();

        _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
    }

    /// <summary>
    /// A fuse counted in _wait_time, with _multi_var1 making each stage fire once. Past 4 s it
    /// inflates to 1.35 scale over 0.6 s and tints over 1.2 s. Past 4.6 s it shakes. Past 5.2 s it
    /// bursts into darts and recycles.
    /// </summary>
    void _STATE_CactiBombCountingDown()
    {
        _wait_time += Time.deltaTime;

        if (_wait_time > 4f)
        {
            if (_multi_var1 == 0)
            {
                _multi_var1 = 1;
                PT2.sound_g.PlayUncommonSfx("p1_cacti_bomb_inflate", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                LeanTween.scale(_sprite.gameObject, 1.35f * Vector3.one, 0.6f);
                LeanTween.color(_sprite.gameObject, GL.C_HexToColor("ff6d6d", 255), 1.2f);
            }
            if (_wait_time > 4.6f && _multi_var1 == 1)
            {
                _multi_var1 = 2;
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.6f, 0.0625f, 0);
            }

            if (_wait_time > 5.2f)
            {
                PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                PT2.sound_g.PlayUncommonSfx("p1_blow_dart", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.1f));

                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, "db4d25");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position + new Vector3(0.4f, -0.5f), 5, Vector2.zero, DIRECTION.UP, "699729");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 1, Vector2.zero, DIRECTION.NONE);

                //setting a flag for raycast for performance... and because we do NOT want to make a Projectile spine inside the ground, obviously
                bool floor_detected = Physics2D.Raycast(_transform.position, -Vector2.up, 1.0f, GL.mask_GROUND);

                // Eight darts at 45-degree steps, spawned 0.5 units from the centre at speed 20.
                // When ground lies within 1 unit below, indices 5 to 7 (225, 270 and 315 degrees)
                // are skipped, leaving five darts.
                for (int i = 0; i < 8; ++i)
                {
                    float angle = 45f * i;

                    if (i > 4 && floor_detected)
                    {
                        continue;
                    }

                    ProjectileLogic proj = PT2.item_gen.SummonProjectile(GL.M_GetPointOnCircle(_transform.position, 0.5f, angle));
                    proj.SetProjectileType(_fruit_type == FRUIT_TYPE.CACTI_BOMB_V2 ? ProjectileLogic.PROJECTILE_TYPE.P1_MUTANT_DART : ProjectileLogic.PROJECTILE_TYPE.P1_CACTI_DART);
                    proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 20f * GL.M_AngleToVector2(angle, 1f), angle, angle, 0f, true);
                }

                // Bursting needs no loot or save write, because a bomb has no object code to
                // record.
                gameObject.Recycle();
            }
        }
    }

    /// <summary>
    /// Here hp drops before the popup. Destruction pops the bomb with liquid and cloud particles
    /// and no darts, loot or save write. A surviving hit flings it at 2.5 times the knock-back, and
    /// the bounce budget is not refilled.
    /// </summary>
    bool _CactiBombAtkResult(Hurtbox.AttackResult attack_result)
    {
        hp -= attack_result.final_damage_transferred;

        if (attack_result.final_damage_transferred == 0)
        {
            PT2.item_gen.DisplaySymbol(transform.position, DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY);
        }
        else
        {
            PT2.item_gen.DisplayNumber(transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        if (hp <= 0)
        {
            if (ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }

            PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);

            gameObject.Recycle();

            return true;
        }

        _rb.velocity = 2.5f * attack_result.knock_back;

        if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
        {
            _rb.AddTorque(-50f + (100f * UnityEngine.Random.value));
        }
        else if (_rb.velocity.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        return false;
    }

    /// <summary>
    /// No damage circle of its own: the explosion created when armed does the harm. hp starts at 0
    /// because _STATE_KoboldGrenadeSeeking uses it as a step counter.
    /// </summary>
    void _InitKoboldGrenade(int fruit_profile, string instruction, string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.always_bright_group;

        //collide layers and tag
        tag = GL.tag_enemy_wall;

        //helper variables
        hp = 0;
        _multi_var1 = 0;    _fruit_type = FRUIT_TYPE.KOBOLD_GRENADE;
        //animation
        _anim.SetInteger(GL.anim, 11);
        //physics
        _rb.gravityScale = 4f;
        _allowed_bounces = 10;
        _wait_time = 0f;
        _multi_var1 = 0;
        StateFn = _STATE_KoboldGrenadeSeeking;
        _SetPhysicsAttributes(0.25f, 0.30f, 0.30f, FruitPhysicsType.BOUNCY, 0f, 0f);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
        _hurtbox.defense = 2;
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        //hitbox
        _hitbox.Deactivate();
    }

    /// <summary>
    /// Every sixth physics step, when the counter passes 5, it measures distance to the player and
    /// arms within 3 units. It also arms once 6 seconds have passed while seeking.
    /// </summary>
    void _STATE_KoboldGrenadeSeeking()
    {
        _wait_time += Time.deltaTime;
        hp += 1;     // using "hp" variable to track frames for a distance check, lower resource usage than always checking
        if (hp > 5)
        {
            hp = 0;

            float dist = Vector2.Distance(PT2.gale_script.GetTransform().position, transform.position);

            if (dist < 3f)
            {
                _ArmKoboldGrenade();
                return;
            }
        }

        // explody after 6 seconds instead
        if (_wait_time > 6f)
        {
            _ArmKoboldGrenade();
        }
    }

    /// <summary>
    /// Arming stops gravity and restarts the timer. The armed state then slows the grenade and
    /// explodes it 0.6 s later.
    /// </summary>
    void _ArmKoboldGrenade()
    {
        _anim.SetInteger(GL.anim, 12);
        _wait_time = 0f;
        _rb.gravityScale = 0f;
        PT2.sound_g.PlayUncommonSfx("kobold_grenade_armed", _transform.position, 1f, 0.35f, 1f);
        StateFn = _STATE_KoboldGrenadeArmed;
    }

    void _STATE_KoboldGrenadeArmed()
    {
        // Each step keeps 75% of the velocity, so after 10 steps about 5.6% remains and the
        // zero-gravity grenade nearly hovers in place.
        _rb.velocity *= 0.75f;
        _wait_time += Time.deltaTime;
        if (_wait_time > 0.6f)
        {
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_KOBOLD_MISSILE, _transform.position);
            gameObject.Recycle();
        }
    }

    /// <summary>
    /// Returns true if this kobold grenade was disabled
    /// </summary>
    bool _KoboldGrenadeAtkResult(Hurtbox.AttackResult attack_result)
    {
        PT2.sound_g.PlayUncommonSfx("wrecker_grenade_ping", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

        // Bomb or flame hits skip _ArmKoboldGrenade. Setting _wait_time to 1 passes the 0.6 s
        // threshold, so the next armed step explodes it with the current gravity and animation.
        // These hits report true.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            StateFn = _STATE_KoboldGrenadeArmed;
            _wait_time = 1f;
            return true;
        }

        // Other hits fling it at four times the knock-back, and a hit while still seeking arms it.
        _rb.velocity = 4f * attack_result.knock_back;

        if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
        {
            _rb.AddTorque(-50f + (100f * UnityEngine.Random.value));
        }
        else if (_rb.velocity.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        if (StateFn == _STATE_KoboldGrenadeSeeking)
        {
            _ArmKoboldGrenade();
        }
        return false;
    }

    /// <summary>
    /// Same setup as the kobold grenade apart from animation and kind. hp again serves as a step
    /// counter, and the hitbox stays off because the EMP burst does the damage.
    /// </summary>
    void _InitWreckerGrenade(int fruit_profile, string instruction, string object_code, string destroyed_GIS)
    {
        //graphics
        _sprite.material = PT2.light_eng.always_bright_group;

        //collide layers and tag
        tag = GL.tag_enemy_wall;

        //helper variables
        hp = 0;
        _multi_var1 = 0;    _fruit_type = FRUIT_TYPE.WRECKER_GRENADE;
        //animation
        _anim.SetInteger(GL.anim, 3);
        //physics
        _rb.gravityScale = 4f;
        _allowed_bounces = 10;
        _wait_time = 0f;
        _multi_var1 = 0;
        StateFn = _STATE_WreckerGrenadeSeeking;
        _SetPhysicsAttributes(0.25f, 0.30f, 0.30f, FruitPhysicsType.BOUNCY, 0f, 0f);
        //hurtbox
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
        _hurtbox.defense = 2;
        _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
        //hitbox
        _hitbox.Deactivate();
    }

    /// <summary>
    /// Every sixth step it checks for the player within 3 units and arms with an alarm. If seeking
    /// lasts past 10 s it disables itself without exploding. Past 4 s it switches animation once,
    /// tracked by _multi_var1.
    /// </summary>
    void _STATE_WreckerGrenadeSeeking()
    {
        _wait_time += Time.deltaTime;
        hp += 1;     // using "hp" variable to track frames for a distance check, lower resource usage than always checking
        if (hp > 5)
        {
            hp = 0;

            float dist = Vector2.Distance(PT2.gale_script.GetTransform().position, transform.position);

            if (dist < 3f)
            {
                _anim.SetInteger(GL.anim, 4);
                _wait_time = 0f;
                PT2.sound_g.PlayUncommonSfx("wrecker_bomb_alarm", _transform.position, 1f, 0.35f, 1f);
                StateFn = _STATE_WreckerGrenadeArmed;

                return;
            }
        }

        // self-disable after 10s
        if (_wait_time > 10f)
        {
            _WreckerGrenadeDisabled();
            return;
        }

        // armed signal after 4s
        if (_wait_time > 4f && _multi_var1 == 0)
        {
            _multi_var1 = 1;
            _anim.SetInteger(GL.anim, 5);
        }
    }

    /// <summary>
    /// After 0.6 s armed, it plays the burst sound, starts the visual chain, borrows a 3.7 by 3.7
    /// damage area with the EMP stats at its position, and recycles.
    /// </summary>
    void _STATE_WreckerGrenadeArmed()
    {
        _wait_time += Time.deltaTime;

        // after 0.6 seconds, create the wrecker emp
        if (_wait_time > 0.6f)
        {
            PT2.sound_g.PlayUncommonSfx("wrecker_emp_burst", _transform.position, 1f, 0.3f, 1f);
            // Steps 0 to 3 give the bolt bursts and steps 4 to 7 the afterglow, so there are 8 calls
            // 0.07 s apart, about 0.56 s in total. The chain runs after Recycle, using the
            // position captured when the burst starts and the step each call passes on.
            _ElectricBurstStep(_transform.position, 0);
            PT2.item_gen.BorrowHitbox(0.5f, false, _transform.position, new Vector2(3.7f, 3.7f), DB.AT_map["p1_wrecker_emp"], _transform, Hitbox.TEAM_ORIENTATION.NEUTRAL);

            gameObject.Recycle();
        }
    }

    /// <summary>
    /// A quiet end with no damage: a carcass, sparks, a cloud and a shutdown sound, then recycling.
    /// </summary>
    void _WreckerGrenadeDisabled()
    {
        PT2.item_gen.CreateCarcass(-25, _transform.position, _rb.velocity, false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff", false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
        PT2.sound_g.PlayUncommonSfx("wrecker_grenade_off", _transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));

        gameObject.Recycle();
    }

    /// <summary>
    /// Steps 0 to 3 each draw a burst alternating white and cyan. They scatter lingering particles
    /// within 3.5 units and draw a bolt across a 3.5-radius circle at step times 45 degrees to the
    /// opposite side. Steps 4 to 7 only add particles. At step 8 nothing is scheduled, which ends
    /// the chain.
    /// </summary>
    private void _ElectricBurstStep(Vector3 pos, int step)
    {
        // burst
        if (step < 4)
        {
            PT2.p_g.NEWTYPE_GraphicBurst(false, 27, pos, step % 2 == 0 ? Color.white : Color.cyan, 0.8f, 0f, 0.3f, 1f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(pos, new Vector2(3.5f, 3.5f)), 2, Vector2.up, DIRECTION.UP, "00ffff", false);
            // generate cline effect
            Vector2 start_point = GL.M_GetPointOnCircle(pos, 3.5f, (step * 45f));
            Vector2 end_point = GL.M_GetPointOnCircle(pos, 3.5f, (step * 45f + 180f));
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.WRECKER_BOLT, start_point, end_point);

            LeanTween.SafeDelayedCall(0.07f, () => _ElectricBurstStep(pos, step + 1));
        }
        // afterglow
        else if (step < 8)
        {
            if (step == 4)
            {
                // Step 4 is even, so this final burst is always white.
                PT2.p_g.NEWTYPE_GraphicBurst(false, 27, pos, step % 2 == 0 ? Color.white : Color.cyan, 0.8f, 0f, 0.3f, 1f);
            }
            for (int i = 0; i < 3; i++)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(pos, new Vector2(3.5f, 3.5f)), 2, Vector2.up, DIRECTION.UP, "00ffff", false);
            }
            LeanTween.SafeDelayedCall(0.07f, () => _ElectricBurstStep(pos, step + 1));
        }
    }

    /// <summary>
    /// Returns true if this wrecker grenade was disabled
    /// </summary>
    bool _WreckerGrenadeAtkResult(Hurtbox.AttackResult attack_result)
    {
        PT2.sound_g.PlayUncommonSfx("wrecker_grenade_ping", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));

        // As for the kobold grenade, bomb or flame hits jump straight to the armed state with
        // _wait_time 1. The EMP then fires on the next step with no alarm. Other hits knock it
        // back at 2.5 times and, unlike the kobold grenade, do not arm it.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            StateFn = _STATE_WreckerGrenadeArmed;
            _wait_time = 1f;
            return true;
        }

        _rb.velocity = 2.5f * attack_result.knock_back;

        if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
        {
            _rb.AddTorque(-50f + (100f * UnityEngine.Random.value));
        }
        else if (_rb.velocity.x > 0f)
        {
            _rb.AddTorque(-50f - (100f * UnityEngine.Random.value));
        }
        else
        {
            _rb.AddTorque(50f + (100f * UnityEngine.Random.value));
        }

        return false;
    }

    /// <summary>
    /// For bouncing kinds, each collision plays an impact sound while the budget lasts, louder with
    /// more bounces left. A duri gets 0.4 + 0.2 × 2 = 0.8, then 0.6, then silence. A cacti bomb
    /// gets 0.4 + 0.3 × 10/10 = 0.7 down to 0.43. Grenades never spend their budget. Tumbleweed
    /// collisions are ignored.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        switch (_fruit_type)
        {
            //BOUNCERS
            case FRUIT_TYPE.DURI:
            case FRUIT_TYPE.MOONFRUIT:
            case FRUIT_TYPE.DEKEA_NUT:
                if (_allowed_bounces < 1)
                {
                    return;
                }
                float gain1 = 0.4f + (0.2f * _allowed_bounces);
                if (!_splashed_already)
                {
                    PT2.sound_g.PlayUncommonSfx("p1_duri_impact", _transform.position, gain1, 0.5f, GL.M_RandomPitch(1f, 0.1f));
                }
                _allowed_bounces--;
                break;

            //CACTI BOMB (V1 or V2)
            case FRUIT_TYPE.CACTI_BOMB:
            case FRUIT_TYPE.CACTI_BOMB_V2:
                if (_allowed_bounces < 1)
                {
                    return;
                }
                // The float divisor 10f keeps the fraction from truncating to zero.
                float gain2 = 0.4f + (0.3f * (_allowed_bounces / 10f));
                if (!_splashed_already)
                {
                    PT2.sound_g.PlayUncommonSfx("p1_duri_impact", _transform.position, gain2, 0.5f, GL.M_RandomPitch(1f, 0.1f));
                }
                _allowed_bounces--;
                break;

            //KOBOLD GRENADE
            case FRUIT_TYPE.KOBOLD_GRENADE:
                if (_allowed_bounces < 1)
                {
                    return;
                }
                float gain4 = 0.4f + (0.2f * _allowed_bounces);
                // The grenade cases check the seeking timer before playing a sound, so a collision
                // late in seeking ends it instead of bouncing.
                if (_wait_time > 8f && StateFn == _STATE_KoboldGrenadeSeeking)
                {
                    _ArmKoboldGrenade();
                    break;
                }
                float pitch4 = 1.1f - 0.3f * (_wait_time / 8f);    // scales from 1.1 to 0.8 during the seeking period
                if (!_splashed_already)
                {
                    PT2.sound_g.PlayUncommonSfx("wrecker_grenade_bounce", _transform.position, gain4, 0.5f, pitch4);
                }
                break;

            //WRECKER GRENADE
            case FRUIT_TYPE.WRECKER_GRENADE:
                if (_allowed_bounces < 1)
                {
                    return;
                }
                float gain3 = 0.4f + (0.2f * _allowed_bounces);
                // A wrecker grenade that hits something after 8 s of seeking shuts down early
                // rather than waiting for the 10-second limit.
                if (_wait_time > 8f && StateFn == _STATE_WreckerGrenadeSeeking)
                {
                    _WreckerGrenadeDisabled();
                    break;
                }
                // For example, at 4 s of seeking the pitch is 1.1 - 0.3 × 0.5 = 0.95.
                float pitch3 = 1.1f - 0.3f * (_wait_time / 8f);    // scales from 1.1 to 0.8 during the seeking period
                if (!_splashed_already)
                {
                    PT2.sound_g.PlayUncommonSfx("wrecker_grenade_bounce", _transform.position, gain3, 0.5f, pitch3);
                }
                break;

            case FRUIT_TYPE.TUMBLE_WEED:
                return;
        }
    }

    /// <summary>
    /// Whether the last water check found the body deep enough. Physics values change only when
    /// this flips.
    /// </summary>
    bool _in_deep_water_last_frame;
    /// <summary>
    /// Limits the big splash to one per stay in a water volume. It also tells _MoonFruitAtkResult
    /// to keep the floating gravity.
    /// </summary>
    bool _did_submersion_splash;

    /// <summary>
    /// Runs for each water volume touched. A body counts as deep once
    /// GL.C_GetWaterSubmersionPercent reports at least 0.7. Going deep slows the vertical speed,
    /// for example -9 becomes -6, and sets gravity to -1.5 so it rises. Going shallow while still
    /// inside restores gravity 4 and drag 1, whatever values the kind set up.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.layer != GL.num_layer_WATER)
        {
            return;
        }

        Bounds fruit_bounds = _platbox.bounds;
        float percent = GL.C_GetWaterSubmersionPercent(fruit_bounds, other.bounds);

        bool now_30percent_submerged = percent >= 0.7f;

        // Returning early on an unchanged state means gravity and drag are written only on
        // crossings, so hits in between keep their own settings.
        if (now_30percent_submerged == _in_deep_water_last_frame)
        {
            return;
        }

        if (!now_30percent_submerged)
        {
            _in_deep_water_last_frame = false;
            _rb.gravityScale = 4f;
            _rb.drag = 1f;
            _rb.angularDrag = 1f;
            return;
        }

        if (!_did_submersion_splash)
        {
            _did_submersion_splash = true;
            _WaterSplashRxn(false);
        }

        _in_deep_water_last_frame = true;
        _rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y / 1.5f);
        _rb.gravityScale = -1.5f;
        _rb.drag = 5f;
        _rb.angularDrag = 3f;
    }

    /// <summary>
    /// Leaving the water plays the small splash, clears both flags, and restores gravity 4 and drag
    /// 1.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == GL.num_layer_WATER)
        {
            _WaterSplashRxn(true);
            _did_submersion_splash = false;
            _in_deep_water_last_frame = false;
            _rb.gravityScale = 4f;
            _rb.drag = 1f;
            _rb.angularDrag = 1f;
        }
    }

    /// <summary>
    /// Plays a splash with a colour that GL.E_FindWaterSurface may replace through ref. The small
    /// version on exit is particles and a sound. The big version on submersion adds an animated
    /// splash at the surface point, sized from collider height: 2 or more gives 2, 1 or more gives
    /// 1, else 0.
    /// </summary>
    void _WaterSplashRxn(bool is_small_rxn)
    {
        //dont want splash reaction to go off right after the level was loaded...
        if (Time.time - LevelBuildLogic.time_level_loaded < 0.2f)
        {
            return;
        }

        string color = WaterLogic.default_water_splash_color;
        Bounds bounds = _platbox.bounds;
        Vector3 point = GL.E_FindWaterSurface(transform.position, bounds.size.y, ref color);

        //very small...
        if (is_small_rxn)
        {
            PT2.sound_g.PlayCommonSfx(144, transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, color);
        }
        else
        {
            PT2.sound_g.PlayCommonSfx(141, transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, color);

            // At unit scale a tumbleweed is 1.5 tall and gets size 1, while a duri, at 0.84, gets
            // 0.
            int scale = bounds.size.y >= 2f ? 2 : (bounds.size.y >= 1f ? 1 : 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, point, scale, Vector2.zero, DIRECTION.UP, color);
        }
    }

    /// <summary>
    /// Reports NOTHING for every kind.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        return GALE_JUMP_RXN.NOTHING;
    }

    /// <summary>
    /// Runs separately from ReceiveAttackResult. A boss duri, matched only by an exact "boss_fruit"
    /// instruction, smashes and recycles itself every time this is called, with no loot or save
    /// write.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // handle boss fruit dissolve
        if (_fruit_type == FRUIT_TYPE.DURI && _instruction == "boss_fruit")
        {
            PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position + new Vector3(0.4f, -0.5f), 5, Vector2.zero, DIRECTION.UP, "b9cd5e", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 1, Vector2.zero, DIRECTION.NONE);
            gameObject.Recycle();
        }

        // record the time of the wrecker grenade's shock
        if (_fruit_type == FRUIT_TYPE.WRECKER_GRENADE)
        {
            // A wrecker grenade stores the current time in a static on WreckerLogic.
            WreckerLogic.PREV_GALE_EMP_SHOCK_TIME = Time.time;
        }
    }

    /// <summary>
    /// Returns true if the fruit was 'disabled', so the recipient of this knowledge can react appropriately
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        switch (_fruit_type)
        {
            //DURI (basic fruit)
            case FRUIT_TYPE.DURI:
                return _DuriFruitAtkResult(attack_result);

            //MOONFRUIT
            case FRUIT_TYPE.MOONFRUIT:
                return _MoonFruitAtkResult(attack_result);

            //CACTI BOMB (V1 or V2)
            case FRUIT_TYPE.CACTI_BOMB:
            case FRUIT_TYPE.CACTI_BOMB_V2:
                return _CactiBombAtkResult(attack_result);

            //WRECKER GRENADE
            case FRUIT_TYPE.WRECKER_GRENADE:
                return _WreckerGrenadeAtkResult(attack_result);

            //KOBOLD GRENADE
            case FRUIT_TYPE.KOBOLD_GRENADE:
                return _KoboldGrenadeAtkResult(attack_result);

            //TUMBLE WEED
            case FRUIT_TYPE.TUMBLE_WEED:
                return _TumbleWeedAtkResult(attack_result);

            //DEKEA NUT
            case FRUIT_TYPE.DEKEA_NUT:
                return _DekeaNutAtkResult(attack_result);

            default:
                return false;
        }
    }

    /// <summary>
    /// Used only for boss guys who need to kill fruits physically on their body
    /// </summary>
    public void KilledByBoss()
    {
        // Builds a synthetic hit with BOX_DESTROYER, BOMB and 100 damage. Every kind dies or
        // detonates: a duri smashes at 23 - 100 - 100 = -177 without loot, while a nut at 30 - 200
        // drops loot. Tumbleweeds burn, grenades explode next step, and moon fruits and cacti
        // bombs lose more than their maximum hp. The knock-back stays at its default.
        Hurtbox.AttackResult final_results = new Hurtbox.AttackResult();
        // using this effect to tell this thing this is a boss kill
        final_results.atk_effect1 = Hitbox.ATK_EFFECT.BOX_DESTROYER;
        final_results.atk_effect2 = Hitbox.ATK_EFFECT.BOMB;
        final_results.final_damage_transferred = 100;
        ReceiveAttackResult(final_results);
    }
    
    /// <summary>
    /// State functions run in the physics step, so Time.deltaTime inside them is the fixed step.
    /// </summary>
    void FixedUpdate()
    {
        //State Machine
        if (StateFn != null)
        {
            StateFn();
        }
    }

    /// <summary>
    /// Internal kind used for dispatch. Its order differs from the profile numbers given to
    /// Initialize (for example profile 5 is MOONFRUIT), so the two cannot be cast into each other.
    /// </summary>
    enum FRUIT_TYPE
    {
        DURI,
        TUMBLE_WEED,
        CACTI_BOMB,
        CACTI_BOMB_V2,
        WRECKER_GRENADE,
        KOBOLD_GRENADE,
        MOONFRUIT,
        DEKEA_NUT
    }

    /// <summary>
    /// Chooses which static material _SetPhysicsAttributes puts on the solid circle.
    /// </summary>
    enum FruitPhysicsType
    {
        REGULAR,
        BOUNCY
    }
}
