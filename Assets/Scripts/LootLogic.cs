/*
 * Sets up and runs one piece of loot that the player can pick up. SetAttributes must run before
 * anything else: it resets the transform, physics and render state, then reads the item
 * definition's semicolon-separated commands to size the collider, highlight and optional hurtbox.
 * The collision and trigger callbacks share _num_bounces_so_far, which caps bounce sounds,
 * triggers a one-time water splash and is cleared again by attacks. Items whose commands contain
 * FLOATS get reversed gravity in water and freeze when they leave it. Taken either reduces the
 * quantity or runs the item's collected command and tweens it into the player before recycling it.
 */
using UnityEngine;
/// <summary>
/// Source file for a kind of item popped into the world as loot.
/// </summary>

public class LootLogic : MonoBehaviour, IOwnHurtbox
{
    /// <summary>
    /// Overwritten with the object's own transform in Awake.
    /// </summary>
    public Transform _transform;
    public SpriteRenderer _sprite;
    public SpriteRenderer _highlight;
    
    private CircleCollider2D _cc;
    private Rigidbody2D _rb;
    /// <summary>
    /// The hurtbox comes from a child object, while the collider and body come from this object.
    /// </summary>
    private Hurtbox _hurtbox;

	// A little bit of fun to make it so that different loot items react differently
	// when they are hurt.
    enum LOOT_HURT_PROFILE {
		KEY,
		FRUIT
	}
    /// <summary>
    /// Set only by _SetHurtboxProfile; ReceiveAttackResult switches on it to choose the hit sound.
    /// </summary>
    LOOT_HURT_PROFILE _hurt_profile;
    /// <summary>
    /// Run through PT2.GIS_ProcessInstructions only when the whole quantity is taken.
    /// </summary>
    private string _collected_GIS_cmd;
    
	// The data associated to this kind of loot.
    public int item_tool_id;
    public int quantity;
    public bool partially_grabbable;
    
    /// <summary>
    /// Shared by the collision sound cap, the water splash check and ReceiveAttackResult, which
    /// sets it back to 0.
    /// </summary>
    private int _num_bounces_so_far;
    
    /// <summary>
    /// Kept in [0, 2) so the highlight's sine pulse repeats every two seconds.
    /// </summary>
    private float _alpha_timer = 0f;
    private bool _shiny = false;
    /// <summary>
    /// Counts fixed steps between sparkles.
    /// </summary>
    private int _shiny_count = 0;

    private void Awake()
    {
        // Assign tag
        tag = GL.tag_loot;
        
        _transform = transform;
        _cc = GetComponent<CircleCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
        _hurtbox = GetComponentInChildren<Hurtbox>();
    }


