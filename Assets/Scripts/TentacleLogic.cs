/*
 * Drives a ground-burrowing tentacle enemy as a timed state machine. SetTentacle configures the
 * hitbox, hurtbox and health for the chosen type, turns toward the player, snaps the object to the
 * ground below (or recycles it if no ground is within 3 units) and starts the emerging state.
 * FixedUpdate adds elapsed time to _wait_time and runs the current StateFn, whose threshold checks
 * move it between emerging, idle, whipping, hurt and retracting, and each transition resets the
 * timer. Sprite animation events arriving through InformStringEvent decide when the player is in
 * range, when the whip lands and when the attack ends, while ReceiveAttackResult applies damage
 * and forces the hurt state.
 */
using UnityEngine;

public class TentacleLogic: MonoBehaviour, IOwnHurtbox, IMessageInterface {

    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;

    /// <summary>
    /// Chooses the per-type setup and hit handling; only P1_MANEATERS has any, so NONE skips the
    /// setup switch in SetTentacle and ignores hits.
    /// </summary>
    private TENTACLE_TYPE _type;
    private Hitbox _hitbox;
    private Hurtbox _hurtbox;
    /// <summary>
    /// The current state's per-tick check, run from FixedUpdate and assigned only by
    /// _GoToState_Tendril.
    /// </summary>
    private System.Action StateFn;

    public enum TENTACLE_TYPE: int {
        NONE = 0,
        P1_MANEATERS = 1
    }

    void Awake() {
        tag = GL.tag_enemy_ghost;
        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        // Registers this component so the sprite's animation events reach InformStringEvent.
        _sprite.GetComponent<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
    }

    bool _is_mutant;

    /// <summary>
    /// Relies on the references cached in Awake. It resets colour, rotation, timer and immunity
    /// tags first because _Exit recycles the object, so it can carry state over from an earlier
    /// use.
    /// </summary>
    public void SetTentacle(TENTACLE_TYPE tentacle_type, bool is_mutant) {
        _type = tentacle_type;
        _is_mutant = is_mutant;
        _wait_time = 0;
        _hurtbox.IMMUNE_TAG_clear();
        _sprite.color = Color.white;
        _transform.eulerAngles = new Vector3(0,0,0);

        Vector3 gale_pos = PT2.gale_script.GetTransform().position;

        switch(_type) {
            case TENTACLE_TYPE.P1_MANEATERS:
            _anim.SetInteger(GL.anim, _is_mutant ? 11 : 1);
            _hitbox.SetColliderSize(true, 2.25f, 0.75f, new Vector2(0.75f,0.375f));
            _hitbox.attack_stats = DB.AT_map[_is_mutant ? "p1_mutanteater_tentacle" : "p1_maneater_tentacle"];

            hp = 6;
            _hurtbox.defense = 0;
            _hurtbox.SetColliderSize(new Vector2(0.75f, 1.5f), new Vector2(0, 0.25f));
            // The hurtbox stays off while emerging; the "tendril_emerged" event or the IDLE
            // transition turns it on.
            _hurtbox.Activate(false);
            _hurtbox.IMMUNE_TAG_add("cacti_bomb");
            _hurtbox.IMMUNE_TAG_add("cacti_dart");

            // Unit scale faces right when the player is to the right; otherwise the tentacle is
            // mirrored.
            _transform.localScale = (_transform.position.x < gale_pos.x) ? Vector3.one : GL.flipped_x;
            _GoToState_Tendril(TENDRIL_STATE.EMERGING);
            break;
        }

        // Casts up to 3 units straight down onto ground. With no hit, the tentacle is removed at
        // once; otherwise it moves down by the hit distance so its base rests on the surface.
        RaycastHit2D hit = Physics2D.Raycast(_transform.position, -Vector2.up, 3f, GL.mask_GROUND);
        if (!hit) {
            _Exit();
        } else {
            _transform.position = new Vector3(_transform.position.x, _transform.position.y - hit.distance, _transform.position.z);
        }
    }

    enum TENDRIL_STATE { EMERGING = 0, IDLE = 1, WHIPPING = 2, HURT = 3, RETRACTING = 4 }

