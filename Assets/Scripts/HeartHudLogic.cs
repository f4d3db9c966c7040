/*
 * Runs a heart-shaped health display. The heart sprite beats on its own timer, its size and beat
 * rate follow the health fraction, and a number counts toward each new health value.
 * J_UpdateHealth is the entry point for health changes: it retargets the counter, rescales the
 * heart, and may start or stop a chain of warning beeps whose pitch falls each time. J_UpgradeFX
 * plays a timed sequence of spin, shrink, wobble and color flicker, chained through a delayed call
 * and completion callbacks. Awake must find the children by name before any of this runs.
 */
using System;
using UnityEngine;
using TMPro;

public class HeartHudLogic : MonoBehaviour {

    // Transforms
    private Transform _transform;
    private Transform _heart_graphic_transform;
    private SpriteRenderer _heart_graphic;
    private Transform _heart_outline_graphic_transform;
    private SpriteRenderer _heart_outline_graphic;
    /// <summary>
    /// Its text must always hold an integer, because J_UpdateHealth parses it as the starting
    /// count.
    /// </summary>
    private TextMeshPro hp_display;        

    private bool _use_pho1_hud;

	const float CONSTANT_SCALE_FACTOR = 1f;
	float   _heart_time;
	float   _prev_heart_scale;
	float   _heart_beat_time;
    /// <summary>
    /// Beeps left in the warning chain: 5 when a chain starts, 0 when idle or cancelled.
    /// </summary>
    int     _heart_sound_counter;
	Color   _heart_sprite_color;

    Color   _prev_hp_display_color;
    Color _new_hp_display_color;
    int _prev_hp_displayed;
    int _new_hp_to_display;
    /// <summary>
    /// Heart scale captured at each beat, so the pulse wobbles around the size the heart had at
    /// that moment.
    /// </summary>
    Vector3 _base_scale;

	void Awake() {

        // The heart's resting color, restored at the end of the upgrade flicker.
        _heart_sprite_color = GL.C_HexToColor("e95050", 255);

        _transform = transform;

		// Children are matched by exact name; a child that is not found leaves its fields null.
		foreach( Transform child in _transform ) {
			if (child.name == "HeartGraphic") {
				_heart_graphic_transform = child;
				_heart_graphic = child.GetComponent<SpriteRenderer>();
			}
            else if (child.name == "HeartOutlineGraphic") {
                _heart_outline_graphic_transform = child;
                _heart_outline_graphic = child.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "HPDisplay") {                
                // The HP text child fills the outline fields only while HeartOutlineGraphic has
                // not been found, so hierarchy order does not change what outline tweens and shakes
                // act on.
                if (_heart_outline_graphic_transform == null) {
                    _heart_outline_graphic_transform = child;
                    _heart_outline_graphic = child.GetComponent<SpriteRenderer>();
                }
                hp_display = child.GetComponent<TextMeshPro>();
            }
		}

		_prev_heart_scale = 1f;
		_heart_time = 0f;
		// Starts with a one-second beat; J_UpdateHealth changes the interval.
		_heart_beat_time = 1f;
	}

    void Update () {
		// Unscaled time keeps the beat going while Time.timeScale is slowed or zero.
		_heart_time += Time.unscaledDeltaTime;

        if (_heart_time > _heart_beat_time) {
            _heart_time = 0f;
            _base_scale = CONSTANT_SCALE_FACTOR*_prev_heart_scale*Vector3.one;
            // The pulse value runs from 0 to 2 over 0.25 s, covering one full sine cycle.
            LeanTween.value( _heart_graphic.gameObject, __ScaleSineTween, 0f, 2f, 0.25f ).setUseEstimatedTime( true );
        }
	}

    private void __ScaleSineTween( float time_in_tween ) {
        
        // The sine is damped by (2-t)/2. At t 0.5 the heart widens and flattens by 0.1125, at t
        // 1.5 it squashes the other way by 0.0375, and at 2 it is back at base.
        float magnitude = Mathf.Sin( time_in_tween * Mathf.PI )*0.15f;
        magnitude = magnitude * (2f - time_in_tween) / 2f;

        _heart_graphic.transform.localScale = new Vector3( _base_scale.x + magnitude, _base_scale.y - magnitude, _base_scale.z );
    }

