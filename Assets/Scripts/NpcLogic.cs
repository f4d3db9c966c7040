/*
 * Drives a 2D non-player character in Unity. InitializeNpc parses a profile, a speech string and a
 * comma-separated behavior string, then chooses the collider shape, the animation set and the
 * starting state. Each FixedUpdate advances _wait_time and calls whichever _STATE_ handler StateFn
 * points at. It then applies its own gravity and moves through Mover2, unless a director script
 * has taken control or the NPC floats. _GoToState is where StateFn is swapped, the timer reset and
 * velocity and animation set, and _PlayAnim turns a profile plus an animation name into an
 * Animator integer through ANIM_MAP. NpcInteract and MsgFromDialoguer pause the routine until
 * dialogue ends, while the SA_ methods and InformStringEvent let scripts and sprite events move,
 * animate or trigger effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class NpcLogic : MonoBehaviour, IScriptActionMoveable, IMessageInterface
{
	// World state references
	SpriteRenderer _sprite;
	Animator _anim;
	/// <summary>
	/// Cached from transform in Awake; it is public and is also what SA_GetTransform hands to
	/// scripts.
	/// </summary>
	public Transform _transform;
	/// <summary>
	/// Transform of the child sprite; the wobble event shakes only this child, so the root position
	/// and facing stay untouched.
	/// </summary>
	Transform _sprite_transform;
	/// <summary>
	/// Resized per profile in _HandleProfileGraphicAndSize; its width also sets the conversation
	/// distance in _GetGalePosToStandWhenConversing and is handed to the player's interact scanner.
	/// </summary>
	BoxCollider2D _bc;
	/// <summary>
	/// Performs all collision-aware movement; its collision_info.below flag is used as the ground
	/// test for gravity and for SA_Query.
	/// </summary>
	public Mover2 mover2;

	// Physics variables for gravity. npc's don't really use a rigidbody because doing so jitters the npc's when they stand in place
	const float _npc_gravity = -30f;
	/// <summary>
	/// Fall speed is clamped to this after gravity is added, so a falling NPC never descends faster
	/// than 14 units per second.
	/// </summary>
	const float _npc_terminal_vy = -14f;
	/// <summary>
	/// Units per second; FixedUpdate scales it by Time.deltaTime before Mover2.Move. x is set by
	/// state transitions or scripts, and y by gravity, jumps or scripts.
	/// </summary>
	Vector3 _velocity;

	// State machines
	System.Action StateFn;
	/// <summary>
	/// Values passed to _GoToState, which points StateFn at the matching handler; JUMPING has no
	/// handler of its own and reuses _STATE_Action.
	/// </summary>
	enum NPC_STATE { IDLE, WALK, TALKING, TALKING_IDLE, ACTION, JUMPING };

	// NPC behavior variables
	enum NPC_BEHAVIOR { STAND, PACING, JUMPING_IDLE, ACTION_IDLE, ACTION_TALK, ACTION_ONLY };
	/// <summary>
	/// Seconds spent in IDLE and ACTION before _STATE_Idle or _STATE_Action moves on;
	/// _HandleNpcBehavior resets both to 4 and may override them from the behavior string.
	/// </summary>
	float TIME_TO_SPEND_IDLING = 4f;
	float TIME_TO_SPEND_ACTION = 4f;
	NPC_BEHAVIOR _npc_behavior;
	/// <summary>
	/// Set for "!" and item profiles; it disables the animator and makes _PlayAnim, _FaceThePlayer
	/// and the state and gravity part of FixedUpdate do nothing.
	/// </summary>
	bool _is_inanimate_object;
	/// <summary>
	/// True while a director script drives this NPC via SA_SubmitToDirectorControl; FixedUpdate
	/// then skips its own gravity and Move call but still runs the state handler.
	/// </summary>
	bool _director_is_moving_npc;

	// Npc override animations
	bool _using_override_animations;
	/// <summary>
	/// Full ANIM_MAP keys, not suffixes, that replace the profile's idle, talk, walk and action
	/// clips; null leaves that slot on the profile's own clip.
	/// </summary>
	string _override_idle_anim;
	string _override_talk_anim;
	string _override_pace_anim;
	string _override_action_anim;

	/// <summary>
	/// Maps profile_animation keys to the integer written to the Animator's GL.anim parameter.
	/// Several keys share one value, so different names can show the same clip. Keys absent here
	/// make _PlayAnim fall back to the profile's _idle entry.
	/// </summary>
	static readonly Dictionary<string, int> ANIM_MAP = new Dictionary<string, int>() {
		// Boring style graphics - no props
		{ "invisible_idle", -1},
		{ "panselo_woman_idle", 0}, { "panselo_woman_walk", 1}, { "panselo_woman_talk", 2},
		{ "panselo_man_idle", 3}, { "panselo_man_walk", 4}, { "panselo_man_talk", 5},
		{ "tao_idle", 6}, { "tao_talk", 7}, { "cynthia_idle", 8}, { "cynthia_talk", 9}, { "cynthia_action", 10},
		{ "soldierf_idle", 11}, { "soldierf_talk", 12}, { "soldierf_walk", 13}, { "soldierf_action", 14},
		{ "kiter_idle", 15}, { "kiter_talk", 16}, { "kiter_action", 17},
		{ "dojo_boy_action", 18}, { "dojo_girl_action", 19},
		{ "dojo_boy_idle", 18}, { "dojo_girl_idle", 19},
		{ "grandma_idle", 20}, { "grandma_tea", 21}, { "grandma_shop", 22},
		{ "matri_idle", 23}, { "matri_stick_idle", 24}, { "matri_action", 490},
		{ "balo_idle", 25}, { "balo_talk", 25}, { "balo_action", 26},
		{ "rala_idle", 27}, { "rala_talk", 28},
		{ "snake_idle", 29}, { "snake_talk", 30},
		{ "panselo_teen_boy_idle", 31}, { "panselo_teen_boy_talk", 32}, { "panselo_teen_boy_walk", 33},
		{ "panselo_teen_girl_idle", 34}, { "panselo_teen_girl_talk", 35}, { "panselo_teen_girl_walk", 36},
		{ "moon_man_idle", 37}, { "moon_man_talk", 38}, { "moon_man_walk", 39},
		{ "moon_woman_idle", 40}, { "moon_woman_talk", 41}, { "moon_woman_walk", 42},
		{ "ferry_man_idle", 43}, { "ferry_man_talk", 44},
		{ "moon_shopkeep_idle", 45}, { "moon_shopkeep_talk", 46},
		{ "moon_camper_idle", 47}, { "moon_camper_talk", 48},
		{ "moon_elder_idle", 49}, { "moon_elder_action", 478},
		{ "moon_scholar_idle", 51}, { "moon_scholar_talk", 52},
		{ "cadell_idle", 53}, { "cadell_talk", 54}, { "cadell_action", 55},
		{ "nana_idle", 56}, { "nana_action", 57},
		{ "ruby_idle", 58}, { "ruby_talk", 59}, { "ruby_action", 480},
		{ "atai_girl_idle", 60}, { "atai_girl_talk", 61}, { "atai_girl_walk", 62},
		{ "soldierm_idle", 63}, { "soldierm_talk", 64}, { "soldierm_walk", 65},
		{ "ren_idle", 66}, { "ren_talk", 67}, { "kain_idle", 380},
		{ "atai_boy_idle", 68}, { "atai_boy_talk", 69}, { "atai_boy_walk", 70},
		{ "atai_teen_girl_idle", 71}, { "atai_teen_girl_talk", 72}, { "atai_teen_girl_walk", 73},
		{ "atai_teen_boy_idle", 74}, { "atai_teen_boy_talk", 75}, { "atai_teen_boy_walk", 76},
		{ "servantf_idle", 114}, { "servantf_talk", 77}, { "servantf_walk", 78},
		{ "stylist_idle", 79}, { "stylist_talk", 80}, { "stylist_action", 81},
		{ "atai_scholar_idle", 82}, { "atai_scholar_talk", 83}, { "atai_scholar_walk", 84},
		{ "lisa_idle", 85}, { "lisa_talk", 86}, { "lisa_walk", 87}, { "lisa_action", 92},
		{ "jogger_talk", 91}, { "jogger_idle", 90}, { "floret_idle", 95}, { "floret_talk", 96},
		{ "floret_action", 97}, { "floret_angry", 98}, { "gilroy_idle", 99}, { "gilroy_talk", 100},
		{ "gilroy_action", 101}, { "dancer_idle", 102}, { "dancer_talk", 103},
		{ "dancer_action", 104}, { "juggler_action", 105},
		{ "atai_soldierf_idle", 106}, { "atai_soldierf_talk", 107}, { "atai_soldierf_walk", 108},
		{ "atai_soldierf_action", 290},
		{ "atai_soldierm_idle", 109}, { "atai_soldierm_talk", 110}, { "atai_soldierm_walk", 111},
		{ "atai_soldierm_action", 291}, { "atai_soldierm_sleep", 465},
		{ "archer_idle", 112}, { "archer_talk", 113},
		{ "atai_woman_idle", 115}, { "atai_woman_talk", 116}, { "atai_woman_walk", 117},
		{ "atai_man_idle", 118}, { "atai_man_talk", 119}, { "atai_man_walk", 120},
		{ "atai_grandma_idle", 121}, { "atai_grandma_talk", 122},
		{ "atai_grandpa_idle", 123}, { "atai_grandpa_talk", 124},
		{ "atai_barkeep_idle", 125}, { "atai_barkeep_talk", 126},
		{ "atai_doki_idle", 127}, { "atai_doki_talk", 128},
		{ "meat_vendor_idle", 129}, { "meat_vendor_talk", 130},
		{ "veg_vendor_idle", 131}, { "veg_vendor_talk", 132},
		{ "servantm_idle", 133}, { "servantm_talk", 134}, { "servantm_action", 135},
		{ "atai_gen_vendor_idle", 136}, { "atai_gen_vendor_talk", 137},
		{ "atai_sheriff_idle", 138}, { "atai_mercenary_idle", 139},
		{ "atai_drinker_idle", 140}, { "intercom_idle", 141},
		{ "thomas_idle", 142}, { "thomas_talk", 143}, { "thomas_walk", 144},
		{ "thomas_action", 145}, { "thomas_idea", 146},
		{ "robot_idle", 147}, { "robot_talk", 148}, { "robot_walk", 149},
		{ "orphan_purple_idle", 150}, { "orphan_purple_talk", 151},
		{ "orphan_blue_idle", 152}, { "orphan_blue_talk", 153},
		{ "orphan_red_idle", 154}, { "orphan_red_talk", 155},
		{ "orphan_red_walk", 156}, { "orphan_red_action", 157},
		{ "alex_idle", 158}, { "alex_talk", 159}, { "alex_walk", 160},
		{ "alex_slingshot", 283},
		{ "amanda_idle", 161}, { "amanda_talk", 162}, { "amanda_walk", 163},
		{ "ellis_idle", 164}, { "ellis_talk", 165}, { "ellis_walk", 166},
		{ "seth_idle", 167}, { "seth_talk", 168}, { "seth_walk", 169},
		{ "nairi_idle", 170}, { "nairi_talk", 171}, { "nairi_action", 172},
		{ "ernest_idle", 174}, { "ernest_talk", 175},
		{ "lita_idle", 176}, { "lita_talk", 177}, { "lita_walk", 178},
		{ "ella_idle", 179}, { "ella_talk", 180}, { "ella_walk", 181}, { "ella_action", 182},
		{ "ella_riding_walk", 419}, { "ella_riding_idle", 474},
		{ "lisa2_idle", 184},
		{ "felix_idle", 185}, { "felix_talk", 186}, { "felix_walk", 187},
		{ "shelby_idle", 188}, { "shelby_talk", 189}, { "shelby_walk", 190},
		{ "dog_idle", 191}, { "dog_talk", 192}, { "dog_action", 193},
		{ "atai_cook_idle", 194}, { "atai_cook_action", 479}, { "crazy_hair_idle", 195},
		{ "atai_fisher_idle", 196}, { "laundry_lady_idle", 197},
		{ "atai_gunner_idle", 198}, { "atai_drinkerB_idle", 199}, { "atai_drinkerC_idle", 200},
		{ "atai_mayor_idle", 201}, { "atai_mayor_talk", 202},
		{ "atai_mayor_play", 203}, { "atai_mayor_angry", 204},
		{ "kazu_idle", 205}, { "mika_idle", 206},
		{ "hachi_idle", 207}, { "hachi_talk", 208}, { "machi_idle", 209}, { "machi_talk", 210},
		{ "hachiko_idle", 211}, { "hachiko_walk", 212}, { "machigo_idle", 213},
		{ "bandit_prince_idle", 214}, { "bandit_prince_talk", 215}, { "bandit_prince_action", 216},
		{ "bandit_prince_sleep_idle", 489},
		{ "daea_soldierf_idle", 217}, { "daea_soldierf_talk", 218}, { "daea_soldierf_walk", 219},
		{ "daea_soldierm_idle", 220}, { "daea_soldierm_talk", 221}, { "daea_soldierm_walk", 222},
		{ "daea_woman_idle", 223}, { "daea_woman_talk", 224}, { "daea_woman_walk", 225},
		{ "eater_A_idle", 226}, { "eater_B_idle", 227}, { "eater_C_idle",  228}, { "eater_D_idle", 229}, { "eater_E_idle", 230},
		{ "drinker_idle", 231},
		{ "studentA_idle", 232}, { "studentB_idle", 233}, { "studentC_idle", 234}, { "studentD_idle", 235},
		{ "lazer_idle", 236},
		{ "daea_chef_idle", 237}, { "daea_chef_talk", 238},
		{ "daea_bartender_idle", 239},
		{ "blacksmith_idle", 240}, { "blacksmith2_action", 485},
		{ "birdfeeder_idle", 241},
		{ "daea_teen_girl_idle", 242}, { "daea_teen_girl_talk", 243}, { "daea_teen_girl_walk", 244},
		{ "daea_teen_boy_idle", 245}, { "daea_teen_boy_talk", 246}, { "daea_teen_boy_walk", 247},
		{ "daea_boy_idle", 248}, { "daea_boy_talk", 249}, { "daea_boy_walk", 250},
		{ "daea_girl_idle", 251}, { "daea_girl_talk", 252}, { "daea_girl_walk", 253},
		{ "daea_grocer_idle", 254}, { "daea_grocer_talk", 255}, { "daea_jester_idle", 256},
		{ "daea_librarianm_idle", 257}, { "daea_librarianm_talk", 258},
		{ "daea_librarianf_idle", 259}, { "daea_librarianf_talk", 260},
		{ "daea_rich_man_idle", 261}, { "daea_rich_man_talk", 262},
		{ "daea_rich_woman_idle", 263}, { "daea_rich_woman_talk", 264}, { "daea_rich_woman_walk", 265},
		{ "pianist_idle", 266}, { "pianist_talk", 267}, { "painter_idle", 268},
		{ "tailor_talk", 269}, { "tailor_idle", 270},
		{ "waitress_idle", 271}, { "waitress_talk", 272}, { "waitress_walk", 273},
		{ "waiter_idle", 274}, { "waiter_talk", 275}, { "waiter_action", 276},
		{ "grandma_rocker_idle", 277}, { "digger_idle", 278}, { "waterer_idle", 279}, { "adar_idle", 280},
		{ "ruth_idle", 281}, { "ruth_action", 282},
		{ "green_robot_idle", 284}, { "green_robot_talk", 285}, { "green_robot_walk", 286},
		{ "green_robot_clap", 287}, { "green_robot_wake", 288},
		{ "green_robot_sleep", 462},
		{ "grandpa_idle", 289}, { "mia_idle", 292}, { "mia_walk", 293},
		{ "john_idle", 294}, { "john_talk", 295}, { "jane_idle", 296}, { "jane_talk", 297},
		{ "ren_sleeping", 298}, { "shelby_sleeping", 299}, { "ella_sleeping", 300},
		{ "amanda_sleeping", 301}, { "lita_sleeping", 302}, { "seth_sleeping", 303},
		{ "ellis_sleeping", 304}, { "felix_sleeping", 305}, { "ernest_sleeping", 306},
		{ "rhodosm_idle", 307}, { "rhodosf_idle", 308},
		{ "orphan_orange_idle", 309}, { "orphan_green_idle", 310}, { "orphan_yellow_idle", 311},
		{ "delinquent_idle", 312}, { "delinquent2_idle", 464},
		{ "banditm_action", 313}, { "banditf_action", 314},
		{ "chancellor_idle", 315}, { "chancellor_talk", 316},
		{ "lihu_idle", 317}, { "bandit_man_idle", 318}, { "bandit_teen_girl_idle", 319 },
		{ "bandit_woman_idle", 320}, { "bandit_teen_boy_idle", 321}, { "boar_boy_idle", 322},
		{ "rust_head_idle", 323}, { "rust_head_talk", 324}, { "rust_torso_idle", 325}, { "rust_torso_talk", 326},
		{ "lifeguard_idle", 327},
		{ "fortuner_idle", 328}, { "fortuner_action", 329},
		{ "geo_desk_idle", 330}, { "geo_desk_talk", 331},
		{ "geo_head_idle", 332}, { "geo_head_talk", 333}, { "geo_head_walk", 334},
		{ "geo_head_action", 463},
		{ "billy_idle", 335}, { "billy_talk", 336}, { "billy_walk", 337}, { "billy_action", 338},
		{ "frogmanni_sad_idle", 339}, { "frogmanni_happy_idle", 340},
		{ "aella_idle", 341}, { "aella_action", 342},
		{ "cosette_mayor_idle", 343}, { "robot_digging_idle", 344}, { "robot_raker_idle", 345}, { "robot_sorter_idle", 346},
		{ "daea_dojo_master_idle", 347},
		{ "leo_idle", 348}, { "leo_talk", 349}, { "leo_walk", 350}, { "leo_action", 472},
		{ "max_idle", 351}, { "max_talk", 352}, { "max_walk", 353},
		{ "chef_season_idle", 356}, { "chef_cut_idle", 357}, { "erik_idle", 358},
		{ "troll_sit_idle", 359}, { "troll_stand_idle", 360}, { "troll_kid_idle", 361},
		{ "red_harpy_idle", 362}, { "red_harpy_talk", 363},
		{ "blue_harpy_idle", 364}, { "blue_harpy_talk", 365}, { "blue_harpy_action", 366},
		{ "purple_harpy_idle", 367}, { "purple_harpy_talk", 368}, { "purple_harpy_walk", 369},
		{ "green_harpy_idle", 370}, { "green_harpy_talk", 371}, { "harpy_master_idle", 372},
		{ "audrey_idle", 373}, { "audrey_walk", 374}, { "stellanite_idle", 375}, { "stellanite_walk", 376},
		{ "bart_idle", 377}, { "bart_talk", 378}, { "bart_walk", 379},
		{ "miranda_idle", 381}, { "miranda_walk", 382},
		{ "fran_idle", 383}, { "fran_talk", 384}, { "fran_walk", 385}, { "fran_action", 386},
		{ "lan_idle", 387}, { "lan_talk", 388}, { "lan_walk", 389},
		{ "van_idle", 400}, { "van_talk", 401}, { "van_walk", 402},
		{ "arch_idle", 403}, { "archer_man_idle", 404}, { "archer_man_talk", 405},
		{ "receptionist_idle", 406}, { "receptionist_talk", 407},
		{ "masked_idle", 408},
		{ "peace_man_idle", 409}, { "peace_man_talk", 410}, { "peace_man_walk", 411},
		{ "peace_woman_idle", 412}, { "peace_woman_talk", 413}, { "peace_woman_walk", 414},
		{ "scientist_man_idle", 415}, { "scientist_man_talk", 416},
		{ "scientist_woman_idle", 417}, { "scientist_woman_talk", 418},
		// moon_elder_idle, set above
		{ "moon_dojo_girl_idle", 420}, { "moon_dojo_girl_action", 421},
		{ "accordion_idle", 422}, { "accordion_action", 423},
		{ "drum_idle", 425}, { "drum_action", 426},
		{ "horn_idle", 427}, { "horn_action", 428},
		{ "maracas_idle", 429}, { "maracas_action", 430},
		{ "blue_merc_idle", 431}, { "blue_merc_walk", 432},
		{ "noodle_idle", 433},
		{ "sleeper_girl_idle", 434}, { "sleeper_boy_idle", 435},
		{ "stellar_bot_idle", 436}, { "stellar_bot_talk", 437}, { "stellar_bot_walk", 438},
		{ "daea_man_idle", 439}, { "daea_man_talk", 440}, { "daea_man_walk", 441},
		{ "panselo_boy_idle", 442}, { "panselo_boy_talk", 443}, { "panselo_boy_walk", 444},
		{ "panselo_girl_idle", 445}, { "panselo_girl_talk", 446}, { "panselo_girl_walk", 447},
		{ "last_soldierm_idle", 448}, { "last_soldierf_idle", 449},
		{ "wallace_idle", 450}, { "sylph_idle", 451},
		{ "sitting_vendor_idle", 452}, { "sitting_vendor_talk", 453},
		{ "kain_walk", 454}, { "stell_boy_idle", 455}, { "stell_girl_idle", 456},
		{ "coby_idle", 457}, { "birdy_idle", 458},
		{ "lisa_stare", 459},
		{ "seth_action", 460}, { "ellis_action", 461},
		{ "travelerm_idle", 466}, { "travelerm_talk", 467}, { "travelerm_walk", 468},
		{ "travelerf_idle", 469}, { "travelerf_talk", 470}, { "travelerf_walk", 471},
		{ "narf_idle", 473},
		{ "ernest_action", 475},
		{ "shelby_riding_idle", 476},
		{ "pianist_action", 477},
		{ "planto_action", 481}, { "planto_idle", 482},
		{ "alco_idle", 483}, { "alco_talk", 484},
		{ "ancient_bot_idle", 486}, { "ancient_bot_talk", 487}, { "ancient_bot_walk", 488},
		{ "mermaid_idle", 491}, { "judith_idle", 492},
	}; // End dictionary

	// Speech-click related variables
	bool _using_speech;
	/// <summary>
	/// When _using_speech is true, this holds comma-separated ids for DB.GetLine with any pattern
	/// prefix already stripped; otherwise it holds the instruction string handed to
	/// PT2.GIS_ProcessInstructions.
	/// </summary>
	string _speech_ids_string;
	/// <summary>
	/// For the loop and line patterns this is the next id to speak; for ranm it is the last id
	/// spoken. _speech_pattern is 0 loop, 1 line, 2 rand, 3 ranm.
	/// </summary>
	int _speech_id_index;
	int _speech_pattern;

	// Behavior vars
	string _behavior_string;
	/// <summary>
	/// Indexes the comma-separated x positions in _behavior_string; _travel_goal_x is the current
	/// parsed target, and _dx_to_goal is last tick's distance to it, used to detect overshoot.
	/// </summary>
	int _travel_index;
	float _travel_goal_x;
	float _dx_to_goal;
	/// <summary>
	/// Read by _FaceThePlayer and _GetGalePosToStandWhenConversing. 1 and 2 fix the NPC's facing
	/// and put the player on its left or right, and 8 and 9 turn the player instead. 0 and any
	/// other value make the NPC face toward the player. Only 0, 1 and 2 move the player to a new
	/// spot.
	/// </summary>
	public int spacing;
	float _extra_space_buffer;
	/// <summary>
	/// Seconds the NPC stays uninteractable after a talk, with 0 meaning no pause;
	/// _remove_on_interaction instead leaves it uninteractable after the first talk.
	/// </summary>
	float _timeout;
	bool _remove_on_interaction;
	string _profile;
	/// <summary>
	/// Keeps the talk animation playing in TALKING_IDLE between lines instead of switching to idle.
	/// </summary>
	bool _long_talker;

	// Script-actor movement vars
	float _wait_time;
	/// <summary>
	/// Horizontal walking speed; the jumping behavior reuses it as the upward jump speed.
	/// </summary>
	float _spd_vx;
	/// <summary>
	/// Set by NpcInteract so pacing waits for dialogue to end, and so the next WALK resumes the
	/// same goal instead of advancing _travel_index.
	/// </summary>
	bool _routine_interrupted;

	// Npc voice
	public string voice_class;
	public float voice_pitch;

	/// <summary>
	/// _shiny makes FixedUpdate emit a particle every 21 fixed ticks, counted in _shiny_count;
	/// _floating turns off both gravity and the NPC's own movement.
	/// </summary>
	bool _shiny;
	int _shiny_count;
	bool _floating;

	/// <summary>
	/// Caches components and sets a default StateFn so FixedUpdate can run before InitializeNpc.
	/// The sprite must sit on a child that also carries an Animator and a SpriteEventScript, and
	/// that script gets this component as its client.
	/// </summary>
	void Awake() {
		tag = "npc";
		_transform = transform;
		_bc = GetComponent<BoxCollider2D>();
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_sprite_transform = _sprite.transform;
		_anim = _sprite.GetComponent<Animator>();
		_sprite.GetComponent<SpriteEventScript>().client = this;
		mover2 = GetComponent<Mover2>();
		mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_NPC);
		StateFn = _STATE_Idle;
	}

	void Start() {
	}

	/// <summary>
	/// Configures the NPC from spawn data. Order matters: the first _GoToState inside
	/// _HandleNpcBehavior calls _PlayAnim, which reads _profile, _is_inanimate_object and the
	/// override fields, so all of them are set above it. Setting the layer back to the NPC layer
	/// undoes any ignore layer left by an earlier interaction.
	/// </summary>
	public void InitializeNpc(string profile,
		string speech_ids, bool using_speech, string behavior,
		bool face_right, int space, float extra_buffer, float movement_spd, string new_voice_class, float new_voice_pitch,
		float box_width, float box_height, float talk_range_x, float timeout, bool remove_on_interaction,
		string sprite_render_order, 
		string override_idle, string override_talk, string override_pace, string override_action, 
		bool is_shiny, bool floating, bool long_talker, bool all_bright)
	{
		gameObject.layer = GL.num_layer_NPC;
		_anim.speed = 1f;
		_long_talker = long_talker;

		_HandleSpeechIdsAndSpeakingPatterns(speech_ids, using_speech);
		spacing = space;
		_extra_space_buffer = extra_buffer;
		_profile = profile;
		_HandleProfileGraphicAndSize(box_width, box_height, talk_range_x, sprite_render_order);

		// Cleared before the behavior starts, so the first WALK transition advances _travel_index
		// from its initial value.
		_routine_interrupted = false;

		// OPTIONS 1-8, 9=turn, <10=sfx pitch, 2xpitch=loop with sfx, 3xpitch=no loop with sfx
		voice_class = new_voice_class;
		voice_pitch = new_voice_pitch;
		_shiny = is_shiny;
		_floating = floating;
		transform.localScale = face_right == true ? Vector3.one : GL.flipped_x;
		_sprite.color = Color.white;
		// all_bright selects a material that ignores scene lighting; otherwise the sprite uses the
		// adaptive lighting material.
		_sprite.material = (all_bright == true ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group);
		_director_is_moving_npc = false;
		_spd_vx = movement_spd;
		_timeout = timeout;
		_remove_on_interaction = remove_on_interaction;
		// Starts with a small downward speed so the NPC settles onto the ground over its first
		// ticks.
		_velocity = new Vector3(0f, -4f, 0f);
		_override_idle_anim = override_idle;
		_override_talk_anim = override_talk;
		_override_pace_anim = override_pace;
		_override_action_anim = override_action;
		// Any non-null override turns on the override lookup in _PlayAnim; slots left null still
		// fall back to the profile's own animations.
		_using_override_animations = (override_action != null || override_idle != null || override_talk != null || override_pace != null);
		_HandleNpcBehavior(behavior);
	}

	/// <summary>
	/// Chooses one of three setups from _profile. "!" becomes an interest point that shows item
	/// sprite 0, "item_N" shows that item's graphic, and anything else is an animated character.
	/// The two static cases size the collider from box_width and box_height and reset the scale to
	/// face right.
	/// </summary>
	void _HandleProfileGraphicAndSize(float box_width, float box_height, float talk_range_x, string sprite_render_order) {
		if (sprite_render_order != null) {
			GL.ResolveSpriteRenderOrder(_sprite, sprite_render_order);
		} else {
			GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
		}

		if (_profile == "!") { // Speech-based interest point
			tag = "interest_pt";
			_sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
			_is_inanimate_object = true;
			_anim.enabled = false;

			_bc.size = new Vector2(box_width, box_height);
			_bc.offset = Vector2.zero;
			_transform.localScale = Vector3.one;
		}
		else {
			tag = "npc";
			if (_profile.StartsWith("item")) { 
				// Substring(5) drops the five-character "item_" prefix, so "item_12" yields item
				// id 12; Int32.Parse throws if the remainder is not a whole number.
				int item_id = Int32.Parse(_profile.Substring(5));
				int graphic_id = DB.ITEM_DEFS[item_id].graphic_id;
				_sprite.sprite = PT2.sprite_lib.all_item_sprites[graphic_id];
				_is_inanimate_object = true;
				_anim.enabled = false;

				_bc.size = new Vector2(box_width, box_height);
				_bc.offset = Vector2.zero;
				_transform.localScale = Vector3.one;
			}
			else {
				// Characters get a trigger as wide as their talk range, 1 unit tall and lowered by
				// 0.4375 units, independent of the sprite's size.
				_bc.size = new Vector2(talk_range_x, 1f);
				_bc.offset = new Vector2(0f, -0.4375f);

				_is_inanimate_object = false;
				_anim.enabled = true;
			}
		}
	}

	/// <summary>
	/// Every transition resets _wait_time to 0, so each state's timer counts from its entry;
	/// callers that want a shorter wait, such as _STATE_TalkIdle, overwrite it afterward.
	/// </summary>
	void _GoToState(NPC_STATE new_state) {
		// Initialize state in this transition
		_wait_time = 0f;
		switch (new_state) {
		case NPC_STATE.IDLE: {
				_velocity.x = 0f;
				_PlayAnim("idle");
				StateFn = _STATE_Idle;
				break;
			}
		case NPC_STATE.JUMPING: {
				_velocity.x = 0f;
				_PlayAnim("idle");
				StateFn = _STATE_Action;
				break;
			}
		case NPC_STATE.ACTION: {
				_velocity.x = 0f;
				_PlayAnim("action");
				StateFn = _STATE_Action;
				break;
			}
		// Advances to the next route goal unless an interaction interrupted the walk, in which
		// case the same goal is kept; the index wraps to 0 past the end of the route.
		case NPC_STATE.WALK: {
				if (_routine_interrupted == true) {
					_routine_interrupted = false;
				}
				else {
					_travel_index++;
				}
				string[] locs = _behavior_string.Split(',');
				if (_travel_index >= locs.Length) {
					_travel_index = 0;
				}
				// float.Parse uses the invariant culture, matching the pacing string, which is
				// built with invariant-culture float.ToString.
				_travel_goal_x = float.Parse(locs[_travel_index], CultureInfo.InvariantCulture);
				// Direction and facing come from which side the goal is on. A goal at exactly the
				// current x heads left and is caught by the arrival test in _STATE_Walk on the
				// next tick.
				if (_travel_goal_x > _transform.position.x) {
					_velocity.x = _spd_vx;
					_transform.localScale = Vector3.one;
				}
				else {
					_velocity.x = -1f * _spd_vx;
					_transform.localScale = GL.flipped_x;
				}
				// Stored so _STATE_Walk can tell when the distance starts growing again.
				_dx_to_goal = Mathf.Abs(_travel_goal_x - _transform.position.x);

				_PlayAnim("walk");
				StateFn = _STATE_Walk;
				break;
			}
		case NPC_STATE.TALKING: {
				_velocity.x = 0f;
				_PlayAnim("talk");
				StateFn = _STATE_Talk;
				break;
			}
		case NPC_STATE.TALKING_IDLE: {
				_velocity.x = 0f;
				if (_long_talker == true) {
					_PlayAnim("talk");
				} else {
					_PlayAnim("idle");
				}
				StateFn = _STATE_TalkIdle;
				break;
			}
		}
	}

	/// <summary>
	/// Resolves the Animator integer in up to three steps: the override for that slot if set, else
	/// profile + "_" + anim_name, and if that key is missing, profile + "_idle". For profile "tao"
	/// asking for "walk", "tao_walk" is absent, so "tao_idle" is used. If even the idle key is
	/// absent, the Animator is left unchanged.
	/// </summary>
	void _PlayAnim(string anim_name) {
		if (_is_inanimate_object == true) { return; }
		string profile_and_anim;
		if (_using_override_animations) {
			if (anim_name == "action" && _override_action_anim != null) {
				profile_and_anim = _override_action_anim;
			} else if (anim_name == "idle" && _override_idle_anim != null) {
				profile_and_anim = _override_idle_anim;
			} else if (anim_name == "talk" && _override_talk_anim != null) {
				profile_and_anim = _override_talk_anim;
			} else if (anim_name == "walk" && _override_pace_anim != null) {
				profile_and_anim = _override_pace_anim;
			} else {
				profile_and_anim = _profile + "_" + anim_name;
			}
		} else {
			profile_and_anim = _profile + "_" + anim_name;
		}
		if (ANIM_MAP.ContainsKey(profile_and_anim) == false) {
			profile_and_anim = _profile + "_idle";
		}

		if (ANIM_MAP.ContainsKey(profile_and_anim) == true) {
			_anim.SetInteger(GL.anim, ANIM_MAP[profile_and_anim]);
		}
	}

	/// <summary>
	/// Clears all overrides; the Animator keeps showing its current clip until the next _PlayAnim
	/// call.
	/// </summary>
	public void EraseOverrideAnims() {
		_override_idle_anim = null;
		_override_talk_anim = null;
		_override_pace_anim = null;
		_override_action_anim = null;
		_using_override_animations = false;
	}
	/// <summary>
	/// new_anim_name must be an ANIM_MAP key or the dictionary indexer throws. With
	/// override_all_anims false, only the idle slot changes, so talk, walk and action still use the
	/// profile. In both cases the clip switches at once without a state change.
	/// </summary>
	public void OverrideAnimations(string new_anim_name, bool override_all_anims) {
		if (override_all_anims == false) {
			_override_idle_anim = new_anim_name;
			_using_override_animations = true;

			_anim.SetInteger(GL.anim, ANIM_MAP[new_anim_name]);
		} else {
			_override_idle_anim = new_anim_name;
			_override_talk_anim = new_anim_name;
			_override_pace_anim = new_anim_name;
			_override_action_anim = new_anim_name;
			_using_override_animations = true;

			_anim.SetInteger(GL.anim, ANIM_MAP[new_anim_name]);
		}
	}

	/// <summary>
	/// A recognised four-letter prefix (loop, line, rand, ranm) sets _speech_pattern, and
	/// Substring(5) strips it along with its comma: "rand,10,11" stores "10,11" with pattern 2.
	/// Without a prefix the whole string is kept and the pattern defaults to loop.
	/// </summary>
	void _HandleSpeechIdsAndSpeakingPatterns(string speech_ids, bool using_speech) {
		_using_speech = using_speech;
		if (_using_speech == false) {
			_speech_ids_string = speech_ids;
		} else {
			string[] defs = speech_ids.Split(',');
			bool speak_pattern_given = true;
			if (defs[0] == "loop") {
				_speech_pattern = 0;
			} else if (defs[0] == "line") {
				_speech_pattern = 1;
			} else if (defs[0] == "rand") {
				_speech_pattern = 2;
			} else if (defs[0] == "ranm") {
				_speech_pattern = 3;
			} else {
				speak_pattern_given = false;
				_speech_pattern = 0;
			}
			if (speak_pattern_given == true) {
				_speech_ids_string = speech_ids.Substring(5);
			} else {
				_speech_ids_string = speech_ids;
			}
			_speech_id_index = 0;
		}
	}
	/// <summary>
	/// Picks an index, then returns DB.GetLine for that id. With three ids, loop yields 0,1,2,0 and
	/// so on, and line yields 0,1,2,2 and so on. rand picks uniformly each time, and ranm rerolls
	/// up to twice when it matches the previous pick, so a repeat is less likely but still
	/// possible.
	/// </summary>
	int _RetrieveNextSpeechId() {
		int return_id = _speech_id_index;

		string[] all_ids = _speech_ids_string.Split(',');
		if (_speech_pattern == 0) { // Loop go down the line of ids
			_speech_id_index++;
			if (_speech_id_index >= all_ids.Length) {
				_speech_id_index = 0;
			}
		}
		else if (_speech_pattern == 1) { // Only use up to the last one
			if (_speech_id_index < all_ids.Length - 1) {
				_speech_id_index++;
			}
		}
		else if (_speech_pattern == 2) { // Each talk has a pure random chance to say anything
			return_id = UnityEngine.Random.Range(0, all_ids.Length);
		}
		else { // random with memory
			return_id = UnityEngine.Random.Range(0, all_ids.Length);
			if (return_id == _speech_id_index) {
				return_id = UnityEngine.Random.Range(0, all_ids.Length);
			}
			if (return_id == _speech_id_index) {
				return_id = UnityEngine.Random.Range(0, all_ids.Length);
			}
			_speech_id_index = return_id;
		}

		return DB.GetLine(all_ids[return_id]);
	}

	/// <summary>
	/// The first comma field names the behavior and later fields are its arguments, e.g.
	/// "pace,2,1,&gt;" or "action_idle,3,6". Both timers reset to 4 first so values from an earlier
	/// setup do not carry over, and unknown names throw.
	/// </summary>
	void _HandleNpcBehavior(string behavior) {
		TIME_TO_SPEND_ACTION = 4f;
		TIME_TO_SPEND_IDLING = 4f;
		if (behavior == null) { // When an npc in the database doesn't define behavior, set it to be in standby idle
			_npc_behavior = NPC_BEHAVIOR.STAND;
			_GoToState(NPC_STATE.IDLE);
		}
		else {
			string[] behav_def = behavior.Split(',');
			switch (behav_def[0]) {
			case "stand": {
					_npc_behavior = NPC_BEHAVIOR.STAND;
					_GoToState(NPC_STATE.IDLE);
					break;
				}
			case "pace": {
					// pace,<distance>,<sets>,<direction>: the route is built around the NPC's
					// current x, so the NPC must already be placed when InitializeNpc runs.
					float dist_to_vary_from_npc_position = float.Parse(behav_def[1]);
					int num_sets = Int32.Parse(behav_def[2]);
					float my_pos_x = _transform.position.x;
					_behavior_string = _GeneratePacingString(my_pos_x, dist_to_vary_from_npc_position, num_sets);

					// The route is "x+d,x-d". WALK increments before reading, so with ">" index 1
					// wraps to 0 and the NPC walks right first; otherwise index 0 becomes 1 and it
					// walks left.
					if (num_sets == 0) { // either direction

						_travel_index = behav_def[3] == ">" ? 1 : 0;

					} else { // All in one direction, need to determine which direction to take first to set off the pace properly
						if (behav_def[3] == ">") { // Start at first position and head right
							_travel_index = 0;
						} else { // Start at last position and head left
							// Starting at the middle makes the first increment land on the first
							// leftward goal. With start 10, distance 1 and 2 sets, the route is
							// 10,11,12,11,10,9,8,9. Index 8/2 = 4 becomes 5 on WALK, giving goal 9
							// and a leftward walk, while ">" uses index 0, which becomes 1, giving
							// goal 11.
							_travel_index = _behavior_string.Split(',').Length / 2;
							if (_travel_index % 2 == 1) {
								_travel_index++;
							}
						}
					}

					_npc_behavior = NPC_BEHAVIOR.PACING;
					_GoToState(NPC_STATE.WALK); // pace behavior: walk immediately
					break;
				}
			case "path": {
					// path,x1,x2,...: the remaining fields are absolute x positions used as-is.
					// WALK advances before reading, so the first goal is x2, and x1 is reached
					// last before the cycle repeats.
					_behavior_string = string.Join(",", behav_def, 1, behav_def.Length - 1);
					_travel_index = 0;

					_npc_behavior = NPC_BEHAVIOR.PACING;
					_GoToState(NPC_STATE.WALK); // pace behavior: walk immediately
					break;
				}
			case "action_idle": { // performs actions whenever idle
					_npc_behavior = NPC_BEHAVIOR.ACTION_IDLE;
					if (behav_def.Length > 1) {
						TIME_TO_SPEND_ACTION = float.Parse(behav_def[1]);
						if (behav_def.Length > 2) {
							TIME_TO_SPEND_IDLING = float.Parse(behav_def[2]);
						}
					}
					_GoToState(NPC_STATE.IDLE);
					break;
				}
			// jumping,<seconds before jump>,<seconds idle>,<jump speed>, defaulting to 0.5, 0.5
			// and 5. IDLE waits the idle time, then JUMPING waits the action time in _STATE_Action
			// before launching.
			case "jumping": {
					TIME_TO_SPEND_ACTION = 0.5f;
					TIME_TO_SPEND_IDLING = 0.5f;
					_spd_vx = 5f;
					_npc_behavior = NPC_BEHAVIOR.JUMPING_IDLE;
					if (behav_def.Length > 1) {
						TIME_TO_SPEND_ACTION = float.Parse(behav_def[1]);
						if (behav_def.Length > 2) {
							TIME_TO_SPEND_IDLING = float.Parse(behav_def[2]);
							if (behav_def.Length > 3) {
								_spd_vx = float.Parse(behav_def[3]);
							}
						}
					}
					_GoToState(NPC_STATE.IDLE);
					break;
				}
			case "action_talk": { // performs a single action whenever talked to
					_npc_behavior = NPC_BEHAVIOR.ACTION_TALK;
					_GoToState(NPC_STATE.ACTION);
					break;
				}
			case "action_only": {
					_npc_behavior = NPC_BEHAVIOR.ACTION_ONLY;
					_GoToState(NPC_STATE.ACTION);
					break;
				}
		default:
				throw new Exception("Unrecognized 'behavior' requested of NPC! Culprot: " + behav_def[0]);
			}
		}
	}
	/// <summary>
	/// Builds a closed loop of x positions d apart. It steps up num_sets times from the start, down
	/// 2*num_sets times, then back up num_sets-1 times, so wrapping from the last entry to the
	/// first is one more step. Start 10, d 1 gives "10,11,10,9" for one set and
	/// "10,11,12,11,10,9,8,9" for two, always 4*num_sets entries.
	/// </summary>
	string _GeneratePacingString(float start_pos_x, float tiles_to_walk_each_set, int num_sets) {
		if (num_sets == 0) { // Custom-made pattern for front row students that just wanders back and forth
			return (start_pos_x + tiles_to_walk_each_set).ToString(CultureInfo.InvariantCulture) + "," +
				(start_pos_x - tiles_to_walk_each_set).ToString(CultureInfo.InvariantCulture);
		}
		else {
			string pattern = start_pos_x.ToString(CultureInfo.InvariantCulture) + ',';
		float walk_to_pos = start_pos_x;
			for (int i = 0; i < num_sets; i++) {
				walk_to_pos += tiles_to_walk_each_set;
				pattern += walk_to_pos.ToString(CultureInfo.InvariantCulture) + ',';
			}
			for (int i = 0; i < num_sets * 2; i++) {
				walk_to_pos -= tiles_to_walk_each_set;
				pattern += walk_to_pos.ToString(CultureInfo.InvariantCulture) + ',';
			}
			for (int i = 1; i < num_sets; i++) {
				walk_to_pos += tiles_to_walk_each_set;
				if (i + 1 == num_sets) {
					pattern += walk_to_pos.ToString(CultureInfo.InvariantCulture);
				} else {
					pattern += walk_to_pos.ToString(CultureInfo.InvariantCulture) + ',';
				}
			}
			// The last loop omits the final comma itself, but with one set it never runs, so the
			// comma left by the downward loop is trimmed here.
			if (num_sets == 1) {
				pattern = pattern.TrimEnd(',');
			}
			return pattern;
		}
	}

	/// <summary>
	/// Order within a tick is shine particles, which static objects also get, then the state
	/// handler, then gravity and movement. Time.deltaTime inside FixedUpdate is the fixed step, so
	/// timers and velocities advance by fixed amounts.
	/// </summary>
	void FixedUpdate() {
		// Shininess effect
		if (_shiny == true) {
			_shiny_count++;
			if (_shiny_count > 20) {
				_shiny_count = 0;
				PT2.p_g.GenerateCustomParticles(
					ParticleGenerator.C_PART.LINGERING_PARTICLE,
					GL.M_GetLocationWithDevi(_transform.position, 0.5f * Vector2.one),
					0, Vector2.zero, DIRECTION.RIGHT, null, false);
			}
		}

		if (_is_inanimate_object == true) { return; }
		_wait_time += Time.deltaTime;

		StateFn();

		if (_director_is_moving_npc == false && _floating == false) {
			// Grounded NPCs have their vertical speed zeroed each tick instead of accumulating
			// gravity; airborne ones gain 30 units per second squared downward, up to the terminal
			// speed.
			if (mover2.collision_info.below == true) {
				_velocity.y = 0f;
			}
			else {
				_velocity.y += _npc_gravity * Time.deltaTime;
				if (_velocity.y < _npc_terminal_vy) {
					_velocity.y = _npc_terminal_vy;
				}
			}
			mover2.Move(_velocity * Time.deltaTime);
		}
	}
	
	// ███████╗████████╗ █████╗ ████████╗███████╗███████╗
	// ██╔════╝╚══██╔══╝██╔══██╗╚══██╔══╝██╔════╝██╔════╝
	// ███████╗   ██║   ███████║   ██║   █████╗  ███████╗
	// ╚════██║   ██║   ██╔══██║   ██║   ██╔══╝  ╚════██║
	// ███████║   ██║   ██║  ██║   ██║   ███████╗███████║
	// ╚══════╝   ╚═╝   ╚═╝  ╚═╝   ╚═╝   ╚══════╝╚══════╝
	void _STATE_Idle() {
		// Once the idle time has passed, the behavior decides the next state; ACTION_TALK returns
		// to ACTION here after a conversation has sent it to IDLE.
		if (_wait_time > TIME_TO_SPEND_IDLING) { // behavior - if we've idled for long enough
			if (_npc_behavior == NPC_BEHAVIOR.STAND) {
				// -999 puts the next check about a thousand seconds away rather than re-evaluating
				// every few seconds.
				_wait_time = -999f; // just stand there, do nothing again
			}
			else if (_npc_behavior == NPC_BEHAVIOR.ACTION_IDLE) {
				_GoToState(NPC_STATE.ACTION);
			}
			else if (_npc_behavior == NPC_BEHAVIOR.ACTION_TALK) {
				_GoToState(NPC_STATE.ACTION);
			}
			else if (_npc_behavior == NPC_BEHAVIOR.ACTION_ONLY) {
				_GoToState(NPC_STATE.ACTION);
			}
			else if (_npc_behavior == NPC_BEHAVIOR.PACING) {
				if (_routine_interrupted == true && PT2.director.DialoguersAreInOperation()) {
					return; // Only resume pacing when all dialogers are out of ops
				} else {
					// WALK sees _routine_interrupted and keeps the current goal rather than
					// advancing.
					_GoToState(NPC_STATE.WALK);
				}
			}
			else if (_npc_behavior == NPC_BEHAVIOR.JUMPING_IDLE) {
				_GoToState(NPC_STATE.JUMPING);
			}
		}
	}
	/// <summary>
	/// ACTION_TALK and ACTION_ONLY re-enter ACTION, which replays the action animation and restarts
	/// the timer every TIME_TO_SPEND_ACTION seconds; ACTION_IDLE returns to IDLE.
	/// </summary>
	void _STATE_Action() {
		if (_wait_time > TIME_TO_SPEND_ACTION) {
			if (_npc_behavior == NPC_BEHAVIOR.ACTION_IDLE) {
				_GoToState(NPC_STATE.IDLE);
			}
			else if (_npc_behavior == NPC_BEHAVIOR.ACTION_TALK) {
				_GoToState(NPC_STATE.ACTION);
			}
			else if (_npc_behavior == NPC_BEHAVIOR.ACTION_ONLY) {
				_GoToState(NPC_STATE.ACTION);
			}
			else if (_npc_behavior == NPC_BEHAVIOR.JUMPING_IDLE) {
				// The jump reuses _spd_vx as upward speed and applies one Move at once; after
				// that, FixedUpdate's gravity brings the NPC back down. _velocity.x stays 0 from
				// the JUMPING transition.
				_velocity.y = _spd_vx;
				mover2.Move(_velocity * Time.deltaTime);
				_GoToState(NPC_STATE.IDLE);
			}
		}
	}
	void _STATE_Walk() {
		// this runs every frame - physics propagation of TRUE speed not reflected in user-given _velocity.x, can cause us to overshoot by ~1px each time
		float dx = Mathf.Abs(_travel_goal_x - _transform.position.x);
		// Arrival is when the distance grew since last tick (an overshoot) or fell below 0.1, and
		// the NPC then snaps exactly onto the goal. With 0.08 left it snaps; with 0.3 last tick
		// and 0.35 now, it has passed the goal and is pulled back.
		if (_dx_to_goal < dx || dx < 0.1f) { // we overshot last frame, go to predetermined goal
			_transform.position = new Vector3(_travel_goal_x, _transform.position.y, _transform.position.z);
			// Clearing this here means the WALK that follows the next idle advances to a new goal.
			_routine_interrupted = false;
			_GoToState(NPC_STATE.IDLE);
		}
		else {
			_dx_to_goal = dx; // go into next frame prepared with our speed projection for THIS frame
		}
	}
	void _STATE_Talk() {
		// awaits MsgFromDialoguer signal
	}
	void _STATE_TalkIdle() {
		if (PT2.director.DialoguersAreInOperation()) { return; } // wait for all dialoguers to finish
		// Returning to IDLE lets the behavior continue; with the default 4 second idle, the 2
		// second preset below leaves about 2 more seconds before pacing or actions resume.
		_GoToState(NPC_STATE.IDLE);
		_wait_time = 2f; // Prevent interruption of current interactions
	}

	/// <summary>
	/// Runs when the player interacts. It turns the NPC, parks its routine in IDLE, sends the
	/// player to the conversation spot, then starts dialogue through the director (speech ids) or
	/// runs the instruction string. ACTION_ONLY NPCs keep acting and do not turn.
	/// </summary>
	public void NpcInteract() {
		PT2.sound_g.PlayGlobalCommonSfx(96, 1f, 1f, 2);

		if (_npc_behavior != NPC_BEHAVIOR.ACTION_ONLY) {
			_FaceThePlayer();
			_routine_interrupted = true;
			_GoToState(NPC_STATE.IDLE); // We wait for dialoger to call back to us before remaining in idle state
		}

		// Gale pos offset to the left, and only move if some margin of error is well off
		float send_gale_to_pos = _GetGalePosToStandWhenConversing();
		PT2.gale_script.SendGaleCommand(GALE_CMD.MOVE_TO_SPEAK_WITH_NPC, send_gale_to_pos);

		if (_using_speech == true) {
			PT2.director.StartCommand(_RetrieveNextSpeechId(), _transform, true);
		} else {
			PT2.GIS_ProcessInstructions(_speech_ids_string, _transform.position);
		}

		// The NPC then moves to the ignore layer, either until InitializeNpc runs again if
		// _remove_on_interaction is set, or for _timeout seconds before _ReEnableInteraction
		// restores the NPC layer. With neither set it stays interactable.
		if (_remove_on_interaction == true) {
			gameObject.layer = GL.num_layer_IGNORE;
		} else if (_timeout != 0f) {
			gameObject.layer = GL.num_layer_IGNORE;
			LeanTween.SafeDelayedCall(_timeout, _ReEnableInteraction);
		}
	}
	void _ReEnableInteraction() {
		gameObject.layer = GL.num_layer_NPC;
	}
	/// <summary>
	/// The dialoguer calls this as lines start and stop: true switches to the talk animation and
	/// the passive _STATE_Talk, and false switches to TALKING_IDLE, which waits for all dialogue to
	/// end.
	/// </summary>
	public void MsgFromDialoguer(bool you_are_talking) {
		if (_npc_behavior != NPC_BEHAVIOR.ACTION_ONLY) {
			if (you_are_talking == true) {
				_GoToState(NPC_STATE.TALKING);
			}
			else {
				_GoToState(NPC_STATE.TALKING_IDLE);
			}
		}
	}

	/// <summary>
	/// The final branch faces whichever side the player is on; 8 and 9 leave the NPC's facing alone
	/// and turn the player instead.
	/// </summary>
	void _FaceThePlayer() {
		if (_is_inanimate_object == true) { return; }
		if (spacing == 1) {
			_transform.localScale = GL.flipped_x;
		}
		else if (spacing == 2) {
			_transform.localScale = Vector3.one;
		}
		else if (spacing == 8) {
			PT2.gale_script.GetTransform().localScale = Vector3.one;
		}
		else if (spacing == 9) {
			PT2.gale_script.GetTransform().localScale = GL.flipped_x;
		} else {
			_transform.localScale = PT2.gale_script.GetTransform().position.x >
				_transform.position.x ? Vector3.one : GL.flipped_x;
		}
	}

	/// <summary>
	/// Target x for the player is half the collider width, plus a fixed 0.3125 for the player, plus
	/// _extra_space_buffer, on the side chosen by spacing. A character with talk_range_x 2 and no
	/// buffer puts the player 1.3125 units away.
	/// </summary>
	float _GetGalePosToStandWhenConversing() {
		float hwidth = 0.5f * _bc.size.x;
		float hgale = 0.3125f;
		float interaction_nugdge = hwidth + hgale + _extra_space_buffer;
		if (spacing == 0) {
			if (PT2.gale_script.GetTransform().position.x > _transform.position.x) {
				return _transform.position.x + interaction_nugdge;
			} else {
				return _transform.position.x - interaction_nugdge;
			}
		}
		else if (spacing == 1) {
			return _transform.position.x - interaction_nugdge;
		}
		else if (spacing == 2) {
			return _transform.position.x + interaction_nugdge;
		}
		else { // any other spacing: the player stays where they are
			return PT2.gale_script.GetTransform().position.x;
		}
	}

	/// <summary>
	/// Entering the trigger hands this collider to the player's interact scanner; leaving clears it
	/// with null.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other) {
		if (other.tag == GL.tag_player) {
			PT2.gale_interacter.ScanForInteractSigns(_bc);
		}
	}
	void OnTriggerExit2D(Collider2D other){
		if (other.tag == GL.tag_player) {
			PT2.gale_interacter.ScanForInteractSigns(null);
		}
	}
	/// <summary>
	/// Applies a one-off displacement through Mover2 with collisions, whether or not the director
	/// has taken control.
	/// </summary>
	public void SA_Move(Vector3 displacement) {
		mover2.Move(displacement);
	}
	/// <summary>
	/// Only the flagged axes change; unless the director has control or the NPC floats, FixedUpdate
	/// still overwrites y with gravity or with zero on the ground.
	/// </summary>
	public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy) {
		if (change_x == true) {
			_velocity.x = vx;
		}
		if (change_y == true) {
			_velocity.y = vy;
		}
	}
	public void SA_SubmitToDirectorControl(bool submitting) {
		_director_is_moving_npc = submitting;
	}
	/// <summary>
	/// Only IS_ON_GROUND is answered; every other query returns false.
	/// </summary>
	public bool SA_Query(ScriptActionQuery query) {
		switch (query) {
		case ScriptActionQuery.IS_ON_GROUND: { return mover2.collision_info.below; }
		}
		return false;
	}
	public Transform SA_GetTransform() {
		return _transform;
	}
	public Vector3 SA_GetSpeed() {
		return _velocity;
	}
	/// <summary>
	/// A negative anim_speed keeps the current Animator speed. anim_string goes through _PlayAnim,
	/// so it is a suffix such as "walk" or "talk" resolved against the profile and overrides, not a
	/// full ANIM_MAP key.
	/// </summary>
	public void SA_Animate(string anim_string, float anim_speed) {
		if (anim_speed >= 0f) { _anim.speed = anim_speed; }
		_PlayAnim(anim_string);
	}
	public void SA_SetFacing(FACING_BEHAVIOR facing) {
		if (facing == FACING_BEHAVIOR.FACE_RIGHT) {
			_transform.localScale = Vector3.one;
		} else {
			_transform.localScale = GL.flipped_x;
		}
	}
	/// <summary>
	/// Handles named events matched by exact string, except "sing", which is a prefix.
	/// "sing,&lt;note&gt;,&lt;pitch&gt;" uses the first character of the second field as the note
	/// and parses the third as the pitch, and unrecognized messages are ignored.
	/// </summary>
	public void InformStringEvent(string message) {
		if (message == "erase_overrides") {
			EraseOverrideAnims();
		}
		else if (message == "wobble") {
			PT2.juicer.J_ShakeZero(_sprite_transform, 0.25f, 0.0625f, LeanTweenType.linear);
		}
		else if (message == "slingshot") {
			// Only fires when the player is within 18 units.
			if (Vector2.Distance(PT2.gale_script.GetTransform().position, _transform.position) < 18f) { // within slingshot range
				_NpcShootSlingRock();
			}
		}
		else if (message == "sprint") {
			GL.E_PlayFootstepSfx(GL.M_FootstepFinder(_bc.bounds, 3, 2f, 0.015f), 1f, GL.M_RandomPitch(1f, 0.1f), 0.8f, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 1f, 0f),
				-1, new Vector2(0.7f, 0.7f), DIRECTION.UP, "ffffff", false);
		}
		else if (message.StartsWith("sing")) {
			string[] parse = message.Split(',');
			char note = parse[1][0];
			float pitch = float.Parse(parse[2]);
			PT2.item_gen.EmitMusicalNote(_transform.position, note, 1f, 0.75f, pitch, true, false, false);
		}
		else if (message == "face_right") {
			_transform.localScale = Vector3.one;
		}
		else if (message == "face_left") {
			_transform.localScale = GL.flipped_x;
		}
		else if (message == "flip") {
			// Negates the x scale and resets y and z to 1.
			_transform.localScale = new Vector3(-1f * _transform.localScale.x, 1f, 1f);
		}
		else if (message == "clap") {
			PT2.sound_g.PlayCommonSfx(247, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.4f, 0.1f), 0f);
		}
		else if (message == "smith") {
			if (LevelBuildLogic.door_end_id == 4) {
				PT2.sound_g.PlayCommonSfx(247, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
			}
		}
		else if (message == "face_player") {
			_transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
		}
		else if (message == "turn_from_player") {
			_transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? GL.flipped_x: Vector3.one;
		}
	}
	/// <summary>
	/// Writes an Animator id directly, bypassing ANIM_MAP and the overrides; the next _PlayAnim
	/// call replaces it.
	/// </summary>
	public void InformEvent(int anim_id_to_play) {
		_anim.SetInteger(GL.anim, anim_id_to_play);
	}
	/// <summary>
	/// Spawns a sling rock at the NPC with a launch velocity of (10,10) or (10,7) at equal chance;
	/// x is positive in both cases.
	/// </summary>
	void _NpcShootSlingRock() {
		PT2.sound_g.PlayCommonSfx(6, _transform.position, 1f, 0.5f, 1f, 0f);

		ProjectileLogic rock = PT2.item_gen.SummonProjectile(_transform.position);
		PT2.sound_g.PlayGlobalCommonSfx(6, 1f, GL.M_RandomPitch(1.1f, 0.1f), 0);

		rock.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SLING_ROCK_0, null);
		Vector2 launch_vel = UnityEngine.Random.value < 0.5f ? new Vector2(10f, 10f) : new Vector2(10f, 7f);
		rock.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_vel, 70f, 0f, -10f, true, 0f, 0f);
	}
}
