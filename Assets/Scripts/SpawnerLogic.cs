/*
 * A puzzle-driven spawner that creates boxes, bombs, mines, flying robots or borgs at its own
 * position. Initialize applies one of two graphic profiles. Profile 0 uses a 2x2 collider area
 * that can be obstructed, and profile 1 skips that area test. Activate then filters incoming
 * puzzle messages through a cooldown, a limit on live objects and, for profile 0, an overlap test
 * before starting the spawn animation. The object itself is only created later, when the sprite's
 * animation sends the "spawn" string event to InformStringEvent, which calls _ActuallySpawnItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Other string events sent to InformStringEvent can switch the spawn type while the level runs.
/// </summary>
public class SpawnerLogic : MonoBehaviour, IPuzzleElement, IMessageInterface
{
    private Transform _transform;
    private SpriteRenderer _sprite;
    private Animator _animator;
    /// <summary>
    /// Only 0 and 1 are handled. Any other value leaves the animator, sorting and cooldown
    /// untouched and disables the obstruction test.
    /// </summary>
    private int _profile;

    /// <summary>
    /// Activation fails once SpawnedThingItemCount reaches this value, so with 0 every activation
    /// fails.
    /// </summary>
    private int _max_limit;
    /// <summary>
    /// Member names must match the thing_to_spawn string given to Initialize, because it is parsed
    /// by name. NOTHING has no branch in counting or spawning, so it counts as 0 and runs the
    /// animation but creates nothing.
    /// </summary>
    private enum SPAWNED_THING { P1_WOOD_L, P1_SCRAP_L, P1_WOOD_S, P1_SPHERE_POT_S, P1_METAL_L, P1_GALE_BOMB, P1_FLYING_MINE, P1_FLYING_SCRAPPER, P1_ROLLO_MINE, P1_DENSITIVE_MINE, P1_BEAM_DRONE, P1_BORG, NOTHING };
    SPAWNED_THING _spawn_type;

    /// <summary>
    /// Set only by profile 0. When false, the spawn area corners are never computed or used.
    /// </summary>
    private bool _can_be_obstructed;
    private BoxCollider2D _obstructor_bc;
    private Vector2 _spawn_area_top_left;
    private Vector2 _spawn_area_bottom_right;

    /// <summary>
    /// Time.time of the last accepted or rejected activation that passed the message filter.
    /// </summary>
    private float _prev_activation_time;
    private float _time_between_acts;

    /// <summary>
    /// Passed on to every enemy initializer in _ActuallySpawnItem, and ignored for boxes and bombs.
    /// </summary>
    private bool _spawn_things_allbright;

    void Awake()
    {
        // COMPONENTS
        _transform = transform;
        // This one collider serves twice: its box gives the spawn area corners, and it is enabled
        // as an obstructor while a profile 0 spawn runs.
        _obstructor_bc = GetComponent<BoxCollider2D>();
        
        // SPRITE LOADER
        _sprite = GetComponentInChildren<SpriteRenderer>();
        // Registers this spawner as the client, so the sprite's animation events reach
        // InformStringEvent.
        _sprite.GetComponent<SpriteEventScript>().client = this;

        _animator = _sprite.GetComponent<Animator>();
    }
    public void Initialize(int graphic_profile, int puzzle_id, string thing_to_spawn, int limit_max, bool use_all_bright)
    {
        // INSTANCE DEFAULTS
        _profile = graphic_profile;
        _max_limit = limit_max;
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // member.
        _spawn_type = (SPAWNED_THING)Enum.Parse(typeof(SPAWNED_THING), thing_to_spawn);
        // Because this starts at 0, activations before Time.time reaches the cooldown are ignored.
        // For example, at 1.5 seconds with profile 0, 1.5 - 0 < 2.1, so the call returns.
        _prev_activation_time = 0.0f;
        _spawn_things_allbright = use_all_bright;

        // COPY PROFILE
        switch (_profile)
        {
            case 0:
                _can_be_obstructed = true;
                _animator.SetInteger(GL.anim, 0);
                // The size is set before the corners are read below, so the spawn area is this 2x2
                // box at the collider's offset.
                _obstructor_bc.size = new Vector2(2f, 2f);
                _sprite.sortingLayerID = GL.sort_layer_fg_tiles;
                _sprite.sortingOrder = 30;
                _time_between_acts = 2.1f;
                break;
            case 1:
                // The back spawner never enables its collider and never tests overlap.
                _can_be_obstructed = false;
                _animator.SetInteger(GL.anim, 10);
                _sprite.sortingLayerID = GL.sort_layer_bg_tiles;
                _sprite.sortingOrder = 30;
                _time_between_acts = 1f;
                break;
            default:
                break;
        }

        // CALCULATE THE SPAWN AREA FROM THE COLLIDER BECAUSE WE WANT TO USE AN AREA TEST AND NOT THE OBSTRUCTOR ITSELF
        if (_can_be_obstructed)
        {
            _obstructor_bc.enabled = true;
            _spawn_area_top_left = GL.C_GetBoxCorner(_obstructor_bc, false, true, 0f, 0f);
            _spawn_area_bottom_right = GL.C_GetBoxCorner(_obstructor_bc, true, false, 0f, 0f);
        }

        // The collider stays off until _StartSpawningProcess enables it for profile 0.
        _obstructor_bc.enabled = false;
    }

    public void InformStringEvent(string message)
    {
        // Messages with no matching case are ignored, and "shake_0" deliberately does nothing.
        switch (message)
        {
            // ANIMATIONS
            case "shake_0":
                break;

            // SPAWN THE ITEM IN LIMBO
            case "spawn":
                // Runs on the animation frame that sends "spawn", not at Activate, so the limit
                // and obstruction checks were made earlier.
                _ActuallySpawnItem();
                if (_profile == 1)
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, GL.white_color, false);
                break;


            // BACK ANIMATIONS
            case "front_loader_fail":
                // Both failure events play the same denied sound.
                PT2.sound_g.PlayGlobalUncommonSfx("computer_denied", 1f, 1.0f, 2);
                break;
            case "back_loader_fail":
                PT2.sound_g.PlayGlobalUncommonSfx("computer_denied", 1f, 1.0f, 2);
                break;

            // SPAWN CHANGE VIA MACHINE INFLUENCE (WARNING: DONT FORGET THE TYPE NAMES!!)
            case "change_to_scrapper":
                // A type change takes effect for the next count and spawn only. An animation
                // already running spawns whatever type is current when "spawn" arrives.
                _spawn_type = SPAWNED_THING.P1_FLYING_SCRAPPER;
                break;
            case "change_to_mines":
                _spawn_type = SPAWNED_THING.P1_FLYING_MINE;
                break;
            case "change_to_rollos":
                _spawn_type = SPAWNED_THING.P1_ROLLO_MINE;
                break;
            case "change_to_beam":
                _spawn_type = SPAWNED_THING.P1_BEAM_DRONE;
                break;
            case "change_to_borg":
                _spawn_type = SPAWNED_THING.P1_BORG;
                break;
        }
    }
    /// <summary>
    /// Integer events are not used by this spawner.
    /// </summary>
    public void InformEvent(int event_id) { }


    //
    //
    //  PUZZLE INTERFACE
    //
    //
    public void Activate(PUZZLE_MSG new_message)
    {
        // Only OFF and FLIP_ON trigger a spawn attempt. Every other message is dropped before the
        // cooldown is touched.
        if (new_message != PUZZLE_MSG.OFF && new_message != PUZZLE_MSG.FLIP_ON)
            return;

        // DOUBLE TROUBLE?
        if (Time.time - _prev_activation_time < _time_between_acts)
            return;

        // The timestamp is stored before the limit and obstruction checks, so a failed attempt
        // also restarts the cooldown.
        _prev_activation_time = Time.time;

        // ITEM COUNT CHECK FAILS
        if (SpawnedThingItemCount() >= _max_limit)
        {
            _AnimateFailure();
            return;
        }

        // SPAWN AREA OBSTRUCTED
        if (_can_be_obstructed && Physics2D.OverlapArea(_spawn_area_top_left, _spawn_area_bottom_right, GL.mask_PLAYER_ENEMY_LIFTABLE))
        {
            _AnimateFailure();
            return;
        }

        _StartSpawningProcess();
    }

    /// <summary>
    /// Counts every live object of the matching kind in the level, not only those this spawner
    /// made. Flying, rolling and densitive mines share one "EnemyMine" total, and scrappers and
    /// beam drones share one "EnemyRobotFlyer" total, so each type counts against the other's
    /// limit.
    /// </summary>
    private int SpawnedThingItemCount()
    {
        int count = 0;

        if (_spawn_type == SPAWNED_THING.P1_WOOD_S)
        {
            // The five box-like types each scan all spawned liftables and count those whose _what
            // matches.
            List<BoxLogic> boxes_inc = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
            foreach (BoxLogic b in boxes_inc)
            {
                if (b._what == BoxLogic.WHAT.P1_WOOD_S)
                    count++;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_SPHERE_POT_S)
        {
            List<BoxLogic> boxes_inc = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
            foreach (BoxLogic b in boxes_inc)
            {
                if (b._what == BoxLogic.WHAT.P1_SPHERE_POT_S)
                    count++;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_WOOD_L)
        {
            List<BoxLogic> boxes_inc = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
            foreach (BoxLogic b in boxes_inc)
            {
                if (b._what == BoxLogic.WHAT.P1_WOOD_L)
                    count++;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_SCRAP_L)
        {
            List<BoxLogic> boxes_inc = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
            foreach (BoxLogic b in boxes_inc)
            {
                if (b._what == BoxLogic.WHAT.P1_SCRAP_L)
                    count++;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_METAL_L)
        {
            List<BoxLogic> boxes_inc = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
            foreach (BoxLogic b in boxes_inc)
            {
                if (b._what == BoxLogic.WHAT.P1_METAL_L)
                    count++;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_GALE_BOMB)
        {
            List<BoxLogic> boxes_inc = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
            foreach (BoxLogic b in boxes_inc)
            {
                if (b._what == BoxLogic.WHAT.P1_GALE_BOMB)
                    count++;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_FLYING_MINE || _spawn_type == SPAWNED_THING.P1_ROLLO_MINE || _spawn_type == SPAWNED_THING.P1_DENSITIVE_MINE)
        {
            // If the pool was never loaded, no such enemy exists yet, so the count is 0.
            if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyMine"))
            {
                List<GameObject> mines_inc = LevelBuildLogic.prefabs_in_memory["EnemyMine"].GetSpawned();
                count = mines_inc.Count;
            }
            else
            {
                count = 0;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_FLYING_SCRAPPER)
        {
            if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyRobotFlyer"))
            {
                List<GameObject> mines_inc = LevelBuildLogic.prefabs_in_memory["EnemyRobotFlyer"].GetSpawned();
                count = mines_inc.Count;
            }
            else
            {
                count = 0;
            }
        }
        else if (_spawn_type == SPAWNED_THING.P1_BEAM_DRONE)
        {
            if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyRobotFlyer"))
            {
                List<GameObject> mines_inc = LevelBuildLogic.prefabs_in_memory["EnemyRobotFlyer"].GetSpawned();
                count = mines_inc.Count;
            }
            else
            {
                count = 0;
            }

        }
        else if (_spawn_type == SPAWNED_THING.P1_BORG)
        {
            if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyBorg"))
            {
                List<GameObject> borgs = LevelBuildLogic.prefabs_in_memory["EnemyBorg"].GetSpawned();
                count = borgs.Count;
            }
            else
            {
                count = 0;
            }
        }

        return count;
    }
    private void _AnimateFailure()
    {
        // Restarting at time 0 makes repeated failures replay the animation from its start.
        _animator.ForceStateNormalizedTime(0.0f);

        switch (_profile)
        {
            case 0:
                _animator.SetInteger(GL.anim, 1);
                break;
            case 1:
                _animator.SetInteger(GL.anim, 11);
                break;
            default:
                break;
        }
    }
    private void _StartSpawningProcess()
    {
        // Rewinds the animation so each accepted activation plays the spawn sequence from its
        // first frame.
        _animator.ForceStateNormalizedTime(0.0f);

        switch (_profile)
        {
            // Profile 0 enables the collider here as an obstructor, and _ActuallySpawnItem turns
            // it off again.
            case 0:
                PT2.sound_g.PlayUncommonSfx("frontloader_printer_spawn", _transform.position, 1f, 0.3f, 1f, 0f);

                // CODE SHAKE FOR FRONT LOADER SPAWNER
                PT2.juicer.J_ShakeZero(_sprite.transform, 2.0f, 0.03125f, LeanTweenType.linear, null);

                // TURN ON COLLIDER
                _obstructor_bc.enabled = true;

                // GO
                _animator.SetInteger(GL.anim, 2);
                break;
            case 1:
                // Profile 1 leaves its collider off and varies the pitch of its opening sound on
                // each spawn.
                PT2.sound_g.PlayUncommonSfx("spawner_back_open", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f), 0f);
                _animator.SetInteger(GL.anim, 12);
                break;
            default:
                break;
        }

        
    }
    private void _ActuallySpawnItem()
    {
        // Disabled before the object is created at the same position, so the new object does not
        // start out overlapping an enabled obstructor.
        _obstructor_bc.enabled = false;

        if (_spawn_type == SPAWNED_THING.P1_WOOD_L)
        {
            GameObject box = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_WOOD_L, _transform.position, DIRECTION.NONE);
            // Large wood, small wood and sphere pot boxes are set to drop nothing. Scrap and metal
            // boxes keep their default.
            box.GetComponent<BoxLogic>().BoxDoesNotDropAnything();
        }
        else if (_spawn_type == SPAWNED_THING.P1_SCRAP_L)
        {
            GameObject box = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SCRAP_L, _transform.position, DIRECTION.NONE);
        }
        else if (_spawn_type == SPAWNED_THING.P1_METAL_L)
        {
            GameObject box = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_METAL_L, _transform.position, DIRECTION.NONE);
        }
        else if (_spawn_type == SPAWNED_THING.P1_WOOD_S)
        {
            GameObject box = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_WOOD_S, _transform.position, DIRECTION.NONE);
            box.GetComponent<BoxLogic>().BoxDoesNotDropAnything();
        }
        else if (_spawn_type == SPAWNED_THING.P1_SPHERE_POT_S)
        {
            GameObject pot = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SPHERE_POT_S, _transform.position, DIRECTION.NONE);
            pot.GetComponent<BoxLogic>().BoxDoesNotDropAnything();
        }
        else if (_spawn_type == SPAWNED_THING.P1_GALE_BOMB)
        {
            // The bomb is switched from kinematic to dynamic right after creation.
            GameObject gbomb = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_GALE_BOMB, _transform.position, DIRECTION.NONE);

            // NEED THIS OR IT WONT MOVE ACCORDING TO THE BOMB LOGIC MOVEMENT (which has nogravity)
            gbomb.GetComponent<Rigidbody2D>().isKinematic = false;
        }
        else if (_spawn_type == SPAWNED_THING.P1_FLYING_MINE)
        {
            GameObject mine = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_FLYING_MINE, _transform.position, DIRECTION.NONE);

            // INITIALIZE STEPS
            mine.GetComponent<MineLogic>().Initialize_P1Flyer(null, "NOTHING", "SPAWNER", _spawn_things_allbright);
        }
        else if (_spawn_type == SPAWNED_THING.P1_FLYING_SCRAPPER)
        {
            GameObject flyer = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_FLYING_SCRAPPER, _transform.position, DIRECTION.NONE);

            // INITIALIZE STEPS
            flyer.GetComponent<RobotFlyerLogic>().Initialize_Scrapper(null, "NOTHING", "launching", DIRECTION.NONE, _spawn_things_allbright);
        }
        else if (_spawn_type == SPAWNED_THING.P1_BEAM_DRONE)
        {
            GameObject flyer = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BEAM_DRONE, _transform.position, DIRECTION.NONE);

            // INITIALIZE STEPS
            flyer.GetComponent<RobotFlyerLogic>().Initialize_BeamDrone(null, "NOTHING", "start_armed", _spawn_things_allbright);
        }
        else if (_spawn_type == SPAWNED_THING.P1_ROLLO_MINE)
        {
            GameObject rmine = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_ROLLO_MINE, _transform.position, DIRECTION.NONE);

            // INITIALIZE SPAWNING
            rmine.GetComponent<MineLogic>().GIS_SpawnRollingMine(true, true, false, false);
        }
        else if (_spawn_type == SPAWNED_THING.P1_DENSITIVE_MINE)
        {
            // A densitive mine uses the rolling mine object and differs only in the second flag
            // passed to GIS_SpawnRollingMine.
            GameObject rmine = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_ROLLO_MINE, _transform.position, DIRECTION.NONE);

            // INITIALIZE SPAWNING
            rmine.GetComponent<MineLogic>().GIS_SpawnRollingMine(true, false, false, false);
        }
        else if (_spawn_type == SPAWNED_THING.P1_BORG)
        {
            GameObject borg = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BORG, _transform.position, DIRECTION.NONE);

            // INITIALIZE
            borg.GetComponent<BorgLogic>().Initialize_Borg(null, null, null, false, "real_time_spawn", null, null, _spawn_things_allbright);
        }
    }
}