	public void J_UpdateHealth( int new_hp_val, int max_hp, bool shake = false, bool from_file_open = false ) {

		// For example, 30 of 100 gives 0.3.
		float new_scale = new_hp_val / (float)(max_hp);

        if (new_scale >= 1f) {
            _new_hp_display_color = GL.color_UI_blue;
        }
        else if (new_scale <= 0.15f) {
            _new_hp_display_color = Color.white;
        }
        else {
            _new_hp_display_color = Color.white;
        }

        _prev_hp_display_color = hp_display.color;
        // int.Parse throws on non-numeric text, so the shown value must stay an integer.
        _prev_hp_displayed     = int.Parse( hp_display.text );
        _new_hp_to_display     = new_hp_val;
        
        bool blare;
        
        if (from_file_open) {
            // On file open a low value warns even without a drop. Otherwise only a drop into low
            // health (under 10, or at most 15%) does.
            blare = (new_hp_val < 10 || new_scale <= 0.15f);
        }
        else {
            blare = (new_hp_val < 10 || new_scale <= 0.15f) && _new_hp_to_display < _prev_hp_displayed;
        }

        // A rise above both thresholds stops any warning chain still running.
        bool no_blare = (_new_hp_to_display > _prev_hp_displayed) && (new_scale >= 0.15f) && (new_hp_val > 10);

        // Restarts the count from the number currently shown, so rapid changes continue smoothly.
        LeanTween.cancel( hp_display.gameObject );
        LeanTween.value( hp_display.gameObject, _HpDisplayTween, 0f, 1f, 0.25f ).setUseEstimatedTime( true );

        if (new_scale > 1f) { new_scale = 1f; }
        // Clamped to 0.2..1 so the heart never vanishes; 5 of 100 still draws at 0.2.
        if (new_scale < 0.2f) { new_scale = 0.2f; }

        if (new_scale != _prev_heart_scale) {

            LeanTween.cancel( _heart_graphic.gameObject );
            LeanTween.scale( _heart_graphic_transform.gameObject, CONSTANT_SCALE_FACTOR * new_scale * Vector3.one, 0.15f ).setUseEstimatedTime( true );
            _prev_heart_scale = new_scale;

            // Lower health beats faster: the interval runs from 1.1 s at full health to 0.3 s at
            // the minimum. Setting the elapsed time 0.15 s short of it makes the next beat come
            // about 0.15 s later.
            _heart_beat_time = 0.1f + _prev_heart_scale;
            _heart_time = _heart_beat_time - 0.15f;
        }

        if (no_blare && _heart_sound_counter > 0) {
            LeanTween.cancel( _heart_outline_graphic.gameObject );
            _heart_sound_counter = 0;
        }
        else if (blare) {
            LeanTween.cancel( _heart_outline_graphic.gameObject );
            // The first beep plays now at pitch 1; each later beep fires at the end of a 1.25 s
            // tween.
            LeanTween.value( _heart_outline_graphic.gameObject, _HeartSoundTween, 0f, 1f, 1.25f ).setUseEstimatedTime( true );
            _heart_sound_counter = 5;
            PT2.sound_g.PlayGlobalCommonSfx( 0, 1f, 1f, 2 );
        }

        if (shake) {
            PT2.juicer.J_ShakeZero( _heart_graphic_transform,         0.25f, 0.0625f, LeanTweenType.linear );
            PT2.juicer.J_ShakeZero( _heart_outline_graphic_transform, 0.25f, 0.0625f, LeanTweenType.linear );
        }
    }

    public void ForceCancelBlareSfx() {
        LeanTween.cancel( _heart_outline_graphic.gameObject );
        _heart_sound_counter = 0;
        // Stops the beep in progress, using the same last argument 2 that the beeps are played
        // with.
        PT2.sound_g.StopGlobalSfx( 2 );
    }

