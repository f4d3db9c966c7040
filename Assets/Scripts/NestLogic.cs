using UnityEngine;
using System;

/// <summary>
/// Runs a bug nest. After Initialize_Nest, FixedUpdate calls the current state delegate. The idle
/// state spawns crawler bugs from a letter pattern while Gale is near. A bomb, an "explode" message
/// or a bomb attack moves the nest to the dying state. After a delay, that state explodes the nest,
/// releases leftover bugs, runs the defeated GIS command and recycles the object.
/// </summary>
public class NestLogic : MonoBehaviour, IMessageInterface, IOwnHurtbox
{
    private string _object_code;                  // The path used to store/retrieve this object's RMem
    private string _defeated_GIS;                 // The Gale Instruction String to go off when nest is destroyed

    private SpriteRenderer _sprite;
    /// <summary>
    /// The current state, called once per FixedUpdate. It stays null until Initialize_Nest sets it
    /// to idle, so an uninitialized nest only accumulates _wait_time.
    /// </summary>
    private Action StateFn;
    /// <summary>
    /// Seconds accumulated in FixedUpdate. Spawning resets it to restart the spawn timer, and the
    /// dying state reads it as time since dying began.
    /// </summary>
    private float _wait_time;
    private Transform _target;

    // The set of bugs the nest will generate once before destruction
    private int _bugs_left;

    // A pattern with which the nest should generate these bugs, repeating through the whole pattern
    private string _bug_generation_pattern;
    /// <summary>
    /// Index into the pattern, wrapping to 0. Regular spawning and _GetDestroyedGenerationPattern
    /// share it, so leftover bugs continue the pattern where spawning stopped.
    /// </summary>
    private int _bug_pattern_index;

    // If destroyed before the nest finished producing bugs, the remaining amount will produce these bugs in this pattern
    private string _reserve_bugs;

    // Bugs should only be spawned when gale is near this nest
    private float _spawn_boundary;

    // Amount of time the nest waits before spawning another bug if Gale is within the boundary
    private float _spawn_timer;

    // Bomb collision alternation
    private bool _check_for_bombs;

    // A nest in an invincible state cannot be destroyed
    private bool _is_invincible;

    private void Awake()
    {
        // Caches the first SpriteRenderer among the children. Initialization and every shake or
        // scale effect act on its transform, so the object needs one.
        _sprite = GetComponentInChildren<SpriteRenderer>();
    }


    /// <summary>
    /// Instruction is comma-separated key,value pairs, e.g. "number,3,pattern,aas,timer,4" gives 3
    /// bugs, pattern "aas" and an 8-second timer replaced by 4. Every field gets its default first,
    /// so no value is carried over from an earlier call.
    /// </summary>
    public void Initialize_Nest(string instruction, string initial_behavior, string object_code, string defeated_GIS)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;

        _target = PT2.gale_script.GetTransform();
        float angle = 90;

        _bug_pattern_index = 0;
        _bugs_left = 6;
        // The default pattern is uppercase, while a "pattern" argument is lowercased.
        // _SpawnBugRecordKeeping accepts both cases.
        _bug_generation_pattern = "SAF";
        _spawn_timer = 8.0f;
        _spawn_boundary = 10;
        _reserve_bugs = null;


        if (instruction != null)
        {
            string[] instruction_parts = instruction.Split(new char[1] { ',' });

            // Steps by two, reading each key with the value that follows it. An unknown key
            // throws. An odd part count makes the last index + 1 go out of range.
            for (int index = 0; index < instruction_parts.Length; index += 2)
            {
                if (instruction_parts[index] == "angle")
                    angle = float.Parse(instruction_parts[index + 1]);
                else if (instruction_parts[index] == "number")
                    _bugs_left = int.Parse(instruction_parts[index + 1]);
                else if (instruction_parts[index] == "pattern")
                    _bug_generation_pattern = instruction_parts[index + 1].ToLower();
                else if (instruction_parts[index] == "timer")
                    _spawn_timer = float.Parse(instruction_parts[index + 1]);
                else if (instruction_parts[index] == "boundary")
                    _spawn_boundary = float.Parse(instruction_parts[index + 1]);
                else if (instruction_parts[index] == "reserve")
                    _reserve_bugs = instruction_parts[index + 1].ToLower();
                else
                    throw new System.Exception("Unrecognize argument while creating 'BugNest' object. Culprit: " + instruction_parts[index]);
            }
        }

        _is_invincible = false;
        // Only the exact string "invincible" makes the nest invincible. Any other value, null
        // included, leaves it destructible.
        if (initial_behavior == "invincible")
            _is_invincible = true;

        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.localEulerAngles = Vector3.zero;

