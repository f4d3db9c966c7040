/*
Custom particle representation to manage and update their animation, motion, and sizing
*/
using UnityEngine;

[DisallowMultipleComponent]
public class CustomParticleLogic : MonoBehaviour
{
    public static int PARTICLE_COUNTER = 0;
    
    public SpriteRenderer sprite;                   //sprite which outputs graphic representation of this particle
    public Transform      sprite_transform;         //sprite's transform
    public Transform      _transform;               //this particle's own transform
    
    private Animator _animator;                     //graphic's animator

    private BoxCollider2D _bc;                      //particle's toggleable colliders
    private Rigidbody2D _rb;                        //particle's rigidbody
    private float _particle_duration;               //this particle's maximum life
    private float _time_left;                       //how much longer this particle will last

    //used for specific particles:
    private bool _jitter_movement_x;                //throwable rope: jitter on the x axis to simulate wind

    //custom tweens:
    private bool _using_custom_motion;              //are we using hardcoded motion?
    private int _tween_type;                        //what kind of tween? used by a switch statement

    private Vector3 _start_pos,     //motion values for time-based tweens:  current to
                    _end_pos;
    private float _rotate_start,    //start to
                  _rotate_end;
    private Vector3 _min_scale, //scale from min..
                    _max_scale; //..to max
    private Vector3 _gravity_displacement;          //if we want this custom tween to also have accelleration due to gravity

    //color lerp support:
    private bool _using_color_lerp;                 //linearly apply color from start to end
    private Color _start_color, _end_color;         //initial color, ending color
    private float _cutoff_to_lerp;                  //when to begin linearly applying color

    private float _alpha_fade_threshold = 1f;       //want to make our particle fade in its final moments?

    private void Awake()
    {
        _transform = transform;
        sprite = GetComponentInChildren<SpriteRenderer>();
        sprite_transform = sprite.transform;        //sprite child's transform
        _animator = sprite.GetComponent<Animator>();//get the animator we use for graphics that use multiple sprites
        _rb = GetComponent<Rigidbody2D>();
        _bc = GetComponent<BoxCollider2D>();        //should be a secondary component and is toggled on and off later
        // Default order; SetRenderProperties can override it.
        sprite.sortingOrder = 3;                    //most particles will want to appear above the usual sorting order 2
    }

    public void SetGraphic_Static(int graphic_index, 
                                  Color sprite_color, 
                                  Vector3 local_scale,
                                  float rotation = 0f)
    {
        //loads a sprite from our custom particles library and sets the sprite's rendering settings accordingly
        PARTICLE_COUNTER++;
        // The animator is turned off so it cannot overwrite the static sprite.
        _animator.enabled = false;                                  //disable the animator
        sprite.sprite = PT2.sprite_lib.custom_particles[graphic_index]; //set sprite
        sprite.color = sprite_color;                                //coloring
        _transform.localScale = local_scale;                         //scalling
        _transform.eulerAngles = new Vector3(0f, 0f, rotation);      //rotation
        // Cleared so a colour lerp from a previous pooled use does not override the new colour;
        // call SetColorLerp after this to enable one.
        _using_color_lerp = false;
    }

    public void SetGraphic_Animated(int anim_to_play, 
                                    Color sprite_color, 
                                    Vector3 local_scale, 
                                    float anim_speed = 1f,
                                    float rotation = 0f)
    {
        //Uses one of this particle's animator's animations to animate on this particle's sprite
        PARTICLE_COUNTER++;
        // Only the animated path turns the collider and custom motion off; the static path leaves
        // both from the previous use.
        _bc.enabled = false;                                        //disable the collider
        _using_custom_motion = false;
        _animator.enabled = true;                                   //enable the animator
        _animator.speed = anim_speed;                               //animation play speed
        _animator.SetInteger(GL.anim, anim_to_play);    //play specific animation
        sprite.color = sprite_color;                                //coloring
        _transform.localScale = local_scale;                         //scaling
        _transform.eulerAngles = new Vector3(0f, 0f, rotation);      //rotation
        // Same reset as in the static path; SetColorLerp must follow this call.
        _using_color_lerp = false;
    }

