/*
 * Runs a puzzle switch that changes state when struck by an attack and sends a puzzle message for
 * each change. InitializeHitSwitch reads a profile number to set up the collider, the sprite or
 * animation, a cycle of one or two messages and the starting position in that cycle.
 * ReceiveAttackResult filters incoming hits, advances the cycle through _MoveToNextState, then
 * sends the new message either by puzzle id or through a GIS puzzle map. Activate lets other
 * elements bring this switch into step without sending anything back. For the timed profile,
 * FixedUpdate counts down, plays ticks, and flips the switch back when time runs out.
 */
using UnityEngine;

// Controls flip switch having a crystal imbued in it like an AB switch
// P0 can repeatedly strike these from ANY ANGLE.
public class HitSwitchLogic : MonoBehaviour, IPuzzleElement, IOwnHurtbox
{
	/// <summary>
	/// Selects both the setup branch in InitializeHitSwitch and the effects branch in
	/// _MoveToNextState; profiles -10 through 2 have cases, and any other value gets no setup.
	/// </summary>
	int _profile;


	int _puzzle_id;
	/// <summary>
	/// Position in _on_activate_messages of the message for the current state; _MoveToNextState
	/// advances it modulo _message_array_size.
	/// </summary>
	int _message_index;
	/// <summary>
	/// Only the first _message_array_size entries are used, and the shown profiles fill at most
	/// two. With a size of 1, the index stays at 0, so the same ACTIVATE message is sent on every
	/// strike.
	/// </summary>
	PUZZLE_MSG[] _on_activate_messages = new PUZZLE_MSG[4];
	int _message_array_size = 1;

	Animator _anim;
	public SpriteRenderer _sprite;
	public SpriteRenderer _highlight;
	Transform _transform;
	Transform _graphic_transform;

	BoxCollider2D _platbox_bc;

	Hurtbox _hurtbox;
	/// <summary>
	/// Set by the "defended" instruction; while true, hits that transfer zero or less damage are
	/// ignored.
	/// </summary>
	bool _defended;

	/// <summary>
	/// When not null, messages go to PT2.GIS_Execute_GisPuzzleMap instead of
	/// LevelBuildLogic.BroadcastPuzzleMsg by puzzle id.
	/// </summary>
	string _gis_puzzle_map;

	/// <summary>
	/// Seconds left on the timed switch; any negative value means no countdown is running, and
	/// FixedUpdate does nothing.
	/// </summary>
	float _current_time;
	float _timed_switch_duration;
	/// <summary>
	/// Counts fixed steps between tick and tock sounds; FixedUpdate lowers its reset value as time
	/// runs out so the ticks speed up.
	/// </summary>
	int tick_tock_sfx_counter;
	bool _play_tick;

	float _last_struck_time;
	float _hit_window;
	/// <summary>
	/// Makes the crank sound play only once per countdown; each accepted strike clears it.
	/// </summary>
	bool _played_sfx;

	/// <summary>
	/// Together with _triggered_already, this lets a switch change state one time only, whether the
	/// change comes from a strike or from Activate.
	/// </summary>
	bool _triggers_once;
	bool _triggered_already;



	void Awake()
	{
		// _sprite must already be assigned and carry an Animator. The rotation and wobble are
		// applied to that Animator's transform, so they move the graphic and not the root
		// colliders.
		_transform = transform;
		_hurtbox = gameObject.GetComponentInChildren<Hurtbox>();
		_anim = _sprite.GetComponent<Animator>();
		_graphic_transform = _anim.transform;
		_platbox_bc = GetComponent<BoxCollider2D>();

		// hitswitches react to hits as crystal.
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
	}