    /// <summary>
    /// Every transition zeroes _wait_time, so each state's threshold counts from its own start.
    /// Mutant variants use the normal animation number plus 10.
    /// </summary>
    void _GoToState_Tendril(TENDRIL_STATE new_state) {
        _wait_time = 0;
        switch(new_state) {
            case TENDRIL_STATE.EMERGING:
            _anim.SetInteger(GL.anim, _is_mutant ? 11 : 1);
            PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position, 1f, 0.4f, 1f, 0f);
            StateFn = _STATE_Tendril_Emerge;
            break;
            case TENDRIL_STATE.IDLE:
            _hurtbox.Activate(true);
            _anim.SetInteger(GL.anim, _is_mutant ? 10 : 0);
            StateFn = _STATE_Tendril_Idle;
            break;
            case TENDRIL_STATE.WHIPPING:
            _hurtbox.Activate(true);
            PT2.sound_g.PlayUncommonSfx("p1_slime_prepare_atk", _transform.position, 1f, 0.7f, 1f, 0f);
            _anim.SetInteger(GL.anim, _is_mutant ? 13 : 3);
            StateFn = _STATE_Tendril_Whipping;
            break;
            case TENDRIL_STATE.HURT:
            _anim.SetInteger(GL.anim, _is_mutant ? 14 : 4);
            StateFn = _STATE_Tendril_Hurt;
            break;
            case TENDRIL_STATE.RETRACTING:
            _hurtbox.Activate(false);
            PT2.sound_g.PlayUncommonSfx("p1_unburrow", _transform.position, 1f, 0.4f, 1f, 0f);
            _anim.SetInteger(GL.anim, _is_mutant ? 12 : 2);
            StateFn = _STATE_TendrilRetracting;
            break;
        }
    }

    void _STATE_Tendril_Emerge() {
        if (_wait_time >= 1) {
            _GoToState_Tendril(TENDRIL_STATE.IDLE);
        }
    }

    void _STATE_Tendril_Idle() {
        // Idle usually lasts just over 5 seconds, or just over 6 after a whip, because
        // "tendril_whip_finish" starts the timer at -1.
        if (_wait_time > 5) { /* retract after waiting */
            _GoToState_Tendril(TENDRIL_STATE.RETRACTING);
        }
    }

    void _STATE_Tendril_Whipping() {
        if (_wait_time > 1.5f) {
            _GoToState_Tendril(TENDRIL_STATE.IDLE);
        }
    }

    /// <summary>
    /// Hurt ends once the timer passes 1. A survivor enters with the timer at 0.5, so it recovers
    /// after about half a second. A killed tentacle keeps 0 and waits a full second before it
    /// retracts.
    /// </summary>
    void _STATE_Tendril_Hurt() {
        if (_wait_time > 1) { 
            if (hp <= 0) {
                _GoToState_Tendril(TENDRIL_STATE.RETRACTING);
            } else {
                _GoToState_Tendril(TENDRIL_STATE.IDLE);
            } 
        }
    }

    void _STATE_TendrilRetracting() {
        if (_wait_time > 1) {
            _Exit();
        }
    }

    public void InformStringEvent(string event_message) {
        switch (event_message) {
            case "tendril_emerged":
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "d5b75e");
            _hurtbox.Activate(true);
            return;
            case "tendril_attempt": /* checks whether the player is in whipping range */
            // A negative timer marks the first second of idle after a whip, so range checks are
            // ignored during that cooldown.
            if (_wait_time < 0)
                return;
            // The test box is 3.75 units wide and centred on the tentacle, running from its base
            // to 0.75 units above it.
            if (Physics2D.OverlapArea(
                new Vector2(_transform.position.x - 1.875f, _transform.position.y + 0.75f),
                new Vector2(_transform.position.x + 1.875f, _transform.position.y),
                GL.mask_PLAYER)) {
                _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? Vector3.one : GL.flipped_x;
                _GoToState_Tendril(TENDRIL_STATE.WHIPPING);
            }
            return;
            case "tendril_whip_prepare":
            PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 1);
            return;
            case "tendril_whip":
            PT2.sound_g.PlayUncommonSfx("p1_slime_attack", _transform.position, 1f, 0.7f, 1f, 0f);
            // The knockback angle follows facing: 40 when scale.x is positive, and 140, its mirror
            // about the vertical, otherwise.
            _hitbox.attack_stats.knock_back_angle = (_transform.localScale.x > 0) ? 40 : 140;
            _hitbox.Activate(0.1f);
            return;
            case "tendril_whip_finish":
            // _GoToState_Tendril zeroes the timer, so -1 has to be assigned after it to create the
            // one-second cooldown.
            _GoToState_Tendril(TENDRIL_STATE.IDLE);
            _wait_time = -1;
            return;
            case "tendril_retreat": 
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "d5b75e");
            return;
            case "master_defeated":
            _GoToState_Tendril(TENDRIL_STATE.RETRACTING);
            return;
            default:
            // Unknown event names throw, so every event string the sprite's animations send has to
            // be handled here.
            throw new System.Exception("Unrecognized String Event for Tentacle!! Culprit: " + event_message);
        }
    }

    public void InformEvent(int event_id) {
        
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        switch (_type) {
            case TENTACLE_TYPE.P1_MANEATERS:
            _AttackResult_ManEaterTentacle(attack_result);
            break;
        }
        // Returns false for every result.
        return false;
    }

    int hp;

    void _AttackResult_ManEaterTentacle(Hurtbox.AttackResult attack_result) {
        // Starting from 6 hp, three hits of 2 damage bring it to 0 and trigger the retract path.
        hp -= attack_result.final_damage_transferred;
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);
        // Switches off any active whip hitbox so that a hit interrupts the attack.
        _hitbox.Deactivate();
                
        _GoToState_Tendril(TENDRIL_STATE.HURT);
                
        if (hp <= 0) {
            _hurtbox.Activate(false);
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("ff4242", 255), Color.white, 0.5f, 3);
            PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1f, 0.0625f, 1);
        } else {
            PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.0625f, 1);         
            // Set after the HURT transition has zeroed the timer, so the hurt state exits after
            // about 0.5 seconds instead of 1.
            _wait_time = 0.5f;
        }   
    }

    float _wait_time;

    void _Exit() {
        _hitbox.Deactivate();
        gameObject.Recycle();
    }

    void FixedUpdate() {
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the timer advances in
        // fixed steps.
        _wait_time += Time.deltaTime;
        if (StateFn != null) StateFn();
    }
}
