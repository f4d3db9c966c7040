/*
 * Builds each level from a TMX-format XML file under StreamingAssets/Levels: tk2d tile layers,
 * colliders and pooled game objects. Awake creates the pools and finds the tile layer renderers,
 * and Start opens the first level. OpenLevel recycles the previous level's objects and resets the
 * static puzzle, lighting and control tables. _LoadLevel then makes one forward XmlReader pass,
 * drawing tile layers itself and passing each objectgroup to a handler picked by its name.
 * Handlers normally read on to the layer's closing objectgroup node, so the pass resumes after it.
 * The puzzle tables filled while loading let BroadcastPuzzleMsg route messages at run time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;
using System;
using System.Xml;

/// <summary>
/// Unity will not attach a second LevelBuildLogic to the same GameObject. The pools, tile layer
/// managers and collider list below live in one instance, which other code reaches as
/// PT2.level_builder; EraseTiles uses that path.
/// </summary>
[DisallowMultipleComponent]
public class LevelBuildLogic : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned prefabs for the level's general objects. Awake creates a pool for each
    /// one, and the handlers below spawn from those pools while a level is read. OpenLevel recycles
    /// every spawned copy, rather than destroying it, before the next level is read.
    /// </summary>
    public AnimatedTileLogic animated_tile_prefab;
    public AONCLogic AONC_prefab;
    public TerrainLogic terrain_prefab;
    public TriggerLogic trigger_prefab;
    public AIZone ai_zone_prefab;
    public GameObject ladder_prefab;
    public WaterLogic water_prefab;
    public WaterCircleLogic water_circle_prefab;
    public BoxLogic liftable_prefab;
    public NpcLogic npc_prefab;
    public FunnelStart door_prefab;
    public PipeNodeLogic pipe_node_prefab;

    /// <summary>
    /// Cache of prefabs loaded from Resources/Prefabs, keyed by prefab name; each entry gets its
    /// pool when it is first loaded. OpenLevel recycles every entry's instances but keeps the
    /// entries. _HandleMemory destroys and removes the entries a level's memory object does not
    /// list.
    /// </summary>
    public static Dictionary<string, GameObject> prefabs_in_memory = new Dictionary<string, GameObject>();

    /// <summary>
    /// Kinds of object that code can request through CreateObjectAtRuntime while a level runs.
    /// Several kinds share one pooled prefab; for example P1_FLYING_SCRAPPER, P1_BEAM_DRONE,
    /// P1_BIT_BOT and P1_SAW_BOT all spawn EnemyRobotFlyer. The liftable kinds instead come from
    /// liftable_prefab with a BoxLogic.WHAT value.
    /// </summary>
    public enum RUNTIME_OBJ
    {
        P1_DURI_FRUIT,
        P1_CACTI_BOMB,
        P1_WRECKER_BOMB,
        P1_CRAWLER_BUG,
        P1_VIKING,
        P1_NINJA,
        P1_SPEARKNIGHT,
        P1_BORG,
        P1_TROLL,
        P1_HARPY,
        P1_BOWKNIGHT,
        P1_SLIME,
        P1_DUG_ROCK,
        P1_FLYING_MINE,
        P1_FLYING_SCRAPPER,
        P1_BEAM_DRONE,
        P1_ROLLO_MINE,
        P1_EASY_TURRET,
        P1_BIT_BOT,
        P1_SAW_BOT,
        P1_GALE_BOMB,
        P1_REMOTE_BOMB,
        P1_ZOMBOT,
        P1_CREEP,
        P1_TENTACLE,
        P1_FLAG,
        P1_TUMBLEWEED,
        P1_KRILL,
        P1_AVIAD,
        P1_BIRD,
        P2_DANDY_ATTACHED,
        P1_WOOD_S,
        P1_SPHERE_POT_S,
        P1_WOOD_L,
        P1_SCRAP_L,
        P1_METAL_L,
        P1_TARGET,
        P1_SHIELD_DRONE,

        /// <summary>
        /// Spawns a liftable set to BoxLogic.WHAT.P1_BATTERY; its circle collider is the one made
        /// to ignore the one-way colliders.
        /// </summary>
        TEST_BATTERY
    }

    /// <summary>
    /// The "Colliders" child found in Awake; terrain pieces from the collider creators are parented
    /// under it.
    /// </summary>
    private Transform _colliders;

    /// <summary>
    /// Lowercased by _LoadLevel. Used as the prefix of every object code and in the kindling check
    /// for &lt;level_name&gt;_fire_lit.
    /// </summary>
    public static string level_name; // doesn't include file type data! (Could be TMX or XML)
    /// <summary>
    /// Id of the end_door at which the gale_script object is placed; _HandleEndDoor ignores
    /// end_doors with any other id.
    /// </summary>
    public static int door_end_id;
    /// <summary>
    /// Time.time at the end of the latest OpenLevel; -1 until a level has finished loading.
    /// </summary>
    public static float time_level_loaded = -1;

    // Lighting control overrides
    public static bool no_additional_lights;
    /// <summary>
    /// Light cap written by _HandleLighting and sent to the gale_script object. It is forced to 0
    /// when no_additional_lights, which OpenLevel sets true before each load, is true.
    /// </summary>
    public static float gales_max_light_intensity;
    /// <summary>
    /// Reset to 0 at the start of every OpenLevel.
    /// </summary>
    public static int determinate_randomizer = 0;

    /// <summary>
    /// Starting capacity of one_way_colliders; the list grows past it as needed.
    /// </summary>
    private const int INITIAL_COLLISIONS_CAPACITY = 100;

    /// <summary>
    /// Pixels per tile in the TMX files. Every position and size read from a map is divided by this
    /// value.
    /// </summary>
    public const int _TILE_LENGTH = 16;
    public const float MAP_ORIGIN_X = -0.5f; // These denote (0,0) for each level. Therefore, each level must place walls starting from this point
    /// <summary>
    /// Worked example of the conversion used throughout: an object at x=32, y=48, width 16, height
    /// 32 has W=1, H=2. Its centre is x = -0.5 + 0.5 + 2 = 2.0 and y = 127.5 - 1 - 3 = 123.5, since
    /// map y grows downward and is subtracted from MAP_ORIGIN_Y.
    /// </summary>
    public const float MAP_ORIGIN_Y = 127.5f;

    /// <summary>
    /// Element and attribute names used while walking the XML.
    /// </summary>
    private const string _DATA = "data";
    private const string _NAME = "name";
    private const string _VALUE = "value";
    private const string _PROPERTIES = "properties";
    private const string _OBJECT = "object";
    private const string _OBJECTGROUP = "objectgroup";

    /// <summary>
    /// Tile layer managers indexed by the layer_index that _DrawTileLayer receives, which counts
    /// drawn front and back layers in file order. Awake stores them in reverse of the child names:
    /// "Layer 5" at slot 0 and "Layer 0" at slot 5. A level with more than six drawn layers runs
    /// past the array.
    /// </summary>
    private TileLayerManager[] tile_layers;
    private MeshRenderer[] fg0_chunks, fg1_chunks, bg1_chunks, bg2_chunks, bg3_chunks;
    /// <summary>
    /// Tile transforms indexed by the top three bits of a TMX global tile id, read as a &gt;&gt;
    /// 29. In the TMX format bit 31 is a horizontal flip, bit 30 a vertical flip and bit 29 a
    /// diagonal flip, so the index is 4*H + 2*V + D. A horizontal-only flip gives index 4 and
    /// FlipX, a vertical-only flip index 2 and FlipY, and both flips index 6 and FlipX | FlipY.
    /// Diagonal cases use Rot90 with flips.
    /// </summary>
    private static readonly tk2dTileFlags[] TILE_FLAGS_MAP = new tk2dTileFlags[8]{
        tk2dTileFlags.None,
        tk2dTileFlags.FlipX | tk2dTileFlags.Rot90,
        tk2dTileFlags.FlipY,
        tk2dTileFlags.FlipX | tk2dTileFlags.FlipY | tk2dTileFlags.Rot90,
        tk2dTileFlags.FlipX,
        tk2dTileFlags.Rot90,
        tk2dTileFlags.FlipX | tk2dTileFlags.FlipY,
        tk2dTileFlags.FlipY | tk2dTileFlags.Rot90};

    // TMX file data handling
    public tk2dTileMap tile_map;
    /// <summary>
    /// Width and height in tiles from the &lt;map&gt; element. _DrawTileLayer reads exactly
    /// width*height ids per layer. _CleanUpTileLayers clears that area at the start of the next
    /// OpenLevel, before these are overwritten. Both are 0 before the first load, so the first
    /// cleanup clears nothing.
    /// </summary>
    private int curr_level_width, curr_level_height;
    /// <summary>
    /// False at the start of every OpenLevel and set by _HandleLighting. If no lighting object set
    /// it during the load, OpenLevel falls back to black ambient light, white light and UNLIT.
    /// </summary>
    private bool _processed_lighting_tmx_obj;
    /// <summary>
    /// Set in Awake; _LoadLevel and TestMethod2 build the same prefix again from
    /// Application.dataPath.
    /// </summary>
    private string _level_path_prefix;
    /// <summary>
    /// Parallax layers configured by _HandleLevelArt, indexed by the order of the level_art
    /// object's properties. The reset loop there reaches index 4, so at least five entries are
    /// expected.
    /// </summary>
    public ParallaxScroller[] parallax_scrollers;

    /// <summary>
    /// Player setting that turns lighting effects off. VideoSettings_Set stores it, and both
    /// OpenLevel and _HandleLighting apply DisableLightingEffects after setting new lighting, so a
    /// level's lighting object does not switch the effects back on.
    /// </summary>
    public bool OPT_LIGHTING_DISABLED;

    /// <summary>
    /// Initial pool sizes for prefabs preloaded by a 'memory' object, keyed by prefab name (the
    /// values of PREFAB_NAME_MAP, not the level keys). _GetInitialPoolAmount returns 5 for any name
    /// missing here. Prefabs pooled on demand by the spawn helpers use CreatePool's own default
    /// instead.
    /// </summary>
    private static readonly Dictionary<string, int> INITIAL_POOL_AMT_MAP = new Dictionary<string, int>()
    {
        {"EnemyP1BossToad",         1},
        {"EnemyP1BossDrake",        1},
        {"EnemyQueen",              1},
        {"EnemySuperComputer",      1},
        {"EnemyGreatMother",        1},
        {"EnemyP1BossKobold",       1},
        {"EnemyP1BossKobold2",      1},
        {"EnemyP1KoboldShip",       1},
        {"EnemyPhalanx",            1},
        {"EnemyP1Cohort",           1},
        {"EnemyMatriarch",          1},
        {"EnemySlimeBoss",          2},
        {"EnemyAquaFoe",            2},
        {"EnemyWrecker",            2},
        {"EnemyVarmint",            15},
        {"OpeningMenu",             1},
        {"EnemyViking",             3},
        {"EnemyNinja",              2},
        {"EnemyWendigo",            1},
        {"EnemyTroll",              2},
        {"EnemyHarpy",              2},
        {"PuzzleRecycler",          1},
        {"EnemyGaleShadow",         1}
    };

    #region NEW_GIS_INITIALIZATION
    /// <summary>
    /// Instruction strings from the level's GIS_PACK meta object; slot N holds the value of the
    /// property whose name starts with "N-". With 14 slots, N must be 0 to 13. OpenLevel nulls
    /// every slot before each load. NonSerialized keeps Unity from saving the field, so the array
    /// built here is the one used.
    /// </summary>
    [NonSerialized] public string[] _GIS_PAK_instruction_map = new string[14];
    #endregion

    #region ANIMATED_TILE_CONTROLS
    /// <summary>
    /// Animators of animated tiles that declared control_id=N, stored at slot N (0 to 63) and read
    /// back through GetControlledAnimTile. OpenLevel nulls every slot, so an id the current level
    /// does not register returns null.
    /// </summary>
    [NonSerialized] private Animator[] _AT_control_array = new Animator[64];
    #endregion

    #region TERRAIN_COLLIDERS
    /// <summary>
    /// Edge colliders that liftable boxes are made to ignore: the javelin colliders added at the
    /// start of _LoadLevel, polyline terrain, solid walls and falling platforms. Both ignore
    /// methods iterate it as EdgeCollider2D, so only EdgeCollider2D entries may be added. Cleared
    /// at the start of each _LoadLevel.
    /// </summary>
    private ArrayList one_way_colliders = new ArrayList(INITIAL_COLLISIONS_CAPACITY);
    /// <summary>
    /// Animator parameter hash for "anim", computed once when the component is created.
    /// </summary>
    private int _ANIM = Animator.StringToHash("anim");
    /// <summary>
    /// A TMX points attribute such as "0,0 16,0 16,16" split on spaces and commas gives a flat list
    /// alternating x and y. Here that is six tokens, which become three points.
    /// </summary>
    private char[] _polygon_delimiters = new char[]{' ', ','};
    #endregion

    #region LAZY_LOADED_OBJECTS
    /// <summary>
    /// Maps the type key used in level files (enemy 'type', puzzle 'type' and the memory object's
    /// prefab list) to a prefab name under Resources/Prefabs. Several keys share one prefab whose
    /// initializer picks the variant; for example p1_bee, p1_jelly, p1_slug and p1_krill all load
    /// EnemyVarmint. A key missing here throws KeyNotFoundException wherever it is looked up.
    /// </summary>
    private static readonly Dictionary<string, string> PREFAB_NAME_MAP = new Dictionary<string, string>()
    {
        {"fish", "Fish" },
        {"p1_bee", "EnemyVarmint" },
        {"p1_jelly", "EnemyVarmint" },
        {"p1_target", "EnemyShootTarget" },
        {"p1_cave_bat", "EnemyVarmint" },
        {"p1_aviad", "EnemyVarmint" },
        {"p1_drake", "EnemyDrake" },
        {"p1_firefish", "EnemyAquaFoe" },
        {"p1_flying_mine", "EnemyMine" },
        {"p1_rollo_mine", "EnemyMine" },
        {"p1_flying_scrapper", "EnemyRobotFlyer" },
        {"p1_beam_drone", "EnemyRobotFlyer" },
        {"p1_bit_bot", "EnemyRobotFlyer" },
        {"p1_saw_bot", "EnemyRobotFlyer" },
        {"p1_paddle_bot", "EnemyRobotFlyer" },
        {"p1_turret", "EnemyTurret" },
        {"p1_megalith", "EnemyMegalith" },
        {"p1_easy_turret", "EnemyTurret" },
        {"p1_enemy_cohort", "EnemyP1Cohort" },
        {"p1_kobold", "EnemyKobold" },
        {"p1_maneater", "EnemyManEater" },
        {"p1_ninja", "EnemyNinja" },
        {"p1_matriarch", "EnemyMatriarch"},
        {"p1_boar", "EnemyBoar" },
        {"p1_bowknight", "EnemyBowKnight" },
        {"p1_spearknight", "EnemySpearKnight" },
        {"p1_borg", "EnemyBorg" },
        {"p1_gale_shadow", "EnemyGaleShadow" },
        {"p1_wendigo", "EnemyWendigo" },
        {"p1_troll", "EnemyTroll" },
        {"p1_poison_slime", "EnemySlime" },
        {"p1_poison_slimeboss", "EnemySlimeBoss"},
        {"p1_subterra_slimeboss", "EnemySlimeBoss"},
        {"p1_slime", "EnemySlime" },
        {"p1_slimeboss", "EnemySlimeBoss" },
        {"p1_anuri_slime", "EnemySlimeBoss" },
        {"p1_slug", "EnemyVarmint" },
        {"p1_spider", "EnemyJointCritter" },
        {"p1_crawlie", "EnemyCrawler" },
        {"p1_mech_crawler", "EnemyCrawler" },
        {"p1_nest", "EnemyNest" },
        {"p1_stealerbird", "EnemyStealerBird" },
        {"p1_harpy", "EnemyHarpy" },
        {"p1_toad", "EnemyGreenToad" },
        {"p1_rock_toad", "EnemyGreenToad" },
        {"p1_invisi_toad", "EnemyGreenToad" },
        {"p1_viking", "EnemyViking" },
        {"p1_wrecker", "EnemyWrecker" },
        {"p1_zombot_white", "EnemyZombot" },
        {"p1_zombot_red", "EnemyZombot" },
        {"p1_zombot_broken", "EnemyZombot" },
        {"p1_boss_toad", "EnemyP1BossToad"},
        {"p1_boss_drake", "EnemyP1BossDrake"},
        {"p1_boss_queen", "EnemyQueen"},
        {"p1_super_comp", "EnemySuperComputer"},
        {"p1_great_mother", "EnemyGreatMother"},
        {"p1_boss_kobold", "EnemyP1BossKobold"},
        {"p1_boss_kobold2", "EnemyP1BossKobold2"},
        {"p1_kobold_ship", "EnemyP1KoboldShip" },
        {"p1_phalanx", "EnemyPhalanx" },
        {"tester", "Tester" },

        {"p_hitswitch", "PuzzleHitSwitch" },
        {"p_liftdoor", "PuzzleLiftDoor" },
        {"p_conveyor", "PuzzleConveyor" },
        {"p_spawner", "PuzzleSpawner" },
        {"p_solidwall", "PuzzleSolidWall" },
        {"p_trapshooter", "PuzzleTrapShooter" },
        {"p_recycler", "PuzzleRecycler" },
        {"p_flag", "PuzzleMassChecker" },
        {"p_weightswitch", "PuzzleMassChecker" },
        {"p_tripwire", "PuzzleMassChecker" },
        {"p_triplaser", "PuzzleMassChecker" },
        {"p_triplaserblock", "PuzzleMassChecker" },
        {"p_fruit", "PuzzleFruit" },
        {"p_tumbleweed", "PuzzleFruit" },
        {"p_perro", "PuzzleAnimalLife" },
        {"p_puki", "PuzzleAnimalLife" },
        {"p_camel", "PuzzleAnimalLife" },
        {"p_dog", "PuzzleAnimalLife" },
        {"p_cat", "PuzzleAnimalLife" },
        {"p_bird", "PuzzleAnimalLifeSmall" },
        {"p_mouse", "PuzzleAnimalLifeSmall" },
        {"p_scorp", "PuzzleAnimalLifeSmall" },
        {"p_lizard", "PuzzleAnimalLifeSmall" },
        {"p_fallingplatform", "PuzzleMakeShiftOWP" },
        {"p_opening_menu", "OpeningMenu" },
        {"p_end_credits", "EndCredits" },

        {"p1_krill", "EnemyVarmint"},
        {"p1_shield_drone", "EnemyVarmint"},
        {"p1_poison_ooze", "EnemyCreep" },
        {"p1_lava_puddle", "EnemyCreep" },
        {"p1_tentacle", "EnemyTentacle" }
    };
    /// <summary>
    /// Capacity of the puzzle registration table and of the last-message table. Puzzle ids must
    /// therefore be 0 to 24, and at most 25 elements can be registered in one level.
    /// </summary>
    private const int NUM_PUZZLE_ELEMENTS = 25;
    /// <summary>
    /// Parallel arrays filled by _AddPuzzleElement: slot k holds a registered puzzle element and
    /// slot k of _puzzle_id_map holds its puzzle id. Several elements may share an id, and
    /// BroadcastPuzzleMsg activates all of them. The arrays are static so BroadcastPuzzleMsg can be
    /// called without an instance.
    /// </summary>
    private static IPuzzleElement[] _puzzle_interfaces = new IPuzzleElement[NUM_PUZZLE_ELEMENTS];
    private static int[] _puzzle_id_map = new int[NUM_PUZZLE_ELEMENTS];
    /// <summary>
    /// Last message broadcast for each puzzle id, indexed by the id. OpenLevel resets every slot to
    /// NONE, and a puzzle_initial_state object may preset slots while loading. BroadcastPuzzleMsg
    /// compares these values against the reroute instructions.
    /// </summary>
    public static PUZZLE_MSG[] _last_puzzle_messages = new PUZZLE_MSG[NUM_PUZZLE_ELEMENTS];
    /// <summary>
    /// Up to ten reroute instructions from puzzle_rerouter objects, stored from slot 0 without
    /// gaps. Each has the form "ids=messages==instructions", for example
    /// "3,4=SAW_TRUE,SAW_TRUE==...". The part after "==" goes to PT2.GIS_ProcessInstructions once
    /// every listed id's last message matches.
    /// </summary>
    private static string[] _puzzle_reroute_instructions = new string[10];
    /// <summary>
    /// Number of filled slots in the registration arrays. OpenLevel sets it back to 0 without
    /// clearing the arrays; entries past the count are ignored by BroadcastPuzzleMsg and
    /// overwritten by later registrations.
    /// </summary>
    private static int _puzzle_element_index = 0;

    /// <summary>
    /// Separator inside a DB.LAZY_OBJs entry; _HandleLazyObject splits on it into quest-log
    /// expression, object name and type string.
    /// </summary>
    private string[] LAZY_OBJ_SEPARATOR = new string[] { "/=/" };
    #endregion

    // ============================================================= MONOBEHAVIOR METHODS ==================================================== //

    private void Start()
    {
        // The component's transform is put at the world origin before the first level is read.
        // Start runs after Awake has created every pool, so OpenLevel can spawn. The common
        // projectiles are summoned only after the first level is open.
        transform.position = Vector3.zero;
        OpenLevel("game_start");
        _InstantiateCommonObjects();
    }

    private void Awake()
    {
        // Frame rate is capped at 60, and LeanTween is initialised with room for 200 simultaneous
        // tweens before any level code starts one.
        Application.targetFrameRate = 60;
        LeanTween.init(200);

        // initialize general area object pools
        animated_tile_prefab.CreatePool();
        // Each inspector prefab gets its pool here, before Start calls OpenLevel, because every
        // spawn during loading draws from these pools. Terrain starts with 30 instances and water
        // circles with 10; the rest use CreatePool's default.
        AONC_prefab.CreatePool();
        terrain_prefab.CreatePool(30);
        trigger_prefab.CreatePool();
        ai_zone_prefab.CreatePool();
        ladder_prefab.CreatePool();
        water_prefab.CreatePool();
        water_circle_prefab.CreatePool(10);
        liftable_prefab.CreatePool();
        npc_prefab.CreatePool();
        door_prefab.CreatePool();
        pipe_node_prefab.CreatePool();

        // Root folder of level files; a level named x is read from x.xml inside it.
        _level_path_prefix = Application.dataPath + "/StreamingAssets/Levels/";

        // Children are found by exact name. If no child is named "AllTiles Render Data", the loop
        // below throws NullReferenceException. A missing "Colliders" child leaves _colliders null,
        // so terrain pieces are spawned without a parent.
        Transform tile_renders_transform = null;
        foreach (Transform child in transform)
        {
            if (child.name == "AllTiles Render Data")
            {
                tile_renders_transform = child;
            }
            else if (child.name == "Colliders")
            {
                _colliders = child;
            }
        }
        // Six tile layer managers are built from the render children, stored in reverse order of
        // their names so that "Layer 5" sits at index 0 and "Layer 0" at index 5. Only "Layer 0"
        // is created with the second constructor argument set to true.
        tile_layers = new TileLayerManager[6];
        foreach (Transform child in tile_renders_transform)
        {
            if (child.name == "Layer 0")
            {
                tile_layers[5] = new TileLayerManager(child, true);
            }
            else if (child.name == "Layer 1")
            {
                tile_layers[4] = new TileLayerManager(child);
            }
            else if (child.name == "Layer 2")
            {
                tile_layers[3] = new TileLayerManager(child);
            }
            else if (child.name == "Layer 3")
            {
                tile_layers[2] = new TileLayerManager(child);
            }
            else if (child.name == "Layer 4")
            {
                tile_layers[1] = new TileLayerManager(child);
            }
            else if (child.name == "Layer 5")
            {
                tile_layers[0] = new TileLayerManager(child);
            }
        }
    }

    // ============================================================= BUTTONS ================================================================= //

    public void DebugCmd()
    {
        // Picks one of four messages by where Random.value (0 to 1) falls against the thresholds
        // 0.25, 0.5 and 0.75, so each message has the same chance; 0.6, for example, selects the
        // inventory-size message. The message is shown as a small item notice, and a common sound
        // effect plays at this component's position.
        float choice = UnityEngine.Random.value;
        string msg_dt = string.Empty;
        if (choice < .25f)
        {
            msg_dt = "You found a walnut!";
        }
        else if (choice < .50f)
        {
            msg_dt = "Your item was stolen!!";
        }
        else if (choice < .75f)
        {
            msg_dt = "Your inventory size has been increased!";
        }
        else
        {
            msg_dt = "Gale ponders the meaning of existence for a short while! \nShe has achieved a new understanding!";
        }

        PT2.display_messages.DisplayMessage(msg_dt, DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET);
        PT2.sound_g.PlayCommonSfx(133, transform.position);
    }

    /// <summary>
    /// Replaces the current level with new_level_name. Tweens are cancelled before their targets
    /// are recycled, pools and static tables are emptied, and the old tiles are cleared while
    /// curr_level_width and curr_level_height still describe the previous level. Only then does
    /// _LoadLevel read the new file. After it, missing lighting is patched, the save file is told
    /// to regenerate, and PT2.level_load_in_progress is cleared.
    /// </summary>
    public void OpenLevel(string new_level_name)
    {
        // The sentinel name "RETURN_FROM_MAP_BATTLE" reopens the level stored in
        // WorldMapFoeLogic.MAP_WHERE_BATTLE_OCCURRED. An end_door with map_battle_exit then places
        // the gale_script object at the stored battle coordinates.
        if (new_level_name == "RETURN_FROM_MAP_BATTLE")
        {
            new_level_name = WorldMapFoeLogic.MAP_WHERE_BATTLE_OCCURRED;// this kind of flaunts our codeing standard, but it's handy to have this here
        }
        PT2.map_name.ForceQuit();

        // Tweens on this object and on the two shared per-level tween holders are cancelled before
        // anything is recycled, so no running tween is left targeting an object about to be
        // reused.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(PT2.OBJ_CLR_ON_LVL_LOAD);
        LeanTween.cancel(LeanTween.OBJ_CLR_ON_LVL_LOAD);

        // untangle the animated tiles from the level
        List<AnimatedTileLogic> a_t_spawned_l = animated_tile_prefab.GetSpawned();
        // Every spawned animated tile is detached from its parent before the other pools are
        // recycled; the animated tile pool itself is recycled after the water objects.
        for (int i = 0; i < a_t_spawned_l.Count; i++)
        {
            a_t_spawned_l[i]._transform.parent = null;
        }

        // clean up most objects
        PT2.light_eng.RecycleAllLights();
        liftable_prefab.RecycleAll();
        water_prefab.RecycleAll();
        water_circle_prefab.RecycleAll();
        // The static list of water colliders with circles is emptied together with the water
        // pools, so it keeps no entries from the previous level.
        WaterLogic.colliders_with_circles.Clear();
        animated_tile_prefab.RecycleAll<AnimatedTileLogic>();
        for (int i = 0; i < _GIS_PAK_instruction_map.Length; i++) // don't trust that the last level had the same control scheme as THIS level
        {
            _GIS_PAK_instruction_map[i] = null;
        }

        // Emptied so GetControlledAnimTile returns null for any control id the new level does not
        // register.
        for (int i = 0; i < _AT_control_array.Length; i++)
        {
            _AT_control_array[i] = null;
        }
        AONC_prefab.RecycleAll<AONCLogic>();
        terrain_prefab.RecycleAll<TerrainLogic>();
        trigger_prefab.RecycleAll<TriggerLogic>();
        ai_zone_prefab.RecycleAll();
        ladder_prefab.RecycleAll();
        npc_prefab.RecycleAll();
        door_prefab.RecycleAll();
        pipe_node_prefab.RecycleAll();
        // The static pipe lookup by node id is nulled so only nodes written by the new level's
        // _HandlePipe calls are found.
        for (int i = 0; i < PipeNodeLogic.pipes_array.Length; i++)
        {
            PipeNodeLogic.pipes_array[i] = null;
        }
        // Every runtime-loaded prefab pool is recycled, but the prefabs stay in prefabs_in_memory;
        // a later 'memory' object decides which of them are destroyed.
        foreach (var kvp in prefabs_in_memory)
        {
            kvp.Value.RecycleAll();
        }
        // Water sort settings return to their defaults before the new level's water objects are
        // created.
        WaterLogic.effects_water_sort_num = -100;
        WaterLogic.effects_water_sort_layer = "bg_tiles";
        PT2.sound_g.StopAllLoopingAudio();
        PT2.item_gen.CleanAllObjects();
        PT2.p_g.CleanAllParticles();

        PT2.light_eng.SetTopTileLayerAlpha(1, 0);
        PT2.sprite_lib.save_circle.SetDown();
        // Only the count is reset; old entries in the registration arrays are overwritten as the
        // new level registers elements.
        _puzzle_element_index = 0;
        // Reroute slots are written from slot 0 without gaps, so a null slot 0 means there is
        // nothing to clear.
        if (_puzzle_reroute_instructions[0] != null)
        {// don't trust that the last level had the same control scheme as THIS level
            for (int i = 0; i < _puzzle_reroute_instructions.Length; i++)
            {
                _puzzle_reroute_instructions[i] = null;
            }
        }
        // Every puzzle id starts the new level with NONE; puzzle_initial_state objects read during
        // loading can then preset particular ids.
        for (int i = 0; i < _last_puzzle_messages.Length; i++)
        {// don't trust that the last level had the same control scheme as THIS level
            _last_puzzle_messages[i] = PUZZLE_MSG.NONE;
        }

        // determinate_randomizer starts each level at 0.
        determinate_randomizer = 0;
        // Clears the old tiles using the previous level's dimensions, which _LoadLevel overwrites
        // when it reads the new <map> element.
        _CleanUpTileLayers();
        PT2.director.CleanNameTransformMap();
        // Both flags are reset here and set again only by a 'lighting' object. Without one,
        // no_additional_lights stays true and the fallback lighting below is applied.
        _processed_lighting_tmx_obj = false;
        no_additional_lights = true;
        PT2.game_board.DismissOnLevelLoad();
        PT2.juicer.ReclaimAll_JSLs();
        // Default mode for the gale_script object. A map_objects layer switches it to MAP_MODE,
        // and an end_door with a 'mode' property sets its own mode while loading.
        PT2.gale_script.SetGaleModeOnLevelLoad(GALE_MODE.DEFAULT);

        // Load the new level
        _LoadLevel(new_level_name);

        // AUTO Lighting overidd
        if (_processed_lighting_tmx_obj == false)
        {// quick, we're missing lighting! patch it up
            // No 'lighting' object was processed, so the level gets black ambient light, white
            // light and the UNLIT shader.
            PT2.light_eng.SetLighting(Color.black, Color.white, LightEngine.LIGHTING.UNLIT, 0, true);
        }
        // The player's lighting-off setting is applied after any lighting the level set.
        if (OPT_LIGHTING_DISABLED == true)
        {
            PT2.light_eng.DisableLightingEffects(true);
        }

        // Trigger a regen to pick up any level specific file changes
        PT2.save_file.TriggerRegen();

        // done loading!
        time_level_loaded = Time.time;
        // Cleared only after loading, lighting patching and the save regeneration have finished;
        // time_level_loaded above records that moment in Time.time seconds.
        PT2.level_load_in_progress = false;
    }

    /// <summary>
    /// Summons fifteen projectiles at the origin, each set to PROJECTILE_TYPE.NONE, right after the
    /// first level opens. The loop variable only counts.
    /// </summary>
    private void _InstantiateCommonObjects()
    {
        const int NUM_DARTS = 15;
        for (int draconk = 0; draconk < NUM_DARTS; draconk++)
        {
            ProjectileLogic phyllo_dart = PT2.item_gen.SummonProjectile(Vector3.zero);
            phyllo_dart.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.NONE);
        }
    }

    /// <summary>
    /// Clears every tk2d layer over the area the previous level used. Rows are flipped the same way
    /// _DrawTileLayer writes them: with tile_map.height 128, file row j=0 is tk2d row 127 and j=3
    /// is row 124. A tile value of -1 empties the cell.
    /// </summary>
    private void _CleanUpTileLayers()
    {
        const int BATCH_CLR = -1;
        int y;
        int num_layers = tile_map.Layers.Length;
        int layer_num;
        for (int j = 0; j < curr_level_height; j++)
        {
            y = tile_map.height - 1 - j;
            for (int i = 0; i < curr_level_width; i++)
            {
                layer_num = 0;
                for (; layer_num < num_layers; layer_num++)
                {
                    tile_map.SetTile(i, y, layer_num, BATCH_CLR);
                }
            }
        }
    }

    /// <summary>
    /// Older enemy-spawning route for GIS instructions. args[1] picks the enemy type, the instance
    /// spawns at the origin, and the whole argument array is passed to its initializer. Only
    /// p1_slime and p1_drake are handled; any other type spawns nothing.
    /// </summary>
    public void GIS_CreateEnemyDeprec(string[] args)
    {
        GameObject summoned_enemy;

        //                                  type            x                       y
        // Instruction structure: summon enemy p1_slime    -5.5,128.5,0      0.0038,128.2,0
        switch (args[1])
        {
            //              ================================ == THESE SHOULDN'T GO THROUGH THIS ROUTE == ==================
            case "p1_slime":

                summoned_enemy = _SpawnGameObjectAndPoolDuringRuntime("EnemySlime", Vector3.zero);
                summoned_enemy.GetComponent<SlimeLogic>().GIS_InitializeP1Slime(args);
                break;

            case "p1_drake":

                summoned_enemy = _SpawnGameObjectAndPoolDuringRuntime("EnemyDrake", Vector3.zero);
                summoned_enemy.GetComponent<DrakeLogic>().GIS_InitializeP1Drake(args);
                break;
        }
    }

    /// <summary>
    /// Spawns an enemy for a GIS instruction at a given position. Only p1_toad is handled: args[2],
    /// when present, is passed as the second initializer argument. The toad's facing flag is true
    /// when the gale_interacter is to the right of the spawn position. Other types spawn nothing.
    /// </summary>
    public void GIS_CreateEnemyAtPosition(string[] args, Vector3 position)
    {
        GameObject summoned_enemy;

        //                             type           dir            aggroed      edge_alert     face_right
        // Instruction structure: summon enemy p1_toad sm_jump_left   aggroed      NULL           face_right
        string aggro_string = null;
        switch (args[1])
        {
            // 			================================ == THESE SHOULDN'T GO THROUGH THIS ROUTE == ==================	
            case "p1_toad":
                summoned_enemy = _SpawnGameObjectAndPoolDuringRuntime("EnemyGreenToad", position);
                aggro_string = args.Length > 2 ? args[2] : null;
                summoned_enemy.GetComponent<GreenToadLogic>().InitializeP1Toad(
                    null, aggro_string, 
                    PT2.gale_interacter.transform.position.x > position.x,
                    0,
                    "aggroed"
                );
                break;
        }
    }

    #region EnemyInitialization
    /// <summary>
    /// Returns a pooled instance of Resources/Prefabs/&lt;prefab_actual_name&gt;. The first request
    /// for a name loads the prefab, caches it in prefabs_in_memory and creates its pool; later
    /// requests spawn from that pool. The cache is static and only recycled by OpenLevel, so a
    /// prefab loaded here stays available in later levels until a 'memory' object removes it.
    /// </summary>
    public GameObject _SpawnGameObjectAndPoolDuringRuntime(string prefab_actual_name, Vector3 spawn_position)
    {
        if (prefabs_in_memory.ContainsKey(prefab_actual_name) == false)
        {
            prefabs_in_memory[prefab_actual_name] = (GameObject)Resources.Load("Prefabs/" + prefab_actual_name);
            prefabs_in_memory[prefab_actual_name].CreatePool();
        }

        GameObject final_spawn = prefabs_in_memory[prefab_actual_name].Spawn(spawn_position, Quaternion.identity);
        return final_spawn;
    }
    #endregion

    /// <summary>
    /// Spawns a run-time object of the requested kind at thing_position and returns its GameObject.
    /// Creature and puzzle kinds come from lazily loaded prefab pools. Liftable kinds come from
    /// liftable_prefab: each is given its BoxLogic.WHAT, reset to zero rotation and made to ignore
    /// every one-way collider collected so far. A kind with no case returns null.
    /// </summary>
    public GameObject CreateObjectAtRuntime(RUNTIME_OBJ runtime_obj, Vector3 thing_position, DIRECTION optional_direction = DIRECTION.NONE)
    {
        GameObject summoned_thing = null;
        BoxLogic liftable;
        switch (runtime_obj)
        {
            // The four fruit-like kinds all spawn the PuzzleFruit prefab. No case here calls an
            // initializer on a prefab spawn, so the caller configures the returned object.
            case RUNTIME_OBJ.P1_DURI_FRUIT:
            case RUNTIME_OBJ.P1_CACTI_BOMB:
            case RUNTIME_OBJ.P1_WRECKER_BOMB:
            case RUNTIME_OBJ.P1_TUMBLEWEED:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("PuzzleFruit", thing_position);
                break;

            case RUNTIME_OBJ.P1_CRAWLER_BUG:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyCrawler", thing_position);
                break;

            case RUNTIME_OBJ.P1_TROLL:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyTroll", thing_position);
                break;

            case RUNTIME_OBJ.P1_HARPY:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyHarpy", thing_position);
                break;

            case RUNTIME_OBJ.P1_BORG:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyBorg", thing_position);
                break;

            case RUNTIME_OBJ.P1_SPEARKNIGHT:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemySpearKnight", thing_position);
                break;

            case RUNTIME_OBJ.P1_BOWKNIGHT:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyBowKnight", thing_position);
                break;

            case RUNTIME_OBJ.P1_VIKING:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyViking", thing_position);
                break;

            case RUNTIME_OBJ.P1_NINJA:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyNinja", thing_position);
                break;

            case RUNTIME_OBJ.P1_SLIME:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemySlime", thing_position);
                break;

            case RUNTIME_OBJ.P1_KRILL:
            case RUNTIME_OBJ.P1_AVIAD:
            case RUNTIME_OBJ.P1_SHIELD_DRONE:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyVarmint", thing_position);
                break;

            case RUNTIME_OBJ.P1_BIRD:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("PuzzleAnimalLifeSmall", thing_position);
                break;

            case RUNTIME_OBJ.P1_CREEP:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyCreep", thing_position);
                break;

            case RUNTIME_OBJ.P1_TENTACLE:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyTentacle", thing_position);
                break;

            case RUNTIME_OBJ.P1_DUG_ROCK:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("PuzzleMakeShiftOWP", thing_position);
                break;

            case RUNTIME_OBJ.P1_FLYING_MINE:
            case RUNTIME_OBJ.P1_ROLLO_MINE:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyMine", thing_position);
                break;

            case RUNTIME_OBJ.P1_EASY_TURRET:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyTurret", thing_position);
                break;

            case RUNTIME_OBJ.P1_ZOMBOT:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyZombot", thing_position);
                break;

            case RUNTIME_OBJ.P1_FLYING_SCRAPPER:
            case RUNTIME_OBJ.P1_BEAM_DRONE:
            case RUNTIME_OBJ.P1_BIT_BOT:
            case RUNTIME_OBJ.P1_SAW_BOT:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyRobotFlyer", thing_position);
                break;

            case RUNTIME_OBJ.P1_FLAG:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("PuzzleMassChecker", thing_position);
                break;

            case RUNTIME_OBJ.P1_TARGET:
                summoned_thing = _SpawnGameObjectAndPoolDuringRuntime("EnemyShootTarget", thing_position);
                break;

            // The one-way collider ignore is needed here because
            // _TurnOffCollisionsBetweenLiftablesAndOwps only runs at the end of loading. The box
            // or circle collider is chosen to match the kind; P1_GALE_BOMB uses the box collider.
            case RUNTIME_OBJ.P1_GALE_BOMB:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_GALE_BOMB);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._box_collider);

                summoned_thing = liftable.gameObject;
                break;
            // P2_DANDY_ATTACHED and TEST_BATTERY use the circle collider for the ignore; the wood,
            // pot, scrap and metal kinds below use the box collider.
            case RUNTIME_OBJ.P2_DANDY_ATTACHED:

                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P2_DANDY_ATTACHED);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._circle_collider);
                summoned_thing = liftable.gameObject;
                break;

            case RUNTIME_OBJ.TEST_BATTERY:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_BATTERY);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._circle_collider);

                summoned_thing = liftable.gameObject;
                break;

            case RUNTIME_OBJ.P1_WOOD_S:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_WOOD_S);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._box_collider);

                summoned_thing = liftable.gameObject;
                break;

            case RUNTIME_OBJ.P1_SPHERE_POT_S:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_SPHERE_POT_S);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._box_collider);

                summoned_thing = liftable.gameObject;
                break;

            case RUNTIME_OBJ.P1_WOOD_L:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_WOOD_L);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._box_collider);

                summoned_thing = liftable.gameObject;
                break;

            case RUNTIME_OBJ.P1_SCRAP_L:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_SCRAP_L);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._box_collider);

                summoned_thing = liftable.gameObject;
                break;

            case RUNTIME_OBJ.P1_METAL_L:
                liftable = liftable_prefab.Spawn(thing_position);
                liftable.MasterSetWhat(BoxLogic.WHAT.P1_METAL_L);
                liftable._transform.eulerAngles = Vector3.zero;
                _ResolveNewOWPCollider(liftable._box_collider);

                summoned_thing = liftable.gameObject;
                break;
        }

        return summoned_thing;
    }

    #region ANIMATED_TILE_CONTROL
    /// <summary>
    /// Returns the Animator registered under this control id by an animated tile in the current
    /// level, or null if none was. An index outside 0 to 63 throws.
    /// </summary>
    public Animator GetControlledAnimTile(int index)
    {
        return _AT_control_array[index];
    }
    #endregion

    // ========================================================== LEVEL GENERATION ============================================================= //

    private XmlReader TestMethod2(string level_name)
    {
        // Opens a reader over a file in the Levels folder, using the name exactly as given with
        // its extension, after reading the whole file into memory. The caller owns the returned
        // reader and must close it.
        string level_path_prefix = Application.dataPath + "/StreamingAssets/Levels/";
        string level_path = level_path_prefix + level_name;
        byte[] data = System.IO.File.ReadAllBytes(level_path);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(data);
        XmlReader jeff = XmlReader.Create(stream);
        return jeff;
    }
    /// <summary>
    /// Reads &lt;level&gt;.xml in one forward pass. The name is lowercased first, so the file name
    /// on disk must be lowercase on case-sensitive file systems. The whole file is loaded into
    /// memory and wrapped in an XmlReader. The reader's position is shared with every handler
    /// called below, so each handler must leave it at the end of its own layer for the next layer
    /// to be found.
    /// </summary>
    private void _LoadLevel(string new_level_name)
    {
        level_name = new_level_name.ToLower(); // level_name is automatically forced to lowercase just to avoid a lot of potential errors (and the fact that you SHOULD be using lower case in the first place)
        string level_path_prefix = Application.dataPath + "/StreamingAssets/Levels/";
        string level_path = level_path_prefix + level_name + ".xml";
        byte[] data = System.IO.File.ReadAllBytes(level_path);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(data);
        XmlReader xml = XmlReader.Create(stream);

        // The one-way collider list is rebuilt for every level, starting with the javelin
        // colliders below.
        if (one_way_colliders.Count > 0)
        {
            one_way_colliders.Clear();
        }

        // set up javelin collisions
        for (int i = 0; i < 2; i++)
        {
            // The loop asks for the javelin tool twice. Each returned object gets
            // DisableJavelinOWP(false), and its EdgeCollider2D is added to the one-way list.
            GameObject javelin_obj = PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.P1_JAVELIN_TOOL);
            javelin_obj.GetComponent<MakeShiftOWPLogic>().DisableJavelinOWP(false);

            one_way_colliders.Add(javelin_obj.GetComponent<EdgeCollider2D>()); // if you need to add the javelin dirt collisions, you can do it here!
        }

        // tile_layer_count is the index of the next drawn tile layer, used for both tile_map and
        // tile_layers. Front and back layers keep separate sort orders that step by 5 (0, 5, 10
        // ...). obj_layer_counter counts every objectgroup so the meta layer can be required to
        // come first.
        int tile_layer_count = 0;
        int fg_sort_order = 0;
        int bg_sort_order = 0;
        int obj_layer_counter = 0;
        // Only element nodes are examined. 'map' and 'layer' are handled inline and then continue
        // with the next node. 'objectgroup' leaves the switch to be dispatched by its name below.
        // Every other element is skipped, including the objects of layers no handler claimed.
        while (xml.Read())
        {
            if (xml.NodeType == XmlNodeType.Element)
            {
                switch (xml.Name)
                {
                    // ========================================== LEVEL ====================================== //
                    case "map":
                        // Level size in tiles; Int32.Parse throws if either attribute is missing.
                        curr_level_width = Int32.Parse(xml.GetAttribute("width"));
                        curr_level_height = Int32.Parse(xml.GetAttribute("height"));
                        continue;

                    // ============================================= LAYERS ========================================== //
                    case "layer":
                        // The reader reports whitespace nodes, so the two Read calls step over the
                        // whitespace after <layer> onto its first child element, either
                        // <properties> or <data>. This relies on the file being indented.
                        string layer_name = xml.GetAttribute(_NAME);
                        xml.Read();//SWIPE DAT OPENING PROPERTIES NODE
                        xml.Read();//SWIPE THE INITIAL BRACKET
                        bool add_tiles_from_layer = true;
                        // Layer properties are read until the <data> element. Property nodes
                        // without a name, such as whitespace and closing tags, are skipped; 'ql'
                        // is the only allowed property and any other name throws. A false
                        // quest-log expression only marks the layer as not drawn, and reading
                        // carries on so the reader still reaches <data>.
                        if (xml.NodeType == XmlNodeType.Element && xml.Name == _PROPERTIES)
                        {
                            while (xml.Read())
                            {
                                if (xml.Name == _DATA)
                                {
                                    break;
                                }
                                string _attr_name = xml.GetAttribute(_NAME);
                                if (string.IsNullOrEmpty(_attr_name))
                                {
                                    continue;
                                }
                                else if (_attr_name == "ql")
                                { // QuestLog
                                    if (PT2.save_file.QL_EvaluateExpression(xml.GetAttribute(_VALUE)) == true)
                                    {// evaluated successfully
                                        continue;
                                    }
                                    else
                                    {// evaluation failed
                                        add_tiles_from_layer = false;
                                    }
                                }
                                else
                                {
                                    throw new System.Exception("Encountered unrecognized 'graphic tile layer' property. Culprit: " + _attr_name);
                                }

                            }
                        }
                        // ReadString returns the base64 text of the zlib-compressed tile ids. Only
                        // layers whose names start with "front" or "back" are drawn. A layer whose
                        // ql failed, or whose name matches neither prefix, is skipped without
                        // taking a layer index. For example, layers back_a, back_b and front_a get
                        // indices 0, 1 and 2, with back orders 0 and 5 and front order 0.
                        if (xml.NodeType == XmlNodeType.Element && xml.Name == _DATA)
                        {
                            //<data>zlib base64 data</data>
                            string level_string_data = xml.ReadString();
                            if (layer_name.StartsWith("front"))
                            {
                                if (add_tiles_from_layer) // QL
                                {
                                    _DrawTileLayer(level_string_data, tile_layer_count, GL.sort_layer_fg_tiles, fg_sort_order);
                                    tile_layer_count++;
                                    fg_sort_order += 5;
                                }
                            }
                            else if (layer_name.StartsWith("back"))
                            {
                                if (add_tiles_from_layer) // QL
                                {
                                    _DrawTileLayer(level_string_data, tile_layer_count, GL.sort_layer_bg_tiles, bg_sort_order);
                                    tile_layer_count++;
                                    bg_sort_order += 5;
                                }
                            }
                        }
                        continue;
                    // ============================================= END DATA SECTION ================================ //

                    case _OBJECTGROUP:
                        // An objectgroup leaves the switch so its name can choose a handler below.
                        break;
                    default:
                        continue;
                }

                // Every objectgroup is counted, recognised or not, which is how 'meta' is required
                // to be the first group. A group name matching no branch is left to the outer
                // loop, whose switch skips its objects. An objectgroup without a name attribute
                // throws NullReferenceException at the first StartsWith check.
                string level_node_name = xml.GetAttribute(_NAME);
                obj_layer_counter++;
                if (level_node_name == "solid_collisions")
                {
                    _CreateLevelCollisions(xml);
                }
                else if (level_node_name == "meta")
                {
                    // obj_layer_counter was just incremented, so 1 means no other objectgroup came
                    // before this one.
                    if (obj_layer_counter != 1)
                        throw new System.Exception("'meta' layer must occur first in TMX file!");
                    _ConfigureMetaLayer(xml);
                }
                else if (level_node_name.StartsWith("animated"))
                {
                    // Any group whose name starts with "animated" is read as animated tiles, so
                    // several such layers are allowed.
                    _CreateAnimatedTiles(xml);
                }
                else if (level_node_name == "map_objects")
                {
                    _CreateMapObjects(xml);
                }
                else if (level_node_name == "map_terrain")
                {
                    // World-map terrain uses the same shape rules as solid_collisions but gives
                    // each piece world-map terrain properties.
                    _CreateMapTerrain(xml);
                }
                else if (level_node_name.StartsWith("objects"))
                {
                    // allow more than 1 object layer :)
                    _CreateLevelObjects(xml, level_node_name);
                }
                else if (level_node_name == "zones")
                {
                    // Only AIZ objects are read from 'zones'; _CreateZones throws if it finds
                    // none.
                    _CreateZones(xml);
                }
            } // end of level node check
        } // while loop

        // After the pass, the reader is closed and the tk2d map is built once from all the SetTile
        // calls. Each tile layer manager then commits its sort layer and order. Finally, liftables
        // spawned during loading are made to ignore the one-way colliders collected along the way.
        xml.Close();
        tile_map.Build(true);
        foreach (var l in tile_layers)
        {
            l.CommitSortLayerAndNumber();
        }

        _TurnOffCollisionsBetweenLiftablesAndOwps();
    }
    /// <summary>
    /// Makes one collider ignore every one-way collider of the current level. Colliders created
    /// after loading need this call, and CreateObjectAtRuntime makes it, because the bulk pass at
    /// the end of _LoadLevel has already run.
    /// </summary>
    public void _ResolveNewOWPCollider(Collider2D c)
    {
        foreach (EdgeCollider2D col2d in one_way_colliders)
        {
            Physics2D.IgnoreCollision(c, col2d);
        }
    }
    /// <summary>
    /// For every BoxLogic in the scene, ignores collisions between the box's collider (box or
    /// circle, chosen by _is_box) and each one-way collider. FindObjectsOfType returns only active
    /// objects, so inactive boxes are not covered. The work grows with boxes times colliders.
    /// </summary>
    private void _TurnOffCollisionsBetweenLiftablesAndOwps()
    {
        BoxLogic[] boxes_arr = FindObjectsOfType<BoxLogic>();
        foreach (EdgeCollider2D col2d in one_way_colliders)
        {
            for (int i = 0; i < boxes_arr.Length; i++)
            {
                if (boxes_arr[i]._is_box == true)
                    Physics2D.IgnoreCollision(boxes_arr[i]._box_collider, col2d);
                else
                    Physics2D.IgnoreCollision(boxes_arr[i]._circle_collider, col2d);
            }
        }
    }
    /// <summary>
    /// Reads a world-map object layer. Entering it switches the gale_script object to MAP_MODE and
    /// clears object codes, the director's variable integer map, and loose projectiles and pickups.
    /// An optional layer-level ql property skips the whole layer when it fails. Only door,
    /// end_door, npc and trigger objects are allowed; any other name throws.
    /// </summary>
    private void _CreateMapObjects(XmlReader reader)
    {
        PT2.gale_script.SetGaleModeOnLevelLoad(GALE_MODE.MAP_MODE);
        PT2.save_file.ClearObjectCodes();
        PT2.director.ClearVariableIntegerMap();
        PT2.item_gen.CleanUpProjectilesAndPickups();

        // Layer properties, when present, come before the objects. The inner loop reads property
        // nodes until the closing </properties> tag, whose name is also "properties".
        while (reader.Read())
        { // objectgroup properties
            if (reader.Name == _PROPERTIES)
            {// "properties"
                while (reader.Read())
                {// properties have their own child nodes
                    if (reader.Name == _PROPERTIES)
                    {// </properties>
                        break;
                    }
                    string _attr_name = reader.GetAttribute(_NAME);
                    if (string.IsNullOrEmpty(_attr_name))
                    {
                        continue;
                    }
                    else if (_attr_name == "ql")
                    { // QuestLog
                        if (PT2.save_file.QL_EvaluateExpression(reader.GetAttribute(_VALUE)) == true)
                        {// evaluated successfully
                            continue;
                        }
                        else
                        {// evaluation failed
                            // A false ql reads forward to the first node named objectgroup, the
                            // layer's closing tag, and returns there. None of the layer's objects
                            // are created, and the outer pass resumes after this layer.
                            while (reader.Read())
                            {
                                if (reader.Name == _OBJECTGROUP)
                                {// we gotta bail
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new System.Exception("Encountered unrecognized top-level 'object_ground' property. Culprit: " + _attr_name);
                    }

                }
            }
            // The closing objectgroup tag ends the layer; returning here leaves the reader on it,
            // so _LoadLevel reads the node after it.
            if (reader.Name == _OBJECTGROUP)
            {
                return;
            }
            string level_node_name = reader.GetAttribute(_NAME);
            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT)
            {
                if (level_node_name == "door")
                {
                    _HandleDoor(reader);
                }
                else if (level_node_name == "end_door")
                {
                    _HandleEndDoor(reader);
                }
                else if (level_node_name == "npc")
                {
                    _HandleNPC(reader);
                }
                else if (level_node_name == "trigger")
                {
                    _HandleTrigger(reader);
                }
                else
                {
                    throw new System.Exception("WARNING: Found an weird object definition in 'map_objects' layer. Could not create object: " + level_node_name);
                }
            }
        }

    }
    /// <summary>
    /// Reads world-map terrain pieces. Objects without a width attribute are polygons or polylines
    /// and the rest are rectangles; both get world-map terrain properties instead of the normal
    /// extra properties.
    /// </summary>
    private void _CreateMapTerrain(XmlReader reader)
    {
        while (reader.Read())
        {
            if (reader.Name == _OBJECTGROUP)
            {
                return;
            }
            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT)
            {
                if (reader.GetAttribute("width") == null)
                {// it's poly if no width
                    _Create2DPolygonCollider(reader, true);
                }
                else
                {
                    _CreateRectangleCollider(reader, true);//it's not poly
                }
            }
        }
    }
    /// <summary>
    /// Reads an 'animated' layer of AT objects, with the same optional ql property handling as the
    /// object layers. Every object in it must be named "AT" or start with "AT_"; other names throw.
    /// </summary>
    private void _CreateAnimatedTiles(XmlReader reader)
    {
        int num_objs = 0;
        while (reader.Read())
        {
            if (reader.Name == _PROPERTIES)
            {// "properties"
                while (reader.Read())
                {// properties have their own child nodes
                    if (reader.Name == _PROPERTIES)
                    {// </properties>
                        break;
                    }
                    string _attr_name = reader.GetAttribute(_NAME);
                    if (string.IsNullOrEmpty(_attr_name))
                    {
                        continue;
                    }
                    else if (_attr_name == "ql")
                    { // QuestLog
                        if (PT2.save_file.QL_EvaluateExpression(reader.GetAttribute(_VALUE)) == true)
                        {// evaluated successfully
                            continue;
                        }
                        else
                        {// evaluation failed
                            while (reader.Read())
                            {
                                if (reader.Name == _OBJECTGROUP)
                                {// we gotta bail
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new System.Exception("Encountered unrecognized top-level 'animated' property. Culprit: " + _attr_name);
                    }

                }
            }
            // The layer must contain at least one object. This loop stops at the first node named
            // objectgroup. If an empty layer is written as a self-closing element, that node is
            // the next layer's opening tag, and that layer would be swallowed here, so an empty
            // layer throws.
            if (reader.Name == _OBJECTGROUP)
            {
                if (num_objs == 0)
                {
                    throw new System.Exception("Animated Objects layer contains no objects! This puts the parser in a bad state and messes up the level loading!");
                }
                return;
            }
            string level_node_name = reader.GetAttribute(_NAME);
            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT)
            {
                num_objs++;
                if (level_node_name == "AT")
                { // animated_tile -- should only be in ANIMATED_TILE layer
                    __CreateAnimatedTile(reader);
                }
                else if (level_node_name.StartsWith("AT_"))
                {
                    __CreateAnimatedTile(reader);
                }
                else
                {
                    throw new System.Exception("Unrecognized object found in 'animated' layer: " + level_node_name);
                }
            }

        }
    }
    /// <summary>
    /// Reads a general object layer and dispatches each named &lt;object&gt; element by its name.
    /// Layer-level ql handling matches the other object layers, and an empty layer throws as in
    /// _CreateAnimatedTiles. An object name with no branch returns at once, leaving the rest of the
    /// layer to _LoadLevel's loop, which skips those objects. _HandleLazyObject also calls this
    /// with a one-object reader that ends without an objectgroup node.
    /// </summary>
    private void _CreateLevelObjects(XmlReader reader, string layer_name = null)
    {
        int num_objs = 0;
        while (reader.Read())
        {
            if (reader.Name == _PROPERTIES)
            {// "properties"
                while (reader.Read())
                {// properties have their own child nodes
                    if (reader.Name == _PROPERTIES)
                    {// </properties>
                        break;
                    }
                    string _attr_name = reader.GetAttribute(_NAME);
                    if (string.IsNullOrEmpty(_attr_name))
                    {
                        continue;
                    }
                    else if (_attr_name == "ql")
                    { // QuestLog
                        if (PT2.save_file.QL_EvaluateExpression(reader.GetAttribute(_VALUE)) == true)
                        {// evaluated successfully
                            continue;
                        }
                        else
                        {// evaluation failed
                            while (reader.Read())
                            {
                                if (reader.Name == _OBJECTGROUP)
                                {// we gotta bail
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new System.Exception("Encountered unrecognized top-level 'object_ground' property. Culprit: " + _attr_name);
                    }

                }
            }
            if (reader.Name == _OBJECTGROUP)
            {
                if (num_objs == 0)
                {
                    throw new System.Exception("An 'Objects' layer contained no objects! This puts the parser in a bad state and messes up the level loading!");
                }
                return;
            }
            string level_node_name = reader.GetAttribute(_NAME);

            // Nodes without a name attribute, such as whitespace, closing tags and <polygon>
            // children, are passed over.
            if (level_node_name == null)
            {
                continue;// node doesn't have a < name > attribute
            }
            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT)
            {
                num_objs++;
                if (level_node_name == "door")
                {
                    _HandleDoor(reader);
                }
                else if (level_node_name == "end_door")
                {
                    _HandleEndDoor(reader);
                }
                else if (level_node_name == "L")
                {
                    _HandleLiftableObject(reader);
                }
                else if (level_node_name == "npc")
                {
                    _HandleNPC(reader);
                }
                else if (level_node_name == "loot")
                {
                    _HandleLoot(reader);
                }
                else if (level_node_name == "pipe")
                {
                    _HandlePipe(reader);
                }
                else if (level_node_name == "bulb")
                {
                    // bulb, bulb2 and spotlight share _CreateLightObject; the two flags choose the
                    // preset defaults and how the light is placed.
                    _CreateLightObject(reader, true, false);
                }
                else if (level_node_name == "bulb2")
                {
                    _CreateLightObject(reader, false, true);
                }
                else if (level_node_name == "spotlight")
                {
                    _CreateLightObject(reader, false, false);
                }
                else if (level_node_name == "trigger")
                {
                    _HandleTrigger(reader);
                }
                else if (level_node_name == "LZ")
                {// lazy load
                    // LZ objects are expanded from DB.LAZY_OBJs and fed back through this method.
                    _HandleLazyObject(reader);
                }
                else if (level_node_name == "ladder")
                {
                    _HandleLadder(reader);
                }
                else if (level_node_name == "water")
                {
                    _HandleWater(reader);
                }

                else if (level_node_name == "enemy")
                {
                    _HandleEnemy(reader);
                }
                else if (level_node_name == "puzzle")
                {
                    _HandlePuzzleObject(reader);
                }
                else if (level_node_name == "AONC")
                {
                    _HandleAONC(reader);
                }
                else if (level_node_name == "spike")
                {
                    _HandleSpike(reader);
                }
                else if (level_node_name == "save_point")
                {
                    _HandleSavePoint(reader);
                }
                else if (level_node_name == "tutorial_trigger")
                {
                    _HandleTutorialTrigger(reader);
                }
                else if (level_node_name == "block_field")
                {
                    _HandleBlockField(reader);
                }
                else if (level_node_name == "puzzle_rerouter")
                {
                    _HandlePuzzleRerouter(reader);
                }
                else if (level_node_name == "puzzle_initial_state")
                {
                    _HandlePuzzleInitialState(reader);
                }
                else if (level_node_name == "particle_emitter")
                {
                    _HandleParticleEmitter(reader);
                }
                else if (level_node_name == "AIZ")
                {
                    __CreateRectangleAIZone(reader);
                }
                else if (level_node_name == "song_field")
                {
                    _CreateSongField(reader);
                }
                else if (level_node_name == "lighting")
                {
                    _HandleLighting(reader);
                }
                else if (level_node_name == "AT")
                { // animated_tile -- should only be in ANIMATED_TILE layer
                    __CreateAnimatedTile(reader);
                }
                else if (level_node_name.StartsWith("AT_"))
                {
                    __CreateAnimatedTile(reader);
                }
                else if (level_node_name == "P_PLAT")
                {
                    _HandlePhalanxDataPoint(reader, true);
                }
                else if (level_node_name == "P_TRAV")
                {
                    _HandlePhalanxDataPoint(reader, false);
                }
                else if (level_node_name == "memory_add")
                {
                    _HandleMemory(reader, true);
                }
                else
                {
                    // An unrecognised object name ends this layer's handling here rather than
                    // throwing.
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Reads the 'meta' layer, which _LoadLevel requires to be the first objectgroup. It holds
    /// camera configs, music, memory and level art objects, plus triggers, rerouters, particle
    /// emitters and lighting. Unlike the general object layer, an unknown name throws, and an empty
    /// layer throws once its closing tag is reached.
    /// </summary>
    private void _ConfigureMetaLayer (XmlReader reader) {
        int num_obs = 0;
        bool build_lutz = false;
        while (reader.Read()) {
            if (reader.Name == _OBJECTGROUP) {
                if (num_obs == 0) {
                    throw new System.Exception("Camera Objects layer contains no configs! This puts the parser in a bad state and messes up level loading!");
                }
                return;
            }
            string level_node_name = reader.GetAttribute(_NAME);

            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT) {
                num_obs++;
                if (level_node_name == "config") {
                    _HandleCamConfig(reader);
                }
                else if (level_node_name == "trigger") {
                    // this has been intentionally placed here instead of the Level Objects layer. LEGACY SUPPORT FOR LEVELS BUILT WITH TRIGGERS IN CAM LAYER
                    _HandleTrigger(reader);
                }
                else if (level_node_name == "puzzle_rerouter") {
                    _HandlePuzzleRerouter(reader);
                }
                else if (level_node_name == "particle_emitter") {
                    _HandleParticleEmitter(reader);
                }
                else if (level_node_name == "level_art") {
                    _HandleLevelArt(reader);
                }
                else if (level_node_name == "lighting") {
                    _HandleLighting(reader);
                }
                else if (level_node_name == "music") {
                    _HandleMusic(reader);
                }
                else if (level_node_name == "memory") {
                    _HandleMemory(reader);
                }
                else if (level_node_name == "memory_add") {
                    _HandleMemory(reader, true);
                }
                else if (level_node_name == "GIS_PACK") {
                    // A second GIS_PACK object in the meta layer throws; build_lutz records that
                    // one was already processed.
                    if (build_lutz == true) {
                        throw new System.Exception("More than 1 GIS_PACK TMX object found in level file!");
                    }
                    __Process_GIS_PACK(reader);
                    build_lutz = true;
                }
                else {
                    throw new System.Exception("ERROR: Found an weird meta object layer definition. Could not create object: " + level_node_name);
                }
            }
        }
    }
    /// <summary>
    /// Reads solid_collisions. Objects without a width attribute become polygon or edge colliders
    /// and the rest become rectangles; all are parented under the Colliders child and given their
    /// type string as extra properties. This layer has no empty check.
    /// </summary>
    private void _CreateLevelCollisions(XmlReader reader)
    {
        while (reader.Read())
        {
            if (reader.Name == _OBJECTGROUP)
            {
                return;
            }
            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT)
            {
                if (reader.GetAttribute("width") == null)
                {// it's poly if no width
                    _Create2DPolygonCollider(reader);
                }
                else
                {
                    _CreateRectangleCollider(reader);//it's not poly
                }
            }
        }
    }
    // CREATES THE AIZones
    private void _CreateZones(XmlReader reader)
    {
        // Reads the 'zones' layer; only objects named AIZ are created and others are skipped. The
        // layer must contain at least one AIZ, or it throws after its closing tag is reached.
        int num_obs = 0;
        while (reader.Read())
        {
            if (reader.Name == _OBJECTGROUP)
            {
                break;
            }
            string level_node_name = reader.GetAttribute(_NAME);

            if (reader.NodeType == XmlNodeType.Element && reader.Name == _OBJECT && level_node_name == "AIZ")
            {
                num_obs++;
                __CreateRectangleAIZone(reader);
            }
        }
        if (num_obs == 0)
        {
            throw new System.Exception("'zones' object layer is empty! That will cause parsing issues!");
        }
    }

    /// <summary>
    /// Spawns an animated tile from the pool at the given position without configuring it; the
    /// caller sets it up, and OpenLevel recycles it with the rest.
    /// </summary>
    public AnimatedTileLogic GetAnimatedTile(Vector3 tile_location)
    {
        AnimatedTileLogic a_t = animated_tile_prefab.Spawn(tile_location);
        return a_t;
    }

    #region LEVEL_OBJECT_CREATORS
    /// <summary>
    /// Creates one animated tile from an object's type string of the form "key=value;key=value".
    /// Exactly one of anim, item/loot or sprite must give the graphic index; a second one throws. A
    /// missing type attribute or a false ql returns null without spawning. With creating_AONC true,
    /// unknown keys are ignored instead of throwing. For example,
    /// "anim=12;sort=fg_tiles,20;scale=adapt" on a 48x32 object plays animation 12 on sort layer
    /// fg_tiles, order 20, scaled to (3, 2, 1).
    /// </summary>
    private AnimatedTileLogic __CreateAnimatedTile(XmlReader reader, bool creating_AONC = false)
    {
        // The position is the centre of the object's rectangle, so AT objects need width and
        // height attributes.
        Vector3 pos = _GetTransformPosition(reader);
        int anim_to_play = -1, item_gfx = -1, sprite_gfx = -1;
        bool one_gfx_only = false;
        float angle = 0;
        Color color = Color.white;
        float alpha = 1f;
        float spd = 1f;
        string sort_layer = "bg_tiles";
        int order = 10;
        Vector3 scale = Vector3.one;
        string name_string = null;
        int controller_id = -1;
        string type_string = reader.GetAttribute("type");
        bool use_all_bright = false;
        string effect_to_attach = null;
        bool effect_starts_off = false;

        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                // Each property is split on '='. A key without '=' gives a one-element array, so
                // keys that read yamenu[1] throw IndexOutOfRangeException, while flag keys such as
                // use_all_bright need no value.
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "anim":
                        if (one_gfx_only == true)
                        {
                            throw new System.Exception("'AT' (Animated Tile) object can only have its graphics type set once!");
                        }
                        anim_to_play = Int32.Parse(yamenu[1]);
                        one_gfx_only = true;
                        break;

                    case "item":
                    case "loot":
                        if (one_gfx_only == true)
                        {
                            throw new System.Exception("'AT' (Animated Tile) object can only have its graphics type set once!");
                        }
                        item_gfx = Int32.Parse(yamenu[1]);
                        one_gfx_only = true;
                        break;

                    case "sprite":
                        if (one_gfx_only == true)
                        {
                            throw new System.Exception("'AT' (Animated Tile) object can only have its graphics type set once!");
                        }
                        sprite_gfx = Int32.Parse(yamenu[1]);
                        one_gfx_only = true;
                        break;

                    case "ql":
                        if (PT2.save_file.QL_EvaluateExpression(yamenu[1]) == false)
                        {
                            return null;
                        }
                        break;

                    case "angle":
                        angle = Single.Parse(yamenu[1]);
                        break;

                    case "control_id":
                        controller_id = Int32.Parse(yamenu[1]);
                        break;
                    // 'sort' sets both layer and order from "layer,order", while 'sort_name' and
                    // 'order' set them one at a time; whichever comes later in the string wins.
                    case "sort":
                        // need to stop using strings for this global value some day!
                        var two = yamenu[1].Split(',');
                        sort_layer = two[0];
                        order = int.Parse(two[1]);
                        break;
                    case "sort_name":
                        // need to stop using strings for this global value some day!
                        sort_layer = yamenu[1];
                        break;
                    case "order":
                        order = int.Parse(yamenu[1]);
                        break;
                    case "color":
                        color = GL.C_HexToColor(yamenu[1]);
                        break;
                    case "alpha":
                        alpha = float.Parse(yamenu[1]);
                        break;
                    case "spd":
                        spd = float.Parse(yamenu[1]);
                        break;
                    case "scale":
                        // 'scale=adapt' stretches the tile to the object's size in tiles, so a
                        // 48x32 pixel object gives (3, 2, 1). Any other value is parsed by
                        // PT2.GIS_ParseVec.
                        if (yamenu[1] == "adapt")
                        { // ADAPT ( automatically fills the width and height of this object ) 
                            float _x = float.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
                            float _y = float.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;
                            scale = new Vector3(_x, _y, 1f);
                        }
                        else
                        {
                            scale = PT2.GIS_ParseVec(yamenu[1]);
                        }
                        break;
                    case _NAME:
                        name_string = yamenu[1];
                        break;
                    case "use_all_bright":
                        use_all_bright = true;
                        break;
                    case "effect":
                        effect_to_attach = yamenu[1];
                        break;
                    case "effect_starts_off":
                        effect_starts_off = true;
                        break;
                    default:
                        if (creating_AONC == false)
                        {
                            throw new System.Exception("Unrecognized property requested of AT (Animated Tile). Culprit: " + yamenu[0]);
                        }
                        break;
                }
            }
        }
        else
        {
            return null;
        }

        AnimatedTileLogic obj = animated_tile_prefab.Spawn(pos);

        // A control id registers the tile's Animator for GetControlledAnimTile; a later tile with
        // the same id replaces the earlier one.
        if (controller_id != -1)
        {
            _AT_control_array[controller_id] = obj.anim;
        }

        if (one_gfx_only == false)
        {
            throw new System.Exception("AT (Animated Tile) needs to have a graphic or animation specified!");
        }
        obj.Set(anim_to_play, sprite_gfx, item_gfx, sort_layer, order, color, alpha, angle, scale.x, scale.y, use_all_bright, spd);

        // effect_starts_off disables the AnimatedTileLogic component only when 'effect' is also
        // given.
        if (effect_to_attach != null)
        {
            obj.ApplyAdditionalEffects(effect_to_attach);
            if (effect_starts_off == true)
            {
                obj.enabled = false;
            }
        }

        // Named objects are stored in the director's name map, replacing any earlier object with
        // the same name.
        if (name_string != null)
        {
            PT2.director.name_transform_map[name_string] = obj._transform;
        }

        return obj;
    }
    /// <summary>
    /// Feeds a position to the PhalanxLogic of the object registered as "phalanx": either as a
    /// platform point, or as a travel point with the integer from the type attribute. The phalanx
    /// must be named earlier in the file, or the lookup throws KeyNotFoundException.
    /// </summary>
    private void _HandlePhalanxDataPoint(XmlReader reader, bool is_platform)
    {
        Vector3 pos = _GetTransformPosition(reader);

        if (is_platform == true)
        {
            PT2.director.name_transform_map["phalanx"].GetComponent<PhalanxLogic>().FeedPlatformData(pos);
        }
        else
        {
            PT2.director.name_transform_map["phalanx"].GetComponent<PhalanxLogic>().FeedTravelData(pos,
                Int32.Parse(reader.GetAttribute("type")));
        }
        
    }
    /// <summary>
    /// Sets up the save circle at the object's centre with the campfire type from the type
    /// attribute, and stops if SetUp reports false. Otherwise "save_point" is added to the name map
    /// with Dictionary.Add, which throws if that name is already present. An NPC with the SAVE_GAME
    /// key is then spawned on the same spot.
    /// </summary>
    private void _HandleSavePoint(XmlReader reader)
    {
        Vector3 pos = _GetTransformPosition(reader);

        string campfire_type = reader.GetAttribute("type");

        bool ans = PT2.sprite_lib.save_circle.SetUp(pos, campfire_type);
        if (ans == false)
        {
            return;
        }
        PT2.director.name_transform_map.Add( "save_point", PT2.sprite_lib.save_circle.transform);

        var met = npc_prefab.Spawn<NpcLogic>(pos);
        met.InitializeNpc("!", "SAVE_GAME", true, null, true, 3, 0f, 0f, null, 1f, 1f, 1.5f, 1.5f, 4f, false, null, null, null, null, null, false, false, false, false);
    }
    /// <summary>
    /// Creates an AONC object from a type string. The object code combines the level name, "aonc"
    /// and the position, and OC_ShouldISpawn with the optional ql decides whether the object
    /// appears. A type is required; a parsed value of numeric 0 counts as missing. Kindling is lit
    /// at once when the save holds &lt;level_name&gt;_fire_lit, and KINDLING_ALREADY_BURNING is lit
    /// regardless of the save.
    /// </summary>
    private void _HandleAONC(XmlReader reader)
    {
        Vector3 pos = _GetTransformPosition(reader);

        AONCLogic.AONC_TYPE aonc_type = AONCLogic.AONC_TYPE.NONE;
        string name_string = null, object_code = _CreateGenericObjectCode("aonc", pos), q_l = null, GIS = null,
            custom_size = null, sort = null, at_effects = null;
        bool face_right = false, all_bright = false, restored_self = false;
        float angle = 0f;
        int HP = -1;

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "type":
                        aonc_type = (AONCLogic.AONC_TYPE)Enum.Parse(typeof(AONCLogic.AONC_TYPE), yamenu[1]);
                        break;

                    case "ql":
                        q_l = yamenu[1];
                        break;

                    case "GIS":
                        GIS = yamenu[1];
                        break;

                    case "face_right":
                        face_right = true;
                        break;

                    case _NAME:
                        name_string = yamenu[1];
                        break;
                        
                    case "sort":
                        sort = yamenu[1];
                        break;

                    case "angle":
                        angle = float.Parse(yamenu[1]);
                        break;

                    case "hp":
                        HP = int.Parse(yamenu[1]);
                        break;

                    case "use_all_bright":
                        all_bright = true;
                        break;

                    case "restores_self":
                        restored_self = true;
                        break;

                    case "custom_size":
                        custom_size = yamenu[1];
                        break;
                    case "at_effects":
                        at_effects = yamenu[1];
                        break;
                    default:
                        throw new System.Exception("Unrecognized property requested of 'AONC' object (Not AONC_Custom, but 'AONC'). Culprit: " + yamenu[0]);
                }
            }
        }
        if(((int)aonc_type) == 0)
        {
            throw new System.Exception("AONC must have a 'type' field specified!");
        }

        if(PT2.save_file.OC_ShouldISpawn( object_code, q_l) == false ) {
            return;
        }

        var sb = AONC_prefab.Spawn<AONCLogic>(pos);
        sb.SetAONC(aonc_type, face_right, angle, object_code, GIS, sort, HP, all_bright, restored_self, custom_size, at_effects);

        if (name_string != null)
        {
            PT2.director.name_transform_map[name_string] = sb.transform;
        }
        // Grouping: (KINDLING and the fire-lit code exists) or KINDLING_ALREADY_BURNING.
        if ( ( aonc_type == AONCLogic.AONC_TYPE.KINDLING ) && (
            PT2.save_file.OC_Exists( level_name + "_fire_lit"))
            || ( aonc_type == AONCLogic.AONC_TYPE.KINDLING_ALREADY_BURNING))
        {
            sb.TriggerCampFire();
        }
    }
    /// <summary>
    /// Creates a rectangular tutorial trigger. exist_ql decides now whether it is created at all,
    /// while appear_ql and exit_ql are passed to the trigger unevaluated. The trigger gets no GIS,
    /// a 0.1 timeout and the TUTORIAL behavior.
    /// </summary>
    private void _HandleTutorialTrigger(XmlReader reader)
    {
        float x = float.Parse(reader.GetAttribute("x"));
        float y = float.Parse(reader.GetAttribute("y"));
        float w = float.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
        float h = float.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;

        string name_str = null, msg_to_disp = null, q_l = null, exit_q_l = null;
        Vector3 tip_location = Vector3.zero;

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "tut_msg":
                        msg_to_disp = yamenu[1];
                        break;

                    case "tut_location":
                        tip_location = PT2.GIS_ParseVec(yamenu[1]);
                        break;

                    case "appear_ql":
                        q_l = yamenu[1];
                        break;

                    case "exit_ql":
                        exit_q_l = yamenu[1];
                        break;

                    case "exist_ql":
                        if (PT2.save_file.QL_EvaluateExpression(yamenu[1]) == false)
                        {
                            return;
                        }
                        break;

                    case _NAME:
                        name_str = yamenu[1];
                        break;

                    default:
                        throw new System.Exception("Unrecognized attribute on 'tutorial_trigger' object. Offender: " + yamenu[0]);
                }
            }
        }

        // Centre of the rectangle in world units, using the same conversion as
        // _GetTransformPosition.
        Vector3 screen_transform_pos = new Vector3(MAP_ORIGIN_X + (w / 2f) + (x / _TILE_LENGTH), MAP_ORIGIN_Y - (h / 2) - (y / _TILE_LENGTH), 0);
        var the_trigger = trigger_prefab.Spawn<TriggerLogic>(screen_transform_pos);
        the_trigger.SetTriggerColliderRectangle(w, h);
        the_trigger.SetTrigger(null, false, 0.1f, "TUTORIAL");
        the_trigger.SetTutorialVariables(msg_to_disp, tip_location, q_l, exit_q_l);

        if (name_str != null)
        {
            PT2.director.name_transform_map[name_str] = the_trigger.transform;
        }
    }
    /// <summary>
    /// Creates a rectangular damage trigger, or hands polygon spikes (no width attribute) to
    /// _HandlePolygonalSpike. attack and kb_angle are required and go into the trigger's collision
    /// message; with attack=3 and kb_angle=45 the message is "HIT,name(gale),3,kb_angle$45". The
    /// trigger uses a 0.6 timeout and the SPIKE behavior, and it can be named.
    /// </summary>
    private void _HandleSpike(XmlReader reader)
    {
        if (reader.GetAttribute("width") == null)
        {// it's poly if no width
            _HandlePolygonalSpike(reader);
            return;
        }

        float X = float.Parse(reader.GetAttribute("x"));
        float Y = float.Parse(reader.GetAttribute("y"));
        float W = float.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
        float H = float.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;

        string att = null, angle_string = null, name_string = null;
        Hurtbox.HURTBOX_MATERIAL material = Hurtbox.HURTBOX_MATERIAL.ROCK;
        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "attack":
                        att = yamenu[1];
                        break;

                    case "kb_angle":
                        angle_string = yamenu[1];
                        break;

                    case "hurt":
                        material = (Hurtbox.HURTBOX_MATERIAL)Enum.Parse(typeof(Hurtbox.HURTBOX_MATERIAL), yamenu[1]);
                        break;

                    case _NAME:
                        name_string = yamenu[1];
                        break;

                    default:
                        throw new System.Exception("Unrecognized attribute on 'spike' object. Offender: " + yamenu[0]);
                }
            }
        }
        
        if(att == null || angle_string == null)
        {
            throw new System.Exception("'spike' object must have 'attack' and 'kb_angle' fields completed!");
        }

        string collision_message = String.Format("HIT,name(gale),{0},kb_angle${1}", att, angle_string);

        Vector3 screen_transform_pos = new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0);
        var the_trigger = trigger_prefab.Spawn<TriggerLogic>(screen_transform_pos);
        the_trigger.SetTriggerColliderRectangle(W, H);
        the_trigger.SetTrigger(collision_message, false, 0.6f, "SPIKE");
        if (name_string != null) {
            PT2.director.name_transform_map[name_string] = the_trigger.transform;
        }

    }
    /// <summary>
    /// Polygon version of _HandleSpike. The type attribute and x, y must be read before the two
    /// Read calls move onto the &lt;polygon&gt; child. Points are offset by the object's x and y
    /// and divided by 16, with y still growing downward as in the file, and the trigger sits at the
    /// map origin. For x=32, y=64, the points "0,0 16,0 16,16" become (2,4), (3,4) and (3,5). No
    /// name property is accepted here.
    /// </summary>
    private void _HandlePolygonalSpike(XmlReader reader)
    {
        string type_string = reader.GetAttribute("type");
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        reader.Read(); reader.Read(); // polygon >>
        string s = reader.GetAttribute("points");
        string[] pts = s.Split(_polygon_delimiters);
        Vector2[] poly_pts = new Vector2[pts.Length / 2];
        for (int i = 0; i < pts.Length; i += 2)
        {
            poly_pts[i / 2] = new Vector2((Single.Parse(pts[i + 0]) + X) / _TILE_LENGTH, (Single.Parse(pts[i + 1]) + Y) / _TILE_LENGTH);
        }

        string att = null, angle_string = null;
        Hurtbox.HURTBOX_MATERIAL material = Hurtbox.HURTBOX_MATERIAL.ROCK;
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "attack":
                        att = yamenu[1];
                        break;

                    case "kb_angle":
                        angle_string = yamenu[1];
                        break;

                    case "hurt":
                        material = (Hurtbox.HURTBOX_MATERIAL)Enum.Parse(typeof(Hurtbox.HURTBOX_MATERIAL), yamenu[1]);
                        break;

                    default:
                        throw new System.Exception("Unrecognized attribute on 'spike' object. Offender: " + yamenu[0]);
                }
            }
        }
        if (att == null || angle_string == null)
        {
            throw new System.Exception("'spike' object must have 'attack' and 'kb_angle' fields completed!");
        }

        string collision_message = String.Format("HIT,name(gale),{0},kb_angle${1}", att, angle_string);

        Vector3 screen_transform_pos = new Vector3(MAP_ORIGIN_X, MAP_ORIGIN_Y, 0);
        var the_trigger = trigger_prefab.Spawn<TriggerLogic>(screen_transform_pos);
        the_trigger.SetTriggerColliderPolygon(poly_pts);
        the_trigger.SetTrigger(collision_message, false, 0.6f, "SPIKE");
    }
    /// <summary>
    /// Creates a block field from the AONC pool, centred on the rectangle and sized in tiles; the
    /// type attribute is not read.
    /// </summary>
    private void _HandleBlockField(XmlReader reader)
    {
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        float W = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH, H = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;

        Vector3 screen_transform_pos = new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0);
        var block_field = AONC_prefab.Spawn<AONCLogic>(screen_transform_pos);
        block_field.SetBlockField(W, H);
    }
    /// <summary>
    /// Creates a liftable box. The object code is built from "box" and the position, and
    /// OC_ShouldISpawn with the optional ql decides whether it spawns. Empty entries in the type
    /// string, such as one left by a trailing ';', are skipped. use_all_bright sets both the
    /// current and the default brightness flags.
    /// </summary>
    private void _HandleLiftableObject(XmlReader reader)
    {
        Vector3 pos = _GetTransformPosition(reader);
        string object_code = _CreateGenericObjectCode("box", pos);

        string name_string = null, q_l = null, GIS_destroyed = null;
        BoxLogic.WHAT whats = BoxLogic.WHAT.NONE;
        float angle = 0f;
        int HP = 0;
        bool use_all_bright_default = false, use_all_bright = false;

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                if (string.IsNullOrEmpty(props[j]))
                {
                    continue;
                }
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "type":
                        whats = (BoxLogic.WHAT)Enum.Parse(typeof(BoxLogic.WHAT), yamenu[1]);
                        break;

                    case "ql":
                        q_l = yamenu[1];
                        break;

                    case "destroyed_GIS":
                        GIS_destroyed = yamenu[1];
                        break;

                    case "angle":
                        angle = float.Parse(yamenu[1]);
                        break;

                    case _NAME:
                        name_string = yamenu[1];
                        break;

                    case "use_all_bright":
                        use_all_bright_default = true;
                        use_all_bright = true;
                        break;

                    case "hp":
                        HP = int.Parse(yamenu[1]);
                        break;


                    default:
                        throw new System.Exception("Liftable 'L' object specified with unrecognized attribute: " + yamenu[0]);
                }
            }
        }

        // Spawn checks run after parsing, so an unknown property throws even for a box that would
        // not spawn.
        if( PT2.save_file.OC_ShouldISpawn( object_code, q_l) == false ) {
            return;
        }

        var liftable = liftable_prefab.Spawn<BoxLogic>(pos);
        // Pooled boxes get their rotation set explicitly, to the 'angle' property or 0.
        liftable._transform.eulerAngles = new Vector3(0, 0, angle);
        liftable.MasterSetWhat(whats, object_code, GIS_destroyed, use_all_bright, use_all_bright_default, HP);

        if (name_string != null)
        {
            PT2.director.name_transform_map[name_string] = liftable._transform;
        }
    }
    /// <summary>
    /// Creates a light from one of three presets. bulb2 is a spotlight placed at depth z and turned
    /// 90 degrees; bulb is a bulb light placed with its height as z; the default is a spotlight
    /// rotated by its angle. Properties override the preset values, and a false ql returns before
    /// any light is requested. The light component is left disabled after its behaviors and follow
    /// target are set.
    /// </summary>
    private void _CreateLightObject(XmlReader reader, bool is_bulb, bool is_bulb2)
    {
        float height, range, spot_intensity, spot_diameter, spot_angle;
        string name = null, follow_target = null;
        float light_specific_offset_x = 0f, light_specific_offset_y = 0f;

        Color32 collider_color = Color.white;
        LightUnitLogic.LIGHT_OBJ_BEHAVIOR lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.STATIC;
        LightUnitLogic.COLOR_BEHAVIOR col_beh = LightUnitLogic.COLOR_BEHAVIOR.STATIC;

        // Preset values are replaced by any matching property; for example, 'range=12' on a bulb
        // gives range 12 instead of 8.
        if (is_bulb2)
        {
            height = -8;
            range = 10;
            spot_intensity = 15;
            spot_diameter = 70;
            spot_angle = 0;
        }
        else if (is_bulb)
        {
            height = -2;
            range = 8;
            spot_intensity = 1.5f;
            spot_diameter = 0f;
            spot_angle = 0;// irrelevant
        }
        else
        { // spotlights
            height = -0.3f;
            range = 20;
            spot_intensity = 2.5f;
            spot_diameter = 90;
            spot_angle = 270f;
        }

        float ln_var = 0, rg_var = 0, rate = 0, phase_shift = 0;

        Color color_0 = Color.white, color_1 = Color.white;
        float color_phase_shift = 0, rate2 = 0;

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "ql":
                        if (!PT2.save_file.QL_EvaluateExpression(yamenu[1]))
                            return;
                        break;

                    case "intensity":
                        spot_intensity = float.Parse(yamenu[1]);
                        break;

                    case "z":
                        height = float.Parse(yamenu[1]);
                        break;

                    case "range":
                        range = float.Parse(yamenu[1]);
                        break;

                    case "diameter":
                        spot_diameter = float.Parse(yamenu[1]);
                        break;

                    case "spot_angle":
                        spot_diameter = float.Parse(yamenu[1]);
                        break;

                    case "angle":
                        spot_angle = Single.Parse(yamenu[1]);
                        break;

                    // continue here has the same effect as break, since both move to the next
                    // property.
                    case "color":
                        collider_color = GL.C_HexToColor(yamenu[1]);
                        continue;

                    case _NAME:
                        name = yamenu[1];
                        break;

                    case "follow_target":
                        string[] target_data = yamenu[1].Split(',');
                        follow_target = target_data[0];
                        if (target_data.Length > 1)
                        {
                            light_specific_offset_x = float.Parse(target_data[1]);
                        }
                        if (target_data.Length > 2)
                        {
                            light_specific_offset_y = float.Parse(target_data[2]);
                        }
                        break;

                    // 'behavior' takes "name,a,b,rate[,phase]", read into ln_var, rg_var, rate and
                    // phase_shift; "pulsate_range,0.5,2,1" gives 0.5, 2 and 1. rotate needs only
                    // two numbers, rotate_back_forth has an optional phase, and sine_range and
                    // sine_rotate require all five parts. An unknown name throws.
                    case "behavior":
                        string[] behav = yamenu[1].Split(',');
                        if (behav[0] == "static")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.STATIC;
                        }
                        else if (behav[0] == "pulsate_range")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.PULSATE_RANGE;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]); rate = float.Parse(behav[3]);
                        }
                        else if (behav[0] == "pulsate_intensity")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.PULSATE_INTENSITY;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]); rate = float.Parse(behav[3]);
                        }
                        else if (behav[0] == "erratic")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.ERRATIC;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]); rate = float.Parse(behav[3]);
                        }
                        else if (behav[0] == "rotate_back_forth")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.ROTATE_BACK_FORTH;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]); rate = float.Parse(behav[3]);
                            if (behav.Length > 4)
                            {// optional start offset
                                phase_shift = float.Parse(behav[4]);
                            }
                        }
                        else if (behav[0] == "rotate")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.ROTATE;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]);
                        }
                        else if (behav[0] == "sine_range")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.SINE_RANGE;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]); rate = float.Parse(behav[3]);
                            phase_shift = float.Parse(behav[4]);
                        }
                        else if (behav[0] == "sine_rotate")
                        {
                            lt_ob_beh = LightUnitLogic.LIGHT_OBJ_BEHAVIOR.SINE_ROTATE;
                            ln_var = float.Parse(behav[1]); rg_var = float.Parse(behav[2]); rate = float.Parse(behav[3]);
                            phase_shift = float.Parse(behav[4]);
                        }
                        else
                        {
                            throw new System.Exception("Malformed Light Object. Check the 'behavior' attribute");
                        }
                        break;

                    // 'color_behavior' takes "name,color0,color1,rate", except sine, which takes
                    // "sine,color0,color1,phase,rate".
                    case "color_behavior":
                        string[] col_bh = yamenu[1].Split(',');
                        if (col_bh[0] == "static")
                        {
                            col_beh = LightUnitLogic.COLOR_BEHAVIOR.STATIC;
                        }
                        else if (col_bh[0] == "backforth")
                        {
                            col_beh = LightUnitLogic.COLOR_BEHAVIOR.BACK_N_FORTH;
                            color_0 = GL.C_HexToColor(col_bh[1]);
                            color_1 = GL.C_HexToColor(col_bh[2]);
                            rate2 = float.Parse(col_bh[3]);
                        }
                        else if (col_bh[0] == "random")
                        {
                            col_beh = LightUnitLogic.COLOR_BEHAVIOR.RANDOM;
                            color_0 = GL.C_HexToColor(col_bh[1]);
                            color_1 = GL.C_HexToColor(col_bh[2]);
                            rate2 = float.Parse(col_bh[3]);
                        }
                        else if (col_bh[0] == "binary")
                        {
                            col_beh = LightUnitLogic.COLOR_BEHAVIOR.BINARY;
                            color_0 = GL.C_HexToColor(col_bh[1]);
                            color_1 = GL.C_HexToColor(col_bh[2]);
                            rate2 = float.Parse(col_bh[3]);
                        }
                        else if (col_bh[0] == "sine")
                        {
                            col_beh = LightUnitLogic.COLOR_BEHAVIOR.SINE;
                            color_0 = GL.C_HexToColor(col_bh[1]);
                            color_1 = GL.C_HexToColor(col_bh[2]);
                            color_phase_shift = float.Parse(col_bh[3]);
                            rate2 = float.Parse(col_bh[4]);
                        }
                        else
                        {
                            throw new System.Exception("Malformed Light Object. Check the 'color_behavior' attribute");
                        }
                        break;

                    default:
                        throw new System.Exception("Unrecognized property inside '" + ((is_bulb) ? "bulb" : "spot") + "light' object!!");
                }
            }
        }

        LightUnitLogic logic;
        if (is_bulb2)
        {
            // bulb2 keeps the x and y of the rectangle's centre and uses its height as z.
            Vector3 bulb_pos = _GetTransformPosition(reader);
            var light1 = PT2.light_eng.RequestSpotLight(collider_color, range, spot_diameter, spot_intensity);
            logic = light1.GetComponent<LightUnitLogic>();

            light1.transform.position = new Vector3(bulb_pos.x, bulb_pos.y, height);
            light1.transform.eulerAngles = new Vector3(0, 0, 90f);
        }
        else if (is_bulb)
        {
            Vector3 bulb_pos = _GetTransformPosition(reader, height);
            var light1 = PT2.light_eng.RequestBulbLight(collider_color, range, spot_intensity);
            logic = light1.GetComponent<LightUnitLogic>();

            light1.transform.position = bulb_pos;

        }
        else
        {
            // Spotlights are turned by (angle - 180) about x and 270 about y, so the default angle
            // of 270 gives an x rotation of 90.
            Vector3 position = _GetTransformPosition(reader);
            var light1 = PT2.light_eng.RequestSpotLight(collider_color, range, spot_diameter, spot_intensity);
            logic = light1.GetComponent<LightUnitLogic>();

            light1.transform.position = new Vector3(position.x, position.y, height);

            light1.transform.eulerAngles = new Vector3(spot_angle - 180, 270, 0);
        }

        // The component is disabled before its behaviors are configured.
        logic.enabled = false;
        logic.SetLightBehavior(lt_ob_beh, ln_var, rg_var, rate, phase_shift);
        logic.SetColorBehavior(col_beh, color_0, color_1, color_phase_shift, rate2);
        logic.SetFollowTarget(follow_target, light_specific_offset_x, light_specific_offset_y);

        if (name != null)
        {
            PT2.director.name_transform_map[name] = logic._transform;
        }

        return;
    }
    /// <summary>
    /// Creates an enemy from an 'enemy' object. Its object code is built from "enemy" and the
    /// position. OC_ShouldISpawn with the optional ql decides whether it spawns, and without a ql
    /// an existing POC entry for that code also stops it. The type key is mapped to a prefab
    /// through PREFAB_NAME_MAP, whose pool is created on first use. The switch below calls that
    /// type's initializer with the parsed properties, and a name registers the spawned object.
    /// </summary>
    private void _HandleEnemy(XmlReader reader)
    {
        Vector3 pos = _GetTransformPosition(reader);
        string object_code = _CreateGenericObjectCode("enemy", pos);
        string defeated_GIS = null, alerted_GIS = null, q_l = null, enemy_name = null;
        bool face_right = false;
        string sort_string = null;
        DIRECTION dir = DIRECTION.RIGHT;
        string type = reader.GetAttribute("type");
        char ai_char = '0';
        string initial_behavior = null, instruction = null, name_string = null;
        float scale_num = 1f;
        bool use_all_bright = false;

        if (type != null)
        {
            string[] props = type.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "type":
                        enemy_name = yamenu[1];
                        break;

                    case "face_right":
                        face_right = true;
                        break;

                    case "dir":
                        dir = (DIRECTION)Enum.Parse(typeof(DIRECTION), yamenu[1]);
                        break;

                    case "ql":
                        q_l = yamenu[1];
                        break;

                    case "defeated_GIS":
                        defeated_GIS = yamenu[1];
                        break;

                    case "instruction":
                        instruction = yamenu[1];
                        break;

                    case "name":
                        name_string = yamenu[1];
                        break;

                    case "alerted_GIS":
                        alerted_GIS = yamenu[1];
                        break;

                    case "initial_behavior":
                        initial_behavior = yamenu[1];
                        break;

                    case "ai":
                        ai_char = char.Parse(yamenu[1]);
                        break;
                    case "scale":
                        scale_num = Single.Parse(yamenu[1]);
                        break;
                    case "sort":
                        sort_string = yamenu[1];
                        break;
                    case "all_bright":
                    case "use_all_bright":
                        use_all_bright = true;
                        break;

                    default:
                        throw new System.Exception("Unrecognized argument while parsing 'enemy' TMX object = '" + yamenu[0] + "'");
                }
            }
        }


        // Spawn checks come after parsing, so an unknown property throws even for an enemy that
        // would not spawn.
        if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
        {
            return;
        }

        // Check to see if this enemy is explicitly Q_Locked
        if (q_l == null && PT2.save_file.POC_Exists(object_code))
        {
            return;
        }

        // A type key missing from PREFAB_NAME_MAP throws KeyNotFoundException here, after the
        // spawn checks have passed.
        string true_name = PREFAB_NAME_MAP[enemy_name];
        if ( prefabs_in_memory.ContainsKey(true_name) == false)
        {
            prefabs_in_memory[true_name] = (GameObject)Resources.Load("Prefabs/" + true_name);
            prefabs_in_memory[true_name].CreatePool();
        }

        // Every type spawns at the object's centre with identity rotation; its initializer sets
        // everything else.
        GameObject bulb = prefabs_in_memory[true_name].Spawn(pos, Quaternion.identity);

        switch (enemy_name)
        {
            case "fish":// Type= fish;face_right;ai=0;
                bulb.GetComponent<FishLogic>().Initialize(instruction, initial_behavior, face_right, sort_string, object_code, defeated_GIS, 
                    alerted_GIS, use_all_bright);
                break;

            #region P1_Varmints

            case "p1_cave_bat":
                bulb.GetComponent<VarmintLogic>().InitializeCaveBat(object_code, face_right);
                break;

            case "p1_aviad":
                bulb.GetComponent<VarmintLogic>().InitializeAviad(object_code, face_right, defeated_GIS, false, 0f);
                break;
            // p1_target, p1_krill and p1_shield_drone are only created through GIS, so reaching
            // them from a level file throws.
            case "p1_target":
                throw new System.Exception("Targets are only spawned via GIS");

            case "p1_bee":
                bulb.GetComponent<VarmintLogic>().InitializeBee(instruction, initial_behavior, defeated_GIS);
                break;

            case "p1_jelly":
                bulb.GetComponent<VarmintLogic>().InitializeJelly(instruction, object_code, defeated_GIS);
                break;

            // For spiders the instruction must parse as a float. initial_behavior picks the setup:
            // none gives a normal spider, punching_bag and speed_bag get their own setups, and any
            // other value gives a punching bag with the extra flag set.
            case "p1_spider":
                if (initial_behavior == null)
                {
                    bulb.GetComponent<JointCritterLogic>().Initialize_P1Spider(object_code, float.Parse(instruction), defeated_GIS);
                }
                else if (initial_behavior == "punching_bag")
                {
                    bulb.GetComponent<JointCritterLogic>().Initialize_PunchingBag(object_code, float.Parse(instruction), defeated_GIS, false);
                }
                else if (initial_behavior == "speed_bag")
                {
                    bulb.GetComponent<JointCritterLogic>().Initialize_SpeedBag();
                }
                else
                {// is speed bag = punching_bag_and_speed_bag
                    bulb.GetComponent<JointCritterLogic>().Initialize_PunchingBag(object_code, float.Parse(instruction), defeated_GIS, true);
                }
                break;

            case "p1_crawlie":
                bulb.GetComponent<CrawlerLogic>().Initialize_Crawlie(instruction, dir, face_right, object_code, defeated_GIS, initial_behavior);
                break;

            case "p1_mech_crawler":
                bulb.GetComponent<CrawlerLogic>().Initialize_Crawlie(instruction, dir, face_right, object_code, defeated_GIS, null);
                break;

            case "p1_nest":// Type= nest;instruction=nest_guest1;initial_behavior = red_nest;
                bulb.GetComponent<NestLogic>().Initialize_Nest(instruction, initial_behavior, object_code, defeated_GIS);
                break;

            case "p1_slime":
                bulb.GetComponent<SlimeLogic>().InitializeP1Slime(object_code, defeated_GIS, instruction);
                break;

            case "p1_poison_slime":
                bulb.GetComponent<SlimeLogic>().InitializeP1Slime(object_code, defeated_GIS, instruction, 1);
                break;

            case "p1_slimeboss":
                bulb.GetComponent<SlimeBossLogic>().InitializeP1SlimeBoss(object_code, defeated_GIS, instruction);
                break;
            case "p1_anuri_slime":
                bulb.GetComponent<SlimeBossLogic>().InitializeP1SlimeBoss(object_code, defeated_GIS, instruction, 2);
                break;
            case "p1_poison_slimeboss":
                bulb.GetComponent<SlimeBossLogic>().InitializeP1SlimeBoss(object_code, defeated_GIS, instruction, 1);
                break;
            case "p1_subterra_slimeboss":
                bulb.GetComponent<SlimeBossLogic>().InitializeP1SlimeBoss(object_code, defeated_GIS, instruction, 3);
                break;

            case "p1_flying_mine":
                bulb.GetComponent<MineLogic>().Initialize_P1Flyer(object_code, defeated_GIS, instruction, use_all_bright);
                break;
            case "p1_rollo_mine":
                bulb.GetComponent<MineLogic>().Initialize_P1RollingMine(object_code, defeated_GIS, instruction, false);
                break;
            case "p1_flying_scrapper":
                bulb.GetComponent<RobotFlyerLogic>().Initialize_Scrapper(object_code, defeated_GIS, instruction, dir, use_all_bright);
                break;
            case "p1_beam_drone":
                bulb.GetComponent<RobotFlyerLogic>().Initialize_BeamDrone(object_code, defeated_GIS, instruction, use_all_bright);
                break;
            case "p1_bit_bot":
                bulb.GetComponent<RobotFlyerLogic>().Initialize_BitBot(instruction, scale_num, object_code, defeated_GIS, false, false, initial_behavior, use_all_bright, false);
                break;
            // Saw and paddle bots treat a scale of 1, the default, as 6, so an explicit scale=1
            // also becomes 6. The last argument tells the paddle bot apart.
            case "p1_saw_bot":
            case "p1_paddle_bot":
                if (scale_num == 1f)
                {
                    scale_num = 6f;
                }
                bulb.GetComponent<RobotFlyerLogic>().Initialize_BitBot(instruction, scale_num, object_code, defeated_GIS, false, true, initial_behavior, use_all_bright, enemy_name == "p1_paddle_bot");
                break;
            case "p1_easy_turret":
                bulb.GetComponent<TurretGunLogic>().Initialize_EasyTurret(dir, object_code, defeated_GIS, instruction, use_all_bright);
                break;
            case "p1_turret":
                bulb.GetComponent<TurretGunLogic>().Initialize_Turret(dir, object_code, defeated_GIS, instruction, initial_behavior); // must use INSTRUCTION instead of INITIAL_BEHAVIOR here
                break;
            case "p1_megalith":
                bulb.GetComponent<MegalithLogic>().Initialize_Megalith(object_code, defeated_GIS, instruction);
                break;
            case "p1_slug":
                bulb.GetComponent<VarmintLogic>().InitializeP1Slug(dir, instruction, initial_behavior, object_code, sort_string);
                break;
            case "p1_krill":
            case "p1_shield_drone":
                throw new System.Exception("Krill are not summoned through TMX but by GIS (and triggers)");

            case "p1_toad":
                bulb.GetComponent<GreenToadLogic>().InitializeP1Toad(object_code, defeated_GIS, face_right, 0, initial_behavior);
                break;
            case "p1_rock_toad":
                bulb.GetComponent<GreenToadLogic>().InitializeP1Toad(object_code, defeated_GIS, face_right, 1, initial_behavior);
                break;
            case "p1_invisi_toad":
                bulb.GetComponent<GreenToadLogic>().InitializeP1Toad(object_code, defeated_GIS, face_right, 2, initial_behavior);
                break;

            case "p1_drake":
                bulb.GetComponent<DrakeLogic>().Initialize_P1Drake(object_code, defeated_GIS, instruction, initial_behavior);
                break;

            case "p1_maneater":
                bulb.GetComponent<ManEaterLogic>().Initialize(object_code, defeated_GIS, instruction, initial_behavior);
                break;
            case "p1_stealerbird":
                bulb.GetComponent<StealerBirdLogic>().InitializeStealer(face_right, object_code, defeated_GIS, instruction);
                break;
            case "p1_harpy":
                bulb.GetComponent<HarpyLogic>().InitializeHarpy(face_right, object_code, defeated_GIS, instruction, null);
                break;
            case "p1_firefish":
                bulb.GetComponent<AquaFoeLogic>().InitializeFireFish(face_right, object_code, defeated_GIS, sort_string, instruction);
                break;
            case "p1_ninja":
                bulb.GetComponent<NinjaLogic>().Initialize_Ninja(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior, sort_string);
                break;
            case "p1_matriarch":
                bulb.GetComponent<MatriarchLogic>().Initialize_Matriarch(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior);
                break;
            case "p1_boar":
                bulb.GetComponent<BoarLogic>().Initialize_Boar(object_code, defeated_GIS, face_right, instruction, initial_behavior);
                break;
            case "p1_bowknight":
                bulb.GetComponent<BowKnightLogic>().Initialize_BowKnight(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior, sort_string);
                break;
            case "p1_spearknight":
                bulb.GetComponent<SpearKnightLogic>().Initialize_SpearKnight(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior, sort_string);
                break;
            case "p1_borg":
                bulb.GetComponent<BorgLogic>().Initialize_Borg(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior, sort_string, false);
                break;
            case "p1_gale_shadow":
                bulb.GetComponent<ShadowLogic>().Initialize_Shadow(object_code, defeated_GIS, face_right, true);
                break;
            case "p1_wendigo":
                bulb.GetComponent<WendigoLogic>().Initialize_Wendigo(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior, sort_string);
                break;
            case "p1_troll":
                bulb.GetComponent<TrollLogic>().Initialize_Troll(object_code, defeated_GIS, alerted_GIS, face_right, instruction);
                break;
            case "p1_viking":
                bulb.GetComponent<VikingLogic>().Initialize_Viking(object_code, defeated_GIS, alerted_GIS, face_right, instruction, initial_behavior, sort_string);
                break;
            case "p1_wrecker":
                bulb.GetComponent<WreckerLogic>().Initialize_Wrecker(object_code, defeated_GIS, face_right, instruction, initial_behavior);
                break;
            case "p1_zombot_white":
                bulb.GetComponent<ZombotLogic>().Initialize_Zombot(0, object_code, defeated_GIS, instruction, face_right);
                break;
            case "p1_zombot_red":
                bulb.GetComponent<ZombotLogic>().Initialize_Zombot(1, object_code, defeated_GIS, instruction, face_right);
                break;
            case "p1_zombot_broken":
                bulb.GetComponent<ZombotLogic>().Initialize_Zombot(2, object_code, defeated_GIS, instruction, face_right);
                break;
            #endregion

            case "p1_kobold":
                bulb.GetComponent<KoboldLogic>().Initialize_Kobold(object_code, defeated_GIS, instruction, initial_behavior);
                break;
            case "p1_boss_toad":
                bulb.GetComponent<P1BossToadLogic>().Initialize_BossToad(object_code, defeated_GIS, scale_num, face_right, instruction);
                break;
            case "p1_boss_drake":
                bulb.GetComponent<P1BossDrakeLogic>().Initialize_BossDrake(object_code, defeated_GIS, scale_num, face_right, instruction, initial_behavior);
                break;
            case "p1_boss_queen":
                bulb.GetComponent<QueenBugLogic>().Initialize(instruction, object_code, defeated_GIS);
                break;

            case "p1_enemy_cohort":
                bulb.GetComponent<P1CohortLogic>().Initialize(name_string, face_right);
                break;

            case "p1_boss_kobold":
                bulb.GetComponent<P1BossKoboldLogic>().Initialize_Kobold(object_code, defeated_GIS, face_right);
                break;
            case "p1_boss_kobold2":
                bulb.GetComponent<P1BossKobold2Logic>().Initialize_Kobold2(object_code, defeated_GIS, face_right);
                break;
            case "p1_kobold_ship":
                bulb.GetComponent<P1KoboldShipLogic>().Initialize();
                break;
            case "p1_super_comp":
                bulb.GetComponent<SuperCompLogic>().Initialize(face_right, instruction, defeated_GIS);
                break;
            case "p1_great_mother":
                bulb.GetComponent<GreatMotherLogic>().Initialize(face_right, instruction, defeated_GIS);
                break;
            case "p1_phalanx":// face_right=bool;instruction=no_touchy;defeated_GIS=ID_PHALANX
                bulb.GetComponent<PhalanxLogic>().Initialize(face_right, instruction, defeated_GIS);
                break;
            case "tester":
                bulb.GetComponent<TesterLogic>().SetUpTester(instruction, defeated_GIS);
                break;
        }
        // Only assign name if its been set
        if (name_string != null)
        {
            // A named enemy is added to the director's name map, or replaces the existing entry.
            if ( PT2.director.name_transform_map.ContainsKey(name_string) )
            {
                PT2.director.name_transform_map[name_string] = bulb.transform;
            } else
            {
                PT2.director.name_transform_map.Add(name_string, bulb.transform);
            }
        }
    }
    /// <summary>
    /// Copies each non-empty property value of a puzzle_rerouter object into
    /// _puzzle_reroute_instructions, starting at slot 0 on every call. The two Read calls move onto
    /// the &lt;properties&gt; element, and the loop stops at its closing tag. More than ten values
    /// throw IndexOutOfRangeException.
    /// </summary>
    private void _HandlePuzzleRerouter(XmlReader reader)
    {
        reader.Read(); reader.Read(); // property >>
        int j = 0;
        while (reader.Read())
        {
            if(reader.Name == _PROPERTIES) {
                break;
            }
            string attr_val = reader.GetAttribute(_VALUE);
            if (attr_val == null || attr_val == String.Empty)
            {
                continue;
            }
            _puzzle_reroute_instructions[j] = attr_val;
            j++;
        }
    }
    /// <summary>
    /// Presets last puzzle messages from a type attribute "ids=messages", both comma-separated and
    /// matched by position. A message starting with "CHKSAVE-" (8 characters) reads the save bool
    /// named by the rest and becomes SAW_TRUE or SAW_FALSE; other messages are parsed as PUZZLE_MSG
    /// names. For example, "3,4=SAW_TRUE,CHKSAVE-door_a" sets id 3 to SAW_TRUE and id 4 from save
    /// bool door_a. A missing type attribute, or fewer messages than ids, throws.
    /// </summary>
    private void _HandlePuzzleInitialState(XmlReader reader)
    {
        string type_str = reader.GetAttribute("type");
        string[] simplify = type_str.Split('=');
        string[] ids = simplify[0].Split(',');
        string[] puz_messages = simplify[1].Split(',');
        const string MARVIN = "CHKSAVE-";
        for (int j = 0; j < ids.Length; j++)
        {
            // Each activator id indexes _last_puzzle_messages, so it must be 0 to 24.
            int activator_id = Int32.Parse(ids[j]);
            if (puz_messages[j].StartsWith(MARVIN))
            {
                string save_name = puz_messages[j].Substring(8);
                _last_puzzle_messages[activator_id] = (PT2.save_file.GetBoolByName(save_name) == true ? PUZZLE_MSG.SAW_TRUE : PUZZLE_MSG.SAW_FALSE);
            }
            else
            {
                _last_puzzle_messages[activator_id] = (PUZZLE_MSG)Enum.Parse(typeof(PUZZLE_MSG), puz_messages[j]);
            }
        }
    }
    /// <summary>
    /// Creates a puzzle element. Polygon objects (no width) keep their own x, y as position and
    /// their points as text for trip wires and lasers. Rectangles are placed at their centre, with
    /// their size kept in tiles for laser blocks. The object code uses "puzzle" and the position.
    /// After parsing, the type is mapped to a pooled prefab and the switch validates ids, applies
    /// spawn checks and initializes. Hit switches, solid walls, lift doors, conveyors, spawners and
    /// trap shooters are registered for BroadcastPuzzleMsg.
    /// </summary>
    private void _HandlePuzzleObject(XmlReader reader)
    {
        string type_string = reader.GetAttribute("type");
        string points_polygon = null;
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        Vector3 pos;
        float map_width_tile_size = 1, map_height_tile_size = 1;

        if (reader.GetAttribute("width") == null)
        {// it's poly if no width
            // Polygon puzzle objects are anchored at the object's x, y rather than a centre; the
            // two Read calls move onto the <polygon> child for its points.
            pos = new Vector3(MAP_ORIGIN_X + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (Y / _TILE_LENGTH), 0f);
            reader.Read(); reader.Read(); //polygon >> 
            points_polygon = reader.GetAttribute("points");
        }
        else
        {
            map_width_tile_size = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
            map_height_tile_size = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;
            pos = new Vector3(MAP_ORIGIN_X + (map_width_tile_size / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (map_height_tile_size / 2) - (Y / _TILE_LENGTH), 0f);
        }

        string true_name = null, gale_interactable_string = null, object_code = _CreateGenericObjectCode("puzzle", pos), puzzel_name = null, instruction = null, q_l = null;
        int profile = 0, puzzle_id = -1, init_state = 0;
        DIRECTION dir = DIRECTION.NONE;
        float angle = 90f, move_speed = 4f;
        bool trigger_is_one_time = false;
        string anim_binding = null, sort_num_layer = null;
        bool use_all_bright = false;

        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "type":
                        puzzel_name = yamenu[1];
                        break;

                    case "name":
                        true_name = yamenu[1];
                        break;

                    case "profile":
                        profile = Int32.Parse(yamenu[1]);
                        break;

                    case "instruction":
                        instruction = yamenu[1];
                        break;

                    case "puzzle_id":
                        puzzle_id = Int32.Parse(yamenu[1]);
                        break;

                    case "GIS":
                        // The GIS value is taken from the raw property after "GIS=" rather than
                        // from the '=' split, so instructions containing '=' stay whole; spaces
                        // are removed. A ';' inside the instruction still splits it, as the error
                        // text below warns.
                        gale_interactable_string = props[j].Substring(4).Replace(" ", String.Empty);
                        break;

                    case "initial_state":
                        init_state = Int32.Parse(yamenu[1]);
                        break;

                    case "angle":
                        angle = Single.Parse(yamenu[1]);
                        break;

                    case "dir":
                        dir = (DIRECTION)Enum.Parse(typeof(DIRECTION), yamenu[1]);
                        break;

                    case "ql":
                        q_l = yamenu[1];
                        break;

                    case "spd":
                        move_speed = Single.Parse(yamenu[1]);
                        break;

                    case "sort":
                        sort_num_layer = yamenu[1];
                        break;

                    case "trigger_once":
                        trigger_is_one_time = true;
                        break;

                    case "binding":
                        anim_binding = yamenu[1];
                        break;

                    // exist_ql is evaluated during parsing, so a false expression returns before
                    // any prefab is looked up. Plain 'ql' is only passed to the spawn checks or
                    // initializers below.
                    case "exist_ql":
                        if (PT2.save_file.QL_EvaluateExpression(yamenu[1]) == false)
                        {
                            return;
                        }
                        break;

                    case "use_all_bright":
                    case "all_bright":
                        use_all_bright = true;
                        break;

                    default:
                        throw new System.Exception("puzzle object " + puzzel_name + " received an unrecognized attribute: " + yamenu[0] + "\n If this is a GIS instruction, make sure you're not using semicolons!");
                }
            }
        }

        // A missing type throws ArgumentNullException here, and an unmapped type throws
        // KeyNotFoundException.
        string actual_prefab_name = PREFAB_NAME_MAP[puzzel_name];
        if (prefabs_in_memory.ContainsKey(actual_prefab_name) == false)
        {
            prefabs_in_memory[actual_prefab_name] = (GameObject)Resources.Load("Prefabs/" + actual_prefab_name);
            prefabs_in_memory[actual_prefab_name].CreatePool();
        }

        GameObject yeehaw = null;
        switch (puzzel_name)
        {
            case "p_hitswitch":
                // Hit switches need a puzzle id or a GIS string, and are registered only when
                // their initializer reports success.
                if (puzzle_id == -1 && gale_interactable_string == null)
                { throw new System.Exception("Hitswitch requires one value to be provided for 'puzzle_id' or 'GIS'"); }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var hit_switch_maybe = yeehaw.GetComponent<HitSwitchLogic>();
                bool added_hit_switch = hit_switch_maybe.InitializeHitSwitch(profile, puzzle_id, init_state, angle, move_speed, gale_interactable_string, sort_num_layer, trigger_is_one_time, use_all_bright, instruction);
                if (added_hit_switch == true)
                {
                    _AddPuzzleElement(hit_switch_maybe, puzzle_id);
                }
                break;

            case "p_solidwall":
                if (puzzle_id == -1) { throw new System.Exception("Solidwall requires a value to be provided for 'puzzle_id'"); }
                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var solid_wall = yeehaw.GetComponent<SolidWallLogic>();
                // Solid walls join the one-way collider list, so liftables ignore their edge
                // collider.
                one_way_colliders.Add(yeehaw.GetComponent<EdgeCollider2D>());
                solid_wall.InitializeSolidWall(profile, puzzle_id, init_state, gale_interactable_string, sort_num_layer, use_all_bright);
                _AddPuzzleElement(solid_wall, puzzle_id);
                break;

            case "p_liftdoor":
                if (puzzle_id == -1) { throw new System.Exception("LiftDoor requires a value to be provided for 'puzzle_id'"); }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var lift_door = yeehaw.GetComponent<LiftDoorLogic>();
                lift_door.InitializeLiftDoor(profile, puzzle_id, instruction, move_speed, q_l, sort_num_layer, init_state, use_all_bright);
                _AddPuzzleElement(lift_door, puzzle_id);

                if (anim_binding != null)
                {
                    lift_door.Bind(anim_binding);
                }
                break;

            case "p_conveyor":
                if (puzzle_id == -1) { throw new System.Exception("Conveyor requires a value to be provided for 'puzzle_id'"); }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var conveyor = yeehaw.GetComponent<ConveyerLogic>();
                conveyor.Initialize(profile, puzzle_id, move_speed, dir, instruction);
                _AddPuzzleElement(conveyor, puzzle_id);
                break;

            case "p_spawner":
                if (puzzle_id == -1) { throw new System.Exception("Spawner requires a value to be provided for 'puzzle_id'"); }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var spawnr = yeehaw.GetComponent<SpawnerLogic>();
                spawnr.Initialize(profile, puzzle_id, instruction, (int)move_speed, use_all_bright);
                _AddPuzzleElement(spawnr, puzzle_id);
                break;

            // Fruit is stopped by the spawn check, and also by any POC entry for its code whether
            // or not a ql was given.
            case "p_fruit":
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }
                if (PT2.save_file.POC_Exists(object_code))
                {// Check to see if this enemy is explicitly Q_Locked
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                yeehaw.GetComponent<FruitLogic>().Initialize(profile, instruction, object_code, gale_interactable_string, dir);
                break;

            case "p_tumbleweed":
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                // Tumbleweeds use FruitLogic with profile 3, whatever profile the object gives.
                yeehaw.GetComponent<FruitLogic>().Initialize(3, instruction, object_code, gale_interactable_string, dir);
                break;

            case "p_trapshooter":
                if (puzzle_id == -1) { throw new System.Exception("Trapshooter requires a 'puzzle_id' specification."); }
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var shooter = yeehaw.GetComponent<TrapShooterLogic>();
                shooter.InitializeShooterLogic(profile, dir, puzzle_id, object_code, init_state);
                _AddPuzzleElement(shooter, puzzle_id);
                break;

            case "p_recycler":
                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var recycler = yeehaw.GetComponent<RecyclerLogic>();
                recycler.Initialize();
                break;

            case "p_weightswitch":
                if (puzzle_id == -1 && gale_interactable_string == null) { throw new System.Exception("WeightSwitch requires at least one value to be provided for 'puzzle_id' or 'GIS'"); }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var switch1 = yeehaw.GetComponent<MassCheckerLogic>();
                switch1.InitializeWeightSwitch(profile, puzzle_id, gale_interactable_string, instruction, q_l, object_code, trigger_is_one_time, dir, sort_num_layer);
                break;

            case "p_flag":
                if (gale_interactable_string == null) { throw new System.Exception("FLAG requires a vale for 'GIS' commands"); }
                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var flag = yeehaw.GetComponent<MassCheckerLogic>();
                flag.InitializeFlag(gale_interactable_string);
                break;

            case "p_tripwire":
                if (puzzle_id == -1 && gale_interactable_string == null) { throw new System.Exception("TripWire requires at least one value to be provided for 'puzzle_id' or 'GIS'"); }
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var wire = yeehaw.GetComponent<MassCheckerLogic>();
                wire.InitializeTripWire(points_polygon, puzzle_id, gale_interactable_string, object_code);
                break;

            case "p_triplaser":
                if (puzzle_id == -1 && gale_interactable_string == null) { throw new System.Exception("TripLaser requires at least one value to be provided for 'puzzle_id' or 'GIS'"); }
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var laser = yeehaw.GetComponent<MassCheckerLogic>();
                laser.InitializeLaserLine(points_polygon, puzzle_id, instruction, gale_interactable_string, object_code, trigger_is_one_time);
                break;

            case "p_triplaserblock":
                if (puzzle_id == -1 && gale_interactable_string == null) { throw new System.Exception("TripLaserBlock requires at least one value to be provided for 'puzzle_id' or 'GIS'"); }
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var weight_laser = yeehaw.GetComponent<MassCheckerLogic>();
                weight_laser.InitializeLaserBlock(map_width_tile_size, map_height_tile_size, puzzle_id, instruction, gale_interactable_string, object_code, trigger_is_one_time);
                break;

            // These animal kinds check only their ql expression, not object codes; p_cat checks
            // nothing.
            case "p_puki":
                if (q_l != null && PT2.save_file.QL_EvaluateExpression(q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var cr = yeehaw.GetComponent<AnimalLifeLogic>();
                cr.InitializePuki(instruction, gale_interactable_string, object_code);
                break;

            case "p_perro":
                if (q_l != null && PT2.save_file.QL_EvaluateExpression(q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var perro_logic = yeehaw.GetComponent<AnimalLifeLogic>();
                perro_logic.InitializePerro(instruction, gale_interactable_string, object_code);
                break;

            case "p_camel":
                if (q_l != null && PT2.save_file.QL_EvaluateExpression(q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var camel = yeehaw.GetComponent<AnimalLifeLogic>();
                camel.InitializeCamel(dir);
                break;

            case "p_dog":
                if (q_l != null && PT2.save_file.QL_EvaluateExpression(q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var doggie = yeehaw.GetComponent<AnimalLifeLogic>();
                doggie.InitializeDog(dir);
                break;

            case "p_cat":
                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                var cat = yeehaw.GetComponent<AnimalLifeLogic>();
                cat.InitializeCat(dir, gale_interactable_string);
                break;

            case "p_bird":
            case "p_mouse":
            case "p_scorp":
            case "p_lizard":
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }
                // Small animals follow the enemy rule: first the spawn check, then a POC entry
                // blocks them only when no ql was given.
                if (q_l == null && PT2.save_file.POC_Exists(object_code))
                {// Check to see if this enemy is explicitly Q_Locked
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                if (puzzel_name == "p_bird")
                {
                    yeehaw.GetComponent<AnimalLifeSmallLogic>().InitializeFreeBird(instruction, gale_interactable_string, object_code, sort_num_layer);
                }
                else if (puzzel_name == "p_mouse")
                {
                    yeehaw.GetComponent<AnimalLifeSmallLogic>().InitializeMouse(instruction, gale_interactable_string, object_code, sort_num_layer, anim_binding);
                }
                else if (puzzel_name == "p_scorp")
                {
                    yeehaw.GetComponent<AnimalLifeSmallLogic>().InitializeScorpion(instruction, gale_interactable_string, object_code, sort_num_layer);
                }
                else if (puzzel_name == "p_lizard")
                {
                    yeehaw.GetComponent<AnimalLifeSmallLogic>().InitializeLizard(instruction, gale_interactable_string, object_code, sort_num_layer);
                }
                break;

            case "p_opening_menu":
                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                yeehaw.GetComponent<OpeningMenuLogic>().Initialize();
                break;

            case "p_end_credits":
                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                yeehaw.GetComponent<EndCreditsLogic>().Initialize();
                break;

            case "p_fallingplatform":
                if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false)
                {
                    return;
                }

                yeehaw = prefabs_in_memory[actual_prefab_name].Spawn(pos, Quaternion.identity);
                yeehaw.GetComponent<MakeShiftOWPLogic>().SetFallingPlatform(profile, dir, object_code);
                // Falling platforms join the one-way collider list like solid walls.
                one_way_colliders.Add(yeehaw.GetComponent<EdgeCollider2D>());
                break;
            default:
                break;
        }
        // When a name is given, the spawned element is registered in the director's map; the cases
        // that return early do so before this point.
        if (true_name != null)
        {
            PT2.director.name_transform_map[true_name] = yeehaw.transform;
        }
    }
    /// <summary>
    /// Clears tiles on each tk2d layer listed in num_string (comma-separated layer indices), in a
    /// rectangle widened by padding on every side. "fx_only" clears nothing. For example, start
    /// (10, 5), width 2, height 1 and padding 1 clears x 9 to 12 and y 4 to 6. The coordinates are
    /// used as tk2d tile coordinates without a row flip.
    /// </summary>
    public void EraseTiles(string num_string, int tmx_start_x, int tmx_start_y, int width, int height, int padding) {
        if (num_string.Equals("fx_only") ) {
            return;
        }
        string[] nums = num_string.Split(',');
        int[] num_array = new int[nums.Length];
        for(int i = 0; i < nums.Length; i++) {
            num_array[i] = int.Parse(nums[i]);
        }
        for(int i = tmx_start_x - padding; i < tmx_start_x + width + padding; i++) {
            for(int j = tmx_start_y - padding; j < tmx_start_y + height + padding; j++) {
                // erase tiles in our area
                foreach (var layer in num_array) {
                    PT2.level_builder.tile_map.SetTile(i, j, layer, -1);
                }
            }
        }
    }
    #endregion
    #region LEVEL_OBJECT_CREATOR_UTILITIES
    /// <summary>
    /// Object codes identify level objects in the save file: lowercase level name, a kind tag and
    /// the position. For level "forest", tag "enemy" and position (2, 123.5) the code is
    /// "forestenemy2_123.5". Two objects of the same kind at the same position share a code.
    /// </summary>
    private string _CreateGenericObjectCode( string name, Vector3 position )
    {
        return (level_name + name + position.x + "_" + position.y).ToLower();
    }
    /// <summary>
    /// Centre of an object's rectangle in world units. x is the left edge plus half the width; y
    /// counts down from MAP_ORIGIN_Y because TMX y grows downward. The object must carry width and
    /// height, since float.Parse throws on a missing attribute. z_val only sets the depth.
    /// </summary>
    private Vector3 _GetTransformPosition(XmlReader reader, float z_val = 0f)
    {
        float X = float.Parse(reader.GetAttribute("x")), Y = float.Parse(reader.GetAttribute("y"));
        float W = float.Parse(reader.GetAttribute("width")) / _TILE_LENGTH, H = float.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;
        return new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), z_val);
    }
    /// <summary>
    /// Spawns a prefab from its pool at the centre of the object's rectangle, using the same
    /// conversion as _GetTransformPosition.
    /// </summary>
    private GameObject _SpawnGameObject (GameObject object_prefab, XmlReader reader) {
        float X = float.Parse(reader.GetAttribute("x"));
        float Y = float.Parse(reader.GetAttribute("y"));
        float W = float.Parse(reader.GetAttribute("width"));
        float H = float.Parse(reader.GetAttribute("height"));

        W /= _TILE_LENGTH;
        H /= _TILE_LENGTH;
        GameObject obj = object_prefab.Spawn(new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0), Quaternion.identity);

        return obj;
    }
    /// <summary>
    /// Applies a 'lighting' object: shader, intensity, ambient and light colour, and the
    /// gales_light_power cap, which becomes 0 when no_add_lights is set. The processed flag is set
    /// at the start, so OpenLevel's fallback is skipped once this handler runs. An unrecognised
    /// 'shader' value keeps UNLIT.
    /// </summary>
    private void _HandleLighting(XmlReader reader)
    {
        _processed_lighting_tmx_obj = true;

        LightEngine.LIGHTING shader_type = LightEngine.LIGHTING.UNLIT;
        float intensity = 0;
        Color ambient_light = Color.black;
        Color color = Color.white;
        float gales_light_power = 17f;
        bool no_add_lights = false;

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "shader":
                        if (yamenu[1] == "unlit")
                        {
                            shader_type = LightEngine.LIGHTING.UNLIT;
                        }
                        else if (yamenu[1] == "diffuse")
                        {
                            shader_type = LightEngine.LIGHTING.DIFFUSE;
                        }
                        break;
                    case "intensity":
                        intensity = float.Parse(yamenu[1]);
                        break;

                    case "gales_light_power":
                        gales_light_power = float.Parse(yamenu[1]);
                        break;

                    case "no_add_lights":
                    case "no_additional_lights":
                        no_add_lights = true;
                        break;

                    case "color":
                        color = GL.C_HexToColor(yamenu[1]);
                        break;

                    case "ambient_light":
                        ambient_light = GL.C_HexToColor(yamenu[1]);
                        break;

                    case "ql":
                        if (!PT2.save_file.QL_EvaluateExpression(yamenu[1]))
                            return;
                        break;

                    default:
                        throw new System.Exception("Unrecognized attribute while parsing 'lighting' object. Culprit: " + yamenu[0]);
                }
            }
        }
        // light values for objects
        no_additional_lights = false;
        // no_additional_lights is taken from this object. gales_max_light_intensity is the light
        // power unless additional lights are off, in which case it is 0; for example,
        // no_add_lights with power 20 gives 0.
        no_additional_lights = no_add_lights;
        gales_max_light_intensity = gales_light_power;
        if (no_additional_lights == true)
            gales_max_light_intensity = 0;

        // The cap is sent to the gale_script object before the light engine applies the new
        // lighting, and the player's lighting-off setting is applied last.
        PT2.gale_script.SendGaleCommand(GALE_CMD.SET_LIGHT_MAX_LVL, gales_max_light_intensity);
        PT2.light_eng.SetLighting(ambient_light, color, shader_type, intensity, true);
        if (OPT_LIGHTING_DISABLED == true)
        {
            PT2.light_eng.DisableLightingEffects(true);
        }
    }
    /// <summary>
    /// Only "lighting_effects" is handled. The flag passed in is stored as OPT_LIGHTING_DISABLED,
    /// marked in the save under OPT_LIGHTS_DISABLED and applied at once, so true turns lighting
    /// effects off.
    /// </summary>
    public void VideoSettings_Set(string setting_name, bool enabled) {
        if (setting_name == "lighting_effects") {
            OPT_LIGHTING_DISABLED = enabled;
            PT2.save_file.MarkBool( PT2.save_file.TranslateSaveIndex("OPT_LIGHTS_DISABLED"), enabled);
            PT2.light_eng.DisableLightingEffects(enabled);
        }
    }
    /// <summary>
    /// Creates a ladder from a polygon object. The object's x, y and properties are read first. The
    /// two Read calls then reach the &lt;polygon&gt; child, and a false exist_ql returns only after
    /// that. Points are offset by x, y and divided by 16 and become the PolygonCollider2D path of a
    /// ladder at the map origin, scaled by GL.POLY_VECTOR_SCALE; a name registers it.
    /// </summary>
    private void _HandleLadder(XmlReader reader)
    {
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));

        string type_str = reader.GetAttribute("type");
        string name_str = null;
        bool exists = true;
        if (type_str != null) {
            string[] props = type_str.Split(';');
            for (int j = 0; j < props.Length; j++) {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0]) {
                    case "name":
                        name_str = yamenu[1];
                        break;

                    case "exist_ql":
                        exists = PT2.save_file.QL_EvaluateExpression(yamenu[1]);
                        break;

                    default:
                        throw new System.Exception("Unrecognized property requested of 'ladder' object. Culprit: " + yamenu[0]);
                }
            }
        }

        reader.Read();
        reader.Read(); // polygon >>
        if (exists == false) {
            return;
        }

        string points_polygon = reader.GetAttribute("points");
        string[] pts = points_polygon.Split(_polygon_delimiters);
        Vector2[] poly_pts = new Vector2[pts.Length / 2];
        for (int i = 0; i < pts.Length; i += 2)
        {
            poly_pts[i / 2] = new Vector2((Single.Parse(pts[i + 0]) + X) / _TILE_LENGTH, (Single.Parse(pts[i + 1]) + Y) / _TILE_LENGTH);
        }

        GameObject ladder = ladder_prefab.Spawn(new Vector3(MAP_ORIGIN_X, MAP_ORIGIN_Y, 0), Quaternion.identity);
        ladder.transform.localScale = GL.POLY_VECTOR_SCALE;
        PolygonCollider2D col2d = ladder.GetComponent<PolygonCollider2D>();
        col2d.SetPath(0, poly_pts);
        if(name_str != null) {
            PT2.director.name_transform_map[name_str] = ladder.transform;
        }
    }
    /// <summary>
    /// Creates water in the object's rectangle, sized in tiles, with type P1_CLEAR_WATER by
    /// default. A false ql stops it, and without fill_color the fill uses the surface colour.
    /// use_rounded_corners gives corner code 1 and use_flat_corners gives 2; the later property
    /// wins.
    /// </summary>
    private void _HandleWater(XmlReader reader) 
    {
        Vector3 position = _GetTransformPosition(reader);
        float width = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
        float height = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;

        string true_water_name = "P1_CLEAR_WATER";
        string sort_layer_fg = null, sort_layer_bg = null, surf_color = WaterLogic.default_water_surface_color, spl_color = WaterLogic.default_water_splash_color, 
            fill_color = null; bool set_fill_color = false;
        float fill_alpha = 0;
        string fill_name = null;
        float spd = 1.0f, scale_X = 1.0f;
        string quest_log = null;
        bool water_moves = false;
        string name_str = null;
        int corners = 0;
        bool gfx_only = false;
        bool fill_all_bright = false;

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "type":
                        true_water_name = yamenu[1];
                        break;
                    case "spd":
                        spd = float.Parse(yamenu[1]);
                        break;
                    case "scale_x":
                        scale_X = float.Parse(yamenu[1]);
                        break;
                    case "sort_fg":
                        sort_layer_fg = yamenu[1];
                        break;

                    case "sort_bg":
                        sort_layer_bg = yamenu[1];
                        break;
                    case "surface_color":
                        surf_color = yamenu[1];
                        break;
                    case "splash_color":
                        spl_color = yamenu[1];
                        break;
                    case "fill_color":
                        fill_color = yamenu[1];
                        set_fill_color = true;
                        break;
                    case "fill_alpha":
                        fill_alpha = float.Parse(yamenu[1]);
                        break;
                    case "fill_name":
                        fill_name = yamenu[1];
                        break;
                    case "water_moves":
                        water_moves = true;
                        break;

                    case "ql":
                        quest_log = yamenu[1];
                        break;

                    case "use_rounded_corners":
                        corners = 1;
                        break;

                    case "use_flat_corners":
                        corners = 2;
                        break;

                    case "gfx_only":
                        gfx_only = true;
                        break;

                    case "fill_all_bright":
                        fill_all_bright = true;
                        break;
                    case "name":
                        name_str = yamenu[1];
                        break;

                    default:
                        throw new System.Exception("Unrecognized property requested of 'water' object. Culprit: " + yamenu[0]);
                }
            }
        }

        // The ql is evaluated after parsing, so an unknown property throws even when the water
        // would be skipped.
        if (quest_log != null)
        {
            if (PT2.save_file.QL_EvaluateExpression(quest_log) == false)
            {
                return;
            }
        }

        if (set_fill_color == false) {
            fill_color = surf_color;
        }

        WaterLogic spawned = water_prefab.Spawn<WaterLogic>(position);
        spawned.SetWater(true_water_name, width, height, spd, scale_X, surf_color, spl_color, fill_color, fill_name, fill_alpha, 
            sort_layer_fg, sort_layer_bg, water_moves, corners, gfx_only, fill_all_bright);

        if(name_str != null) {
            PT2.director.name_transform_map[name_str] = spawned.transform;
        }
    }
    /// <summary>
    /// Starts music from the first usable property of a 'music' object. A value either names the
    /// track directly or has the form "ql=&lt;expression&gt;;&lt;track&gt;" and counts only when
    /// the expression passes; for "ql=met_x;song_5" the expression is "met_x" and the track
    /// "song_5". Later properties are still read so the reader reaches &lt;/properties&gt;. If none
    /// qualifies, PlayMusic is not called.
    /// </summary>
    private void _HandleMusic(XmlReader reader)
    {
        bool found_one = false;
        string id_str = null;

        reader.Read(); reader.Read(); // <properties><property
        while (reader.Read())
        {
            if (reader.Name == _PROPERTIES)
            {// "properties"
                break;
            }
            string _attr_name = reader.GetAttribute(_NAME);
            if (_attr_name == null)
            {
                continue; // this can be common, so I'm putting a continue to reduce a if/else depth
            }
            if (found_one == true)
            {
                continue;
            }
            id_str = reader.GetAttribute(_VALUE);
            if (id_str.StartsWith("ql") == true)
            {
                int l = id_str.IndexOf(';');
                // Substring(3, l - 3) drops the "ql=" prefix and stops before ';'. A value
                // starting with "ql" but lacking ';' makes IndexOf return -1, and Substring
                // throws.
                string substring_quest_log = id_str.Substring(3, l - 3);
                if (PT2.save_file.QL_EvaluateExpression(substring_quest_log))
                {
                    id_str = id_str.Substring(l + 1);
                    found_one = true;
                }
            }
            else
            {
                found_one = true;
            }

        }
        if (found_one == false)
        {
            return;
        }

        PT2.sound_g.PlayMusic(id_str);
    }
    /// <summary>
    /// Loads parallax art from a 'level_art' object. Its type attribute may carry a ql and a
    /// starting scale; other keys are ignored. Each named property describes one layer, assigned to
    /// parallax_scrollers in property order. Names starting with "bg" go to the back parallax sort
    /// layer and the rest to the front, each side stepping its order by 5. A false ql still reads
    /// every property but changes no scroller.
    /// </summary>
    private void _HandleLevelArt (XmlReader reader) {
        int start_scale = 0;
        bool QL = true;
        string type_str = reader.GetAttribute("type");
        if (type_str != null) {
            string[] props = type_str.Split(';');
            for (int k = 0; k < props.Length; k++) {
                string[] yamenu = props[k].Split('=');
                switch (yamenu[0]) {
                    case "ql":
                        QL = PT2.save_file.QL_EvaluateExpression(yamenu[1]);
                        break;
                    case "scale":
                        start_scale = int.Parse(yamenu[1]);
                        break;
                    default:
                        break;
                }
            }
        }
        
        reader.Read(); reader.Read(); // <properties><property
        int j = -1;
        int n = 0;
        int m = 0;
        while (reader.Read()) {
            if (reader.Name == _PROPERTIES) {// "properties"
                break;
            }
            string _attr_name = reader.GetAttribute(_NAME);// L_Layer_[0-5]
            if (_attr_name == null) {
                continue; // this can be common, so I'm putting a continue to reduce a if/else depth
            }
            j++;
            //____ DATA PARSER START: reads the contents of an individual L_Layer_0 in the LevelArt Obj ____//
            bool is_back = _attr_name.StartsWith("bg");

            string graphic = null;
            bool scale_layer = true;
            float scale_x = 1f;
            float scale_y = 1f;
            float offset_x = 0f;
            float offset_y = 0f;
            float scroll_x = ParallaxScroller.LOCK_SCROLL_X;
            float scroll_y = ParallaxScroller.LOCK_SCROLL_Y;
            float auto_scroll_x = 0.0f;
            float auto_scroll_y = 0.0f;
            float anim_diff_spd = 1;
            float anim_alpha_spd = .1f;
            bool start_invis = false;
            string _attr_val = reader.GetAttribute(_VALUE);
            // A layer value is "key=value;...", such as "graphic=sky;scroll_x=0.2;tile_x=3".
            // tile_x or tile_y turns off scale_layer and sets that tiling factor, and anim takes
            // "speed,alpha_speed". Unknown keys throw.
            string[] subinstructions = _attr_val.Split(';');
            for (int i = 0; i < subinstructions.Length; i++) {
                string[] bill = subinstructions[i].Split('=');
                switch (bill[0]) {
                    case "graphic":
                        graphic = bill[1];
                        break;

                    case "add_x":
                        offset_x = float.Parse(bill[1]);
                        break;

                    case "add_y":
                        offset_y = float.Parse(bill[1]);
                        break;

                    case "scroll_x":
                        scroll_x = float.Parse(bill[1]);
                        break;

                    case "scroll_y":
                        scroll_y = float.Parse(bill[1]);
                        break;

                    case "auto_scroll_x":
                        auto_scroll_x = float.Parse(bill[1]);
                        break;

                    case "auto_scroll_y":
                        auto_scroll_y = float.Parse(bill[1]);
                        break;
                    case "anim":
                        string[] ba = bill[1].Split(',');
                        anim_diff_spd = float.Parse(ba[0]);
                        anim_alpha_spd = float.Parse(ba[1]);
                        break;
                    case "tile_x":
                        scale_layer = false;
                        scale_x = float.Parse(bill[1]);
                        break;

                    case "tile_y":
                        scale_layer = false;
                        scale_y = float.Parse(bill[1]);
                        break;

                    case "start_off":
                        start_invis = true;
                        break;
                    default:
                        throw new System.Exception("Unrecognized attribute requested of Parallax Scroller: " + bill[0]);
                }
            }
            if (QL == true) {
                ParallaxScroller ps = parallax_scrollers[j];
                if (is_back) {
                    ps.SetSortLayerAndOrder(GL.sort_layer_back_parallax, m);
                    m += 5;
                }
                else {
                    ps.SetSortLayerAndOrder(GL.sort_layer_front_parallax, n);
                    n += 5;
                }
                ps.LoadNewArt(graphic, scale_layer, scale_x, scale_y, offset_x, offset_y, scroll_x, scroll_y, auto_scroll_x, auto_scroll_y, 
                    anim_diff_spd, anim_alpha_spd, start_scale);
                if (start_invis == true) {
                    ps.EnableLayer(false);
                }
            }
        }
        // j holds the last used index, so j + 1 is the first unused scroller. With three layers j
        // ends at 2 and scrollers 3 and 4 are reset to sort layer 0, order 0; with no layers, 0 to
        // 4 are reset.
        j++;
        for (; j < 5; j++) {
            if (QL == true) {
                parallax_scrollers[j].SetSortLayerAndOrder(0, 0);
            }
        }
    }
    /// <summary>
    /// Pool size for a prefab loaded by a 'memory' object: its INITIAL_POOL_AMT_MAP entry, or 5.
    /// For example, EnemyVarmint gets 15 and EnemySlime gets 5.
    /// </summary>
    private int _GetInitialPoolAmount(string actual_prefab_name)
    {
        if (INITIAL_POOL_AMT_MAP.ContainsKey(actual_prefab_name))
        {
            return INITIAL_POOL_AMT_MAP[actual_prefab_name];
        }
        return 5;
    }
    /// <summary>
    /// Manages which lazily loaded prefabs and uncommon sound effects stay in memory for the level.
    /// Property order matters: _snd_packs and _snd_solos only count if they come before 'prefabs',
    /// because the sound call is made when 'prefabs' is reached, with the values seen so far.
    /// 'prefabs' lists PREFAB_NAME_MAP keys. Unless add_only, cached prefabs not in the list are
    /// destroyed and dropped, and listed ones not yet cached are loaded with their pool size. A
    /// memory object without 'prefabs' throws.
    /// </summary>
    private void _HandleMemory(XmlReader reader, bool add_only = false)
    {
        reader.Read(); reader.Read(); // <properties><property
        
        bool loaded_prefabs = false;
        string included_sfx_packs = string.Empty;
        string included_sfx_solos = string.Empty;
        while (reader.Read())
        {
            if (reader.Name == _PROPERTIES)
            {// "properties"
                break;
            }
            string _attr_name = reader.GetAttribute(_NAME);// "prefabs", "_snd_packs", "_snd_solos"
            if (string.IsNullOrEmpty(_attr_name))
            {
                continue;
            }
            else if (_attr_name == "_snd_packs") {
                included_sfx_packs = reader.GetAttribute(_VALUE);
            } else if (_attr_name == "_snd_solos") {
                included_sfx_solos = reader.GetAttribute(_VALUE);
            } else if (_attr_name == "prefabs")
            {
                loaded_prefabs = true;
                PT2.sound_g.ManageUncommonSfxMemory(included_sfx_packs, included_sfx_solos, add_only);
                string _attr_val = reader.GetAttribute(_VALUE);
                // An empty prefab list skips both removal and loading, though the sound call above
                // has already run.
                if (string.IsNullOrEmpty(_attr_val))
                {
                    continue;
                }
                HashSet<string> prefab_set = new HashSet<string>();
                string[] subinstructions = _attr_val.Split(',');
                for (int i = 0; i < subinstructions.Length; i++)
                {
                    // Keys are translated to prefab names, so p1_bee and p1_jelly both become
                    // EnemyVarmint and the set holds it once.
                    string true_name = PREFAB_NAME_MAP[subinstructions[i]];
                    prefab_set.Add(true_name);
                }
                // if only_add was requested, d'onut bother removing prefabs
                if (add_only == false)
                {
                    // The keys are copied first because removing entries while enumerating the
                    // dictionary itself would throw InvalidOperationException.
                    var copy_of_existing_pfbs = new List<string>(prefabs_in_memory.Keys);
                    foreach (string prefab_name in copy_of_existing_pfbs)
                    {
                        if (prefab_set.Contains(prefab_name) == false)
                        {   // we don't want to keep THIS prefab in memory
                            // DestroyAll removes the pooled instances of a prefab the new level
                            // does not list.
                            prefabs_in_memory[prefab_name].DestroyAll();
                            prefabs_in_memory.Remove(prefab_name);
                        }
                    }
                }
                // now, we can ASSURE that we have all the prefabs
                foreach (string prefab_name in prefab_set)
                {
                    if (prefabs_in_memory.ContainsKey(prefab_name) == true)
                    {   // The prefab we want already exists in our memory pool
                        continue;
                    }
                    prefabs_in_memory[prefab_name] = (GameObject)Resources.Load("Prefabs/" + prefab_name);
                    prefabs_in_memory[prefab_name].CreatePool(_GetInitialPoolAmount(prefab_name));
                }

            }
            else
            {
                throw new System.Exception("'memory' object has an unrecognized memory category! Culprit = " + _attr_name);
            }

        }
        if(loaded_prefabs == false)
        {
            throw new System.Exception("All 'memory' objects must have a 'prefabs' field!");
        }

    }
    /// <summary>
    /// Fills _GIS_PAK_instruction_map from a GIS_PACK object's properties. A property named "3-1_2"
    /// stores its value in slot 3, the number before the first '-'; a later property with the same
    /// number replaces the value. The two Read calls reach &lt;properties&gt;, and the method
    /// returns at its closing tag.
    /// </summary>
    private void __Process_GIS_PACK(XmlReader reader)
    {
        reader.Read(); reader.Read(); // <properties><property
        while (reader.Read())
        {
            if (reader.Name == _PROPERTIES)
            {// "properties"
                return;
            }
            // GIS_PACK looks like: <property name="#-#_#" value="(GIS_INSTRUCTIONS)"/>
            string _attr_name = reader.GetAttribute(_NAME);
            if (_attr_name == null)
            {
                continue;
            }

            string[] names = _attr_name.Split('-');
            int pack_num = int.Parse(names[0]);
            _GIS_PAK_instruction_map[pack_num] = reader.GetAttribute(_VALUE);

        }

    }
    #endregion
    // ==================================== | T M X | F I L E | U T I L I T I E S | ================================================ //

    private void _HandleDoor(XmlReader reader)
    {
        // Creates a door (FunnelStart) over the object's rectangle. exist_ql decides now whether
        // it exists, while 'open', 'opened_ql' and 'ql_to_open_lock' are quest-log strings passed
        // on unevaluated. 'pan' and 'half_pan' both set the pan vector, and half_pan also sets its
        // flag. The rectangle's size in tiles is passed with the other settings, and a name
        // registers the door.
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        float W = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH, H = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;

        FunnelStart.DOOR_PROFILE type = FunnelStart.DOOR_PROFILE.TOUCH_TRIGGER;
        string ql = null;
        int door_id = 0;
        string q_l = null;
        string unlocked_GIS = null;
        string opened_ql = null;
        float move_speed = 1f;
        Vector3 pan = Vector3.zero;
        bool half_pan = false;
        string name_str = null;
        float GIS_pan_off_y = 0f;
        string sort_layer = null;
        string color = null;
        string center_point_container_override = null;
        string summon_text = null;
        bool always_starts_closed = false;
        bool skirt_owp = false;

        string type_string = reader.GetAttribute("type");
        if (type_string != null) {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++) {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0]) {
                    case "profile":
                        type = (FunnelStart.DOOR_PROFILE)Enum.Parse(typeof(FunnelStart.DOOR_PROFILE), yamenu[1]);
                        break;

                    case "open":
                        ql = yamenu[1];
                        break;

                    case "id":
                        door_id = Int32.Parse(yamenu[1]);
                        break;

                    case "opened_ql":
                        opened_ql = yamenu[1];
                        break;

                    case "ql_to_open_lock":
                        q_l = yamenu[1];
                        break;

                    case "unlocked_GIS":
                        unlocked_GIS = yamenu[1];
                        break;

                    case "exist_ql":
                        if (PT2.save_file.QL_EvaluateExpression(yamenu[1]) == false) {
                            return;
                        }
                        break;

                    case "transition_time":
                        move_speed = Single.Parse(yamenu[1]);
                        break;

                    case "pan":
                        pan = PT2.GIS_ParseVec(yamenu[1]);
                        break;

                    case "summon_text":
                        summon_text = yamenu[1];
                        break;

                    case "half_pan":
                        pan = PT2.GIS_ParseVec(yamenu[1]);
                        half_pan = true;
                        break;

                    case "add_off_y":
                        GIS_pan_off_y = float.Parse(yamenu[1]);
                        break;
                    case "name":
                        name_str = yamenu[1];
                        break;
                    case "sort":
                        sort_layer = yamenu[1];
                        break;
                    case "color":
                        color = yamenu[1];
                        break;

                    case "override_center_pt":
                        center_point_container_override = yamenu[1];
                        break;

                    case "always_starts_closed":
                        always_starts_closed = true;
                        break;

                    case "skirt_owp":
                        skirt_owp = true;
                        break;
                    default:
                        throw new System.Exception("Unrecognized property while parsing 'Door' object. Culprit: " + yamenu[0]);
                }
            }
        }
        Vector3 pos = new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0);
        var door = door_prefab.Spawn<FunnelStart>(pos, Quaternion.identity);
        door.InitializeFunnelStart(type, W, H, ql, door_id, opened_ql, q_l, unlocked_GIS, move_speed, pan, half_pan, GIS_pan_off_y, sort_layer, color, summon_text, center_point_container_override, always_starts_closed, skirt_owp);

        if(name_str != null) {
            PT2.director.name_transform_map[name_str] = door._transform;
        }
    }
    /// <summary>
    /// Places the gale_script object at an end_door. Only the end_door whose id equals door_end_id
    /// is used; others return as soon as their id is parsed, so their later properties are not
    /// checked. The chosen door sets position, facing, mode and camera config, and records a
    /// checkpoint. facing is required and must be right, left, rand (50/50) or keep.
    /// map_battle_exit replaces the position with the stored battle coordinates.
    /// </summary>
    private void _HandleEndDoor(XmlReader reader)
    {
        Vector3 pos = _GetTransformPosition(reader);

        int door_id = -1;
        int config_id = 0;
        string facing = null;
        int start_zoom_lvl = -1;
        GALE_MODE player_mode = GALE_MODE.DEFAULT;
        bool map_battle_exit = false;
        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "id":
                        door_id = Int32.Parse(yamenu[1]);
                        if (door_end_id != door_id)
                        {
                            return;
                        }
                        break;

                    case "facing":
                        facing = yamenu[1];
                        break;

                    case "config":
                        config_id = Int32.Parse(yamenu[1]);
                        break;

                    case "start_zoom_lvl":
                        start_zoom_lvl = Int32.Parse(yamenu[1]);
                        break;
                    case "mode":
                        player_mode = (GALE_MODE)Enum.Parse(typeof(GALE_MODE), yamenu[1]);
                        break;

                    case "map_battle_exit":
                        map_battle_exit = true;
                        break;

                    default:
                        throw new System.Exception("'end_door' met unrecognized attribute. Culprit: " + yamenu[0]);
                }
            }
        }

        if (map_battle_exit == true)
        {
            pos = new Vector3(WorldMapFoeLogic.X_WHERE_BATTLE_OCCURRED, WorldMapFoeLogic.Y_WHERE_BATTLE_OCCURRED, 0);
        }

        if (door_id == -1)
        {
            throw new System.Exception("'end_door' objects need to have their id property set!");
        }

        // Position and scale are written to the gale_script transform directly; 'left' uses
        // GL.flipped_x as the scale.
        PT2.gale_script.GetTransform().position = pos;

        if (facing == "right")
        {
            PT2.gale_script.GetTransform().localScale = Vector3.one;
        }
        else if (facing == "left")
        {
            PT2.gale_script.GetTransform().localScale = GL.flipped_x;
        }
        else if (facing == "rand")
        {
            PT2.gale_script.GetTransform().localScale = (UnityEngine.Random.value > 0.5f) ? Vector3.one : GL.flipped_x;

        }
        else if (facing == "keep")
        {
            // DO NOTHING
        }
        else
        {
            throw new System.Exception("EndDoor 'facing' has an undefined value!");
        }

        PT2.gale_script.SetGaleModeOnLevelLoad(player_mode);

        // The camera switches to the door's config id, and the checkpoint is recorded with the
        // same position, config and facing.
        PT2.camera_control.SwitchCameraConfig(config_id, 0, true, start_zoom_lvl);
        PT2.gale_interacter.RecordCheckpoint(pos, config_id, facing, true);

    }
    /// <summary>
    /// Parses "x,y" into a vector: x is shifted by x_offset, and y is subtracted from y_offset,
    /// flipping a downward y. "3,4" with offsets 1 and 10 gives (4, 6).
    /// </summary>
    private Vector2 _GetVector2FromString(string x_comma_y, float x_offset, float y_offset)
    {
        string[] yamenu = x_comma_y.Split(',');
        return new Vector2(float.Parse(yamenu[0]) + x_offset, y_offset - float.Parse(yamenu[1]));
    }
    /// <summary>
    /// Spawns loot at the object's centre. An id is required. The object code uses "loot" and the
    /// position, and OC_ShouldISpawn with the optional ql decides whether the loot spawns. Quantity
    /// defaults to 1, gravity to 4 and angle to 0, and a name registers the spawned loot.
    /// </summary>
    private void _HandleLoot(XmlReader reader)
    {
        Vector3 position = _GetTransformPosition(reader);
        string object_code = _CreateGenericObjectCode("loot", position);

        int loot_type = -1;
        int quantity = 1;
        string gamestate_string = null;
        string q_l = null;
        bool shiny = false;
        bool partial = false;

        string name_string = null, sort = null;
        float gravity = 4f;
        float angle = 0f;
        bool use_all_bright = false;

        string type_string = reader.GetAttribute("type");
        if (type_string != null) {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++) {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0]) {
                    case "id":
                        loot_type = Int32.Parse(yamenu[1]);
                        break;
                    case "quantity":
                        quantity = Int32.Parse(yamenu[1]);
                        break;
                    case "ql":
                        q_l = yamenu[1];
                        break;
                    case "collected_GIS":
                        gamestate_string = yamenu[1];
                        break;
                    case "shiny":
                        shiny = true;
                        break;
                    case "partial":
                        partial = true;
                        break;
                    case _NAME:
                        name_string = yamenu[1];
                        break;
                    case "gravity":
                        gravity = float.Parse(yamenu[1]);
                        break;
                    case "angle":
                        angle = float.Parse(yamenu[1]);
                        break;
                    case "sort":
                        sort = yamenu[1];
                        break;
                    case "use_all_bright":
                        use_all_bright = true;
                        break;

                    default:
                        throw new System.Exception("LOOT specification encounterend an unknown arg: " + yamenu[0]);
                }
            }
        }

        if (loot_type == -1) {
            throw new System.Exception("LOOT specification MUST have 'id' field specified!");
        }

        if (PT2.save_file.OC_ShouldISpawn(object_code, q_l) == false) {
            return;
        }
        LootLogic loot_logic = PT2.item_gen.SpawnLoot(loot_type, quantity, position, gamestate_string, Vector2.zero, shiny, partial, true, true, angle, gravity, sort, use_all_bright);
        if (name_string != null) {
            PT2.director.name_transform_map[name_string] = loot_logic._transform;
        }
    }
    /// <summary>
    /// Creates an NPC centred on its rectangle and sized in tiles. 'speech' and 'GIS' are mutually
    /// exclusive and set uses_gamestate_string to true or false. A false ql stops creation at that
    /// point of the parse, and two names throw. 'spacing' maps auto, left, right, face_right and
    /// face_left to codes 0, 1, 2, 8 and 9, and any other word to 3, with an optional multiplier
    /// after a comma. 'controller' is accepted and ignored; unknown keys throw.
    /// </summary>
    private void _HandleNPC(XmlReader reader)
    {
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        float W = Single.Parse(reader.GetAttribute("width"));
        float H = Single.Parse(reader.GetAttribute("height"));
        W /= _TILE_LENGTH;
        H /= _TILE_LENGTH;
        Vector3 pos = new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0f);
        string _name_string = null;
        string type_string = reader.GetAttribute("type");
        string gamestate_string = null, speech = "panselo_woman", behavior_string = null, voice = null,
            sort_string = null, override_idle = null, override_talk = null, override_pace = null, special_save_command = null;
        int spacing_code = 0;
        float space_multiplier = 0.5f, voice_pitch = 1f, spd = 3f, talk_range = 1.5f, wander_timeout = 0f;
        bool face_right = false;
        
        bool uses_gamestate_string = true, wander = false, shiny = false, use_all_bright = false, 
            floating = false, long_talker = false;

        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "controller":
                        break;

                    case "profile":
                        speech = yamenu[1];
                        break;

                    case "speech":
                        uses_gamestate_string = true;
                        if (gamestate_string != null)
                        {
                            throw new System.Exception("NPCs can only have one of 'speech' or 'GIS' arguments specified. No multiples allowed!");
                        }
                        gamestate_string = yamenu[1];
                        break;

                    case "GIS":
                        uses_gamestate_string = false;
                        if (gamestate_string != null)
                        {
                            throw new System.Exception("NPCs can only have one of 'speech' or 'GIS' arguments specified. No multiples allowed!");
                        }
                        gamestate_string = yamenu[1];
                        break;

                    case "ql":
                        bool ang = PT2.save_file.QL_EvaluateExpression(yamenu[1]);
                        if (!ang)
                        {
                            return;
                        }
                        break;

                    case _NAME:
                        if (_name_string != null)
                        {
                            throw new System.Exception("NPC has been given two names! Culprits: '" + _name_string + "' AND '" + yamenu[1] + "'!!");
                        }
                        _name_string = yamenu[1];
                        break;

                    case "sort":
                        sort_string = yamenu[1];
                        break;

                    case "face_right":
                        face_right = true;
                        break;

                    case "spacing":
                        string[] temp = yamenu[1].Split(',');
                        if (temp[0] == "auto")
                        {
                            spacing_code = 0;
                        }
                        else if (temp[0] == "left")
                        {
                            spacing_code = 1;
                        }
                        else if (temp[0] == "right")
                        {
                            spacing_code = 2;
                        }
                        else if (temp[0] == "face_right")
                        {
                            spacing_code = 8;
                        }
                        else if (temp[0] == "face_left")
                        {
                            spacing_code = 9;
                        }
                        else
                        {
                            spacing_code = 3;//(space)
                        }
                        if (temp.Length > 1)
                        {
                            space_multiplier = float.Parse(temp[1]);//(.5f)
                        }
                        break;

                    case "behavior":
                        behavior_string = yamenu[1];
                        break;

                    // 'voice' takes "name[,pitch]"; pitch defaults to 1.
                    case "voice":
                        string[] lucario = yamenu[1].Split(',');
                        voice = lucario[0];
                        if (lucario.Length > 1)
                        {
                            voice_pitch = float.Parse(lucario[1]);
                        }
                        break;

                    case "spd":
                        spd = float.Parse(yamenu[1]);
                        break;

                    case "long_talker":
                        long_talker = true;
                        break;

                    case "timeout":
                        wander_timeout = float.Parse(yamenu[1]);
                        break;

                    // The 'remove' key sets the wander flag passed to the NPC.
                    case "remove":
                        wander = true;
                        break;
                    case "override_action":
                        special_save_command = yamenu[1];
                        break;
                    case "override_idle":
                        override_idle = yamenu[1];
                        break;
                    case "override_talk":
                        override_talk = yamenu[1];
                        break;
                    case "override_pace":
                    case "override_walk":
                        override_pace = yamenu[1];
                        break;

                    case "talk_range":
                        talk_range = Single.Parse(yamenu[1]);
                        break;
                    case "shiny":
                        shiny = true;
                        break;

                    case "all_bright":
                    case "use_all_bright":
                        use_all_bright = true;
                        break;
                    case "floating":
                        floating = true;
                        break;

                    default:
                        throw new System.Exception("'NPC' encountered an unrecognized argument! Culprit: " + yamenu[0]);
                }
            }
        }
        // All parsed settings, including W and H in tiles, go to InitializeNpc in one call.
        var met = npc_prefab.Spawn<NpcLogic>(pos);
        met.InitializeNpc(speech, gamestate_string, uses_gamestate_string, behavior_string, face_right, spacing_code, space_multiplier, spd, voice, voice_pitch, W, H, 
            talk_range, wander_timeout, wander, sort_string, override_idle, override_talk, override_pace, special_save_command, shiny, floating, long_talker, use_all_bright);

        if (_name_string != null)
        {
            if ( PT2.director.name_transform_map.ContainsKey(_name_string) )
            {
                PT2.director.name_transform_map[_name_string] = met._transform;
            } else
            {
                PT2.director.name_transform_map.Add(_name_string, met._transform);
            }
        }
    }
    /// <summary>
    /// Creates a pipe node at the object's centre and stores it in PipeNodeLogic.pipes_array at its
    /// id, so an id is required and must fit the array; without one, index -1 throws. The U, D, L
    /// and R integer properties default to -1, and gales_sort defaults to "game_objects,50".
    /// </summary>
    private void _HandlePipe(XmlReader reader)
    {
        Vector3 pos = _GetTransformPosition(reader);

        PipeNodeLogic node_log = pipe_node_prefab.Spawn<PipeNodeLogic>(pos);

        PipeNodeLogic.PIPE_TYPE type = PipeNodeLogic.PIPE_TYPE.NONE;
        int id = -1;
        string forward = null;
        int U = -1, D = -1, L = -1, R = -1;
        bool exitable_manually = false;
        float barf_speed = 0f;
        string gales_sort = "game_objects,50";

        string type_string = reader.GetAttribute("type");
        if (type_string != null)
        {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++)
            {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0])
                {
                    case "profile":
                        type = (PipeNodeLogic.PIPE_TYPE)Enum.Parse(typeof(PipeNodeLogic.PIPE_TYPE), yamenu[1]);
                        break;

                    case "id":
                        id = Int32.Parse(yamenu[1]);
                        break;

                    case "forward":
                        forward = yamenu[1];
                        break;

                    case "gales_sort":
                        gales_sort = yamenu[1];
                        break;

                    case "U":
                        U = Int32.Parse(yamenu[1]);
                        break;

                    case "D":
                        D = Int32.Parse(yamenu[1]);
                        break;

                    case "L":
                        L = Int32.Parse(yamenu[1]);
                        break;

                    case "R":
                        R = Int32.Parse(yamenu[1]);
                        break;

                    case "exitable":
                        exitable_manually = true;
                        break;

                    case "tiles_per_sec":
                        barf_speed = Single.Parse(yamenu[1]);
                        break;

                    default:
                        throw new System.Exception("Malformed TUBE DOOR object! Unrecognized property : " + yamenu[1]);
                }
            }
        }

        PipeNodeLogic.pipes_array[id] = node_log;
        node_log.Initialize(type, id, forward, gales_sort, U, D, L, R, exitable_manually, barf_speed);
    }
    /// <summary>
    /// Decodes one TMX tile layer into the tk2d map. The text is base64 of zlib-compressed data
    /// holding one little-endian 32-bit global tile id per cell, rows top to bottom, and exactly
    /// width*height ids are read. Row j goes to tk2d row tile_map.height - 1 - j, so with height
    /// 128 the file's top row lands in row 127. An id of 0 is an empty cell; otherwise the tile
    /// index is the id minus 1 and the top three bits choose the flip flags.
    /// </summary>
    private void _DrawTileLayer(string zlib_64_data, int layer_index, int sort_layer_id, int sort_number)
    {
        byte[] b_array = Convert.FromBase64String(zlib_64_data);
        Stream n = new MemoryStream(b_array, false);
        Stream tileData = new ZlibStream(n, CompressionMode.Decompress, false);
        // Disposing the BinaryReader also closes the zlib and memory streams it wraps.
        using (BinaryReader reader = new BinaryReader(tileData))
        {
            //for every tile in tile map, add its index to the tileData array
            for (int j = 0; j < curr_level_height; j++)
            {
                int y = tile_map.height - 1 - j;
                for (int i = 0; i < curr_level_width; i++)
                {
                    UInt32 a = reader.ReadUInt32();
                    if (a == 0)
                        continue;
                    tile_map.SetTile(i, y, layer_index, (int)a - 1);
                    tile_map.SetTileFlags(i, y, layer_index, TILE_FLAGS_MAP[a >> 29]);
                }
            }
        }

        // The layer manager records its sort layer and order here; _LoadLevel commits them after
        // the map is built.
        tile_layers[layer_index].SetSortLayerAndNumber(sort_layer_id, sort_number);
    }
    /// <summary>
    /// Creates terrain from a polygon or polyline object. x, y and the type attribute are captured
    /// before the two Read calls move onto the shape child, whose name decides the collider:
    /// &lt;polygon&gt; gives a closed polygon collider, and anything else gives an edge collider
    /// that also joins the one-way list. Points are offset by x, y and divided by 16. The piece
    /// sits at the map origin under the Colliders child and gets world-map or normal extra
    /// properties from the type string.
    /// </summary>
    private void _Create2DPolygonCollider(XmlReader reader, bool is_world_map_terrain = false)
    {
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        string type_string = reader.GetAttribute("type");
        reader.Read(); reader.Read(); // polygon >>
        string s = reader.GetAttribute("points");

        string[] pts = s.Split(_polygon_delimiters);
        Vector2[] poly_pts = new Vector2[pts.Length / 2];
        for (int i = 0; i < pts.Length; i += 2)
        {
            poly_pts[i / 2] = new Vector2((Single.Parse(pts[i + 0]) + X) / _TILE_LENGTH, (Single.Parse(pts[i + 1]) + Y) / _TILE_LENGTH);
        }
        TerrainLogic thing;
        if (reader.Name == "polygon")
        {
            thing = terrain_prefab.Spawn<TerrainLogic>(new Vector3(MAP_ORIGIN_X, MAP_ORIGIN_Y, 0), Quaternion.identity);
            thing._transform.parent = _colliders;
            thing.SetPolygonCollider(poly_pts);
        }
        else
        {
            thing = terrain_prefab.Spawn<TerrainLogic>(new Vector3(MAP_ORIGIN_X, MAP_ORIGIN_Y, 0), Quaternion.identity);
            thing._transform.parent = _colliders;
            thing.SetEdgeCollider(poly_pts);
            one_way_colliders.Add(thing._edge_collider);
        }

        if (is_world_map_terrain)
        {
            thing.SetWorldMapTerrainProperties(type_string);
        }
        else
        {
            thing.SetExtraProperties(type_string);
        }
    }
    /// <summary>
    /// Creates rectangular terrain centred on the object and parented under Colliders. Besides the
    /// size in tiles, it passes integer tile coordinates of the rectangle's lower left. For x=32,
    /// y=64, width 32 and height 16: W=2, H=1, map x 2, map y 127.5 - 4 - 1 + 0.5 = 123, and the
    /// centre is (2.5, 123).
    /// </summary>
    private void _CreateRectangleCollider(XmlReader reader, bool is_world_map_terrain = false)
    {
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        float W = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH, H = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;

        string type_string = reader.GetAttribute("type");

        float map_space_x = X / _TILE_LENGTH;
        float map_space_y = MAP_ORIGIN_Y - (Y / _TILE_LENGTH) - H + 0.5f;

        var thing = terrain_prefab.Spawn<TerrainLogic>(new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0));
        thing._transform.parent = _colliders;
        thing.SetRectangularCollider(W, H, (int)map_space_x, (int)map_space_y);

        if (is_world_map_terrain)
        {
            thing.SetWorldMapTerrainProperties(type_string);
        }
        else
        {
            thing.SetExtraProperties(type_string);
        }
    }
    /// <summary>
    /// Creates a rectangular AI zone centred on the object; AIZone parses its type string, in the
    /// forms shown above, together with the size in tiles.
    /// </summary>
    private void __CreateRectangleAIZone(XmlReader reader)
    {
        //AIZ::: type=7=A/.084=B/.013=C/.044=D/.006=F/.078 width=#=16 height=#=240 x=#=2640 y=#=3840
        //AIZ::: type=PROX_AWARE;dir=left;rate=2;attack=(null);BEH_CUE=START_LOW;SCL_OF_RARITY=1 width=#=2560 height=#=1360 x=#=2896 y=#=3856
        //don't be confused: AIZones are using TMX's object layer

        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        float W = Single.Parse(reader.GetAttribute("width")), H = Single.Parse(reader.GetAttribute("height"));
        W /= _TILE_LENGTH;
        H /= _TILE_LENGTH;
        Vector3 pos = new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0);
        var aizone = ai_zone_prefab.Spawn<AIZone>(pos);

        string type_str = reader.GetAttribute("type");
        aizone.SetAttributesForRectZone(type_str, W, H);
    }

    // music field
    private void _CreateSongField(XmlReader reader)
    {
        // Song fields reuse the AI zone pool and the rectangle placement but are configured by
        // SetAttributesForSongField.
        float X = Single.Parse(reader.GetAttribute("x")), Y = Single.Parse(reader.GetAttribute("y"));
        float W = Single.Parse(reader.GetAttribute("width")), H = Single.Parse(reader.GetAttribute("height"));
        W /= _TILE_LENGTH;
        H /= _TILE_LENGTH;
        Vector3 pos = new Vector3(MAP_ORIGIN_X + (W / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (H / 2) - (Y / _TILE_LENGTH), 0);
        var aizone = ai_zone_prefab.Spawn<AIZone>(pos);

        string type_str = reader.GetAttribute("type");
        aizone.SetAttributesForSongField(type_str, W, H);
    }
    /// <summary>
    /// Sends a camera config's bounds to the camera controller. Rectangle values are in tiles, and
    /// the bounds are left MAP_ORIGIN_X + X, right that plus W, bottom MAP_ORIGIN_Y - Y - H, top
    /// MAP_ORIGIN_Y - Y; X=0, Y=0, W=30, H=15 gives -0.5, 29.5, 112.5 and 127.5. follow maps point,
    /// horizontal and vertical to 1, 2 and 3, and anything else to 0.
    /// </summary>
    private void _HandleCamConfig(XmlReader reader)
    {
        float X = Single.Parse(reader.GetAttribute("x")) / _TILE_LENGTH, Y = Single.Parse(reader.GetAttribute("y")) / _TILE_LENGTH;
        float W = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH, H = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;
        int config_id = 0;
        float force_zoom_allowance = -1;
        float no_zoom = -1;
        float follow = 0;

        string type_string = reader.GetAttribute("type");
        if (type_string != null) {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++) {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0]) {
                    case "id":
                        config_id = Int32.Parse(yamenu[1]);
                        break;
                    case "zoom_allowance":
                        force_zoom_allowance = Single.Parse(yamenu[1]);
                        break;
                    case "no_zoom":
                        no_zoom = Single.Parse(yamenu[1]);
                        break;
                    case "follow":
                        if (yamenu[1] == "point") {
                            follow = 1f;
                        } else if (yamenu[1] == "horizontal") {
                            follow = 2f;
                        } else if (yamenu[1] == "vertical") {
                            follow = 3f;
                        } else {
                            follow = 0f;
                        }
                        break;
                    default:
                        throw new Exception("Camera 'config' object encountered an unrecognized property: " + yamenu [0]);
                }
            }
        }
        
        // Without zoom_allowance, no_zoom is used if given. Otherwise the height decides: up to
        // 12.1 tiles gives 0, up to 16.1 gives 1 and taller gives 2, so a 15-tile-high area gets
        // 1.
        if (force_zoom_allowance == -1) {
            if (no_zoom != -1) {
                force_zoom_allowance = no_zoom;
            } else if (H <= 12.1f) {
                force_zoom_allowance = 0f;
            } else if (H <= 16.1f) {
                force_zoom_allowance = 1f;
            } else {
                force_zoom_allowance = 2f;
            }
        }
        PT2.camera_control.SetOuterboxLimits(config_id, no_zoom, W, H, force_zoom_allowance, 
            MAP_ORIGIN_X + X, MAP_ORIGIN_X + X + W, 
            MAP_ORIGIN_Y - Y - H, MAP_ORIGIN_Y - Y, follow);
    }
    /// <summary>
    /// Creates a trigger from a rectangle (centred, sized in tiles) or a polygon (points offset by
    /// x, y and divided by 16, anchored at the map origin). GIS is required, and a false ql returns
    /// before spawning. remove, timeout (default 1), behavior and name are optional.
    /// </summary>
    private void _HandleTrigger (XmlReader reader) {
        bool is_rectangular = true;
        string type_string = reader.GetAttribute("type");
        Vector3 pos;
        Vector2[] poly_pts = null;
        float w = 0f, h = 0f;
        // For polygons the reader moves onto the <polygon> child here, after the type attribute
        // was captured above.
        if (reader.GetAttribute("width") == null) {
            is_rectangular = false;
            float X = Single.Parse(reader.GetAttribute("x"));
            float Y = Single.Parse(reader.GetAttribute("y"));
            reader.Read(); reader.Read(); // polygon >>
            string s = reader.GetAttribute("points");
            string[] pts = s.Split(_polygon_delimiters);
            poly_pts = new Vector2[pts.Length / 2];
            for (int i = 0; i < pts.Length; i += 2) {
                poly_pts[i / 2] = new Vector2((Single.Parse(pts[i + 0]) + X) / _TILE_LENGTH, (Single.Parse(pts[i + 1]) + Y) / _TILE_LENGTH);
            }
            pos = new Vector3(MAP_ORIGIN_X, MAP_ORIGIN_Y, 0);
        }
        else {
            float X = Single.Parse(reader.GetAttribute("x"));
            float Y = Single.Parse(reader.GetAttribute("y"));

            w = Single.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
            h = Single.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;
            pos = new Vector3(MAP_ORIGIN_X + (w / 2f) + (X / _TILE_LENGTH), MAP_ORIGIN_Y - (h / 2) - (Y / _TILE_LENGTH), 0);
        }

        string GIS = null, Q_L = null, name_str = null, behavior = null;
        bool remove = false;
        float timeout = 1f;

        if (type_string != null) {
            string[] props = type_string.Split(';');
            for (int j = 0; j < props.Length; j++) {
                string[] yamenu = props[j].Split('=');
                switch (yamenu[0]) {
                    case "GIS":
                        GIS = yamenu[1];
                        break;
                    case "ql":
                        if (!PT2.save_file.QL_EvaluateExpression(yamenu[1]))
                            return;
                        break;
                    case "remove":
                        remove = true;
                        break;
                    case "name":
                        name_str = yamenu[1];
                        break;
                    case "timeout":
                        timeout = Single.Parse(yamenu[1]);
                        break;
                    case "behavior":
                        behavior = yamenu[1];
                        break;
                    default:
                        throw new System.Exception("Unrecognized attribute on 'trigger' object. Offender: " + yamenu[0]);
                }
            }
        }

        // A trigger without GIS throws; a false ql has already returned before this check.
        if (GIS == null) {
            throw new System.Exception("Triggers must have their 'GIS' field supplied. Otherwise, it's a do-nothing trigger");
        }
        TriggerLogic obj = trigger_prefab.Spawn<TriggerLogic>(pos, Quaternion.identity);
        if (is_rectangular) {
            obj.SetTriggerColliderRectangle(w, h);
        }
        else {
            obj.SetTriggerColliderPolygon(poly_pts);
        }

        obj.SetTrigger(GIS, remove, timeout, behavior);

        if (name_str != null) {
            PT2.director.name_transform_map[name_str] = obj.transform;
        }
    }

    /// <summary>
    /// Creates a particle emitter over the object's rectangle. 'target' takes
    /// "name[,width,height]"; when more than the name is given it replaces the emitter size, and
    /// both a width and a height must follow. With neither pps nor ppts set, ppts becomes 0.25. A
    /// false ql stops creation.
    /// </summary>
    private void _HandleParticleEmitter (XmlReader reader) {
        float W = float.Parse(reader.GetAttribute("width")) / _TILE_LENGTH;
        float H = float.Parse(reader.GetAttribute("height")) / _TILE_LENGTH;
        float x = MAP_ORIGIN_X + (W / 2) + float.Parse(reader.GetAttribute("x")) / _TILE_LENGTH;
        float y = MAP_ORIGIN_Y - (H / 2) - float.Parse(reader.GetAttribute("y")) / _TILE_LENGTH;

        ParticleEmitterLogic.EMISSION_TYPE type = ParticleEmitterLogic.EMISSION_TYPE.NONE;
        string name_str = null, target_name = null;
        float pps = 0;// particles per second
        bool paused = false;
        float ppts = 0;// particles per tick
        int starts_with = 0;
        string attr = reader.GetAttribute("type");
        string color = null;

        if (attr != null) {
            string[] types = attr.Split(';');
            foreach (string a in types) {
                string[] b = a.Split('=');
                switch (b[0]) {
                    case "ql":
                        if (PT2.save_file.QL_EvaluateExpression(b[1]) == false) {
                            return;
                        }
                        break;
                    case "type":
                        {
                            type = (ParticleEmitterLogic.EMISSION_TYPE)Enum.Parse(typeof(ParticleEmitterLogic.EMISSION_TYPE), b[1]);
                        }
                        break;
                    case "pps":
                        pps = float.Parse(b[1]);
                        break;
                    case "ppts":
                        ppts = float.Parse(b[1]);
                        break;
                    case "starts_with":
                        starts_with = int.Parse(b[1]);
                        break;
                    case "target":
                        string[] v = b[1].Split(',');
                        target_name = v[0];
                        if (v.Length > 1) {
                            W = float.Parse(v[1]);
                            H = float.Parse(v[2]);
                        }
                        break;
                    case _NAME:
                        name_str = b[1];
                        break;
                    case "paused":
                        paused = true;
                        break;
                    case "color":
                        color = b[1];
                        break;
                    default:
                        throw new Exception("Unrecognized attribute on 'particle emitter' object. Offender: " + b[0]);
                }
            }
        }
        if (ppts == 0 && pps == 0) {
            ppts = 0.25f;
        }

        PT2.p_g.CreateNewParticleEmitter(type, name_str, color, target_name, x, y, W, H, pps, ppts, starts_with, paused);
    }
    /// <summary>
    /// Expands a lazy object. The integer type attribute indexes DB.LAZY_OBJs, whose entry splits
    /// on "/=/" into a ql expression, an object name and a type string; an empty ql passes. The map
    /// object's x, y, width and height are copied into a one-element &lt;object&gt; XML string that
    /// goes through _CreateLevelObjects, so the entry's name must be one that method dispatches. An
    /// entry "/=/enemy/=/type=p1_slime" creates an enemy with the map object's rectangle.
    /// </summary>
    private void _HandleLazyObject (XmlReader reader) {
        int type = int.Parse(reader.GetAttribute("type"));
        string[] data_array = DB.LAZY_OBJs[type].Split(LAZY_OBJ_SEPARATOR, StringSplitOptions.None);
        string q_l = data_array[0];
        if (string.IsNullOrEmpty(q_l) == false && PT2.save_file.QL_EvaluateExpression(q_l) == false) {
            return;
        }
        string x = reader.GetAttribute("x");
        string y = reader.GetAttribute("y");
        string width = reader.GetAttribute("width");
        string height = reader.GetAttribute("height");

        string name = data_array[1];
        string tmx_type = data_array[2];
        string final_xml = String.Format("<object name=\"{0}\" type=\"{1}\" x=\"{2}\" y=\"{3}\" width=\"{4}\" height=\"{5}\"/>", name, tmx_type, x, y, width, height);
        XmlReader supreme_reader = XmlReader.Create(new StringReader(final_xml));
        // That call meets no objectgroup node, so its empty-layer check is not reached; its loop
        // ends when the one-element reader is exhausted.
        _CreateLevelObjects(supreme_reader, "lazy_loader");
        supreme_reader.Close();
    }

    /// <summary>
    /// Records msg as the last message of activated_id and activates every registered element with
    /// that id. It then checks the reroute instructions in order, stopping at the first empty slot.
    /// An instruction runs only if activated_id is among its ids and every listed id's last
    /// message, as text, equals the expected one; its part after "==" goes to
    /// PT2.GIS_ProcessInstructions. For "3,4=SAW_TRUE,SAW_TRUE==X", a SAW_TRUE on id 4 runs X only
    /// if id 3's last message is SAW_TRUE.
    /// </summary>
    public static void BroadcastPuzzleMsg(int activated_id, PUZZLE_MSG msg)
    {
        LevelBuildLogic._last_puzzle_messages[activated_id] = msg;
        // Only the first _puzzle_element_index slots are live; entries left from an earlier level
        // past that count are not scanned.
        for (int j = 0; j < _puzzle_element_index; j++)
        {
            if (activated_id == _puzzle_id_map[j])
            {
                _puzzle_interfaces[j].Activate(msg);
            }
        }
        // An empty slot 0 means the level has no reroute instructions.
        if (LevelBuildLogic._puzzle_reroute_instructions[0] == null)
        {
            return;
        }
        for (int j = 0; j < LevelBuildLogic._puzzle_reroute_instructions.Length; j++)
        {
            string instruction = LevelBuildLogic._puzzle_reroute_instructions[j];
            if (instruction == null)
            {
                return;
            }
            string[] details = instruction.Split('=');
            string[] relavent_ids = details[0].Split(',');

            bool watched_switch = false;
            foreach (var switch_id in relavent_ids)
            {
                if (Int32.Parse(switch_id) == activated_id)
                {
                    watched_switch = true;
                }
            }
            if (watched_switch == false)
            {
                continue;
            }

            string[] expected = details[1].Split(',');
            // Ids and expected messages are matched by position, so their counts must agree.
            if (expected.Length != relavent_ids.Length)
            {
                throw new System.Exception("Malformed reroute instruction found!");
            }
            bool acceptable = true;
            for (int k = 0; k < expected.Length; k++)
            {
                int n_switch_id = Int32.Parse(relavent_ids[k]);
                string expected_msg = expected[k];
                // The comparison uses the enum's name, so expected texts must match PUZZLE_MSG
                // names exactly.
                if (_last_puzzle_messages[n_switch_id].ToString() != expected_msg)
                {
                    acceptable = false;
                }
            }
            if (acceptable == false)
            {
                continue;
            }

            // Splitting on "==" isolates the instruction part; the ids and messages before it came
            // from the single '=' split above.
            string[] resolve = new string[1] { "==" };
            string[] procedure_strings = instruction.Split(resolve, StringSplitOptions.None);
            PT2.GIS_ProcessInstructions(procedure_strings[1]);
        }
    }
    /// <summary>
    /// Appends an element and its puzzle id to the registration arrays; a 26th registration in one
    /// level throws IndexOutOfRangeException.
    /// </summary>
    public static void _AddPuzzleElement(IPuzzleElement new_puzzle_element, int puzzle_id)
    {
        _puzzle_interfaces[_puzzle_element_index] = new_puzzle_element;
        _puzzle_id_map[_puzzle_element_index] = puzzle_id;
        _puzzle_element_index++;
    }

    private void Update()
    {
    }
}