    public void SetRenderProperties(int sort_layer,
                                    int sort_number,
                                    bool use_adaptive_light = false)
    {
        //an additional step into prepping rendering properties (typically for animations)
        sprite.sortingLayerID = sort_layer;
        sprite.sortingOrder = sort_number;

        if(use_adaptive_light)
        {
            sprite.material = PT2.light_eng.adaptive_light_group;
        }
        else
        {
            sprite.material = PT2.light_eng.always_bright_group;
        }
    }

    public void SetMotion_None(float particle_duration,
                               float alpha_fade_threshold)
    {
        //this particle simply stays where it is for a period of time
        _using_custom_motion = false;
        // Kinematic keeps gravity and collisions from moving a particle meant to stay put.
        _rb.isKinematic = true;
        _particle_duration = _time_left = particle_duration;
        _alpha_fade_threshold = alpha_fade_threshold;

        // Applies the fade right away when the whole life already sits inside the fade window, so
        // the first frame shows no full-alpha flash.
        if(_time_left < _alpha_fade_threshold)
        {
            sprite.color = new Color(sprite.color.r,
                                     sprite.color.g,
                                     sprite.color.b,
                                     _time_left / _alpha_fade_threshold);
        }
    }

    public void SetMotion_Box2DPhysics(int size_profile,
                                       PhysicsMaterial2D physics_material,
                                       Vector2 initial_velocity,
                                       float particle_duration,
                                       float alpha_fade_threshold,
                                       float gravity_scale,
                                       float torque_val,
                                       bool jitter_move_x = false)
    {
        //Uses box2d physics to move this particle during gameplay. 

        _using_custom_motion = false;                           //custom logic turned off
        _rb.isKinematic = false;
        // Velocity is set fresh, but angular velocity left from a previous use is only added to by
        // the torque.
        _rb.velocity = initial_velocity;                        //initial velocity
        _rb.gravityScale = gravity_scale;                       //use some portion of the box2d's pixels per unit
        _rb.AddTorque(torque_val);                              //usual physics applied

        _particle_duration = _time_left = particle_duration;    //how long
        _alpha_fade_threshold = alpha_fade_threshold;           //this particle will spend its final moments fading away into nothingness
        _jitter_movement_x = jitter_move_x;                     
        
        // Same immediate fade as in the no-motion setup.
        if(_time_left < _alpha_fade_threshold)
        {
            sprite.color = new Color(sprite.color.r,
                                     sprite.color.g,
                                     sprite.color.b,
                                     _time_left / _alpha_fade_threshold);
        }

        if(physics_material != null)
        {
            _bc.sharedMaterial = physics_material;              //some particles have a bouncy material, for example
        }

        // Unlisted profiles leave the collider's enabled state and size from its previous use in
        // the pool.
        switch(size_profile)                                    //sets typical sizing to colliders and sets their activation state
        {
            case 0:                                             //particle has no collider
                _bc.enabled = false;
                break;

            case 1:
                _bc.enabled = true;
                _bc.size = new Vector2(0.31f, 0.31f);
                break;

            case 2:
                _bc.enabled = true;
                _bc.size = new Vector2(0.1875f, 0.875f);
                break;

            case 3:
                _bc.enabled = true;
                _bc.size = new Vector2(0.43f, 0.3f);
                break;

            case 4:
                _bc.enabled = true;
                _bc.size = new Vector2(0.43f, 0.6f);
                break;

            case 5:
                _bc.enabled = true;
                _bc.size = new Vector2(0.8f, 0.5f);
                break;

            case 6:
                _bc.enabled = true;
                _bc.size = new Vector2(0.9375f, 0.75f);
                break;

            case 7:
                _bc.enabled = true;
                _bc.size = new Vector2(0.125f, 0.125f);
                break;

            case 17:
                _bc.enabled = true;
                _bc.size = new Vector2(0.31f, 0.31f);
                break;
        }
    }