	// Returns whether this switch toggles between two states.
	public bool InitializeHitSwitch(int profile, int puzzle_id, int initial_state, float angle, float spd, string gis_instruction, string sort_format_string, bool trigger_once, bool use_all_bright=false, string instruction=null)
	{
		// Unparenting first keeps later world-space placement independent of the warp point.
		_transform.parent = null; // switches are already temporarily parented to the warppoint
		
		// defaults
		_sprite.color = Color.white;
		_sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
		_highlight.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
		// Restores the highlight scale, because one-shot profiles shrink it to zero when they
		// trigger.
		_highlight.transform.localScale = Vector3.one;


		_profile = profile;
		_puzzle_id = puzzle_id;
		_timed_switch_duration = spd;
		_current_time = -1f;
		_gis_puzzle_map = gis_instruction;
		_triggers_once = trigger_once;
		_triggered_already = false;
		_played_sfx = false;

		_defended = false;
		_hit_window = 0.1f;
		// Only null, "defended" and "big_hit_window" are accepted; any other string throws. The
		// hit window is 0.1 s by default and 0.5 s with "big_hit_window".
		if(instruction != null)
		{
			if(instruction == "defended")
				_defended = true;
			else if(instruction == "big_hit_window")
				_hit_window = 0.5f;
			else
				throw new System.Exception("Unrecognized instruction given to hitswitch! Culprit: "+instruction);
		}


		// Rotates only the graphic around z; the colliders on the root keep their orientation.
		_graphic_transform.eulerAngles = new Vector3(0f, 
													 0f, 
													 angle);


		// With no format string, the sprite goes on the game-object layer at order 52.
		if(sort_format_string == null)
		{
			_sprite.sortingLayerID = GL.sort_layer_game_objects;
			_sprite.sortingOrder = 52;
		}else
			GL.ResolveSpriteRenderOrder(_sprite, sort_format_string);


		// Every profile is neutral except -10, which overrides this to ENEMY below.
		_hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;

		// setup based on what our input said
		switch(profile)
		{
			// Passing false disables the solid platform collider, but the hurtbox is still sized
			// from it, so the crystal can be hit without being stood on.
			case -10: // IMPACT CRYSTAL  -  no platform box
				__UseBoxCollider(1f, 1f, 0f, 0f, false);
				_on_activate_messages[0] = PUZZLE_MSG.ACTIVATE;
				_message_array_size = 1;
				_message_index = 0;
				_anim.enabled = true;
				_anim.SetInteger(GL.anim, 11);
				_highlight.color = GL.C_HexToColor("00b5ff", 70);

				_hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;


				// For one-shot switches, a nonzero initial_state means the switch was already
				// used. It starts greyed and ignores further strikes and Activate calls.
				if(trigger_once && initial_state != 0)
				{
					_triggered_already = true;
					_sprite.color = GL.C_HexToColor("898989", 255);
				}
			return false;
			case -8: // VERTICAL CRYSTAL
				__UseBoxCollider(1f, 1f, 0f, 0f, true);
				_on_activate_messages[0] = PUZZLE_MSG.ACTIVATE;
				_message_array_size = 1;
				_message_index = 0;
				_anim.enabled = true;
				_anim.SetInteger(GL.anim, 11);
				_highlight.color = GL.C_HexToColor("00b5ff", 70);
				if(trigger_once && initial_state != 0)
				{
					_triggered_already = true;
					_sprite.color = GL.C_HexToColor("898989", 255);
				}
			return false;
			case -7: // BUBBLE CRYSTAL  -  FLIP ON/FLIP OFF
				__UseBoxCollider(1f, 1f, 0f, 0f, true);
				_on_activate_messages[0] = PUZZLE_MSG.FLIP_ON;
				_on_activate_messages[1] = PUZZLE_MSG.FLIP_OFF;
				_message_array_size = 2;
				_anim.enabled = true;
				// For two-state profiles, initial_state 0 starts at index 0 (FLIP_ON), so the
				// first strike moves to index 1 and sends FLIP_OFF.
				if(initial_state == 0)
				{
					_message_index = 0;
					_anim.SetInteger(GL.anim, 9);
					_highlight.color = GL.C_HexToColor("24f2a7", 70);
				}else
				{
					_message_index = 1;
					_anim.SetInteger(GL.anim, 10);
					_highlight.color = GL.C_HexToColor("ff0000", 70);
				}
			return true;
			// Index 0 is FLIP_OFF here, so the first strike sends FLIP_ON and starts the
			// countdown. _triggers_once was assigned above, so this check sees the caller's value.
			case -3: // TIME CRYSTAL - TIMED FLIP OFF/FLIP ON
				__UseBoxCollider(1f, 1f, 0f, 0f, true);
				_on_activate_messages[0] = PUZZLE_MSG.FLIP_OFF;
				_on_activate_messages[1] = PUZZLE_MSG.FLIP_ON;
				_message_array_size = 2;
				_message_index = 0;
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_TIME__OFF];
				_highlight.color = GL.C_HexToColor(GL.white_color, 70);
				if(_triggers_once)
					throw new System.Exception("Does not make sense for a TIME switch to have 'trigger_once' attribute!");
			return false;
			case -6: // SHALLOW CRYSTAL - FLIP ON/FLIP OFF
			case -5: // INITIAL CRYSTAL - FLIP ON/FLIP OFF
			case -2: // FAR CRYSTAL     - FLIP ON/FLIP OFF
				__UseBoxCollider(1f, 1f, 0f, 0f, true);
				_on_activate_messages[0] = PUZZLE_MSG.FLIP_ON;
				_on_activate_messages[1] = PUZZLE_MSG.FLIP_OFF;
				_message_array_size = 2;
				_anim.enabled = false;
				// Profile -5 shows its state through animation, while -2 and -6 swap static
				// sprites; all three use the same highlight colors.
				if(initial_state == 0)
				{
					_message_index = 0;

					if(profile == -2)
					{
						_anim.enabled = false;
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_FAR__OFF];
					}else if(profile == -5)
					{
						_anim.enabled = true;
						_anim.SetInteger(GL.anim, 4);
					}else if(profile == -6)
					{
						_anim.enabled = false;
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SHALLOW__OFF];
					}
					_highlight.color = GL.C_HexToColor("33ff67", 70);
				}else
				{
					_message_index = 1;

					if(profile == -2)
					{
						_anim.enabled = false;
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_FAR__ON];
					}else if(profile == -5)
					{
						_anim.enabled = true;
						_anim.SetInteger(GL.anim, 3);
					}else if(profile == -6)
					{
						_anim.enabled = false;
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SHALLOW__ON];
					}
					_highlight.color = GL.C_HexToColor("b21bf4", 70);
				}
			return true;
			case -9:  // SHALLOW CRYSTAL - ACTIVATE
			case -4:  // INITIAL CRYSTAL - ACTIVATE
			case -1:  // FAR CRYSTAL     - ACTIVATE
				__UseBoxCollider(1f, 1f, 0f, 0f, true);
				_on_activate_messages[0] = PUZZLE_MSG.ACTIVATE;
				_message_array_size = 1;
				_message_index = 0;
				if(profile == -1)
				{
					_anim.enabled = false;
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HIDDEN_FAR_CRYSTAL_OFF];
				}else if(profile == -4)
				{
					_anim.enabled = true;
					_anim.SetInteger(GL.anim, 1);
				}else if(profile == -9 )
				{
					_anim.enabled = false;
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SHALLOW_CRYSTAL_OFF];
				}
				_highlight.color = GL.C_HexToColor("00b5ff", 70);

				if(trigger_once && initial_state != 0)
				{
					_triggered_already = true;
					_sprite.color = GL.C_HexToColor("898989", 255);
				}
			return false;
			case 0: // VANILLA - ACTIVATE, no switching stuff
				__UseBoxCollider(1f, 1f);	
				_on_activate_messages[0] = PUZZLE_MSG.ACTIVATE;
				_message_array_size = 1;
				_message_index = 0;
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_OFF];
			return false;
			case 1: // VANILLA FLIP - FLIP ON/FLIP OFF, no connections
				__UseBoxCollider(1f, 1f);	
				_on_activate_messages[0] = PUZZLE_MSG.FLIP_ON;
				_on_activate_messages[1] = PUZZLE_MSG.FLIP_OFF;
				_message_array_size = 2;
				_anim.enabled = false;
				if(initial_state == 0)
				{
					_message_index = 0;
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SUPER_OFF_CRYSTAL_OFF];
				}else
				{
					_message_index = 1;
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SUPER_OFF_CRYSTAL_ON];
				}
			return true;
			// Profiles 2 and unknown values return without touching the collider or the message
			// cycle.
			case 2: // Nothing
			return false;
			default: return false;
		}
	}

	/// <summary>
	/// The hurtbox is made 10% larger than the platform box at the same offset, so a 1×1 box gives
	/// a 1.1×1.1 hurtbox. That lets hits land slightly outside the solid area.
	/// </summary>
	void __UseBoxCollider(float width, float height, float offset_x=0f, float offset_y=0f, bool has_platbox=true)
	{
		_platbox_bc.size = new Vector2(width, height);
		_platbox_bc.offset = new Vector2(offset_x, offset_y);

		// I want it to have slightly larger hitbox. Pretty important.
		_hurtbox.SetColliderSize(1.1f * _platbox_bc.size, _platbox_bc.offset);

		_platbox_bc.enabled = has_platbox;
	}


	// This is for when we need to sync up with another element.
	public void Activate(PUZZLE_MSG new_message)
	{
		// If the incoming message matches the current state, this switch is either the sender or
		// already in step, so nothing changes. For single-message profiles, ACTIVATE always
		// matches, so Activate never changes them.
		PUZZLE_MSG old_message = _on_activate_messages[_message_index];

		/// We already know that this actually CAUSED the state change that we're listening to in the first place.
		if( old_message == new_message )
			return;

		if(_triggers_once)
		{
			if(_triggered_already)
				return;
			_triggered_already = true;
		}
		// Passes false, which silences the strike-only sounds of profiles -7 and -5. Nothing is
		// broadcast here, which keeps synced switches from echoing messages back and forth.
		_MoveToNextState(false);
	}


	// This is how we get struck.
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Every path returns false.
		if(attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
			return false;

		if(_defended && attack_result.final_damage_transferred <= 0)
		{
			return false;
		}


		// Rejected hits do not update the strike time, so the window does not extend. With a 0.1 s
		// window, a hit at 5.00 is accepted, one at 5.05 is ignored, and one at 5.12 is accepted.
		if(Time.time - _last_struck_time < _hit_window)
			return false;

		// This is set before the one-shot check, so hits on a used switch still restart the
		// window.
		_last_struck_time = Time.time;
		_played_sfx = false;

		if(_triggers_once)
		{
			if(_triggered_already)
				return false;
			_triggered_already = true;
		}

		// The state advances before the message goes out, so when the message returns through
		// Activate it matches the current state and is ignored.
		PUZZLE_MSG new_message = _MoveToNextState(true);

		if(_gis_puzzle_map == null)
			LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, new_message);
		else
			PT2.GIS_Execute_GisPuzzleMap(_gis_puzzle_map, new_message);

		return false;
	}


	PUZZLE_MSG _MoveToNextState(bool change_originated_from_ATK)
	{
		// With two messages the index alternates, as (1+1)%2 = 0; with one it stays at 0.
		_message_index = (_message_index+1) % _message_array_size;
		PUZZLE_MSG new_message = _on_activate_messages[_message_index];
		switch(_profile)
		{
			case -7: // BUBBLE SWITCH LOGIC
				if(change_originated_from_ATK)
					PT2.sound_g.PlayUncommonSfx("bubble_switch", _transform.position, 1f, 0.5f, 1f, 0.05f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				if(new_message == PUZZLE_MSG.FLIP_ON)
				{
					_anim.SetInteger(GL.anim, 8);
					PT2.juicer.J_ColorLerp(_highlight, false, _highlight.color, GL.C_HexToColor("24f2a7", 70), 0.25f, 0f);
				}else
				{
					_anim.SetInteger(GL.anim, 7);
					PT2.juicer.J_ColorLerp(_highlight, false, _highlight.color, GL.C_HexToColor("ff0000", 70), 0.25f, 0f);
				}
			break;
			case -5: // SHORT CRYSTAL SWITCH LOGIC
				if(change_originated_from_ATK)
					PT2.sound_g.PlayCommonSfx(CONST.CommonSfxEnum.PUZZLE_SWITCH, _transform.position, 1f, 0.5f, 1.2f, 0.05f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				if(new_message == PUZZLE_MSG.FLIP_ON)
				{
					_anim.SetInteger(GL.anim, 5);
					PT2.juicer.J_ColorLerp(_highlight, false, _highlight.color, GL.C_HexToColor("33ff67", 70), 0.25f, 0f);
				}else
				{
					_anim.SetInteger(GL.anim, 6);
					PT2.juicer.J_ColorLerp(_highlight, false, _highlight.color, GL.C_HexToColor("b21bf4", 70), 0.25f, 0f);
				}
			break;
			case -4: // INITIAL CRYSTAL SWITCH LOGIC
				PT2.sound_g.PlayCommonSfx(CONST.CommonSfxEnum.PUZZLE_SWITCH, _transform.position, 1f, 0.5f, 1.2f, 0.05f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				// One-shot triggering greys the sprite and shrinks the highlight to nothing; a
				// repeatable switch restarts animation 2 from its beginning instead.
				if(_triggers_once)
				{
					PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("898989", 255), 0.5f, 0f, LeanTweenType.easeInQuad);
					_anim.SetInteger(GL.anim, 2);

					// Highlight thingy
					LeanTween.scale(_highlight.gameObject, Vector3.zero, 0.25f);
				}else
				{
					_anim.SetInteger(GL.anim, 2);
					_anim.ForceStateNormalizedTime(0f);
				}
			break;
			
			case -10: // IMPACT CRYSTAL
			case -8: // VERTICAL CRYSTAL SWITCH LOGIC
				PT2.sound_g.PlayCommonSfx(CONST.CommonSfxEnum.PUZZLE_SWITCH, _transform.position, 1f, 0.5f, 1.2f, 0.05f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				if(_triggers_once)
				{
					PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("898989", 255), 0.5f, 0f, LeanTweenType.easeInQuad);

					// Highlight thingy
					LeanTween.scale(_highlight.gameObject, Vector3.zero, 0.25f);
				}else
				{
					_anim.SetInteger(GL.anim, 12);
					_anim.ForceStateNormalizedTime(0f);
				}
			break;
			// FLIP_ON starts a countdown of _timed_switch_duration seconds with the animation
			// running. FLIP_OFF stops the countdown by setting -1 and restores the off sprite.
			case -3: // TIME CRYSTAL SWITCH LOGIC
				PT2.sound_g.PlayCommonSfx(CONST.CommonSfxEnum.PUZZLE_SWITCH, _transform.position, 1f, 0.5f, 1f, 0f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.UP, "ffffff");

				if(new_message == PUZZLE_MSG.FLIP_ON)
				{
					_current_time = _timed_switch_duration;
					_anim.enabled = true;
					_anim.SetInteger(GL.anim, 0);

				}else
				{
					_current_time = -1f;
					_anim.enabled = false;
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_TIME__OFF];
				}
			break;
			case -6: // SHALLOW CRYSTAL SWITCH LOGIC
			case -2: // LONG CRYSTAL SWITCH LOGIC
				PT2.sound_g.PlayCommonSfx(CONST.CommonSfxEnum.PUZZLE_SWITCH, _transform.position, 1f, 0.5f, 1f, 0.05f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				if(new_message == PUZZLE_MSG.FLIP_ON)
				{
					if(_profile == -2)
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_FAR__OFF];
					else if(_profile == -6)
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SHALLOW__OFF];
					
					PT2.juicer.J_ColorLerp(_highlight, false, _highlight.color, GL.C_HexToColor("33ff67", 70), 0.25f, 0f);
				}else
				{
					if(_profile == -2)
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_FAR__ON];
					else if(_profile == -6)
						_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SHALLOW__ON];

					PT2.juicer.J_ColorLerp(_highlight, false, _highlight.color, GL.C_HexToColor("b21bf4", 70), 0.25f, 0f);
				}
			break;
			case -9: // SHALLOW CRYSTAL LOGIC  -  ACTIVATE
			case -1: // FAR CRYSTAL LOGIC      -  ACTIVATE
				PT2.sound_g.PlayCommonSfx(CONST.CommonSfxEnum.PUZZLE_SWITCH, _transform.position, 1f, 0.5f, 1f, 0.05f);

				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);

				if(_triggers_once)
				{
					PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("898989", 255), 0.5f, 0f, LeanTweenType.easeInQuad);

					// Highlight thingy
					LeanTween.scale(_highlight.gameObject, Vector3.zero, 0.25f);
				}else
					PT2.juicer.J_ColorLerp(_sprite, false, GL.C_HexToColor("954bff", 255), Color.white, 0.5f, 0f, LeanTweenType.easeInQuad);
			break;
			// Profile 0 flashes the sprite from a violet tint to white and plays no sound.
			case 0: // SINGLE CRYSTAL LOGIC
				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);
				PT2.juicer.J_ColorLerp(_sprite, false, GL.C_HexToColor("954bff", 255), Color.white, 0.5f, 0f, LeanTweenType.easeInQuad);
			break;
			case 1: // DUAL CRYSTAL LOGIC
				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true);
				// FLIP_ON shows the CRYSTAL_OFF sprite, which matches InitializeHitSwitch, where
				// index 0 (FLIP_ON) also shows CRYSTAL_OFF.
				_sprite.sprite = new_message == PUZZLE_MSG.FLIP_ON
					? PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SUPER_OFF_CRYSTAL_OFF]
					: PT2.sprite_lib.puzzle_sprites[SPRITE_ENUM.HITSWITCH_SUPER_OFF_CRYSTAL_ON];
			break;
			case 2: // Nothing
			break;
		}

		return new_message;
	}


	void FixedUpdate()
	{
		// Only profile -3 sets _current_time to a non-negative value, so the countdown runs only
		// for time crystals.
		if(_current_time >= 0f)
		{
			tick_tock_sfx_counter++;
			// A tick fires when the counter passes 15, which is every 16 fixed steps while 3 s or
			// more remain.
			if(tick_tock_sfx_counter > 15)
			{
				tick_tock_sfx_counter = 0;

				float pitch = 1f;

				if(_current_time < 3f)
				{
					// Under 3 s, the counter restarts higher so the next tick comes sooner. At 1.5
					// s left, time_factor is 0.5, the counter becomes 4, the next tick follows 12
					// steps later, and pitch is 1.325.
					float time_factor = (3f - _current_time) / 3f;
					tick_tock_sfx_counter = (int)(9f * time_factor);
					// The cap keeps at least 10 steps between ticks. At 0.3 s left, 9×0.9 gives 8,
					// which is capped to 6, and pitch 1.585 is clamped to 1.5.
					if(tick_tock_sfx_counter > 6)
						tick_tock_sfx_counter = 6;

					pitch = 1f + (time_factor * 0.65f);
				}

				if(pitch > 1.5f)
					pitch = 1.5f;

				// The crank sound plays once, on the first tick after less than 1 s remains.
				if(!_played_sfx)
					if(_current_time < 1f)
					{
						_played_sfx = true;
						PT2.sound_g.PlayGlobalUncommonSfx("time_switch_crank", 1f, 1f, 2);
					}

				PT2.sound_g.PlayGlobalCommonSfx(_play_tick ? CONST.CommonSfxEnum.TICK : CONST.CommonSfxEnum.TOCK, 1f, pitch, 1);
				_play_tick = !_play_tick;
			}
			// Time.deltaTime inside FixedUpdate gives the fixed step length, so the countdown
			// follows physics time.
			_current_time -= Time.deltaTime;

			// On expiry the switch flips back to FLIP_OFF. The index wraps from 1 to 0 and
			// _current_time is set to -1, which stops this block. The result goes out the same
			// way as a strike's.
			if(_current_time < 0f && _profile == -3)
			{
				PUZZLE_MSG expired_message = _MoveToNextState(true);
				if(_gis_puzzle_map == null)
					LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, expired_message);
				else
					PT2.GIS_Execute_GisPuzzleMap(_gis_puzzle_map, expired_message);
			}
		}
	}
}
