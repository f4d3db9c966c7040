using UnityEngine;

public class SolidWallLogic : MonoBehaviour, IPuzzleElement, IOwnHurtbox
{
	////////////////////////
	// ELEMENT AFFILIATION
	////////////////////////
	private int 			_profile;
	private int 			_puzzle_id;

	//////////////////
	// STATE
	//////////////////
	private PUZZLE_MSG 		_current_state;
	private string 			_gis_puzzle_map;


	/////////////////////////
	// COMPONENT REFERENCES
	/////////////////////////
	private Animator 		_anim;
	private SpriteRenderer 	_sprite;
	private Transform 		_transform;
	private Transform 		_graphic_transform;
	private BoxCollider2D 	_platbox_bc;
	private EdgeCollider2D 	_edge_collider;
	private bool			_using_platbox;

	/////////////////////
	// INTERNAL VALUES
	/////////////////////

	// Phalanx OWP Logic.
	private float 		_graphic_offset_y;
	

	/////////////////////
	// HURTBOX LOGIC
	/////////////////////

	private Hurtbox 	_hurtbox;


	///////////////////
	// ANIM VALUES
	///////////////////

	private float 		_anim_timer;


	/// <summary>
	/// AWAKE
	/// </summary>
	private void Awake()
	{
		_transform 			= transform;
		// Expects an Animator and its SpriteRenderer on the same child, plus a box and an edge
		// collider on this object and a Hurtbox below it.
		_anim 				= GetComponentInChildren<Animator>();
		_sprite 			= _anim.GetComponent<SpriteRenderer>();
		_graphic_transform 	= _anim.transform;
		_platbox_bc 		= GetComponent<BoxCollider2D>();
		_edge_collider 		= GetComponent<EdgeCollider2D>();

		_hurtbox 			= GetComponentInChildren<Hurtbox>();
	}


	/// <summary>
	/// POSTMAPLOAD INITIALIZE SOLIDWALL - Vital
	/// </summary>
	/// <param name="graphic_profile">Graphic profile.</param>
	/// <param name="puzzle_id">Puzzle identifier.</param>
	/// <param name="initial_state">Initial state.</param>
	/// <param name="gis_instruction">Gis instruction.</param>
	/// <param name="sort_format_string">Sort format string.</param>
	/// <param name="use_all_bright">If set to <c>true</c> use the always bright material.</param>
	public void InitializeSolidWall(int graphic_profile, int puzzle_id, int initial_state, string gis_instruction, string sort_format_string = null, bool use_all_bright = false)
	{
		_profile 			= graphic_profile;
		_puzzle_id 			= puzzle_id;

		// Deactive graphic while initailizing.
		_anim.enabled 		= false;
		_anim.speed 		= 1.0f;

		_gis_puzzle_map 	= gis_instruction;

		// Render Order.
		if (sort_format_string == null)
		{
			// Default draw order when no format string is given.
			_sprite.sortingLayerID 			= GL.sort_layer_game_objects;
			_sprite.sortingOrder 			= 22;
		}

		else 
		{
			GL.ResolveSpriteRenderOrder(_sprite, sort_format_string);
		}

		// Lighting.
		_sprite.material 		= use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;


		// Deactive ticking.
		enabled 			= false;

		// Reset graphic Position.
		_graphic_offset_y 	= 0.0f;
		var graphic_offset_z = 0.0f;
		// Clears a rotation left by an earlier profile 13 setup, since that is the only profile
		// that rotates the graphic.
		_graphic_transform.localEulerAngles = Vector3.zero;

		// Deactivate, by default, the hurtbox.
		_hurtbox.Activate(false, 0f, 0f);

		// Any profile not listed sets no sprite, collider or state.
		switch(graphic_profile)
		{
			// Temporary Wall (Earth Mode Tutorial).
			case -1:
				// Must run before the state branch. It enables the chosen collider, and the branch
				// then disables it when the wall starts off.
				_UseBoxColliderOverOWP(false, 3f, 0f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[29];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[28];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}

			break;	

			// 16x32, Left Profile - In Ruin Campus. Puzzle 25. Level 10. Quad Tutorial.
			case 0:
				_UseBoxColliderOverOWP(true, 3f, 1f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[14];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[13];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}

			break;	

			// 16x32, RIGHT Profile - In Ruin Campus. Puzzle 25. Level 10. Quad Tutorial.
			case 1:
				_UseBoxColliderOverOWP(true, 1f, 3f);

				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[16];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}

				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[15];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}