    public void J_UpgradeFX () {
        PT2.sound_g.PlayGlobalCommonSfx( 185, 1f, 1f, 2 );
        LeanTween.scale( _transform.gameObject, 2f * Vector3.one, 1f ).setUseEstimatedTime( true );
        // 1080 degrees is three full turns in one second.
        LeanTween.rotateZ( base.gameObject, 1080f, 1f ).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true );
        PT2.screen_covers.HazeScreen( "ffb2b2", 1f, 0.75f, 1f );
        LeanTween.delayedCall( 1.5f, _UpgradeFX_step1 );
        // 3.75 s matches the sequence: a 1.5 s delay, a 0.25 s shrink and a 2 s color tween.
        PT2.director.DisallowPausingAndMenus( 3.75f );
    }

    private void _UpgradeFX_step1() {
        LeanTween.scale( base.gameObject, 1.5f * Vector3.one, 0.25f ).setOnComplete( _UpgradeFX_step2 ).setUseEstimatedTime( true );
    }

    private void _UpgradeFX_step2() {
        PT2.juicer.J_RotateSineWobble( _transform, 0.5f, 10f, 2, false, LeanTweenType.linear );
        LeanTween.value( base.gameObject, _HeartColorTween, 0f, 1f, 2f ).setUseEstimatedTime( true );
    }

    private void _HeartColorTween( float time_in_tween ) {
        // The exact end value sets the final colors outright.
        if (time_in_tween == 1f) {
            _heart_graphic.color = _heart_sprite_color;
            _heart_outline_graphic.color = Color.white;
        }
        else if (time_in_tween > 0.8f) {
            // The last 20% is remapped to 0..1, so 0.9 becomes 0.5. The heart blends from white to
            // its resting color, and the outline from black to white.
            time_in_tween = (time_in_tween - 0.8f)/0.2f;
            _heart_graphic.color = Color.Lerp( Color.white, _heart_sprite_color, time_in_tween );
            _heart_outline_graphic.color = Color.Lerp( Color.black, Color.white, time_in_tween );
        }
        else {
            // For the first 80%, both sprites switch to a new random color on every update.
            _heart_graphic.color = new Color( UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value );
            _heart_outline_graphic.color = _heart_graphic.color;
        }

    }

    private void _HpDisplayTween(float time_in_tween) {
        // A floored lerp: counting from 80 to 50, t 0.5 shows 65.
        hp_display.text = Mathf.FloorToInt( Mathf.Lerp( _prev_hp_displayed, _new_hp_to_display, time_in_tween ) ).ToString();
        hp_display.color = Color.Lerp( _prev_hp_display_color, _new_hp_display_color, time_in_tween );
    }

    private void _HeartSoundTween( float time_in_tween ) {
        if (time_in_tween == 1f) {

            // Prevent rogue call
            if (_heart_sound_counter <= 0) { return; }

            // Each beep drops the pitch by 0.15 as the counter runs down
            float pitch_to_use = 1f - ((6 - _heart_sound_counter) * 0.15f);
            // With the counter starting at 5, the chain plays pitches 0.85, 0.7, 0.55, 0.4 and
            // 0.25.
            PT2.sound_g.PlayGlobalCommonSfx( 0, pitch_to_use, 1f, 2 );

            // Continue the tween after a slight delay until counter hits zero
            _heart_sound_counter--;
            if (_heart_sound_counter > 0) {
                // Re-arms on the outline object, so cancelling tweens on that object ends the
                // chain.
                LeanTween.value( _heart_outline_graphic.gameObject, _HeartSoundTween, 0f, 1f, 1.25f ).setUseEstimatedTime( true );
            }
        }
    }

    public void OnScreen( bool is_on_screen ) {
        if (is_on_screen) {
            // The two positions differ only in Y.
            _transform.localPosition = new Vector3( -20f, 10.9f, 10f );
        }
        else {
            _transform.localPosition = new Vector3( -20f, 20.55f, 10f );
        }
    }
}
