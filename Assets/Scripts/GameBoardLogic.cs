/*
 * Drives a board's score and timer panels. Each panel is parked off to the left on Awake. ScoreSet
 * or TimerSet slides it to the middle at double size, and 2.5 seconds later it eases into its
 * corner at normal size. Score changes go through ScoreAdd, which reformats the text, counts a run
 * of positive additions and plays a short pulse. The timer moves only after TimerStart picks a
 * direction from the current value; Update then advances it each frame until TimerStop or zero.
 * The dismiss methods fly panels upward and reset them, while DismissOnLevelLoad cancels pending
 * tweens and resets at once.
 */
using System;
using UnityEngine;
using TMPro;

// Holds info about a gameplay board
// If you're looking to store things in a "level manager" script, this ain't it - this thing gets destroyed on scene switch
public class GameBoardLogic : MonoBehaviour {

    /// <summary>
    /// Local positions for the timer panel: parked off to the left, the centered spot of the entry
    /// slide, and the corner it settles in.
    /// </summary>
    private static Vector3 _TIMER_OFFSCREEN_POS = new Vector3(-25f, 3f, 0f);
    private static Vector3 _TIMER_ONSCREEN_START = new Vector3(0f, 3f, 0f);
    private static Vector3 _TIMER_ONSCREEN_FINAL = new Vector3(-16f, 7f, 0f);

    private static Vector3 _SCORE_OFFSCREEN_POS = new Vector3(-25f, 0f, 0f);
    private static Vector3 _SCORE_ONSCREEN_START = new Vector3(0f, -1f, 0f);
    private static Vector3 _SCORE_ONSCREEN_FINAL = new Vector3(-16f, 4.5f, 0f);
    /// <summary>
    /// Local Y the panels rise to when dismissed; the score panel goes 3 units higher, to 19.
    /// </summary>
    private float _DISMISS_OFFSCREEN_Y = 16f;

    // Transform
    private Transform _transform;

    // Timer chunk
    public Transform   timer_transform;  // Figured I'd expose these to the inspector - use public to set
    public TextMeshPro timer_text;
    public SpriteRenderer timer_bg;    
    /// <summary>
    /// Set by TimerSet and cleared when a dismiss completes; DismissOnLevelLoad reads it to decide
    /// whether the timer needs an instant reset.
    /// </summary>
    private bool _timer_is_active;

    private float _timer_value;    
    private TIMER_STATE _curr_timer_state;
    private enum TIMER_STATE { STOPPED, COUNTING_UP, COUNTING_DOWN }
    /// <summary>
    /// Drops by frame time on each blink update; the text alpha flips when it reaches zero, and it
    /// is then reset to 0.2 seconds.
    /// </summary>
    private float _timer_blink_wait_time;    
    /// <summary>
    /// Keeps the final-seconds blink from starting more than once per TimerSet.
    /// </summary>
    private bool _timer_blink_tween_active;

    // Score chunk
    public Transform   score_transform;
    public TextMeshPro score_text;
    public SpriteRenderer score_bg;
    private bool  _score_display_active;
    private string _score_display_format;
    private int _score_value = 0;
    /// <summary>
    /// Number of consecutive positive ScoreAdd calls; any zero or negative addition resets it.
    /// </summary>
    public int   score_combo = 0;    

    /// <summary>
    /// Starting tint of the pulse after a score change, which _ScoreJuicingTween fades to white.
    /// </summary>
    private Color _score_tween_color;

    void Awake() {
        _transform = transform;
        score_transform.localPosition = _SCORE_OFFSCREEN_POS;
        timer_transform.localPosition = _TIMER_OFFSCREEN_POS;
        _curr_timer_state = TIMER_STATE.STOPPED;
        // ScoreSet replaces this with a composite format sized to its initial text.
        _score_display_format = "0000";
    }

