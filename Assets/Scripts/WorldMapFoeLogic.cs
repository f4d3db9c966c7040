/*
 * Controls a roaming world-map foe that starts a battle when it touches the player. After being
 * summoned it blinks for a second, then moves according to its behaviour and re-picks velocity
 * each second. FixedUpdate advances a shared wait timer, runs the current state delegate, applies
 * movement, and counts down a lifetime. When the lifetime runs out the foe blinks away and is
 * recycled. If the foe comes within 0.5 units of the player, it grows toward the player.
 * TransitionToBattle then picks a map from the AI zones under the player, records where the battle
 * started, and loads that map.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WorldMapFoeLogic : MonoBehaviour {
    /// <summary>
    /// Static, so they outlive the object across the level load; written in TransitionToBattle.
    /// </summary>
    public static string MAP_WHERE_BATTLE_OCCURRED;
    public static float X_WHERE_BATTLE_OCCURRED;
    public static float Y_WHERE_BATTLE_OCCURRED;

    enum BEHAVIOR { RANDOM, WEIGHTED_MOVER, CHASER }
    enum STATE { JUST_SUMMONED, MOVING, DISAPPEAR, FREEZE_4_BATTLE, DO_NOTHING }

    private BEHAVIOR _behavior;

    /// <summary>
    /// Shared by all foes; drives behaviour alternation in JustSummoned.
    /// </summary>
    private static int SPAWN_COUNT = 0;

    /// <summary>
    /// Per-tick handler set by _GoToState; null leaves the foe idle.
    /// </summary>
    private System.Action StateFn;
    // Handles to other GameObjects
    private Transform _player_transform;

    // Handles to Components
    private Transform     _transform;
    private Mover2        _mover2;
    private Animator      _anim;
    private SpriteRenderer _sprite;
    private BoxCollider2D _bc;

    // Special logic variables
    private float _wait_time;
    /// <summary>
    /// Counts down in FixedUpdate; below zero sends the foe to DISAPPEAR.
    /// </summary>
    private float _lifetime;
    private const float _SPEED = 3.0f;
    private Vector2 _velocity;
    
    private Vector3 _destination;

    // Awake is called when the script instance is being loaded.
    void Awake() {
        _transform = transform;
        _mover2    = GetComponent<Mover2>();
        _sprite    = GetComponentInChildren<SpriteRenderer>();
        _anim      = _sprite.GetComponent<Animator>();
        _bc        = GetComponent<BoxCollider2D>();

        gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
    }

    public void JustSummoned(Vector3 location) {
        // Counts 0, 2, 4 give RANDOM and 1, 3 give WEIGHTED_MOVER. From 8 onward, each summon has
        // a 65% chance of CHASER, which resets the count to 0; otherwise the count keeps rising.
        if (SPAWN_COUNT % 2 == 0) {
            _behavior = BEHAVIOR.RANDOM;
        }
        else {
            _behavior = BEHAVIOR.WEIGHTED_MOVER;
        }
        if (SPAWN_COUNT >= 8 && Random.value < 0.65f) {
            SPAWN_COUNT = 0;
            _behavior = BEHAVIOR.CHASER;
        }
        else {
            SPAWN_COUNT++;
        }
        
        _sprite.sortingLayerID = (_behavior == BEHAVIOR.CHASER) ? GL.sort_layer_fg_tiles : GL.sort_layer_game_objects;
        // Resets the scale left by earlier battle growth or left-facing flips, since foes are
        // recycled.
        _transform.localScale = Vector3.one;
        _lifetime = 10.0f;
        _player_transform = PT2.gale_script.GetTransform();

        _anim.SetInteger(GL.anim, (_behavior == BEHAVIOR.CHASER) ? 3 : 0);

        _GoToState(STATE.JUST_SUMMONED);
        _transform.position = location;
    }

    public void TriggerSummoned(bool is_chaser, Vector3 location) {
        // Same setup as JustSummoned, but the caller chooses the behaviour and the spawn counter
        // is untouched.
        _behavior = (is_chaser) ? BEHAVIOR.CHASER : BEHAVIOR.WEIGHTED_MOVER;
        
        _sprite.sortingLayerID = (_behavior == BEHAVIOR.CHASER) ? GL.sort_layer_fg_tiles : GL.sort_layer_game_objects;
        _transform.localScale = Vector3.one;
        _lifetime = 10.0f;
        _player_transform = PT2.gale_script.GetTransform();

        _anim.SetInteger(GL.anim, (_behavior == BEHAVIOR.CHASER) ? 3 : 0);

        _GoToState(STATE.JUST_SUMMONED);
        _transform.position = location;
    }

    private void _GoToState(STATE new_state) {
        // Every transition restarts the wait timer and clears any tint.
        _wait_time = 0.0f;
        _sprite.color = Color.white;

        switch (new_state) {
            case STATE.JUST_SUMMONED:
            _velocity = Vector2.zero;
            PT2.juicer.J_BlinkFlash(_sprite, false, 0.9f);
            StateFn = _STATE_Summoned;
            break;

            case STATE.MOVING:
            _ChooseNextVelocity();
            if (_behavior == BEHAVIOR.CHASER) {
                // Starting at 0.9 makes _STATE_Moving re-aim a chaser after about 0.1 s instead of
                // 1 s.
                _wait_time = 0.9f;
            }
            StateFn = _STATE_Moving;
            break;

            case STATE.DISAPPEAR:
            PT2.juicer.J_BlinkFlash(_sprite, false, 1.5f);
            _velocity = Vector2.zero;
            StateFn = _STATE_Disappear;
            break;

            case STATE.FREEZE_4_BATTLE:
            _sprite.sortingLayerID = GL.sort_layer_fg_tiles;
            LeanTween.scale(gameObject, 4.0f * Vector3.one, 1.0f);
            _velocity = Vector2.zero;
            StateFn = _STATE_Freeze4Battle;
            break;

            case STATE.DO_NOTHING:
            // The foe idles with no handler until this 20-second lifetime expires and it
            // disappears.
            _lifetime = 20.0f;
            _velocity = Vector2.zero;
            StateFn = null;
            break;
        }
    }

    private void _STATE_Summoned() {
        // After one second of blinking, chasers announce themselves with a sound and an
        // exclamation mark before moving.
        if (_wait_time > 1.0f) {
            if (_behavior == BEHAVIOR.CHASER) {
                PT2.sound_g.PlayCommonSfx(199, _transform.position, 1.0f, 0.3f, 1.0f, 0.0f);
                PT2.item_gen.DisplaySymbol(_transform.position, DamageNumberLogic.SYMBOL.EXCLAMATION, 
                                          DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
            }
            _GoToState(STATE.MOVING);
        }
    }

    private void _STATE_Freeze4Battle() {
        // Grows 0.2 per fixed step while being pulled toward the player.
        float incr_scale = _transform.localScale.x + 0.2f;
        _transform.localScale = new Vector3(incr_scale, incr_scale, 1.0f);
        GL.C_ElasticMoveTransform(_transform, _player_transform.position);
    }

    private void _STATE_Disappear() {
        // Recycled once the 1.5 s blink has had time to play.
        if (_wait_time > 1.5f) {
            gameObject.Recycle();
        }
    }

    private void _STATE_Moving() {
        // Re-entering MOVING picks a new velocity and restarts the timer.
        if (_wait_time > 1.0f) {
            _GoToState(STATE.MOVING);
        }

        // Check if it is time to go into battle mode
        if (Vector2.Distance(_player_transform.position, _transform.position) < 0.5f) {
            // If a level load is already under way, the foe idles instead of starting another
            // battle.
            if (PT2.level_load_in_progress)
            {
                _GoToState(STATE.DO_NOTHING);
                return;
            }
            _GoToState(STATE.FREEZE_4_BATTLE);
            TransitionToBattle();
        }
    }

    private void _ChooseNextVelocity() {
        if (_behavior == BEHAVIOR.RANDOM)
        {
            // RANDOM picks one of the four cardinal directions with equal 25% odds.
            float val = Random.value;
            
            if (val < 0.25f) {
                _velocity = new Vector2(_SPEED, 0);
            }
            else if (val < 0.50f) {
                _velocity = new Vector2(-_SPEED ,0);
            }
            else if (val < 0.75f) {
                _velocity = new Vector2(0, _SPEED);
            }
            else {
                _velocity = new Vector2(0, -_SPEED);
            }
        }
        else if (_behavior == BEHAVIOR.WEIGHTED_MOVER){
            // Each direction weighs 10, and the direction toward the player on the axis with the
            // larger gap gets +30. Example: player far to the right gives right 40/70 ≈ 57% and
            // each other direction 10/70 ≈ 14%.
            float left = 10.0f;
            float right = 10.0f;
            float up = 10.0f;
            float down = 10.0f;
            float weight = 30;
            _destination = _player_transform.position;

            if (Mathf.Abs(_destination.x - _transform.position.x) > Mathf.Abs(_destination.y - _transform.position.y)) {
                if (_destination.x > _transform.position.x) {
                    right += weight;
                }
                else {
                    left += weight;
                }
            }
            else {
                if (_destination.y > _transform.position.y) {
                    up += weight;
                }
                else
                {
                    down += weight;
                }
            }

            float test_value = Random.value * (left + right + up + down);

            if (test_value < left) {
                _velocity = new Vector2(-_SPEED, 0);
            }
            else if (test_value < left + right) {
                _velocity = new Vector2(_SPEED, 0);
            }
            else if (test_value < left + right + up) {
                _velocity = new Vector2(0, _SPEED);
            }
            else {
                _velocity = new Vector2(0, -_SPEED);
            }
        }
        else {
            _destination = _player_transform.position;
            // Chasers head straight at the player, scaled by _SPEED times 1.35.
            _velocity = GL.M_Vector3MakeSum1((_destination - _transform.position)) * _SPEED * 1.35f;
        }

        if (_behavior != BEHAVIOR.CHASER) {
            // Horizontal motion uses animation 2 and flips x when moving left. Otherwise 1 is used
            // for up and 0 for down, and ties count as vertical.
            if (Mathf.Abs(_velocity.x) > Mathf.Abs(_velocity.y)) {
                _anim.SetInteger(GL.anim, 2);
                _transform.localScale = (_velocity.x > 0) ? Vector3.one : GL.flipped_x;
            }
            else {
                _anim.SetInteger(GL.anim, (_velocity.y > 0) ? 1 : 0);
            }
        }
    }

    // Called when we collide with the gale_girl by surprise or she initiated
    // a battle with us.
    public void TransitionToBattle() {
        // Takes the highest map_priority among AI zones under the player; on equal priority the
        // first one found is kept.
        Collider2D[] cols = Physics2D.OverlapPointAll(_player_transform.position, GL.mask_AIZone);
        int       max_pri = -1;
        string maps_to_load = null;
        int i;
        TerrainLogic other_tl;

        for (i = 0; i < cols.Length; i++) {
            other_tl = cols[i].GetComponent<TerrainLogic>();
            if (other_tl.map_priority > max_pri) {
                max_pri        = other_tl.map_priority;
                maps_to_load   = other_tl.maps_to_load;
            }
        }

        if (string.IsNullOrEmpty(maps_to_load)) {
            // Falls back to map "01" when no zone supplies a list.
            maps_to_load = "01";
        }

        string[] all_maps = maps_to_load.Split(',');
        // Example: "03,05,07" with Random.value 0.5 picks index 1, "05". Min keeps a value of 1.0
        // from indexing past the end.
        string level_to_load = all_maps[Mathf.Min((int)(all_maps.Length * Random.value), all_maps.Length - 1)];

        PT2.sound_g.PlayGlobalCommonSfx(198, 1.0f, 1.0f, 2);
		PT2.camera_control.SpinCamera(720.0f, 1.0f);
		PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.MAP_BATTLE_COUNT, 1);
        MAP_WHERE_BATTLE_OCCURRED = LevelBuildLogic.level_name;
		X_WHERE_BATTLE_OCCURRED = _player_transform.position.x;
		Y_WHERE_BATTLE_OCCURRED = _player_transform.position.y;
        PT2.director.DisallowPausingAndMenus(1.0f);
        PT2.map_name.FadeOutName();
        // Each battle has a 50% chance of setting the alternate battle config flag.
        if (Random.value < 0.5f) {
            PT2.save_file.OC_Erase("alt_battle_config"); // Use same battle config as map
        }
        else {
            PT2.save_file.OC_Write("alt_battle_config");
        }
        
        PT2.LoadLevel(level_to_load, 0, Vector3.zero);
    }

    void FixedUpdate () {
        // Time.deltaTime inside FixedUpdate gives the fixed step length.
        _wait_time += Time.deltaTime;

        if (StateFn != null) {
            StateFn();
        }

        // Update the physical movement of the foe creature
        if (_behavior == BEHAVIOR.CHASER) {
            // Chasers set their position directly with z forced to 0; the others move through
            // Mover2 and its ghost collision rule.
            _transform.position = new Vector3(_transform.position.x + _velocity.x * Time.deltaTime, 
                                              _transform.position.y + _velocity.y * Time.deltaTime, 0.0f);
        }
        else {
            _mover2.Move((Vector3)_velocity * Time.deltaTime);
        }
        
        _lifetime -= Time.deltaTime;
        if (_lifetime < 0) {
            _GoToState(STATE.DISAPPEAR);
            // Setting the lifetime to MaxValue stops DISAPPEAR from being re-entered on every
            // later tick.
            _lifetime = float.MaxValue;
        }
    }
}
