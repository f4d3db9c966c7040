using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Factory for the short-lived objects of a level: damage numbers, carcasses, projectiles, loot,
/// pickups, borrowed hitboxes, explosions, enemy health bars and world map foes. Each comes from
/// an object pool of the prefab held here, and goes back to it (Recycle) when its life ends.
/// </summary>
public class ItemGenerator : MonoBehaviour
{
	/// <summary>
	/// Composite effects built from several pooled parts (blast hitbox, particles, sound, shake).
	/// </summary>
	public enum COMPLEX_THING
	{
		P1_BOMB,
		P1_CUTSCENE_BOMB,
		P1_GALE_BOMB,
		P1_GALE_BOMB_LESSER,
		P1_GALE_MISSILE,
		P1_JAVELIN_EXPLOSION,
		P1_KOBOLD_MISSILE,
		P1_KOBOLD_MISSILE_2,
		P1_SHRAPNEL_BOMB_1,
		P1_BUG_BOMB_1,
		P1_MOTH_BOMB,
		P1_MOTHER_EXPLOSION,
		P1_PHALANX_BOMB,
		PHALANX_CLUSTER_BOMB,
	}

	/// <summary>
	/// Drop chances are rolled against a random number scaled by this; below 1 means luckier.
	/// </summary>
	public static float luck_multiplier = 1f;

	public DamageNumberLogic damage_number_prefab;
	public CarcassLogic carcass_prefab;
	public ProjectileLogic projectile_prefab;
	public LootLogic loot_prefab;
	public PickupLogic pickup_prefab;
	public Hitbox hitbox_prefab;
	public EnemyHealthHudLogic enemy_health_bar_prefab;
	public WorldMapFoeLogic world_map_foe_prefab;

	// Damage numbers switch themselves off rather than recycle, so they are reused from this list.
	List<DamageNumberLogic> _damage_numbers = new List<DamageNumberLogic>();
	int _next_damage_number;
	const int MAX_DAMAGE_NUMBERS = 24;
	const int MAX_PICKUPS = 100;

	// Graphic used for musical notes in the custom particle table.
	const int MUSICAL_NOTE_GRAPHIC = 40;

	void Awake()
	{
		_CreatePools();
	}

	/// <summary>
	/// Makes sure each prefab has its pool. Safe to repeat: a prefab that already has one keeps
	/// it, and a prefab set after Awake (or pools lost with the pool holder) get theirs here.
	/// </summary>
	void _CreatePools()
	{
		if (damage_number_prefab != null) { damage_number_prefab.CreatePool(); }
		if (carcass_prefab != null) { carcass_prefab.CreatePool(); }
		if (projectile_prefab != null) { projectile_prefab.CreatePool( 15 ); }
		if (loot_prefab != null) { loot_prefab.CreatePool(); }
		if (pickup_prefab != null) { pickup_prefab.CreatePool(); }
		if (hitbox_prefab != null) { hitbox_prefab.CreatePool(); }
		if (enemy_health_bar_prefab != null) { enemy_health_bar_prefab.CreatePool(); }
		if (world_map_foe_prefab != null) { world_map_foe_prefab.CreatePool(); }
	}

	#region Damage numbers
	/// <param name="position">A world position, or the offset from target_to_follow when given.</param>
	public DamageNumberLogic DisplayNumber( Vector3 position, int num_to_display, DamageNumberLogic.DISPLAY_STYLE display_style = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL, Transform target_to_follow = null )
	{
		DamageNumberLogic number = _NextDamageNumber();
		number.DisplayNumber( position, num_to_display, display_style, target_to_follow );
		return number;
	}

	public DamageNumberLogic DisplaySymbol( Vector3 position, DamageNumberLogic.SYMBOL symbol, DamageNumberLogic.DISPLAY_STYLE display_style, Transform target_to_follow = null )
	{
		DamageNumberLogic number = _NextDamageNumber();
		number.DisplaySymbol( position, symbol, display_style, target_to_follow );
		return number;
	}