    /// <summary>
    /// Resets everything a previous use may have changed. Taken shrinks the scale, disables the
    /// collider and makes the body kinematic. FLOATS changes gravity and drag. The item commands
    /// are applied last, so BRIGHT overrides use_all_bright and HURTBOX re-enables the hurtbox that
    /// is switched off just before.
    /// </summary>
    public void SetAttributes(
        int set_item_tool_id,
        int quantity,
        string collected_gis_cmd,
        Vector2 initial_velocity,
        bool shiny,
        bool partially_grabbable,
        bool loot_faces_right,
        bool loaded_with_level,
        float angle = 0f,
        float gravity_scale = 5f,
        string sort_string = null,
        bool use_all_bright = false)
    {
        _transform.localScale = Vector3.one;
        _transform.eulerAngles = new Vector3(0f, 0f, angle);
        _cc.enabled = true;

        item_tool_id = set_item_tool_id;
        this.quantity = quantity;
        ItemGridLogic.ItemOrToolDef def = DB.ITEM_DEFS[set_item_tool_id];
        _sprite.sprite = PT2.sprite_lib.all_item_sprites[def.graphic_id];
        _sprite.material = use_all_bright
            ? PT2.light_eng.always_bright_group
            : PT2.light_eng.adaptive_light_group;
        // With no sort string, the highlight sits one order below the sprite (78 under 79), as in
        // the other branch.
        if(sort_string == null) {
            _sprite.sortingLayerID = _highlight.sortingLayerID = GL.sort_layer_game_objects;
            _sprite.sortingOrder = 79;
            _highlight.sortingOrder = 78;
        }
        else {
            GL.ResolveSpriteRenderOrder(_sprite, sort_string);
            
            _highlight.sortingLayerID = _sprite.sortingLayerID;
            _highlight.sortingOrder = _sprite.sortingOrder - 1;
        }

        _collected_GIS_cmd = collected_gis_cmd;
        this.partially_grabbable = partially_grabbable;

        _rb.isKinematic = false;
        _rb.gravityScale = gravity_scale;
        _rb.drag = 0f;
        _rb.angularDrag = 0.05f;

        // Loot placed with the level starts still, with no sound or wobble. Dropped loot plays a
        // sound, is mirrored on x when it faces left, and launches with initial_velocity.
        if(loaded_with_level) {
            _rb.velocity = Vector2.zero;
            _sprite.transform.localScale = Vector3.one;
        }
        else {
            PT2.sound_g.PlayGlobalCommonSfx(152);
            _transform.localScale = loot_faces_right ? Vector3.one : GL.flipped_x;
            PT2.juicer.J_ScaleSineWobble(_sprite.transform);
            _rb.velocity = initial_velocity;
        }


        _num_bounces_so_far = 0;
        _shiny = false;
        // The hurtbox is off unless a HURTBOX command turns it back on.
        _hurtbox.Activate(false);

        // Apply the attributes from the item db
        float collider_size = 1f;
        // For example, "SIZE=0.5;SHINY" gives collider_size 0.5 and makes the item sparkle.
        // Unmatched keys are ignored, VY is accepted but does nothing, and a SIZE with a malformed
        // number throws in float.Parse.
        string[] commands = def.commands.Split(';');
        for(int i = 0; i < commands.Length; i++) {
            string[] data = commands[i].Split('=');
            switch(data[0]) {
                case "SIZE":
                    collider_size = float.Parse(data[1]);
                    break;
                case "SHINY":
                    _shiny = true;
                    break;
                case "VY":
                    break;
                case "HURTBOX":
                    _SetHurtboxProfile(data[1]);
                    break;
                case "BRIGHT":
                    _sprite.material = PT2.light_eng.always_bright_group;
                    break;
            }
        }

        // The collider radius is half the size, and the highlight scale is the size plus 0.15,
        // capped at 1. Size 0.5 gives radius 0.25 and highlight 0.65; size 1 gives radius 0.5 and
        // highlight 1.
        _cc.radius = collider_size / 2f;
        collider_size += 0.15f;
        if(collider_size > 1f) {
            collider_size = 1f;
        }
        _highlight.transform.localScale = new Vector3(collider_size, collider_size, 1f);
    }

    /// <summary>
    /// Plays at most two bounce sounds, at pitch 1.0 and then 1.1.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Ignore if we have already bounced twice
        if(_num_bounces_so_far > 1) {
            return;
        }
        // During the first second after a level load, the bounce is not counted, so loot settling
        // into place keeps both of its sounds.
        if(Time.time - LevelBuildLogic.time_level_loaded < 1f) {
            return;
        }

        // Do bounce sound
        float pitch_incr = 1f + 0.1f * _num_bounces_so_far;
        PT2.sound_g.PlayGlobalCommonSfx(151, 1f, pitch_incr);
        
