/*
 * Drives the player character's ocarina songs, tool use (javelin and kobold gun), eating and
 * drinking, grabbing liftable objects, and several scripted states: walking to an NPC, the
 * sleeping tutorial and paralysis. The _STATE_ methods each run one step of a state and leave it
 * by calling _GoToState. They share counters such as _misc_count, _wait_time and
 * _finished_consuming, so each state gives these its own meaning. Throws and gun shots go through
 * PT2.item_gen.SummonProjectile, and song playing ends by moving to OCARINA_FINISHED and notifying
 * every song field under the character.
 */
using UnityEngine;
using System;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface {
	// ==========================================================================
	// INTERFACE FUNCTIONS 
	// ==========================================================================
	void _PlayedOcarinaSong(int song_index) {
		// yay records whether a song actually took effect. Only then do the timestamp, the
		// OCARINA_FINISHED state change and the song field effects at the end run.
		bool yay = false;
		// Indexes 0 to 5 map to item IDs 124, 125, 126, 127, 129 and 128; any other index matches
		// no case and does nothing. A song plays if its item is owned or if the character stands
		// in a song field whose learnable_song equals the index, so a song can be played before it
		// is owned.
		switch (song_index) {
			case 0:
				if (PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(124)") || _OnSongLearningField(song_index)) {
					yay = true;
					// Change the music
					PT2.screen_covers.HazeScreen("ffffff",1f,1f,8f);
					PT2.sound_g.PlayGlobalCommonSfx(235,1,1,2);
					// The same period is passed to Ocarina_MuffleTimeout, so the muffle lasts as
					// long as the stored freeze-out value.
					_song_freezeout_period = 11.5f;
					PT2.sound_g.Ocarina_MuffleTimeout(_song_freezeout_period);
					// display the message that you played the song
					PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["PLAYED_SONG"],DB.ITEM_DEFS[124].item_name),DisplayMessagesLogic.MSG_TYPE.GALE_PLUS_STATUS);
				}
			break;
			case 1:
				if (PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(125)") || _OnSongLearningField(song_index)) {
					yay = true;
					// Change the music
					PT2.screen_covers.HazeScreen("ffffff",1f,1f,10f);
					PT2.sound_g.PlayGlobalCommonSfx(237,1,1,2);
					_song_freezeout_period = 9.5f;
					PT2.sound_g.Ocarina_MuffleTimeout(_song_freezeout_period);
					// display the message that you played the song
					PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["PLAYED_SONG"],DB.ITEM_DEFS[125].item_name),DisplayMessagesLogic.MSG_TYPE.GALE_PLUS_STATUS);
				}
			break;
			case 2:
				if (PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(126)") || _OnSongLearningField(song_index)) {
					yay = true;
					// Change the music
					PT2.screen_covers.HazeScreen("ffffff",1f,1f,7f);
					PT2.sound_g.PlayGlobalCommonSfx(239,1,1,2);
					_song_freezeout_period = 7f;
					PT2.sound_g.Ocarina_MuffleTimeout(_song_freezeout_period);
					// display the message that you played the song
					PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["PLAYED_SONG"],DB.ITEM_DEFS[126].item_name),DisplayMessagesLogic.MSG_TYPE.GALE_PLUS_STATUS);
				}
			break;
			case 3:
				if (PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(127)") || _OnSongLearningField(song_index)) {
					// Cases 3 to 5 apply a cooldown only when their save flag is set: an enhanced
					// song can't be replayed until 1200 seconds (20 minutes) after its last
					// enhanced play.
					bool pendant_is_enhanced = PT2.save_file.GetBoolByName("PANSELO_SONG_HEALS");
					if (pendant_is_enhanced && Time.time - _time_panselo_song_played < 1200f) {
						// Example: played 500 s ago gives time_left 700, and 700 / 60 = 11.67,
						// which CeilToInt turns into 12 minutes in the CANT_PLAY_SONG text. yay
						// stays false here, so the state doesn't change.
						float time_left = 1200f - (Time.time - _time_panselo_song_played);
						int minutes_left = Mathf.CeilToInt(time_left / 60f);
						_PulseSpriteColor(Color.cyan);
						PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["CANT_PLAY_SONG"],DB.ITEM_DEFS[127].item_name,minutes_left),DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
					}
					else {
						yay = true;
						// Change the music
						PT2.screen_covers.HazeScreen("ffffff",1f,1f,9f);
						PT2.sound_g.PlayGlobalCommonSfx(236,1,1,2);
						_song_freezeout_period = 10f;
						// In this case the muffle lasts 12 s while _song_freezeout_period is 10 s.
						PT2.sound_g.Ocarina_MuffleTimeout(12f);
						// display the message that you played the song
						PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["PLAYED_SONG"],DB.ITEM_DEFS[127].item_name),DisplayMessagesLogic.MSG_TYPE.GALE_PLUS_STATUS);
						// The timestamp is only written for enhanced plays, and the check above
						// ignores it when the flag is off, so unenhanced plays never start a
						// cooldown.
						if (pendant_is_enhanced) {
							// Effects are passed to Apply_TIDAL_effects as a "name,amount" string.
							PT2.gale_interacter.Apply_TIDAL_effects("hp,99",true);
							_time_panselo_song_played = Time.time;
						}
					}
				}
			break;
			case 4:
				if (PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(129)") || _OnSongLearningField(song_index)) {
					bool pendant_is_enhanced = PT2.save_file.GetBoolByName("BATTLE_SONG_BOOSTS");
					if (pendant_is_enhanced && Time.time - _time_battle_song_played < 1200f) {
						float time_left = 1200f - (Time.time - _time_battle_song_played);
						int minutes_left = Mathf.CeilToInt(time_left / 60f);
						_PulseSpriteColor(Color.red);
						PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["CANT_PLAY_SONG"],DB.ITEM_DEFS[129].item_name,minutes_left),DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
					}
					else {
						yay = true;
						// Change the music
						PT2.screen_covers.HazeScreen("ffffff",1f,1f,3.7f);
						PT2.sound_g.PlayGlobalCommonSfx(238,1,1,2);
						_song_freezeout_period = 4f;
						PT2.sound_g.Ocarina_MuffleTimeout(3.7f);
						// display the message that you played the song
						PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["PLAYED_SONG"],DB.ITEM_DEFS[129].item_name),DisplayMessagesLogic.MSG_TYPE.GALE_PLUS_STATUS);
						if (pendant_is_enhanced) {
							PT2.gale_interacter.Apply_TIDAL_effects("atk_buff,370",true);
							_time_battle_song_played = Time.time;
						}
					}
				}
			break;
			case 5:
				if (PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(128)") || _OnSongLearningField(song_index)) {
					bool pendant_is_enhanced = PT2.save_file.GetBoolByName("PHOENIX_SONG_BOOSTS");
					if (pendant_is_enhanced && Time.time - _time_phoenix_song_played < 1200f) {
						float time_left = 1200f - (Time.time - _time_phoenix_song_played);
						int minutes_left = Mathf.CeilToInt(time_left / 60f);
						_PulseSpriteColor(Color.green);
						PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["CANT_PLAY_SONG"],DB.ITEM_DEFS[128].item_name,minutes_left),DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
					}
					else {
						yay = true;
						// Change the music
						PT2.screen_covers.HazeScreen("00ff00",1f,1f,4f);
						PT2.sound_g.PlayGlobalCommonSfx(240,1,1,2);
						_song_freezeout_period = 4f;
						PT2.sound_g.Ocarina_MuffleTimeout(4f);
						// display the message that you played the song
						PT2.display_messages.DisplayMessage(string.Format(DB.TRANSLATE_map["PLAYED_SONG"],DB.ITEM_DEFS[128].item_name),DisplayMessagesLogic.MSG_TYPE.GALE_PLUS_STATUS);
						if (pendant_is_enhanced) {
							PT2.gale_interacter.Apply_TIDAL_effects("st_regen,370",true);
							_time_phoenix_song_played = Time.time;
						}
					}
				}
			break;
		} // end switch
		if (yay) {
			_time_of_last_song = Time.time;
			// set state to OCARINA_FINISHED
			_GoToState(GALE_STATE.OCARINA_FINISHED,0);
			// if the ai zone supports the function and has the script on it run it
			Collider2D[] hits = Physics2D.OverlapPointAll(_transform.position,GL.mask_SongField);
			if (hits.Length > 0) {
				for (int i = 0;i < hits.Length;i++) {
					hits[i].GetComponent<AIZone>().PerformSongFieldEffect(song_index);
				}
			}
		}
	} // end function
	/// <summary>
	/// OverlapPoint returns a single collider, so where several song fields overlap, only the one
	/// it returns is compared against song_index.
	/// </summary>
	bool _OnSongLearningField(int song_index) {
		Collider2D hit = Physics2D.OverlapPoint(_transform.position,GL.mask_SongField);
		if (hit) {
			return (song_index == (hit.GetComponent<AIZone>().learnable_song));
		}
		return false;
	}
	// ==========================================================================
	// STATES STATES STATES STATES STATES 
	// ==========================================================================
	void _STATE_JavelinGetAndHold() {
		// The stick must pass ±0.5 to turn the character. Between those values facing is kept, and
		// the sign of localScale.x is the facing that every throw and shot below reads (positive
		// is right).
		if (_control.LEFT_RIGHT_AXIS >= 0.5f) {
			_transform.localScale = Vector3.one;
		}
		if (_control.LEFT_RIGHT_AXIS <= -0.5f) {
			_transform.localScale = GL.flipped_x;
		}
		_JavelinOrGunMovement();
		// _misc_count counts frames held in this state. A throw is charged once it reaches 45, or
		// 25 with DEBUG_CAN_SPEED_CHARGE.
		int charge_limit = (DEBUG_CAN_SPEED_CHARGE)? 25:45;
		// Switching the HUD tool away from the item in use puts the javelin away instead of
		// throwing it.
		if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID) {
			PT2.sound_g.PlayGlobalCommonSfx(173,1,1,2);
			_MoveCancelations(true,true);
			_GoToState(GALE_STATE.JAVELIN_PUTAWAY);
		}
		else if (DEBUG_CAN_STORE_CHARGE && _misc_count >= 2 * charge_limit && (_control.UP_DOWN_AXIS <= -0.95f || _control.CROUCH_HELD)) {
			// Storing a charge needs twice the limit (90 frames, or 50) plus down or crouch. It
			// ducks with _stored_charge_atk set rather than throwing.
			_GoToState(GALE_STATE.GO_TO_DUCK);
			PT2.sound_g.PlayCommonSfx(29,_transform.position,1,0,1.6f,0f);
			PT2.juicer.J_ColorLerp(_sprite,true,Color.white,GL.C_HexToColor("00ffff"),0.5f);
			_stored_charge_atk = true;
		}
		else { // keep holding
			_misc_count++;
			// The equality is true on only one frame, so the charged animation and sound start
			// once.
			if (DEBUG_CAN_ENERGY_SPEAR && _misc_count == charge_limit) {
				_anim.SetInteger(anim_state,14);
				PT2.sound_g.PlayGlobalCommonSfx(29,1,1,2);
			}
			// Releasing the tool button after 0.2 s throws. The throw is charged only if the count
			// reached the limit and energy spears are enabled.
			if (_wait_time > 0.2f && !_control.TOOL_HELD) { // let go of the use itembutton
				_ThrowJavelin(_misc_count >= charge_limit && DEBUG_CAN_ENERGY_SPEAR);
				_GoToState(GALE_STATE.JAVELIN_THROW);
			}

			// The particle feedback below only exists for energy spears.
			if (!DEBUG_CAN_ENERGY_SPEAR) {return;}
			if (_misc_count <= charge_limit) {
				if (_misc_count % 9 == 0) {
					// randx ranges from -0.15625 to 0.65625. It is subtracted when facing right
					// and added when facing left, so particles appear mostly behind the character.
					// For example, Random.value 0.5 gives 0.25 units behind.
					float randx = -0.15625f + 0.8125f * UnityEngine.Random.value;
					Vector3 somewhere = new Vector3(
						_transform.position.x + ((_transform.localScale.x > 0f) ? -randx:randx),
						_transform.position.y + 0.4f
					);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,somewhere,2,
						Vector2.up,DIRECTION.UP,GL.cyan_color
					);
					if (_misc_count >= charge_limit) {
						// With _is_sprinting set, _JavelinOrGunMovement stops air steering, and
						// _STATE_PutToolAway goes to IN_AIR_LEAPING_STATE when airborne.
						_is_sprinting = true;
					}
				}
			}
			else {
				// Past the limit, particles come every 7th frame instead of every 9th, at a random
				// height up to 0.4.
				if (_misc_count % 7 == 0) {
					float randx = -0.15625f + 0.8125f * UnityEngine.Random.value;
					Vector3 somewhere = new Vector3(
						_transform.position.x + ((_transform.localScale.x > 0f) ? -randx:randx),
						_transform.position.y + 0.4f * UnityEngine.Random.value,
						0f
					);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,somewhere,2,
						Vector2.up,DIRECTION.UP,GL.cyan_color
					);
				}
			}
		}
	}
	/// <summary>
	/// Each throw costs 52.5 stamina. The spear spawns 0.3 ahead of the character and 0.2188 up.
	/// </summary>
	void _ThrowJavelin(bool super_charged_spear) {
		_UseUpStamina(52.5f,false);
		Vector3 javelin_pos = new Vector3(
			_transform.position.x + ((_transform.localScale.x > 0f) ? 0.3f:-0.3f),
			_transform.position.y + 0.2188f,
			0f
		);
		// If ground lies within 1 unit ahead, the spawn point moves 0.5 back toward the character.
		if (Physics2D.Raycast(javelin_pos,(_transform.localScale.x > 0f)? Vector2.right:-Vector2.right,1f,GL.mask_GROUND)) {
			javelin_pos = new Vector3(
				javelin_pos.x + ((_transform.localScale.x > 0f)? -0.5f:0.5f),
				javelin_pos.y,
				0f
			);
		}
		// recycle the spears
		_my_javelin_projectile3 = _my_javelin_projectile2;
		// The three references shift so slot 1 is the newest spear. The spear previously held in
		// slot 3 is dropped from these fields, but the projectile itself isn't touched.
		_my_javelin_projectile2 = _my_javelin_projectile1;
		// make a new one
		_my_javelin_projectile1 = PT2.item_gen.SummonProjectile(javelin_pos);
		Vector2 launch_impulse;
		// A charged throw consumes any stored charge and flies at 20 instead of 16, with its own
		// projectile type and sound.
		if (super_charged_spear) {
			_stored_charge_atk = false;
			PT2.sound_g.PlayGlobalCommonSfx(127,1,1,2);
			_my_javelin_projectile1.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_JAVELIN_CHARGED);
			launch_impulse = new Vector2((_transform.localScale.x > 0f)? 20f:-20f, 0f);
		}
		else {
			PT2.sound_g.PlayGlobalCommonSfx(103,1,GL.M_RandomPitch(1,0.1f),0);
			_my_javelin_projectile1.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_JAVELIN);
			launch_impulse = new Vector2((_transform.localScale.x > 0f)? 16f:-16f, 0f);
		}
		// The third argument uses 30 for rightward throws and 150 for leftward ones, values
		// mirrored about 90. The boolean is the rightward flag.
		_my_javelin_projectile1.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,launch_impulse,
			(launch_impulse.x > 0f)?30:150,
			0f,0f,launch_impulse.x > 0f,0f,0f
		);
	}

	/// <summary>
	/// Each shot costs 43.75 stamina and pushes the character back at 15 units against its facing.
	/// It sets both momentum and velocity, and kicks the camera the same way.
	/// </summary>
	void _ShootKoboldGun() {
		_UseUpStamina(43.75f,false);
		// kick back 0.35
		if (_transform.localScale.x > 0f) {
			PT2.camera_control.ActionKick(0.35f * -Vector2.right,0.75f);
			momentum.x = -15f;
			velocity.x = -15f;
		}
		else {
			PT2.camera_control.ActionKick(0.35f * Vector2.right,0.75f);
			momentum.x = 15f;
			velocity.x = 15f;
		}

		Vector3 barrel_tip_pos = new Vector3(
			_transform.position.x + ((_transform.localScale.x > 0f)? 1.2f:-1.2f),
			_transform.position.y + 0.025f,
			0f
		);
		PT2.juicer.J_SparkLight(Color.red,barrel_tip_pos,0.5f,4,5f,4f,-2f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,barrel_tip_pos,0,
			Vector2.right,DIRECTION.UP,GL.red_color
		);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,barrel_tip_pos,1,
			0.7f * Vector2.one,DIRECTION.UP,GL.red_color
		);
		// Missile mode fires one STRAIGHT_BUILDUP projectile. Its angle comes from the vector from
		// the barrel tip back to the character, and the scaled arguments are 1.25 and -15.
		if (_shooting_kobold_missile) {
			PT2.sound_g.PlayGlobalCommonSfx(116,1,GL.M_RandomPitch(0.9f,0.1f),1);
			float bullet_angle = GL.M_Vector2ToAngle((Vector2)(_transform.position - barrel_tip_pos));
			Vector2 bullet_impact = new Vector2((_transform.localScale.x > 0f)? 30f:-30f, 0f);
			ProjectileLogic new_projectile = PT2.item_gen.SummonProjectile(barrel_tip_pos);
			new_projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_GALE_MISSILE);
			new_projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP,bullet_impact,bullet_angle,0f,
				20f*0.0625f,bullet_impact.x > 0,-240*0.0625f,0f
			);
		}
		else {
			PT2.sound_g.PlayGlobalCommonSfx(226,1,GL.M_RandomPitch(1.2f,0.1f),1);
			PT2.juicer.J_RotateSineWobble(_sprite_transform,0.15f,8f,1);
			// Spread mode resets the bullet counter and tweens 0 to 1 over 0.1 s.
			// _ShootKoboldGunHelper spawns bullets as the tween advances.
			_kobold_bullets_shot = 0;
			LeanTween.SafeValue(_ShootKoboldGunHelper,0f,1f,0.1f);
		}
	}
	void _ShootKoboldGunHelper(float tween_val) {
		// Example: at tween value 0.5, RoundToInt(2.5) is 2 (Mathf rounds halves to even), and at
		// 1 it is 5. The while loop catches up when a frame skips values, so five bullets exist
		// once the tween reaches 1.
		int bullets_needed = Mathf.RoundToInt(5f * tween_val);
		while (_kobold_bullets_shot < bullets_needed) {
			// Bullets fan out in 25° steps: -50, -25, 0, 25, 50 facing right, or 130 to 230 facing
			// left. Each has a random speed of 16 to 21.
			float start_angle_deg = (_transform.localScale.x > 0f)? -50f:130f;
			// The barrel tip is recomputed per bullet, so bullets follow the character as it
			// recoils during the 0.1 s tween.
			Vector3 barrel_tip_pos = new Vector3(
				_transform.position.x + ((_transform.localScale.x > 0f)? 1.2f:-1.2f),
				_transform.position.y + 0.025f,
				0f
			);
			ProjectileLogic up_and_out = PT2.item_gen.SummonProjectile(barrel_tip_pos);
			up_and_out.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_GALE_BULLET);
			float angle_this_round = (start_angle_deg + _kobold_bullets_shot * 25f);
			Vector2 bullet_impact1 = GL.M_AngleToVector2(angle_this_round,16f + 5f * UnityEngine.Random.value);
			up_and_out.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,bullet_impact1,(_transform.localScale.x > 0f)?45f:135f,0f,0f,true,0f,0);	
			_kobold_bullets_shot++;
		}
	}
		
	void _STATE_PutToolAway() {
		_JavelinOrGunMovement();
		// After 0.3 s the state exits to DEFAULT on ground, to IN_AIR_LEAPING_STATE when
		// sprinting, and otherwise to IN_AIR.
		if (_wait_time > 0.3f) {
			if (_mover2.collision_info.below) {
				_GoToState(GALE_STATE.DEFAULT);
			}
			else if (_is_sprinting) {
				_GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
			}
			else {
				_GoToState(GALE_STATE.IN_AIR);
			}
		}
	}
	/// <summary>
	/// On ground, horizontal speed loses 15% per call. When not sprinting, speeds under 0.01 snap
	/// to zero, and airborne movement gets jump handling and steering at a quarter of normal
	/// acceleration. Sprinting in the air leaves velocity untouched.
	/// </summary>
	void _JavelinOrGunMovement() {
		if (_is_sprinting) {
			if (_mover2.collision_info.below) {
				velocity.x *= 0.85f;
			}
		}
		else {
			if (_mover2.collision_info.below) {
				velocity.x *= 0.85f;
				if (Mathf.Abs(velocity.x) < (0.01f)) {
					velocity.x = 0f;
				}
			}
			else {
				__NormalJumpConditions();
				_MovementVx(max_vx_run,acceleration_x / 4f,0.6f,true); 
			}
		}
	}
	void _STATE_EatOrDrink() {
		velocity.x *= 0.85f;
		// Down or crouch cancels to DEFAULT. If that happens before the count reaches 6, the item
		// is never used up.
		if (_control.UP_DOWN_AXIS <= -0.95f || _control.CROUCH_HELD) {	
			_MoveCancelations(true,true);
			_GoToState(GALE_STATE.DEFAULT);
		}
		else {
			_frames_until_eat_finish--;
			_consuming_food_effects_timer -= Time.deltaTime;
			// The timer fill reaches 1 exactly when the count hits 6, the consume point below.
			// Example: with _max_frames_to_finish_eat 60 and 36 frames left, the fill is 1 - 30/60
			// = 0.5.
			_gale_timer.DisplayTimer(1f - (float)(_frames_until_eat_finish - 6) / (float)_max_frames_to_finish_eat);
			// These flags only report the current state; any other state running this method gets
			// the third sound.
			bool finished_drinking_syrup = _curr_state_enum == GALE_STATE.DRINKING_STATE;
			bool finished_eating_solid = _curr_state_enum == GALE_STATE.EATING_STATE;
			// Stop consuming or play effects
			if (_consuming_food_effects_timer <= 0f) {
				if (finished_eating_solid) {
					PT2.sound_g.PlayGlobalCommonSfx(131,1,GL.M_RandomPitch(1f,0.1f),1);
				}
				else if (finished_drinking_syrup) {
					PT2.sound_g.PlayGlobalCommonSfx(130,1,GL.M_RandomPitch(1f,0.1f),1);
				}
				else {
					PT2.sound_g.PlayGlobalCommonSfx(201,1,GL.M_RandomPitch(1f,0.1f),1);
				}
				// Adding 0.3 instead of resetting keeps the 0.3 s sound cadence even when a frame
				// overshoots zero.
				_consuming_food_effects_timer += 0.3f;
			}
			// scale, if needed
			if (finished_eating_solid && _frames_until_eat_finish < 50 && _frames_until_eat_finish > 13) {
				float number_zero_one = 0.5f + 0.5f * (_frames_until_eat_finish / 50f);
				_item_sprite.transform.localScale = new Vector3(number_zero_one,number_zero_one,1f);
			}
			// finale, and use the item
			if (_frames_until_eat_finish <= 6 && !_finished_consuming) {
				_finished_consuming = true;
				PT2.sound_g.PlayGlobalCommonSfx(132,1,GL.M_RandomPitch(1f,0.1f),1);
				_ItemSpriteOperations((finished_eating_solid) ? ITEM_SPRITE_OP.DISAPPEAR_SHRINK : ITEM_SPRITE_OP.DISAPPEAR_FADE);
				_last_item_consumed_time = Time.time;
				_gale_timer.Jingle();
				PT2.save_file.UsedUpItem(); // uses up the item
				PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.EAT_COUNT,1,9999);
			}
			// exit eating state
			if (_frames_until_eat_finish <= 0) {
				_GoToState(GALE_STATE.DEFAULT);
			}
		}
	}
	/// <summary>
	/// The take-out cases reset position, rotation and colour before tweening scale to 1. The
	/// disappear cases skip the tween when the sprite is already at zero scale or fully
	/// transparent.
	/// </summary>
	void _ItemSpriteOperations(ITEM_SPRITE_OP item_sprite_operation) {
		switch (item_sprite_operation) {
			case ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME:
				_item_sprite.sortingOrder = 51;
				_item_sprite.sortingLayerID = GL.sort_layer_game_objects;
				_item_sprite.transform.localPosition = new Vector3(0.25f,0f,0f);
				_item_sprite.transform.localEulerAngles = Vector3.zero;
				_item_sprite.color = Color.white;
				LeanTween.scale(_item_sprite.gameObject,Vector3.one,0.1f);
			break;
			case ITEM_SPRITE_OP.DISPLAY_OVER_HEAD:
				_item_sprite.sortingOrder = 51;
				_item_sprite.sortingLayerID = GL.sort_layer_fg_effects;
				_item_sprite.transform.localPosition = new Vector3(0f,1.375f,0f);
				_item_sprite.transform.localEulerAngles = Vector3.zero;
				_item_sprite.color = Color.white;
				LeanTween.scale(_item_sprite.gameObject,Vector3.one,0.1f);
			break;
			case ITEM_SPRITE_OP.DISAPPEAR_SHRINK:
				_item_sprite.sortingOrder = 51;
				if (_item_sprite.transform.localScale != Vector3.zero) {
					LeanTween.scale(_item_sprite.gameObject,Vector3.zero,0.1f);
				}
			break;
			case ITEM_SPRITE_OP.DISAPPEAR_FADE:
				_item_sprite.sortingOrder = 51;
				if (_item_sprite.color.a != 0f) {
					LeanTween.alpha(_item_sprite.gameObject,0,0.1f);
				}
			break;
			case ITEM_SPRITE_OP.TAKE_OUT_TO_COOK:
				// The cooking case sorts at 49, below the 51 used elsewhere, and loads the sprite
				// of the item being cooked.
				_item_sprite.sortingOrder = 49;
				_item_sprite.sortingLayerID = GL.sort_layer_game_objects;
				_item_sprite.sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[_cook_interface._item_ID_being_cooked].graphic_id];
				_SetItemSpritePosForCooking(19.5f,3.5f,false);
				_item_sprite.transform.localEulerAngles = Vector3.zero;
				_item_sprite.color = Color.white;
				LeanTween.scale(_item_sprite.gameObject,Vector3.one,0.1f);
			break;
		}
	}
	bool _PerformGrab() {
		Vector3 cast_start; Vector3 cast_end1;
		float cast_xoffset = 1.1f;
		if (_transform.localScale.x > 0f) {
			// Both casts run 1.1 ahead of the character: cast_end1 reaches 0.6 below it and
			// cast_start 0.25 above it.
			cast_start = _transform.position + new Vector3(cast_xoffset,0.25f);
			cast_end1 = _transform.position + new Vector3(cast_xoffset,-0.6f);
		}
		else {
			cast_start = _transform.position + new Vector3(-cast_xoffset,0.25f);
			cast_end1 = _transform.position + new Vector3(-cast_xoffset,-0.6f);
		}
		// The lower line is checked first, so a liftable low in front wins over one higher up.
		RaycastHit2D hit_plat = Physics2D.Linecast(_transform.position,cast_end1,GL.mask_LIFTABLE);
		if (!hit_plat) {
			hit_plat = Physics2D.Linecast(_transform.position,cast_start,GL.mask_LIFTABLE);
		}
		if (hit_plat) {
			float base_dist_off = _platbox.size.x * 0.5f;
			float side_plat_diff = 0f;
			if (hit_plat.collider is BoxCollider2D) {
				BoxCollider2D cast_box = hit_plat.collider as BoxCollider2D;
				base_dist_off += cast_box.size.x * 0.5f + 0.2f;
				side_plat_diff = ((hit_plat.collider as BoxCollider2D).size.y * 0.5f - _platbox.size.y * 0.5f + _platbox.offset.y);
			}
			else {
				CircleCollider2D cast_box = hit_plat.collider as CircleCollider2D;
				base_dist_off += cast_box.radius + 0.2f;
				side_plat_diff = ((hit_plat.collider as CircleCollider2D).radius - _platbox.size.y * 0.5f + _platbox.offset.y);
			}
			if (base.transform.position.x > hit_plat.transform.position.x) {
				base_dist_off *= -1f;
			}
			// A hit snaps the object to this transform and switches it to FOLLOW_GALE, then
			// returns true. A miss only wobbles the sprite and returns false.
			_liftable_mover.SnapObject(hit_plat.collider.gameObject,_transform);
			_liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.FOLLOW_GALE);
			return true;
		}
		else {
			PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform,Vector3.one,0.1f,0.05f,1,0,true);
			return false;
		}
	}

	void _STATE_MoveToSpeakWithNpc() {
		// Directing ending early returns the character to DEFAULT with zero velocity.
		if (!PT2.director.is_directing) {
			velocity = Vector3.zero;
			_GoToState(GALE_STATE.DEFAULT);
		}
		// After 2 s the target becomes the current x, so the arrival check below passes and the
		// walk ends where the character stands.
		if (_wait_time > 2f) {
			_position_x_to_speak_with_npc = _transform.position.x;
		}
		// interpolate X
		if (velocity.x > 0) {
			if (_transform.position.x >= _position_x_to_speak_with_npc) {
				velocity = Vector3.zero;
				_GoToState(GALE_STATE.DEFAULT);
				_anim.SetInteger(anim_state,anim_override_id);
				anim_override_id = 0;
				_transform.localScale = GL.flipped_x;
			}
		}
		else {
			if (_transform.position.x <= _position_x_to_speak_with_npc) {
				velocity = Vector3.zero;
				_GoToState(GALE_STATE.DEFAULT);
				_anim.SetInteger(anim_state,anim_override_id);
				anim_override_id = 0;
				_transform.localScale = Vector3.one;
			}
		}
	}
	void _STATE_RC_MovementNoGravity() {
	}
	void _STATE_Sleeping() {
		// _misc_count is the sleeping stage, advanced by _CanExitSleepingState. Stages 0 and 2
		// show WAKE_UP_TUT after 2 s, and stage 1 shows JUMP_TUT after 5 s; before those times the
		// name fades out.
		if (_misc_count == 0) {
			if (_wait_time > 2f) {
				PT2.map_name.FadeInName(DB.TRANSLATE_map["WAKE_UP_TUT"],new Vector3(_transform.position.x,_transform.position.y,0f));
			}
			else {
				PT2.map_name.FadeOutName();
			}
		}
		else if (_misc_count == 1) {
			if (_wait_time > 5f) {
				PT2.map_name.FadeInName(DB.TRANSLATE_map["JUMP_TUT"],new Vector3(_transform.position.x,_transform.position.y,0f));
			}
			else {
				PT2.map_name.FadeOutName();
			}
		}
		else if (_misc_count == 2) {
			if (_wait_time > 2f) {
				PT2.map_name.FadeInName(DB.TRANSLATE_map["WAKE_UP_TUT"],new Vector3(_transform.position.x,_transform.position.y,0f));
			}
			else {
				PT2.map_name.FadeOutName();
			}
		}
		else if (_misc_count == 3) {
			if (_wait_time > 2.85f) {
				_GoToState(GALE_STATE.DEFAULT);
				// Marking GAME_CLR_MSG makes the gallery message play once per save after the game
				// is cleared.
				if (PT2.save_file.GetBoolByName("GAME_CLR") && !PT2.save_file.GetBoolByName("GAME_CLR_MSG")) {
					PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("GAME_CLR_MSG"),true);
					PT2.director.StartCommand(DB.GetLine("GALLERY_UNLOCKED"));
				}
			}
		}
	}
	bool _CanExitSleepingState() {
		// Stages 0 and 2 advance to the next stage after 1 s and reset _wait_time. Only stage 1
		// ever returns true, after 4.8 s, and stage 3 or any other value returns false.
		switch (_misc_count) {
			case 0:
				if (_wait_time > 1.0f) {
					_misc_count = 1;
					_wait_time = 0f;
					_anim.SetInteger(GL.anim,120);
				}
				return false;
			case 1:
				if (_wait_time > 4.8f) {
					return true;
				}
				return false;
			case 2:
				if (_wait_time > 1.0f) {
					_misc_count = 3;
					_wait_time = 0f;
					_anim.SetInteger(GL.anim,122);
					PT2.map_name.FadeOutName();
				}
				return false;
			default:
				return false;
		}
	}
	void _STATE_Paralyzed() {
		if (_mover2.collision_info.below) {
			velocity.x *= 0.9f;
			if (Mathf.Abs(velocity.x) < (0.01f)) {
				velocity.x = 0f;
			}
		}
		_misc_count++;
		// Every 10 frames a burst and a shake play. Every 50th frame also flashes and plays a
		// sound, but only while |_wait_time| exceeds 0.5.
		if (_misc_count % 10 == 0) {
			PT2.p_g.NEWTYPE_GraphicBurst(true,15,GL.M_GetLocationWithDevi(_transform.position,0.5f*Vector2.one),
				Color.white,1,UnityEngine.Random.value * 360,0.2f,0.1f
			);
			PT2.juicer.J_ShakeZero(_sprite.transform,0.1f,0.0625f,LeanTweenType.linear);
			if (_misc_count % 50 == 0 && Mathf.Abs(_wait_time) > 0.5f) {
				PT2.sound_g.PlayGlobalCommonSfx(90,1,1,2);
				PT2.juicer.J_BCFlashAdvanced(_sprite,true,Color.cyan,Color.white,1,6);
			}
		}
		// _wait_time climbs toward 0.1, where the state ends. Example: with _wait_time_alt -2.9
		// and _wait_time -1.4, the fill is 1 - 1.5/3.0 = 0.5.
		float numer = Mathf.Abs(_wait_time - 0.1f); float denom = Mathf.Abs(_wait_time_alt - 0.1f);
		_gale_timer.DisplayTimer(1f - numer / denom);
		// _finished_consuming is reused here as a one-shot latch, so the jingle plays once as the
		// time passes -0.11.
		if (!_finished_consuming && _wait_time > -0.11f) {
			_gale_timer.Jingle();
			_finished_consuming = true;
		}
		_mash_A_counter++;
		// The counter goes 1 to 21 before the mash symbol shows and it resets, so the symbol
		// appears every 21 frames.
		if (_mash_A_counter > 20) {
			PT2.item_gen.DisplaySymbol(new Vector3(0f,2.65f,0f),DamageNumberLogic.SYMBOL.MASH_UP,DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE2,_transform);
			_mash_A_counter = 0;
		}
		if (_wait_time > 0.1f) {
			_GoToState(GALE_STATE.DEFAULT);
		}
	}
	
}