	/// <summary>
	/// Takes an idle one; past the limit the oldest shown is taken over.
	/// </summary>
	DamageNumberLogic _NextDamageNumber()
	{
		_CreatePools();
		// Numbers destroyed with a scene are dropped from the list.
		_damage_numbers.RemoveAll( number => number == null );
		foreach (DamageNumberLogic number in _damage_numbers)
		{
			if (!number.enabled)
			{
				return number;
			}
		}
		if (_damage_numbers.Count < MAX_DAMAGE_NUMBERS)
		{
			DamageNumberLogic new_number = damage_number_prefab.Spawn( transform.position );
			_damage_numbers.Add( new_number );
			return new_number;
		}
		_next_damage_number = (_next_damage_number + 1) % _damage_numbers.Count;
		return _damage_numbers[_next_damage_number];
	}
	#endregion

	#region Carcasses, projectiles, hitboxes
	/// <param name="carcass_profile">Negative profiles are vanilla carcasses, 20 a custom one.</param>
	/// <param name="defeated_GIS">The drop group (DB.DROP_map) the carcass drops when it goes.</param>
	public void CreateCarcass( int carcass_profile, Vector3 position, Vector2 initial_velocity, bool set_carcass_facing_directly = false, bool carcass_faces_right = false, string defeated_GIS = null, string tint_color = null )
	{
		_CreatePools();
		CarcassLogic carcass = carcass_prefab.Spawn( position );
		carcass.SetProfile( carcass_profile, initial_velocity, set_carcass_facing_directly, carcass_faces_right, defeated_GIS, tint_color );
	}

	/// <summary>
	/// The caller sets the projectile's type, attacker and movement on what is returned.
	/// </summary>
	public ProjectileLogic SummonProjectile( Vector3 position )
	{
		_CreatePools();
		return projectile_prefab.Spawn( position );
	}

	/// <summary>
	/// Lends a pooled hitbox for one attack: placed at position, a box (or a circle of radius
	/// size.x), active for hitbox_duration, after which it returns to the pool.
	/// </summary>
	public Hitbox BorrowHitbox( float hitbox_duration, bool use_box_collider, Vector3 position, Vector2 size, Hitbox.AttackStat attack_stats, Transform logic_holder = null, Hitbox.TEAM_ORIENTATION team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL, float angle = 0f )
	{
		_CreatePools();
		Hitbox hitbox = hitbox_prefab.Spawn( position );
		hitbox.SetBorrowedHitboxProperties( hitbox_duration, use_box_collider, size, attack_stats, logic_holder, team_orientation, angle );
		return hitbox;
	}

	/// <summary>
	/// Borrows a hitbox the same shape and place as a given box collider (its world centre, size
	/// and rotation).
	/// </summary>
	public Hitbox BorrowHitboxUsingRef( BoxCollider2D reference_box, float hitbox_duration, Hitbox.AttackStat attack_stats, Transform logic_holder, Hitbox.TEAM_ORIENTATION team_orientation )
	{
		Transform ref_transform = reference_box.transform;
		Vector3 scale = ref_transform.lossyScale;
		Vector2 size = new Vector2( reference_box.size.x * Mathf.Abs( scale.x ), reference_box.size.y * Mathf.Abs( scale.y ) );
		Vector3 center = ref_transform.position + new Vector3( reference_box.offset.x * scale.x, reference_box.offset.y * scale.y, 0f );
		return BorrowHitbox( hitbox_duration, true, center, size, attack_stats, logic_holder, team_orientation, ref_transform.eulerAngles.z );
	}