    public void SetMotion_CustomTweens(Vector3 travel_distance,
                                       float particle_duration,
                                       float alpha_fade_threshold,
                                       float rotate_amt,
                                       Vector3 min_scale,
                                       Vector3 max_scale,
                                       float start_time_in_simulation,
                                       Vector3 gravity_displacement,
                                       int tween_type = 0)
    {
        //Sets up tweening motion for this particle. The motion is updated myself in a switch statement.
        _using_custom_motion = true;                        //we're overriding mechanic motion
        // Kinematic stops the rigidbody fighting the positions written each frame.
        _rb.isKinematic = true;                             //tween motion replaces box2d physics: turn it off

        // Start and end are taken from the current position, so place the particle before calling
        // this.
        _start_pos = _transform.position;//set current values to motion fields
        _end_pos = _transform.position + travel_distance;
        // Rotation lerps from the current z angle by rotate_amt degrees, which may exceed 360 for
        // several spins.
        _rotate_start = _transform.eulerAngles.z;
        _rotate_end = _rotate_start + rotate_amt;
        _min_scale = min_scale;
        _max_scale = max_scale;
        _gravity_displacement = gravity_displacement;
        _tween_type = tween_type;
        _alpha_fade_threshold = alpha_fade_threshold;

        _particle_duration = _time_left = particle_duration;
        // Starting part-way in shortens the life left while keeping the full duration, so
        // time_percent begins above 0 and tweens resume mid-curve.
        _time_left -= start_time_in_simulation;

        // Uses the shortened life left, so a late start can begin partly faded.
        if(_time_left < _alpha_fade_threshold)
        {
            sprite.color = new Color(sprite.color.r,
                                     sprite.color.g,
                                     sprite.color.b,
                                     _time_left / _alpha_fade_threshold);
        }
    }

    public void SetMotion_TweenDirect(int burst_type)
    {
        switch(burst_type)
        {
            case 0:
                // Both bursts run 0.2 seconds and squash the child sprite only, leaving the
                // particle transform to the motion code.
                LeanTween.SafeValue(_Tween_SplatBurst, 0f, 1f, 0.2f);
                break;

            case 1:
                LeanTween.SafeValue(_Tween_SharpBurst, 0f, 1f, 0.2f);
                break;
        }
    }

    public void SetColorLerp(Color start_color,
                             Color end_color,
                             float lerp_cutoff_time = 0f)
    {
        //our animation utility can perform color changes on particles as they progress in animation, doing so this way
        _using_color_lerp = true;
        _start_color = start_color;
        _end_color = end_color;
        _cutoff_to_lerp = lerp_cutoff_time;
        // Colour jumps to the start value now and holds until the cutoff fraction of life.
        sprite.color = start_color;
    }