			break;

			// 32x32, Bottom Profile - In Ruin Campus. Puzzle 25. Level 10. Quad Tutorial.
			case 2:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_graphic_offset_y = -0.218f;
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[20];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[19];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}
			break;

			// X profile 16x32, LEFT profile. Seen in Ruin Campus, Puzzle 28, Level 11.
			case 3:
				_UseBoxColliderOverOWP(true, 3f, 1f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[41];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[40];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}

			break;

			// X profile, 32x32, BOTTOM profile. Seen in Ruin Campus, Puzzle 28, Level 11.
			case 4:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_graphic_offset_y 	= -0.187f;
				// Absolute z 6, offset by graphic_offset_z below.
				_transform.position = new Vector3(_transform.position.x, _transform.position.y, 6f);
				graphic_offset_z 	= -6f;
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[45];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[46];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}
			break;

			// X profile, 32x32, RIGHT profile . Seen in Ruin Campus, Puzzle 28, Level 11.
			case 5:
				_UseBoxColliderOverOWP(true, 3f, 1f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[48];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[47];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}
			break;

			// X profile, 16x32, LEFT PROFILE. Used for the X Puzzle in Interstice.
			case 6:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_graphic_offset_y 	= -0.28112f;
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[50];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[49];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}

			break;	

			// X profile, 16x32, RIGHT PROFILE. Used for the X Puzzle in Interstice.
			case 7:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_graphic_offset_y 	= -0.28112f;
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[57];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}

				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[58];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}
			break;

			// X profile, 32x16, LEFT PROFILE. Used for the X Puzzle in Interstice.
			case 8:
				_UseBoxColliderOverOWP(true, 3f, 1f);

				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[55];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}

				// Start off as on.
				else
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[56];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}
			break;

			// X profile, 32x16, RIGHT PROFILE. Used for the X Puzzle in Interstice.
			case 9:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_graphic_offset_y 	= -0.28112f;
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[59];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[60];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}
			break;

			// 48x48, Left Profile - In Vault. Puzzle 53. Level 23. Relay Tutorial.
			case 10:
				_UseBoxColliderOverOWP(true, 3f, 1f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[64];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[65];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}

			break;		

			// 48x48, Bottom Profile - In Vault. Puzzle 53. Level 23. Relay Tutorial.
			case 11:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_graphic_offset_y 	= -0.28112f;
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[66];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[67];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 	= true;
				}
			break;

			// In the Interstice, profile 12.
			case 12:
				_UseBoxColliderOverOWP(true, 3f, 1f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[69];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[70];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}

			break;

			// In the Interstice, profile 13, rotated profile 12.
			case 13:
				_UseBoxColliderOverOWP(true, 1f, 3f);

				// Profile 13 reuses the sprites of profile 12, turned 90 degrees, with a box of
				// swapped size.
				_graphic_transform.localEulerAngles = new Vector3(0f, 0f, 90f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[69];
					_current_state 	= PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled 	= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 	= PT2.sprite_lib.puzzle_sprites[70];
					_current_state 	= PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled 	= true;
				}

			break;

			// Phalanx Medium OWP (Final Chase, No 10).
			case 14:
				_UseBoxColliderOverOWP(false, 3f, 0f);
				_hurtbox.Activate(true, 0f, 0f);
				_graphic_offset_y = -0.0625f;
				// Only profile 14 ticks. Every other profile leaves FixedUpdate disabled, so it
				// never bobs.
				enabled = true;

				// Z index.
				_transform.position = new Vector3(_transform.position.x, _transform.position.y, _transform.position.z + 11f);
				
				// Start off as off.
				if (initial_state == 0)
				{
					_sprite.sprite 		= PT2.sprite_lib.puzzle_sprites[72];
					_current_state 		= PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled 		= false;
				}
					
				// Start off as on.
				else 
				{
					_sprite.sprite 		= PT2.sprite_lib.puzzle_sprites[73];
					_current_state 		= PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled 		= true;
				}

				// Random phase in [0, 2π) seconds, so several bobbing platforms do not move in
				// step.
				_anim_timer = Mathf.PI * 2.0f * Random.value;
			break;
		}


		// Applied once after the switch so each profile only sets the values. For profile 4 the
		// object sits at z 6 and the graphic at local z -6, so with an unscaled parent the sprite
		// ends at world z 0 while its collider sits deeper.
		_graphic_transform.localPosition = new Vector3(0f, _graphic_offset_y, graphic_offset_z); 
	}


	/// <summary>
	/// FIXED UPDATE
	/// </summary>
	private void FixedUpdate()
	{
		// Increment timer.
		_anim_timer 	+= Time.deltaTime;

		// Update Y position.
		var new_y 		= _graphic_offset_y + 0.0625f * Mathf.Sin(Mathf.PI * _anim_timer);

		// Keeps the z set at initialization so the depth correction is not lost.
		_graphic_transform.localPosition 	= new Vector3(0f, new_y, _graphic_transform.localPosition.z);
	}
	/// <summary>
	/// Uses the platbox or the one way platform in the solid wall, and set their width, and height values.
	/// </summary>
	/// <param name="use_platbox">If set to <c>true</c> use platbox.</param>
	/// <param name="width">Width.</param>
	/// <param name="height">Height.</param>
	private void _UseBoxColliderOverOWP(bool use_platbox, float width, float height)
	{
		_using_platbox 			= use_platbox;
		if (use_platbox)
		{
			// Platbox walls sit on the ground layer and block from every side. Edge walls use the
			// one-way layer and only hold from above.
			gameObject.layer 		= GL.num_layer_GROUND;
			_platbox_bc.enabled 	= true;
			_edge_collider.enabled 	= false;

			// Width and height are in local units. For example, (3, 1) gives a wide, short block
			// and (1, 3) gives a tall, narrow one.
			_platbox_bc.size 		= new Vector2(width, height);
		}

		else 
		{
			gameObject.layer 		= GL.num_layer_ONEWAYPLATFORM;
			_platbox_bc.enabled 	= false;
			_edge_collider.enabled 	= true;

			// A flat segment centred on the object. With width 3 it spans x from -1.5 to 1.5 at
			// local y 0.
			Vector2[] points 	= new Vector2[2] 
				{
					new Vector2(-width/2, 0f),
					new Vector2(width/2, 0f),
				};
			_edge_collider.points 		= points;
		}
	}


	/// <summary>
	/// ACTIVATE
	/// </summary>
	/// <param name="new_message">Puzzle message to apply.</param>
	public void Activate(PUZZLE_MSG new_message)
	{
		// RESOLVE TOGGLE MESSAGE.
		if (new_message == PUZZLE_MSG.TOGGLE)
		{
			// TOGGLE resolves against the stored state. Any message other than FLIP_ON, including
			// an unresolved one, falls through to the off branch below.
			new_message 	= _current_state == PUZZLE_MSG.FLIP_ON ? PUZZLE_MSG.FLIP_OFF : PUZZLE_MSG.FLIP_ON;
		}

		// Activate and advance animation.
		_anim.enabled 	= true;
		// The animation index is chosen before _current_state changes, because profile 14 reads
		// the previous state to pick its clip.
		_anim.SetInteger(GL.anim, _RetrieveAnimToPlay(new_message));

		// FLIPON
		if(new_message == PUZZLE_MSG.FLIP_ON)
		{
			_current_state 			= PUZZLE_MSG.FLIP_ON;

			if (_using_platbox)
			{
				_platbox_bc.enabled 	= true;
			}else 
			{
				_edge_collider.enabled 	= true;
			}
		}

		// FLIPOFF
		else 
		{
			_current_state 			= PUZZLE_MSG.FLIP_OFF;

			if (_using_platbox)
			{
				_platbox_bc.enabled 	= false;
			}else 
			{
				_edge_collider.enabled 	= false;
			}


			// Reactive hurtbox if it is profile 14.
			if (_profile == 14)
			{
				// Switching off re-arms the hurtbox so the platform can be struck on again.
				_hurtbox.Activate(true, 0f, 0f);
			}
		}

		// GIS Map.
		if(_gis_puzzle_map != null)
		{
			// The resolved message, never TOGGLE, is passed on, so linked elements receive a
			// definite on or off. This happens on every call, even when the state does not change.
			PT2.GIS_Execute_GisPuzzleMap(_gis_puzzle_map, new_message);
		}
	}


	/// <summary>
	/// RETRIEVE ANIM TO PLAY
	/// </summary>
	/// <returns>The animation to play.</returns>
	/// <param name="new_message">New message.</param>
	private int _RetrieveAnimToPlay(PUZZLE_MSG new_message)
	{
		switch(_profile)
		{
			// Small pole.
			case -1:
				// Each profile has its own on and off clips in the shared animator. Unknown
				// profiles return 0.
				return(new_message == PUZZLE_MSG.FLIP_ON ? 6 : 7);


			// Left profile LS wall.
			case 0:
				
				return (new_message == PUZZLE_MSG.FLIP_ON ? 0 : 1);

			// Right profile LS WALL.
			case 1:				
				return (new_message == PUZZLE_MSG.FLIP_ON ? 2 : 3);

			// Bot profile LS WALL.
			case 2:				
				return (new_message == PUZZLE_MSG.FLIP_ON ? 4 : 5);


			// LEFT PROFILE X WALL.
			case 3:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 8 : 9);


			// BOT PROFILE X WALL.
			case 4:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 10 : 11);


			// RIGHT PROFILE X WALL.
			case 5:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 13 : 12);


			// X PROFILE LEFT
			case 6:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 14 : 15);


			// X PROFILE RIGHT
			case 7:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 16 : 17);


			// X PROFILE TOP
			case 8:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 18 : 19);


			// X PROFILE BOTTOM
			case 9:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 20 : 21);


			// X PROFILE LEFT
			case 10:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 22 : 23);


			// X PROFILE RIGHT
			case 11:
				return (new_message == PUZZLE_MSG.FLIP_ON ? 24 : 25);


			// X PROFILE TOP + ROTATED 90 DEGREES
			case 12:
			case 13:
				return (new_message == PUZZLE_MSG.FLIP_ON? 26 : 27);

			// Phalanx medium bottom - Final Run, Level 9.
			case 14:
				// This runs before Activate updates _current_state, so _current_state still holds
				// the state before this message. A FLIP_OFF on an already-off platform plays 30;
				// otherwise it plays 29. Switching it on also drops the hurtbox so it cannot be
				// struck again while on.
				if(new_message == PUZZLE_MSG.FLIP_ON)
				{
					_hurtbox.Activate(false, 0.0f, 0.0f);
					return 28;
				}else
				{
					// Already off.
					if (_current_state == PUZZLE_MSG.FLIP_OFF)
					{
						return 30;
					}
					return 29;
				}
			default:
				return 0;
		}
	}


	/// <summary>
	/// Receives the attack result.
	/// </summary>
	/// <returns><c>true</c>, if attack result was receivesd, <c>false</c> otherwise.</returns>
	/// <param name="attack_result">Attack result.</param>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Feedback when struck: sound, lingering particles, a cloud and a wobble on the graphic,
		// before the platform is switched on.
		PT2.sound_g.PlayUncommonSfx("crystal_owp", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);

		PT2.juicer.J_LingeringParticles(transform.position, 0.75f, 1.25f, 12f, GL.cyan_color);
		
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _hurtbox.transform.position, 2, Vector2.one, DIRECTION.UP, GL.white_color, false);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _hurtbox.transform.position, 5, Vector2.zero, DIRECTION.UP, "3ffa7a", false);
		
		PT2.juicer.J_RotateSineWobble(_graphic_transform, 1f, 20f, 2, false, LeanTweenType.linear, null, 0f);
		// Being struck always turns the platform on. For profile 14 this also deactivates the
		// hurtbox, through _RetrieveAnimToPlay.
		Activate(PUZZLE_MSG.FLIP_ON);
		// After about half a second, switches to the idle-on clip 31 with a speed of 0.9 to 1.1,
		// so several platforms do not animate in step. The check skips it if the platform was
		// turned off in the meantime.
		LeanTween.SafeDelayedCall(0.533f, _PhalanxOwpUpdateAnim);
		// Always reports false, whatever the attack result.
		return false;
	}

	private void _PhalanxOwpUpdateAnim()
	{
		if (_profile == 14 && _current_state == PUZZLE_MSG.FLIP_ON)
		{
			_anim.SetInteger(GL.anim, 31);
			_anim.speed = 0.9f + 0.2f * (Random.value);
		}
	}
}