        // Keeps x and y but fixes z at 9.
        transform.position = new Vector3(transform.position.x, transform.position.y, 9);
        // Rotates the whole nest. Spawned bugs get this angle minus 90, so the default of 90 hands
        // them 0.
        transform.localEulerAngles = new Vector3(0, 0, angle);
        // Randomizes which FixedUpdate checks for bombs, so different nests may check on different
        // steps.
        _check_for_bombs = (UnityEngine.Random.value > 0.5f);
        // Staggers the first spawn by position. At (3, 4) with timer 8, |7| % 8 = 7, so the nest
        // may spawn after about one more second. At (-5, 2), |-3| % 8 = 3.
        _wait_time = (Mathf.Abs(transform.position.x + transform.position.y) % _spawn_timer);
        StateFn = _STATE_Idle;
    }


    /// <summary>
    /// Maps the current pattern letter to a bug type: 'a' is acid, 's' is spike, anything else is
    /// food. It then advances the index with wraparound and spawns the bug.
    /// </summary>
    private void _SpawnBugRecordKeeping()
    {
        string bug_type = "FOOD";
        char letter = _bug_generation_pattern[_bug_pattern_index];
        if ((letter == 'a') || (letter == 'A'))
            bug_type = "ACID";
        if ((letter == 's') || (letter == 'S'))
            bug_type = "SPIKE";

        _bug_pattern_index++;
        if (_bug_pattern_index >= _bug_generation_pattern.Length)
            _bug_pattern_index = 0;

        _SpawnBugNow(bug_type);

        // Counts of 100 or more are never decremented, so such a nest never runs out and keeps
        // spawning for as long as idle runs.
        if (_bugs_left < 100)
            _bugs_left--;
    }


    private void _TweenFxAnnounceBugSpawn()
    {
        PT2.sound_g.PlayUncommonSfx("p1_nest_emerge", transform.position, 1, 0.25f, 1, 0);
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, new Vector3(0, 0, -9), 1, 0.03125f, 0, true, LeanTweenType.linear, null, 0, true);
    }


    private void _SpawnBugNow(string bug_type)
    {
        // Restarts the spawn timer. The announce sound and shake play one second later through the
        // delayed call.
        _wait_time = 0;
        LeanTween.SafeDelayedCall(1, _TweenFxAnnounceBugSpawn);

        GameObject bug = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CRAWLER_BUG, new Vector3(transform.position.x, transform.position.y, 0), DIRECTION.NONE);
        // The bug is created at the nest's x and y with z 0 and receives the nest's angle minus
        // 90.
        bug.GetComponent<CrawlerLogic>().Nest_Initialize(bug_type, transform.localEulerAngles.z - 90);
    }


    /// <summary>
    /// Only lowercase 'f' and 'a' are matched here, and any other character becomes a spike.
    /// _GetDestroyedGenerationPattern lowercases what it returns. Each bug starts on a 1.5-radius
    /// circle at the nest's angle, with deviation, and gets a random velocity: x in [-15, 15], y in
    /// [10, 20].
    /// </summary>
    private void _SpawnBugsFromNestDestruction(string bugs_to_generate)
    {
        if (bugs_to_generate == null)
            return;

        for (int index = 0; index < bugs_to_generate.Length; index++)
        {
            char letter = bugs_to_generate[index];

            string bug_type;
            if (letter == 'f')
                bug_type = "FOOD";
            else if (letter == 'a')
                bug_type = "ACID";
            else
                bug_type = "SPIKE";

            Vector3 surface_pos = GL.M_GetPointOnCircle(transform.position, 1.5f, transform.localEulerAngles.z);
            surface_pos = GL.M_GetLocationWithDevi(surface_pos, Vector2.one);
            GameObject bug = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CRAWLER_BUG, surface_pos, DIRECTION.NONE);

            bug.GetComponent<CrawlerLogic>().GIS_Initialize(bug_type, 2.5f, new Vector2(-15.0f + (30.0f * UnityEngine.Random.value), 10.0f + (10 * UnityEngine.Random.value)), null);
        }
    }


    /// <summary>
    /// A reserve string wins even when no bugs are left. Otherwise it returns up to three letters
    /// continuing the pattern, e.g. pattern "saf" at index 2 with 5 left gives "fsa". This drains
    /// _bugs_left to 0 and advances the index.
    /// </summary>
    private string _GetDestroyedGenerationPattern()
    {
        if (_reserve_bugs != null)
            return _reserve_bugs;

        if (_bugs_left <= 0)
            return null;

        if (string.IsNullOrEmpty(_bug_generation_pattern))
            return null;

        string defaulted_bugs_to_release = string.Empty;
        if (_bugs_left > 3)
            _bugs_left = 3;

        while (_bugs_left > 0)
        {
            defaulted_bugs_to_release += _bug_generation_pattern[_bug_pattern_index];
            _bug_pattern_index++;
            if (_bug_pattern_index >= _bug_generation_pattern.Length)
                _bug_pattern_index = 0;
            _bugs_left--;
        }

        return defaulted_bugs_to_release.ToLower();
    }


    public void InformStringEvent(string message)
    {
        // Letter messages spawn at once. They bypass the timer, the distance check and the crawler
        // cap, and they leave _bugs_left and the pattern index unchanged. Unrecognized messages do
        // nothing.
        if (message == "F")
            _SpawnBugNow("FOOD");
        else if (message == "A")
            _SpawnBugNow("ACID");
        else if (message == "S")
            _SpawnBugNow("SPIKE");
        else if (message == "B")
            _SpawnBugNow("BOMB");
        else if (message == "explode")
        {
            // Clears invincibility first, because _TransitionToDyingState returns early for an
            // invincible nest.
            _is_invincible = false;
            _TransitionToDyingState();
        }
        else if (message == "rotate")       // "Handy" GIS command to get objects to change rotation
        {
            PT2.sound_g.PlayUncommonSfx("p1_nest_emerge", transform.position, 1, 0.25f, 1, 0);
            // Tweens 45 degrees over one second. Bugs spawned afterwards use the new angle.
            LeanTween.rotateZ(gameObject, transform.localEulerAngles.z + 45, 1);
        }
    }


    public void InformEvent(int event_id)
    {

    }


    private void FixedUpdate()
    {
        // Accumulated before the state runs, so a state sees time that includes the current step.
        // Inside FixedUpdate, Unity reports the fixed step here.
        _wait_time += Time.deltaTime;

        if (StateFn != null)
            StateFn();
    }


    private void _STATE_Idle()
    {
        // Establish basic frequency control for spawning bugs
        if ((_bugs_left > 0) && (_wait_time > _spawn_timer))
        {
            // Compares x and y only, so the nest's z of 9 does not affect the distance.
            bool gale_close_by = Vector2.Distance(_target.position, transform.position) < _spawn_boundary;
            // Blocks spawning once 20 or more crawlers from the "EnemyCrawler" pool are out. A
            // missing pool counts as zero.
            int count = LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyCrawler") ? LevelBuildLogic.prefabs_in_memory["EnemyCrawler"].CountSpawned() : 0;

            if (gale_close_by && (count < 20))
                _SpawnBugRecordKeeping();
            else
                _wait_time = _spawn_timer / 2;
        }

        // Collision with bombs alternates to save on some processing time
        _check_for_bombs = !_check_for_bombs;
        // The toggle runs every step, so the overlap query happens on every other FixedUpdate.
        if (_check_for_bombs)
        {
            // Examines only the single liftable collider this query returns within radius 1.
            Collider2D col = Physics2D.OverlapCircle(transform.position, 1.0f, GL.mask_LIFTABLE);
            if (!col)
                return;

            BoxLogic box = col.GetComponent<BoxLogic>();
            if (!box)
                return;

            if (box._what == BoxLogic.WHAT.P1_GALE_BOMB)
            {
                // The bomb is consumed before the transition, even when invincibility then stops
                // the nest from dying.
                col.Recycle();
                _TransitionToDyingState();
            }
        }
    }


    private void _TransitionToDyingState()
    {
        // Invincible nests ignore the transition and keep their current state.
        if (_is_invincible)
            return;

        // Zeroed so the dying state measures its 0.5 s and 1.5 s thresholds from this moment.
        _wait_time = 0;
        PT2.sound_g.PlayCommonSfx(38, transform.position, 1, 0.5f, 1, 0);
        PT2.sound_g.PlayUncommonSfx("p1_nest_inflate", transform.position, 1, 0.25f, 1, 0);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.05f);
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, new Vector3(0, 0, -9), 1, 0.03125f, 0, false, LeanTweenType.linear, null, 0.5f, true);
        StateFn = _STATE_Dying;
    }


    /// <summary>
    /// Static so the burst can be played at any position without a nest instance. Four carcasses
    /// fly outward from diagonal offsets of 1.5, with clouds, blasts, rays and lingering smoke
    /// around them.
    /// </summary>
    public static void ExplodeNestParticles(Vector3 position, bool generate_bug_carcasses, float nests_rotation)
    {
        PT2.p_g.NEWTYPE_BitsConicalBlast(35, 90, 180, 8, position, GL.white_color, 15, 10, false);

        PT2.item_gen.CreateCarcass(-62, new Vector3(position.x - 1.5f, position.y + 1.5f, 0), new Vector2(-7 - (6 * UnityEngine.Random.value), 7 + (6 * UnityEngine.Random.value)));
        PT2.item_gen.CreateCarcass(-62, new Vector3(position.x + 1.5f, position.y + 1.5f, 0), new Vector2(7 + (6 * UnityEngine.Random.value), 7 + (6 * UnityEngine.Random.value)), true, true);
        PT2.item_gen.CreateCarcass(-62, new Vector3(position.x - 1.5f, position.y - 1.5f, 0), new Vector2(-7 - (6 * UnityEngine.Random.value), -7 - (6 * UnityEngine.Random.value)));
        PT2.item_gen.CreateCarcass(-62, new Vector3(position.x + 1.5f, position.y - 1.5f, 0), new Vector2(7 + (6 * UnityEngine.Random.value), -7 - (6 * UnityEngine.Random.value)), true, true);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(position.x, position.y + 1.25f, 0), 2, Vector2.one);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(position.x, position.y - 1.25f, 0), 2, Vector2.one);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(position.x - 1.5f, position.y, 0), 4, 0.9f * Vector2.one);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(position.x + 1.5f, position.y, 0), 4, 0.9f * Vector2.one);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BLASTS, position, 3, Vector2.zero, DIRECTION.RIGHT);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, position, 3, Vector2.zero, DIRECTION.UP, "fff200");

        PT2.juicer.J_LingeringSmoke(position, 3.0f, 2.0f, 7.0f, GL.white_color);

        if (generate_bug_carcasses)
        {
            PT2.sound_g.PlayUncommonSfx("bug_death", position, 1, 0.15f, GL.M_RandomPitch(1), 0);
            // Range(0, 3) on ints yields 0 to 2, so one to three extra carcasses appear on the
            // nest's surface.
            for (int i = 1 + UnityEngine.Random.Range(0, 3); i > 0; i--)
            {
                Vector3 surface_pos = GL.M_GetPointOnCircle(position, 1.5f, nests_rotation);
                surface_pos = GL.M_GetLocationWithDevi(surface_pos, Vector2.one);
                PT2.item_gen.CreateCarcass(-59 - UnityEngine.Random.Range(0, 3), surface_pos, new Vector2(-15.0f + (30.0f * UnityEngine.Random.value), 10.0f + (10 * UnityEngine.Random.value)), false);
            }
        }
    }


    private void _STATE_Dying()
    {
        // Start out slowly scaling the nest chunchier, normazling the scale to 1.1f for the 1 second before explosion
        if (_wait_time > 0.5f)
            _sprite.transform.localScale = Mathf.MoveTowards(_sprite.transform.localScale.z, 1.1f, 0.001f * 2) * Vector3.one;

        // Give a second of rumble and scaling before triggering destruction
        if (_wait_time < 1.5f)
            return;

        // Must run before _GetDestroyedGenerationPattern, which drains _bugs_left to 0 and would
        // turn the carcass flag off.
        ExplodeNestParticles(transform.position, (_bugs_left > 0), transform.localEulerAngles.z);
        _SpawnBugsFromNestDestruction(_GetDestroyedGenerationPattern());

        PT2.juicer.J_SparkLight(Color.white, transform.position, 0.6f, 4, 8, 3, -2);
        PT2.sound_g.PlayUncommonSfx("p1_gut_explosion", transform.position, 1, 0.15f, GL.M_RandomPitch(1), 0);
        PT2.sound_g.PlayUncommonSfx("p1_duri_smash", transform.position, 1, 0.15f, GL.M_RandomPitch(1), 0);

        // Manually scope any GIS instructions for this nest
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, transform.position);
        // Moved to the origin only after the GIS command has been given the nest's last location.
        transform.position = Vector3.zero;

        // Destroy self. Coroutines that are playing explosion sounds and dust will keep going
        gameObject.Recycle();
    }


    /// <summary>
    /// Returns true only for a bomb hit on a destructible nest.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (_is_invincible)
            return false;

        // Must be a bomb explosion to hurt the nest
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            // Enters dying directly, skipping the transition's sounds and wobble. A wait of 2.0 is
            // already past 1.5, so the next FixedUpdate explodes the nest.
            StateFn = _STATE_Dying;
            _wait_time = 2.0f;
            return true;
        }

        return false;
    }
}