        _num_bounces_so_far++;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.gameObject.layer == GL.num_layer_WATER) {
            // Do a bonk and splash if it is the first time we have hit the layer
            if(_num_bounces_so_far == 0) {
                // Marks the first bounce before the load-time check, so water entered during
                // loading never splashes later.
                _num_bounces_so_far = 1;

                if(Time.time - LevelBuildLogic.time_level_loaded < 1f) {
                    return;
                }
                
                // Get the surface
                string splash_color = WaterLogic.default_water_splash_color; // to get checked by the water surface
                Vector3 splash_surface_pos
                    = GL.E_FindWaterSurface(_transform.position, _cc.bounds.size.y, ref splash_color);

                PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, splash_color);
            }

            // Checked on every water entry: vertical speed drops by a factor of 1.5 and negative
            // gravity pushes the item upward through the water.
            if(DB.ITEM_DEFS[item_tool_id].commands.Contains("FLOATS")) {

                // Lower the gravity to better simulate floating
                _rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y / 1.5f);
                _rb.gravityScale = -1.5f;
                _rb.drag = 5f;
                _rb.angularDrag = 3f;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if(other.gameObject.layer == GL.num_layer_WATER) {
            // Hold it in place if it is floating
            if(DB.ITEM_DEFS[item_tool_id].commands.Contains("FLOATS")) {
                // A floating item rises until it leaves the water trigger, then is frozen there;
                // only SetAttributes turns kinematic off again.
                _rb.isKinematic = true;
                _rb.velocity = Vector2.zero;
            }
        }
    }


    /// <summary>
    /// With a partial take, only amount_taken is subtracted and the loot stays. With a full take,
    /// physics is stopped so the tween alone moves it, and the tween runs from 0 to 1 over 0.5
    /// seconds.
    /// </summary>
    public void Taken(bool whole_quantity_taken = true, int amount_taken = 0)
    {
        if(!whole_quantity_taken) {
            PT2.juicer.J_ScaleSineWobble(_sprite.transform);
            quantity -= amount_taken;
            return;
        }

        // Process the GIS command assigned to it
        if(!string.IsNullOrEmpty(_collected_GIS_cmd)) {
            PT2.GIS_ProcessInstructions(_collected_GIS_cmd);
        }

        _cc.enabled = false;
        _rb.isKinematic = true;
        _rb.velocity = Vector2.zero;
        PT2.juicer.J_ScaleSineWobble(_sprite.transform);
        
        // Move it to the player slowly in a tween.
        LeanTween.SafeValue(_TakenTween, 0f, 1f, 0.5f)
            .setOnComplete(_TakenComplete);
    }

    /// <summary>
    /// The first half of the tween only moves the item. In the second half the scale falls from 1
    /// to 0, for example t = 0.75 gives 1 - 0.25/0.5 = 0.5. Each call closes 7.5% of the remaining
    /// gap to the player's position, so travel speed depends on how often the tween calls back.
    /// </summary>
    void _TakenTween(float time_in_tween)
    {
        // Shrink it if we are at least halfway through the tween
        if(time_in_tween > 0.5f) {
            // Normalize time in the second half of tween as percentage of max time
            float new_time = 1f - ((time_in_tween - 0.5f) / 0.5f);
            _transform.localScale = new Vector3(new_time, new_time, 1f);
        }

        // Take it slowly to gale
        _transform.position = Vector2.Lerp(_transform.position, PT2.gale_script.GetTransform().position, 0.075f);
    }

    void _TakenComplete()
    {
        // Runs when the tween completes, after the item has shrunk to zero.
        gameObject.Recycle();
    }

    private void FixedUpdate()
    {
        // Manage hilghlight transparency status
        _alpha_timer += Time.deltaTime;
        if(_alpha_timer > 2f) {
            _alpha_timer -= 2f;
        }
        // The alpha is 0.3 plus 0.1 times the sine, so it swings between 0.2 and 0.4.
        float lerp = Mathf.Sin(_alpha_timer * Mathf.PI);
        float alpha = 0.3f + 0.1f * lerp;
        _highlight.color = new Color(1f, 1f, 1f, alpha);

        // The item is shiny, so manage its sparkles
        if(_shiny) {
            _shiny_count++;
            // The counter resets only after it passes 20, so a sparkle spawns every 21 fixed
            // steps, using the collider radius as the deviation from the item's position.
            if(_shiny_count > 20) {
                _shiny_count = 0;
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, new Vector2(_cc.radius, _cc.radius)), 0, Vector2.zero, DIRECTION.RIGHT, null, false);
            }
        }
    }

    /// <summary>
    /// Expects "PROFILE[,height[,width]]", for example "KEY,0.5,2" gives a KEY hurtbox with height
    /// 0.5 and width 2. Missing sizes default to 1. An unknown name makes Enum.Parse throw, and a
    /// malformed size makes float.Parse throw.
    /// </summary>
    private void _SetHurtboxProfile(string hurtbox_string)
    {
        string[] data = hurtbox_string.Split(',');
        
        // Defaults
        float hurt_height = 1f;
        float hurt_width = 1f;

        // Get the profile type
        _hurt_profile = (LOOT_HURT_PROFILE)System.Enum.Parse(typeof(LOOT_HURT_PROFILE), data[0]);
        switch(_hurt_profile) {
            case LOOT_HURT_PROFILE.KEY:
                _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
                _hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
                _hurtbox.poise = 0.5f;
                break;
            case LOOT_HURT_PROFILE.FRUIT:
                // FRUIT leaves the hurtbox's material, team and poise as they already are.
                break;
            default:
                throw new System.Exception("Unimplemented LOOT hurtbox profile requested! Culprit: " + _hurt_profile);
        }

        // Get non-default sizes
        if(data.Length > 1) {
            hurt_height = float.Parse(data[1]);
        }
        if(data.Length > 2) {
            hurt_width = float.Parse(data[2]);
        }


        // Set the hurtbox
        _hurtbox.SetColliderSize(new Vector2(hurt_height, hurt_width));
        _hurtbox.Activate(true);
    }

    /// <summary>
    /// Knock-back replaces the current velocity, and the bounce count resets so the loot can play
    /// two more bounce sounds. Always returns false.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        _rb.velocity = attack_result.knock_back;
        _num_bounces_so_far = 0;

        // Different sounds for different profiles
        switch(_hurt_profile) {
            case LOOT_HURT_PROFILE.KEY:
                PT2.sound_g.PlayCommonSfx(92, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f));
                break;
            case LOOT_HURT_PROFILE.FRUIT:
                break;
        }
        
        return false;
    }
}