    public void ScoreSet(string initial_score_display) {

        _score_value = 0;
        score_combo  = 0;

        score_text.text = initial_score_display;
        // Makes TextMeshPro lay out the new text now, so preferredWidth below reflects it.
        score_text.ForceMeshUpdate();

        // Background width is half the text's preferred width plus 0.735 padding; height stays
        // 0.625.
        score_bg.size = new Vector2((score_text.preferredWidth / 2f) + 0.735f, 0.625f);

        // The initial text's length sets the zero padding: "0000" gives "{0:D4}", so a score of 42
        // shows as "0042".
        _score_display_format = "{0:D" + initial_score_display.Length + "}";
        _score_display_active = true;
        score_transform.localPosition = _SCORE_OFFSCREEN_POS;
        score_transform.localScale = 2f * Vector3.one;
        // Slides to center in 0.5 s. The next two tweens wait 2.5 s, then move to the corner and
        // shrink from 2x to 1x together. Estimated time makes these tweens independent of
        // Time.timeScale.
        LeanTween.moveLocal(    score_transform.gameObject, _SCORE_ONSCREEN_START, 0.5f).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true );
        LeanTween.moveLocal(    score_transform.gameObject, _SCORE_ONSCREEN_FINAL, 0.5f).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true ).setDelay( 2.5f );
        LeanTween.scale(        score_transform.gameObject, Vector3.one,           0.5f).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true ).setDelay( 2.5f );
    }

    public void ScoreAdd( int points_to_add, bool disallow_negative = false ) {
        _score_value += points_to_add;
        // With disallow_negative the total clamps at zero, so 5 plus -20 gives 0 rather than -15.
        if (disallow_negative && _score_value < 0) {
            _score_value = 0;
        }

        score_text.text = string.Format( _score_display_format, _score_value );

        // Zero counts as a loss here: red tint, no shake, and the combo resets.
        _score_tween_color = (points_to_add > 0) ? Color.cyan : Color.red;

        if (points_to_add < 0) {
            PT2.juicer.J_ShakeAdvanced( score_text.transform, new Vector3( 0f, -0.15f, 0f ), 0.25f, 0.0625f, 0, false, LeanTweenType.linear );            
        }

        // A 0.2 s tween from 0 to 1 drives the pulse and the color fade.
        LeanTween.value( score_text.gameObject, _ScoreJuicingTween, 0f, 1f, 0.2f );

        // Combo
        if (points_to_add > 0) {
            ++score_combo;            
        }
        else {           
            score_combo = 0;
        }

    }

    /// <summary>
    /// True when the score is at least amount, equality included.
    /// </summary>
    public bool ScoreGreaterThan( int amount ) {
        return _score_value >= amount;
    }

    private void _ScoreJuicingTween(float time_in_tween) {
        // The sine over 0..1 peaks at the midpoint. Vertical scale therefore rises from 1 to 1.2
        // at 0.1 s and returns to 1, while the tint fades to white.
        float sine_val = Mathf.Sin( time_in_tween * Mathf.PI * 1f );
        score_text.transform.localScale = new Vector3( 1f, 1f + (0.2f * sine_val), 1f );
        score_text.color = Color.Lerp( _score_tween_color, Color.white, time_in_tween );
    }

    public void ScoreDismiss() {
        // Returns to center at 2x, then after 2.5 s rises to Y 19. Only the completion handler
        // resets the position and clears the active flag.
        LeanTween.moveLocal( score_transform.gameObject, _SCORE_ONSCREEN_START,                                                     0.5f ).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true );
        LeanTween.scale(     score_transform.gameObject, 2f * Vector3.one,                                                          0.5f ).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true );
        LeanTween.moveLocalY(score_transform.gameObject, _DISMISS_OFFSCREEN_Y + 3f,                    0.5f ).setEase( LeanTweenType.easeInQuad ).setUseEstimatedTime( true ).setDelay( 2.5f ).setOnComplete( _ScoreDismissComplete );
    }

    private void _ScoreDismissComplete() {
        score_transform.localScale = Vector3.one;
        score_transform.localPosition = _SCORE_OFFSCREEN_POS;
        _score_display_active = false;
    }

    public void TimerDismiss() {
        // Unlike the score panel, the timer rises at once, with no return to center.
        LeanTween.moveLocalY( timer_transform.gameObject, _DISMISS_OFFSCREEN_Y, 0.5f).setEase( LeanTweenType.easeInQuad ).setUseEstimatedTime( true ).setOnComplete( _TimerDismissComplete );
    }

    private void _TimerDismissComplete() {
        timer_transform.localScale = Vector3.one;
        timer_transform.localPosition = _TIMER_OFFSCREEN_POS;
        _timer_is_active = false;

    }

    // TIMER METHODS BELOW
    public void TimerSet( float seconds ) {

        _timer_is_active = true;        

        // Snaps off to the left at 2x so every entry slide starts from the same place.
        timer_transform.localPosition = _TIMER_OFFSCREEN_POS;
        timer_transform.localScale = 2f * Vector3.one;
        LeanTween.moveLocal(   timer_transform.gameObject, _TIMER_ONSCREEN_START,        0.5f).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime(true);
        LeanTween.moveLocal(   timer_transform.gameObject, _TIMER_ONSCREEN_FINAL,        0.5f).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime(true).setDelay( 2.5f );
        LeanTween.scale(       timer_transform.gameObject, Vector3.one,                  0.5f).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime(true).setDelay( 2.5f );
        _timer_value = seconds;
        // Clears the flag so the final-seconds blink can fire again for this timer.
        _timer_blink_tween_active = false;
        _UpdateTimerDisplay();
        // A 1.5 s intro blink after a 0.7 s delay.
        _StartTimerBlinkTween( 1.5f, 0.7f );
        // Sized the same way as the score background, from the text just set.
        timer_bg.size = new Vector2((timer_text.preferredWidth / 2f) + 0.735f, 0.625f);
    }

    public void TimerStart() {
        // A positive value counts down to zero; zero or less counts up from it, like a stopwatch.
        if (_timer_value > 0f) {
            _curr_timer_state = TIMER_STATE.COUNTING_DOWN;
        }
        else {
            _curr_timer_state = TIMER_STATE.COUNTING_UP;
        }
    }    

    public void TimerStop() {
        _curr_timer_state = TIMER_STATE.STOPPED;
    }

    private void _UpdateTimerDisplay() {        
        System.TimeSpan time = System.TimeSpan.FromSeconds( _timer_value );
        // Shows minutes, seconds and hundredths. For example, 75.456 s gives 1 minute, 15 seconds
        // and 456 ms, which is floored to 45, so the text is "01:15:45".
        string as_str = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Minutes, time.Seconds, Mathf.FloorToInt(time.Milliseconds / 10f) );
        timer_text.text = as_str;
    }

    private void _TimerStateFn() {

        // Called every frame.
        switch (_curr_timer_state) {
            case TIMER_STATE.STOPPED:
                break;
            case TIMER_STATE.COUNTING_DOWN:
                _timer_value -= Time.deltaTime;

                // Once the value falls under 4 s, a 4 s blink starts and covers the rest of the
                // count.
                if (!_timer_blink_tween_active && _timer_value < 4f) {
                    _timer_blink_tween_active = true;
                    _StartTimerBlinkTween( 4f );
                }

                // Clamps any overshoot so the display ends at 00:00:00, and the timer stops
                // itself.
                if (_timer_value <= 0f) {
                    _timer_value = 0f;
                    _curr_timer_state = TIMER_STATE.STOPPED;
                }

                _UpdateTimerDisplay();

                break;
            case TIMER_STATE.COUNTING_UP:
                _timer_value += Time.deltaTime;

                _UpdateTimerDisplay();

                break;
        }        
    }

    private void _StartTimerBlinkTween( float duration, float initial_delay = 0f ) {
        // Tweens a value over duration seconds only to get a per-frame callback; the end handler
        // restores opaque white.
        LeanTween.value( timer_transform.gameObject, _TimerBlinkTween_Update, 0f, duration, duration ).setOnComplete( _TimerBlinkTween_OnComplete ).setDelay( initial_delay );
    }

    private void _TimerBlinkTween_Update( float time_in_tween ) {

        _timer_blink_wait_time -= Time.deltaTime;

        if (_timer_blink_wait_time > 0f) { return; }

        // Toggles between opaque white and white at 35% alpha; any other color switches to opaque
        // white.
        if (timer_text.color == Color.white) {
            timer_text.color = new Color( 1f, 1f, 1f, 0.35f );
        }
        else {
            timer_text.color = Color.white;
        }

        _timer_blink_wait_time = 0.2f;
    }

    private void _TimerBlinkTween_OnComplete() {
        timer_text.color = Color.white;
    }

    void Update () {
        _TimerStateFn();
	}

    public void DismissOnLevelLoad() {
        // Cancelling first stops the delayed slides and their completion callbacks from running
        // after the instant reset below.
        LeanTween.cancel( timer_transform.gameObject );
        LeanTween.cancel( score_transform.gameObject );
        
        if (_timer_is_active) {
            TimerStop();
            _TimerDismissComplete();
        }
        if (_score_display_active) {
            _ScoreDismissComplete();
        }
    }
}
