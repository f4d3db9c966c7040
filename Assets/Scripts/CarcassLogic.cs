/*
 * Runs one piece of physics-driven debris from launch to removal. SetProfile reads a numbered
 * profile and sets the collider, rigidbody, graphic, tint, bounce and exit behaviour and a
 * countdown; Unity's callbacks then play that setup out. Update counts _time_to_exit down, fades
 * or shrinks and puffs the sprite during the last five seconds, and calls _Exit at zero.
 * OnCollisionEnter2D uses up _num_bounces on smoke, wobble and sound, then settles the body, which
 * can end it at once. OnTriggerStay2D splashes once in water, then sinks, floats or exits. _Exit
 * drops loot if a loot string was given, then recycles the object.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Only one instance is allowed per object, so the cached colliders, countdown and flags belong to
/// a single carcass.
/// </summary>
[DisallowMultipleComponent]
public class CarcassLogic : MonoBehaviour, IMessageInterface {
	#region Variables.
	private Animator _anim;
	/// <summary>
	/// Public, but Awake reassigns it from the animator's object, so any value set in the Inspector
	/// is replaced.
	/// </summary>
	public SpriteRenderer _sprite;
	/// <summary>
	/// The rigidbody is the body that SetProfile launches and that the water code slows down, frees
	/// or freezes.
	/// </summary>
	private Rigidbody2D _rb;
	/// <summary>
	/// The circle and box colliders are alternatives. The __Use helpers leave at most one of them
	/// enabled, and later code checks _bc.enabled to tell which one is active.
	/// </summary>
	private CircleCollider2D _cc;
	private BoxCollider2D _bc;
	/// <summary>
	/// _transform is the root that moves and takes the uniform profile scale. _graphic_transform is
	/// the animator's object, which is flipped for facing and wobbled or shaken on bounces.
	/// </summary>
	private Transform _transform, _graphic_transform;
	/// <summary>
	/// The base tint is kept so that FADE_AWAY can lower only the alpha each frame without losing
	/// the RGB values.
	/// </summary>
	private Color _sprite_color;

	/// <summary>
	/// Spawns the puffs at exit half a unit below the pivot. It is static because every carcass
	/// uses the same offset.
	/// </summary>
	private static Vector3 _CARCASS_SMOKE_OFFSET = new Vector3(0, -0.5f, 0);
	
	//Loot string.  If this is not null, loot is dropped when the carcass exits.
	private string _loot_drop_string;

	/// <summary>
	/// Seconds left before _Exit. Update counts it down; SetProfile gives it a default of 10, and
	/// some profiles, settling collisions and water can shorten it.
	/// </summary>
	private float _time_to_exit;

	/// <summary>
	/// Sets how the carcass leaves. Update handles the timed kinds in the last five seconds, and
	/// the collision and water handlers handle the immediate kinds.
	/// </summary>
	private enum EXIT_EFFECT {
		NONE, 						// Stays until the timer runs out.
		FADE_AWAY, 					// Fade away slowly.
		SHRINK_N_PUFF, 				// Shrinks, then puffs.
		IMMEDIATE_PUFF,
		/// <summary>
		/// IMMEDIATE_SMALL_PUFF: like IMMEDIATE_PUFF, but with a single small cloud at the pivot
		/// instead of two offset bursts.
		/// </summary>
		IMMEDIATE_SMALL_PUFF,
		EXIT_WITH_LAST_BOUNCE, 		// Exits on the last bounce, or when landing in water.
	}

	/// <summary>
	/// Chosen effect for each counted bounce in OnCollisionEnter2D. Every value except
	/// NONE_NO_SMOKE also emits one cloud when not in water.
	/// </summary>
	private enum BOUNCE_EFFECT {
		NONE, 			// Nothing happens.
		SMALL_WOBBLE, 	// Ie. Ribcage.
		SMALL_SHAKE, 	// Ie. Rock guy
		NONE_NO_SMOKE 	// No effect, no smoke.
	}

	/// <summary>
	/// Chosen clip for _SoundEffects. The volume comes from the speed in the previous frame, not
	/// from this choice.
	/// </summary>
	private enum BOUNCE_SOUND {	// sound fx on bounce.
		NONE, 			// no sound fx.
		BODY_THUD, 		// thud fx.
		METAL_TIN, 		// Metal thin
		METAL_HOLLOW 	// Metal hollow.
	}

	//Special death throes sound fx.
	private enum DEATH_THROES_SFX {
		NONE, 	// no special sfx.
		SPIDER 	// spider sounds.
	}
	
	/// <summary>
	/// Read by Update, OnCollisionEnter2D and OnTriggerStay2D, so changing it after SetProfile
	/// changes all three paths.
	/// </summary>
	private EXIT_EFFECT _exit_effect = EXIT_EFFECT.NONE;
	
	private BOUNCE_EFFECT _bounce_effect = BOUNCE_EFFECT.NONE;
	
	//Bounce sound.
	private BOUNCE_SOUND _bounce_sound = BOUNCE_SOUND.NONE;

	//Death throes sfx.
	private DEATH_THROES_SFX _death_snd = DEATH_THROES_SFX.NONE;

	private float _local_scale;
	
	/// <summary>
	/// Bounce collisions left. Each collision while it is above zero counts as a bounce; once it
	/// reaches zero, the next collision settles the body.
	/// </summary>
	private int _num_bounces;

	/// <summary>
	/// Sum of the absolute x and y velocity, not the true speed. For example, a velocity of (3, -4)
	/// gives 7 rather than 5.
	/// </summary>
	private float _last_frame_velocity;

	private float _crash_threshold;
	
	/// <summary>
	/// Latched true on the first deep submersion. After that it suppresses dry-land smoke and lets
	/// the floating check run.
	/// </summary>
	private bool _splashed_in_water = false;

	/// <summary>
	/// FLOAT_INERT is never picked by a profile. OnTriggerStay2D moves a FLOAT carcass to it once
	/// it surfaces, so the surfacing block runs only once.
	/// </summary>
	private enum WATER_PHYSICS_ATTR {
		SINK_FAST, SINK_SLOW, FLOAT, FLOAT_INERT
	}

	/// <summary>
	/// Picked by SetProfile through __SetRigidProperties, and read only by OnTriggerStay2D.
	/// </summary>
	private WATER_PHYSICS_ATTR _water_physics_attr;
	
	/// <summary>
	/// Shared by Update and OnTriggerStay2D, so a shrink started in water is not started again by
	/// the timer branch.
	/// </summary>
	private bool _started_shriveling_process;
	/// <summary>
	/// Makes sure the final smoke and sound in the SHRINK_N_PUFF branch fire once, even though
	/// Update passes below 0.2 seconds on many frames.
	/// </summary>
	private bool _emitted_death_smoke_particles;
	
	/// <summary>
	/// Static, so both materials are loaded once and shared by every carcass. The no-bounce one is
	/// swapped in when a body settles.
	/// </summary>
	private static PhysicsMaterial2D _material_carcass_regular = null, _material_no_bounce = null;
	#endregion

	/// <summary>
	/// Caches components before any SetProfile call. The animator is found first because the sprite
	/// renderer, the graphic transform and the SpriteEventScript are all read from the animator's
	/// object.
	/// </summary>
	void Awake() {
		_transform = transform;

		_rb = GetComponent<Rigidbody2D>();
		_cc = GetComponent<CircleCollider2D>();
		_bc = GetComponent<BoxCollider2D>();
		_anim = GetComponentInChildren<Animator>();
		// Gives the SpriteEventScript on the animated object a reference to this component as its
		// client.
		_anim.GetComponent<SpriteEventScript>().client = this;
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_graphic_transform = _anim.GetComponent<Transform>();

		// Only the first Awake in the session finds the statics null and loads both materials;
		// later instances reuse them.
		if (_material_carcass_regular == null) {
			_material_carcass_regular = Resources.Load<PhysicsMaterial2D>("Materials/Carcass_Regular");
			_material_no_bounce = Resources.Load<PhysicsMaterial2D>("Materials/Carcass_NoBounce");
		}
	}

	// In SetProfile, set up the animations.  The rest that happens in Update.

	void Update() {
		// Sampled every frame before anything else. Unity runs collision callbacks before Update,
		// so _SoundEffects sees the speed from the previous frame, which is roughly the speed just
		// before the impact.
		_last_frame_velocity = Mathf.Abs(_rb.velocity.x) + Mathf.Abs(_rb.velocity.y);


		// For example, at 60 frames per second the countdown drops by about 0.0167 each frame.
		_time_to_exit -= Time.deltaTime;

		// Only the last five seconds matter. NONE and the immediate kinds do nothing here, but
		// they still reach the exit check below.
		if (_time_to_exit < 5f) {
			switch (_exit_effect) {
				case EXIT_EFFECT.NONE:
					break;

				case EXIT_EFFECT.FADE_AWAY:
					// Alpha is the remaining time over five. For example, 5 s left gives 1, 2.5 s
					// gives 0.5 and 0 s gives fully transparent.
					_sprite.color = new Color(_sprite_color.r, _sprite_color.g, _sprite_color.b, _time_to_exit / 5f);
					break;
				case EXIT_EFFECT.SHRINK_N_PUFF:
					// The shrink starts with two seconds left: the colour goes to black over 1.75
					// s and the object scales to 0.65 over 2 s. The flag stops it restarting on
					// every frame.
					if (_time_to_exit < 2) {
						if (!_started_shriveling_process) {
							PT2.juicer.J_ColorLerp(_sprite, false, _sprite.color, Color.black, 1.75f);
							LeanTween.scale(gameObject, new Vector3(0.65f, 0.65f, 1), 2f);
							_PlayDeathThroesSfx();
							_started_shriveling_process = true;
						}
						// At 0.2 s left it fades out. On land it emits two cloud bursts with the
						// puff sound; in water it plays only the sound, with the base pitch
						// lowered from 1 to 0.7.
						if (_time_to_exit < 0.2f && !_emitted_death_smoke_particles) {
							// fade to transparent
							PT2.juicer.J_ColorLerp(_sprite, false, _sprite.color, new Color(Color.black.r, Color.black.g, Color.black.b, 0f), 0.2f);
							// Set off burst of smoke particles.
							if (!_splashed_in_water) {
								PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + _CARCASS_SMOKE_OFFSET, 5, Vector2.one, DIRECTION.UP, "9e578d");
								PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + _CARCASS_SMOKE_OFFSET, 6, Vector2.one, DIRECTION.UP, "6e579e");
								PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
							} else {
								PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(0.7f, 0.1f));
							}
							_emitted_death_smoke_particles = true;
						}
					}
			
					break;
			}


			// Nested inside the five-second block, which is enough because any time at or below
			// zero is also under five.
			if (_time_to_exit <= 0) {
				_Exit();
			}
		}
	}

	/// <param name="carcass_profile"> Use carcass_profile = 20 for custom carcasses, otherwise use a vanilla one. </param>
	public void SetProfile(int carcass_profile, Vector2 initial_velocity, bool set_carcass_facing_directly = false,
			bool carcass_faces_right = false, string loot_drop_string = null, string tint_color = null) {
		// Clears the flags for a new run, then sets shared defaults, then lets the profile switch
		// override them. A component configured more than once starts each run with no splash,
		// shrink or puff recorded.
		_splashed_in_water = false;
		_started_shriveling_process = false;
		_emitted_death_smoke_particles = false;
		
		// Floating makes the body kinematic, so it is made dynamic again here before the launch
		// velocity is applied.
		_rb.isKinematic = false;
		// Must come before the profile's __SetProperties call, which reads _rb.velocity.x to
		// decide which way the graphic faces.
		_rb.velocity = initial_velocity;
		
		
		// The carcass stays on the DEAD layer while in flight. OnCollisionEnter2D moves it to
		// DEADRESTED once its bounces are spent.
		base.gameObject.layer = GL.num_layer_DEAD;
		// A null loot string means _Exit drops nothing.
		_loot_drop_string = loot_drop_string;
		// Default lifetime of 10 s. Many profiles replace it, either before or after their helper
		// calls, because none of those helpers touch the timer.
		_time_to_exit = 10f;

		_sprite.sortingLayerID = GL.sort_layer_game_objects;
		_sprite.sortingOrder = 64;
		
		// Clears any sprite rotation left by J_RotateTween or by the angle given to profiles -85
		// and -87.
		_sprite.transform.localEulerAngles = Vector3.zero;

		// A profile number with no case, like 20, keeps only the defaults set above. The collider,
		// physics, graphic and bounce settings then stay as they were.
		switch (carcass_profile) {
			case -95:
				__SetRigidProperties(4f, false, 0.5f, WATER_PHYSICS_ATTR.SINK_FAST);
				// Picks one of two static sprites with even odds.
				__SetGraphicOrAnimation((Random.value < 0.5f) ? 52 : 53, false, 1f, tint_color);
				
				// Random lifetime between 10 and 13 s. For example, Random.value 0.5 gives 11.5 s,
				// so the fade starts at 6.5 s.
				_time_to_exit = 10f + 3f * Random.value;

				_sprite.sortingLayerID = GL.sort_layer_game_objects;

				__UseBoxCollider(0.75f, 0.35f, _material_carcass_regular);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);
				// Spins against the direction of travel. Moving right gives torque between -150
				// and -50 (for example, Random.value 0.4 gives -90); moving left gives +50 to
				// +150.
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			// air carcasses
			case -90: 	// ribs
				__SetRigidProperties(4f, false, 0.5f, WATER_PHYSICS_ATTR.SINK_FAST);
				__SetGraphicOrAnimation(51, false, 1f, tint_color);
				
				// A 6 s lifetime means the five-second fade starts after one second of flight.
				_time_to_exit = 6f;

				_sprite.sortingLayerID = GL.sort_layer_game_objects;

				__UseBoxCollider(0.75f, 0.75f, _material_carcass_regular);
				// NONE_NO_SMOKE keeps the tin sound and the bounce count but skips the cloud on
				// each bounce.
				__SetProperties(3, 37f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE_NO_SMOKE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);   // Ribcage
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -89: 	// body parts (Knight#1 - Part0-31)
			case -31: 	// body parts (Knight#1 - Part0-31)
				// With no collider enabled, the body gets no collision or trigger callbacks, so
				// only the timer can end it.
				__UseNoCollider();
				
				__SetRigidProperties(4f, true, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				// -89 is drawn at order 0 on the foreground layer, under the default 64 that -31
				// keeps.
				if (carcass_profile == -89) _sprite.sortingOrder = 0;
				__SetGraphicOrAnimation(12, true, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_time_to_exit = 4f;
				break;
			case -86:
				__UseNoCollider();
				
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				// Ignores tint_color and always uses white.
				__SetGraphicOrAnimation(20, true, 1f, null);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_time_to_exit = 3f;

				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				_sprite.sortingOrder = 101;
				break;
			case -88:	// body parts (Orc#30 - Part0-9)
			case -71: 	// body parts (Hardcore PT2 Shark Man - chest)
			case -7: 	// body parts (Empusa#2 - Part0-3)
				__UseNoCollider();
				
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				
				// The three profiles share the physics and properties; only the static sprite
				// index differs.
				if (carcass_profile == -7) {
					__SetGraphicOrAnimation(9, false, 1f, tint_color);
				} else if (carcass_profile == -71) {
					__SetGraphicOrAnimation(39, false, 1f, tint_color);
				} else if (carcass_profile == -88) {
					__SetGraphicOrAnimation(50, false, 1f, tint_color);
				}
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				
				if (carcass_profile == -71) {
					// -71 spins harder, 225 to 300 in magnitude, against 150 to 200 for the other
					// two.
					_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -75 + -225 : Random.value * 75 + 225);
				} else {
					_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -50 + -150 : Random.value * 50 + 150);
				}
				
				_time_to_exit = 3f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				_sprite.sortingOrder = 64;
				break;
			case -85: 	// Spearflung Fungus - Arm
			case -87:	// Spearflung Fungus - Arm (2).
				__UseNoCollider();
				
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				
				// tint_color is not used as a tint here; these two profiles always get a white
				// sprite.
				__SetGraphicOrAnimation(carcass_profile == -85 ? 15 : 49, false, 1f, null);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				// tint_color carries a number for these profiles, used as the sprite's z angle
				// plus 180. For example, "90" gives 270 degrees. It must parse as a float, or
				// Single.Parse throws.
				_sprite.transform.localEulerAngles = new Vector3(0, 0, Single.Parse(tint_color) + 180);
				_time_to_exit = 3f;

				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				_sprite.sortingOrder = 64;
				break;
			case -51: 	// Empusa#2 bodypart - thing flung.
			case -50: 	// Empusa#1 bodypart - thing flung.
				__UseCircleCollider(0.25f, _material_carcass_regular);
				// Very light at mass 0.1 and floats. One bounce, then a small puff as it settles.
				__SetRigidProperties(4f, false, 0.1f, WATER_PHYSICS_ATTR.FLOAT);
				__SetGraphicOrAnimation(carcass_profile ==  -50 ? 23 : 24, false, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.IMMEDIATE_SMALL_PUFF);
				// Gentle spin of 5 to 15 in magnitude, against the direction of travel.
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -10 + -5 : Random.value * 10 + 5);
				break;
			case -49: 	// Empusa/Psycho carcass (idle1 frame)
				__UseCircleCollider(0.25f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 0.1f, WATER_PHYSICS_ATTR.FLOAT);
				__SetGraphicOrAnimation(26, false, 1f, tint_color);
				// After its one bounce, the next collision or a deep splash removes it with no
				// puff.
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.EXIT_WITH_LAST_BOUNCE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -10 + -5 : Random.value * 10 + 5);
				break;
			case -32: 	// heart bounces off top of fungus.
				__UseNoCollider();
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(32, false, 1f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				// The strongest spin in this switch, 350 to 400 in magnitude.
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -50 + -350 : Random.value * 50 + 350);
				_time_to_exit = 3f;

				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				// With no collider it cannot bounce or settle, so it simply drops in front of the
				// tiles for 3 s.
				_sprite.sortingOrder = 64; // Over flanker/corpse.
				break;
			case -10: 	// Spearflung Fungus - Flung
				__UseNoCollider();
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				
				// Also scales the whole object to 1.2.
				__SetGraphicOrAnimation(15, false, 1.2f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -100 : Random.value * 100 + 100);
				
				_time_to_exit = 4f;
				break;
			case 2: 	// Empusa/Psycho body axe
				__UseBoxCollider(1.1f, 0.5f, _material_carcass_regular);
				// Mass 2 makes it heavier than the default of 1.
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(4, false, 1f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case 1: 	// Psycho1 body leg
				__UseBoxCollider(1.1f, 1.1f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(3, false, 1f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case 0: 	// Empusa/Psycho body roller thing
				__UseCircleCollider(0.5f, _material_carcass_regular);
				// Rotation is fixed and the graphic is animated, so no torque is added.
				__SetRigidProperties(4f, true, 2f,WATER_PHYSICS_ATTR.FLOAT);
				
				__SetGraphicOrAnimation(0, true, 1f, tint_color);
				
				// SHRINK_N_PUFF, so settling cuts the remaining time to at most 2.5 s.
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.SHRINK_N_PUFF);
				break;
			case -2: // Empusa/Psycho body head.
				__UseCircleCollider(0.5f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.FLOAT);
				
				__SetGraphicOrAnimation(5, false, 1f, tint_color);
				
				// Settles after one bounce and vanishes at once with a large puff.
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.IMMEDIATE_PUFF);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -1: // Empusa/Psycho body hand.
				__UseCircleCollider(0.5f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.FLOAT);
				
				__SetGraphicOrAnimation(4, true, 1f, tint_color);
				
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.IMMEDIATE_PUFF);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case 3: // Spider gib (HAND)
				__UseBoxCollider(0.8f, 0.8f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 1f,WATER_PHYSICS_ATTR.FLOAT);
				
				// Animated; the index selects an animator state, not a library sprite.
				__SetGraphicOrAnimation(1, true, 1f, tint_color);
				
				// SFX when this one dies.
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.SPIDER,EXIT_EFFECT.SHRINK_N_PUFF);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case 4: // Vanilla PT2 Skull-cap
				__UseCircleCollider(0.625f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 2f,WATER_PHYSICS_ATTR.SINK_SLOW);
				__SetGraphicOrAnimation(2, true, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				break;
			case 5: // Vanilla PT2 Pumpkin Bomb
				__UseCircleCollider(0.7f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 2f,WATER_PHYSICS_ATTR.SINK_SLOW);
				
				__SetGraphicOrAnimation(3, true, 1f, tint_color);
				// Zero bounces, so the very first collision settles it.
				__SetProperties(0, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				break;
			case 6: // Vanilla PT2 lance head
				// The thin box is shifted up by 0.25.
				__UseBoxCollider(0.25f, 0.75f, _material_carcass_regular, 0f, 0.25f);
				__SetRigidProperties(4, false, 1, WATER_PHYSICS_ATTR.SINK_FAST);
				__SetGraphicOrAnimation(2, false, 1f, tint_color);
				// Two bounces before it settles.
				__SetProperties(2, 999f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -20 + -20 : Random.value * 20 + 20);
				break;
			case 7: // Vanilla PT2 axe
				__UseBoxCollider(1.1f, 0.75f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				__SetGraphicOrAnimation(0, false, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case 8: // Vanilla PT2 lance 
				__UseBoxCollider(1.8f, 0.35f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				__SetGraphicOrAnimation(1, false, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -9: 	// Vanilla PT2 Orc big arm.
				__UseBoxCollider(1.6f, 0.6f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);
				// Chooses one of two static sprites at random and scales the object to 1.2.
				__SetGraphicOrAnimation((Random.value > 0.5f) ? 12 : 13, false, 1.2f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);			// big slow.
				break;
			case -8:
				__UseNoCollider();
				__SetRigidProperties(4f, false, 1f, WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(8, false, 1f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -100 : Random.value * 100 + 100);
				
				_time_to_exit = 4f;
				break;
			case 20: 	// custom carcass - over-ridden
				// Leaves everything that the cases below would normally set.
				break;
			case -3: 	// Vanilla PT2 fighter's head.
				__UseCircleCollider(0.5f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 1f,WATER_PHYSICS_ATTR.FLOAT);
				__SetGraphicOrAnimation(6, false, 1f, tint_color);
				__SetProperties(2, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.IMMEDIATE_PUFF);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -72:
			case -63:
			case -4: // Vanilla PT2 Fighter's arm.
				// A 5 s lifetime starts the Update window at once. The shrink still begins only at
				// 2 s left, or earlier after settling or surfacing.
				_time_to_exit = 5f;

				__UseBoxCollider(1f, 0.8f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 1f,WATER_PHYSICS_ATTR.FLOAT);

				// Picks the sprite index by profile: -63 gives 3, -4 gives 7 and -72 gives 40.
				__SetGraphicOrAnimation((carcass_profile == -63 ? 3 : (carcass_profile == -4 ? 7 : 40)), false, 1f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.SHRINK_N_PUFF);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -5: // Vanilla PT2 Fighter's body.  
				__UseBoxCollider(1f, 0.625f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.FLOAT);
				
				__SetGraphicOrAnimation(5, true, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.SHRINK_N_PUFF);
				break;
			case -58:
			case -56:
			case -57:
			case -70:
				__SetRigidProperties(4f, false, 0.5f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				// Picks the sprite index by profile: -58 gives 0, -57 gives 1, -70 gives 38 and
				// -56 gives 2.
				__SetGraphicOrAnimation((carcass_profile == -58 ? 0 : (carcass_profile == -57 ? 1 : (carcass_profile == -70 ? 38 : 2))), false, 1f, tint_color);
			
				// -57 has no collider, so it falls in front of the tiles and leaves after 4 s. The
				// others land and fade over 10 s.
				if (carcass_profile == -57) { // lil demon head wand body head
					_time_to_exit = 4f;
					_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
					__UseNoCollider();
				} else {
					_time_to_exit = 10f;
					_sprite.sortingLayerID = GL.sort_layer_game_objects;
					
					if (carcass_profile == -58 || carcass_profile == -70) { // imp head, empusa body / UPDATED CYCLOPS HEAD.
						__UseBoxCollider(1f, 0.875f, _material_carcass_regular);
					} else { // lil demon body head
						__UseBoxCollider(0.875f, 0.4375f, _material_carcass_regular);
					}
				}
				
				// All four fade with the hollow metal sound and three bounces.
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -62: //imp flesh
				__UseBoxCollider(1.25f, 1.25f, _material_carcass_regular);
				
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_SLOW);
				__SetGraphicOrAnimation(33, false, 1f, tint_color);
				// Two bounces before it settles, with a thud sound.
				__SetProperties(2, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -69: //"Imp arm"
				_time_to_exit = 10f;
				_sprite.sortingLayerID = GL.sort_layer_game_objects;
				__UseBoxCollider((carcass_profile == -58 ? 1.1875f : 0.875f), (carcass_profile == -58 ? 1f : 0.5f), _material_carcass_regular, (carcass_profile == -58 ? 0f : -0.15f));
				
				__SetRigidProperties(4f, false, 0.5f,WATER_PHYSICS_ATTR.SINK_FAST);
				__SetGraphicOrAnimation(37, false, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -68: // Vanilla PT2 psycho leg #2.
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				__UseNoCollider();
				_time_to_exit = 10f;
				_sprite.sortingLayerID = GL.sort_layer_game_objects;
				__UseBoxCollider(0.9f, 1f, _material_carcass_regular);
				
				// Shares the box, layer and 10 s lifetime pattern of the other metal-hollow
				// carcasses.
				__SetGraphicOrAnimation(36, false, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -67: // Vanilla PT2 psycho head roller thing.
				// The flat box is pushed 1.3125 below the pivot, so contact happens well under the
				// sprite's centre.
				__UseBoxCollider(1f, 0.25f, _material_carcass_regular, 0f, -1.3125f);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);
				
				__SetGraphicOrAnimation(16, true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				break;
			case -66: // Vanilla PT2 body axe
				__UseNoCollider();
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				__SetGraphicOrAnimation(35, false, 1f, tint_color);
				_time_to_exit = 10f;
				_sprite.sortingLayerID = GL.sort_layer_game_objects;
				
				__UseBoxCollider(0.5f, 0.5f, _material_carcass_regular);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -65:	// arm, imp
			case -64: 	// leg, imp
				// A tall box, 1 wide and 2 high, shared by the arm and the leg.
				__UseBoxCollider(1f, 2f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 2f, WATER_PHYSICS_ATTR.SINK_SLOW);

				__SetGraphicOrAnimation(carcass_profile == -65 ? 34 : 4, false, 1f, tint_color);
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);
				// Wider spin range of 50 to 200 in magnitude.
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -150 + -50 : Random.value * 150 + 50);
				break;
			case -79: // Foreman/Rosso leg carcass
			case -80: // Hunter -- thigh carcass
			case -81: // Hunter -- shin carcass
				__SetRigidProperties(4f, false, 0.5f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				// Each profile picks its own lifetime, layer and collider. -80 falls through
				// everything for 4 s, while -79 and -81 land and fade over 10 s.
				if (carcass_profile == -79) {
					__SetGraphicOrAnimation(45, false, 1f, tint_color);
					_time_to_exit = 10f;
					_sprite.sortingLayerID = GL.sort_layer_game_objects;
					__UseBoxCollider(0.675f, 0.875f, _material_carcass_regular);
				} else if (carcass_profile == -80) {
					__SetGraphicOrAnimation(46, false, 1f, tint_color);
					_time_to_exit = 4f;
					_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
					__UseNoCollider();
				} else if (carcass_profile == -81) {
					// Uses the same sprite as -80, but with a small box so that it lands.
					__SetGraphicOrAnimation(46, false, 1f, tint_color);
					_time_to_exit = 10f;
					_sprite.sortingLayerID = GL.sort_layer_game_objects;
					__UseBoxCollider(0.5f, 0.6f, _material_carcass_regular);
				}
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -82:
			case -59: // Vanilla PT2 psycho body, Unused, roller.
			case -60: // Vanilla PT2 psycho body2, roller
			case -61: // Vanilla PT2 psycho head roller, glinting eyes framerate.
				__UseBoxCollider(1.375f, 1, _material_carcass_regular);
				
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.FLOAT);
				// Picks the animator state: -59 gives 13, -60 gives 14, -82 gives 19, and -61
				// falls to 15.
				if (carcass_profile == -59) {
					__SetGraphicOrAnimation(13, true, 1f, tint_color);
				} else if (carcass_profile == -60) {
					__SetGraphicOrAnimation(14, true, 1f, tint_color);
				} else if (carcass_profile == -82) {
					__SetGraphicOrAnimation(19, true, 1f, tint_color);
				} else {
					__SetGraphicOrAnimation(15, true, 1f, tint_color);
				}
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.SHRINK_N_PUFF);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				
				// The visible spin comes from tweening the sprite's transform. It turns +540
				// degrees when moving right and -540 when moving left, or ±360 for -82, and eases
				// out over 0.75 s.
				if (initial_velocity.x > 0) {
					PT2.juicer.J_RotateTween(_sprite.transform, (carcass_profile == -82) ? 360 : 540, new Vector3(0, 0, 180), 0.75f, LeanTweenType.easeOutCirc, null, true);
				} else {
					PT2.juicer.J_RotateTween(_sprite.transform, (carcass_profile == -82) ? -360 : -540, new Vector3(0, 0, 180), 0.75f, LeanTweenType.easeOutCirc, null, true);
				}
				
				// A short shake of the sprite on launch, on top of the spin.
				PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.03125f);
				break;
			case -84: // Hunter -- crate
				__SetRigidProperties(4f, false, 0.5f,WATER_PHYSICS_ATTR.SINK_FAST);

				__SetGraphicOrAnimation(48, false, 1f, tint_color);
				
				_time_to_exit = 10f;

				_sprite.sortingLayerID = GL.sort_layer_game_objects;

				__UseBoxCollider(1f, 0.5f, _material_carcass_regular);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -83: // Crate segment 
				__SetRigidProperties(4f, false, 0.5f,WATER_PHYSICS_ATTR.SINK_FAST);

				__SetGraphicOrAnimation(47, false, 1f, tint_color);

				_time_to_exit = 10f;

				_sprite.sortingLayerID = GL.sort_layer_game_objects;

				__UseBoxCollider(1f, 0.5f, _material_carcass_regular);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -91: // Vanilla PT2 Fighter's Guts.
				__SetRigidProperties(4f, false, 1f,WATER_PHYSICS_ATTR.SINK_FAST);
				__UseNoCollider();
				__SetGraphicOrAnimation(19, true, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE,EXIT_EFFECT.NONE);
				_time_to_exit = 3f;

				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				// Order 80 puts it in front of objects at the default 64.
				_sprite.sortingOrder = 80;			// over fighter body.
				break;
			case -54:
			case -52:
			case -53:
				__UseCircleCollider(0.25f, _material_carcass_regular);
				
				__SetRigidProperties(4f, false, 0.1f,WATER_PHYSICS_ATTR.FLOAT);
				// Picks the sprite index: -52 gives 29, -53 gives 30 and -54 gives 31.
				if (carcass_profile == -52) { // lil demon head fireball
					__SetGraphicOrAnimation(29, false, 1f, tint_color);
				} else if (carcass_profile == -53) { // lil demon body head
					__SetGraphicOrAnimation(30, false, 1f, tint_color);
				} else if (carcass_profile == -54) { // imp poof
					__SetGraphicOrAnimation(31, false, 1f, tint_color);
				}
				
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE,EXIT_EFFECT.IMMEDIATE_SMALL_PUFF);
				// The smallest torque range, 5 to 10 in magnitude.
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -5 + -5 : Random.value * 5 + 5);
				break;
			case -55: // Vanilla PT2 Rock Guy body roller thing
				__UseCircleCollider(0.7f, _material_carcass_regular);
				
				// Water: sink very slowly.
				__SetRigidProperties(4f, true, 2f, WATER_PHYSICS_ATTR.SINK_SLOW);
				
				__SetGraphicOrAnimation(12, true, 1f, tint_color);
				// Zero bounces, so the first collision settles it and cuts the time to 2.5 s.
				__SetProperties(0, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.SHRINK_N_PUFF);
				break;
			case -73: // Vanilla PT2 Rock Guy - head.
			case -74: // Vanilla PT2 Rock Guy - body
				// A flat box shifted down 0.78125 below the pivot.
				__UseBoxCollider(0.9375f, 0.25f, _material_carcass_regular, 0, -0.78125f);
				__SetRigidProperties(4f, true, 1f, WATER_PHYSICS_ATTR.SINK_SLOW);
				__SetGraphicOrAnimation((carcass_profile == -73 ? 17 : 18), true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				break;
			case -75: // Vanilla PT2 Orc demon body.
				__UseNoCollider();
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				_time_to_exit = 10f;
				_sprite.sortingLayerID = GL.sort_layer_game_objects;
				__UseBoxCollider(0.875f, 0.435f, _material_carcass_regular, 0.0625f);
				
				__SetGraphicOrAnimation(41, false, 1f, tint_color);
				// With EXIT_EFFECT.NONE it stays fully visible until the 10 s timer removes it.
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -76: // Vanilla PT2 Orc demon head.
				__UseNoCollider();
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(42, false, 1f, tint_color);
				// 4 s in front of the tiles with no collider, then removed without a fade.
				_time_to_exit = 4f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -77: // Vanilla PT2 Orc demon arm.
				__UseNoCollider();
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(43, false, 1f, tint_color);
				_time_to_exit = 4f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -78: // Vanilla PT2 Orc demon leg.
				__UseNoCollider();
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				__SetGraphicOrAnimation(44, false, 1f, tint_color);
				_time_to_exit = 4f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE, EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -20: // Vanilla PT2 Spider gib (HAND)
				__UseCircleCollider(0.5f, _material_carcass_regular);
				__SetRigidProperties(4f, false, 1f,WATER_PHYSICS_ATTR.FLOAT);
				
				__SetGraphicOrAnimation(9, true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE,EXIT_EFFECT.IMMEDIATE_PUFF);
				// Spin of 55 to 75 in magnitude.
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -20 + -55 : Random.value * 20 + 55);
				break;
			case -19: // Vanilla PT2 Orc big body.
				__UseBoxCollider(1.6f, 1.125f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);

				__SetGraphicOrAnimation(8, true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);			// big slow.
				break;
			case -18: // Vanilla PT2 Orc big body head.
				__UseBoxCollider(1.6f, 0.48f, _material_carcass_regular, 0f, -0.54f);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);

				__SetGraphicOrAnimation(7, true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);			// big slow.
				break;
			case -17: // Vanilla PT2 Orc guts medium
				__UseBoxCollider(1.75f, 0.5f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);

				__SetGraphicOrAnimation(6, true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_SHAKE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);			// big slow.
				break;
			case -16: // Vanilla PT2 Orc lil body axe.
				__UseBoxCollider(1f, 0.6f, _material_carcass_regular, 0f, -0.76f);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_FAST);

				// Chooses one of two sprites at random.
				__SetGraphicOrAnimation((Random.value > 0.5f)? 21 : 22, false, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);
				break;
			case -15: // Vanilla PT2 Orc body axe
			case -14: // Vanilla PT2 Orc arm axe
			case -13: // Vanilla PT2 Orc body axe
			case -12: // Vanilla PT2 Orc leg axe
			case -11:
				__UseNoCollider();
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				// Sets defaults for the group. -11 replaces the layer, collider, sprite and
				// lifetime in the else branch below.
				_time_to_exit = 4f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				
				if (carcass_profile == -13) {
					__SetGraphicOrAnimation(18, false, 1f, tint_color);
				} else if (carcass_profile == -12) {
					__SetGraphicOrAnimation(17, false, 1f, tint_color);
				} else if (carcass_profile == -14) {
					__SetGraphicOrAnimation(20, false, 1f, tint_color);
				} else if (carcass_profile == -15) {
					__SetGraphicOrAnimation(19, false, 1f, tint_color);
				} else {
					_sprite.sortingLayerID = GL.sort_layer_game_objects;
					__UseBoxCollider(0.9f, 1f, _material_carcass_regular);
					__SetGraphicOrAnimation(16, false, 1f, tint_color);
					_time_to_exit = 10f;
				}
				
				// Only -11 fades; the others have no collider and just vanish when their 4 s run
				// out.
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE, carcass_profile == -11 ? EXIT_EFFECT.FADE_AWAY : EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			// Hardcore Pt2
			case -30:
				// A flat box shifted down 0.92262 below the pivot.
				__UseBoxCollider(0.9375f, 0.25f, _material_carcass_regular, 0f, -0.92262f);
				__SetRigidProperties(4f, true, 1f, WATER_PHYSICS_ATTR.SINK_SLOW);
				__SetGraphicOrAnimation(11, true, 1f, tint_color);
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);
				break;
			case -29: // Vanilla PT2 Orc eye
				__SetRigidProperties(4f, false, 2f, WATER_PHYSICS_ATTR.SINK_FAST);

				// Has a collider, but is drawn on the foreground tile layer and lasts 4 s.
				__UseBoxCollider(0.5f, 0.3f, _material_carcass_regular);
				_time_to_exit = 4f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;

				__SetGraphicOrAnimation(28, false, 1f, tint_color);
				__SetProperties(2, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_TIN, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);
				break;
			case -24: 	// Orc#7 Part1-5  <- working spin towards direction
			case -23: 	// Orc#20 Part1-4  <- working spin towards direction
			case -22: 	// Orc#24 Part1-1
			case -21: 	// Orc#8 Part1-7 <- working spin towards direction

				__UseNoCollider();
				
				__SetRigidProperties(4f, false, 2f,WATER_PHYSICS_ATTR.SINK_FAST);
				
				_time_to_exit = 4f;
				_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
				
				// -22, -23 and -24 fall through the scene for 4 s. -21 gets a box, the object
				// layer and 10 s.
				if (carcass_profile == -22) {
					__SetGraphicOrAnimation(11, false, 1f, tint_color);
				} else if (carcass_profile == -23) {
					__SetGraphicOrAnimation(12, false, 1f, tint_color);
				} else if (carcass_profile == -24) {
					__SetGraphicOrAnimation(13, false, 1f, tint_color);
				} else {
					_sprite.sortingLayerID = GL.sort_layer_game_objects;
					__SetGraphicOrAnimation(10, false, 1f, tint_color);
					__UseBoxCollider(0.9f, 1f, _material_carcass_regular);
					_time_to_exit = 10f;
				}

				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -50 : Random.value * 100 + 50);

				break;
			case -25: // Orc carcass - originally "carcass_index == 7" - pumpkin - <- working spin towards direction
				__SetRigidProperties(4f, false, 2f, WATER_PHYSICS_ATTR.SINK_FAST);
				
				// Starts with the no-bounce material and has zero bounces, so its first contact
				// settles it.
				__UseCircleCollider(0.25f, _material_no_bounce);
				_sprite.sortingLayerID = GL.sort_layer_game_objects;
				_time_to_exit = 5f;
				
				__SetGraphicOrAnimation(14, false, 1f, tint_color);
				__SetProperties(0, 25f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.METAL_HOLLOW, DEATH_THROES_SFX.NONE,EXIT_EFFECT.FADE_AWAY);
				
				break;
			case -26: 	// Orc carcass - originally "carcass_index == 8" - body - <- working spin towards direction
				__UseBoxCollider(1.25f, 0.5f, _material_carcass_regular);
				__SetRigidProperties(4f, true, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);

				__SetGraphicOrAnimation(10, true, 1f, tint_color);
				// Fixed rotation, one bounce with a wobble, and a slow sink in water.
				__SetProperties(1, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.SMALL_WOBBLE, BOUNCE_SOUND.BODY_THUD, DEATH_THROES_SFX.NONE, EXIT_EFFECT.FADE_AWAY);			// big slow.
				break;
			case -27: 	// Orc carcass leg - originally "carcass_index == 8" - <- working spin towards direction
			case -28: 	// Orc carcass leg - originally "carcass_index == 8" - <- working spin towards direction - Part1-4
				__UseNoCollider();
				__SetRigidProperties(4f, false, 1f,WATER_PHYSICS_ATTR.SINK_SLOW);
				// Picks the sprite: -27 gives 25 and -28 gives 27.
				__SetGraphicOrAnimation(carcass_profile == -27 ? 25 : 27, false, 1f, tint_color);
				__SetProperties(3, 5f, set_carcass_facing_directly, carcass_faces_right, BOUNCE_EFFECT.NONE, BOUNCE_SOUND.NONE, DEATH_THROES_SFX.NONE,EXIT_EFFECT.NONE);
				_rb.AddTorque((initial_velocity.x > 0) ? Random.value * -100 + -100 : Random.value * 100 + 100);
				_time_to_exit = 4f;
				break;
		}
	}
	
	
	/// <summary>
	/// Sets the box's shape and material, then turns the circle off. Turning the box off and back
	/// on makes the physics engine pick up the new shape and material at once.
	/// </summary>
	private void __UseBoxCollider(float width, float height, PhysicsMaterial2D rb_material, float offset_x = 0f, float offset_y = 0f) {
		_bc.size = new Vector2(width, height);
		_bc.offset = new Vector2(offset_x, offset_y);
		_bc.sharedMaterial = rb_material;
		_cc.enabled = false;
		_bc.enabled = false;
		_bc.enabled = true;
	}
	
	/// <summary>
	/// The circle version of __UseBoxCollider: it disables the box and turns the circle off and on
	/// so the new radius and material take effect.
	/// </summary>
	private void __UseCircleCollider(float radius, PhysicsMaterial2D rb_material) {
		_cc.radius = radius;
		_cc.sharedMaterial = rb_material;
		_bc.enabled = false;
		_cc.enabled = false;
		_cc.enabled = true;
	}
	
	/// <summary>
	/// With both colliders disabled, the body only falls under gravity and cannot bounce, settle or
	/// touch water.
	/// </summary>
	private void __UseNoCollider() {
		_bc.enabled = false;
		_cc.enabled = false;
	}
	
	/// <summary>
	/// Stores the per-profile behaviour and sets facing. It needs the launch velocity already on
	/// the rigidbody when facing is taken from _rb.velocity.x.
	/// </summary>
	private void __SetProperties(int num_bounces, float crash_threshold, bool set_facing_directly, bool carcass_faces_right, BOUNCE_EFFECT bounce_effect, BOUNCE_SOUND bounce_snd, DEATH_THROES_SFX death_throe_snd, EXIT_EFFECT exit_effect) {
		_num_bounces = num_bounces;
		
		if (set_facing_directly) {
			// With set_facing_directly, the caller's flag wins: true picks GL.flipped_x and false
			// picks Vector3.one.
			_graphic_transform.localScale = carcass_faces_right ? GL.flipped_x : Vector3.one;
		} else {
			// Otherwise facing follows the launch direction. A positive x velocity picks
			// GL.flipped_x, and zero or a negative x picks Vector3.one.
			_graphic_transform.localScale = _rb.velocity.x > 0 ? GL.flipped_x : Vector3.one;
		}
			
		_crash_threshold = crash_threshold;

		_bounce_effect = bounce_effect;
			
		_bounce_sound = bounce_snd;
		_death_snd = death_throe_snd;
		
		_exit_effect = exit_effect;
	}
	
	/// <summary>
	/// The same index means different things depending on is_animated: an animator state when true,
	/// a position in carcass_sprites when false. Case 0 and case 7 both pass 0 but get different
	/// graphics.
	/// </summary>
	private void __SetGraphicOrAnimation(int index_id, bool is_animated, float carcass_scale_size, string tint_color) {
		if (is_animated) {
			_anim.enabled = true;
			_anim.SetInteger(GL.anim, index_id);
		} else {
			// The animator is disabled so it cannot overwrite the sprite assigned on the next
			// line.
			_anim.enabled = false;
			_sprite.sprite = PT2.sprite_lib.carcass_sprites[index_id];
		}
		
		_local_scale = carcass_scale_size;
		// Uniform scale on the root. For example, 1.2 gives (1.2, 1.2, 1.2). It also replaces the
		// 0.65 shrink left from an earlier shrink-and-puff run.
		_transform.localScale = carcass_scale_size * Vector3.one;
		// A null tint gives white. Otherwise the hex string goes through GL.C_HexToColor, and the
		// result is stored for FADE_AWAY.
		_sprite_color = (tint_color == null ? Color.white : GL.C_HexToColor(tint_color, 255));
		_sprite.color = _sprite_color;
	}
	
	private void __SetRigidProperties(float rb_gravity = 4f, bool rb_fixed_angle = false, float rb_mass = 1f, WATER_PHYSICS_ATTR water_physics_attr = WATER_PHYSICS_ATTR.SINK_FAST) {
		// Drag and gravity are rewritten on every setup, so the water changes made in
		// OnTriggerStay2D do not carry over.
		_rb.drag = 0f;
		_rb.gravityScale = rb_gravity;
		_rb.fixedAngle = rb_fixed_angle;
		
		_rb.mass = rb_mass;
		_water_physics_attr = water_physics_attr;
	}
	
	/// <summary>
	/// Moves the object to the given layer and replaces the lifetime with time_to_fade.
	/// </summary>
	private void __SetRareProperties(int num_layer, float time_to_fade) {
		base.gameObject.layer = num_layer;
		_time_to_exit = time_to_fade;
	}
	
	/// <summary>
	/// Volume is the previous frame's speed sum over 25, with a floor of 0.2 and a cap of 1. For
	/// example, 10 gives 0.4, 3 gives 0.12 (raised to 0.2) and 30 gives 1.
	/// </summary>
	private void _SoundEffects() {
		float volume_mod = 1f;
		
		if (_last_frame_velocity < 25f) {
			volume_mod = _last_frame_velocity / 25f;
		}
		if (volume_mod < 0.2f) {
			volume_mod = 0.2f;
		}
		
		// The checks are independent, but _bounce_sound holds one value, so at most one clip
		// plays. NONE plays nothing.
		if (_bounce_sound == BOUNCE_SOUND.BODY_THUD) {
			PT2.sound_g.PlayCommonSfx(139, _transform.position, volume_mod, 0.6f, GL.M_RandomPitch(1f, 0.1f));
		}
		
		if (_bounce_sound == BOUNCE_SOUND.METAL_TIN) {
			PT2.sound_g.PlayCommonSfx(119, _transform.position, volume_mod, 0.6f, GL.M_RandomPitch(1f, 0.1f));
		}
		
		if (_bounce_sound == BOUNCE_SOUND.METAL_HOLLOW) {
			PT2.sound_g.PlayCommonSfx(148, _transform.position, volume_mod, 0.6f, GL.M_RandomPitch(1f, 0.1f));
		}
	}
	
	/// <summary>
	/// Called when a shrink starts, either in Update or on surfacing. Only SPIDER has a sound; NONE
	/// returns at once.
	/// </summary>
	private void _PlayDeathThroesSfx() {
		switch (_death_snd) {
			case DEATH_THROES_SFX.NONE:
				return;
			case DEATH_THROES_SFX.SPIDER:
				PT2.sound_g.PlayUncommonSfx("spider_death", _transform.position, 1f, 0.65f);
				break;
		}
	}

	void OnCollisionEnter2D(Collision2D collision) {
		// For example, with _num_bounces 3, three collisions play the bounce effects and the
		// fourth runs the settle branch.
		if (_num_bounces > 0) {
			_num_bounces--;
			
			// smoke
			if (!_splashed_in_water) {
				// The cloud is skipped for NONE_NO_SMOKE and for any carcass that has already
				// splashed into water.
				if (_bounce_effect != BOUNCE_EFFECT.NONE_NO_SMOKE) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
			}
			
			// other custom effects:
			if (_bounce_effect == BOUNCE_EFFECT.SMALL_WOBBLE) {
				// Wobbles around the current scale, so the facing flip stays in place.
				PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, _graphic_transform.localScale, 0.125f, 0.2f, 2);
				
			} else if (_bounce_effect == BOUNCE_EFFECT.SMALL_SHAKE) {
				PT2.juicer.J_ShakeZero(_graphic_transform, 0.125f, 0.03125f);
			}
			_SoundEffects();
		} else { // settle on the ground.
			// Only the vertical speed is cleared, so the body keeps sliding sideways on the
			// ground.
			GetComponent<Rigidbody2D>().velocity = new Vector2(GetComponent<Rigidbody2D>().velocity.x, 0); // keep sliding.
		
			// The body moves to DEADRESTED once it settles.
			base.gameObject.layer = GL.num_layer_DEADRESTED;
			
			// The no-bounce material goes on whichever collider is enabled, and toggling it
			// applies the change immediately.
			if (_bc.enabled) {
				_bc.sharedMaterial = _material_no_bounce;
				_bc.enabled = false;
				_bc.enabled = true;
			} else {
				_cc.sharedMaterial = _material_no_bounce;
				_cc.enabled = false;
				_cc.enabled = true;
			}
			
			if (_exit_effect == EXIT_EFFECT.SHRINK_N_PUFF) {
				// Caps the remaining time at 2.5 s, so the shrink in Update begins about half a
				// second after landing. For example, 8 s left becomes 2.5 s.
				if (_time_to_exit > 2.5f) {
					_time_to_exit = 2.5f;
				}
				
			} else if (_exit_effect == EXIT_EFFECT.IMMEDIATE_PUFF) {
				// Exits on the spot with the puff sound. The two cloud bursts are skipped if it
				// has splashed.
				PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
				if (!_splashed_in_water) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + _CARCASS_SMOKE_OFFSET, 5, Vector2.one, DIRECTION.UP, "9e578d");
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + _CARCASS_SMOKE_OFFSET, 6, Vector2.one, DIRECTION.UP, "6e579e");
				}
				_Exit();
			} else if (_exit_effect == EXIT_EFFECT.IMMEDIATE_SMALL_PUFF) {
				PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
				if (!_splashed_in_water) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
				}
				_Exit();
			} else if (_exit_effect == EXIT_EFFECT.EXIT_WITH_LAST_BOUNCE) {
				// Leaves silently on settling.
				_Exit();
			}
		}
	}

	/// <summary>
	/// Runs on every frame of overlap, but only water-layer triggers count.
	/// </summary>
	void OnTriggerStay2D(Collider2D other) {
		if (other.gameObject.layer != GL.num_layer_WATER) {
			return;
		}
		
		// Uses the bounds of the enabled box, or else the circle's, for how much of the body is
		// inside the water volume.
		float submerge_percent = GL.C_GetWaterSubmersionPercent(_bc.enabled ? _bc.bounds : _cc.bounds, other.bounds);

		// The splash needs more than 70% submersion and happens once, because the flag is latched
		// here.
		if (!_splashed_in_water && submerge_percent > 0.7f) {
			GL.E_GenerateWaterSplashViaBounds(_transform.position, _bc.enabled ? _bc.bounds : _cc.bounds, false, 141, 1f, 0.4f);
			_splashed_in_water = true;
			
			
			// Floaters:
	
			if (_exit_effect == EXIT_EFFECT.IMMEDIATE_PUFF) {
				PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + _CARCASS_SMOKE_OFFSET, 5, Vector2.one, DIRECTION.UP, "9e578d");
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + _CARCASS_SMOKE_OFFSET, 6, Vector2.one, DIRECTION.UP, "6e579e");
				_Exit();
			} else if (_exit_effect == EXIT_EFFECT.IMMEDIATE_SMALL_PUFF) {
				PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
				_Exit();
			} else if (_exit_effect == EXIT_EFFECT.EXIT_WITH_LAST_BOUNCE) {
				_Exit();
			} else {
				// sink.
				if (_water_physics_attr == WATER_PHYSICS_ATTR.SINK_FAST) { // fast sinker
					// Fast sinker: velocity halves and gravity halves, for example 4 down to 2.
					_rb.velocity = _rb.velocity * 0.5f;
					_rb.gravityScale = _rb.gravityScale / 2f;	// slow down
					_rb.angularDrag = _rb.angularDrag * 2f;
					_rb.drag = _rb.drag * 2f;
					
				} else if (_water_physics_attr == WATER_PHYSICS_ATTR.SINK_SLOW) { // slow sinker
					// Slow sinker: velocity drops to a quarter and gravity to a sixth, for example
					// 4 down to about 0.67.
					_rb.velocity = _rb.velocity * 0.25f;
					_rb.gravityScale = _rb.gravityScale / 6f;	// slow down
					_rb.angularDrag = _rb.angularDrag * 3f;
					_rb.drag = _rb.drag * 3f;
					
					
				} else { // floater - give it the boost.
					// Floater: the downward speed is reduced, for example -10 becomes -8. Negative
					// gravity and drag of 5 then lift it gently toward the surface.
					_rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y / 1.25f);
					_rb.gravityScale = -0.75f;
					_rb.drag = 5f;
					_rb.angularDrag = 3f;
				}
			}
		}
		
		// A floater that has risen below 60% submersion is frozen in place. The 0.6 exit threshold
		// sits below the 0.7 entry threshold, so it stops a little above where it splashed.
		if (_splashed_in_water && _water_physics_attr == WATER_PHYSICS_ATTR.FLOAT && submerge_percent < 0.6f) {
			// float
			_rb.isKinematic = true;
			_rb.velocity = Vector2.zero;
			
			// Switching to FLOAT_INERT stops this block from running again on later trigger
			// frames.
			_water_physics_attr = WATER_PHYSICS_ATTR.FLOAT_INERT;
			
			// float
			PT2.juicer.J_RotateSineWobble(_sprite.transform, 2f, 4f, 4);
			
			// Collapse:
			if (_exit_effect == EXIT_EFFECT.SHRINK_N_PUFF && !_started_shriveling_process) {
				// Caps the remaining time at 2 s and starts the shrink now. Setting the flag keeps
				// Update from starting it a second time.
				_time_to_exit = _time_to_exit < 2 ? _time_to_exit : 2;
				PT2.juicer.J_ColorLerp(_sprite, false, _sprite.color, Color.black, 1.75f);
				LeanTween.scale(gameObject, new Vector3(0.65f, 0.65f, 1), 2f);
				_PlayDeathThroesSfx();
				_started_shriveling_process = true;
			}
		}
	}

	/// <summary>
	/// Reacts to named messages by shaking or wobbling the sprite, playing sounds, shaking the
	/// camera or emitting dust. Unknown messages do nothing.
	/// </summary>
	public void InformStringEvent(string message) {
		switch (message) {
			case "body_shake":
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.125f, 0.03125f);
        	    break;
        	    
			case "body_wobble":
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.6f, 0.3f, 3);
        	    break;
        	case "knight_body_fall":
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.125f, 0.03125f);
				// The dust centre shifts 0.59375 toward the facing side, taken from the sign of
				// the sprite's x scale. Two clouds then go out 1.25 to either side.
				float xx = (_sprite.transform.localScale.x > 0) ? (0.3125f + 0.28125f) : (-(0.3125f + 0.28125f));
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + xx - 1.25f, _transform.position.y - 0.875f, 0),
						-1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + xx + 1.25f, _transform.position.y - 0.875f, 0),
						-1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
        	    break;
        	case "borg_shake":
        	    PT2.sound_g.PlayUncommonSfx("borg_fall", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1, 0.1f));
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.125f, 0.03125f);
        	    break;
			case "borg_body_fall":
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.125f, 0.03125f);
				// Same as the knight case, but with an uneven shift: +0.35 when the x scale is
				// positive and -0.5 otherwise.
				float xx2 = (_sprite.transform.localScale.x > 0) ? 0.35f : -0.5f;
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + xx2 - 1.25f, _transform.position.y - 0.875f, 0),
						-1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + xx2 + 1.25f, _transform.position.y - 0.875f, 0),
						-1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
        	    break;
        	case "troll_knees":
        	    PT2.sound_g.PlayCommonSfx(139, _transform.position, 1f, 0.6f, GL.M_RandomPitch(1, 0.1f));
        	    PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.03125f);
				PT2.camera_control.ActionShake(0.2f, 0.03125f, 2, 0);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 1.25f, 0),
						-1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 1.25f, 0),
						-1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
        	    break;
        	case "troll_body":
				PT2.sound_g.PlayUncommonSfx("heavy_stomp", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1, 0.1f));
				PT2.camera_control.ActionKick(new Vector2(0, 0.25f), 0.75f);
				PT2.camera_control.ActionShake(0.5f, 0.03125f, 2, 0);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position,
						7, Vector2.one, DIRECTION.UP, "7f5c44");
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 1.25f, 0),
						2, Vector2.one, DIRECTION.UP);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 1.25f, 0),
						2, Vector2.one, DIRECTION.UP);
        	    break;
        }
	}
	/// <summary>
	/// Integer events are accepted but have no effect.
	/// </summary>
	public void InformEvent(int event_id) { }

	/// <summary>
	/// Reached from the timer in Update, from the settle branch of OnCollisionEnter2D and from the
	/// water splash.
	/// </summary>
	private void _Exit() {
		// Reads the direction at the moment of exit. A body moving left, or at rest, passes false
		// to DropLoot.
		bool right = _rb.velocity.x > 0;

		if (_loot_drop_string != null) {
			PT2.item_gen.DropLoot(_transform.position, _loot_drop_string, right);
		}

		gameObject.Recycle();
	}
}
