/*
 * Configures and runs pooled liftable objects such as crates, pots, boulders and bombs.
 * MasterSetWhat turns a WHAT value into a fixed chain of private setters: graphic, collider,
 * rigidbody, damage profile, attributes, buoyancy and special behaviour. The runtime callbacks
 * then read the fields those setters fill. Each FixedUpdate tracks one OWP edge with downward
 * linecasts and stores previous_velocity; the trigger and collision callbacks use that speed and
 * thrown_by_player to decide whether an impact counts. Counted impacts go to
 * GetAttackResultAgainstLiftable, which either plays destruction effects, writes the save file,
 * drops loot and recycles the object, or applies knockback, spin and a damage sprite. Water
 * triggers swap gravity and drag for floating or sinking and restore the stored values on the way
 * out.
 */
using System;
using UnityEngine;

/// <summary>
/// Only one BoxLogic is allowed per GameObject. Awake expects the Rigidbody2D, a BoxCollider2D, a
/// CircleCollider2D and SpecialLiftableLogic on this same object, and a SpriteRenderer on it or a
/// child. Both colliders must exist because _SetLiftableCollider sizes both and leaves only one of
/// them enabled.
/// </summary>
[DisallowMultipleComponent]
public class BoxLogic : MonoBehaviour {
	//The useful stuff.
	public WHAT _what;
	/// <summary>
	/// Set per type by _SetAttributes: 1 for small items, 4 for large items and small boulders, 6
	/// for large boulders.
	/// </summary>
	public float weight;

	//Externally thrown-by-player
	private bool _thrown_by_player = false;
	/// <summary>
	/// Reset to false whenever _SetLiftableRigidBody runs, which happens on every MasterSetWhat.
	/// </summary>
	public bool thrown_with_great_force;
	/// <summary>
	/// Nothing in this class sets this true, so it is raised from outside when the item is thrown.
	/// While it is true, the impact callbacks skip their speed gate; they clear it on the first
	/// impact that gets past the early exits. Deep water, _SetLiftableRigidBody and Awake also
	/// clear it.
	/// </summary>
	public bool thrown_by_player {
		get {
			return _thrown_by_player;
		}
		set {
			_thrown_by_player = value;
		}
	}

	/// <summary>
	/// Copied from the Rigidbody2D at the end of every FixedUpdate, which runs before the physics
	/// step reports contacts. The collision callbacks therefore see the speed the item had going
	/// into the impact, not the speed after the solver bounced it. Unflagged impacts slower than 18
	/// units/s are ignored.
	/// </summary>
	public Vector2 previous_velocity; //Automatically filled.

	//Internal references
	public bool _is_box;

	//Effect on thrower
	public Hurtbox.HURTBOX_MATERIAL _hurtbox_material;

	//Damage
	private string _attack_stat_string = null;

	//Internal submemberships
	public BoxCollider2D _box_collider;
	/// <summary>
	/// Fetched in Awake. The impact paths call OUTSIDE_Collision on it with no null check, and
	/// every non-throwing case in MasterSetWhat calls SetBehavior on it, so the component has to be
	/// present.
	/// </summary>
	public SpecialLiftableLogic special_logic;
	public CircleCollider2D _circle_collider;
	public SpriteRenderer _sprite;
	public Animator _anim;
	public Rigidbody2D _rb;
	public Transform _transform;

	/// <summary>
	/// Holds the OWP edge currently under the item, or null. While it is set, collision with that
	/// edge is enabled and each FixedUpdate re-checks that the edge is still underneath. Releasing
	/// it switches collision with the edge back off through Physics2D.IgnoreCollision.
	/// </summary>
	public EdgeCollider2D _my_owp;
	/// <summary>
	/// Any ray hit on the held edge resets this to 0. The edge is released once the count exceeds
	/// 1, which is on the second consecutive step with no hit.
	/// </summary>
	private int _frames_without_OWP = 0; //#No_OWP

	//Other constants
	/// <summary>
	/// Makes the sprite not rotate dynamically.
	/// Choose this option for blocks that are used for.
	/// I.E. for diagonal walkways and strong-bat stuff.
	/// It should feel less "physical" and more otherwise.
	/// </summary>
	public bool always_fixed_angle = false;

	/// <summary>
	/// Compared with Time.time when a water trigger is entered. If that trigger arrives within 0.1
	/// s of this time, the submersion splash is not re-armed.
	/// </summary>
	public float _last_kinematic_change_time = 0; //Boulders just shouldn't change state too often
	/// <summary>
	/// Half extents of the active collider, written by _SetLiftableCollider; for a circle both
	/// equal the radius. The OWP linecasts use them to spread rays along the base. Example:
	/// WIDE_SQUARE is 3 x 2, giving half width 1.5 and half height 1.
	/// </summary>
	private float _half_height;
	private float _half_width;

	//Effect when destroyed
	private DESTROY_BEHAVIOR _destroy_behavior;
	/// <summary>
	/// Passed together with _destroyed_GIS to PT2.save_file.OC_WriteAndDoGisCmd when the item is
	/// destroyed. MasterSetWhat fills both from its optional arguments, so both are null unless the
	/// caller supplies them.
	/// </summary>
	private string _object_code = null;       //NOTE: persists internally
	/// <summary>
	/// A non-null value here suppresses the default loot drop on destruction.
	/// </summary>
	private string _destroyed_GIS = null;     //NOTE: persists internally
	/// <summary>
	/// Loot key handed to PT2.item_gen.DropLoot on destruction; null means no drop. _SetAttributes
	/// overwrites it on every MasterSetWhat, so BoxDoesNotDropAnything only takes effect if it is
	/// called after MasterSetWhat.
	/// </summary>
	private string _default_loot_drop_string; //NOTE: persists internally but is manually set

	//DAMAGE
	private int _damage_frame_start; //For damage-based heath visuals.
	/// <summary>
	/// Denominator of the damage-sprite ratio. MasterSetWhat's custom_hp changes hp but leaves
	/// max_hp at the profile value.
	/// </summary>
	public int max_hp;
	/// <summary>
	/// Lowered by every damage calculation and allowed to go below 0. The item counts as destroyed
	/// when hp is 0 or less and is_indestructible is false.
	/// </summary>
	public int hp;
	/// <summary>
	/// When true, the destroy branch of GetAttackResultAgainstLiftable is skipped whatever hp
	/// holds, so INVINCIBLE_BIG survives with max_hp 0. Hits still apply knockback and spin.
	/// </summary>
	public bool is_indestructible;
	/// <summary>
	/// A projectile is returned as PROJ_REFLECTED only when both this field and the attack's
	/// reflectable flag are true. REFLECTIVE_BIG_BOX is the only profile that sets it.
	/// </summary>
	public bool is_reflectable;
	/// <summary>
	/// Divides the knockback velocity on surviving hits. A knockback of (10, 4) becomes (0.5, 0.2)
	/// on a boulder with poise 20, while a poise-1 crate takes the full (10, 4).
	/// </summary>
	public float poise;
	/// <summary>
	/// Format is semicolon-separated EFFECT,factor entries, plus the bare flag DESTROYED_BY_THROW.
	/// Null skips the immunity step entirely. When set, the string is parsed again on every hit.
	/// </summary>
	private string _immunities = null;
	/// <summary>
	/// Clears the default loot key so a later destruction skips DropLoot. Call it after
	/// MasterSetWhat, because _SetAttributes resets the key.
	/// </summary>
	public void BoxDoesNotDropAnything() {
		_default_loot_drop_string = null;
	}

	//Special functions
	public void GaleCarry(bool on) {
		// With on set, OWP tracking stops and any held edge is released by turning its collision
		// off, so the item passes through platforms. With on cleared, tracking resumes and the
		// next falling step can pick up an edge again.
		if(on) {
			this._reacts_owp = false;
			if(_my_owp != null) {
				if(_is_box) {
					Physics2D.IgnoreCollision(_box_collider, _my_owp, true);
				} else {
					Physics2D.IgnoreCollision(_circle_collider, _my_owp, true);
				}
				this._my_owp = null;
			}
		} else {
			this._reacts_owp = true;
		}
	}

	/// <summary>
	/// Chainable setter that overrides the bounce budget chosen by the type, for example
	/// box.MasterSetWhat(...); box.OUTERMOD_artificial_bounces(3). _SetAttributes resets the budget
	/// on every MasterSetWhat, so this must come afterwards.
	/// </summary>
	public BoxLogic OUTERMOD_artificial_bounces(int num_bounces) {
		this._artificial_bounces = num_bounces;
		return this;
	}

	//OneWayPlatform-SPECIFIC CONTROLS
	private bool _reacts_owp = true;
	/// <summary>
	/// Each landing on a newly detected OWP edge spends one bounce. MasterSetWhat replaces this
	/// starting value: the gale bomb gets 1, and every other type gets 0, either passed explicitly
	/// or through the default argument.
	/// </summary>
	private int _artificial_bounces = 1; //Few are allowed now, since they are spaced apart.

	//Static components:
	private static PhysicsMaterial2D pm2d_crate_regular;
	/// <summary>
	/// Shared by every instance and loaded from Resources by the first Awake that finds
	/// pm2d_crate_regular null. _SetLiftableCollider assigns these as the collider's
	/// sharedMaterial.
	/// </summary>
	private static PhysicsMaterial2D pm2d_circle_regular;

	//FOR TESTING: Alternate sorting layer so it looks like the important players are infront of the little baby boxes.
	private static bool _SORT_FLIP = false;

	/// <summary>
	/// Caches components and loads the shared assets. It must run before MasterSetWhat, which uses
	/// _sprite, _rb, both colliders and special_logic without checks. The Animator is read from
	/// whichever object holds the SpriteRenderer.
	/// </summary>
	private void Awake() {
		this.thrown_by_player = false;

		this._transform = this.transform;
		this._sprite = this.GetComponentInChildren<SpriteRenderer>();
		this._anim = this._sprite.GetComponent<Animator>(); //Animators are on children.
		this._box_collider = this.GetComponent<BoxCollider2D>();
		this._circle_collider = this.GetComponent<CircleCollider2D>();
		this._rb = this.GetComponent<Rigidbody2D>();
		this.special_logic = this.GetComponent<SpecialLiftableLogic>();

		//Pre-load physics materials:
		if(pm2d_crate_regular == null) {
			// This block runs only once per run, because later instances find the static field
			// already set. THROWN_BOX_MATERIAL is assigned here as well, so it holds the enum's
			// default value until the first Awake.
			pm2d_crate_regular = Resources.Load<PhysicsMaterial2D>("Materials/Liftable_CrateRegular");
			pm2d_circle_regular = Resources.Load<PhysicsMaterial2D>("Materials/Liftable_CircleRegular");
			THROWN_BOX_MATERIAL = Hitbox.HITBOX_MATERIAL.THROWN_SOLID_1; //Taking advantage of this static loading operation.
		}
	}

	//Bouncing off the triggers of other objects (BASICALLY ENEMIES)
	private void OnTriggerEnter2D(Collider2D other) {
		// Elapsed time since _last_kinematic_change_time. The water test below needs more than 0.1
		// s of it before it re-arms the splash.
		var time_since_last_restart = Time.time - this._last_kinematic_change_time;
		if(other.gameObject.layer == GL.num_layer_WATER && time_since_last_restart > 0.1f) {
			_did_submersion_splash = false; //Used for unstucking the drag and gravity values of a liftable when
			//it is stopped in water and then reactivated.
			//It may look a little weird, but this is specifically to make changes in travel speed always come with
			//a little ripple. Especially with dropped liftables.
		}

		//Ignore hurting when being carried or thrown slowly by the player.
		if(other.gameObject == PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ)) {
			// A contact with PT2.gale_script's hurtbox object ends here if the item is flagged
			// thrown or moving at 20 units/s or less by current velocity. Only a faster unflagged
			// item goes on to the previous_velocity gate below.
			if(thrown_by_player) { //When Gale throw's it's box (mostly)
				return;
			}
			else if(_rb.velocity.magnitude <= 20) {
				return;
			}
		}
		// Speed gate for every other contact. An unflagged item needs previous_velocity of at
		// least 18 units/s, so an unflagged crate at 17 does nothing. A flagged item skips this
		// gate, so even at 3 units/s it goes on to the damage steps.
		if(thrown_by_player == false) {
			if(previous_velocity.magnitude < 18) {
				return; //If you are not thrown by the player then only take collision-based damage from
				//the smallest specification.
			}
		}

