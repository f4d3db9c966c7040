/*
 * Runs a ring-shaped fishing minigame in which the player aims an arrow at a moving arc, and hits
 * while aimed drain the fish's stamina. StartMiniGame reactivates the HUD, resets all per-fight
 * state and picks the arc width. FixedUpdate then turns the arrow from keyboard, mouse or stick
 * input, moves the arc toward a target that shifts each phase, sometimes flips it 180 degrees with
 * a HUD reversal, and scales the HUD in or out. QueryReelingStatus tests the aim, drains stamina
 * on a hit or sends a stamina-depleted command on a miss, and GameIsFinished reports when stamina
 * reaches zero.
 */
using UnityEngine;

public class FishingGameLogic : MonoBehaviour
{
	private Transform _transform;
	
	public Transform reverse_group;
	public Transform circle_transform;
	public SpriteRenderer circle_graphic;
	public SpriteRenderer circle_graphic2;
	
	public Transform section_transform;
	public SpriteRenderer section_graphic;
	
	public Transform arrow_transform;
	public SpriteRenderer arrow_graphic;

	public SpriteRenderer alert_graphic;
	
	public Transform fish_stamina_transform;
	public Transform fish_stamina_hp_bar;
	public Transform fish_stamina_shadow_bar;
	public SpriteRenderer fish_stamina_bg_bar;

	private Transform _fish_transform;
	
	private bool _anchor_on_right;
		
	private float _curr_fish_stamina;
	private float _max_fish_stamina;
	
	private float _move_variance;
	private float _section_move_target;
	private float _section_speed_degrees;
	
	/// <summary>
	/// Half of the arc's angular width; QueryReelingStatus uses it as the largest gap between arrow
	/// and arc that still counts as a hit.
	/// </summary>
	private float _half_section_width_degrees;
	
	/// <summary>
	/// Counts down by the fixed step; when it reaches zero the arc gets a new target and the phase
	/// restarts at _phase_duration.
	/// </summary>
	private float _phase_time_left;
	private float _phase_duration;
	
	private bool _alert_is_on;
	private int _alert_sfx_counter;
	
	/// <summary>
	/// Grace counter: set to 5 by a hit and to 15 by a reversal, it is spent one per missed query
	/// before misses send the depleted command, and new reversals are only allowed while it is
	/// above 3.
	/// </summary>
	private int _i_frames;
	
	private bool _control_stick_pressed;
	
	private float _time_minigame_began;
	
	private bool _reversed_HUD;
	
	/// <summary>
	/// While positive the arc turns at 12 degrees per step instead of _section_speed_degrees; it
	/// keeps decreasing below zero, and only its sign is read.
	/// </summary>
	private int _sudden_burst_frames;
	
	private float _reversal_chance;
	
	/// <summary>
	/// Either 0.4 or 0.6, so each fight leans slightly toward one turning direction.
	/// </summary>
	private float _move_clockwise_chance;
	
	/// <summary>
	/// Target angle in degrees for keyboard and mouse aiming; the arrow eases toward it each step.
	/// </summary>
	private float _keyboard_arrow_angle;
	
	public enum SECTION_WIDTH {DEGREES_90, DEGREES_45, DEGREES_22, DEGREES_11}
	
	private void Awake()
	{
		this._transform = this.transform;
	}
	
	// Use this for initialization
	void Start ()
	{
		// Starts hidden at zero scale so that the HUD grows in from nothing once fishing begins.
		this.gameObject.SetActive(false);
		this._transform.localScale = Vector3.zero;
	}
	