    /// <summary>
    /// Per frame: counts down life, applies the colour lerp, custom tween or jitter, then fades and
    /// recycles. Nothing clamps time_percent, so it passes 1 once _time_left goes negative, and
    /// divides by zero if duration is 0.
    /// </summary>
    private void Update()
    {
        _time_left -= Time.deltaTime;
        float time_value_0 = (_particle_duration - _time_left);
        float time_percent = time_value_0 / _particle_duration;

        if(_using_color_lerp && time_percent > _cutoff_to_lerp)
        {
            // Rescales the remaining lifetime to 0..1. Example: cutoff 0.5 at 75% life gives t =
            // 0.25 / 0.5 = 0.5. A cutoff of 1 never enters, since time_percent must exceed it.
            float t = (time_percent - _cutoff_to_lerp) / (1f - _cutoff_to_lerp);
            sprite.color = Color.Lerp(_start_color,
                                      _end_color,
                                      t);
        }

        if(_using_custom_motion)                                            //evaluate hardcoded tweens
        {
            // Types 1-3 remap time_percent through an easing curve; any other type, 5 included,
            // keeps the linear percent.
            switch(_tween_type)
            {
                case 1:                                                     //ease out quadratic
                    time_percent = GL.EQ_EaseOutQuad(time_value_0, 0f, 1f, _particle_duration);
                    break;

                case 2:                                                     //ease in-out circular
                    time_percent = GL.EQ_EaseInOutCirc(time_value_0, 0f, 1f, _particle_duration);
                    break;

                case 3:                                                     //sine back and forth
                    time_percent = GL.EQ_SineBackAndForth(time_value_0, _particle_duration);
                    break;
            }

            //use this tween to interpolate the scale
            if(_tween_type == 5)                                            //flourish has a unique one-sided bounce scaling effect
            {
                // Grows linearly to full _max_scale by time_percent 0.4 (0.4 * 2.5 = 1), then
                // holds; it never shrinks back.
                _transform.localScale = Mathf.Min(1f, time_percent * 2.5f) * _max_scale;
            }
            else                                                            //typically, use curve to affect scaling tween
            {
                // Sine of 0..PI rises 0 to 1 and back to 0, so scale starts at min, peaks at max
                // at the curve midpoint and returns to min.
                float scalar = Mathf.Sin(time_percent * Mathf.PI);          //this 'sine' gives us the used-in-gameplay pulsing effects we see
                _transform.localScale = Vector3.Lerp(_min_scale,
                                                 _max_scale,
                                                 scalar);
            }

            _transform.eulerAngles = new Vector3(0f, 0f,
                                            Mathf.Lerp(_rotate_start,
                                                       _rotate_end,
                                                       time_percent));

            // Gravity term grows as time_percent * elapsed seconds, so it is roughly quadratic in
            // time. Example: duration 1, halfway gives 0.5 * 0.5 = 0.25 of _gravity_displacement,
            // and the end gives the full amount.
            Vector3 grav_effect = time_percent * time_value_0 * _gravity_displacement;
            _transform.position = Vector3.Lerp(_start_pos,
                                               _end_pos,
                                               time_percent) + grav_effect;
        }
        else
        {
            // Flips x velocity on about 5% of frames, so jitter frequency depends on frame rate.
            if(_jitter_movement_x && Random.value > 0.95f)            //some particles don't need hardcoded motion to be jittery
            {
                _rb.velocity = new Vector2(-_rb.velocity.x, _rb.velocity.y);
            }
        }

        // Alpha is _time_left / threshold, so it falls from 1 to 0 over the last threshold
        // seconds. Example: threshold 0.5 and 0.25 left gives alpha 0.5.
        if(_time_left < _alpha_fade_threshold)
        {
            // The decrement pairs with the increment in the SetGraphic methods, so each particle
            // must be given a graphic exactly once per use.
            if(_time_left < 0f)                                             //tween/setup appropriately and recycle when outside of time limits
            {
                PARTICLE_COUNTER--;
                // Cleared so a pooled particle shows no stale image before its next SetGraphic
                // call.
                sprite.sprite = null;                                       //get rid of sprite
                gameObject.Recycle();                                       //recycle this particle
            }
            else                                                            //particle color fade
            {
                sprite.color = new Color(sprite.color.r,
                                         sprite.color.g,
                                         sprite.color.b,
                                         _time_left / _alpha_fade_threshold);
            }
        }
    }

    private void _Tween_SplatBurst(float time_in_tween)
    {
        // One full sine period: the first half stretches vertically and narrows, the second widens
        // and flattens, ending at scale 1 when sin returns to 0.
        float sin = Mathf.Sin(time_in_tween * 2f * Mathf.PI);
        if(sin > 0)
        {
            sprite_transform.localScale = new Vector3(1f - 0.4f * sin,
                                                  1f + 3f * sin, 1f);
        }
        else
        {
            sprite_transform.localScale = new Vector3(1f - 3f * sin,
                                                  1f + 0.4f * sin, 1f);
        }
    }

    private void _Tween_SharpBurst(float time_in_tween)
    {
        float sin = Mathf.Sin(time_in_tween * 2f * Mathf.PI);
        if(sin > 0)
        {
            sprite_transform.localScale = new Vector3(1f - 0.8f * sin,
                                                  1f + 3f * sin, 1f);
        }
        else
        {
            sprite_transform.localScale = new Vector3(1f - 3f * sin,
                                                  1f + 0.8f * sin, 1f);
        }
    }
}