		// Every impact that clears the gates notifies the special behaviour, and this happens
		// before the attack-string check. Types with no attack stats, such as the gale bomb and
		// the dandies, still report collisions.
		this.special_logic.OUTSIDE_Collision();

		//Null-protect
		if(_attack_stat_string == null) {
			return;
		}

		//Protection from player self-collision.
		if(thrown_by_player && other.gameObject.layer == GL.num_layer_HITBOX) {
			// A thrown item touching a hitbox whose attack class is BODY stops here. This is
			// before the alert and before thrown_by_player is cleared, so the item keeps its
			// thrown state after passing through such a hitbox.
			Hitbox howp = other.gameObject.GetComponent<Hitbox>();
			if(howp.attack_stats.atk_class == Hitbox.ATK_CLASS.BODY) {
				return;
			}
		}

		// Raised for every trigger that reaches this point, before the tag and layer tests. A
		// gale_mine contact or a non-hurtbox layer therefore still raises it even though no damage
		// follows.
		GL.E_AlertNearbyAllies(911, this._transform.position, new Vector2(10, 10));

		//Must tell attack function that it was NOT thrown because it CAN"T be, you idiot
		bool thrown = this.thrown_by_player;
		// The flag is consumed after the BODY-hitbox exit but before the tag and layer tests, so a
		// thrown item loses it on the first qualifying trigger even when that trigger deals no
		// damage. The local copy keeps the old value for the damage call.
		this.thrown_by_player = false; //Is thrown certainly external facts at this point

		//For now, ignore self.
		if(other.tag == "gale_mine") {
			// This return comes after the alert and after thrown_by_player was cleared.
			return;
		}