	public void StartMiniGame(Transform fish_transform, bool anchor_on_right, float fish_stamina, float movement_variance, float reversal_chance, float section_spd, float phase_duration, SECTION_WIDTH section_width)
	{
		this.gameObject.SetActive(true);
		
		this.alert_graphic.enabled = false;
		this._alert_is_on = false;
				
		this._time_minigame_began = Time.time;
		
		this._move_clockwise_chance = 0.4f + (Random.value < 0.5f ? 0.2f : 0f);
		
		this._reversal_chance = reversal_chance;
			
		this._keyboard_arrow_angle = 45.0f;
		PT2.director.control.ResetMouse();
		
		this.circle_graphic.color = Color.white;
		this.circle_graphic2.color = Color.clear;
		
		this._reversed_HUD = false;
		this.reverse_group.localEulerAngles = Vector3.zero;
		
		this.alert_graphic.transform.localEulerAngles = Vector3.zero;
		
		base.enabled = true;
		
		this._fish_transform = fish_transform;
		
		this._anchor_on_right = anchor_on_right;
		
		this._max_fish_stamina = this._curr_fish_stamina = fish_stamina;
		
		// Background width grows with stamina, e.g. stamina 100 gives 100 / 50 + 0.24914 =
		// 2.24914, while the hp bar scale is 100 / 25 = 4.
		float fish_stamina_bg_width = fish_stamina / 50.0f + 0.24914f;
		this.fish_stamina_bg_bar.size = new Vector2(fish_stamina_bg_width, 0.5f);
		
		this.fish_stamina_hp_bar.localScale = new Vector3(this._curr_fish_stamina / 25.0f, this.fish_stamina_hp_bar.localScale.y, this.fish_stamina_hp_bar.localScale.z);
		
		// The shadow bar starts level with the hp bar and later trails behind it.
		this.fish_stamina_shadow_bar.localScale = this.fish_stamina_hp_bar.localScale;

		
		this._move_variance = movement_variance;
		
		this._section_speed_degrees = section_spd;
		
		this._phase_duration = phase_duration;
		this._phase_time_left = phase_duration;
		
		this._alert_sfx_counter = 0;
		
		// The arc starts at a random angle, and its target is set to that angle so it stays still
		// until the first phase ends.
		this.section_transform.localEulerAngles = new Vector3(0f, 0f, 360.0f * Random.value);
		this._section_move_target = this.section_transform.localEulerAngles.z;
		
		// Any value not matched above falls into the narrowest case, a half-width of 5.625
		// degrees.
		switch(section_width)
		{

			case SECTION_WIDTH.DEGREES_90:
				this.section_graphic.sprite = PT2.sprite_lib.hud_sprites[57];
				this._half_section_width_degrees = 45.0f;
				break;
			
			case SECTION_WIDTH.DEGREES_45:
				this.section_graphic.sprite = PT2.sprite_lib.hud_sprites[58];
				this._half_section_width_degrees = 45.0f / 2.0f;
				break;
			
			case SECTION_WIDTH.DEGREES_22:
				this.section_graphic.sprite = PT2.sprite_lib.hud_sprites[59];
				this._half_section_width_degrees = 45.0f / 4.0f;
				break;
			
			case SECTION_WIDTH.DEGREES_11:
			default:
				this.section_graphic.sprite = PT2.sprite_lib.hud_sprites[60];
				this._half_section_width_degrees = 45.0f / 8.0f;
				break;
			
		}
		
	}
	
	/// <summary>
	/// Hides the HUD immediately and tells the player character to abort fishing.
	/// </summary>
	public void ForceQuit()
	{
		this.gameObject.SetActive(false);
		PT2.gale_script.SendGaleCommand(GALE_CMD.INTERRUPT_QUIT_FISHING, 0.0f);
	}
	
	public bool GameIsFinished()
	{
		return this._curr_fish_stamina <= 0.0f;
	}
	
