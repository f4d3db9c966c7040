/*
 * Runs short-lived currency pickups. SetPickup picks the collider size, sprite and amount from the
 * pickup type and gives each pickup a lifetime of 14 to 16 seconds. FixedUpdate counts that down,
 * blinks the sprite ever faster in the last 6.5 seconds and recycles the object at zero.
 * Collisions play up to two bounce sounds. The pickup's effect and amount are public fields, read
 * outside this class.
 */
using System;
using UnityEngine;

/// <summary>
/// Source file for money pickups that decay over time
/// </summary>
[DisallowMultipleComponent]
public class PickupLogic : MonoBehaviour
{
    private Transform _transform;
    private SpriteRenderer _sprite;
    private BoxCollider2D _bc;
    private Rigidbody2D _rb;

    /// <summary>
    /// Seconds left before the pickup disappears.
    /// </summary>
    private float _life_time;
    /// <summary>
    /// Fixed steps until the next visibility toggle. The random start keeps pickups spawned
    /// together from blinking in step.
    /// </summary>
    private int _blink_counter;
    private int _num_bounces;
    private float _time_spawned;

    public enum PICKUP_CLASS {
        NONE,
        P1_RAI
    }
    public PICKUP_CLASS pickup_effect = PICKUP_CLASS.NONE;
    public int amount;
    
    public enum PICKUP_TYPE
    {
        P1_1_rai,
        P1_3_rai,
        P1_5_rai,
        P1_25_rai
    }
    
    private void Awake()
    {
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _bc = GetComponent<BoxCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Must be called on each spawn, because it resets the lifetime, bounce count and visibility
    /// that FixedUpdate changes. An unlisted type throws.
    /// </summary>
    public void SetPickup(PICKUP_TYPE pickup_type, Vector2 velocity, int sort_order_num = 80)
    {
        _life_time = 14f + 2f * UnityEngine.Random.value;
        _blink_counter = UnityEngine.Random.Range(0, 16);
        _num_bounces = 0;
        _time_spawned = Time.time;
        _rb.velocity = velocity;
        _sprite.enabled = true;
        _sprite.sortingOrder = sort_order_num;
        
        switch(pickup_type) {
            case PICKUP_TYPE.P1_1_rai:
                _bc.size = new Vector2(0.375f, 0.375f);
                _sprite.sprite = PT2.sprite_lib.p1_tiles[152];
                pickup_effect = PICKUP_CLASS.P1_RAI;
                amount = 1;
                break;
            case PICKUP_TYPE.P1_3_rai:
                _bc.size = new Vector2(0.5f, 0.5f);
                _sprite.sprite = PT2.sprite_lib.p1_tiles[153];
                pickup_effect = PICKUP_CLASS.P1_RAI;
                amount = 3;
                break;
            case PICKUP_TYPE.P1_5_rai:
                _bc.size = new Vector2(0.4375f, 0.625f);
                pickup_effect = PICKUP_CLASS.P1_RAI;
                _sprite.sprite = PT2.sprite_lib.p1_tiles[154];
                amount = 5;
                break;
            case PICKUP_TYPE.P1_25_rai:
                _bc.size = new Vector2(0.5f, 0.75f);
                pickup_effect = PICKUP_CLASS.P1_RAI;
                _sprite.sprite = PT2.sprite_lib.p1_tiles[155];
                amount = 25;
                break;
            default:
                throw new Exception("Unimplemented currency pickup type");
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Ignore if we have already bounced twice
        if(_num_bounces > 1) {
            return;
        }
        // Collisions within 0.15 seconds of spawning make no sound and do not count as bounces.
        if(Time.time - _time_spawned < 0.15f) {
            return;
        }

        float pitch_incr = 1f + 0.1f * _num_bounces;
        _num_bounces++;
        PT2.sound_g.PlayCommonSfx(136, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f));
    }

    /// <summary>
    /// Blink timing in fixed steps: with 3 or more seconds left, the sprite stays visible for 9 and
    /// hidden for 7. Between 1 and 3 seconds it is 6 and 4. Under 1 second it toggles every 2. The
    /// length is chosen after the toggle, so it depends on the new state.
    /// </summary>
    private void FixedUpdate()
    {
        _life_time -= Time.deltaTime;
        
        // Manage if disappearing
        if(_life_time < 6.5f) {
            // CHecl if disappeared
            if(_life_time <= 0f) {
                gameObject.Recycle();
                return;
            }
            
            _blink_counter--;
            if(_blink_counter <= 0) {
                _sprite.enabled = !_sprite.enabled;
                if(_life_time < 1f) {
                    _blink_counter = 2;
                }
                else if(_life_time < 3f) {
                    _blink_counter = _sprite.enabled ? 6 : 4;
                }
                else {
                    _blink_counter = _sprite.enabled ? 9 : 7;
                }
            }
        }
    }
}
