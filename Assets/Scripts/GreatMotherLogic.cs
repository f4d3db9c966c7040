/*
 * Runs a multi-phase boss fight as a state machine. Initialize resets the boss and enters a
 * pre-battle wait, and string messages start the battle. On each FixedUpdate, _wait_time grows,
 * the state method held in StateFn runs, and _ANIMATE_Head eases the skull toward the pose goals
 * that _AnimateMajorSkull last set. _GoToState zeroes the shared counters, undoes the effects of
 * the state being left, and configures the new state; attack states hand control back through
 * _ChooseNextAttack, which walks a fixed attack list in a loop. Shield hits drain shield points,
 * and at zero lead through two shield-down states (skull exposed, shield refilling) and a recovery
 * state, while skull damage drains HP and at zero starts a death sequence that runs the defeat
 * instructions and recycles the object. Arena hazards such as shock panels, OWP puzzle objects,
 * spawners and summoned robots are driven through level-wide services, puzzle ids and string
 * instructions.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the hurtbox, message and jump interfaces so the level can route hits, string events
/// and jumps here. Until Initialize runs, StateFn stays null, so FixedUpdate only advances
/// _wait_time and eases the skull pose.
/// </summary>
public class GreatMotherLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface, IGaleJumpable
{
    /// <summary>
    /// Logical states passed to _GoToState. Most map to one per-step method stored in StateFn.
    /// ATK_SHOCK_PANELS is bound indirectly through _DoShockDestructSequence, the two rampage
    /// states share setup code, and ATK_LAUNCH_SAWS picks one of two saw methods at random.
    /// </summary>
    private enum STATE
    {
        PREBATTLE_WAIT,
        BOOTING_UP,
        ATK_SUMMON_BORGS,
        ATK_RAMPAGE_STRAIGHT,
        ATK_RAMPAGE_DIAGONAL,
        ATK_BULLET_HECK,
        ATK_MISSILE_HECK,
        ATK_SHOCK_PANELS,
        ATK_SUMMON_MACHINERY,
        ATK_BOMB_STORM,
        ATK_FLOOR_DENIAL,
        ATK_LAUNCH_SAWS,
        SHIELDS_DOWN_1,
        SHIELDS_DOWN_2,
        RECOVERY,
        DEATH_1,
    }

    /// <summary>
    /// Pose requests for _AnimateMajorSkull. Most set goal position, rotation and eye behaviour
    /// that _ANIMATE_Head eases toward each step. CANCEL_MINOR_MOVEMENTS only sets the idle-motion
    /// goal to zero and keeps every other goal, which is why it is often paired with another pose.
    /// NEUTRAL_START is NEUTRAL plus an instant tilt.
    /// </summary>
    private enum HEAD_ANIM
    {
        NEUTRAL,
        NEUTRAL_START,
        CANCEL_MINOR_MOVEMENTS,
        FLOOR_DENIAL,
        BOMB_STORM,
        SUMMON_POSE,
        SHOCK_THRUST_1,
        SHOCK_THRUST_2,
        SAWS_LAUNCH_1,
        SAWS_LAUNCH_2,
        SHIELD_BREAK_1,
        SHIELD_BREAK_2,
        DODGING_1,
        RECOVERY,
        DEATH_POSE
    }

    /// <summary>
    /// Per-step method of the current state, invoked from FixedUpdate. _GoToState,
    /// ReceiveAttackResult, InformStringEvent and _ANIMATE_Head compare it by reference against the
    /// _STATE_ methods to tell which state is running, so it should only ever hold one of those
    /// methods.
    /// </summary>
    private System.Action StateFn;

    /// <summary>
    /// Until death, exactly one of the two hurtboxes is active: the shield one from Initialize
    /// onward, the skull one from SHIELDS_DOWN_2 until the recovery fade-in ends. DEATH_1 turns
    /// both off.
    /// </summary>
    public Hurtbox shield_hurtbox;
    public Hurtbox skull_hurtbox;
    /// <summary>
    /// Damage box carried by the spinning skull in the rampage attacks. Its stats come from the
    /// "p1_mother_blade" entry assigned in Initialize. It is switched on in rampage phase 2 and
    /// switched off when the skull returns home, and again by _GoToState whenever a rampage state
    /// is left.
    /// </summary>
    public Hitbox skull_saw_hitbox;

    /// <summary>
    /// Indexed 0 to 3: 0 is the closed-mouth skull and 1 the open mouth (per the inline comments
    /// below), while 2 and 3 are gun sprites, 2 for the straight rampage and bullet heck, 3 for the
    /// diagonal rampage and missile heck. The array therefore needs at least four entries.
    /// </summary>
    public Sprite[] boss_sprites;
    public SpriteRenderer shield_graphic;
    /// <summary>
    /// Cached in Awake because Initialize sets its animation integer and may run before any state
    /// method.
    /// </summary>
    private Animator _shield_animator;
    /// <summary>
    /// Transform that _ANIMATE_Head eases toward _goal_head_position and _goal_head_rotation. The
    /// small idle bob and sway are applied separately to skull_graphic's own transform, and the
    /// rampage spin and travel to skull_graphic's parent.
    /// </summary>
    public Transform major_skull;
    public SpriteRenderer skull_graphic;
    public SpriteRenderer eye_graphic;
    public SpriteRenderer gun_graphic;
    /// <summary>
    /// First child of the gun graphic, found in Initialize. Bullets and missiles spawn at it and
    /// aim from its position toward the player.
    /// </summary>
    private Transform _gun_tip;

    /// <summary>
    /// Set to 600 in Initialize. It only ever decreases, through ReceiveAttackResult or a "dmg-"
    /// message, and any value at or below zero triggers DEATH_1.
    /// </summary>
    private int _hp;
    private int _max_hp;
    /// <summary>
    /// Set to 55 in Initialize. Shield hits remove 1 or 2 points, so it can end below zero, for
    /// example 1 - 2 = -1. SHIELDS_DOWN_2 adds one point per tick until it reaches _max_shield_hp
    /// again.
    /// </summary>
    private int _shield_hp;
    private int _max_shield_hp;
    /// <summary>
    /// Decremented on every counted shield hit but read only by the two summon attacks. Both set it
    /// to 8 once their minions are out and end when it goes negative, so the ninth shield hit after
    /// that ends the attack.
    /// </summary>
    private int _shield_hits_this_iter;
    /// <summary>
    /// Incremented on each SHIELDS_DOWN_1 entry. Once it exceeds 1, meaning two breaks have
    /// happened, every shield hit removes 2 points instead of 1.
    /// </summary>
    private int _times_shield_broke;
    /// <summary>
    /// Passed to the save file's OC_WriteAndDoGisCmd in the last step of the death sequence, just
    /// before the object is recycled.
    /// </summary>
    private string _master_defeated_GIS; //GIS PAK to run when this boss is defeated

    /// <summary>
    /// Both bars are null until BootingUp phase 4 or the battle_shortcut message creates them, and
    /// are set back to null when HP runs out. Every update to them is null-checked for that reason.
    /// </summary>
    private EnemyHealthHudLogic _my_health_bar;
    private EnemyHealthHudLogic _shield_health_bar;

    /// <summary>
    /// Sub-step within the current state; _GoToState zeroes it. Some states start it elsewhere (-2
    /// for the heck attacks, -1 for death), SummonBorgs reuses it as a step counter from 8 upward,
    /// and in PrebattleWait it is set by the allow_choice message and cleared by
    /// ReceiveAttackResult.
    /// </summary>
    private int _state_phase;
    /// <summary>
    /// Seconds since the current state or phase began; FixedUpdate adds Time.deltaTime before each
    /// state call. A negative value works as a delay: bomb storm starts at -0.5, and each
    /// shock-panel sequence sets it negative so _STATE_ShockPanels idles until it climbs back past
    /// 0.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Per-state counter in fixed steps, zeroed by _GoToState. Depending on the state it paces rock
    /// drops, fire rate, particle bursts and explosions. It also serves as a shock cooldown (set to
    /// -150 after a shock) and a saw volley delay (starts at -50).
    /// </summary>
    private int _misc_counter;

    /// <summary>
    /// Shared float with a different role per state: the total length of floor denial, the regen
    /// accumulator in SHIELDS_DOWN_2, and the explosion accumulator in death. Every HP loss adds
    /// 0.01 per point to it, so a 40-point hit adds 0.4 to whichever role is active.
    /// </summary>
    private float _state_DURATION;

    //attack variables
    private int _rampage_iterations;
    /// <summary>
    /// Time.time of the last hurt sound. InformStringEvent uses it so that the hurt sound, the
    /// chance of a failure sound and the camera shake happen at most once per second.
    /// </summary>
    private float _prev_hurt_sfx;
    /// <summary>
    /// Arena panels that Initialize lays out at local x = 5 + 3i (panel 4 sits at 17) and tells
    /// their index. Indices 0, 1, 2, 5, 8 and 9 are addressed directly, so the array needs at least
    /// ten entries.
    /// </summary>
    public ShockPanelLogic[] shock_panels;
    /// <summary>
    /// Looping sounds requested from the sound service in Initialize. The fan loop belongs to bomb
    /// storm, the electric loop to floor denial and borg summoning, and the blade loop to the
    /// rampages; _GoToState stops each one when its state is left.
    /// </summary>
    private LoopingAudioLogic _fan_looping_audio;
    private LoopingAudioLogic _electric_looping_audio;
    private LoopingAudioLogic _blade_looping_audio;

    /// <summary>
    /// Magenta at alpha 51, built in Initialize. Shield flashes, the rampage tint and recovery all
    /// fade back to this color.
    /// </summary>
    private Color _default_shield_color;

    /// <summary>
    /// Beam-drone spawned in Initialize 100 units above the eye. SHIELDS_DOWN_2 pops it out of the
    /// socket and later sends it back, and DEATH_1 tells it the boss was destroyed.
    /// </summary>
    private RobotFlyerLogic moving_eye;

    /// <summary>
    /// Fixed rotation of 11 attacks walked by _ChooseNextAttack; ATK_SHOCK_PANELS appears twice.
    /// After the diagonal rampage the list starts again at bullet heck.
    /// </summary>
    private STATE[] _attack_order =
    {
            STATE.ATK_BULLET_HECK,
            STATE.ATK_SUMMON_BORGS,
            STATE.ATK_SHOCK_PANELS,
            STATE.ATK_LAUNCH_SAWS,
            STATE.ATK_RAMPAGE_STRAIGHT,
            STATE.ATK_MISSILE_HECK,
            STATE.ATK_SUMMON_MACHINERY,
            STATE.ATK_FLOOR_DENIAL,
            STATE.ATK_SHOCK_PANELS,
            STATE.ATK_BOMB_STORM,
            STATE.ATK_RAMPAGE_DIAGONAL
        };

    /// <summary>
    /// Index of the next attack in _attack_order. Initialize resets it to 0, and shield breaks
    /// leave it unchanged, so after recovery the rotation resumes where it stopped.
    /// </summary>
    private int _attack_order_index;

    /// <summary>
    /// Position in the comma groups of _OWP_pattern of the group last switched on. It starts at -1
    /// for each floor denial so the first advance reads group 0.
    /// </summary>
    private int _OWP_index;
    /// <summary>
    /// True when the next toggle switches the next group on, false when it switches the previous
    /// group off. _ToggleOWPsForDenialAtk flips it after each toggle.
    /// </summary>
    private bool _OWP_advance_index;
    /// <summary>
    /// Comma-separated groups of single-digit puzzle ids chosen by _SetOwpFlipPattern; each
    /// character in a group is broadcast as its own id.
    /// </summary>
    private string _OWP_pattern;
    /// <summary>
    /// Counts up in seconds from a negative value, and the next toggle fires when it passes 0.
    /// After an on-toggle it is reset to -1.0 and after an off-toggle to -1.25, so one on/off pair
    /// spans 2.25 s.
    /// </summary>
    private float _OWP_timer;
    /// <summary>
    /// Which of the four flip patterns the next floor denial uses; it cycles 0, 1, 2, 3, 0.
    /// </summary>
    private int _OWP_set_index;
    /// <summary>
    /// Last shock-panel layout used, cycling through 0 to 5. Initialize sets it to -1 so the first
    /// sequence uses layout 0.
    /// </summary>
    private int _destruct_seq_index;
    /// <summary>
    /// Shock-panel sequences still to run in the current ATK_SHOCK_PANELS attack. It is set to 3 on
    /// entry and decremented as each sequence starts.
    /// </summary>
    private int _num_session_atks_left;

    /// <summary>
    /// Each character names a spawner digit, taken one per _SpawnMines call. The 20 characters
    /// cover five bomb storms of four spawns each before the sequence repeats.
    /// </summary>
    private string _mine_spawn_seq = "12343241432134121423";
    /// <summary>
    /// Starts at -1 because _SpawnMines increments before reading, so the first call reads index 0.
    /// </summary>
    private int _mine_spawn_index = -1;

    /// <summary>
    /// Scale for the idle motion on skull_graphic, eased 5% per step toward _goal_minor_mulplier. A
    /// goal of 0 lets the bob fade out instead of stopping abruptly.
    /// </summary>
    private float _minor_multiplier;
    private float _goal_minor_mulplier;
    /// <summary>
    /// Phase timer for the idle motion, kept within 0 to 2 and multiplied by π, so one lap of 2 is
    /// one full sine or circle period.
    /// </summary>
    private float _minor_head_anim_timer;
    /// <summary>
    /// Sway timer that advances at half of deltaTime, giving one full sway cycle every 4 seconds.
    /// </summary>
    private float _minor_head_rotate_timer;
    /// <summary>
    /// Extra speed added to the idle timer each step. FLOOR_DENIAL sets 3, which makes the vertical
    /// bob run four times as fast.
    /// </summary>
    private float _minor_head_add_spd;

    /// <summary>
    /// Switches _ANIMATE_Head between a small circular drift (bomb storm only) and the default
    /// vertical bob with rotational sway.
    /// </summary>
    private bool _use_circular_motion;
    private Vector3 _goal_head_position;
    private float _goal_head_rotation;
    private float _goal_eye_rotation;
    /// <summary>
    /// When set, the eye spins 20 degrees per step instead of easing to _goal_eye_rotation.
    /// </summary>
    private bool _eyes_spinning;

    /// <summary>
    /// Fraction of the remaining gap the major skull covers each step. At 0.1 about 35% of the gap
    /// is left after 10 steps (0.9^10); poses that set 0.4 leave 36% after just 2 steps. Every pose
    /// request resets it to 0.1 before applying its own value.
    /// </summary>
    private float _major_head_lerp_step = 0.1f;

    /// <summary>
    /// Runs before Initialize, so the shield animator is ready when Initialize sets its animation
    /// integer.
    /// </summary>
    private void Awake()
    {
        _shield_animator = shield_graphic.GetComponent<Animator>();
    }

    /// <summary>
    /// Resets the boss for a fresh fight and enters PREBATTLE_WAIT. face_right keeps scale 1;
    /// otherwise the object is mirrored with GL.flipped_x. This needs boss_sprites, shock_panels
    /// and the sound and level services to be in place.
    /// </summary>
    public void Initialize(bool face_right, string instruction, string defeated_GIS)
    {
        transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        _master_defeated_GIS = defeated_GIS;

        // Scale, rotation and parent transforms are restored because the boot sequence, rampages
        // and bullet heck leave the skull scaled, spun or moved.
        skull_graphic.transform.localScale = Vector3.one;
        eye_graphic.transform.localScale = Vector3.one;

        // All boss graphics start fully transparent; BootingUp colours the skull and eye in its
        // phase 3, and the heck attacks show the gun.
        skull_graphic.color = Color.clear;
        eye_graphic.color = Color.clear;
        gun_graphic.color = Color.clear;

        _gun_tip = gun_graphic.transform.GetChild(0);

        skull_graphic.transform.localEulerAngles = Vector3.zero;
        eye_graphic.transform.localEulerAngles = Vector3.zero;
        skull_graphic.sprite = boss_sprites[0];
        skull_graphic.transform.parent.localEulerAngles = Vector3.zero;
        skull_graphic.transform.parent.localPosition = Vector3.zero;

        // The saw hitbox stays off until a rampage reaches phase 2.
        skull_saw_hitbox.Deactivate(0f);

        _times_shield_broke = 0;
        _hp = _max_hp = 600;
        _shield_hp = _max_shield_hp = 55;
        // Only the shield can be hit at the start; the skull hurtbox waits for SHIELDS_DOWN_2.
        shield_hurtbox.Activate(true, 0f);
        skull_hurtbox.Activate(false, 0f);

        skull_saw_hitbox.attack_stats = DB.AT_map["p1_mother_blade"];

        for (int i = 0; i < shock_panels.Length; i++)
        {
            // Spaces the panels 3 units apart from local x 5, so panel 0 is at 5 and panel 9 at
            // 32. Each panel also learns its index, which it may report back in floor_denied
            // messages.
            shock_panels[i].transform.localPosition = new Vector3(5 + (i * 3), 0f, 0f);
            shock_panels[i].Reset();
            shock_panels[i].my_index = i;
        }

        // Each looping sound follows the boss so its position stays current.
        _fan_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _fan_looping_audio.Follow(transform);
        _fan_looping_audio.SetUp(false, 0, "comp_fan", true, 1f, 0f, 1f, 50f, true);
        _electric_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _electric_looping_audio.Follow(transform);
        _electric_looping_audio.SetUp(false, 0, "comp_denial_loop", true, 1f, 0f, 1f, 50f, true);

        _blade_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        // The blade sound follows the skull's parent rather than the boss, so it travels with the
        // saw during the rampages.
        _blade_looping_audio.Follow(skull_graphic.transform.parent);
        _blade_looping_audio.SetUp(false, 0, "mother_blade", true, 1f, 0.4f, 1.3f, 70f, true);

        _prev_hurt_sfx = 0f;
        // The rotation indices restart so a re-initialized fight repeats the same order of
        // attacks, destruct layouts, flip patterns and mine spawners.
        _attack_order_index = 0;
        _destruct_seq_index = -1;
        _OWP_set_index = 0;
        _mine_spawn_index = -1;

        shield_graphic.enabled = true;
        // This scale is the shield's rest size; every wobble effect below passes the same vector
        // so the shield returns to it.
        shield_graphic.transform.localScale = new Vector3(2.33334f, 2.66667f, 1f);
        // Sets the shield animator's integer parameter to 9.
        _shield_animator.SetInteger(GL.anim, 9);

        _default_shield_color = GL.C_HexToColor("ff00ff", 51);
        shield_graphic.color = _default_shield_color;

        // The beam-drone used as the detachable eye starts 100 units above the eye graphic.
        GameObject new_drone_o = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BEAM_DRONE, new Vector3(eye_graphic.transform.position.x, eye_graphic.transform.position.y + 100f, 0f), DIRECTION.NONE);
        moving_eye = new_drone_o.GetComponent<RobotFlyerLogic>();
        moving_eye.Initialize_BeamDrone(null, null, "mother_eye", true);

        // _GoToState resets the shared counters and poses the head in a neutral tilt for the wait.
        _GoToState(STATE.PREBATTLE_WAIT);
    }

    /// <summary>
    /// Starts the attack at the current index, then advances the index with wrap-around. At index
    /// 10 it starts the diagonal rampage and resets the index to 0, so bullet heck comes next.
    /// </summary>
    private void _ChooseNextAttack()
    {
        _GoToState(_attack_order[_attack_order_index]);
        _attack_order_index++;
        if (_attack_order_index >= _attack_order.Length)
        {
            _attack_order_index = 0;
        }
    }

    /// <summary>
    /// Moves to new_state in a fixed order: zero the shared counters, undo effects tied to the
    /// state being left (StateFn still points at it here), then configure the new state and set
    /// StateFn. Setup code may override the zeroed counters afterward, which is why those
    /// assignments follow the reset.
    /// </summary>
    private void _GoToState(STATE new_state)
    {
        // Reset before any setup so that states which start with a negative delay or phase (bomb
        // storm, heck attacks, saws, death) can overwrite these values below.
        _state_phase = 0;
        _wait_time = 0;
        _misc_counter = 0;

        // The fan loop is stopped whenever bomb storm is left, whether it finished or was
        // interrupted by a shield break or death.
        if (StateFn == _STATE_BombStorm)
        {
            _fan_looping_audio.Stop();
        }        

        // Any exit from a rampage re-centres and un-spins the skull's parent, silences the blade,
        // turns off the saw hitbox and restores the shield tint. Without this, the skull could
        // keep cutting after the attack ends.
        if (StateFn == _STATE_HeadRampage || StateFn == _STATE_HeadRampage2)
        {
            skull_graphic.transform.parent.localEulerAngles = Vector3.zero;
            skull_graphic.transform.parent.localPosition = Vector3.zero;

            _blade_looping_audio.Stop();
            skull_saw_hitbox.Deactivate(0f);

            shield_graphic.color = _default_shield_color;
        }       

        // Bomb storm keeps whatever skull sprite is showing; every other state starts from the
        // closed-mouth sprite.
        if (new_state != STATE.ATK_BOMB_STORM)
        {
            skull_graphic.sprite = boss_sprites[0];
        }

        // Leaving floor denial or borg summoning switches all ten OWP ids on and stops the
        // electric loop. This also covers the last floor-denial group, which the toggle sequence
        // itself never switches off.
        if (StateFn == _STATE_FloorDenial || StateFn == _STATE_SummonBorgs)
        {
            _FlipAllOWPs(true);
            _electric_looping_audio.Stop();
        }

        switch (new_state)
        {
            case STATE.PREBATTLE_WAIT:
                // NEUTRAL_START snaps the head to a -2.5 degree tilt, and the cancel stops the
                // idle bob, so the head waits still.
                _AnimateMajorSkull(HEAD_ANIM.NEUTRAL_START);
                _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
                StateFn = _STATE_PrebattleWait;
                break;
            case STATE.BOOTING_UP:

                PT2.sound_g.PlayUncommonSfx("hologram_static", transform.position);
                // Fades the current music volume to 0 ahead of the boot sequence; BootingUp phase
                // 4 raises the battle track.
                PT2.sound_g.AdjustMusicVolume((string)null, 0f, 0.5f, true, true);

                // Three rings of cyan particles at radii 12, 8 and 4 mark the start of the boot.
                PT2.juicer.J_LingeringParticles(transform.position, 12f, 6f, 8f, GL.cyan_color);
                PT2.juicer.J_LingeringParticles(transform.position, 8f, 6f, 8f, GL.cyan_color);
                PT2.juicer.J_LingeringParticles(transform.position, 4f, 6f, 8f, GL.cyan_color);

                StateFn = _STATE_BootingUp;
                break;

            case STATE.ATK_BOMB_STORM:
                // The fan loop ramps up, the idle bob is cancelled and the five fan animators open
                // before the storm starts.
                _fan_looping_audio.AdjustVolumeGradually(1f, 0.05f);

                _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
                _AnimateFans(true);

                StateFn = _STATE_BombStorm;
                // Negative start gives half a second before phase 0 begins ramping the push.
                _wait_time = -0.5f;
                break;
            case STATE.ATK_SUMMON_MACHINERY:
                // Both summon kinds are dismissed through _DesummonBots before this attack spawns
                // its own.
                _DesummonBots(true, true); //there's a max of 4, no need to spawn 10 of each all at once

                StateFn = _STATE_SummonMachinery;
                break;
            case STATE.ATK_SUMMON_BORGS:

                // Prepares the borg arena: every OWP id is switched off, odd-index panels show
                // shock effects, panels 1, 2, 8 and 9 get floor denial, and the borg message is
                // broadcast again before new borgs are summoned.
                _DesummonBots(true, true); //can't have more than 4 hovering at a time
                _FlipAllOWPs(false);
                _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
                _FlashEyes();

                // Covers panels 1, 3, 5 and so on.
                for (int i = 1; i < shock_panels.Length; i+=2)
                {
                    shock_panels[i].CreateShockFx(false);
                }
                // 150 seconds outlasts the attack's 120-second timeout, so these panels stay
                // denied until _STATE_SummonBorgs resets every panel at its end.
                _InstructPanelsFloorDeny(150f, false);
                PT2.GIS_ProcessInstructions("send_message_all,EnemyBorg,66", Vector3.zero);

                PT2.sound_g.PlayUncommonSfx("mother_summon_borg", transform.position);

                PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.7f);

                StateFn = _STATE_SummonBorgs;
                break;
            case STATE.ATK_RAMPAGE_STRAIGHT:
            case STATE.ATK_RAMPAGE_DIAGONAL:
                // Both rampages share setup: minions are dismissed, the roar and shake play, the
                // mouth opens with the gun shown, and the head returns to neutral. The rampage
                // method closes the mouth after its 2-second opening phase.
                _DesummonBots(true, true);

                PT2.sound_g.PlayUncommonSfx("great_mother_roar", transform.position);

                PT2.juicer.J_ShakeZero(skull_graphic.transform, 2f, 0.0625f);

                _OpenMouth(true);

                _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);

                // _rampage_iterations has two uses: in the rampages it is 0 on the first lap and 1
                // on the second; in the heck attack it picks the weapon, 0 for bullets and 1 for
                // missiles.
                _rampage_iterations = 0;
                if (new_state == STATE.ATK_RAMPAGE_STRAIGHT)
                {
                    StateFn = _STATE_HeadRampage;
                    gun_graphic.sprite = boss_sprites[2];
                }
                else
                {
                    StateFn = _STATE_HeadRampage2;
                    gun_graphic.sprite = boss_sprites[3];
                }
                break;
            case STATE.ATK_BULLET_HECK:
            case STATE.ATK_MISSILE_HECK:

                PT2.sound_g.PlayUncommonSfx("great_mother_roar2", transform.position);
                PT2.juicer.J_ShakeZero(skull_graphic.transform, 2f, 0.0625f);

                // Heck attacks start two phases early: -2 holds the open mouth for a second and -1
                // runs the spin-in, before phase 0 begins the aiming sequence.
                _state_phase = -2;
                _OpenMouth(true);

                // Bullet heck sets 0 and the gun sprite at index 2; missile heck sets 1 and the
                // sprite at index 3.
                if (new_state == STATE.ATK_BULLET_HECK)
                {
                    _rampage_iterations = 0;
                    gun_graphic.sprite = boss_sprites[2];
                }
                else
                {
                    _rampage_iterations = 1;
                    gun_graphic.sprite = boss_sprites[3];
                }

                StateFn = _STATE_BulletHeck;
                break;
            case STATE.ATK_SHOCK_PANELS:
                // Three destruct sequences per attack. _DoShockDestructSequence sets StateFn
                // itself and sets _wait_time negative, overriding the reset above.
                _num_session_atks_left = 3;
                _DoShockDestructSequence();
                break;
            case STATE.ATK_LAUNCH_SAWS:
                // Starts the head-down thrust pose chain. With 60% odds the volley variant runs,
                // otherwise the single-saw variant.
                _num_session_atks_left = 12;
                PT2.sound_g.PlayUncommonSfx("comp_weapons_launch", transform.position);
                _AnimateSeries_HeadDownThrust();
                if (Random.value < 0.6f)
                {
                    StateFn = _STATE_LaunchingSawBlades;
                }
                else
                {
                    StateFn = _STATE_LaunchingSawBlades2;
                }
                

                // Both saw methods count up from -50, which delays the first launch: 86 steps for
                // the volley variant and 101 for the single-saw one.
                _misc_counter = -50;
                break;
            case STATE.ATK_FLOOR_DENIAL:
                PT2.sound_g.PlayUncommonSfx("comp_hyper_program", transform.position);
                PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.7f);

                // The toggle logic starts in advance mode before group 0, and the timer at 0 lets
                // the first state step fire a toggle at once.
                _OWP_advance_index = true;
                _OWP_index = -1;
                _SetOwpFlipPattern();
                _OWP_timer = 0f;

                // All OWP ids are switched off first, then the first group is switched on
                // immediately, so the pattern always starts from the same layout.
                _FlipAllOWPs(false);
                _ToggleOWPsForDenialAtk();
                int num_flip_groups = _OWP_pattern.Split(',').Length;

                // Every pattern has 8 groups, so the attack lasts 2.25 × 8 + 3 = 21 seconds, and
                // panels are told to deny the floor for 18.75 seconds. Damage taken during the
                // attack adds to this length.
                _state_DURATION = (2.25f * num_flip_groups) + 3f;

                _InstructPanelsFloorDeny(_state_DURATION - 2.25f, true);
                for (int i = 0; i < shock_panels.Length; i++)
                {
                    shock_panels[i].CreateShockFx(false);
                }

                _AnimateMajorSkull(HEAD_ANIM.FLOOR_DENIAL);

                StateFn = _STATE_FloorDenial;
                break;
            case STATE.SHIELDS_DOWN_1:

                // Counted on entry, so the second break is what switches later shield hits to 2
                // points.
                _times_shield_broke++;
                PT2.sound_g.PlayUncommonSfx("comp_malfunction", transform.position);

                // Cancels any tweens or delayed calls on this object, including pending
                // head-thrust callbacks that would otherwise pull the head back to neutral
                // mid-break.
                LeanTween.cancel(gameObject);

                // Every panel is reset so that no sequence queued by a shock-panel attack carries
                // over into the shield break.
                for (int i = 0; i < shock_panels.Length; i++)
                {
                    shock_panels[i].Reset();
                }

                // The idle bob is cancelled and the head takes the first break pose; the fans
                // close in case bomb storm was running.
                _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
                _AnimateMajorSkull(HEAD_ANIM.SHIELD_BREAK_1);

                _AnimateFans(false);
                PT2.camera_control.ActionShake(1f, 0.0625f);
                PT2.sound_g.PlayCommonSfx(176, transform.position, 1f, 0f, 0.8f);
                PT2.sound_g.PlayUncommonSfx("wrecker_emp_burst", transform.position, 1f, 0f, 1.1f);
                // The shield wobbles around its rest scale and flashes rainbow while
                // _STATE_ShieldsDown1 fades it out.
                PT2.juicer.J_ScaleSineWobbleAdvanced(shield_graphic.transform, new Vector3(2.33334f, 2.66667f, 1f), 0.5f, 0.25f, 3, 1, true);
                PT2.juicer.J_RainbowFlash(shield_graphic, 1f);

                StateFn = _STATE_ShieldsDown1;
                break;
            case STATE.SHIELDS_DOWN_2:
                // Skull exposure: minions are dismissed, camera and sound effects play, the
                // hurtboxes swap so only the skull takes hits, and the shield is hidden.
                _DesummonBots(true, true);

                PT2.juicer.J_ShakeZero(skull_graphic.transform, 0.5f, 0.25f);
                PT2.sound_g.PlayUncommonSfx("wrecker_fall", transform.position, 1f, 0f, 0.8f);
                PT2.camera_control.ActionShake(1f, 0.0625f);
                PT2.camera_control.ActionRotate(0.5f, 3f, 2f);

                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 4);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 6);

                PT2.camera_control.ActionRotate(0.75f, 3f, 2f);
                PT2.sound_g.PlayCommonSfx(176, transform.position, 1f, 0f, 0.8f);

                PT2.juicer.J_BCFlashAdvanced(skull_graphic, false, Color.red, Color.white, 1f, 4, LeanTweenType.linear, null, true);
                PT2.sound_g.PlayUncommonSfx("wrecker_power_down", transform.position, 1f, 0f, 0.8f);

                shield_hurtbox.Activate(false, 0f);
                skull_hurtbox.Activate(true, 0f);

                shield_graphic.color = _default_shield_color;
                shield_graphic.enabled = false;

                // Zeroed because this state uses it as the shield-regen accumulator.
                _state_DURATION = 0f;
                PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[8], Vector3.zero);

                StateFn = _STATE_ShieldsDown2;
                break;

            case STATE.RECOVERY:
                // The shield is enabled but fully transparent; _STATE_Recovery fades it in and
                // swaps the hurtboxes back once the fade completes.
                _AnimateMajorSkull(HEAD_ANIM.RECOVERY);
                PT2.sound_g.PlayUncommonSfx("wrecker_power_up", transform.position, 1f, 0f, 0.8f);
                PT2.sound_g.PlayUncommonSfx("comp_force_field", transform.position);
                shield_graphic.enabled = true;
                shield_graphic.color = Color.clear;
                PT2.juicer.J_BCFlashAdvanced(skull_graphic, false, Color.cyan, Color.white, 1f, 4, LeanTweenType.linear, null, true);
                PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[9], Vector3.zero);

                StateFn = _STATE_Recovery;
                break;
            case STATE.DEATH_1:

                // The death pose spins the eye, both hurtboxes are turned off so no further hits
                // land, and the music is faded out.
                _AnimateMajorSkull(HEAD_ANIM.DEATH_POSE);
                _OpenMouth(true);

                PT2.juicer.J_ShakeZero(skull_graphic.transform, 1f, 0.25f);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_sword_hit", transform.position, 1f, 0f, 0.8f);
                PT2.sound_g.PlayCommonSfx(176, transform.position, 1f, 0f, 0.8f);

                PT2.camera_control.ActionShake(1f, 0.0625f);
                PT2.camera_control.ActionRotate(2f, 4f, 2f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 4);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 5);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 6);

                PT2.sound_g.PlayUncommonSfx("comp_malfunction", transform.position);
                PT2.juicer.J_BCFlashAdvanced(skull_graphic, false, Color.red, Color.white, 6f, 4, LeanTweenType.linear, null, true);
                PT2.sound_g.AdjustMusicVolume("final_battle", 0f, 1f, false, false);

                shield_hurtbox.Activate(false, 0f);
                skull_hurtbox.Activate(false, 0f);
                moving_eye.GreatMother_DestroyedReplaced();

                PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[4], Vector3.zero);
                // Starting at -1 lets the first death step run the one-time burst effects before
                // the timed phases begin.
                _state_phase = -1;
                StateFn = _STATE_Death1;

                break;
        }
    }

    /// <summary>
    /// Idles before the battle, pulsing the alpha of the object registered as "great_mother_fake"
    /// and dropping green particles around it. If that object is missing or has no SpriteRenderer,
    /// the step does nothing.
    /// </summary>
    private void _STATE_PrebattleWait()
    {
        if (!PT2.director.name_transform_map.ContainsKey("great_mother_fake")) { return; }

        SpriteRenderer sr = PT2.director.name_transform_map["great_mother_fake"].GetComponent<SpriteRenderer>();
        if (sr == null) { return; }

        // Alpha is 0.75 + 0.15·sin(π·t): it swings between 0.6 and 0.9 with a 2-second period
        // driven by _wait_time.
        sr.color = new Color(1f, 1f, 1f, 0.75f + (0.15f * Mathf.Sin(Mathf.PI * _wait_time)));
        _misc_counter++;
        // Every 11th step spawns one particle at a random angle within 2 units of the registered
        // object.
        if (_misc_counter > 10)
        {
            _misc_counter = 0;

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetPointOnCircle(sr.transform.position, 2f * Random.value, 360f * Random.value), 2, Vector2.up, DIRECTION.NONE, GL.green_color);
        }
    }

    /// <summary>
    /// Plays the intro as a timed chain, each phase resetting _wait_time: at once the registered
    /// object shrinks and darkens; after 0.5 s a white overlay fades; after 2 s the object is
    /// recycled and the skull appears in black, growing and shaking; after 3 s the eye lights;
    /// after 2 s the skull turns white, music and health bars come in and a camera change is
    /// queued; after 2 s more the first attack starts, about 9.5 s in all.
    /// </summary>
    private void _STATE_BootingUp()
    {
        if (_state_phase == 0)
        {
            _state_phase = 1;
            _wait_time = 0f;

            Transform map_transform = PT2.director.name_transform_map["great_mother_fake"];
            PT2.juicer.J_ScaleTween(map_transform, 4 * Vector3.one, Vector3.one, 2f, LeanTweenType.linear);
            PT2.juicer.J_ColorLerp(map_transform.GetComponent<SpriteRenderer>(), false, Color.white, Color.black, 2.75f);
        }
        if (_state_phase == 1 && _wait_time > 0.50f)
        {
            _state_phase = 2;
            _wait_time = 0f;

            PT2.juicer.J_AlphaFade(PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>(), false, 1f, 0f, 1.5f, 0f);
        }
        if (_state_phase == 2 && _wait_time > 2f)
        {
            _state_phase = 3;
            _wait_time = 0f;

            PT2.director.name_transform_map["great_mother_fake"].gameObject.Recycle();

            PT2.juicer.J_AlphaFade(PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>(), false, 0f, 1f, 1.5f, 0f);

            // The skull is drawn on the foreground layer while it grows, then moved back to the
            // background layer in phase 4.
            GL.ResolveSpriteRenderOrder(skull_graphic, "fg_tiles,50");
            skull_graphic.color = Color.black;
            eye_graphic.color = Color.black;
            PT2.juicer.J_ScaleTween(skull_graphic.transform, Vector3.one, 2f * Vector3.one, 2.15f, LeanTweenType.linear);
            PT2.juicer.J_ShakeAdvanced(skull_graphic.transform, Vector3.zero, 0.125f, 0.0625f, 0, false, LeanTweenType.linear, null, 2.15f, true);
        }
        if (_state_phase == 3 && _wait_time > 3f)
        {
            _state_phase = 4;
            _wait_time = 0f;

            eye_graphic.color = Color.white;
            PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe", transform.position);
        }
        if (_state_phase == 4 && _wait_time > 2f)
        {
            _state_phase = 5;
            _wait_time = 0f;

            PT2.sound_g.PlayUncommonSfx("great_mother_roar", transform.position);

            PT2.juicer.J_ColorLerp(skull_graphic, false, Color.black, Color.white);
            GL.ResolveSpriteRenderOrder(skull_graphic, "bg_tiles,49");

            PT2.camera_control.ActionShake(3f, 0.0625f);

            PT2.sound_g.AdjustMusicVolume("final_battle", 1f, 0.5f, true, false);

            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);

            // Health bars are created here from the current ratios, which are both 1.0 at this
            // point for a fresh fight.
            _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", _hp / (float)_max_hp, true, false);
            _shield_health_bar = PT2.item_gen.GetEnemyHealthBar(1, GL.white_color, _shield_hp / (float)_max_shield_hp, true, true);
            PT2.juicer.J_RainbowFlash(eye_graphic, 0.75f);

            PT2.GIS_ProcessInstructions("DELAY,4|cam_config_change,id$0,transition$smooth", Vector3.zero);
        }
        if (_state_phase == 5 && _wait_time > 2f)
        {
            // Same camera switch as the queued instruction, applied directly before the first
            // attack.
            PT2.camera_control.SwitchCameraConfig(0, 1);
            _ChooseNextAttack();
        }

        // Since each phase resets _wait_time, this guard only fires if a single phase stalls for
        // more than 10 seconds, and then skips straight to the first attack.
        if (_wait_time > 10f)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Runs for 18 seconds: pushes liftable objects in a box to the boss's left, streams rock
    /// particles, triggers four mine spawns at 3, 4, 5 and 6 seconds, then fades the fans during
    /// the last two seconds.
    /// </summary>
    private void _STATE_BombStorm()
    {
        float movement_multi = 1f;
        // The push ramps up only once _wait_time passes 0; at _wait_time 0.3 the push is scaled to
        // 0.3. Before that the multiplier stays 1, and after 1 second phase 1 starts the storm
        // pose.
        if (_state_phase == 0 && _wait_time > 0f) //start lifting rocks
        {
            if (_wait_time < 1f)
            {
                movement_multi =_wait_time;
            }
            else
            {
                _state_phase = 1;
                _AnimateMajorSkull(HEAD_ANIM.BOMB_STORM);
            }
        }

        // The box spans 37 to 3 units left of the boss and 5 units above and below it. Objects
        // matching the liftable mask get a leftward amount of 5 × multiplier × Time.deltaTime each
        // step.
        Vector2 a = new Vector2(transform.position.x - 37, transform.position.y + 5);
        Vector2 b = new Vector2(transform.position.x - 3, transform.position.y - 5);
        GL.E_MassMoveObjects(a, b, GL.mask_PLAYER_LIFTABLE, new Vector2(-5f * movement_multi * Time.deltaTime, 0f));

        float end_time = 18f;

        _misc_counter++;
        // In phase 0 a rock particle appears every third step; from phase 1 on, every step.
        bool create_rock = _state_phase != 0 || _misc_counter %3 == 0;

        // During the final second the chance of a rock falls linearly to 0, for example 0.5 at
        // _wait_time 17.5.
        if (_wait_time > end_time - 1f) //slow down at end for accuracy
        {
            create_rock = Random.value < (end_time - _wait_time);
        }

        if (create_rock)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(transform.position.x - 18, transform.position.y, 0f), 1,
                new Vector2(17f, 5f), DIRECTION.LEFT, GL.white_color);
        }

        // Each mine phase fires once and advances, so exactly four spawns happen per storm, one
        // per second from 3 to 6 seconds.
        if (_state_phase == 1 && _wait_time > 3f)
        {
            _SpawnMines();
            _state_phase = 2;
        }
        if (_state_phase == 2 && _wait_time > 4f)
        {
            _SpawnMines();
            _state_phase = 3;
        }
        if (_state_phase == 3 && _wait_time > 5f)
        {
            _SpawnMines();
            _state_phase = 4;
        }
        if (_state_phase == 4 && _wait_time > 6f)
        {
            _SpawnMines();
            _state_phase = 5;
        }
        // At 16 s the fan loop fades out; at 17 s the idle motion is cancelled and the fans close;
        // at 18 s the next attack starts, and _GoToState stops the fan loop.
        if (_state_phase == 5 && _wait_time > end_time - 2f)
        {
            _fan_looping_audio.AdjustVolumeGradually(0f, 0.01f);
            _state_phase = 6;
        }
        if (_state_phase == 6 && _wait_time > end_time - 1f)
        {
            _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
            _AnimateFans(false);
            _state_phase = 7;
        }

        if (_wait_time >= end_time)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Sets the animation integer on the five animators registered as fan0 to fan4: 63 when
    /// opening, 62 when closing. Every one of those names must exist in the director's map.
    /// </summary>
    private void _AnimateFans(bool open_vents)
    {
        for (int i = 0; i < 5; i++)
        {
            Animator a = PT2.director.name_transform_map[$"fan{i}"].GetComponent<Animator>();
            a.SetInteger(GL.anim, open_vents ? 63 : 62);
        }
    }

    /// <summary>
    /// Advances through _mine_spawn_seq with wrap-around and uses the character both as the spawner
    /// suffix and after a leading 1 for the puzzle id. For character '3' it messages spawner3 and
    /// activates puzzle id 13.
    /// </summary>
    private void _SpawnMines()
    {
        _mine_spawn_index++;

        if (_mine_spawn_index > _mine_spawn_seq.Length - 1)
        {
            _mine_spawn_index = 0;
        }

        string target = _mine_spawn_seq[_mine_spawn_index].ToString();

        PT2.GIS_ProcessInstructions($"send_message,spawner{target},change_to_mines|puzzle,msg$ACTIVATE,id$1{target}", Vector3.zero);
    }

    /// <summary>
    /// Sums live pooled EnemyRobotFlyer and EnemyTurret instances; a prefab that was never loaded
    /// counts as 0.
    /// </summary>
    private int _CountBots()
    {
        int robots = 0;
        int turrets = 0;

        if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyRobotFlyer"))
        {
            robots = LevelBuildLogic.prefabs_in_memory["EnemyRobotFlyer"].CountSpawned();
        }

        if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyTurret"))
        {
            turrets = LevelBuildLogic.prefabs_in_memory["EnemyTurret"].CountSpawned();
        }

        return robots + turrets;
    }

    /// <summary>
    /// Plays the turret-off sound, then dismisses borgs and/or bit shooters. The borg message goes
    /// out before the bot-count check, so borgs are dismissed even when the check below returns
    /// early.
    /// </summary>
    private void _DesummonBots(bool desummon_bit_shooters, bool desummon_borgs)
    {
        PT2.sound_g.PlayUncommonSfx("turret_off", transform.position, 1f, 0.3f);

        if (desummon_borgs)
        {
            PT2.GIS_ProcessInstructions("send_message_all,EnemyBorg,66", Vector3.zero);
        }

        if (desummon_bit_shooters)
        {
            // With one or no robots or turrets alive, nothing more is dismissed, not even the
            // robot flyers.
            if (_CountBots() <= 1)
            {
                return;
            }

            //hover bots were causing lag when all were in the level
            if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyTurret"))
            {
                // Every pooled turret is told to deactivate directly, and robot flyers receive the
                // same 66 message as borgs.
                List< GameObject > all_spawned = LevelBuildLogic.prefabs_in_memory["EnemyTurret"].GetSpawned();
                for (int i = 0; i < all_spawned.Count; i++)
                {
                    all_spawned[i].GetComponent<TurretGunLogic>().MotherSaysDeactivate();
                }
            }


            PT2.GIS_ProcessInstructions("send_message_all,EnemyRobotFlyer,66", Vector3.zero);
        }
    }

    /// <summary>
    /// Brief eye flash with a sound and a small skull shake; duration sets both the shake and the
    /// rainbow flash.
    /// </summary>
    private void _FlashEyes(float duration = 0.75f)
    {
        PT2.sound_g.PlayUncommonSfx("p1_flying_mine_open", transform.position, 1f, 0f, 1.3f);
        PT2.juicer.J_ShakeZero(skull_graphic.transform, duration, 0.03125f);
        PT2.juicer.J_RainbowFlash(eye_graphic, duration);
    }

    /// <summary>
    /// Diagonal rampage. Phase 0 holds the open mouth for 2 s; phases 1 and 2 spin the skull up;
    /// phase 3 drops it to the lower-left corner; phases 4 to 12 zigzag right between y +2.55 and
    /// -2.55 out to x 40.75 and back; phase 13 returns to the zigzag start for a second lap; phase
    /// 14 brings it home; phases 15 and 16 spin down and settle.
    /// </summary>
    private void _STATE_HeadRampage2()
    {
        if (_state_phase == 0)
        {
            if (_wait_time < 2f)
            {
                return;
            }
            // The mouth closes as the spin-up begins, and the shield tint deepens to alpha 191
            // while the saw is out.
            skull_graphic.sprite = boss_sprites[0]; 

            _wait_time = 0f;
            _state_phase = 1;

            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
            _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);

            PT2.juicer.J_ColorLerp(shield_graphic, false, shield_graphic.color, GL.C_HexToColor("ff00ff", 191), 0.25f);
        }

        if (_state_phase == 1)
        {
            // Spin speed ramps from 0 to 20 degrees per step over the first second.
            float angular_speed = _wait_time > 1 ? 20 : (_wait_time * 20);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - angular_speed);

            // The return skips the rest of this step so phase 2 starts fresh on the next one.
            if (_wait_time > 1)
            {
                _wait_time = 0;
                _state_phase = 2;
                return;
            }

        }

        if (_state_phase == 2)
        {
            _blade_looping_audio.AdjustVolumeGradually(1f, 0.01f);
            // Duration float.MaxValue keeps the saw hitbox live until it is explicitly deactivated
            // in phase 14 or by _GoToState.
            skull_saw_hitbox.Activate(float.MaxValue, 0f);

            // Spin speed ramps from 20 to 40 degrees per step, after which every travel phase
            // spins at a constant 40.
            float angular_speed = _wait_time > 1 ? 40 : (20 + _wait_time * 20);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - angular_speed);

            if (_wait_time > 1)
            {
                _wait_time = 0;
                _state_phase = 3;
            }
        }


        // Runs in every phase, including the opening wait, so a rock drops and the camera shakes
        // every 8 steps for the whole attack.
        _misc_counter++;
        if (_misc_counter > 7)
        {
            _misc_counter = 0;
            _DropRock();

            PT2.camera_control.ActionShake(0.14f, 0.0625f);
        }

        // Pause at each zigzag corner before moving on, much shorter than the 0.25 s used by the
        // first leg and the return leg.
        float switch_time = 0.025f;

        // First leg at 10 units per second to the lower-left of the zigzag.
        if (_state_phase == 3)
        {
            float blade_spd = 10f;
            Vector3 goal = new Vector3(5.75f, -2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            // || short-circuits, so the second direction is only raycast when the first misses,
            // and at most one spark burst appears per step. When the saw touches ground the blade
            // sound drops to pitch 1, otherwise it plays at 1.3.
            if (_SawSparkFx(DIRECTION.DOWN) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            // The return exits the whole step, so the saw spins in place for the pause without
            // moving.
            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            // Arrival within 0.1 units counts as reaching the corner; _wait_time resets so the
            // next leg gets its own pause.
            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 4;
                _SawRumbleFx();
            }
        }

        // Zigzag legs move at 13 units per second; each 10-unit horizontal hop with a 5.1-unit
        // rise is about 11.2 units, so roughly 0.86 s per leg plus the pause.
        if (_state_phase == 4)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(15.75f, 2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP) || _SawSparkFx(DIRECTION.DOWN))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 5;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 5)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(25.75f, -2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.DOWN) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 6;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 6)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(35.75f, 2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP) || _SawSparkFx(DIRECTION.DOWN))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 8;
                _SawRumbleFx();
            }
        }

        // Turning point at x 40.75, y 0, where the spark check looks left first because the saw
        // meets the far wall there.
        if (_state_phase == 8)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(40.75f, 0f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.LEFT) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 9;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 9)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(35.75f, -2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.LEFT) || _SawSparkFx(DIRECTION.DOWN))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 10;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 10)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(25.75f, 2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP) || _SawSparkFx(DIRECTION.DOWN))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 11;
                _SawRumbleFx();

            }
        }

        if (_state_phase == 11)
        {
            float blade_spd = 13f;
            Vector3 goal;

            goal = new Vector3(15.75f, -2.55f, 0f);

            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.DOWN) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 12;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 12)
        {
            float blade_spd = 13f;
            Vector3 goal;

            goal = new Vector3(5.75f, 2.55f, 0f);

            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP) || _SawSparkFx(DIRECTION.DOWN))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                // After the first full zigzag the lap flag is set and phase 13 restarts the
                // pattern; after the second the saw goes home.
                if (_rampage_iterations == 0)
                {
                    _state_phase = 13;
                    _rampage_iterations = 1;
                }
                else
                {
                    _state_phase = 14;
                }

                _SawRumbleFx();
            }
        }

        // Drops back to the lower-left start so phase 4 can repeat the whole zigzag.
        if (_state_phase == 13)
        {
            float blade_spd = 13f;
            Vector3 goal;

            goal = new Vector3(5.75f, -2.55f, 0f);

            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.DOWN) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < switch_time)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 4;
                _SawRumbleFx();
            }
        }

        // The return leg heads to local zero at 10 units per second, then turns off the saw hitbox
        // on arrival.
        if (_state_phase == 14)
        {
            float blade_spd = 10f;
            Vector3 goal = Vector3.zero;
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 15;
                skull_saw_hitbox.Deactivate(0f);
                _SawRumbleFx();
            }
        }

        if (_state_phase == 15)
        {
            _blade_looping_audio.AdjustVolumeGradually(0f, 0.005f);
            // Spin slows linearly over 2 seconds: at 1 s the factor is 0.5, giving 15 degrees per
            // step, and at 2 s it reaches 0.
            float angular_mod = _wait_time > 2f ? 0f : (1f - (0.5f * _wait_time));
            float angular_speed = angular_mod * 30;

            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - angular_speed);

            if (_wait_time > 2f)
            {
                _wait_time = 0;
                _state_phase = 16;
            }
        }

        if (_state_phase == 16)
        {
            // Eases the remaining angle to 0 by 10% per step, then snaps it to exactly 0 after a
            // second before the next attack.
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(skull_graphic.transform.parent.localEulerAngles.z, 0f, 0.1f));

            if (_wait_time > 1)
            {
                // The shield tint returns to its default as the attack ends.
                PT2.juicer.J_ColorLerp(shield_graphic, false, shield_graphic.color, _default_shield_color, 0.25f);
                skull_graphic.transform.parent.localEulerAngles = Vector3.zero;
                _ChooseNextAttack();
            }
        }
    }

    /// <summary>
    /// Straight rampage: same opening, spin-up and spin-down as the diagonal version, but the saw
    /// traces a rectangle, along the bottom to x 41, up to y 2.55, back along the top to x 5.75,
    /// and down to the start, twice, with a 0.25 s pause at each corner.
    /// </summary>
    private void _STATE_HeadRampage()
    {
        if (_state_phase == 0)
        {
            if (_wait_time < 2f)
            {
                return;
            }
            // The mouth closes and the shield tint deepens as the spin-up begins.
            skull_graphic.sprite = boss_sprites[0];

            _wait_time = 0f;
            _state_phase = 1;

            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
            _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);

            PT2.juicer.J_ColorLerp(shield_graphic, false, shield_graphic.color, GL.C_HexToColor("ff00ff", 191), 0.25f);
        }

        if (_state_phase == 1)
        {
            // Spin speed ramps from 0 to 20 degrees per step over one second.
            float angular_speed = _wait_time > 1 ? 20 : (_wait_time * 20);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - angular_speed);

            if (_wait_time > 1)
            {
                _wait_time = 0;
                _state_phase = 2;
                return;
            }

        }

        if (_state_phase == 2)
        {
            // The blade loop fades in and the saw hitbox stays on until phase 7 or _GoToState
            // turns it off.
            _blade_looping_audio.AdjustVolumeGradually(1f, 0.01f);
            skull_saw_hitbox.Activate(float.MaxValue, 0f);

            float angular_speed = _wait_time > 1 ? 40 : (20 + (_wait_time * 20));
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - angular_speed);

            if (_wait_time > 1)
            {
                _wait_time = 0;
                _state_phase = 3;
            }
        }

        // As in the diagonal version, a rock drops with a camera shake every 8 steps in every
        // phase.
        _misc_counter++;
        if (_misc_counter > 7)
        {
            _misc_counter = 0;
            _DropRock();

            PT2.camera_control.ActionShake(0.14f, 0.0625f);
        }

        if (_state_phase == 3)
        {
            float blade_spd = 10f;
            Vector3 goal = new Vector3(5.75f, -2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.DOWN) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 4;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 4)
        {
            float blade_spd = 13f;
            // The bottom run crosses 35.25 units at 13 units per second, about 2.7 seconds.
            Vector3 goal = new Vector3(41f, -2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.DOWN) || _SawSparkFx(DIRECTION.LEFT))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 5;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 5)
        {
            float blade_spd = 10f;
            // The vertical climb at the far wall moves at 10 units per second; sparks are checked
            // on the left wall first.
            Vector3 goal = new Vector3(41f, 2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.LEFT) || _SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 6;
                _SawRumbleFx();
            }
        }

        if (_state_phase == 6)
        {
            float blade_spd = 13f;
            Vector3 goal = new Vector3(5.75f, 2.55f, 0f);
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP) || _SawSparkFx(DIRECTION.LEFT))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                // The first time the top run finishes, the lap flag is set and phase 3 repeats the
                // rectangle; the second time, phase 7 returns home.
                if (_rampage_iterations == 0)
                {
                    _wait_time = 0f;
                    _state_phase = 3;
                    _rampage_iterations = 1;
                }
                else
                {
                    _wait_time = 0f;
                    _state_phase = 7;
                }

                _SawRumbleFx();
            }
        }

        if (_state_phase == 7)
        {
            float blade_spd = 10f;
            Vector3 goal = Vector3.zero;
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - 40f);

            if (_SawSparkFx(DIRECTION.UP))
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1f);
            }
            else
            {
                _blade_looping_audio.ChangeAudioProperties(1f, 0.4f, 1.3f);
            }

            if (_wait_time < 0.25f)
            {
                return;
            }

            skull_graphic.transform.parent.localPosition = Vector3.MoveTowards(skull_graphic.transform.parent.localPosition, goal, Time.deltaTime * blade_spd);

            if (Vector2.Distance(skull_graphic.transform.parent.localPosition, goal) < 0.1f)
            {
                _wait_time = 0f;
                _state_phase = 8;
                // On arrival home the saw hitbox is turned off before the spin-down begins.
                skull_saw_hitbox.Deactivate(0f);
                _SawRumbleFx();
            }
        }

        if (_state_phase == 8)
        {
            _blade_looping_audio.AdjustVolumeGradually(0f, 0.005f);
            // Same linear 2-second slowdown as the diagonal version but from 40 degrees per step,
            // so 20 at the 1-second mark.
            float angular_mod = _wait_time > 2f ? 0f : (1f - (0.5f * _wait_time));
            float angular_speed = angular_mod * 40;

            skull_graphic.transform.parent.localEulerAngles = new Vector3(0f, 0f, skull_graphic.transform.parent.localEulerAngles.z - angular_speed);

            if (_wait_time > 2f)
            {
                _wait_time = 0;
                _state_phase = 9;
            }
        }

        if (_state_phase == 9)
        {
            skull_graphic.transform.parent.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(skull_graphic.transform.parent.localEulerAngles.z, 0, 0.1f));

            if (_wait_time > 1)
            {
                PT2.juicer.J_ColorLerp(shield_graphic, false, shield_graphic.color, _default_shield_color, 0.25f);
                skull_graphic.transform.parent.localEulerAngles = Vector3.zero;
                _ChooseNextAttack();
            }
        }
    }

    /// <summary>
    /// Camera rotation pulse and a crash sound at the saw, pitched randomly around 1, played
    /// whenever the saw reaches a corner.
    /// </summary>
    private void _SawRumbleFx()
    {
        PT2.camera_control.ActionRotate(0.25f, 3.5f, 2f);
        PT2.sound_g.PlayUncommonSfx("p1_boss_drake_crash", skull_graphic.transform.parent.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
    }

    /// <summary>
    /// Casts a 3-unit ray from the saw centre toward dir against ground layers and, on a hit,
    /// spawns red spark rays near the contact point; returns whether ground was touched. Any
    /// direction other than DOWN, LEFT or RIGHT casts upward.
    /// </summary>
    private bool _SawSparkFx(DIRECTION dir)
    {
        Vector2 spark_dir = Vector2.zero;

        if (dir == DIRECTION.DOWN)
        {
            spark_dir = new Vector2(0f, -3f);
        }
        else if (dir == DIRECTION.LEFT)
        {
            spark_dir = new Vector2(-3f, 0f);
        }
        else if (dir == DIRECTION.RIGHT)
        {
            spark_dir = new Vector2(3f, 0f);
        }
        else
        {
            spark_dir = new Vector2(0f, 3f);
        }

        RaycastHit2D hit = Physics2D.Raycast(skull_graphic.transform.parent.position, spark_dir, 3f, GL.mask_GROUND);

        if (hit)
        {
            // The spark position deviates fully along the surface and only a quarter across it:
            // for a downward ray, x may deviate by 1 and y by 0.25.
            Vector2 dev_mult = new Vector2(spark_dir.x == 0 ? 1f : 0.25f, spark_dir.y == 0 ? 1f : 0.25f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, GL.M_GetLocationWithDevi(hit.point, dev_mult), 0, Vector2.zero, DIRECTION.UP, GL.red_color);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Drops one falling rock projectile from a random x between 37 and 76 at y 100 in world
    /// coordinates, with a cloud puff at the start and a random sprite angle.
    /// </summary>
    private void _DropRock()
    {
        float x = 37f + (Random.value * 39f);
        Vector3 start = new Vector3(x, 100f, 0f);

        ProjectileLogic pl = PT2.item_gen.SummonProjectile(start);
        pl.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK_4);
        Vector2 launch_dir = new Vector2(0, -1f);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, start, 1, Vector2.one, DIRECTION.UP, "783d73");

        pl.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_dir, 270f, -20f, -15f,
            true, 5f, 0f).OuterMod_SpriteAngle(360f * Random.value);
    }

    /// <summary>
    /// Gun attack. Phases -2 and -1 close the mouth and spin the skull's parent a full turn while
    /// the gun appears; phases 0 and 1 open the mouth and settle the gun; phase 2 fires for 9
    /// seconds while the head turns toward the player; phases 3 and 4 retract the gun, close the
    /// mouth and wait a second before the next attack.
    /// </summary>
    private void _STATE_BulletHeck()
    {
        if (_state_phase == -2)
        {
            if (_wait_time < 1f)
            {
                return;
            }
            skull_graphic.sprite = boss_sprites[0]; //close mouth
            _wait_time = 0f;
            _state_phase = -1;
        }
        if (_state_phase == -1)
        {
            if (_wait_time < 1f)
            {
                return;
            }
            // The -360 degree tween on the skull's parent takes 1.4 s with ease-in-out.
            PT2.juicer.J_RotateTween(skull_graphic.transform.parent, -360f, Vector3.zero, 1.4f, LeanTweenType.easeInOutQuad, null, true);
            PT2.sound_g.PlayUncommonSfx("great_mother_servo", transform.position);
            _wait_time = 0f;
            _state_phase = 0;

            gun_graphic.color = Color.white;
            // The gun starts offset and tilted, then lerps 10% per step back to its rest position
            // over phases 0 and 1.
            gun_graphic.transform.localPosition = new Vector3(-0.5f, 0.5f, 0f);
            gun_graphic.transform.localEulerAngles = new Vector3(0f, 0f, -12.5f);

            PT2.juicer.J_ShakeZero(skull_graphic.transform, 0.75f, 0.03125f);

            PT2.sound_g.PlayUncommonSfx("wrecker_servo", transform.position, 1f, 0f, 0.8f);
            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
        }
        if (_state_phase == 0)
        {
            gun_graphic.transform.localPosition = Vector3.Lerp(gun_graphic.transform.localPosition, Vector3.zero, 0.1f);
            gun_graphic.transform.localEulerAngles = Vector3.Lerp(gun_graphic.transform.localEulerAngles, Vector3.zero, 0.1f);

            // Phase 0 ends at 0.5 s without resetting _wait_time, so phase 1's 1.6 s check counts
            // from the start of phase 0 and leaves about 1.1 s of settling.
            if (_wait_time < 0.5f)
            {
                return;
            }
            skull_graphic.sprite = boss_sprites[1]; //open mouth-ish
            _state_phase = 1;
        }
        if (_state_phase == 1)
        {
            gun_graphic.transform.localPosition = Vector3.Lerp(gun_graphic.transform.localPosition, Vector3.zero, 0.1f);
            gun_graphic.transform.localEulerAngles = Vector3.Lerp(gun_graphic.transform.localEulerAngles, Vector3.zero, 0.1f);

            if (_wait_time > 1.6f)
            {
                gun_graphic.transform.localPosition = Vector3.zero;
                gun_graphic.transform.localEulerAngles = Vector3.zero;
                _wait_time = 0f;
                _state_phase = 2;
            }

        }
        if (_state_phase == 2)
        {
            _misc_counter++;
            // Bullets fire every 5 steps, and the gun recoil lerps back by half each step.
            // Missiles fire every 25 steps with a slower 10% recoil return.
            if (_rampage_iterations == 0)
            {
                if (_misc_counter % 5 == 0)
                {
                    _ShootHeckBullet();
                }
                gun_graphic.transform.localPosition = Vector3.Lerp(gun_graphic.transform.localPosition, Vector3.zero, 0.5f);
            }
            else
            {
                if (_misc_counter % 25 == 0)
                {
                    _ShootMissile();
                }
                gun_graphic.transform.localPosition = Vector3.Lerp(gun_graphic.transform.localPosition, Vector3.zero, 0.1f);
            }

            // The rotation goal follows the boss-to-player direction, negated and offset by 20
            // degrees. MoveTowardsAngle limits the turn to 0.5 degrees per step, so the head
            // trails behind a moving player.
            float target_angle = -GL.M_Vector2ToAngle(transform.position - PT2.gale_script.GetTransform().position) + 20f;
            _goal_head_rotation = Mathf.MoveTowardsAngle(_goal_head_rotation, target_angle, 0.5f);


            if (_wait_time > 9f)
            {
                PT2.sound_g.PlayUncommonSfx("wrecker_servo", transform.position, 1f, 0f, 1.2f);
                _wait_time = 0f;
                _state_phase = 3;
            }
        }
        if (_state_phase == 3)
        {
            gun_graphic.transform.localPosition = Vector3.Lerp(gun_graphic.transform.localPosition, new Vector3(-0.5f, 0.5f, 0f), 0.1f);
            gun_graphic.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(gun_graphic.transform.localEulerAngles.z, 0, 0.1f));

            if (_wait_time > 0.5f)
            {
                skull_graphic.sprite = boss_sprites[0]; //close mouth
                PT2.juicer.J_ShakeZero(skull_graphic.transform, 0.75f, 0.03125f);
                _wait_time = 0f;
                _state_phase = 4;
            }
        }
        if (_state_phase == 4)
        {
            if (_wait_time > 1)
            {
                _ChooseNextAttack();
            }
        }

        // Each phase resets _wait_time, so this 11-second guard only ends the attack if one phase
        // stalls.
        if (_wait_time > 11f)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Fires one bullet from the gun tip toward the player with a random spread of ±20 degrees at
    /// speed 13, and kicks the gun back to show recoil.
    /// </summary>
    private void _ShootHeckBullet()
    {
        gun_graphic.transform.localPosition = new Vector3(-0.5f, 0f, 0f);

        float base_angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _gun_tip.position);
        // For example, if the player sits at 30 degrees and Random.value is 0.75, the shot leaves
        // at 30 - 20 + 30 = 40 degrees.
        base_angle += (-20f + (40f * Random.value));

        PT2.sound_g.PlayUncommonSfx("bit_bot_shot", transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        Vector2 launch_dir = GL.M_AngleToVector2(base_angle);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _gun_tip.position, 0, launch_dir, DIRECTION.UP, "f7941d");

        ProjectileLogic pl = PT2.item_gen.SummonProjectile(_gun_tip.position);
        pl.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_MOTHER_BULLET);


        pl.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 13 * launch_dir, base_angle, base_angle, 0,
            true, 10f, 0f);
    }

    /// <summary>
    /// Fires one missile aimed straight at the player with no spread, using build-up movement at 20
    /// × the direction, plus recoil and red sparks.
    /// </summary>
    private void _ShootMissile()
    {
        gun_graphic.transform.localPosition = new Vector3(-0.5f, 0f, 0f);

        PT2.sound_g.PlayUncommonSfx("mother_missile", transform.position, 1f, 0.2f, GL.M_RandomPitch(1.15f, 0.1f));

        float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _gun_tip.position);

        Vector2 launch_dir = GL.M_AngleToVector2(angle);

        ProjectileLogic pl = PT2.item_gen.SummonProjectile(_gun_tip.position);
        pl.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_MOTHER_MISSILE);

        pl.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP, 20f * launch_dir, angle, 0, 1.25f,
            launch_dir.x > 0, -15f, 0f);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, pl.transform.position, 0, launch_dir, DIRECTION.UP, GL.red_color);
    }

    /// <summary>
    /// Borg wave. While the player stands in the strip 2 to 5.9 units left of the boss, panel 0
    /// shocks them with a 150-step cooldown. Spawners 4 and 1 turn to borgs one second apart, plus
    /// spawner 2 or 3 when HP is at or below half. The attack ends after nine shield hits, 120
    /// seconds, or a check that finds no EnemyBorg left.
    /// </summary>
    private void _STATE_SummonBorgs()
    {
        _misc_counter++;
        if (_misc_counter > 0)
        {
            Vector2 area_min = new Vector2(transform.position.x - 5.9f, transform.position.y + 5f);
            Vector2 area_max = new Vector2(transform.position.x - 2f, transform.position.y - 5f);
            if (Physics2D.OverlapArea(area_min, area_max, GL.mask_PLAYER))
            {
                shock_panels[0].Shock(1.31f, true);
                // The counter goes to -150 after a shock, so the area is not rechecked for 150
                // steps.
                _misc_counter = -150;
                _FlashEyes();
            }
        }


        if (_state_phase == 0 && _wait_time > 2.2f)
        {
            _wait_time = 0;
            _state_phase = 1;
            PT2.sound_g.PlayUncommonSfx("shock_panel_jolt", transform.position, 1f,0.3f, 0.7f);
            // The electric loop starts 2.2 s into the attack, together with the jolt sound.
            _electric_looping_audio.Play();
        }
        if (_state_phase == 1 && _wait_time > 0.5f)
        {
            _state_phase = 2;
            _AnimateMajorSkull(HEAD_ANIM.SUMMON_POSE);
        }

        
        if (_state_phase == 2 && _wait_time > 1f)
        {
            PT2.GIS_ProcessInstructions("send_message,spawner4,change_to_borg", Vector3.zero);
            // The spawner message and the puzzle activation are paired: spawner4 with id 14, and
            // below spawner1 with 11, spawner2 with 12, spawner3 with 13.
            LevelBuildLogic.BroadcastPuzzleMsg(14, PUZZLE_MSG.ACTIVATE);

            _FlashEyes();
            _wait_time = 0;
            _state_phase = 3;
        }

        if (_state_phase == 3 && _wait_time > 1f)
        {
            PT2.GIS_ProcessInstructions("send_message,spawner1,change_to_borg", Vector3.zero);
            LevelBuildLogic.BroadcastPuzzleMsg(11, PUZZLE_MSG.ACTIVATE);
            _FlashEyes();
            _wait_time = 0;
            // Above half HP the extra spawner phase is skipped; for example, at 350 of 600 the
            // ratio is 0.58 and the attack jumps to phase 6.
            if ((_hp/(float)_max_hp) > .5f )
            {
                _state_phase = 6;
            }
            else
            {
                _state_phase = 4;
            }
        }

        if (_state_phase == 4 && _wait_time > 1f)
        {
            _wait_time = 0;
            _state_phase = 6;
            // Checked again here so the extra spawn only happens at or below half HP even if this
            // phase is entered some other way.
            if ((_hp / (float)_max_hp) > .5f)
            {
                return;
            }
            if (Random.value < 0.5f)
            {
                PT2.GIS_ProcessInstructions("send_message,spawner2,change_to_borg", Vector3.zero);
                LevelBuildLogic.BroadcastPuzzleMsg(12, PUZZLE_MSG.ACTIVATE);
            }
            else
            {
                PT2.GIS_ProcessInstructions("send_message,spawner3,change_to_borg", Vector3.zero);
                LevelBuildLogic.BroadcastPuzzleMsg(13, PUZZLE_MSG.ACTIVATE);
            }
            _FlashEyes();
        }
        if (_state_phase == 6 && _wait_time > 1f)
        {
            // The shield-hit budget starts only once the summoning is done, so hits during the
            // spawn-in do not count toward ending the attack early.
            _shield_hits_this_iter = 8;
            _wait_time = 0;
            _state_phase = 8;
            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
        }

        // Phases below 7 are the spawn-in; past this point _state_phase counts up by one per step
        // from 8.
        if (_state_phase < 7) { return; }

        bool end_attack = false;
        if (_shield_hits_this_iter < 0)
        {
            end_attack = true;
        }
        if (_wait_time > 120f)
        {
            end_attack = true;
        }

        // Because the phase increments every step, the borg-count query runs on every tenth step
        // (phase 10, 20, …) instead of every step.
        _state_phase++;
        if (_state_phase % 10 == 0 && PT2.save_file.QL_EvaluateExpression("ENEMY_COUNT_EQS,EnemyBorg,0"))
        {
            end_attack = true;
        }

        if (end_attack)
        {
            // Every panel is reset, which also clears the 150-second floor denial set on entry.
            for (int i = 0; i < shock_panels.Length; i++)
            {
                shock_panels[i].Reset();
            }
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Machinery wave. After 1 s the gate opens; starting 2 s later, four rounds 0.75 s apart each
    /// spawn one bit-bot and one turret in a different corner group; then every 5 steps it checks
    /// for nine shield hits, 35 seconds, or fewer than four robots and turrets, the last giving a
    /// 4-second grace before the next attack.
    /// </summary>
    private void _STATE_SummonMachinery()
    {
        if (_state_phase == 0 && _wait_time > 1f)
        {
            _wait_time = 0;
            // Phase 1 is never used here; the gate opening jumps straight to phase 2.
            _state_phase = 2;
            PT2.sound_g.PlayGlobalUncommonSfx("comp_gate_open", 1f, GL.M_RandomPitch(1f, 0.1f));
            _AnimateMajorSkull(HEAD_ANIM.SUMMON_POSE);
        }

        if (_state_phase == 2 && _wait_time > 2f)
        {
            _wait_time = 0;
            _state_phase = 3;
            _FlashEyes(0.5f);
            _SpawnOneTank();
            _SpawnOneTurret(true, true);
        }

        if (_state_phase == 3 && _wait_time > 0.75f)
        {
            _wait_time = 0;
            _state_phase = 4;
            _FlashEyes(0.5f);
            _SpawnOneTank();
            _SpawnOneTurret(false, false);
        }

        if (_state_phase == 4 && _wait_time > 0.75f)
        {
            _wait_time = 0;
            _state_phase = 5;
            _FlashEyes(0.5f);
            _SpawnOneTurret(true, false);
            _SpawnOneTank();
        }

        if (_state_phase == 5 && _wait_time > 0.75f)
        {
            _wait_time = 0;
            _state_phase = 6;
            _FlashEyes(0.5f);
            _SpawnOneTurret(false, true);
            _SpawnOneTank();
            // The shield-hit budget starts after the last spawn.
            _shield_hits_this_iter = 8;
        }

        if (_state_phase == 6 && _wait_time > 2f)
        {
            _wait_time = 0;
            _state_phase = 8;
            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
        }

        if (_state_phase == 8) //check for a stop
        {
            _misc_counter++;
            // The stop checks run only every fifth step.
            if (_misc_counter < 5) { return; }
            _misc_counter = 0;

            bool end_attack = false;
            // Ending on shield hits also gives the shield a green flash and a wobble.
            if (_shield_hits_this_iter < 0)
            {
                end_attack = true;

                PT2.juicer.J_ScaleSineWobbleAdvanced(shield_graphic.transform, new Vector3(2.33334f, 2.66667f, 1f), 0.5f, 0.15f, 2, 1, true);
                PT2.juicer.J_BCFlashAdvanced(shield_graphic, false, GL.C_HexToColor("00FF00", 102), _default_shield_color, 0.3f, 2, LeanTweenType.linear, null, true);
            }
            if (_wait_time > 35f)
            {
                end_attack = true;
            }

            // Fewer than four live robots and turrets moves to phase 9, which waits 4 seconds and
            // then starts the next attack; _wait_time is reset for that wait.
            if (_CountBots() < 4)
            {
                _wait_time = 0;
                _state_phase = 9;
            }

            if (end_attack)
            {
                _ChooseNextAttack();
            }
        }

        if (_state_phase == 9 && _wait_time > 4f)
        {
            _ChooseNextAttack();
        }

        // Hard cap: 120 seconds in any single phase ends the attack.
        if (_wait_time > 120f) { _ChooseNextAttack(); }
    }

    /// <summary>
    /// Spawns one bit-bot at a fixed tile point and gives it an eight-waypoint patrol, with
    /// waypoints separated by '!' in the string passed to Initialize_BitBot.
    /// </summary>
    private void _SpawnOneTank()
    {
        Vector3 start_pos = PT2.GIS_ParseVec("tmx(40/22)");

        string squares = "tmx(40/29.5)!tmx(74/29.5)!tmx(74/32.5)!tmx(40/32.5)!tmx(40/35.5)!tmx(74/35.5)!tmx(74/32.5)!tmx(40/32.5)";

        GameObject go_ref = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BIT_BOT, start_pos, DIRECTION.NONE);

        go_ref.GetComponent<RobotFlyerLogic>().Initialize_BitBot(squares, 0f, null, null, false, false, null, true, false);
    }

    /// <summary>
    /// Spawns one armed easy turret at a random slot in the chosen group: top-left slots 0 to 2,
    /// top-right 3 and 4, bottom-left 5 to 7, bottom-right 8 and 9 (Random.Range excludes its upper
    /// bound). For up_top false and left_side true it picks 5, 6 or 7, giving x 48, 54 or 60 at row
    /// 36.5 facing DOWN.
    /// </summary>
    private void _SpawnOneTurret(bool up_top, bool left_side)
    {
        int side_index;

        if (up_top)
        {
            side_index = left_side ? Random.Range(0, 3) : Random.Range(3, 5);
        }
        else
        {
            side_index = left_side ? Random.Range(5, 8) : Random.Range(8, 10);
        }

        Vector3 turret_pos;
        DIRECTION side;

        if (side_index == 0)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(45/26.5)");
            side = DIRECTION.UP;
        }
        else if (side_index == 1)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(51/26.5)");
            side = DIRECTION.UP;
        }
        else if (side_index == 2)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(57/26.5)");
            side = DIRECTION.UP;
        }
        else if (side_index == 3)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(63/26.5)");
            side = DIRECTION.UP;
        }
        else if (side_index == 4)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(69/26.5)");
            side = DIRECTION.UP;
        }
        else if (side_index == 5)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(48/36.5)");
            side = DIRECTION.DOWN;
        }
        else if (side_index == 6)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(54/36.5)");
            side = DIRECTION.DOWN;
        }
        else if (side_index == 7)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(60/36.5)");
            side = DIRECTION.DOWN;
        }
        else if (side_index == 8)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(66/36.5)");
            side = DIRECTION.DOWN;
        }
        else //(side_index == 9)
        {
            turret_pos = PT2.GIS_ParseVec("tmx(72/36.5)");
            side = DIRECTION.DOWN;
        }

        GameObject go_ref = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_EASY_TURRET, turret_pos, DIRECTION.NONE);

        go_ref.GetComponent<TurretGunLogic>().Initialize_EasyTurret(side, null, "NOTHING", "start_armed", true);
    }

    /// <summary>
    /// Volley variant: every 36 steps it launches saws in two of the three lanes, skipping one
    /// random lane. The first volley plays a reconnect sound, later ones a servo sound, and the
    /// attack ends after 11.5 seconds.
    /// </summary>
    private void _STATE_LaunchingSawBlades()
    {
        _misc_counter++;

        if (_misc_counter > 35)
        {
            _misc_counter = 0;

            if (_state_phase == 0)
            {
                _state_phase = 1;
                PT2.sound_g.PlayUncommonSfx("robo_reconnect", transform.position, 1f, 0f, 0.9f);
            }
            else
            {
                PT2.sound_g.PlayUncommonSfx("wrecker_servo", transform.position, 1f, 0f, 1.1f);
            }

            // Random.Range(0, 3) gives 0, 1 or 2, so exactly one lane is always left open.
            int lane_to_skip = Random.Range(0, 3);

            for (int i = 0; i < 3; i++)
            {
                if (i != lane_to_skip) {
                    _LaunchSaw(i);
                }
            }
        }

        if (_wait_time > 11.5f)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Single-saw variant: after 101 steps the first saw launches in a random lane, then another
    /// follows every 19 steps until 11.5 seconds have passed.
    /// </summary>
    private void _STATE_LaunchingSawBlades2()
    {
        _misc_counter++;
        if (_state_phase == 0)
        {
            if (_misc_counter > 50)
            {
                _misc_counter = 0;
                _state_phase = 1;

                PT2.sound_g.PlayUncommonSfx("robo_reconnect", transform.position, 1f, 0f, 0.9f);
                _LaunchSaw(Random.Range(0, 3));

            }
        }
        else
        {
            if (_misc_counter > 18)
            {
                PT2.sound_g.PlayUncommonSfx("wrecker_servo", transform.position, 1f, 0f, 1.1f);
                _LaunchSaw(Random.Range(0, 3));
                _misc_counter = 0;
            }
        }

        if (_wait_time > 11.5f)
        {
            _ChooseNextAttack();
        }

    }

    /// <summary>
    /// Spawns one saw bot at x 75.5 in one of three lanes and sends it along its row, then to a
    /// shared exit point, where the path ends with "gone". Lanes other than 0 and 1 use lane 2's
    /// values.
    /// </summary>
    private void _LaunchSaw(int lane)
    {
        Vector3 start_pos;

        if (lane == 0)
        {
            start_pos = new Vector3(75.5f, 108.5f, 0f);
        }
        else if (lane == 1)
        {

            start_pos = new Vector3(75.5f, 105.5f, 0f);
        }
        else
        {
            start_pos = new Vector3(75.5f, 102.5f, 0f);
        }


        float hover_spd = 15f;
        string squares;
        if (lane == 0)
        {
            squares = "tmx(75.5/29.5)!tmx(40/29.5)!tmx(40/20)!gone";
        }
        else if (lane == 1)
        {
            squares = "tmx(75.5/32.5)!tmx(40/32.5)!tmx(40/20)!gone";

        }
        else
        {
            squares = "tmx(75.5/35.5)!tmx(40/35.5)!tmx(40/20)!gone";
        }

        GameObject go_ref = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SAW_BOT, start_pos, DIRECTION.NONE);

        go_ref.GetComponent<RobotFlyerLogic>().Initialize_BitBot(squares, hover_spd, null,
            null, true, true, null, true, false);

    }

    /// <summary>
    /// Three-step pose chain through LeanTween delayed calls on this object: launch pose with a
    /// 1.975 s eye flash, then the second pose, and 0.25 s later back to neutral. SHIELDS_DOWN_1
    /// cancels any pending steps.
    /// </summary>
    private void _AnimateSeries_HeadDownThrust()
    {
        _AnimateMajorSkull(HEAD_ANIM.SAWS_LAUNCH_1);
        PT2.juicer.J_BCFlashAdvanced(eye_graphic, false, Color.cyan, Color.white, 1.975f, 4, LeanTweenType.linear, null, true);
        LeanTween.delayedCall(gameObject, 1.975f, _AnimateSeries_HeadDownThrust2);
    }
    private void _AnimateSeries_HeadDownThrust2()
    {
        _AnimateMajorSkull(HEAD_ANIM.SAWS_LAUNCH_2);
        LeanTween.delayedCall(gameObject, 0.25f, _AnimateSeries_HeadDownThrust3);
    }
    private void _AnimateSeries_HeadDownThrust3()
    {
        _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
    }

    /// <summary>
    /// Alternates between switching the next group on and the previous group off. For the pattern
    /// "68,7,…", the first call switches 6 and 8 on, the next call finds no earlier group and does
    /// nothing, the third switches 7 on, and the fourth switches 6 and 8 off.
    /// </summary>
    private void _ToggleOWPsForDenialAtk()
    {
        if (_OWP_advance_index)
        {
            _OWP_index++;

            string[] flip_groups = _OWP_pattern.Split(',');

            // Past the last group the method returns before the flag flips, so it stays in advance
            // mode and every later call returns here. The final group is left on until _GoToState
            // switches all ids on.
            if (_OWP_index >= flip_groups.Length)
            {
                return;
            }

            string current_group = flip_groups[_OWP_index];

            for (int i = 0; i < current_group.Length; i++)
            {
                // Each character is one puzzle id, so ids above 9 cannot appear in a pattern.
                int current_OWP_number = int.Parse(current_group[i].ToString());
                LevelBuildLogic.BroadcastPuzzleMsg(current_OWP_number, PUZZLE_MSG.FLIP_ON);
            }

            PT2.sound_g.PlayCommonSfx(5, transform.position, 1f, 0f, 1.2f);
        }
        else
        {
            // Switches off the group before the one most recently switched on, so two consecutive
            // groups overlap for one second.
            int target = _OWP_index - 1;
            if (target > -1)
            {
                string[] flip_groups = _OWP_pattern.Split(',');
                string current_group = flip_groups[target];

                for (int i = 0; i < current_group.Length; i++)
                {
                    int current_OWP_number = int.Parse(current_group[i].ToString());
                    LevelBuildLogic.BroadcastPuzzleMsg(current_OWP_number, PUZZLE_MSG.FLIP_OFF);
                }

                PT2.sound_g.PlayCommonSfx(5, transform.position, 1f, 0f, 0.95f);
            }
        }

        _OWP_advance_index = !_OWP_advance_index;
    }

    /// <summary>
    /// Floor-denial attack. After 2.2 s the jolt and electric loop start; the player is shocked in
    /// the same strip as in the borg wave; the OWP groups toggle on a 1.0 s / 1.25 s rhythm; and
    /// the attack ends once _wait_time passes _state_DURATION.
    /// </summary>
    private void _STATE_FloorDenial()
    {
        if (_state_phase == 0 && _wait_time > 2.2f)
        {
            _state_phase = 1;
            PT2.sound_g.PlayUncommonSfx("shock_panel_jolt", transform.position, 1f, 0.3f, 0.7f);
            _electric_looping_audio.Play();
        }

        _misc_counter++;
        if (_misc_counter > 0)
        {
            Vector2 area_min = new Vector2(transform.position.x - 5.9f, transform.position.y + 5f);
            Vector2 area_max = new Vector2(transform.position.x - 2f, transform.position.y - 5f);
            if (Physics2D.OverlapArea(area_min, area_max, GL.mask_PLAYER))
            {
                shock_panels[0].Shock(1.31f, true);
                _misc_counter = -150;
                _FlashEyes();
            }
        }

        // Timer advances in seconds; a toggle fires when it crosses 0, and the reset value depends
        // on which kind of toggle comes next.
        _OWP_timer += Time.deltaTime;
        if (_OWP_timer > 0f)
        {
            _ToggleOWPsForDenialAtk();

            if (_OWP_advance_index)
            {
                _OWP_timer = -1.25f;
            }
            else
            {
                _OWP_timer = -1.00f;
            }
        }

        // _state_DURATION also grows by 0.01 s per HP of damage taken meanwhile, which lengthens
        // the attack.
        if (_wait_time > _state_DURATION)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Gives all panels, or only panels 1, 2, 8 and 9, a floor-and-ceiling denial of the given
    /// duration in seconds.
    /// </summary>
    private void _InstructPanelsFloorDeny(float denial_duration, bool all_panels)
    {
        if (all_panels)
        {
            for (int i = 0; i < shock_panels.Length; i++)
            {
                shock_panels[i].FloorAndCielingDenial(denial_duration);
            }
        }
        else
        {
            shock_panels[1].FloorAndCielingDenial(denial_duration);
            shock_panels[2].FloorAndCielingDenial(denial_duration);

            shock_panels[8].FloorAndCielingDenial(denial_duration);
            shock_panels[9].FloorAndCielingDenial(denial_duration);
        }
    }

    /// <summary>
    /// Broadcasts on or off to puzzle ids 0 to 9, with a higher pitch for on and a lower one for
    /// off.
    /// </summary>
    private void _FlipAllOWPs(bool turn_on)
    {
        PT2.sound_g.PlayCommonSfx(5, transform.position, 1f, 0f, turn_on ? 1.2f : 0.95f);

        if (turn_on)
        {
            for (int i = 0; i < 10; i++)
            {
                LevelBuildLogic.BroadcastPuzzleMsg(i, PUZZLE_MSG.FLIP_ON);
            }
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                LevelBuildLogic.BroadcastPuzzleMsg(i, PUZZLE_MSG.FLIP_OFF);
            }
        }
    }

    /// <summary>
    /// Picks one of four 8-group patterns in rotation, so every fourth floor denial repeats a
    /// pattern.
    /// </summary>
    private void _SetOwpFlipPattern()
    {
        if (_OWP_set_index == 0)
        {
            _OWP_pattern = "68,7,5,7,1,6,3,49";
        }
        else if (_OWP_set_index == 1)
        {
            _OWP_pattern = "579,23,7,1,3,6,8,49";
        }
        else if (_OWP_set_index == 2)
        {
            _OWP_pattern = "56789,13,2,0,6,3,7,49";
        }
        else
        {
            _OWP_pattern = "579,13,68,04,2,7,2,49";
        }

        _OWP_set_index++;
        if (_OWP_set_index > 3)
        {
            _OWP_set_index = 0;
        }
    }

    /// <summary>
    /// Starts one destruct sequence: counts it, plays the sound, lays out panel shocks (which also
    /// sets the idle delay), runs the head-thrust pose chain, and makes _STATE_ShockPanels the
    /// running state.
    /// </summary>
    private void _DoShockDestructSequence()
    {
        _num_session_atks_left--;

        PT2.sound_g.PlayUncommonSfx("comp_destruct_sequence", transform.position);

        _InstructPanelsShock();

        _AnimateSeries_HeadThrust();

        StateFn = _STATE_ShockPanels;
    }

    /// <summary>
    /// Waits while the delay set by _InstructPanelsShock is still negative, then starts the next
    /// sequence or, after the third, the next attack.
    /// </summary>
    private void _STATE_ShockPanels()
    {
        if (_wait_time < 0)
        {
            return;
        }

        if (_num_session_atks_left > 0)
        {
            _DoShockDestructSequence();
        }
        else
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Shocks the panels in one of six layouts taken in rotation and sets _wait_time to the
    /// negative idle time for that layout. The first argument of Shock is a per-panel time value
    /// and the second a flag, passed as the layout requires.
    /// </summary>
    private void _InstructPanelsShock()
    {
        // Pre-increment then modulo: from -1 the first call yields 0, and from 5 the next wraps to
        // 0.
        _destruct_seq_index = ++_destruct_seq_index % 6;

        if (_destruct_seq_index == 0) // [ I, E][E, I, E][E, I, E][E, I, E][E, E]
        {
            // Layout 0 staggers every panel's time by 0.35 per index, for example 3.05 for panel
            // 3, and then idles 6.4 s.
            _wait_time = -6.4f;
            for (int i = 0; i < shock_panels.Length; i++)
            {
                shock_panels[i].Shock(2f + (0.35f * i), true);
            }
        }
        else if (_destruct_seq_index == 1) //[I, E][I][I, E][I][I, E][I][I, E][I][I, E][I]
        {
            // Layout 1 alternates times 2 and 3.75 between even and odd panels, passes the flag
            // only to the first two and last two panels, and schedules a second head-thrust pose
            // at 3.725 s.
            _wait_time = -4.75f;
            LeanTween.delayedCall(gameObject, 3.725f, _Callback_HeadThrustMotion2);
            for (int i = 0; i < shock_panels.Length; i++)
            {
                bool front_back = i < 2 || i > shock_panels.Length - 3;
                if (i % 2 == 0)
                {
                    shock_panels[i].Shock(2f, front_back);
                }
                else
                {
                    shock_panels[i].Shock(3.75f, front_back);
                }
            }
        }
        else if (_destruct_seq_index == 2) //[I, E][E, I, E][E, I, E][E, I, E][I, E]
        {
            // Layout 2 staggers inward from both ends over five steps, panels 0 and Length-1 at 2,
            // panels 4 and Length-5 at 3.4, and gives panel 5 a time of 5.
            _wait_time = -6f;
            for (int i = 0; i < 5; i++)
            {
                shock_panels[i].Shock(2f + (0.35f * i), true);

                shock_panels[shock_panels.Length - 1 - i].Shock(2f + (0.35f * i), true);
            }

            // last in sequence
            shock_panels[5].Shock(5f, true);
        }
        else if (_destruct_seq_index == 3 || _destruct_seq_index == 4)   // E, E, I, E, E, I, E, E, I, E, E
        {
            // Layouts 3 and 4 skip one random panel in each block of three (0-2, 3-5, 6-8, 9-11)
            // and give every other panel time 2. The flag is set only for the panel just after the
            // first gap and just before the third gap.
            _wait_time = -3f;
            int i_1 = Random.Range(0, 3);
            int i_2 = Random.Range(3, 6);
            int i_3 = Random.Range(6, 9);
            int i_4 = Random.Range(9, 12);

            for (int i_p = 0; i_p < shock_panels.Length; i_p++)
            {
                if (i_p == i_1 || i_p == i_2 || i_p == i_3 || i_p == i_4)
                {
                    continue;
                }

                bool front_back = i_p == i_1 + 1 || i_p == i_3 - 1;

                shock_panels[i_p].Shock(2f, front_back);
            }
        }
        else //[E, I][E, E, I][E, E, I][E, E, I][E, I]
        {
            // Layout 5 staggers from the last panel toward the first, so the last panel gets 2 and
            // each earlier one 0.35 more, except panel 0, which is given 6.75 directly.
            _wait_time = -7.75f;
            for (int i = 0; i < shock_panels.Length; i++)
            {
                int panel_index = shock_panels.Length - i - 1;

                if (panel_index == 0)
                {
                    shock_panels[panel_index].Shock(6.75f, true);
                }
                else
                {
                    shock_panels[panel_index].Shock(2f + (0.35f * i), true);
                }
            }
        }
    }

    /// <summary>
    /// Shield-break effects over 2 seconds: the shield fades and blinks at 0.5 s, wobbles with
    /// bursts at 1.25 s, and spawns a pow burst with red particles at 1.9 s, then hands over to
    /// SHIELDS_DOWN_2.
    /// </summary>
    private void _STATE_ShieldsDown1()
    {
        if (_state_phase == 0 && _wait_time > 0.5f)
        {
            _state_phase = 1;
            PT2.juicer.J_AlphaFade(shield_graphic, false, 0f, shield_graphic.color.a);
            PT2.juicer.J_BlinkFlash(shield_graphic, false, 1.5f);
        }

        if (_state_phase == 1 && _wait_time > 1.25f)
        {
            _state_phase = 2;
            PT2.juicer.J_ScaleSineWobbleAdvanced(shield_graphic.transform, new Vector3(2.33334f, 2.66667f, 1f), 0.65f, 1f, 8, 1, true);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 1.3f);

            for (int i = 0; i < 8; i++)
            {
                Vector3 test = transform.position + GL.M_GetRandomVec3(3.5f);
                PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(test, 0.5f * Vector2.one), Color.white, 1f, Random.value * 360f, 0.2f, 0.1f);
            }
        }

        if (_state_phase == 2 && _wait_time > 1.9f)
        {
            _state_phase = 3;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 2);

            for (int i = 0; i < 8; i++)
            {
                Vector3 test = transform.position + GL.M_GetRandomVec3(3.5f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, test, 2, GL.M_GetRandomVec2(1f), DIRECTION.NONE, GL.red_color);
            }
        }

        if (_wait_time > 2f)
        {
            _GoToState(STATE.SHIELDS_DOWN_2);
        }
    }

    /// <summary>
    /// Exposed phase: red particles every 5 steps and a white burst every 16 steps; the head drops
    /// at 1.25 s, shakes at 1.35 s, the eye pops out at 2 s, and two spawners become beams at 3 s.
    /// After 4 s the shield regains one point every 0.44 s until full, which enters RECOVERY.
    /// </summary>
    private void _STATE_ShieldsDown2()
    {
        _misc_counter++;
        if (_misc_counter % 5 == 0)
        {
            Vector3 test = skull_graphic.transform.position + GL.M_GetRandomVec3(3.5f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, test, 2, GL.M_GetRandomVec2(1f), DIRECTION.NONE, GL.red_color);
        }

        if (_misc_counter > 15)
        {
            _misc_counter = 0;
            Vector3 test = skull_graphic.transform.position + GL.M_GetRandomVec3(3.5f);
            PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(test, 0.5f * Vector2.one), Color.white, 1f, Random.value * 360f, 0.2f, 0.1f);
        }

        if (_state_phase == 0 && _wait_time > 1.25f)
        {
            _state_phase = 1;
            _AnimateMajorSkull(HEAD_ANIM.SHIELD_BREAK_2);
        }
        if (_state_phase == 1 && _wait_time > 1.35f)
        {
            _state_phase = 2;
            PT2.juicer.J_ShakeZero(skull_graphic.transform, 1f, 0.0625f);
            PT2.camera_control.ActionShake(1f, 0.0625f);
            PT2.camera_control.ActionRotate(0.5f, 3f, 2f);
        }

        if (_state_phase == 2 && _wait_time > 2f)
        {
            _state_phase = 3;
            eye_graphic.color = Color.black;
            PT2.sound_g.PlayUncommonSfx("robo_reconnect", transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, eye_graphic.transform.position, 1, Vector2.zero, DIRECTION.NONE);

            moving_eye.GreatMother_PopEyeOutOfSocket(eye_graphic.transform.position);
        }

        if (_state_phase == 3 && _wait_time > 3f)
        {
            _state_phase = 4;

            PT2.GIS_ProcessInstructions("send_message,spawner1,change_to_beam", Vector3.zero);
            LevelBuildLogic.BroadcastPuzzleMsg(11, PUZZLE_MSG.ACTIVATE);
            PT2.GIS_ProcessInstructions("send_message,spawner3,change_to_beam", Vector3.zero);
            LevelBuildLogic.BroadcastPuzzleMsg(13, PUZZLE_MSG.ACTIVATE);
        }

        // From 0 shield points, refilling 55 takes 55 × 0.44 = 24.2 s after the 4-second wait.
        // Skull damage adds to the accumulator, so each 44 HP of damage brings one tick a full
        // 0.44 s earlier.
        if (_wait_time > 4f)
        {
            _state_DURATION += Time.deltaTime;
            if (_state_DURATION > 0.44f)
            {
                // Subtracting instead of zeroing keeps any overshoot, so ticks stay evenly spaced
                // even when damage pushes the accumulator well past 0.44.
                _state_DURATION -= 0.44f;

                _shield_hp++;
                _shield_health_bar.UpdateHealth(_shield_hp, _max_shield_hp, false);

                // Once the shield passes 51 of 55, the eye returns and the robot flyers and
                // turrets are dismissed; borgs are left.
                if (_state_phase == 4 && _shield_hp > _max_shield_hp - 4)
                {
                    _state_phase = 5;
                    moving_eye.GreatMother_ReturnToSocket(eye_graphic.transform);
                    _DesummonBots(true, false);
                }

                if (_shield_hp >= _max_shield_hp)
                {
                    _GoToState(STATE.RECOVERY);
                }
            }
        }
    }

    /// <summary>
    /// Regrows the shield over 2 seconds, fading from clear to green and shrinking from scale 5 to
    /// its rest size, then swaps the hurtboxes back. At 3.1 s the default tint returns, and at 4 s
    /// the next attack in the rotation starts.
    /// </summary>
    private void _STATE_Recovery()
    {
        if (_state_phase == 0)
        {
            // Color.Lerp and Vector3.Lerp clamp their parameter, so values past 2 seconds hold the
            // end state.
            shield_graphic.color = Color.Lerp(Color.clear, Color.green, _wait_time / 2f);
            shield_graphic.transform.localScale = Vector3.Lerp(new Vector3(5f, 5f, 1f), new Vector3(2.33334f, 2.66667f, 1f), _wait_time / 2f);

            if (_wait_time >= 2f)
            {
                _state_phase = 1;

                PT2.juicer.J_RainbowFlash(shield_graphic, 1f);


                PT2.sound_g.PlayUncommonSfx("cutscene_ship_warp_in", transform.position, 1f, 0f, 1.3f);
                PT2.sound_g.PlayUncommonSfx("wrecker_power_up", transform.position, 1f, 0f, 1.2f);
                shield_hurtbox.Activate(true, 0f);
                skull_hurtbox.Activate(false, 0f);

                for (int i = 0; i < 8; i++)
                {
                    Vector3 test = transform.position + GL.M_GetRandomVec3(3.5f);
                    PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(test, 0.5f * Vector2.one), Color.white, 1f, Random.value * 360f, 0.2f, 0.1f);
                }
            }
        }

        if (_state_phase == 1 && _wait_time > 3.1f) //RECOVERED
        {
            shield_graphic.color = _default_shield_color;

            _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);

        }

        if (_wait_time > 4f)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Death sequence: one-time bursts, then after 3 s five one-second steps of failure sounds
    /// falling in pitch while explosions speed up. A white flash follows, the player is moved and
    /// knocked out in a cutscene, and after 3 more seconds the defeat instructions run and the
    /// object is recycled.
    /// </summary>
    private void _STATE_Death1()
    {
        if (_state_phase > 0)
        {
            // Explosion cadence: each time the accumulator passes 0.4 an explosion fires and the
            // accumulator restarts at 0.025 × count, capped at 0.25. After the first explosion the
            // gap is 0.375 s, and from the tenth on it is a steady 0.15 s.
            _state_DURATION += Time.deltaTime;
            if (_state_DURATION > 0.4f)
            {
                PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, GL.M_GetLocationWithDevi(transform.position, 2.5f*Vector2.one), true);

                _misc_counter++;
                _state_DURATION = 0.025f * _misc_counter;
                if (_state_DURATION > 0.25f)
                {
                    _state_DURATION = 0.25f;
                }
            }
        }
        // Phase -1 runs exactly once, spawning 16 white bursts before the timed phases begin.
        if (_state_phase == -1)
        {
            _state_phase = 0;

            for (int i = 0; i < 8; i++)
            {
                Vector3 test = transform.position + GL.M_GetRandomVec3(3.5f);
                PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(test, 0.5f * Vector2.one), Color.white, 1f, Random.value * 360f, 0.2f, 0.1f);
            }
            for (int i = 0; i < 8; i++)
            {
                Vector3 test = transform.position + GL.M_GetRandomVec3(3.5f);
                PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(test, 0.5f * Vector2.one), Color.white, 1f, Random.value * 360f, 0.2f, 0.1f);
            }
        }

        if (_state_phase == 0 && _wait_time > 3f)
        {
            PT2.juicer.J_ShakeZero(skull_graphic.transform, 5f, 0.0625f);
            _DesummonBots(true, true);

            _state_phase = 1;
            _wait_time = 0f;
            PT2.sound_g.PlayUncommonSfx("comp_failure", transform.position);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.6f);

            //fade WHITE in
            PT2.juicer.J_AlphaFade(PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>(), false, 0.7f, 0f, 4.9f, 0f, LeanTweenType.linear, null);

            // The shake is applied only when a "dead_eye" object is registered.
            if (PT2.director.name_transform_map.ContainsKey("dead_eye"))
            {
                Transform trans_to_shak = PT2.director.name_transform_map["dead_eye"].GetComponentInChildren<SpriteRenderer>().transform;
                PT2.juicer.J_ShakeZero(trans_to_shak, 3f, 0.0625f);
            }
        }
        if (_state_phase == 1 && _wait_time > 1f)
        {
            _state_phase = 2;
            _wait_time = 0f;

            PT2.sound_g.PlayUncommonSfx("comp_failure", transform.position, 1f, 0f, 0.9f);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.6f);
        }
        if (_state_phase == 2 && _wait_time > 1f)
        {
            _state_phase = 3;
            _wait_time = 0f;

            PT2.sound_g.PlayUncommonSfx("comp_failure", transform.position, 1f, 0f, 0.8f);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.6f);
        }
        if (_state_phase == 3 && _wait_time > 1f)
        {
            _state_phase = 4;
            _wait_time = 0f;

            PT2.sound_g.PlayUncommonSfx("comp_failure", transform.position, 1f, 0f, 0.7f);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.6f);
        }
        if (_state_phase == 4 && _wait_time > 1f)
        {
            _state_phase = 5;
            _wait_time = 0f;

            PT2.sound_g.PlayUncommonSfx("comp_failure", transform.position, 1f, 0f, 0.6f);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.6f);
            PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1f, 0f, 0.6f);
        }

        if (_state_phase == 5 && _wait_time > 1f)
        {
            _state_phase = 6;
            _wait_time = 0f;

            // A huge negative accumulator stops the explosions for the rest of the sequence.
            _state_DURATION = -9000f;

            PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>().color = Color.white;
            PT2.sound_g.PlayUncommonSfx("big_explosion", transform.position, 1f, 0f, 0.6f);

            _AnimateMajorSkull(HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
            _AnimateMajorSkull(HEAD_ANIM.SHIELD_BREAK_2);

            PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[7], Vector3.zero);
            PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[9], Vector3.zero);

            // The player is placed at a fixed world point and put into an invincible knockout
            // state for 8 seconds.
            PT2.gale_script.GetTransform().position = new Vector3(69f, 91.25f);
            PT2.gale_script.SendGaleCommand(GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE, 8f);
        }

        if (_state_phase == 6 && _wait_time > 3f)
        {
            _state_phase = 8;
            _wait_time = 0;

            PT2.juicer.J_AlphaFade(PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>(), false, 0f, 1f, 3f, 0f);

            PT2.juicer.J_LingeringSmoke(transform.position, 8f, 5f, 5f, GL.black_color, false);
            PT2.juicer.J_LingeringSmoke(transform.position, 16f, 5f, 5f, GL.black_color, false);
            PT2.juicer.J_LingeringSmoke(transform.position, 24f, 5f, 5f, GL.black_color, false);

            // This is the last step; after Recycle, FixedUpdate stops running for this object.
            PT2.save_file.OC_WriteAndDoGisCmd(null, _master_defeated_GIS, transform.position);
            gameObject.Recycle();
        }
    }

    /// <summary>
    /// Sets the goals that _ANIMATE_Head eases toward; nothing moves immediately except
    /// NEUTRAL_START's snap and the shakes some poses start. The lerp step is reset to 0.1 first,
    /// so a pose that does not set its own step always eases at 0.1.
    /// </summary>
    private void _AnimateMajorSkull(HEAD_ANIM new_head_state)
    {
        _major_head_lerp_step = 0.1f;
        switch (new_head_state)
        {
            case HEAD_ANIM.CANCEL_MINOR_MOVEMENTS:
                // Only the idle-motion goal changes; the position, rotation and eye goals from the
                // previous pose stay in effect.
                _goal_minor_mulplier = 0f;
                //lerp to stop
                break;
            case HEAD_ANIM.NEUTRAL_START:
            case HEAD_ANIM.NEUTRAL:
                _use_circular_motion = false;
                _goal_head_position = Vector3.zero;
                _goal_head_rotation = 0f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 1f;
                _minor_head_add_spd = 0f;

                // The start pose also snaps the head's current rotation to -2.5 degrees so it
                // begins already tilted instead of easing there.
                if (new_head_state == HEAD_ANIM.NEUTRAL_START)
                {
                    major_skull.localEulerAngles = new Vector3(0f, 0f, -2.5f);
                    _goal_head_rotation = -2.5f;
                }
                break;

            case HEAD_ANIM.FLOOR_DENIAL:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(0f, 0.4f, 0f);
                _goal_head_rotation = 29.5f;
                _goal_eye_rotation = -16.8f;
                _eyes_spinning = true;
                _goal_minor_mulplier = 1f;
                // The extra timer speed only affects the vertical bob, since FLOOR_DENIAL does not
                // use circular motion.
                _minor_head_add_spd = 3f;
                break;
            case HEAD_ANIM.SUMMON_POSE:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(-0.22f, 0.2904987f, 0f);
                _goal_head_rotation = 39.3f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                break;

            case HEAD_ANIM.BOMB_STORM:
                // The only pose with circular drift and an upside-down eye goal of 180 degrees.
                _use_circular_motion = true;
                _goal_head_position = Vector3.zero;
                _goal_head_rotation = -10f;
                _goal_eye_rotation = 180f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 1f;
                _minor_head_add_spd = 0f;
                break;
            case HEAD_ANIM.SHOCK_THRUST_1:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(-0.5f, 0.09f, 0f);
                _goal_head_rotation = -19.5f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                PT2.juicer.J_ShakeZero(skull_graphic.transform, 2f, 0.0625f);
                break;

            case HEAD_ANIM.SHOCK_THRUST_2:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(0.1f, 0.28f, 0f);
                _goal_head_rotation = 7.22f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;

                _major_head_lerp_step = 0.4f;
                break;

            case HEAD_ANIM.SHIELD_BREAK_1:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(-0.07f, 0.15f, 0f);
                _goal_head_rotation = 18.72f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                PT2.juicer.J_ShakeZero(skull_graphic.transform, 0.5f, 0.0625f);
                _major_head_lerp_step = 0.4f;
                break;

            case HEAD_ANIM.SHIELD_BREAK_2:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(0.3f, -1.22f, 0f);
                _goal_head_rotation = 3f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                _major_head_lerp_step = 0.4f;
                break;

            case HEAD_ANIM.DODGING_1:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(30f, 0f, 0f);
                _goal_head_rotation = 3f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                _major_head_lerp_step = 0.05f;
                break;
            case HEAD_ANIM.RECOVERY:
                _use_circular_motion = false;
                _goal_head_position = Vector3.zero;
                _goal_head_rotation = -4.32f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                // The slowest step of any pose, so the recovery pose settles gradually over
                // several seconds.
                _major_head_lerp_step = 0.025f;
                break;
            case HEAD_ANIM.SAWS_LAUNCH_1:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(0f, 0.42f, 0f);
                _goal_head_rotation = 14.41f;
                _goal_eye_rotation = 11.5f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;

                PT2.juicer.J_ShakeZero(skull_graphic.transform, 2f, 0.0625f);
                break;

            case HEAD_ANIM.SAWS_LAUNCH_2:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(-0.29f, 0f, 0f);
                _goal_head_rotation = -16f;
                _goal_eye_rotation = -11.5f;
                _eyes_spinning = false;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                _major_head_lerp_step = 0.4f;
                break;

            case HEAD_ANIM.DEATH_POSE:
                _use_circular_motion = false;
                _goal_head_position = new Vector3(0f, 0f, 0f);
                _goal_head_rotation = 55f;
                _goal_eye_rotation = 0f;
                _eyes_spinning = true;
                _goal_minor_mulplier = 0f;
                _minor_head_add_spd = 0f;
                _major_head_lerp_step = 0.4f;
                break;
        }
    }


    /// <summary>
    /// Same three-step chain as the saw launch but with the shock-thrust poses; shock layout 1
    /// schedules the second step again at 3.725 s.
    /// </summary>
    private void _AnimateSeries_HeadThrust()
    {
        _AnimateMajorSkull(HEAD_ANIM.SHOCK_THRUST_1);
        PT2.juicer.J_BCFlashAdvanced(eye_graphic, false, Color.cyan, Color.white, 1.975f, 4, LeanTweenType.linear, null, true);
        LeanTween.delayedCall(gameObject, 1.975f, _Callback_HeadThrustMotion2);
    }
    private void _Callback_HeadThrustMotion2()
    {
        _AnimateMajorSkull(HEAD_ANIM.SHOCK_THRUST_2);
        LeanTween.delayedCall(gameObject, 0.25f, _Callback_HeadThrustMotion3);
    }
    private void _Callback_HeadThrustMotion3()
    {
        _AnimateMajorSkull(HEAD_ANIM.NEUTRAL);
    }

    /// <summary>
    /// Runs after the state method on every fixed step. It eases the idle multiplier, applies
    /// either circular drift or bob-and-sway to skull_graphic, eases major_skull toward the pose
    /// goals, and turns the eye.
    /// </summary>
    private void _ANIMATE_Head()
    {
        _minor_multiplier = Mathf.Lerp(_minor_multiplier, _goal_minor_mulplier, 0.05f);

        if (_use_circular_motion)
        {
            // The timer runs backward at 3 per second and wraps from below 0 up by 2, so one
            // circle of radius 0.25 takes 2/3 of a second.
            _minor_head_anim_timer -= (3f * Time.deltaTime);
            if (_minor_head_anim_timer < 0)
            {
                _minor_head_anim_timer += 2;
            }

            float x = 0.25f * Mathf.Cos(_minor_head_anim_timer * Mathf.PI);
            float y = 0.25f * Mathf.Sin(_minor_head_anim_timer * Mathf.PI);

            skull_graphic.transform.localPosition = new Vector3(x * _minor_multiplier, y * _minor_multiplier, 0f);
        }
        else
        {
            _minor_head_anim_timer += Time.deltaTime;
            if (_minor_head_anim_timer > 2)
            {
                _minor_head_anim_timer -= 2;
            }

            // Bob of ±0.1 units with a 2-second period at full multiplier.
            float n = 0.1f * Mathf.Sin(_minor_head_anim_timer * Mathf.PI);

            skull_graphic.transform.localPosition = new Vector3(0f, _minor_multiplier * n, 0f);


            _minor_head_rotate_timer += (0.5f * Time.deltaTime);
            if (_minor_head_rotate_timer > 2)
            {
                _minor_head_rotate_timer -= 2;
            }

            // The tilt is multiplier × (-8 + 7·0.125·sin), swinging between -8.875 and -7.125
            // degrees at multiplier 1 and relaxing to 0 as the multiplier fades.
            n = 0.125f * Mathf.Sin(_minor_head_rotate_timer * Mathf.PI);
            skull_graphic.transform.localEulerAngles = new Vector3(0f, 0f, _minor_multiplier * (-8 + (7f * n)));
        }

        major_skull.localPosition = Vector3.Lerp(major_skull.localPosition, _goal_head_position, _major_head_lerp_step);
        major_skull.localEulerAngles =
            new Vector3(0, 0, Mathf.LerpAngle(major_skull.localEulerAngles.z, _goal_head_rotation, _major_head_lerp_step));

        // During SHIELDS_DOWN_2 the eye's rotation is left alone.
        if (StateFn != _STATE_ShieldsDown2)
        {
            if (_eyes_spinning)
            {
                // Spinning eyes add 20 degrees per step, ignoring the eye goal.
                eye_graphic.transform.localEulerAngles = new Vector3(0f, 0f, eye_graphic.transform.localEulerAngles.z + 20f);
            }
            else
            {
                eye_graphic.transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(eye_graphic.transform.localEulerAngles.z, _goal_eye_rotation, _major_head_lerp_step));
            }
        }

        // Applied after the wrap check, so the timer can briefly exceed 2; sine is periodic, so
        // the motion is unaffected.
        if (_minor_head_add_spd != 0)
        {
            _minor_head_anim_timer += _minor_head_add_spd * Time.deltaTime;
        }
    }

    /// <summary>
    /// true shows the open-mouth sprite and places the gun at a fixed offset, rotated 163.7
    /// degrees; false restores the closed sprite and hides and resets the gun.
    /// </summary>
    private void _OpenMouth(bool open_it)
    {
        if (open_it)
        {
            skull_graphic.sprite = boss_sprites[1]; //open mouth
            gun_graphic.color = Color.white;
            gun_graphic.transform.localPosition = new Vector3(-0.3f, 0.32f, 0f);
            gun_graphic.transform.localEulerAngles = new Vector3(0f, 0f, 163.7f);
        }
        else
        {
            skull_graphic.sprite = boss_sprites[0]; //close mouth
            gun_graphic.color = Color.clear;
            gun_graphic.transform.localPosition = Vector3.zero;
            gun_graphic.transform.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Handles string events. A "dmg-N" event applies N damage to HP without any shield check.
    /// Other events unlock the pre-battle hit reaction, start the boot sequence, play the
    /// eye-return effects, re-light one panel during the borg wave, or skip the intro straight into
    /// the fight.
    /// </summary>
    public void InformStringEvent(string message)
    {
        if (message.StartsWith("dmg-"))
        {
            // Everything after the four-character prefix must parse as an integer, for example
            // "dmg-25" gives 25.
            int damage = int.Parse(message.Substring(4));

            _hp -= damage;

            // Like ReceiveAttackResult, every point of damage adds 0.01 to the current state's
            // duration value.
            float switch_mod = damage * 0.01f;

            _state_DURATION += switch_mod;
            if (_my_health_bar != null)
            {
                _my_health_bar.UpdateHealth(_hp, _max_hp, true);
            }

            // Hurt feedback is limited to once per second, with a 34% chance of an extra failure
            // sound.
            if (Time.time - _prev_hurt_sfx > 1f)
            {
                PT2.sound_g.PlayUncommonSfx("great_mother_hurt", transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f), 0.25f);
                if (Random.value < 0.34f)
                {
                    PT2.sound_g.PlayUncommonSfx("comp_failure", transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f), 0.65f);
                }
                PT2.camera_control.ActionShake(0.5f, 0.0625f);
                _prev_hurt_sfx = Time.time;
            }

            if (_hp <= 0)
            {
                if (_my_health_bar != null)
                {
                    _my_health_bar.Exit();
                    _my_health_bar = null;
                }

                if (_shield_health_bar != null)
                {
                    _shield_health_bar.Exit();
                    _shield_health_bar = null;
                }
                _GoToState(STATE.DEATH_1);
            }
        }
        else if (message == "allow_choice")
        {
            // Arms the pre-battle reaction: the next hit during PrebattleWait plays the shield
            // reaction and the cutscene once.
            _state_phase = 1;
        }
        else if (message == "start_battle")
        {
            _GoToState(STATE.BOOTING_UP);
        }
        else if (message == "eye_returned")
        {
            PT2.juicer.J_RotateTween(eye_graphic.transform, 360f, Vector3.one, 0.5f, LeanTweenType.easeOutCirc, null, true);
            PT2.juicer.J_RainbowFlash(eye_graphic, 0.75f);
            PT2.sound_g.PlayUncommonSfx("robo_reconnect", transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, eye_graphic.transform.position, 1, Vector2.zero, DIRECTION.NONE);
        }

        else if (message.StartsWith("floor_denied"))
        {
            if (StateFn == _STATE_SummonBorgs) //only matters if currently in this attack
            {
                // Skips the 12-character prefix and one separator character, so "floor_denied,3"
                // resets and re-lights panel 3.
                int index = int.Parse(message.Substring(13));

                shock_panels[index].Reset();

                shock_panels[index].CreateShockFx(true);
            }
        }
        else if (message == "battle_shortcut")
        {
            // Skips the intro: skull and eye are shown at the background layer, music switches to
            // the battle track, health bars are created, the intro objects are recycled by
            // instruction, and the first attack starts directly without passing through BootingUp.
            skull_graphic.color = Color.white;
            eye_graphic.color = Color.white;
            GL.ResolveSpriteRenderOrder(skull_graphic, "bg_tiles,49");

            PT2.sound_g.AdjustMusicVolume((string)null, 0f, 1f, false, true);
            PT2.sound_g.AdjustMusicVolume("final_battle", 1f, 2f, true, false);

            _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", _hp / (float)_max_hp, true, false);
            _shield_health_bar = PT2.item_gen.GetEnemyHealthBar(1, GL.white_color, _shield_hp / (float)_max_shield_hp, true, true);

            PT2.GIS_ProcessInstructions("black_bars_out|recycle,trigger3|recycle,trigger2|recycle,trigger1|recycle,trigger_shortcut|recycle,great_mother_npc|recycle,great_mother_fake", Vector3.zero);
            PT2.camera_control.SwitchCameraConfig(0, 1);
            _ChooseNextAttack();
        }


    }

    /// <summary>
    /// Integer events have no effect on this boss.
    /// </summary>
    public void InformEvent(int event_id)
    {

    }

    /// <summary>
    /// Takes a hit and returns false on every path. Hits are ignored during the boot sequence and
    /// during rampages past their opening phase. In the pre-battle wait a hit only plays the
    /// reaction once, and only after allow_choice. Pure wind-push hits are ignored. A limb-1 hit
    /// drains the shield; any other hit damages HP.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (StateFn == _STATE_BootingUp)
        {
            return false;
        }

        if (StateFn == _STATE_HeadRampage || StateFn == _STATE_HeadRampage2)
        {
            // Only the 2-second opening of a rampage, before the spin starts, can be hit.
            if (_state_phase != 0)
            {
                return false;
            }
        }



        if (StateFn == _STATE_PrebattleWait)
        {
            if (_state_phase == 1)
            {
                _state_phase = 0;
                PT2.sound_g.PlayUncommonSfx("comp_shield_hit", transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));
                PT2.juicer.J_BCFlashAdvanced(shield_graphic, false, GL.C_HexToColor("FF0000", 102), _default_shield_color, 0.15f, 2, LeanTweenType.linear, null, true);
                PT2.juicer.J_ScaleSineWobbleAdvanced(shield_graphic.transform, new Vector3(2.33334f, 2.66667f, 1f), 0.25f, 0.1f, 2, 1, true);

                PT2.GIS_ProcessInstructions("cutscene,take_control$true,line$GREAT_MOTHER_ATTACKED", Vector3.zero);
            }
            // Before the battle starts hits never do damage; the reaction is re-armed only by
            // another allow_choice message.
            return false;
        }

        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH)) //not that it could have done damage, but still
        {
            return false;
        }


        // A limb-1 hit drains shield points instead of HP and makes the shield hit sound, even
        // during the shield-down states, where the hit does nothing more.
        if (attack_result.dmg_to_limb == 1)
        {
            PT2.sound_g.PlayUncommonSfx("comp_shield_hit", transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));
            if (StateFn == _STATE_ShieldsDown1 || StateFn == _STATE_ShieldsDown2)
            {
                return false;
            }

            // After two breaks each hit removes 2 points, so the third shield, starting at 55,
            // falls in 28 hits instead of 55.
            if (_times_shield_broke > 1)
            {
                PT2.item_gen.DisplayNumber(GL.M_GetLocationWithDevi(transform.position, 1.5f * Vector2.one), 2, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
                _shield_hp -= 2;
            }
            else
            {
                PT2.item_gen.DisplayNumber(GL.M_GetLocationWithDevi(transform.position, 1.5f * Vector2.one), 1, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
                _shield_hp -= 1;
            }




            // This counts toward the nine-hit limit that ends the summon attacks.
            _shield_hits_this_iter--;

            if (_shield_health_bar != null)
            {
                _shield_health_bar.UpdateHealth(_shield_hp, _max_shield_hp, true);
            }

            // Reaching zero or below starts the break; otherwise the shield flashes red and
            // wobbles.
            if (_shield_hp <= 0)
            {
                _GoToState(STATE.SHIELDS_DOWN_1);
            }
            else
            {
                PT2.juicer.J_BCFlashAdvanced(shield_graphic, false, GL.C_HexToColor("FF0000", 102), _default_shield_color, 0.15f, 2, LeanTweenType.linear, null, true);
                PT2.juicer.J_ScaleSineWobbleAdvanced(shield_graphic.transform, new Vector3(2.33334f, 2.66667f, 1f), 0.25f, 0.1f, 2, 1, true);
            }

            return false;
        }


        DamageNumberLogic.DISPLAY_STYLE display_type = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL;
        // Bombs double the damage before it is applied and shown. For example, 15 becomes 30,
        // shown with the red-flash number style, and the skull flashes red.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            attack_result.final_damage_transferred *= 2;
            display_type = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED;
            PT2.juicer.J_BCFlashAdvanced(skull_graphic, false, Color.red, Color.white, 0.25f, 4, LeanTweenType.linear, null, true);
        }
        else
        {
            PT2.juicer.J_BCFlashAdvanced(skull_graphic, false, GL.C_HexToColor("FF9494"), Color.white, 0.25f, 4, LeanTweenType.linear, null, true);
        }

        _hp -= attack_result.final_damage_transferred;

        // Every point of HP damage adds 0.01 to _state_DURATION, so in SHIELDS_DOWN_2 a 30-point
        // hit advances the regen accumulator by 0.3.
        float time_mod = attack_result.final_damage_transferred * 0.01f;

        _state_DURATION += time_mod;
        PT2.item_gen.DisplayNumber(GL.M_GetLocationWithDevi(transform.position, 1.5f * Vector2.one), attack_result.final_damage_transferred, display_type);
        if (_my_health_bar != null)
        {
            _my_health_bar.UpdateHealth(_hp, _max_hp, true);
        }

        // A knockback of 11 or more gives a longer, stronger skull shake.
        if (attack_result.knock_back.magnitude >= 11f)
        {
            PT2.juicer.J_ShakeZero(skull_graphic.transform, 0.5f, 0.0625f);
        }
        else
        {
            PT2.juicer.J_ShakeZero(skull_graphic.transform, 0.25f, 0.03125f);
        }


        // At zero or below both health bars exit and are cleared before the death sequence starts.
        if (_hp <= 0)
        {
            if (_my_health_bar != null)
            {
                _my_health_bar.Exit();
                _my_health_bar = null;
            }

            if (_shield_health_bar != null)
            {
                _shield_health_bar.Exit();
                _shield_health_bar = null;
            }
            _GoToState(STATE.DEATH_1);
        }
        return false;
    }

    /// <summary>
    /// Jumps on the boss have no special reaction.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        return GALE_JUMP_RXN.NOTHING;
    }

    /// <summary>
    /// _wait_time is advanced before the state runs, so a state set up with _wait_time 0 sees one
    /// step's time on its first call. Inside FixedUpdate Time.deltaTime is the fixed timestep,
    /// which is why the step-counted timers scale with it. The head is animated after the state so
    /// it uses the pose goals just set.
    /// </summary>
    private void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        StateFn?.Invoke();
        _ANIMATE_Head();
    }
}