	public bool QueryReelingStatus()
	{
		float arrow_local_z = this.arrow_transform.localEulerAngles.z;
		float section_local_z = this.section_transform.localEulerAngles.z;
		
		if (this._alert_is_on)
		{
			
			// While the alert is on, the sound plays and the icon toggles once every 9 calls, as
			// the counter cycles from 0 to 8.
			if (this._alert_sfx_counter == 0)
			{
				PT2.sound_g.PlayGlobalCommonSfx(222, 1.0f, 1.0f, 2);
				this.alert_graphic.enabled = !this.alert_graphic.enabled;
			}
			
			this._alert_sfx_counter++;
			if (this._alert_sfx_counter > 8)
			{
				this._alert_sfx_counter = 0;
			}
			
			// The alert clears itself once the stamina query no longer reports being nearly out.
			if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.NEARLY_OUT_OF_STAMINA) == false)
			{
				this._alert_sfx_counter = 0;
				this.alert_graphic.enabled = false;
				this._alert_is_on = false;
			}
		}
		
		
		// Stepping the arrow toward the arc by the half-width lands it exactly on the arc when it
		// was within range. Example: with a half-width of 22.5, an arrow 20 degrees off reaches
		// the arc (gap 0, hit), while one 30 degrees off stops 7.5 short (miss).
		arrow_local_z = Mathf.MoveTowardsAngle(arrow_local_z, section_local_z, this._half_section_width_degrees);
		
		if ( (this._control_stick_pressed) && (Mathf.Abs(Mathf.DeltaAngle(arrow_local_z, section_local_z)) < 1.0f) )
		{
			
			this.section_graphic.color =  Color.Lerp(this.section_graphic.color, Color.green, 0.25f);

			PT2.sound_g.SetPitchGaleLoopingSfx( 1.125f );
			
			// Each hit call drains one stamina point, clamped so GameIsFinished sees exactly zero.
			this._curr_fish_stamina--;
			if (this._curr_fish_stamina < 0.0f)
			{
				this._curr_fish_stamina = 0.0f;
			}
			
			this._i_frames = 5;
					
			return true;
			
		}
		else
		{
			
			this.section_graphic.color =  Color.Lerp(this.section_graphic.color, Color.red, 0.25f);
			PT2.sound_g.SetPitchGaleLoopingSfx( 0.875f );
			
			if (this._alert_is_on == false)
			{
				// The alert is only latched on a miss; once on, it is cleared by the check above.
				this._alert_is_on = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.NEARLY_OUT_OF_STAMINA);
			}
			
			// After a hit or reversal, misses first use up the remaining grace frames.
			if (this._i_frames > 0)
			{
				this._i_frames--;
			}
			else
			{
				
				// Misses in the first half second after StartMiniGame never cost the player
				// stamina.
				if ( (Time.time - this._time_minigame_began) > 0.5f )
				{
				
					// Gale fatigue check
					PT2.gale_script.SendGaleCommand(GALE_CMD.FISHING_DEPLETED_STAMINA, 0.0f);
					
				}
				
			}
			
			return false;
			
		}
		
		
	}
	
	void FixedUpdate ()
	{
	
		
		this._phase_time_left -= Time.deltaTime;
		
		float arrow_lerp;
		
		// Keyboard and mouse players always count as pressing, so only the arrow's angle decides a
		// hit.
		if (PT2.director.control.KeyboardIsPrimaryController())
		{
			
			arrow_lerp = Mathf.Lerp(this.arrow_transform.localScale.x, 1.0f, 0.5f);
			this.arrow_transform.localScale = new Vector3(arrow_lerp, 1f, 1f);
			
			this._control_stick_pressed = true;
						
			if (PT2.director.control.TrackMouseForFishing())
			{
				this._keyboard_arrow_angle = PT2.director.control.mouse_angle;
			}
			else
			{

				bool boosting = PT2.director.control.SPRINT_HELD;				
				// In the reversed HUD every direction is inverted so the arrow still turns the way
				// it appears on screen. Right wins over Down and Left over Up, but a horizontal
				// and a vertical key can act together. Sprint doubles the horizontal step from 2
				// to 4 degrees.
				if (this._reversed_HUD)
				{
					if (PT2.director.control.DPAD_R_HELD)
					{
						this._keyboard_arrow_angle += 2.0f + (boosting ? 2.0f : 0.0f);
					}
					else if (PT2.director.control.DPAD_D_HELD)
					{
						this._keyboard_arrow_angle += 4.0f;
					}
					
					if (PT2.director.control.DPAD_L_HELD)
					{
						this._keyboard_arrow_angle -= 2.0f + (boosting ? 2.0f : 0.0f);
					}
					else if (PT2.director.control.DPAD_U_HELD)
					{
						this._keyboard_arrow_angle -= 4.0f;
					}
				}
				else
				{
					if (PT2.director.control.DPAD_R_HELD)
					{
						this._keyboard_arrow_angle -= 2.0f + (boosting ? 2.0f : 0.0f);
					}
					else if (PT2.director.control.DPAD_D_HELD)
					{
						this._keyboard_arrow_angle -= 4.0f;
					}
					
					if (PT2.director.control.DPAD_L_HELD)
					{
						this._keyboard_arrow_angle += 2.0f + (boosting ? 2.0f : 0.0f);
					}
					else if (PT2.director.control.DPAD_U_HELD)
					{
						this._keyboard_arrow_angle += 4.0f;
					}
				}
				
			}
			
			
			// Covers half the remaining angle each step, taking the short way round.
			float arrow_local_z = Mathf.LerpAngle(this.arrow_transform.localEulerAngles.z, this._keyboard_arrow_angle, 0.5f);
			this.arrow_transform.localEulerAngles = new Vector3(0f, 0f, arrow_local_z);
			
		}
		else if (PT2.director.control.IsControlStickDeadZone(0.35f, true))
		{
			
			// Inside the dead zone the arrow shrinks toward 0.6 and counts as released, so no
			// query can hit.
			arrow_lerp = Mathf.Lerp(this.arrow_transform.localScale.x, 0.6f, 0.5f);
			this.arrow_transform.localScale = new Vector3(arrow_lerp, 1f, 1f);
			
			this._control_stick_pressed = false;
			
		}
		else
		{
			
			arrow_lerp = Mathf.Lerp(this.arrow_transform.localScale.x, 1.0f, 0.5f);
			this.arrow_transform.localScale = new Vector3(arrow_lerp, 1f, 1f);
			
			this._control_stick_pressed = true;
			
			// Stick direction in degrees, counterclockwise from the right-hand direction, the same
			// space as the arrow's z rotation.
			float new_angle = Mathf.Atan2(PT2.director.control.UP_DOWN_AXIS, PT2.director.control.LEFT_RIGHT_AXIS) * Mathf.Rad2Deg;
			float arrow_local_z = Mathf.LerpAngle(this.arrow_transform.localEulerAngles.z, new_angle, 0.5f);
			this.arrow_transform.localEulerAngles = new Vector3(0f, 0f, arrow_local_z);
			
		}
		
		// Arrow opacity follows its scale, so a released stick also dims it toward 0.6.
		this.arrow_graphic.color = new Color(1f, 1f, 1f, arrow_lerp);
		
		// The step that ends a phase only picks the next move; returning skips the arc motion, bar
		// update and HUD scaling until the next step.
		if (this._phase_time_left <= 0.0f)
		{
			
			this._phase_time_left = this._phase_duration;
						
			// A reversal needs both more than 3 grace frames and a roll under _reversal_chance;
			// otherwise the target shifts by the full or half movement variance.
			if ( (this._i_frames <= 3) || (Random.value >= this._reversal_chance) )
			{
				
				if (Random.value < this._move_clockwise_chance)
				{
				
					// Lowering z turns the arc clockwise.
					this._section_move_target += ( (Random.value < 0.5f) ? (-1.0f * this._move_variance) : (-0.5f * this._move_variance) );
				
				}
				else
				{
		
					this._section_move_target += ( (Random.value < 0.5f) ? (this._move_variance) : (0.5f * this._move_variance) );	
				
				}
				
			}
			else
			{
				
                // Sniper reversal
                this._sudden_burst_frames = 15;
				// Fifteen grace frames block another reversal until twelve misses have used them
				// up, and they spare the player those misses' stamina cost.
				this._i_frames = this._sudden_burst_frames;
				
                PT2.sound_g.PlayCommonSfx(184, this._transform.position, 1.0f, 0.0f, 1.250f, 0.0f);
                // Sends the arc to the opposite side of the ring, covered quickly at burst speed.
                this._section_move_target += 180.0f;
				
				PT2.camera_control.ActionRotate(0.85f, 8.0f, 1.0f, false);
				PT2.juicer.J_ShakeZero(this._fish_transform.GetComponentInChildren<SpriteRenderer>().transform, 0.300f, 0.0625f, LeanTweenType.easeOutQuad, null);
				
				if (this._reversed_HUD)
				{

					// Revert to standard HUD
					PT2.juicer.J_RotateTween(this.reverse_group, 360.0f, Vector3.zero, 0.300f, LeanTweenType.easeOutQuint, null, true);
					this.alert_graphic.transform.localEulerAngles = Vector3.zero;
					
					PT2.juicer.J_ColorLerp(this.circle_graphic, false, this.circle_graphic.color, Color.white, 0.25f, 0.0f, LeanTweenType.easeOutQuad, null, false, 1.0f);
					PT2.juicer.J_ColorLerp(this.circle_graphic2, false, this.circle_graphic2.color, Color.clear, 0.25f, 0.0f, LeanTweenType.easeOutQuad, null, false, 1.0f);
					
				}
				else
				{
					
					// When ACCESS_FISHING_NORM reports true the HUD is never rotated; it can still
					// revert from the reversed state above.
					if ( PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_FISHING_NORM) == false )
					{
						
						// Switch to reversed HUD
						PT2.juicer.J_RotateTween(this.reverse_group, 180.0f, new Vector3(0f, 0f, 180f), 0.300f, LeanTweenType.easeOutQuint, null, true);
						this.alert_graphic.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
						
						PT2.juicer.J_ColorLerp(this.circle_graphic, false, this.circle_graphic.color, Color.clear, 0.25f, 0.0f, LeanTweenType.easeOutQuad, null, false, 1.0f);
						PT2.juicer.J_ColorLerp(this.circle_graphic2, false, this.circle_graphic2.color, Color.white, 0.25f, 0.0f, LeanTweenType.easeOutQuad, null, false, 1.0f);
						
					}
					
				}
				
				// Flips only when the HUD was actually rotated, so keyboard directions keep
				// matching what is on screen when ACCESS_FISHING_NORM skipped the rotation.
				if ( (this._reversed_HUD) || (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_FISHING_NORM) == false) )
				{
					this._reversed_HUD = !this._reversed_HUD;
				}
				
			}
			
			return;
		
		}
						
		// Takes the shorter way toward the target, so a 180-degree jump may turn either way.
		float section_local_z = Mathf.MoveTowardsAngle(this.section_transform.localEulerAngles.z, this._section_move_target, ( (this._sudden_burst_frames > 0) ? (12.0f) : (this._section_speed_degrees) ) );
		this.section_transform.localEulerAngles = new Vector3(0f, 0f, section_local_z);
		
		this._sudden_burst_frames--;
		
		// Bar scale is stamina / 25, matching the value set in StartMiniGame.
		this.fish_stamina_hp_bar.localScale = new Vector3(this._curr_fish_stamina / 25.0f, this.fish_stamina_hp_bar.localScale.y, this.fish_stamina_hp_bar.localScale.z);
		
		float shadow_bar_dist = this.fish_stamina_hp_bar.localScale.x - this.fish_stamina_shadow_bar.localScale.x;
		// The shadow closes 1 percent of its gap per step, e.g. hp at 3.0 and shadow at 4.0 give
		// 3.99.
		this.fish_stamina_shadow_bar.localScale = new Vector3(this.fish_stamina_shadow_bar.localScale.x + 0.01f * shadow_bar_dist, this.fish_stamina_shadow_bar.localScale.y, this.fish_stamina_shadow_bar.localScale.z);
		
		float hud_move_speed = 0.1f;
		
		if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING_FIGHTING))
		{
			
			// At 0.1 per step the HUD reaches full size from zero in ten steps.
			this._transform.localScale = new Vector3( Mathf.MoveTowards(this._transform.localScale.x, 1.0f, hud_move_speed), Mathf.MoveTowards(this._transform.localScale.y, 1.0f, hud_move_speed), 1f);
			
		}
		else
		{
			
			this._transform.localScale = new Vector3( Mathf.MoveTowards(this._transform.localScale.x, 0.0f, hud_move_speed), Mathf.MoveTowards(this._transform.localScale.y, 0.0f, hud_move_speed), 1f);
			
			if (this._transform.localScale.x == 0.0f)
			{
				
				if (this._transform.localScale.y == 0.0f)
				{
					// Once fully shrunk the HUD deactivates itself, and StartMiniGame must be
					// called to show it again.
					this.gameObject.SetActive(false);
				}
				
			}
			
		}
		
	}
	
}