	/// <summary>
	/// A blast: a round hitbox of the thing's radius for one tenth of a second, with smoke,
	/// a sound and a camera shake. A blast the player caused does not hurt the player.
	/// </summary>
	public void CreateExplosion( COMPLEX_THING complex_thing, Vector3 position, bool the_player_caused_this = false )
	{
		string attack_name;
		float radius;
		int intensity;
		float shake;
		string sfx;
		switch (complex_thing)
		{
			case COMPLEX_THING.P1_GALE_BOMB_LESSER:
				attack_name = "p1_gale_bomb_lesser"; radius = 1.5f; intensity = 3; shake = 0.1f; sfx = "bomb_explosion_small";
				break;
			case COMPLEX_THING.P1_GALE_BOMB:
				attack_name = "p1_gale_bomb"; radius = 2.5f; intensity = 5; shake = 0.2f; sfx = "bomb_explosion";
				break;
			case COMPLEX_THING.P1_GALE_MISSILE:
				attack_name = "p1_gale_missile"; radius = 1.5f; intensity = 4; shake = 0.15f; sfx = "bomb_explosion_small";
				break;
			case COMPLEX_THING.P1_JAVELIN_EXPLOSION:
				attack_name = "p1_javelin_explosion"; radius = 2f; intensity = 4; shake = 0.15f; sfx = "bomb_explosion";
				break;
			case COMPLEX_THING.P1_KOBOLD_MISSILE:
			case COMPLEX_THING.P1_KOBOLD_MISSILE_2:
				attack_name = "p1_kobold_missile"; radius = 1.5f; intensity = 4; shake = 0.15f; sfx = "bomb_explosion_small";
				break;
			case COMPLEX_THING.P1_SHRAPNEL_BOMB_1:
				attack_name = "p1_shrapnel_bomb"; radius = 2f; intensity = 4; shake = 0.15f; sfx = "bomb_explosion";
				break;
			case COMPLEX_THING.P1_BUG_BOMB_1:
			case COMPLEX_THING.P1_MOTH_BOMB:
				attack_name = "p1_bug_bomb"; radius = 1.25f; intensity = 3; shake = 0.1f; sfx = "bomb_explosion_small";
				break;
			case COMPLEX_THING.P1_MOTHER_EXPLOSION:
				attack_name = "p1_mother_explosion"; radius = 4f; intensity = 6; shake = 0.3f; sfx = "bomb_explosion";
				break;
			case COMPLEX_THING.P1_PHALANX_BOMB:
			case COMPLEX_THING.PHALANX_CLUSTER_BOMB:
				attack_name = "p1_phalanx_bomb"; radius = 2f; intensity = 4; shake = 0.15f; sfx = "bomb_explosion";
				break;
			case COMPLEX_THING.P1_CUTSCENE_BOMB:
				// A cutscene bomb is only for show: it hurts nothing.
				attack_name = null; radius = 2.5f; intensity = 5; shake = 0.2f; sfx = "bomb_explosion";
				break;
			default:
				attack_name = "p1_bomb"; radius = 2.5f; intensity = 5; shake = 0.2f; sfx = "bomb_explosion";
				break;
		}

		Hitbox.AttackStat blast_stats;
		if (attack_name != null && DB.AT_map.TryGetValue( attack_name, out blast_stats ))
		{
			BorrowHitbox( 0.1f, false, position, radius * Vector2.one, blast_stats, null,
				the_player_caused_this ? Hitbox.TEAM_ORIENTATION.FRIENDLY : Hitbox.TEAM_ORIENTATION.NEUTRAL );
		}

		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.BOMB_BLAST, position, intensity, Vector2.zero );
		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.DUST_CLOUD, position, intensity, 0.5f * radius * Vector2.one );
		PT2.sound_g.PlayUncommonSfx( sfx, position, 1f, 0.4f, GL.M_RandomPitch( 1f, 0.1f ) );
		PT2.camera_control.ActionShake( 0.4f, shake, 2, 0, false );
	}
	#endregion

	#region Loot and pickups
	public LootLogic SpawnLoot( int loot_id, int quantity, Vector3 position, string collected_gis_cmd, Vector2 initial_velocity, bool shiny, bool partially_grabbable, bool loot_faces_right, bool loaded_with_level, float angle = 0f, float gravity_scale = 5f, string sort_string = null, bool use_all_bright = false )
	{
		_CreatePools();
		LootLogic loot = loot_prefab.Spawn( position );
		loot.SetAttributes( loot_id, quantity, collected_gis_cmd, initial_velocity, shiny, partially_grabbable, loot_faces_right, loaded_with_level, angle, gravity_scale, sort_string, use_all_bright );
		return loot;
	}

	/// <summary>
	/// Drops what the named group of the drop sheet (DB.DROP_map) rolls. The group's DROP_DATA
	/// is a list of entries separated by ';', each "WHAT:AMOUNT:CHANCE" where WHAT is an item id
	/// or RAI (money), AMOUNT is a number or a range "min-max", and CHANCE is a percentage
	/// (optional, 100 when left out). Each entry is rolled on its own; a group that is not in the
	/// sheet drops nothing. Loot is thrown up and toward the drop side.
	/// </summary>
	public void DropLoot( Vector3 position, string loot_name, bool drop_to_right = true )
	{
		string drop_data;
		if (loot_name == null || !DB.DROP_map.TryGetValue( loot_name, out drop_data ) || string.IsNullOrEmpty( drop_data ))
		{
			return;
		}

		foreach (string entry in drop_data.Split( ';' ))
		{
			string[] fields = entry.Trim().Split( ':' );
			if (fields.Length < 2 || fields[0].Length == 0)
			{
				continue;
			}

			float chance = fields.Length > 2 ? _ParseFloat( fields[2] ) : 100f;
			if (100f * UnityEngine.Random.value * luck_multiplier >= chance)
			{
				continue;
			}

			int amount = _RollAmount( fields[1] );
			if (amount <= 0)
			{
				continue;
			}

			if (fields[0].Trim().ToUpperInvariant() == "RAI")
			{
				SpawnPickups( PickupLogic.PICKUP_CLASS.P1_RAI, amount, position );
				continue;
			}

			int item_id;
			if (!int.TryParse( fields[0].Trim(), out item_id ))
			{
				continue;
			}
			float side = drop_to_right ? 1f : -1f;
			Vector2 velocity = new Vector2( side * (1f + 3f * UnityEngine.Random.value), 8f + 4f * UnityEngine.Random.value );
			SpawnLoot( item_id, amount, position, null, velocity, false, false, drop_to_right, false );
		}
	}

	int _RollAmount( string amount_field )
	{
		string[] range = amount_field.Trim().Split( '-' );
		int min_amt, max_amt;
		if (!int.TryParse( range[0], out min_amt ))
		{
			return 0;
		}
		if (range.Length < 2 || !int.TryParse( range[1], out max_amt ))
		{
			return min_amt;
		}
		return UnityEngine.Random.Range( min_amt, max_amt + 1 );
	}

	float _ParseFloat( string s )
	{
		float value;
		float.TryParse( s.Trim().TrimEnd( '%' ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value );
		return value;
	}

	/// <summary>
	/// Pays out an amount as coins, biggest first, each thrown up at random. The 25 coin is only
	/// used when use_plat_coin is set. Past MAX_PICKUPS on screen the rest is dropped.
	/// </summary>
	public void SpawnPickups( PickupLogic.PICKUP_CLASS pickup_class, int amount, Vector3 position, bool use_plat_coin = false )
	{
		if (pickup_class != PickupLogic.PICKUP_CLASS.P1_RAI)
		{
			return;
		}
		_CreatePools();
		int spawned = ObjectPoolExtensions.CountSpawned( pickup_prefab );
		while (amount > 0 && spawned < MAX_PICKUPS)
		{
			PickupLogic.PICKUP_TYPE coin;
			if (use_plat_coin && amount >= 25) { coin = PickupLogic.PICKUP_TYPE.P1_25_rai; amount -= 25; }
			else if (amount >= 5) { coin = PickupLogic.PICKUP_TYPE.P1_5_rai; amount -= 5; }
			else if (amount >= 3) { coin = PickupLogic.PICKUP_TYPE.P1_3_rai; amount -= 3; }
			else { coin = PickupLogic.PICKUP_TYPE.P1_1_rai; amount -= 1; }

			PickupLogic pickup = pickup_prefab.Spawn( position );
			pickup.SetPickup( coin, new Vector2( -6f + 12f * UnityEngine.Random.value, 8f + 8f * UnityEngine.Random.value ), 80 );
			spawned++;
		}
	}
	#endregion

	#region HUD, notes and map foes
	public EnemyHealthHudLogic GetEnemyHealthBar( int slot_position, string health_bar_color, float start_health_percentage, bool extra_juicy_entrance = false, bool use_pho1_hud = false )
	{
		_CreatePools();
		EnemyHealthHudLogic health_bar = enemy_health_bar_prefab.Spawn( transform.position );
		health_bar.SetUp( slot_position, health_bar_color, start_health_percentage, extra_juicy_entrance, use_pho1_hud );
		return health_bar;
	}

	/// <summary>
	/// A floating note over the position, with its sound: the ocarina's or the flute's, or a
	/// sung note for a voice. height_offset raises it (a singer's head).
	/// </summary>
	public void EmitMusicalNote( Vector3 position, char note, float volume = 1f, float height_offset = 0f, float pitch = 1f, bool is_voice = false, bool is_ocarina = true, bool show_note = true )
	{
		Vector3 note_position = new Vector3( position.x, position.y + 1f + height_offset, position.z );
		string note_name = char.ToLowerInvariant( note ).ToString();
		string sfx_name = is_voice ? "sing_" + note_name : (is_ocarina ? "ocarina_" : "flute_") + note_name;
		PT2.sound_g.PlayUncommonSfx( sfx_name, note_position, volume, 0.3f, pitch );

		if (!show_note)
		{
			return;
		}
		Color note_color;
		switch (note)
		{
			case 'U': note_color = GL.C_HexToColor( GL.yellow_color ); break;
			case 'D': note_color = GL.C_HexToColor( GL.cyan_color ); break;
			case 'L': note_color = GL.C_HexToColor( GL.green_color ); break;
			case 'R': note_color = GL.C_HexToColor( GL.red_color ); break;
			default: note_color = Color.white; break;
		}
		Vector3 drift = new Vector3( -0.5f + UnityEngine.Random.value, 2f, 0f );
		PT2.p_g.NEWTYPE_GraphicBurstMotion( false, MUSICAL_NOTE_GRAPHIC, note_position, drift, note_color, 1f, 0f, 1f, 0.3f );
	}

	/// <summary>
	/// A random foe on the world map, somewhere 8 to 12 units around the player.
	/// </summary>
	public void SummonWorldMapFoe()
	{
		_CreatePools();
		Vector3 player_position = PT2.gale_script.GetTransform().position;
		Vector3 location = GL.M_GetPointOnCircle( player_position, 8f + 4f * UnityEngine.Random.value, 360f * UnityEngine.Random.value );
		WorldMapFoeLogic foe = world_map_foe_prefab.Spawn( location );
		foe.JustSummoned( location );
	}

	public void GIS_SummonWorldMapFoe( bool is_chaser, Vector3 location )
	{
		_CreatePools();
		WorldMapFoeLogic foe = world_map_foe_prefab.Spawn( location );
		foe.TriggerSummoned( is_chaser, location );
	}
	#endregion

	#region Cleaning up
	/// <summary>
	/// Level change: everything handed out goes back to its pool and numbers are switched off.
	/// </summary>
	public void CleanAllObjects()
	{
		CleanUpProjectilesAndPickups();
		if (carcass_prefab != null) { carcass_prefab.RecycleAll(); }
		if (loot_prefab != null) { loot_prefab.RecycleAll(); }
		if (hitbox_prefab != null) { hitbox_prefab.RecycleAll(); }
		if (world_map_foe_prefab != null) { world_map_foe_prefab.RecycleAll(); }
		if (enemy_health_bar_prefab != null) { enemy_health_bar_prefab.RecycleAll(); }
		foreach (DamageNumberLogic number in _damage_numbers)
		{
			if (number != null)
			{
				number._Enable( false );
			}
		}
	}

	public void CleanUpProjectilesAndPickups()
	{
		if (projectile_prefab != null) { projectile_prefab.RecycleAll(); }
		if (pickup_prefab != null) { pickup_prefab.RecycleAll(); }
	}
	#endregion
}