		int layer = other.gameObject.layer;
		// Only triggers on the hurtbox layer deal or take damage; every other layer ends the
		// callback here.
		if(layer == GL.num_layer_HURTBOX) {
			//Damage enemy.
			Hurtbox hb = other.GetComponent<Hurtbox>();
			// An attack is blocked only when its atk_immune_tag is non-empty and the hurtbox
			// reports containing that tag; a null or empty tag never blocks. The item damages
			// itself with the same attack stats whether or not the target was immune.
			bool is_immune = string.IsNullOrEmpty(DB.AT_map[this._attack_stat_string].atk_immune_tag) == false && hb.IMMUNE_TAG_contains(DB.AT_map[this._attack_stat_string].atk_immune_tag);
			if(!is_immune) {
				hb.DoDamageToHurtbox(DB.AT_map[this._attack_stat_string], _transform.position);
			}

			//Taking damage rx
			this.GetAttackResultAgainstLiftable(
				attack_stats: DB.AT_map[this._attack_stat_string],
				hitbox_position: hb.transform.position,
				_attacking_hitbox: null,
				was_thrown: thrown
			);
			// Uses the same test as the destroy branch of GetAttackResultAgainstLiftable,
			// recomputed from the updated hp so the effect matches the outcome.
			bool is_destroyed = !this.is_indestructible && (this.hp <= 0);
			
			//Determine point of effect using the linecast method and static particle emission method
			//Should just be a better way to do this other than linecast from centers...
			Vector3 effect_position = this._transform.position;
			// Casts from this item's centre toward the other collider's transform on the hurtbox
			// mask. The first hurtbox hit gives the effect position; a miss leaves the effect at
			// the item's centre.
			RaycastHit2D hit = Physics2D.Linecast(this._transform.position, other.transform.position, GL.mask_HURTBOX);
			if(hit) {
				effect_position = hit.point;
			}

			//#poise-based vfx, maybe different effects with the poise.
			Hurtbox.IPEAS(
				world_point: effect_position,
				is_destroyed: is_destroyed,
				h_mat: this._hurtbox_material,
				b_mat: BoxLogic.THROWN_BOX_MATERIAL,
				field: null
			);
		}
	}

	/// <summary>
	/// Solid-contact counterpart of OnTriggerEnter2D with the same gates, tested against
	/// PT2.gale_script's main GameObject. After the gates, the other object's layer decides the
	/// outcome. Player or enemy bodies are damaged through a Hurtbox found among their children,
	/// ground and OWP only damage this item, and another liftable trades damage with it. Unlike the
	/// trigger path, thrown_by_player is cleared before OUTSIDE_Collision and the attack-string
	/// check, and there is no BODY-hitbox or gale_mine exception.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D other) {
		if(other.gameObject == PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ)) {
			if( thrown_by_player ) { //When Gale throw's it's box (mostly)
				return;
			}
			//TBH not showing vfx is WEIRD with what's going on.
			else if(_rb.velocity.magnitude <= 20f) { //Or ends up moving too slow.
				return;
			}
		}
		if(thrown_by_player == false) {
			if(previous_velocity.magnitude < 18) {
				return; //If you are not thrown by the player then only take collision-based damage from the smallest
				//specification.
			}
		}

		//TBH: We add additional conditions to undo this since throwing boulders shouldn't produce
		//	the strong behavior back.
		bool thrown = this.thrown_by_player;
		this.thrown_by_player = false; //If it is thrown at something it can't stay "thrown by player"

		this.special_logic.OUTSIDE_Collision();

		//Null-protect
		if(_attack_stat_string == null) {
			return;
		}

		// Raised for any collision that reaches this point, plain ground hits included.
		GL.E_AlertNearbyAllies(911, this._transform.position, new Vector2(10, 10));

		int layer = other.gameObject.layer;
		if(layer == GL.num_layer_PLAYER || layer == GL.num_layer_ENEMY) {
			//Damage enemy.
			Hurtbox hb = other.gameObject.GetComponentInChildren<Hurtbox>();
			// The Hurtbox is found with GetComponentInChildren on the collided body, which also
			// searches the body's own object. The immune-tag rule is the same as in the trigger
			// path.
			bool is_immune = string.IsNullOrEmpty(DB.AT_map[this._attack_stat_string].atk_immune_tag) == false && hb.IMMUNE_TAG_contains(DB.AT_map[this._attack_stat_string].atk_immune_tag);
			if(!is_immune) {
				//Works for all.
				hb.DoDamageToHurtbox(DB.AT_map[this._attack_stat_string], _transform.position);
			}


			//Taking damage rx
			GetAttackResultAgainstLiftable(
				attack_stats: DB.AT_map[this._attack_stat_string],
				hitbox_position: hb.transform.position,
				_attacking_hitbox: null,
				was_thrown: thrown
			);
			// Unlike the trigger path, the effect is placed at the first contact point of this
			// collision rather than found by a linecast.
			bool is_destroyed = !this.is_indestructible && (this.hp <= 0);
			
			//Also vfx maybe.
			Hurtbox.IPEAS(
				world_point: other.contacts[0].point,
				is_destroyed: is_destroyed,
				h_mat: this._hurtbox_material,
				b_mat: BoxLogic.THROWN_BOX_MATERIAL,
				field: null
			);
		}
		else if(layer == GL.num_layer_GROUND || layer == GL.num_layer_ONEWAYPLATFORM) {
			//Taking damage rx
			GetAttackResultAgainstLiftable(
				attack_stats: DB.AT_map[this._attack_stat_string],
				hitbox_position: Vector3.zero,
				_attacking_hitbox: null,
				was_thrown: thrown
			);
			// The call above passed Vector3.zero as the hitbox position.
			// GetAttackResultAgainstLiftable treats that as a hit with no source: a surviving item
			// keeps its velocity and only gets spin.
			bool is_destroyed = !this.is_indestructible && (this.hp <= 0);

			//Also vfx
			Hurtbox.IPEAS(
				world_point: other.contacts[0].point,
				is_destroyed: is_destroyed,
				h_mat: this._hurtbox_material,
				b_mat: BoxLogic.THROWN_BOX_MATERIAL,
				field: null
			);
		}
		else if(layer == GL.num_layer_LIFTABLE) {
			//Damage each-other
			//1. damage each other.
			BoxLogic liftable = other.gameObject.GetComponent<BoxLogic>();
			// The other liftable is hit with this item's attack stats from this item's position,
			// so it is knocked away from here. was_thrown is false for it, so a boulder struck
			// this way does not trigger its DESTROYED_BY_THROW entry. That liftable's own
			// collision callback may also fire and apply its own stats to this item.
			liftable.GetAttackResultAgainstLiftable(
				attack_stats: DB.AT_map[this._attack_stat_string],
				hitbox_position: this._transform.position,
				_attacking_hitbox: null,
				was_thrown: false //WEIRD Bouncing, they are somewhat thrown I suppose, since they just got dropped by the player.
			);

			// This item then damages itself with its own stats and a zero position, so it spins
			// but keeps its velocity.
			GetAttackResultAgainstLiftable(
				attack_stats: DB.AT_map[this._attack_stat_string],
				hitbox_position: Vector3.zero,
				_attacking_hitbox: null,
				was_thrown: thrown
			);
			// Both outcomes are read after both damage calls. The two effects below use this
			// item's attack hitbox material as b_mat instead of THROWN_BOX_MATERIAL.
			bool this_destroyed = !this.is_indestructible && (this.hp <= 0);
			bool other_destroyed = !liftable.is_indestructible && (liftable.hp <= 0);

			//Also vfx
			Hurtbox.IPEAS(
				world_point: other.contacts[0].point,
				is_destroyed: this_destroyed,
				h_mat: this._hurtbox_material,
				b_mat: DB.AT_map[this._attack_stat_string].hitbox_material,
				field: null
			);
			Hurtbox.IPEAS(
				world_point: other.contacts[0].point,
				is_destroyed: other_destroyed,
				h_mat: liftable._hurtbox_material,
				b_mat: DB.AT_map[this._attack_stat_string].hitbox_material,
				field: null
			);
		}
	}

	/// <summary>
	/// When we get a one-way-platform versus a liftable, in reality we should just not do that.
	/// </summary>
	private void FixedUpdate() {
		float prev_vel_y = this._rb.velocity.y;

		// OWP handling runs only while _reacts_owp is true. Each step either searches for an edge
		// when none is held or re-checks the held one, so at most one edge is tracked at a time.
		if(this._reacts_owp) {
			if(this._my_owp == null) {
				this._DetectOneWayPlatforms();
			} else {
				this._SeparateFromOneWayPlatform();
			}
		}

		//PREVIOUSVELOCITY
		//Gale finally knows if a box is thrown hard at another other detectable surface or object.
		//As a result, when thrown, this box can do damage to them.
		previous_velocity = this._rb.velocity;
	}

    /// <summary>
    /// Changed because some OPW are sloped, and the previous linecast positions were not conducive
	/// to finding the OPW quickly according to the box before.
	/// Change is that linecast start positions start at the bottom of the box and span occurrences across the entire
	/// span of the box's base
	/// </summary>
    private void _SeparateFromOneWayPlatform() {
		//Raycast from bottom of liftable so we don't break if the player is in the platform.
		int ray_resolution = 4;
		// box_left comes from the transform's x without the collider's x offset, while box_base
		// below does add the y offset. Dividing by 3 spreads the four rays evenly; a 1-unit-wide
		// item gets rays at 0, 0.33, 0.67 and 1 from its left edge.
		float box_left = this._transform.position.x - this._half_width;
		float box_seg_width = (2 * this._half_width) / (ray_resolution - 1);
		float box_base = 0;
		if (this._is_box) {
			// Each ray starts 0.2 above the collider's bottom and runs 0.5 down, so it reaches 0.3
			// below the base. An item at y 4 with zero offset and half height 0.5 casts from 3.7
			// to 3.2.
			box_base = this._transform.position.y + this._box_collider.offset.y - this._half_height + 0.2f;
			//To know of offset, you need zero at the center of the box you are checking from
			//This was a source of error earlier.
		} else {
			box_base = this._transform.position.y + this._circle_collider.offset.y - this._half_height + 0.2f;
		}
		Vector2 segment_stripe_length_and_direction = new Vector2(0, -0.5f);
		for (int i = 0; i < ray_resolution; i++) {
			Vector2 cast_start = new Vector2(box_left + (i * box_seg_width), box_base);
			RaycastHit2D hit = Physics2D.Linecast(cast_start, cast_start + segment_stripe_length_and_direction, GL.mask_OWP);
			// Only a hit on the held collider counts. A different OWP under the item is treated as
			// a miss here and can only be picked up after the held edge is released.
			if (hit && ReferenceEquals(hit.collider, this._my_owp) == true) {
				this._frames_without_OWP = 0; //This will make OPW detection work after.
				return; //Now, we will DEFINITELY not detect any more OPW.
			}
		}
		this._frames_without_OWP += 1;
		//Update signal to remove removed or unobtained OWPs from signal collider system
		//Note that we did not remove from this one frame, since it may dip down for a second while on the platform.
		if( this._frames_without_OWP > 1 ) {
			// On the second consecutive miss, collision with the edge is ignored again
			// (IgnoreCollision's ignore argument defaults to true) and the edge is dropped.
			// _DetectOneWayPlatforms then searches again on the next step.
			if (this._is_box) {
				Physics2D.IgnoreCollision(this._box_collider, this._my_owp);
			} else {
				Physics2D.IgnoreCollision(this._circle_collider, this._my_owp);
			}
			this._my_owp = null;
		}
	}

	/// <summary>
	/// Looks for an OWP edge under the item's base while it falls. The first of the four rays that
	/// hits wins: its collider is stored in _my_owp and collision with it is switched on with
	/// IgnoreCollision(..., false), so the item can land on it. Ray placement matches
	/// _SeparateFromOneWayPlatform, so an edge found here is also found by the next re-check.
	/// </summary>
	private void _DetectOneWayPlatforms() {
		//Can only be detected if the platform is falling.
		if( this._rb.velocity.y >= 0 ) {
			// With a vertical velocity of 0 or more, no edge is taken, so edges are only acquired
			// while moving down.
			return;
		}

		//No point if we already have one of these.
		if ( this._my_owp != null ) {
			return;
		}

		//Make the RayCasto!...
		//Box needs to be touching the floor, so use the bottom row of pixels as an origin vs the very center.
		int ray_resolution = 4;
		// With four rays the divisor is 3, which puts the first and last rays exactly on the left
		// and right edges.
		float box_seg_width = (2 * this._half_width) / (ray_resolution - 1); //When the resolution is 2x, this equals a width
		float box_base = 0;
		if (this._is_box) { 
			box_base = this._transform.position.y + this._box_collider.offset.y - this._half_height + 0.2f;
		} else {
			box_base = this._transform.position.y + this._circle_collider.offset.y - this._half_height + 0.2f;
		}
		float box_left = this._transform.position.x - this._half_width;
		Vector2 segment_stripe_length_and_direction = new Vector2(0, -0.5f);
		for (int i = 0; i < ray_resolution; i++) {
			Vector2 cast_start = new Vector2(box_left + (i * box_seg_width), box_base);
			RaycastHit2D hit = Physics2D.Linecast(cast_start, cast_start + segment_stripe_length_and_direction, GL.mask_OWP);
			
			if ( hit ) {
				this._frames_without_OWP = 0; //Reset detection value to zero.
				this._my_owp = hit.collider as EdgeCollider2D; //Signal other components in this class then remove physics until unsignaled.
				if( this._is_box ) {
					Physics2D.IgnoreCollision(this._box_collider, this._my_owp, false);
				} else {
					Physics2D.IgnoreCollision(this._circle_collider, this._my_owp, false);
				}

				//Do the funny cartoon bounce if it is boutta bounce down.
				if( this._artificial_bounces > 0 ) {
					// Bounce example: landing at (6, -10) becomes (4.02, 5), keeping 67% of the
					// horizontal speed and sending half the fall speed back upward.
					this._rb.velocity = new Vector2(0.67f * this._rb.velocity.x, -0.5f * this._rb.velocity.y);
					this._artificial_bounces -= 1;
				}
                // Stops at the first ray that hits, so the leftmost hit edge is the one kept.
                break; /* THEN we're on business */
            }
		}

	}

    //Hit by damage and update component statistics.
    private int _CalculateDamageFromImmunitiesString(int proposed_dmg, Hitbox.AttackStat attack_stats, bool liftable_was_thrown) {
		// Starts the multiplier at 0 and keeps the largest factor among entries whose effect the
		// attack carries, then returns proposed_dmg times that factor. The result is therefore 0
		// when no entry matches. Example with BOMB,10;DESTROYED_BY_THROW: an unthrown bomb of
		// damage 3 (already tripled to 9 by the caller) gives 90, any thrown hit gives 1000, and
		// any other hit gives 0.
		float cum_dmg_reduction = 0f;

		//e.g. ANURI01,0;BOMB,0.1
		string[] immunity_definitions = this._immunities.Split(';');
		for(int ii = 0; ii < immunity_definitions.Length; ii++) {
			string[] immunity_definition_keyvalue = immunity_definitions[ii].Split(',');
			// DESTROYED_BY_THROW has no factor part and is tested before the second element is
			// read. When the liftable was thrown it returns 1000 at once, regardless of any later
			// entries.
			if(immunity_definition_keyvalue[0] == "DESTROYED_BY_THROW") {
				if(liftable_was_thrown) {
					return 1000; //Oh heck yeah.
				}
			}
			else {
				// Any other key must name a Hitbox.ATK_EFFECT member and carry a factor after the
				// comma. Enum.Parse throws on an unknown name, and float.Parse throws on a missing
				// or malformed factor.
				Hitbox.ATK_EFFECT key_effect = (Hitbox.ATK_EFFECT)(Enum.Parse(typeof(Hitbox.ATK_EFFECT), immunity_definition_keyvalue[0]));
				float mod_value = float.Parse(immunity_definition_keyvalue[1]);
				if (attack_stats.HasAttackEffect(key_effect) && mod_value > cum_dmg_reduction) {
					cum_dmg_reduction = mod_value;
				}
			}

		}
		// The cast truncates toward zero, so a factor of 0.1 on 7 damage gives 0.7 and then 0.
		return (int)(proposed_dmg * (cum_dmg_reduction));
	}
	/// <summary>
	/// Applies one attack to this liftable and returns the AttackResult the caller hands back to
	/// the attacker. Damage is the attack's amount, tripled for BOMB, then scaled by _immunities;
	/// BOX_DESTROYER forces hp to 0. The item then takes the destroy path (effects, save-file call,
	/// loot, recycle) or the survive path (knockback scaled by poise, spin, special-logic notice,
	/// damage sprite). Example: BREAKABLE_SMALL at 5 hp hit by a 2-damage bomb loses 6 hp, reaches
	/// -1 and is destroyed.
	/// </summary>
	public Hurtbox.AttackResult GetAttackResultAgainstLiftable(Hitbox.AttackStat attack_stats, Vector3 hitbox_position, Hitbox _attacking_hitbox, bool was_thrown) {
		// A recycled pool object takes no damage and plays no effects, but still returns a normal
		// result. Late hits on an already destroyed item therefore change nothing.
		if(ObjectPool.IsARecycled(gameObject)) {
			return _GenerateAttackResult(attack_stats); //Don't take dmg
		}

        //Calculate Damage
        int dmg_amount = 0;

		// When LIGHT is the attack's only effect, damage stays 0 here, and knockback and spin are
		// skipped further down.
		bool true_instakill = attack_stats.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT);
		if(true_instakill == false) {
			dmg_amount = attack_stats.damage_amount;
		}

		// Tripled before immunities are applied, so immunity factors scale the tripled value.
		if(attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) {
			dmg_amount *= 3;
		}
		if(this._immunities != null) {
			//Doing a bit of reflection here, but fine since this is not processed often...
			dmg_amount = this._CalculateDamageFromImmunitiesString(dmg_amount, attack_stats, was_thrown);
		}

		hp -= dmg_amount;
		// Sets hp to 0 instead of subtracting. An indestructible item still survives, because the
		// test below checks is_indestructible first.
		if(attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOX_DESTROYER)) {
			hp = 0;
		}

		// True means the item survives: it is indestructible, or hp is still above 0.
		bool decided_to_flash = this.is_indestructible || (this.hp > 0);

		// True when this is the logic returned by PT2.gale_script.GetLiftableMover(); in that case
		// knockback and spin are skipped.
		bool _gale_and_lifted = ReferenceEquals(this, PT2.gale_script.GetLiftableMover()._logic);

		// Effects play before the branch, so destruction particles appear while the object still
		// exists. The knockback vector also steers the debris particles.
		_CustomEffectsAndSound(is_destroyed: !(decided_to_flash), knock_back: attack_stats.GetKnockback(hitbox_position, _transform.position));
		if(!decided_to_flash) {
			// Called on every destruction, with null codes passed through unchanged.
			PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._destroyed_GIS, this._transform.position);
			if (_destroyed_GIS == null && _default_loot_drop_string != null) { //#GIS is mutually exclusive with loot drops.
				PT2.item_gen.DropLoot(
					this._transform.position,
					this._default_loot_drop_string,
					true //Use decision tree, nice
				);
			}
			// After Recycle the method returns immediately, so a destroyed item gets no knockback,
			// special-logic call or sprite update.
			ObjectPoolExtensions.Recycle(gameObject); //Return to OP, simple as.
			return _GenerateAttackResult(attack_stats);
		} else {
			//Basic strength-to-physics realism and randomness contributors.
			if( _gale_and_lifted == false && true_instakill == false ) {
				//This makes liftables now sorta real.
				Vector2 knock_back_velocity = attack_stats.GetKnockback(hitbox_position, _transform.position);
				// Vector3.zero marks a hit with no source, as the ground and self-damage calls
				// use; such hits keep the current velocity. Otherwise velocity is replaced rather
				// than added to: knockback (12, 6) on a poise-2 item sets it to (6, 3).
				if(hitbox_position != Vector3.zero) {
					this._rb.velocity = (knock_back_velocity / this.poise);
				}

				//Add spin for fun:
				if(GL.M_InRange(0, 0.25f, this._rb.velocity.x) ) {
					// Torque is a random value from -50 to 50 when GL.M_InRange(0, 0.25f, vx)
					// holds. Otherwise it is -150 to -50 for rightward motion and 50 to 150 for
					// leftward motion. Negative torque turns clockwise in Unity 2D, so the item
					// tumbles toward its direction of travel.
					this._rb.AddTorque(-50 + (100 * UnityEngine.Random.value));
				}
				else {
					if(this._rb.velocity.x > 0f) {
						this._rb.AddTorque(-50 - (100 * UnityEngine.Random.value));
					}
					else {
						this._rb.AddTorque(50 + (100 * UnityEngine.Random.value));
					}
				}
			}

			//Notify Special logic to revert to regular behavior. Only do that and update if it isn't destroyed with the revert call.
			if(this.special_logic != null)
				this.special_logic.OUTSIDE_ReceiveDamage(attack_stats);			

			// Reached only by surviving items; does nothing for types whose damage_frame_start is
			// 0.
			this._UpdateSpriteImageFromDamage();
			return _GenerateAttackResult(attack_stats);
		}
	}

	/// <summary>
	/// final_damage_transferred reports the attack's raw damage_amount, not the bomb- or
	/// immunity-adjusted value that hp actually lost. The LIFTABLE layer mask tells the caller it
	/// struck a liftable.
	/// </summary>
	private Hurtbox.AttackResult _GenerateAttackResult(Hitbox.AttackStat attack_stats) {
		Hurtbox.AttackResult result = new Hurtbox.AttackResult();
		// A projectile comes back reflected only when both the attack and this item allow it, and
		// otherwise continues. Non-projectile attacks get ATK_SUCCESS, even against recycled
		// items.
		if(attack_stats.atk_class == Hitbox.ATK_CLASS.PROJECTILE) {
			//Normally, it should return the projectile value:
			if(attack_stats.reflectable == true && is_reflectable == true) {
				result.atk_status = Hitbox.ATK_STATUS.PROJ_REFLECTED;
			}
			else {
				result.atk_status = Hitbox.ATK_STATUS.PROJ_CONTINUE;
			}
		}
		else {
			result.atk_status = Hitbox.ATK_STATUS.ATK_SUCCESS;
		}
		result.final_damage_transferred = attack_stats.damage_amount;
		result.collided_layer_mask = GL.mask_LIFTABLE;
		result.atk_class = attack_stats.atk_class;
		return result;
	}

	private void _UpdateSpriteImageFromDamage() { //Frame number to use as the base for damage HP can be between 0 and 8 inclusive
		// 	= A SPRITE. Important to have enough for each of the damage states.
		if(_damage_frame_start != 0) {
			// The frame is damage_frame_start + floor(4 * (1 - hp / max_hp)), so a nonzero start
			// needs a positive max_hp. For P1_WOOD_L (start 19, max 26), hp 26 uses frame 19, hp
			// 13 uses 21 and hp 1 uses 22. While hp is above 0 the ratio stays under 1, so a
			// living item never goes past start + 3.
			float damage_ratio = 1 - ((float)hp / (float)max_hp);
			// The clamp matters when hp exceeds max_hp, which custom_hp allows. hp 30 against max
			// 26 would otherwise give a negative offset.
			if(damage_ratio < 0) {
				damage_ratio = 0; //Unclamped s will cause errors look later on.
			}
			int how_damaged = (int)(damage_ratio * 4);
			this._sprite.sprite = PT2.sprite_lib.liftable_sprites[(this._damage_frame_start + how_damaged)];
		}
	}

    //Used for event callback.
    private void _BlowUp(Vector3 position) {
		// Target of the delayed call in the P1_BOMB_BOX destroy case. It uses only the position
		// passed in and reads nothing from this object.
		PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, position, false);
	}
	/// <summary>
	/// Called on every damage event, whether the item dies or survives. Nearly every case acts only
	/// when is_destroyed is true, so surviving hits produce no particles here. play_deflect decides
	/// whether a destruction is added to the BOXES_BROKEN save stat.
	/// </summary>
	private void _CustomEffectsAndSound(bool is_destroyed, Vector2 knock_back) {
		bool play_deflect = true;

		// Every DESTROY_BEHAVIOR value has a case and there is no default. A newly added value
		// would play nothing and would still count as a broken box.
		switch(this._destroy_behavior) {
			#region P1

			case DESTROY_BEHAVIOR.P1_WOOD_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,            _transform.position, 1, Vector2.one, DIRECTION.UP,    null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
				}
				break;
			case DESTROY_BEHAVIOR.P1_WOOD_S_WIDE:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,            _transform.position, 1, Vector2.one, DIRECTION.UP,    null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 5, knock_back, DIRECTION.RIGHT, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 2, knock_back, DIRECTION.RIGHT, null);
				}
				break;
			case DESTROY_BEHAVIOR.P1_BOMB_BOX:
				if(is_destroyed) {
					// The explosion fires 0.125 s after the break, by which point the object has
					// already been recycled, so _BlowUp gets the position the box had at the break.
					Vector3 blow_up_position = _transform.position;
					LeanTween.SafeDelayedCall(0.125f, () => _BlowUp(blow_up_position));
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,            _transform.position, 1, Vector2.one, DIRECTION.UP,    null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
				}
				break;
			case DESTROY_BEHAVIOR.P1_WOOD_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,            _transform.position, 2, Vector2.one, DIRECTION.UP,    null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
				}
				break;
				
			case DESTROY_BEHAVIOR.P1_SCRAP_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,               _transform.position, 2, Vector2.one, DIRECTION.UP,    null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_METAL_CHIPS,  _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_METAL_PLANKS,  _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
				}
				break;
			case DESTROY_BEHAVIOR.P1_SCRAP_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,              _transform.position, 1, Vector2.one, DIRECTION.UP,    null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_METAL_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
				}
				break;

			case DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_BR,   _transform.position, 2, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "d19f42");
				}
				break;
			case DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 2, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_BR,   _transform.position, 5, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 4, Vector2.zero, DIRECTION.UP,    "d19f42");
				}
				break;

			case DESTROY_BEHAVIOR.P1_OLD_WOOD_POT_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_OW,   _transform.position, 2, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,   "fff0ac"); // snow color
				}
				break;
			case DESTROY_BEHAVIOR.P1_OLD_WOOD_POT_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 2, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_OW,   _transform.position, 5, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 4, Vector2.zero, DIRECTION.UP,   "fff0ac"); // snow color
				}
				break;

			case DESTROY_BEHAVIOR.P1_ATAI_CERAMIC_POT_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_R,    _transform.position, 2, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "ab2f21");
				}
				break;

			case DESTROY_BEHAVIOR.P1_BANDIT_POT_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_BL,   _transform.position, 2, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "4b8388");
				}
				break;
			case DESTROY_BEHAVIOR.P1_BANDIT_POT_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 2, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_BL,   _transform.position, 5, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 4, Vector2.zero, DIRECTION.UP,    "4b8388");
				}
				break;

			case DESTROY_BEHAVIOR.P1_TOWER_POT_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_GO,   _transform.position, 2, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "4f7fab"); //SLIGHTLY DIFFERENT BLUE :/
				}
				break;
			case DESTROY_BEHAVIOR.P1_TOWER_POT_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 2, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_GO,   _transform.position, 5, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 4, Vector2.zero, DIRECTION.UP,    "4f7fab"); //SLIGHTLY DIFFERENT BLUE :/
				}
				break;

			case DESTROY_BEHAVIOR.P1_SPHERE_BOX_S:
			case DESTROY_BEHAVIOR.P1_SPHERE_POT_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null            );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_SPHERE_BOX,       _transform.position, 3, knock_back, DIRECTION.RIGHT, null            );

					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "105abc");
				}
				break;

			// Crystals, boulders, the lab puzzler, NOTHING and the metal boxes clear play_deflect,
			// so destroying them does not add to BOXES_BROKEN. Flint keeps it set and is counted.
			case DESTROY_BEHAVIOR.P1_TOWER_CRYSTAL:
				play_deflect = false;
				if(is_destroyed) {
					PT2.juicer.J_LingeringParticles(this._transform.position, 1.0f, 0.75f, 5f, GL.white_color); //(15 frames * 5_)
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    "9966ff"    );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CRYSTAL_CHIP,     _transform.position, 2, knock_back, DIRECTION.RIGHT, null            );

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    GL.white_color);
					PT2.juicer.J_SparkLight(Color.magenta, _transform.position, 0.4f, 4, 5f, 3f, -2.0f, LeanTweenType.linear, null, true);
				}
				break;

			// One case serves both colours; the rubble colour is chosen from _destroy_behavior.
			case DESTROY_BEHAVIOR.P1_BOULDER_S_BLUE:
			case DESTROY_BEHAVIOR.P1_BOULDER_S_BROWN:
				play_deflect = false;
				if(is_destroyed) {
					PT2.sound_g.PlayCommonSfx(171, _transform.position, 1.0f, 0.6f, GL.M_RandomPitch(1.2f, 0.1f), 0f);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one, DIRECTION.UP,    null                                                               );
					PT2.p_g.GenerateCustomParticles(
						ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL,       
						_transform.position,
						3,
						knock_back,
						DIRECTION.NONE,
						_destroy_behavior == DESTROY_BEHAVIOR.P1_BOULDER_S_BLUE ? "91bed0" : "D8B382"); //blue or brown
				}
				break;
				
			case DESTROY_BEHAVIOR.P1_FLINT:
				if(is_destroyed) {
					PT2.sound_g.PlayCommonSfx(171,        _transform.position, 0.7f, 0.7f, GL.M_RandomPitch(1.3f, 0.1f), 0f                                       );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "211336"                                                           );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,                 _transform.position, 3, Vector2.zero, DIRECTION.UP,    "3b4b89"                                                           );
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,                   _transform.position, 1, Vector2.one,  DIRECTION.UP,    null                                                               );
				}
				break;

			// Large boulders add a camera rotate and shake on destruction, and their big rubble
			// gets half the knockback given to the small rubble.
			case DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE:
			case DESTROY_BEHAVIOR.P1_BOULDER_L_BROWN:
				play_deflect = false;
				if(is_destroyed) {
					PT2.sound_g.PlayCommonSfx(171,                                                       _transform.position, 1.0f, 0.3f, GL.M_RandomPitch(1.0f, 0.1f), 0f     );
					
					PT2.camera_control.ActionRotate(0.4f, 1f, 2f, false);
					PT2.camera_control.ActionShake(0.5f,   0.0625f, 2, 0, false);

					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,              _transform.position, 2, Vector2.one,         DIRECTION.UP, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_BIG,  _transform.position, 2, 0.5f * knock_back, DIRECTION.NONE, _destroy_behavior == DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE ? "91bed0" : "D8B382"); //blue or brown
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL,    _transform.position, 3,        knock_back, DIRECTION.NONE, _destroy_behavior == DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE ? "91bed0" : "D8B382"); //blue or brown
				}
				break;

			case DESTROY_BEHAVIOR.P1_LAB_PUZZLER:
				play_deflect = false;
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, GL.white_color);
				}
				break;
			#endregion

			// NOTHING is used only by indestructible types (the gale bomb, metal items, metal
			// pots, dandies), so it only ever sees surviving hits.
			case DESTROY_BEHAVIOR.NOTHING:
				play_deflect = false;
				break;

			#region P2
			// P2_MIRROR_L also maps to METAL_BOX_L. All of these use indestructible profiles, so
			// they have no destruction effects.
			case DESTROY_BEHAVIOR.METAL_BOX_S:
			case DESTROY_BEHAVIOR.METAL_BOX_L:
				play_deflect = false; //NO
				break;
			case DESTROY_BEHAVIOR.WOODEN_BOX_S:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DUST_CLOUD,           _transform.position, 0, Vector2.one, DIRECTION.RIGHT, null);
                }
				break;
			case DESTROY_BEHAVIOR.WOODEN_BOX_L:
				if(is_destroyed) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS,  _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 4, knock_back, DIRECTION.RIGHT, null);
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DUST_CLOUD,            _transform.position, 1, Vector2.one,   DIRECTION.RIGHT, null);
				}
				break;
			#endregion
		}

		// The save-file counter rises only for an actual destruction whose case left play_deflect
		// true.
		if(is_destroyed && play_deflect) {
			PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.BOXES_BROKEN, 1, 9999);
		}
	}

	//BUOYANCY
	private enum BUOYANCY {
		/// <summary>
		/// When deeply submerged, FLOAT_WOOD sets gravity to -1.5 so the item rises, and SINK_METAL
		/// sets 1.5 with heavier drag so it keeps sinking. The choice is made per type in
		/// MasterSetWhat; most pots and the flint use SINK_METAL.
		/// </summary>
		FLOAT_WOOD,
		SINK_METAL,
	};
	/// <summary>
	/// Static and shared by every liftable. Set to THROWN_SOLID_1 in the first Awake and used as
	/// b_mat for the body and ground impact effects.
	/// </summary>
	public static Hitbox.HITBOX_MATERIAL THROWN_BOX_MATERIAL;
	private BUOYANCY _buoy_type;
	/// <summary>
	/// Records whether the previous OnTriggerStay2D saw at least 70% submersion. Buoyancy is
	/// changed only when this flips, not on every step.
	/// </summary>
	private bool _in_deep_water_last_frame = false;
	/// <summary>
	/// Snapshot taken by _SetBuoyancy after the rigidbody profile is applied; restored on leaving
	/// deep water or the water trigger.
	/// </summary>
	private float _orig_gravity;
	private float _orig_drag;
	private float _orig_ang_drag;
	/// <summary>
	/// False arms the splash, so the next move into deep water plays it. _SetBuoyancy sets it true
	/// so an item placed in water stays silent. OnTriggerExit2D and a qualifying water
	/// OnTriggerEnter2D re-arm it.
	/// </summary>
	private bool _did_submersion_splash = false;
	/// <summary>
	/// Must run after _SetLiftableRigidBody in MasterSetWhat, because it stores the current gravity
	/// and drag as the restore values. Run earlier, it would capture the previous type's settings.
	/// </summary>
	private void _SetBuoyancy(BUOYANCY buoy_type) {
		this._buoy_type = buoy_type;
		this._orig_gravity = this._rb.gravityScale;
		this._orig_drag = this._rb.drag;
		this._orig_ang_drag = this._rb.angularDrag;
        this._in_deep_water_last_frame = false;

		this._did_submersion_splash = true; //#immediate_splash: No splash when spawned in an area.
	}
	/// <summary>
	/// Runs every physics step inside water but acts only when the deep state changes. Example: a
	/// wooden crate 75% under becomes deep; its vertical speed drops to two thirds and gravity
	/// becomes -1.5 with drag 5, so it rises. When it falls back below 70%, the stored values
	/// return.
	/// </summary>
	private void OnTriggerStay2D(Collider2D other) {
		if(other.gameObject.layer != GL.num_layer_WATER) { return; }
        //HOWEVER!: Check for is deeply submerged.
        Bounds bounds = (this._is_box) ? (this._box_collider.bounds) : (this._circle_collider.bounds);
        float amount = GL.C_GetWaterSubmersionPercent(bounds, other.bounds);
        // At 0.7 or above the item counts as deep; below that it counts as shallow.
        bool current_is_deep = (amount >= 0.7f);
        if(current_is_deep == this._in_deep_water_last_frame) {
            return; //no buoyancy changes to be done!
        } else {
            if(current_is_deep == false) { //Back to ground?
                this._in_deep_water_last_frame = false;
                this._rb.gravityScale = this._orig_gravity;
				this._rb.drag = this._orig_drag;
				this._rb.angularDrag = this._orig_ang_drag;
				return;
            }

            //if you got here, it just got deep.
			if(this._did_submersion_splash == false) {
				// The splash plays once per arming; later moves into deep water stay silent until
				// the flag is cleared again.
				this._did_submersion_splash = true;
				GL.E_ScareFish(transform.position, 4.5f, 1f);
				this._WaterSplashRxn(false); //No interfering without the flags (or vice-versa)
			}
			this._in_deep_water_last_frame = true;
            // Deep water also ends a throw, so an item that lands in water cannot later deal
            // thrown damage from a leftover flag.
            this.thrown_by_player = false;


            //check id-based init of buoyancy
            switch(this._buoy_type) {
                case BUOYANCY.FLOAT_WOOD:
					// Dividing by 1.5 turns a fall of -9 into -6, softening the entry before the
					// new gravity takes over.
					this._rb.velocity = new Vector2(this._rb.velocity.x, this._rb.velocity.y / 1.5f);
					this._rb.gravityScale = -1.5f;
					this._rb.drag = 5f;
					this._rb.angularDrag = 3f;
					break;
                case BUOYANCY.SINK_METAL:
					this._rb.velocity = new Vector2(this._rb.velocity.x, this._rb.velocity.y / 1.5f);
					this._rb.gravityScale = 1.5f;
					this._rb.drag = 4.2f;
					this._rb.angularDrag = 4.2f;
					break;
            }
            return; //Yes, we want to impose buoyancy now.
        }

    }

    /// <summary>
    /// Plays a splash sound and particles. The big reaction also places an animated splash at the
    /// position returned by GL.E_FindWaterSurface, whose ref argument can change hex_color. That
    /// reaction notifies the special behaviour and sizes the splash by collider height: 2 or more
    /// gives size 2, 1 or more gives 1, anything smaller gives 0. MID_SQUARE at 1.4375 gives 1 and
    /// the gale bomb at 0.35 gives 0. Bounds are world-axis-aligned, so a tilted item reports a
    /// taller height.
    /// </summary>
    private void _WaterSplashRxn(bool is_small_rxn) {
		// Silent for the first second after LevelBuildLogic.time_level_loaded, and for inactive
		// objects.
		if(Time.time - LevelBuildLogic.time_level_loaded < 1) {
			return; //Forget it. Loading shouldn't result with making particles
		}
		if(gameObject.activeInHierarchy == false) {
			return;
		}

		string hex_color = WaterLogic.default_water_splash_color; //Will switch them up if not NULL D::
		Bounds bounds = ((this._is_box) ? (this._box_collider.bounds) : (this._circle_collider.bounds));
		Vector3 water_pos = GL.E_FindWaterSurface(this._transform.position, bounds.size.y, ref hex_color);

		if(is_small_rxn == true) {
			PT2.sound_g.PlayCommonSfx(144, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f), 0);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, hex_color);
		} else {
			PT2.sound_g.PlayCommonSfx(141, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f), 0);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, hex_color);

			//Callback
			this.special_logic.OUTSIDE_WaterSubmerged();

			//Particle size based on item height
			int size = 0; //small splash, most pickupable objects
			if(bounds.size.y >= 2) {
				size = 2;
			}
			else if(bounds.size.y >= 1) {
				size = 1;
			}

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_pos, size, Vector2.zero, DIRECTION.UP, hex_color);
		}
	}

	/// <summary>
	/// Leaving any water trigger restores the stored rigidbody values and re-arms the splash, even
	/// if the item never went deep.
	/// </summary>
	private void OnTriggerExit2D(Collider2D other) {
		if(other.gameObject.layer == GL.num_layer_WATER) {
			this._did_submersion_splash = false; //#immediate_splash (re-init value for next time)
			this._in_deep_water_last_frame = false;
            this._rb.gravityScale = this._orig_gravity;
			this._rb.drag = this._orig_drag;
			this._rb.angularDrag = this._orig_ang_drag;
        }
    }

	/// <summary>
	/// Switches the Animator off so it cannot replace the static sprite. Animated types turn it
	/// back on after this call, as the battery and crystal cases do. The two exceptions fire when
	/// the SpriteRenderer or the sprite library is missing.
	/// </summary>
	private void _SetLiftableNonSpecialGraphic(int sprite_number, bool use_all_bright = false) {
		this._anim.enabled = false;
		if(this._sprite == null) {
			throw new Exception("BS!");
		}
		if(PT2.sprite_lib == null) {
			throw new Exception("BS2!");
		}
		this._sprite.sprite = PT2.sprite_lib.liftable_sprites[sprite_number];
		// MasterSetWhat can replace this material after its switch through
		// override_sprite_material.
		this._sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
	}

	/// <summary>
	/// Sizes the collider the profile needs and keeps the other one matched: a box's circle gets a
	/// radius of half the width, and a circle's box becomes a square twice the radius. It then
	/// enables only the chosen collider with the requested material and stores half extents for the
	/// OWP rays. BIG_CIRCLE radius 1 makes the box 2 x 2, with both half extents 1.
	/// </summary>
	private void _SetLiftableCollider(COLLIDER_PROFILE lift_type, PHYSICS_MATERIAL physics_material) {
		switch(lift_type) {
			case COLLIDER_PROFILE.SMALL_SQUARE:
				this._is_box = true;
				this._box_collider.size = new Vector2(1f, 1f);
				break;
			case COLLIDER_PROFILE.MID_SQUARE:
				this._is_box = true;
				this._box_collider.size = new Vector2(1.5f, 1.4375f);
				break;
			case COLLIDER_PROFILE.BIG_SQUARE:
				this._is_box = true;
				this._box_collider.size = new Vector2(2f, 2f);
				break;
			case COLLIDER_PROFILE.TALL_SQUARE:
				this._is_box = true;
				this._box_collider.size = new Vector2(2f, 3f);
				break;
			case COLLIDER_PROFILE.WIDE_SQUARE:
				this._is_box = true;
				this._box_collider.size = new Vector2(3f, 2f);
				break;
			case COLLIDER_PROFILE.TOWER_CRYSTAL:
				this._is_box = true;
				this._box_collider.size = new Vector2(0.875f, 0.875f);
				break;
			case COLLIDER_PROFILE.SMALL_CIRCLE:
				this._is_box = false;
				this._circle_collider.radius = 0.5f;
				break;
			case COLLIDER_PROFILE.BIG_CIRCLE:
				this._is_box = false;
				this._circle_collider.radius = 1f;
				break;
			case COLLIDER_PROFILE.WALNUT_BUCKET:
				this._is_box = true;
				this._box_collider.size = new Vector2(1f, 0.62f);
				break;
			case COLLIDER_PROFILE.P1_GALE_BOMB:
				this._is_box = true;
				this._box_collider.size = new Vector2(0.5615f, 0.35f);
				break;
			case COLLIDER_PROFILE.P1_FLINT:
				this._is_box = true;
				this._box_collider.size = new Vector2(0.5875f, 0.5f);
				break;
			case COLLIDER_PROFILE.RECT_2_x_1:
				this._is_box = true;
				this._box_collider.size = new Vector2(2f, 1f);
				break;
			default:
				throw new Exception("Unimplemented SetLiftableCollider use-case");
		}

		//Keep the other collider matched in size.
		if(this._is_box) {
			this._circle_collider.radius = this._box_collider.size.x / 2f;
		} else {
			this._box_collider.size = new Vector2(2f * this._circle_collider.radius, 2f * this._circle_collider.radius);
		}

		PhysicsMaterial2D material = null;
		switch(physics_material) {
			case PHYSICS_MATERIAL.BOX_REGULAR:
				material = pm2d_crate_regular;
				break;
			case PHYSICS_MATERIAL.CIRCLE_REGULAR:
				material = pm2d_circle_regular;
				break;
		}

		if(this._is_box) {
			this._box_collider.sharedMaterial = material;
			// The chosen collider is disabled and re-enabled right after its size and material
			// change, and the other is disabled. Every contact therefore comes from the shape
			// named by _is_box.
			this._box_collider.enabled = false;
			this._box_collider.enabled = true;
			this._circle_collider.enabled = false;
			this._half_height = this._box_collider.size.y / 2f;
			this._half_width = this._box_collider.size.x / 2f;
		} else {
			this._circle_collider.sharedMaterial = material;
			this._circle_collider.enabled = false;
			this._circle_collider.enabled = true;
			this._box_collider.enabled = false;
			this._half_width = this._half_height = this._circle_collider.radius;
		}
	}

	/// <summary>
	/// Resets motion and throw state, then applies the profile's mass and gravity scale, so a
	/// pooled object reused for a new type starts at rest with zero drag. The caller decides
	/// is_kinematic; the gale bomb, the lab puzzler and the attached dandy start kinematic.
	/// </summary>
	private void _SetLiftableRigidBody(RIGIDBODY_PROFILE box_type, bool is_kinematic) {
		this._rb.drag = 0f;
		this._rb.angularDrag = 0f;
		this.thrown_by_player = false;
		this.thrown_with_great_force = false;
		this._rb.velocity = Vector2.zero;
		this._rb.isKinematic = is_kinematic;

		switch(box_type) {
			case RIGIDBODY_PROFILE.SMALL:
				this._rb.mass = 1f;
				this._rb.gravityScale = 4f;
				break;
			case RIGIDBODY_PROFILE.BIG:
				this._rb.mass = 2f;
				this._rb.gravityScale = 5f;
				break;
			case RIGIDBODY_PROFILE.BOULDER:
				this._rb.mass = 20f;
				this._rb.gravityScale = 5f;
				break;
			case RIGIDBODY_PROFILE.BIG_PUFF:
				this._rb.mass = 1f;
				this._rb.gravityScale = 0.5f;
				break;
			case RIGIDBODY_PROFILE.BIG_PUFF_SUSPEND:
				this._rb.mass = 1f;
				this._rb.gravityScale = 0f;
				break;
			case RIGIDBODY_PROFILE.FLOATER:
				this._rb.mass = 1f;
				this._rb.gravityScale = 0f;
				break;
			default:
				throw new Exception("Unimplemented SetLiftableRigidBody use-case");
		}
	}

	/// <summary>
	/// Each case sets hp equal to max_hp. _immunities is cleared first, so only BOULDER and FLINT
	/// end up with immunity strings. All ten profiles have a case.
	/// </summary>
	private void _SetLiftableDamageAttrs(DMG_PROFILE damage_type) {
		this._immunities = null;

		switch(damage_type) {
			case DMG_PROFILE.P1_BOMB:
				this.max_hp = this.hp = 1;
				this.is_indestructible = true;
				this.poise = 0.75f;
				this.is_reflectable = false;
				break;
			case DMG_PROFILE.BREAKABLE_X_SMALL:
				this.max_hp = this.hp = 1;
				this.is_indestructible = false;
				this.is_reflectable = false;
				this.poise = 1f;
				break;
			case DMG_PROFILE.BREAKABLE_SMALL:
				this.max_hp = this.hp = 5;
				this.is_indestructible = false;
				this.is_reflectable = false;
				this.poise = 1f;
				break;
			case DMG_PROFILE.BOULDER:
				this.max_hp = this.hp = 10;
				this.is_indestructible = false;
				this.poise = 20f;
				this.is_reflectable = false;
				// Boulders lose hp only to BOMB attacks (x10 on top of the x3 bomb bonus) or to
				// any hit while thrown (1000); every other hit is reduced to 0.
				this._immunities = "BOMB,10;DESTROYED_BY_THROW";
				break;
			case DMG_PROFILE.BREAKABLE_BIG:
				this.max_hp = this.hp = 26;
				this.is_indestructible = false;
				this.poise = 2f;
				this.is_reflectable = false;
				break;
			case DMG_PROFILE.BREAKABLE_MID:
				this.max_hp = this.hp = 20;
				this.is_indestructible = false;
				this.poise = 2f;
				this.is_reflectable = false;
				break;
			case DMG_PROFILE.INVINCIBLE_SMALL:
				this.max_hp = this.hp = 10;
				this.is_indestructible = true;
				this.poise = 1f;
				this.is_reflectable = false;
				break;
			case DMG_PROFILE.FLINT:
				this.max_hp = this.hp = 10;
				this.is_indestructible = false;
				this.poise = 1f;
				this.is_reflectable = false;
				this._immunities = "BOMB,10";
				break;
			case DMG_PROFILE.INVINCIBLE_BIG:
				// max_hp 0 comes with is_indestructible, so hp never decides destruction for this
				// profile.
				this.max_hp = this.hp = 0;
				this.is_indestructible = true;
				this.poise = 2f;
				this.is_reflectable = false;
				break;
			case DMG_PROFILE.REFLECTIVE_BIG_BOX:
				this.max_hp = this.hp = 0;
				this.is_indestructible = true;
				this.poise = 2f;
				this.is_reflectable = true;
				break;
		}
	}

	/// <summary>
	/// Stores the per-type values read at runtime: destroy effects, save-file codes, damage-sprite
	/// base, hurtbox material, attack key and loot key. num_artificial_bounces defaults to 0, so
	/// leaving it out gives no OWP bounce. The sprite's rotation is also reset to zero.
	/// </summary>
	private void _SetAttributes(DESTROY_BEHAVIOR destruct_type, bool fixed_angle, string object_code, string destroyed_GIS, int damage_frame_start, float new_weight, Hurtbox.HURTBOX_MATERIAL hurtbox_material, string attack_stat_to_use, string default_loot_drop_string, int num_artificial_bounces = 0) {
		this._artificial_bounces = num_artificial_bounces;
		// P1 types pass true and P2 and test types pass false, so only the latter rotate freely
		// under the hit torque.
		this._rb.fixedAngle = fixed_angle;
		this.always_fixed_angle = fixed_angle;
		this._destroy_behavior = destruct_type;
		this._object_code = object_code;
		this._destroyed_GIS = destroyed_GIS;
		this._damage_frame_start = damage_frame_start;
		this._hurtbox_material = hurtbox_material;
		this._attack_stat_string = attack_stat_to_use;
		this._default_loot_drop_string = default_loot_drop_string;
		this.weight = new_weight;
		this._sprite.transform.eulerAngles = Vector3.zero;
	}

    /// <summary>
    /// Each member maps to one size in _SetLiftableCollider. Only SMALL_CIRCLE and BIG_CIRCLE use
    /// the circle collider; every other member uses the box.
    /// </summary>
    private enum COLLIDER_PROFILE {
		SMALL_SQUARE,
		RECT_2_x_1,
		MID_SQUARE,
		BIG_SQUARE,
		TALL_SQUARE,
		WIDE_SQUARE,
		SMALL_CIRCLE,
		BIG_CIRCLE,
		WALNUT_BUCKET,
		P1_GALE_BOMB,
		P1_FLINT,
		TOWER_CRYSTAL,
	};

	/// <summary>
	/// Mass and gravity-scale pairs applied in _SetLiftableRigidBody. BIG_PUFF_SUSPEND and FLOATER
	/// both set gravity scale 0.
	/// </summary>
	private enum RIGIDBODY_PROFILE {
		SMALL,
		BIG,
		BOULDER,
		BIG_PUFF,
		BIG_PUFF_SUSPEND,
		FLOATER, //Falls veery slowly to the ground. Poor thing.
	};

	/// <summary>
	/// Selects the destruction effects in _CustomEffectsAndSound. Several WHAT types share one
	/// value; P1_TALL_WOOD and P1_WIDE_WOOD both use P1_WOOD_L.
	/// </summary>
	private enum DESTROY_BEHAVIOR {
		NOTHING,
		WOODEN_BOX_S,
		WOODEN_BOX_L,
		METAL_BOX_S,
		METAL_BOX_L,
		P1_WOOD_L,
		P1_WOOD_S,
		P1_WOOD_S_WIDE,
		P1_BOMB_BOX,
		P1_ANURI_CERAMIC_POT_L, //dark brown
		P1_ANURI_CERAMIC_POT_S,
		P1_OLD_WOOD_POT_L,
		P1_OLD_WOOD_POT_S,
		P1_ATAI_CERAMIC_POT_S,
		P1_BANDIT_POT_L,
		P1_BANDIT_POT_S,
		P1_TOWER_POT_L,
		P1_TOWER_POT_S,
		P1_SPHERE_BOX_S,
		P1_SPHERE_POT_S,
		P1_TOWER_CRYSTAL,
		P1_SCRAP_L,
		P1_SCRAP_S,
		P1_LAB_PUZZLER,
		P1_BOULDER_S_BLUE,
		P1_BOULDER_L_BLUE,
		P1_BOULDER_S_BROWN,
		P1_BOULDER_L_BROWN,
		P1_FLINT,
	};

	/// <summary>
	/// Each profile is one combination of hp, indestructibility, poise, reflectability and
	/// immunities, applied in _SetLiftableDamageAttrs.
	/// </summary>
	private enum DMG_PROFILE {
		//Can destroy another box though, (or player)
		P1_BOMB,
		BREAKABLE_X_SMALL,
		BREAKABLE_SMALL,
		INVINCIBLE_SMALL,
		BREAKABLE_BIG,
		BREAKABLE_MID,
		BOULDER,
		INVINCIBLE_BIG,
		REFLECTIVE_BIG_BOX,
		FLINT,
	};

	/// <summary>
	/// Picks one of the two shared materials loaded in Awake. BOX_REGULAR is used by boulders and
	/// most P2 types, CIRCLE_REGULAR by the rest.
	/// </summary>
	private enum PHYSICS_MATERIAL {
		BOX_REGULAR,      //THE RULE
		CIRCLE_REGULAR,   //THE RULE2
	};

	/// <summary>
	/// Public type key passed to MasterSetWhat and kept in _what. Every member except NONE has a
	/// case there; NONE throws.
	/// </summary>
	public enum WHAT {
		NONE,
		//P1 Boxes
		P1_CHEST_S,
		P1_WOOD_S,				
		P1_WOOD_L,				
		P1_TALL_WOOD,			
		P1_WIDE_WOOD,			
		P1_WIDE_METAL,			
		P1_TALL_METAL,			
		P1_WIDE_METAL_B,		
		P1_TALL_METAL_B,
		P1_CRATE_FOOD,
		P1_CRATE_WIDE,
		P1_FAKE_WOOD,
		P1_METAL_S,
		P1_METAL_S_BLUE,
		P1_METAL_L,
		P1_METAL_L_BLUE,
		P1_FLINT,
		//P1 Pots	
		P1_ANURI_CERAMIC_POT_L,
		P1_ANURI_CERAMIC_POT_S,
		P1_OLD_WOOD_POT_L,
		P1_OLD_WOOD_POT_S,
		P1_ANURI_METAL_POT_L,
		P1_ANURI_METAL_POT_S,
		P1_ATAI_METAL_POT_S,
		P1_ATAI_CERAMIC_POT_S,
		P1_BANDIT_POT_L,
		P1_BANDIT_POT_S,
		P1_TOWER_POT_L,
		P1_TOWER_POT_S,
		P1_TOWER_CRYSTAL,
		P1_SPHERE_BOX_S,
		P1_SPHERE_POT_S,

		//P1 Special
		P1_BATTERY,
		P1_RUST_BATTERY_GUD,
		P1_RUST_BATTERY_BAD,
		P1_BOMB_BOX,

		//P1 Grenade
		P1_GALE_BOMB,
		P1_BOULDER_S_BLUE,
		P1_BOULDER_L_BLUE,
		P1_BOULDER_S_BROWN,
		P1_BOULDER_L_BROWN,
		P1_SCRAP_L,
		P1_SCRAP_S,
		P1_LAB_PUZZLER,


		//P2 Boxes
		P2_WOOD_S,
		P2_WOOD_L,
		P2_METAL_S,
		P2_METAL_L,
		P2_MIRROR_L,
		P2_WALNUT_BUCKET,
		P2_DANDY_ATTACHED,
		P2_DANDY_FREE,

		//Ignorables
		TEST_PING_PONG, //RIP NO MORE PINGERING
		TEST_BIG_SPHERE,
	};

	//The main shit
	public void MasterSetWhat(WHAT lift_type, string object_code = null, string destroyed_GIS = null, bool override_sprite_material = false, bool use_all_bright = false, int custom_hp = 0) {
		// Turns a pooled liftable into the requested type. Every case calls the setters in the
		// same order: graphic, collider, rigidbody, damage, attributes, buoyancy, special
		// behaviour. Buoyancy must follow the rigidbody step, and any Animator re-enable must
		// follow the graphic step. custom_hp and the material override are applied after the
		// switch.
		this._what = lift_type;
		// Every type starts at sorting order 55; only the gale bomb changes it.
		this._sprite.sortingOrder = 55;

		switch(lift_type) {
			#region SPECIAL
            // The gale bomb is kinematic and indestructible and has no attack stats, so it deals
            // no collision damage and cannot be destroyed. It is the only type given an OWP
            // bounce.
            case WHAT.P1_GALE_BOMB:
                this._SetLiftableCollider(COLLIDER_PROFILE.P1_GALE_BOMB, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, true);
                this._SetLiftableDamageAttrs(DMG_PROFILE.P1_BOMB);
                this._SetAttributes(DESTROY_BEHAVIOR.NOTHING, true, object_code, destroyed_GIS, 0, 1f, Hurtbox.HURTBOX_MATERIAL.ROCK, null, "P1_BOX_S", 1);
                this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
                this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.P1_GALE_BOMB);
				// Consecutive gale bombs alternate between sorting order 56 and 55 through a
				// static flag shared by all instances: first 56, then 55, then 56 again.
				this._sprite.sortingOrder = BoxLogic._SORT_FLIP ? 55 : 56;
                BoxLogic._SORT_FLIP = !BoxLogic._SORT_FLIP;
                break;
            #endregion

            #region P1_BOXES
			// Three small crate types share one body and differ only in sprite index.
			case WHAT.P1_CHEST_S:
			case WHAT.P1_WOOD_S:
			case WHAT.P1_CRATE_FOOD:
				if (lift_type == WHAT.P1_WOOD_S)
				{
					this._SetLiftableNonSpecialGraphic(17);
				}
				else if (lift_type == WHAT.P1_CHEST_S)
				{
					this._SetLiftableNonSpecialGraphic(39);
				}
				else //CRATE_FOOD
				{
					this._SetLiftableNonSpecialGraphic(64);
				}
				    this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
                    this._SetAttributes(
                        DESTROY_BEHAVIOR.P1_WOOD_S, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 0,
                        new_weight: 1f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S,
                        attack_stat_to_use: "p1_liftable_small",
                        default_loot_drop_string: "P1_BOX_S"
                    );
				    this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            //OK
            case WHAT.P1_CRATE_WIDE:
                this._SetLiftableNonSpecialGraphic(63);
                this._SetLiftableCollider(COLLIDER_PROFILE.RECT_2_x_1, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
                this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
                this._SetAttributes(
                    DESTROY_BEHAVIOR.P1_WOOD_S_WIDE,
                    true,
                    object_code,
                    destroyed_GIS,
                    damage_frame_start: 0,
                    new_weight: 1f,
                    hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S,
                    attack_stat_to_use: "p1_liftable_small",
                    default_loot_drop_string: "P1_BOX_S"
                );
                this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
                this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
                break;
            //OK
            case WHAT.P1_BOMB_BOX:
                // Same physical setup as a small wooden crate. The difference is
                // DESTROY_BEHAVIOR.P1_BOMB_BOX, whose destroy case schedules an explosion 0.125 s
                // after the break.
                this._SetLiftableNonSpecialGraphic(42);
                this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
                this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
                this._SetAttributes(
                    DESTROY_BEHAVIOR.P1_BOMB_BOX,
                    true,
                    object_code,
                    destroyed_GIS,
                    damage_frame_start: 0,
                    new_weight: 1f,
                    hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S,
                    attack_stat_to_use: "p1_liftable_small",
                    default_loot_drop_string: null //VERY IMPORTANT, do not drop any loot! all drops are based on gis alone.
                );
                this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
                this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
                break;
            //===============
            //OK
            case WHAT.P1_SPHERE_BOX_S:
			// P1_SCRAP_S and P1_SPHERE_BOX_S share the body but keep separate destroy behaviours
			// for their debris.
			case WHAT.P1_SCRAP_S:

				if (lift_type == WHAT.P1_SCRAP_S)
				{
					this._SetLiftableNonSpecialGraphic(23);
				}
				else if (lift_type == WHAT.P1_SPHERE_BOX_S)
				{
					this._SetLiftableNonSpecialGraphic(68);
				}
				    this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
				if (lift_type == WHAT.P1_SCRAP_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_SCRAP_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				else
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_SPHERE_BOX_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				    this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            //OK
            case WHAT.P1_WOOD_L:
				// For this type and the other breakable large P1 crates, damage_frame_start equals
				// the intact sprite index, so damage shows as frames 19 to 22 here.
				this._SetLiftableNonSpecialGraphic(19);
				    this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
                    this._SetAttributes(
                        DESTROY_BEHAVIOR.P1_WOOD_L, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 19,	     //Id
                        new_weight: 4f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L, 
                        attack_stat_to_use: "p1_liftable_large",
                        default_loot_drop_string: "P1_BOX_L"
                    );
				    this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            //OK
            case WHAT.P1_TALL_WOOD:
                this._SetLiftableNonSpecialGraphic(2);
                this._SetLiftableCollider(COLLIDER_PROFILE.TALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
                this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
                this._SetAttributes(
                    DESTROY_BEHAVIOR.P1_WOOD_L,
                    true,
                    object_code,
                    destroyed_GIS,
                    damage_frame_start: 2,
                    new_weight: 4f,
                    hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L,
                    attack_stat_to_use: "p1_liftable_large",
                    default_loot_drop_string: "P1_BOX_L"
                );
                this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
                this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
                break;
            //OK
            case WHAT.P1_WIDE_WOOD:
                this._SetLiftableNonSpecialGraphic(57);
                this._SetLiftableCollider(COLLIDER_PROFILE.WIDE_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
                this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
                this._SetAttributes(
                    DESTROY_BEHAVIOR.P1_WOOD_L,
                    true,
                    object_code,
                    destroyed_GIS,
                    damage_frame_start: 57,
                    new_weight: 4f,
                    hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L,
                    attack_stat_to_use: "p1_liftable_large",
                    default_loot_drop_string: "P1_BOX_L"
                );
                this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
                this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
                break;
            //OK
            case WHAT.P1_SCRAP_L:
                this._SetLiftableNonSpecialGraphic(24);
                this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
                this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
                this._SetAttributes(
                    DESTROY_BEHAVIOR.P1_SCRAP_L,
                    true,
                    object_code,
                    destroyed_GIS,
                    damage_frame_start: 24,
                    new_weight: 4f,
                    hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L,
                    attack_stat_to_use: "p1_liftable_large",
                    default_loot_drop_string: "P1_BOX_L"
                );
                this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
                this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
                break;
            //OK
            case WHAT.P1_FAKE_WOOD:
			// These six small types are indestructible, sink, drop no loot and have no destroy
			// effects. P1_FAKE_WOOD uses sprite 17, the same as P1_WOOD_S, but cannot be
			// destroyed.
			case WHAT.P1_METAL_S:
			case WHAT.P1_METAL_S_BLUE:
			case WHAT.P1_BATTERY:
			case WHAT.P1_RUST_BATTERY_GUD:
			case WHAT.P1_RUST_BATTERY_BAD:

				if (lift_type == WHAT.P1_METAL_S)
				{
					this._SetLiftableNonSpecialGraphic(16);
				}
				else if (lift_type == WHAT.P1_METAL_S_BLUE)
				{
					this._SetLiftableNonSpecialGraphic(56);
				}
				else if (lift_type == WHAT.P1_FAKE_WOOD)
				{
					this._SetLiftableNonSpecialGraphic(17);
				}
				else //any of the other spin ones
				{
					this._SetLiftableNonSpecialGraphic(67);
				}
				    this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
                    this._SetAttributes(
                        DESTROY_BEHAVIOR.NOTHING, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 0,			//Id
                        new_weight: 1f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S, 
                        attack_stat_to_use: "p1_liftable_small",
                        default_loot_drop_string: null //NO LOOT
                    );
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				// The Animator that the graphic step switched off is turned back on only for
				// P1_BATTERY, with GL.anim set to 4; the rusted variants keep the static sprite.
				if (lift_type == WHAT.P1_BATTERY)
				{
					//just activate the animator!
					this._anim.enabled = true;
					this._anim.SetInteger(GL.anim, 4);
				}

                if (lift_type == WHAT.P1_RUST_BATTERY_GUD)
                {
                    // _what now reports P1_BATTERY, while the Animator stays off because the check
                    // above used the original lift_type.
                    this._what = WHAT.P1_BATTERY;
                }
				break;
            // The FLINT profile gives the flint 10 hp with a BOMB-only immunity string; it sinks
            // and runs its own special behaviour.
            case WHAT.P1_FLINT:
                this._SetLiftableNonSpecialGraphic(48);
                this._SetLiftableCollider(COLLIDER_PROFILE.P1_FLINT, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.FLINT);
				this._SetAttributes(
					DESTROY_BEHAVIOR.P1_FLINT,
					true,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK,
					attack_stat_to_use: "p1_liftable_small",
					default_loot_drop_string: null
				);
				this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.P1_FLINT);
				break;
            //OK
            case WHAT.P1_METAL_L:
			case WHAT.P1_METAL_L_BLUE:
					if (lift_type == WHAT.P1_METAL_L)
					{
						this._SetLiftableNonSpecialGraphic(18);
					}
					else  //METAL_L_BLUE
						{
						this._SetLiftableNonSpecialGraphic(55);
					}
					lift_type = WHAT.P1_METAL_L;
					this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
					    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
					// Large metal boxes use INVINCIBLE_BIG, so max_hp is 0 and they cannot be
					// destroyed.
					this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
                        this._SetAttributes(
                            DESTROY_BEHAVIOR.NOTHING, 
                            true, 
                            object_code, 
                            destroyed_GIS, 
                            damage_frame_start: 0,			 //Id
                            new_weight: 4f,
                            hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L, 
                            attack_stat_to_use: "p1_liftable_large",
                            default_loot_drop_string: null //NO LOOT
                    );
					    this._SetBuoyancy(BUOYANCY.SINK_METAL);
					this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
					break;
            //OK
            case WHAT.P1_TALL_METAL:
			case WHAT.P1_TALL_METAL_B:
					if (lift_type == WHAT.P1_TALL_METAL)
					{
						this._SetLiftableNonSpecialGraphic(62);
					}
					else  //TALL_METAL_B
						{
						this._SetLiftableNonSpecialGraphic(65);
					}
					this._SetLiftableCollider(COLLIDER_PROFILE.TALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
					    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
					this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
                        this._SetAttributes(
                            DESTROY_BEHAVIOR.NOTHING, 
                            true, 
                            object_code, 
                            destroyed_GIS, 
                            damage_frame_start: 0,			 //Id
                            new_weight: 4f,
                            hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L, 
                            attack_stat_to_use: "p1_liftable_large",
                            default_loot_drop_string: null //NO LOOT
                    );
					    this._SetBuoyancy(BUOYANCY.SINK_METAL);
					this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            //OK
            case WHAT.P1_WIDE_METAL:
			case WHAT.P1_WIDE_METAL_B:
					if (lift_type == WHAT.P1_WIDE_METAL)
					{
						this._SetLiftableNonSpecialGraphic(61);
					}
					else  //WIDE_METAL_B
						{
						this._SetLiftableNonSpecialGraphic(66);
					}
					this._SetLiftableCollider(COLLIDER_PROFILE.WIDE_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
					    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
					this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
                        this._SetAttributes(
                            DESTROY_BEHAVIOR.NOTHING, 
                            true, 
                            object_code, 
                            destroyed_GIS, 
                            damage_frame_start: 0,			 //Id
                            new_weight: 4f,
                            hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L, 
                            attack_stat_to_use: "p1_liftable_large",
                            default_loot_drop_string: null //NO LOOT
                    );
					    this._SetBuoyancy(BUOYANCY.SINK_METAL);
					this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            #endregion

            #region P1 POTS
            //OK NEW SPLIT
            case WHAT.P1_ANURI_CERAMIC_POT_S:
			case WHAT.P1_OLD_WOOD_POT_S:
			case WHAT.P1_ATAI_CERAMIC_POT_S:
			case WHAT.P1_BANDIT_POT_S:
			case WHAT.P1_TOWER_POT_S:
			case WHAT.P1_SPHERE_POT_S:

				// Six small pots: one if chain picks the sprite and a second picks the destroy
				// behaviour. Adding a pot means editing both chains as well as the case labels.
				if (lift_type == WHAT.P1_ATAI_CERAMIC_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(40);
				}
				else if (lift_type == WHAT.P1_ANURI_CERAMIC_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(37);
				}
				else if (lift_type == WHAT.P1_TOWER_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(53);
				}
				else if (lift_type == WHAT.P1_BANDIT_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(47);
				}
				else if (lift_type == WHAT.P1_SPHERE_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(69);
				}
				else if (lift_type == WHAT.P1_OLD_WOOD_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(0);
				}
                this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
                this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
                this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
				if (lift_type == WHAT.P1_ATAI_CERAMIC_POT_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_ATAI_CERAMIC_POT_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,			 //Id
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				else if (lift_type == WHAT.P1_ANURI_CERAMIC_POT_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,			 //Id
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				else if (lift_type == WHAT.P1_TOWER_POT_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_TOWER_POT_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,			 //Id
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				else if (lift_type == WHAT.P1_BANDIT_POT_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_BANDIT_POT_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,			 //Id
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				else if (lift_type == WHAT.P1_SPHERE_POT_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_SPHERE_POT_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,			 //Id
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				else if (lift_type == WHAT.P1_OLD_WOOD_POT_S)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_OLD_WOOD_POT_S,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 0,			 //Id
						new_weight: 1f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
						attack_stat_to_use: "p1_liftable_small",
						default_loot_drop_string: "P1_BOX_S"
					);
				}
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            //OK
            case WHAT.P1_TOWER_CRYSTAL:
				this._SetLiftableNonSpecialGraphic(0);
				    this._SetLiftableCollider(COLLIDER_PROFILE.TOWER_CRYSTAL, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
				    this._SetAttributes(
					    DESTROY_BEHAVIOR.P1_TOWER_CRYSTAL,
					    true,
					    object_code,
					    destroyed_GIS,
					    damage_frame_start: 0,			 //Id
					    new_weight: 1f,
					    hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S,
					    attack_stat_to_use: "p1_liftable_small",
					    default_loot_drop_string: null
				    );
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
                //OVERRIDE ANIMATION TO ANIMATE IT
                //THIS _SHOULDNT_ conflict with the thing that does it now since we don't
                //Have repeating damage and thus never get recalled...
                this._anim.enabled = true;
                // Re-enables the Animator that the graphic step turned off. The always-bright
                // material replaces the adaptive one chosen there, unless override_sprite_material
                // replaces it again after the switch.
                this._anim.SetInteger(GL.anim, 3);
                this._sprite.material = PT2.light_eng.always_bright_group; //Make objects bright
				break;
            //OK
            case WHAT.P1_ANURI_CERAMIC_POT_L:
			// Four large pots share the MID_SQUARE collider and BREAKABLE_MID (20 hp); each one's
			// damage frames start at its own sprite index.
			case WHAT.P1_OLD_WOOD_POT_L:
			case WHAT.P1_BANDIT_POT_L:
			case WHAT.P1_TOWER_POT_L:
				if (lift_type == WHAT.P1_BANDIT_POT_L)
				{
					this._SetLiftableNonSpecialGraphic(43);
				}
				else if (lift_type == WHAT.P1_TOWER_POT_L)
				{
					this._SetLiftableNonSpecialGraphic(49);
				}
				else if (lift_type == WHAT.P1_ANURI_CERAMIC_POT_L)
				{
					this._SetLiftableNonSpecialGraphic(32);
				}
				else if (lift_type == WHAT.P1_OLD_WOOD_POT_L)
				{
					this._SetLiftableNonSpecialGraphic(8);
				}
				this._SetLiftableCollider(COLLIDER_PROFILE.MID_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_MID);
				if (lift_type == WHAT.P1_BANDIT_POT_L)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_BANDIT_POT_L,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 43,			 //Id
						new_weight: 4f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L,
						attack_stat_to_use: "p1_liftable_large",
						default_loot_drop_string: "P1_BOX_L"
					);
				}
				else if (lift_type == WHAT.P1_TOWER_POT_L)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_TOWER_POT_L,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 49,			 //Id
						new_weight: 4f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L,
						attack_stat_to_use: "p1_liftable_large",
						default_loot_drop_string: "P1_BOX_L"
					);
				}
				else if (lift_type == WHAT.P1_ANURI_CERAMIC_POT_L)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_L,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 32,			 //Id
						new_weight: 4f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L,
						attack_stat_to_use: "p1_liftable_large",
						default_loot_drop_string: "P1_BOX_L"
					);
				}
				else if (lift_type == WHAT.P1_OLD_WOOD_POT_L)
				{
					this._SetAttributes(
						DESTROY_BEHAVIOR.P1_OLD_WOOD_POT_L,
						true,
						object_code,
						destroyed_GIS,
						damage_frame_start: 8,			 //Id
						new_weight: 4f,
						hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L,
						attack_stat_to_use: "p1_liftable_large",
						default_loot_drop_string: "P1_BOX_L"
					);
				}
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            #endregion

            #region P2 POTS
            // Indestructible metal pots with no destroy effects and no loot.
            case WHAT.P1_ANURI_METAL_POT_S:
			case WHAT.P1_ATAI_METAL_POT_S:

				if (lift_type == WHAT.P1_ATAI_METAL_POT_S)
				{
					this._SetLiftableNonSpecialGraphic(41);
				}
				else //POT_S
					{
					this._SetLiftableNonSpecialGraphic(38);
				}
				    this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
                    this._SetAttributes(
                        DESTROY_BEHAVIOR.NOTHING, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 0,			 //Id
                        new_weight: 1f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_H, 
                        attack_stat_to_use: "p1_liftable_small",
                        default_loot_drop_string: null //NO LOOT
                    );
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            case WHAT.P1_ANURI_METAL_POT_L:
				this._SetLiftableNonSpecialGraphic(36);
				    this._SetLiftableCollider(COLLIDER_PROFILE.MID_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
                    this._SetAttributes(
                        DESTROY_BEHAVIOR.NOTHING, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 0,			 //Id
                        new_weight: 4f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S, 
                        attack_stat_to_use: "p1_liftable_large",
                        default_loot_drop_string: null
                    );
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			// Small boulders have mass 20 and poise 20 and carry the boulder immunity string, so
			// ordinary hits barely move them and deal no damage.
			case WHAT.P1_BOULDER_S_BLUE:
			case WHAT.P1_BOULDER_S_BROWN:

				if (lift_type == WHAT.P1_BOULDER_S_BLUE)
				{
					this._SetLiftableNonSpecialGraphic(28);
				}
				else //BOULDER_S_BROWN
					{
					this._SetLiftableNonSpecialGraphic(30);
				}
				    this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BOULDER, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BOULDER);
                    this._SetAttributes(
                        (lift_type == WHAT.P1_BOULDER_S_BLUE) ? DESTROY_BEHAVIOR.P1_BOULDER_S_BLUE : DESTROY_BEHAVIOR.P1_BOULDER_S_BROWN, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 0,			 //Id
                        new_weight: 4f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK, 
                        attack_stat_to_use: "p1_liftable_large", //SHOULD BE BIG
                        default_loot_drop_string: "P1_BOULDER_S" //If more than this drops it's ageregious lol
                    );
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			case WHAT.P1_BOULDER_L_BLUE:
			case WHAT.P1_BOULDER_L_BROWN:
				if (lift_type == WHAT.P1_BOULDER_L_BLUE)
				{
					this._SetLiftableNonSpecialGraphic(29);
				}
				else //BOULDER_L_BROWN
				{
					this._SetLiftableNonSpecialGraphic(31);
				}
				    this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				    this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BOULDER, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BOULDER);
                    this._SetAttributes(
                        (lift_type == WHAT.P1_BOULDER_L_BLUE) ? DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE : DESTROY_BEHAVIOR.P1_BOULDER_L_BROWN, 
                        true, 
                        object_code, 
                        destroyed_GIS, 
                        damage_frame_start: 0,			 //Id
                        new_weight: 6f,
                        hurtbox_material: Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK, 
                        attack_stat_to_use: "p1_liftable_large",   //SHOULD BE BIG
                        default_loot_drop_string: "P1_BOULDER_L" //If more than this drops it's ageregious lol
                    );
				    this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
            #endregion 

            // The lab puzzler starts kinematic and breaks in one hit (1 hp). Its destruction is
            // not counted in BOXES_BROKEN because its case clears play_deflect.
            case WHAT.P1_LAB_PUZZLER:
				//Special for puzzle/box pushers.
				//X AXIS
				this._SetLiftableNonSpecialGraphic(70);
				this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, true); //Always starts as kinematic
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
				this._SetAttributes(
					DESTROY_BEHAVIOR.P1_LAB_PUZZLER,
					true,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.CLOUD,
					attack_stat_to_use: "p1_liftable_small",
					default_loot_drop_string: null
				);
				this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;

			//========
			//OK
			//#############################################################################################
            //P2
            #region P2
            case WHAT.P2_WOOD_S:
				// P2 boxes use BOX_REGULAR, free rotation and no OWP bounce.
				this._SetLiftableNonSpecialGraphic(1);
				this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_SMALL);
				this._SetAttributes(
					DESTROY_BEHAVIOR.WOODEN_BOX_S,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,			 //Id
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S,
					attack_stat_to_use: "p1_liftable_small",
					default_loot_drop_string: "P2_BOX_KEEPER_S",
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			case WHAT.P2_WOOD_L:
				this._SetLiftableNonSpecialGraphic(2);
				this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
				this._SetAttributes(
					DESTROY_BEHAVIOR.WOODEN_BOX_L,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 2,
					new_weight: 4f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L,
					attack_stat_to_use: "p1_liftable_large",
					default_loot_drop_string: "P2_BOX_KEEPER_L",
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			case WHAT.P2_METAL_S:
				this._SetLiftableNonSpecialGraphic(0);
				this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
				this._SetAttributes(
					DESTROY_BEHAVIOR.METAL_BOX_S,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,					//Workaround: No frame_start because only the top frame of respawning box matters...
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S,
					attack_stat_to_use: "p1_liftable_small",
					default_loot_drop_string: null, //No loot
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			case WHAT.P2_METAL_L:
				this._SetLiftableNonSpecialGraphic(6);
				this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
				this._SetAttributes(
					DESTROY_BEHAVIOR.METAL_BOX_L, 
					false, 
					object_code, 
					destroyed_GIS, 
					damage_frame_start: 0,			//Workaround: No frame_start because only the top frame of respawning box matters...
					new_weight: 4f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L,
					attack_stat_to_use: "p1_liftable_large",
					default_loot_drop_string: null, //No loot
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			case WHAT.P2_MIRROR_L:
				this._SetLiftableNonSpecialGraphic(15);
				this._SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.REFLECTIVE_BIG_BOX);
				this._SetAttributes(
					DESTROY_BEHAVIOR.METAL_BOX_L,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,			//Workaround: No frame_start because only the top frame of respawning box matters...
					new_weight: 4f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S,
					attack_stat_to_use: "p1_liftable_large",
					default_loot_drop_string: null, //No loot
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.SINK_METAL);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			#endregion

			#region FAIRY
			// The dandy types skip the graphic step and have no attack stats, so their collisions
			// only notify special_logic. The attached one is kinematic with gravity scale 0.
			case WHAT.P2_DANDY_ATTACHED:
				//Special for puzzle/box pushers.
				//X AXIS
				this._SetLiftableCollider(COLLIDER_PROFILE.BIG_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG_PUFF_SUSPEND, true); //Always starts as kinematic
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
				this._SetAttributes(
					DESTROY_BEHAVIOR.NOTHING,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.CLOUD,
					attack_stat_to_use: null,
					default_loot_drop_string: "P2_BOX_FAE_L"
                    #region ANALYTICS
                    ,
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.DANDY_ATTACHED);
				break;
			case WHAT.P2_DANDY_FREE:
				//Special for puzzle/box pushers.
				//X AXIS
				this._SetLiftableCollider(COLLIDER_PROFILE.BIG_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG_PUFF, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
				this._SetAttributes(
					DESTROY_BEHAVIOR.NOTHING,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.CLOUD,
					attack_stat_to_use: null,
					default_loot_drop_string: "P2_BOX_FAE_L"
                    #region ANALYTICS
                    ,
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
				);
				this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.DANDY_FREE);
				break;
			#endregion

			#region FOREST
			// The walnut bucket skips the graphic step, is indestructible and runs the WALNUT
			// special behaviour.
			case WHAT.P2_WALNUT_BUCKET:
				this._SetLiftableCollider(COLLIDER_PROFILE.WALNUT_BUCKET, PHYSICS_MATERIAL.BOX_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
				this._SetAttributes(
					DESTROY_BEHAVIOR.WOODEN_BOX_S,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S,
					attack_stat_to_use: "p1_liftable_small",
					default_loot_drop_string: "P2_BOX_FAE_S",
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.FLOAT_WOOD);
				this.special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.WALNUT);
				break;
			#endregion

			#region TEST
			case WHAT.TEST_PING_PONG:
				this._SetLiftableNonSpecialGraphic(7); //not renderable anymore
				this._SetLiftableCollider(COLLIDER_PROFILE.SMALL_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);

                _SetAttributes(
					DESTROY_BEHAVIOR.WOODEN_BOX_L,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 1f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_H,
					attack_stat_to_use: "p1_liftable_small",
					default_loot_drop_string: null,
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				_SetBuoyancy(BUOYANCY.SINK_METAL);
				special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			case WHAT.TEST_BIG_SPHERE:
				this._SetLiftableNonSpecialGraphic(10);
				this._SetLiftableCollider(COLLIDER_PROFILE.BIG_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
				this._SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG, false);
				this._SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
				this._SetAttributes(
					DESTROY_BEHAVIOR.WOODEN_BOX_S,
					false,
					object_code,
					destroyed_GIS,
					damage_frame_start: 0,
					new_weight: 4f,
					hurtbox_material: Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S,
					attack_stat_to_use: "p1_liftable_large",
					default_loot_drop_string: null,
                    #region ANALYTICS
                    num_artificial_bounces: 0 //Since gimmick box (#Collide)
                    #endregion
                );
				this._SetBuoyancy(BUOYANCY.SINK_METAL);
				special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
				break;
			#endregion
			//#############################################################################################


			default:
				// Reached only for WHAT.NONE, since every other member has a case. _what and the
				// sorting order set before the switch stay changed when this throws.
				throw new Exception("Requested Liftable Type is not implemented! Culprit: " + lift_type.ToString());
		}

		//Override Sprite-material usage after configuration of immutable material properties (e.g. buoyancy)
		if(override_sprite_material) {
			// Applied after the switch, so it wins over any material set in the cases, including
			// the crystal's always-bright one.
			_sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
        }

		// custom_hp 0 keeps the profile's hp. Any other value replaces hp but not max_hp and
		// refreshes the sprite: custom_hp 10 on a 26-hp P1_WOOD_L gives 1 - 10/26 ≈ 0.62, offset
		// 2, frame 21.
		if(custom_hp != 0) {
			this.hp = custom_hp;
			this._UpdateSpriteImageFromDamage();
        }
	}
}
