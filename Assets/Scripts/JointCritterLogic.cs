/*
 * Drives a hanging critter on a DistanceJoint2D rope in one of three variants: a spider that drops
 * on the player and rewinds, a punching bag with hit points, and a speed bag that reports how it
 * was hit. One of the Initialize_ methods must run first; it sets the hurtbox, hitbox, physics and
 * joint, and picks the first state. FixedUpdate advances the shared _wait_time timer and calls
 * whichever method StateFn holds, and each state hands control on by reassigning StateFn. Update
 * redraws the string sprite from the body to the joint anchor. Incoming hits go through
 * ReceiveAttackResult to a handler for the current _type.
 */
using System;
using UnityEngine;

public class JointCritterLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
    public Hurtbox hurtbox;

    /// <summary>
    /// Chosen by whichever initializer ran last, and read by ReceiveAttackResult and
    /// _P1Spider_EnableFreeFall to pick variant behaviour.
    /// </summary>
    private JointCritterLogic.CRITTER_TYPE _type;

    private Rigidbody2D _rb;

    private DistanceJoint2D _joint;

    private Transform _transform;

    /// <summary>
    /// Current state. FixedUpdate calls it once per physics step, and it stays null until an
    /// initializer runs.
    /// </summary>
    private Action StateFn;

    private Animator _anim;

    private SpriteRenderer _sprite;

    private SpriteRenderer _string_sprite;

    private Transform _string_transform;

    private Hitbox _hitbox;

    private CircleCollider2D _platbox;

    /// <summary>
    /// The punching bag and spider count down hit points here. The speed bag uses it only as a
    /// flag: 1 means a light hit is waiting for its delayed follow-up, and 0 means nothing is
    /// pending.
    /// </summary>
    private int hp;

    private Vector3 _destination;

    private Vector2 _velocity;

    /// <summary>
    /// Seconds since the last reset, raised in FixedUpdate. Each state resets or preloads it to
    /// time its own wait.
    /// </summary>
    private float _wait_time;

    private string _instruction;

    private string _object_code;

    private string _defeated_GIS;

    /// <summary>
    /// Rope length for the spider's sight check and drop. The bags also store it, but their rope
    /// length comes from _P1Spider_EnableFreeFall.
    /// </summary>
    private float _chain_length;

    /// <summary>
    /// Finds the child parts by exact object name. A child that is renamed leaves its field null,
    /// and the initializers then fail.
    /// </summary>
    private void Awake()
    {
        tag = GL.tag_enemy_ghost;
        _rb = GetComponent<Rigidbody2D>();
        _joint = GetComponent<DistanceJoint2D>();
        _platbox = GetComponent<CircleCollider2D>();
        _transform = transform;
        foreach (Transform transform in _transform)
        {
            if (transform.name == "Hitbox")
            {
                _hitbox = transform.GetComponent<Hitbox>();
            }
            else if (transform.name == "AnimObject")
            {
                _anim = transform.GetComponent<Animator>();
                _anim.GetComponent<SpriteEventScript>().client = this;
                _sprite = _anim.GetComponent<SpriteRenderer>();
            }
            else if (transform.name == "StringGraphic")
            {
                _string_transform = transform;
                _string_sprite = transform.GetComponent<SpriteRenderer>();
            }
        }
    }

    public void Initialize_P1Spider(string object_code, float web_length, string defeated_GIS)
    {
        hp = 15;
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _type = JointCritterLogic.CRITTER_TYPE.P1_SPIDER;
        // The random 0 to 0.25 s head start spreads out the sight checks of spiders placed at the
        // same time.
        _wait_time = 0.25f * UnityEngine.Random.value;
        _platbox.enabled = false;
        hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
        hurtbox.defense = 0;
        hurtbox.SetColliderSize(Vector2.one, Vector2.zero);
        hurtbox.poise = 1f;
        _hitbox.SetColliderSize(false, 0.5f, 0.5f, Vector2.zero);
        _hitbox.attack_stats = DB.AT_map["p1_spider"];
        _sprite.color = Color.white;
        _sprite.transform.localEulerAngles = Vector3.zero;
        _sprite.transform.localScale = Vector3.one;
        _chain_length = web_length;
        _string_transform.localScale = new Vector3(1f, 0.1f, 1f);
        _string_transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        // The anchor is the spawn point. The spider starts there as a kinematic body with the
        // joint off and climbs back to it after each drop.
        _joint.connectedAnchor = _transform.position;
        _joint.distance = 0f;
        _joint.maxDistanceOnly = true;
        _rb.mass = 1f;
        _rb.drag = 0.5f;
        _rb.gravityScale = 4f;
        _P1Spider_EnableFreeFall(false);
        _hitbox.Deactivate(0f);
        _anim.SetInteger(GL.anim, 0);
        // Slow animation while idle. The drop raises the speed to 2 and the return to the anchor
        // sets it back to 0.1.
        _anim.speed = 0.1f;
        StateFn = new Action(_P1Spider_AmbushWait);
    }

    public void Initialize_PunchingBag(string object_code, float web_length, string defeated_GIS, bool is_armored)
    {
        hp = 100;
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _type = JointCritterLogic.CRITTER_TYPE.PUNCHING_BAG;
        _wait_time = 0.25f * UnityEngine.Random.value;
        _platbox.enabled = true;
        hurtbox.hurtbox_material = ((!is_armored) ? Hurtbox.HURTBOX_MATERIAL.FORCE_FIELD_ORANGE_SMALL : Hurtbox.HURTBOX_MATERIAL.IRON);
        hurtbox.defense = ((!is_armored) ? 0 : 5);
        hurtbox.SetColliderSize(new Vector2(1f, 2f), Vector2.zero);
        hurtbox.poise = 3f;
        _hitbox.Deactivate(0f);
        _sprite.color = Color.white;
        _sprite.transform.localEulerAngles = Vector3.zero;
        _sprite.transform.localScale = Vector3.one;
        _chain_length = web_length;
        _string_transform.localScale = new Vector3(1f, 0.1f, 1f);
        _string_transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        _joint.connectedAnchor = _transform.position;
        _joint.distance = 0f;
        _joint.maxDistanceOnly = true;
        _rb.mass = 2f;
        _rb.drag = 0.5f;
        _rb.gravityScale = 4f;
        // With _type set to PUNCHING_BAG, this caps the rope at 2. The bag is then moved 2 units
        // below the anchor so it starts hanging at the end of the rope.
        _P1Spider_EnableFreeFall(true);
        _anim.SetInteger(GL.anim, (!is_armored) ? 1 : 4);
        _anim.speed = 1f;
        StateFn = new Action(_STATE_Nothing);
        _transform.position = new Vector3(_transform.position.x, _transform.position.y - 2f, 0f);
    }

    public void Initialize_SpeedBag()
    {
        _type = JointCritterLogic.CRITTER_TYPE.SPEED_BAG;
        _platbox.enabled = true;
        hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        hurtbox.defense = 0;
        hurtbox.SetColliderSize(new Vector2(0.875f, 1f), Vector2.zero);
        hurtbox.poise = 0.5f;
        _hitbox.Deactivate(0f);
        _sprite.color = Color.white;
        _sprite.transform.localEulerAngles = Vector3.zero;
        _sprite.transform.localScale = Vector3.one;
        _chain_length = 4f;
        _string_transform.localScale = new Vector3(1f, 0.1f, 1f);
        _string_transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        _joint.connectedAnchor = _transform.position;
        _joint.distance = 4f;
        _joint.maxDistanceOnly = true;
        _rb.mass = 2f;
        _rb.drag = 0.5f;
        _rb.gravityScale = 4f;
        // Caps the rope at 4. The 4-unit move below puts the bag at the rope's end.
        _P1Spider_EnableFreeFall(true);
        _anim.SetInteger(GL.anim, 8);
        _anim.speed = 1f;
        _wait_time = 0f;
        // Starts with no delayed report pending. See _STATE_SpdBag.
        hp = 0;
        StateFn = new Action(_STATE_SpdBag);
        _transform.position = new Vector3(_transform.position.x, _transform.position.y - 4f, 0f);
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Unity returns the fixed step from Time.deltaTime, so this timer
        // counts physics time.
        _wait_time += Time.deltaTime;
        if (StateFn != null)
        {
            StateFn();
        }
    }

    private void Update()
    {
        _P1Spider_MaintainWeb();
    }

    /// <summary>
    /// Punching bag state: it only turns the sprite to follow the direction of the rope.
    /// </summary>
    private void _STATE_Nothing()
    {
        float f = GL.M_Vector2ToAngle(new Vector2(_transform.position.x - _joint.connectedAnchor.x, _transform.position.y - _joint.connectedAnchor.y));
        _sprite.transform.localEulerAngles = new Vector3(0f, 0f, f + 90f);
    }

    private void _STATE_SpdBag()
    {
        float f = GL.M_Vector2ToAngle(new Vector2(_transform.position.x - _joint.connectedAnchor.x, _transform.position.y - _joint.connectedAnchor.y));
        _sprite.transform.localEulerAngles = new Vector3(0f, 0f, f + 90f);
        // A light hit sets hp to 1 and resets the timer. If no other hit arrives within 2.5 s, the
        // bag sends instruction 0, which is the same result a non-light hit sends at once.
        if (hp == 1 && _wait_time > 2.5f)
        {
            hp = 0;
            PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[0], Vector3.zero);
        }
    }

    /// <summary>
    /// Checks for the player only every 0.2 s. The sight box is 4 wide and reaches one unit past
    /// the rope's length downward.
    /// </summary>
    private void _P1Spider_AmbushWait()
    {
        if (_wait_time < 0.2f)
        {
            return;
        }
        _wait_time = 0f;
        // On a sighting the hitbox goes live for the whole drop, bottom pause and climb, and is
        // turned off only when the spider is back at the anchor.
        if (GL.E_SightBox(_transform.position, new Vector2(4f, _chain_length + 1f), DIRECTION.DOWN, GL.mask_PLAYER))
        {
            _hitbox.Activate(50f, 0f);
            StateFn = new Action(_P1Spider_Descending);
            PT2.sound_g.PlayUncommonSfx("p1_spider_drop", _transform.position, 1f, 0.5f, 1f, 0f);
            _anim.speed = 2f;
        }
    }

    private void _P1Spider_Descending()
    {
        // The body is kinematic here, so it is moved directly at 12 units per second. A 6-unit
        // rope takes about 0.5 s.
        _transform.position += new Vector3(0f, -12f * Time.deltaTime, 0f);
        float anchor_dist = Vector2.Distance(_transform.position, _joint.connectedAnchor);
        if (anchor_dist >= _chain_length)
        {
            // BottomWait leaves at a timer above 4, so starting at 2 gives about a 2-second pause
            // after a drop. A hit resets the timer to 0 instead, for a 4-second pause.
            _wait_time = 2f;
            StateFn = new Action(_P1Spider_BottomWait);
        }
    }

    private void _P1Spider_BottomWait()
    {
        float f = GL.M_Vector2ToAngle(new Vector2(_transform.position.x - _joint.connectedAnchor.x, _transform.position.y - _joint.connectedAnchor.y));
        _sprite.transform.localEulerAngles = new Vector3(0f, 0f, f + 90f);
        if (_wait_time > 4f)
        {
            // The climb starts only once the body is within 0.1 horizontally of the anchor. A
            // spider knocked into a swing waits until the swing passes under the anchor.
            float anchor_dx = Mathf.Abs(_joint.connectedAnchor.x - _transform.position.x);
            if (anchor_dx < 0.1f)
            {
                _wait_time = 0f;
                _rb.velocity = Vector2.zero;
                // Snaps x onto the anchor and turns off physics, so the climb is a straight
                // vertical line.
                _transform.position = new Vector3(_joint.connectedAnchor.x, _transform.position.y, _transform.position.z);
                _P1Spider_EnableFreeFall(false);
                PT2.sound_g.PlayUncommonSfx("p1_spider_rewind", _transform.position, 1f, 0.5f, 1f, 0f);
                _sprite.transform.localEulerAngles = Vector3.zero;
                StateFn = new Action(_P1Spider_Ascending);
            }
        }
    }

    private void _P1Spider_Ascending()
    {
        _transform.position += new Vector3(0f, 4f * Time.deltaTime, 0f);
        if (_transform.position.y >= _joint.connectedAnchor.y)
        {
            // A negative start makes the next sight check wait 0.45 s, because AmbushWait needs
            // the timer to reach 0.2.
            _wait_time = -0.25f;
            _hitbox.Deactivate(0f);
            _anim.speed = 0.1f;
            StateFn = new Action(_P1Spider_AmbushWait);
        }
    }

    /// <summary>
    /// Switches between a dynamic body on the rope and a kinematic body with the joint off. With
    /// maxDistanceOnly the joint acts as a slack rope.
    /// </summary>
    private void _P1Spider_EnableFreeFall(bool enabled)
    {
        if (enabled)
        {
            _rb.isKinematic = false;
            _joint.enabled = true;
            // The spider's rope is set to its current distance from the anchor, with a minimum of
            // 3. A spider hit 1 unit below the anchor gets a 3-unit rope and falls before the rope
            // goes taut.
            float rope_length = Vector2.Distance(_joint.connectedAnchor, _transform.position);
            if (rope_length < 3f)
            {
                rope_length = 3f;
            }
            _joint.distance = rope_length;
            if (_type == JointCritterLogic.CRITTER_TYPE.PUNCHING_BAG)
            {
                _joint.distance = 2f;
            }
            if (_type == JointCritterLogic.CRITTER_TYPE.SPEED_BAG)
            {
                _joint.distance = 4f;
            }
        }
        else
        {
            _rb.isKinematic = true;
            _joint.enabled = false;
        }
    }

    private void _P1Spider_MaintainWeb()
    {
        // Delegates compare equal when they share a method and target, so this check matches the
        // ambush state. While waiting, the string keeps the short scale set by the initializer or
        // the last climb frame.
        if (StateFn == new Action(_P1Spider_AmbushWait))
        {
            return;
        }
        float f_angle = GL.M_Vector2ToAngle(new Vector2(_joint.connectedAnchor.x - _transform.position.x, _joint.connectedAnchor.y - _transform.position.y));
        float anchor_dist = Vector2.Distance(_transform.position, _joint.connectedAnchor);
        // The string sprite's y scale is the anchor distance, so the graphic is assumed to be one
        // unit long at scale 1.
        _string_transform.localScale = new Vector3(1f, anchor_dist, 1f);
        _string_transform.localEulerAngles = new Vector3(0f, 0f, f_angle - 90f);
    }

    public void InformStringEvent(string message)
    {
    }

    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            case 911:
            case 912:
                break;
        }
    }

    /// <summary>
    /// Any type other than spider or punching bag is handled as a speed bag. A true result means
    /// the critter was defeated and recycled.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (_type == JointCritterLogic.CRITTER_TYPE.P1_SPIDER)
        {
            return _P1_SpiderAttackResult(attack_result);
        }
        if (_type == JointCritterLogic.CRITTER_TYPE.PUNCHING_BAG)
        {
            return _P1_PunchingBagAttackResult(attack_result);
        }
        return _P1_SpeedBagAttackResult(attack_result);
    }

    private bool _P1_PunchingBagAttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL, null);
        hp -= attack_result.final_damage_transferred;
        if (hp <= 0)
        {
            // If the pool already holds this object, the hit is ignored. That keeps defeat
            // effects, the save write and the carcass from happening twice.
            if (ObjectPool.IsARecycled(base.gameObject))
            {
                return false;
            }
            PT2.sound_g.PlayCommonSfx(208, _transform.position, 1f, 0f, 1.1f, 0f);
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 6, Vector2.zero, DIRECTION.UP, "eebd7a", false);
            // Armored bags have defense 5 from the initializer, so a nonzero defense chooses the
            // armored carcass.
            PT2.item_gen.CreateCarcass((hurtbox.defense != 0) ? -65 : -64, _transform.position, 3f * attack_result.knock_back, false, false, null, "B79FB1");
            base.gameObject.Recycle();
            return true;
        }
        // Damage frames: hp from 40 to 71 shows state 2 (5 if armored), and hp below 40 shows 3 (6
        // if armored). From 72 to 100 the frame chosen at setup stays.
        if (hp < 72)
        {
            if (hp >= 40)
            {
                _anim.SetInteger(GL.anim, (hurtbox.defense != 0) ? 5 : 2);
            }
            else
            {
                _anim.SetInteger(GL.anim, (hurtbox.defense != 0) ? 6 : 3);
            }
        }
        // The tint grows with damage taken. At hp 60 the colour is 40% of the way from white to
        // the hurt colour.
        _sprite.color = Color.Lerp(Color.white, GL.C_HexToColor("D1B8B5", byte.MaxValue), 1f - (float)hp / 100f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 2, Vector2.zero, DIRECTION.UP, "eebd7a", false);
        _wait_time = 0f;
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.1f, 2, LeanTweenType.linear, null, 0f);
        _rb.velocity = attack_result.knock_back;
        return false;
    }

    private bool _P1_SpeedBagAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Light hits report through instruction 1 and arm the delayed check in _STATE_SpdBag.
        // Other hits send instruction 0 at once and clear any pending flag.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.LIGHT))
        {
            PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[1], Vector3.zero);
            hp = 1;
            _wait_time = 0f;
        }
        else
        {
            PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[0], Vector3.zero);
            hp = 0;
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 2, Vector2.zero, DIRECTION.UP, "eebd7a", false);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.1f, 2, LeanTweenType.linear, null, 0f);
        // Knockback is scaled by a random factor from 1.25 to 2.25.
        _rb.velocity = (1.25f + UnityEngine.Random.value) * attack_result.knock_back;
        return false;
    }

    private bool _P1_SpiderAttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL, null);
        hp -= attack_result.final_damage_transferred;
        if (hp <= 0)
        {
            if (ObjectPool.IsARecycled(base.gameObject))
            {
                return false;
            }
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260", false);
            PT2.sound_g.PlayUncommonSfx("p1_spider_death", _transform.position, 1f, 0.5f, 1f, 0f);
            PT2.item_gen.CreateCarcass(-3, _transform.position, 1.5f * attack_result.knock_back, false, false, "P1_SPIDER", null);
            base.gameObject.Recycle();
            return true;
        }
        // A spider that survives a hit drops onto its rope and swings dynamically with its hitbox
        // live. It then waits in BottomWait until the timer passes 4 and the swing has settled
        // under the anchor before it climbs back.
        _P1Spider_EnableFreeFall(true);
        _hitbox.Activate(50f, 0f);
        _wait_time = 0f;
        StateFn = new Action(_P1Spider_BottomWait);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear, null, 0f);
        _rb.velocity = 1.5f * attack_result.knock_back;
        return false;
    }

    private enum CRITTER_TYPE
    {
        P1_SPIDER,
        PUNCHING_BAG,
        SPEED_BAG
    }
}
