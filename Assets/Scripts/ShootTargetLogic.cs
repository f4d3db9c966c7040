/*
 * A pooled shooting-gallery target that follows a scripted path, scores when hit, then leaves and
 * recycles itself. GIS_InitializeTarget parses its arguments into type, speed, exit direction and
 * a '!'-separated move string. _GetNextMove then walks that string: element 0 is the start
 * position, odd elements are waits and even elements are destinations, and it switches StateFn
 * between the wait and moving states. FixedUpdate advances the shared _wait_time and runs the
 * current state. ReceiveAttackResult adds or subtracts score, disables the hurtbox and enters the
 * exit state, which holds for a second, slides up or down, and recycles at three seconds.
 */
using UnityEngine;
using System;

public class ShootTargetLogic : MonoBehaviour, IOwnHurtbox
{
    private enum TARGET_STATES { WAIT, MOVING, EXITING }
    private enum TARGET_TYPE { DUMMY, POOKI, PERRO, QUEEN }

    private TARGET_TYPE _target_type;
    /// <summary>
    /// Current per-step behaviour; it stays null until the first _GoToState call, so FixedUpdate
    /// does nothing before initialisation.
    /// </summary>
    private Action StateFn;
    private Transform _transform;
    private SpriteRenderer _sprite;
    private Transform _stick_transform;
    private SpriteRenderer _stick_sprite;
    private Hurtbox _hurtbox;

    /// <summary>
    /// Shared timer. A wait starts it negative so that it crosses zero when the wait is over; in
    /// the exit state it counts time since the hit.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Position in the split move string; 0 means the start position has not been applied yet.
    /// </summary>
    private int _move_index;
    private string _move_instruction_string;

    private float _spd;
    private Vector3 _next_destination;
    private DIRECTION _exit_direction;

    /// <summary>
    /// Children are found by exact name. Other children are ignored, and a missing one leaves its
    /// field null.
    /// </summary>
    private void Awake()
    {
        tag = GL.tag_enemy_ghost;
        _transform = transform;

        // Get the components.
        foreach (Transform child_transform in _transform)
        {
            switch (child_transform.name)
            {
                case "Hurtbox":
                    _hurtbox = child_transform.GetComponent<Hurtbox>();
                    break;

                case "MainGraphic":
                    _sprite = child_transform.GetComponent<SpriteRenderer>();
                    break;

                case "StickGraphic":
                    _stick_transform = child_transform;
                    _stick_sprite = child_transform.GetComponent<SpriteRenderer>();
                    break;

                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Expected layout: args[1] is the type name, args[2] the speed, args[3] the exit direction
    /// name and args[4] the move string. Enum.Parse throws on an unknown name.
    /// </summary>
    public void GIS_InitializeTarget(string[] args)
    {
        _target_type = (TARGET_TYPE)Enum.Parse(typeof(TARGET_TYPE), args[1]);

        if (_target_type == TARGET_TYPE.DUMMY)
        {
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[32];
            _hurtbox.SetColliderSize(new Vector2(0.875f, 2f), Vector2.zero);
        }
        else if (_target_type == TARGET_TYPE.POOKI)
        {
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[33];
            _hurtbox.SetColliderSize(new Vector2(1.6875f, 1f), Vector2.zero);
        }
        else if (_target_type == TARGET_TYPE.PERRO)
        {
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[34];
            _hurtbox.SetColliderSize(new Vector2(0.75f, 0.9375f), Vector2.zero);
        }
        else
        {
            // Any type not matched above, which is QUEEN, takes this branch.
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[71];
            _hurtbox.SetColliderSize(new Vector2(0.625f, 1.625f), Vector2.zero);
        }

        _spd = float.Parse(args[2]);
        _exit_direction = (DIRECTION)Enum.Parse(typeof(DIRECTION), args[3]);
        // The stick is flipped vertically when the target exits upward.
        _stick_transform.localScale = new Vector3(1f, _exit_direction == DIRECTION.UP ? -1f : 1f, 1f);

        _move_instruction_string = args[4];
        if (_move_instruction_string == null)
        {
            throw new Exception("Shooting Target object requires the 'move' parameter to be specified");
        }

        // Pooled targets come back greyed out with a disabled hurtbox from their last hit, so both
        // are reset here.
        _sprite.color = Color.white;
        _hurtbox.Activate(true);
        _move_index = 0;
        // With _move_index at 0, this call snaps the target to its start position.
        _GetNextMove();
    }
    private void FixedUpdate()
    {
        // The timer advances before the state runs, so every state sees the updated value.
        _wait_time += Time.deltaTime;
        if (StateFn != null)
            StateFn();
    }
    private void _GoToState(TARGET_STATES target_state, float new_wait_time = 0f)
    {
        _wait_time = new_wait_time;
        switch (target_state)
        {
            case TARGET_STATES.WAIT:
                StateFn = _STATE_TargetWait;
                return;
            case TARGET_STATES.MOVING:
                StateFn = _STATE_TargetMoving;
                return;
            case TARGET_STATES.EXITING:
                StateFn = _STATE_TargetExit;
                return;
        }
    }
    private void _STATE_TargetWait()
    {
        // The wait ends once the negative start value has counted up past zero.
        if (_wait_time > 0f)
        {
            _GetNextMove();
        }
    }
    private void _STATE_TargetMoving()
    {
        // The return value is used as the distance still left to the destination.
        float distance_remaining = GL.C_MoveTowards(_transform, _next_destination, _spd);

        if (distance_remaining < 0.01f)
        {
            PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.4f, 2f, 2, false);
            _GetNextMove();
        }
    }
    private void _STATE_TargetExit()
    {
        // The target holds still for one second after the hit before it leaves.
        if (_wait_time < 1f)
        {
            return;
        }

        if (_exit_direction == DIRECTION.UP)
        {
            _transform.position += 12f * Time.deltaTime * Vector3.up;
        }
        else
        {
            _transform.position += -12f * Time.deltaTime * Vector3.up;
        }

        // At 12 units per second, the target travels about 24 units over the roughly 2 seconds it
        // moves before being recycled.
        if (_wait_time > 3f)
        {
            gameObject.Recycle();
        }
    }
    /// <summary>
    /// Example with the move string "A!2!B": index 0 places the target at A, index 1 waits 2
    /// seconds, index 2 moves to B, and index 3 reaches the length of 3, so the target recycles.
    /// </summary>
    private void _GetNextMove()
    {
        string[] sub_strings = _move_instruction_string.Split('!');

        // Place us where we need to go.
        if (_move_index == 0)
        {
            _transform.position = PT2.GIS_ParseVec(sub_strings[0]);
        }

        _move_index++;

        // Running past the last element ends the path and returns the object to the pool.
        if (_move_index >= sub_strings.Length)
        {
            // The end of our movement - recycle us immediately.
            gameObject.Recycle();
            return;
        }

        if (_move_index % 2 == 0)
        {
            // This substring contains our next destination
            _next_destination = PT2.GIS_ParseVec(sub_strings[_move_index]);
            _GoToState(TARGET_STATES.MOVING);
        }
        else
        {
            // The substring contains our next wait time, as a negative number to signify the wait timer hasn't begin.
            _wait_time = -float.Parse(sub_strings[_move_index]);
            _GoToState(TARGET_STATES.WAIT, _wait_time);
        }
    }
    //#####################################################
    // INTERFACE METHODS (IOwnHurtbox)
    //#####################################################
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Our majority principle is to allow a successful Hurtbox activation only on the very first contact.

        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH))
        {
            return false;
        }

        bool add_to_score = true;

        // Don't repeat the scoring effects during the frame on which hurtbox activation fails.
        if (StateFn != _STATE_TargetExit)
        {
            // Hitting a QUEEN costs 500 points and clears add_to_score, which leads to the error
            // buzzer.
            if (_target_type == TARGET_TYPE.QUEEN)
            {
                PT2.item_gen.DisplaySymbol(_transform.position, DamageNumberLogic.SYMBOL.MINUS_500,
                    DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
                PT2.game_board.ScoreAdd(-500, true);
                add_to_score = false;
            }
            else
                // Spawn a floating "+1,000" above the target.
                {
                    PT2.item_gen.DisplaySymbol(_transform.position, DamageNumberLogic.SYMBOL.PLUS_1000,
                        DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN);
                    PT2.game_board.ScoreAdd(1000, false);
                }
        }

        //Sound and Effects.
        // Every successful hit increases SFX pitch & volume.
        float hit_bells_pitch = 0.9f + PT2.game_board.score_combo * 0.04f;

        if (hit_bells_pitch > 1.225f)
        {
            PT2.sound_g.PlayUncommonSfx("target_jingle", transform.position);
        }
        else if (add_to_score)
        {
            PT2.sound_g.PlayUncommonSfx("target_hit_bells", transform.position, 1f, 0f, hit_bells_pitch);
        }
        else
        {
            PT2.sound_g.PlayUncommonSfx("error_buzzer", transform.position);
        }

        _hurtbox.Activate(false);
        PT2.sound_g.PlayGlobalUncommonSfx("target_hit");
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.75f, 5f, 2, false);
        PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("898989"), 0.75f);

        // Entering the exit state resets _wait_time to 0, which starts its one-second hold.
        _GoToState(TARGET_STATES.EXITING);

        // Shatter, but only on a big hit.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_result.knock_back.magnitude > 15f)
        {
            // A null sprite means the target already shattered, so debris is not spawned twice.
            if (_sprite.sprite == null)
            {
                return true;
            }
            // Destroy.
            _sprite.sprite = null;

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, attack_result.knock_back);
            // PERRO gets one cloud and no planks; other types get two clouds plus plank debris.
            if (_target_type == TARGET_TYPE.PERRO)
            {
                PT2.sound_g.PlayCommonSfx(15, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
            }
            else
            {
                PT2.sound_g.PlayCommonSfx(15, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 4, attack_result.knock_back);
            }
        }

        return true;
    }
    //#####################################################
    // END OF INTERFACE METHODS (IOwnHurtbox)
    //#####################################################
}
