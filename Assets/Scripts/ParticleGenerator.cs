/*
 * Spawns short-lived pooled visual effects and manages a small ring of particle emitters. Awake
 * builds a 512-object pool from custom_particle_prefab, loads the two physics materials and
 * creates one ParticleEmitterLogic per array slot, so every other method depends on Awake having
 * run first. GenerateCustomParticles is the main entry point: it first drops the request when the
 * shared live-particle counter or LeanTween.maxSearch is too high, then sends each enum value to a
 * private helper that spawns particles and sets their render order, graphic and motion.
 * GenerateClineParticles draws one stretched sprite between two points and does no budget check.
 * CleanAllParticles resets the emitters, the shared CustomParticleLogic.PARTICLE_COUNTER and the
 * pool together.
 */
using UnityEngine;
using System;

/// <summary>
/// Unity blocks adding a second copy of this component to the same GameObject.
/// </summary>
[DisallowMultipleComponent]
public class ParticleGenerator : MonoBehaviour
{

    /// <summary>
    /// Effects drawn between two points; GenerateClineParticles maps each one to a graphic id,
    /// sprite length in tiles and timing for _DrawClineLine.
    /// </summary>
    public enum CLINE_PART {
        LIGHTNING, WRECKER_BOLT, P1_WARP_EFFECT, P1_WARP_EFFECT_2, FADING_LINE
    }
    /// <summary>
    /// Effect kinds for GenerateCustomParticles; every member has a case in its switch, and all the
    /// P1_DEBRIS_ members share _GenerateP1Debris, differing only in graphic id and physics
    /// profile.
    /// </summary>
    public enum C_PART
    {
        LIQUID_SMALL, LIQUID_BIG, DANDY_PUFF, POW_BURST, SPLAT_BURST, SHARP_BURST, POW_RAYS, POW_BLASTS, ROBO_SCRAP,
        COLOR_BITS, COLOR_BITS_XSMALL, DUST_CLOUD, DEATH_DUST, SPARK_RAYS, SINGLE_SPARK_RAY, SPARK_DROPS, ANIM_DUST_KICKUP,
        ANIM_WATER_SPLASH, LINGERING_PARTICLE, AFTER_IMAGE, BOMB_BLAST, ON_FIRE, CLOUD, P1_CLOUD,
        P1_DEBRIS_SNAKE_STATUE, P1_DEBRIS_RUBBLE_BIG, P1_DEBRIS_RUBBLE_SMALL, P1_DEBRIS_WOOD_PLANKS, P1_DEBRIS_WOOD_CHIPS,
        P1_DEBRIS_ANURI_SKULL, P1_DEBRIS_ANURI_BONE, P1_DEBRIS_CERAM_CHIPS_OW, P1_DEBRIS_CERAM_CHIPS_BR, P1_DEBRIS_CERAM_CHIPS_R,
        P1_DEBRIS_CERAM_CHIPS_BL, P1_DEBRIS_CERAM_CHIPS_GO, P1_DEBRIS_CRYSTAL_CHIP,
        P1_DEBRIS_METAL_PLANKS, P1_DEBRIS_METAL_CHIPS, P1_DEBRIS_SPHERE_BOX
    }
    public enum S_PART_BOX {
        SMOKE_DEBRIS
    }
    
    /// <summary>
    /// Next slot in particle_emitters that CreateNewParticleEmitter will configure; it wraps to 0
    /// after the last slot and ClearAllEmitters sets it back to 0.
    /// </summary>
    private int _particle_emitter_index = 0;

    /// <summary>
    /// Pooled prototype behind every spawn in this class; Awake calls CreatePool on it before any
    /// effect can be generated.
    /// </summary>
    [SerializeField] public CustomParticleLogic custom_particle_prefab;

    /// <summary>
    /// Both materials are serialized, but Awake reloads them from Resources, so any values set in
    /// the inspector are replaced at startup.
    /// </summary>
    [SerializeField] public PhysicsMaterial2D pm2d_frictionless;
    [SerializeField] public PhysicsMaterial2D pm2d_wood_splinter;

    /// <summary>
    /// Awake fills every slot with a new component, so this array's length, whether from this
    /// initializer or from the inspector, is the number of emitters that can exist at once. With 5
    /// slots, the sixth CreateNewParticleEmitter call reuses slot 0.
    /// </summary>
    public ParticleEmitterLogic[] particle_emitters = new ParticleEmitterLogic[5];


    // Use this for initialization
    void Awake () {

        // The pool size of 512 equals the hard cap used in GenerateCustomParticles, where normal
        // requests stop once PARTICLE_COUNTER exceeds 512.
        custom_particle_prefab.CreatePool(512);

        // These loads replace whatever the serialized fields held, so particle physics always uses
        // the Resources copies.
        pm2d_wood_splinter = Resources.Load<PhysicsMaterial2D>("Materials/Particle_WoodSplinter");
        pm2d_frictionless = Resources.Load<PhysicsMaterial2D>("Materials/Particle_Frictionless");

        // Disabling the component stops Unity's per-frame callbacks for it; Awake has already run,
        // and the public methods still work when other code calls them directly.
        enabled = false;

        // Each slot gets its own new root GameObject carrying a ParticleEmitterLogic, which is
        // configured later through Initialize; the objects are not parented to this one.
        for (int i = 0; i < (particle_emitters.Length); ++i) {
            
            GameObject new_emitter_obj = new GameObject("ParticleEmitterObj");
            particle_emitters[i] = new_emitter_obj.AddComponent<ParticleEmitterLogic>();

        }
	}

    /// <summary>
    /// Resets all effect state in three steps: emitters are cleared and the ring index goes back to
    /// 0, the shared PARTICLE_COUNTER read by the budget checks is set to 0, and every pooled
    /// particle is recycled.
    /// </summary>
    public void CleanAllParticles()
    {
        ClearAllEmitters();

        CustomParticleLogic.PARTICLE_COUNTER = 0;

        custom_particle_prefab.RecycleAll();
    }

    /// <summary>
    /// Entry point for one-shot effects. The meaning of intensity depends on the kind: it is a
    /// particle count for LIQUID_, DANDY_PUFF, COLOR_BITS and P1_DEBRIS_ kinds, a size tier for the
    /// POW_, SPARK_ and dust effects, and a variant number for CLOUD, P1_CLOUD, LINGERING_PARTICLE
    /// and AFTER_IMAGE. deviation also changes role: it can be spawn jitter, an aim direction, a
    /// scale or a knockback vector.
    /// </summary>
    public void GenerateCustomParticles(C_PART particle_type, Vector3 position, int intensity = 0, Vector2 deviation = default(Vector2), DIRECTION dir = DIRECTION.RIGHT, string color = null, bool low_priority = false)
    {

        // Budget gate. Low-priority effects give up earlier (above 400 live particles or
        // LeanTween.maxSearch above 150) than normal ones (above 512 or 200), so low-priority
        // requests are dropped first under load. A request is either skipped whole or spawned
        // whole, because the helpers do not check the budget for each particle.
        if (low_priority) {

            if (CustomParticleLogic.PARTICLE_COUNTER > 400) {
                return;
            }

            if (LeanTween.maxSearch > 150) {
                return;
            }

        } else {

            if (CustomParticleLogic.PARTICLE_COUNTER > 512) {
                return;
            }

            if (LeanTween.maxSearch > 200) {
                return;
            }

        }

        // Each case picks the helper and fixed tuning for one kind; a case that returns instead of
        // breaking spawns nothing at all.
        switch (particle_type) {

            case C_PART.LIQUID_SMALL:
                // Sprite 2 draws small drops and sprite 3 big ones; intensity is the number of
                // drops, so an intensity of 0 spawns nothing.
                _LiquidParticlesHelper(2, intensity, position, deviation, color);
                break;

            case C_PART.LIQUID_BIG:
                _LiquidParticlesHelper(3, intensity, position, deviation, color);
                break;

            case C_PART.DANDY_PUFF:
                // The caller's deviation is replaced by Vector2.one, so puffs always jitter within
                // one unit; intensity is the puff count.
                _FluffyParticles(5, intensity, position, Vector2.one, color);
                break;

            case C_PART.POW_RAYS:
                _CreatePowRays(position, intensity, color, deviation);
                break;

            case C_PART.POW_BLASTS:
                _CreatePowBlasts(position, color, intensity);
                break;

            case C_PART.POW_BURST:
                // The last argument picks the graphic and motion in _CreatePowBursts: 0 gives an
                // in-place wobble, while 1 and 2 use direct tween motions with different graphics.
                _CreatePowBursts(position, color, intensity, 0);
                break;

            case C_PART.SPLAT_BURST:
                _CreatePowBursts(position, color, intensity, 1);
                break;

            case C_PART.SHARP_BURST:
                _CreatePowBursts(position, color, intensity, 2);
                break;

            case C_PART.ROBO_SCRAP:
                // Any positive intensity gives the larger batch: 3 pieces of graphic 8 and 2 of
                // graphic 7, with x speed up to ±12 and upward speed up to 22. Otherwise there are
                // 2 slower graphic-8 pieces and 1 graphic-7 piece.
                if (intensity > 0) {
                    _GeneralPurposeParticles(8, 3, 3, position, new Vector2(0.5f,0.5f), 12f, 28f);
                    _GeneralPurposeParticles(7, 4, 2, position, new Vector2(0.5f, 0.5f), 12f, 28f);
                } else {
                    _GeneralPurposeParticles( 8, 3, 2, position, new Vector2(0.5f, 0.5f), 8f, 20f);
                    _GeneralPurposeParticles(7, 4, 1, position, new Vector2(0.5f, 0.5f), 12f, 28f);
                }
                break;

            case C_PART.COLOR_BITS:
                // intensity is the bit count; the last flag picks the extra-small size range,
                // which always uses a single physics profile.
                _ColorBits(9, intensity, position, deviation, color, false);
                break;

            case C_PART.COLOR_BITS_XSMALL:
                _ColorBits(9, intensity, position, deviation, color, true);
                break;

            case C_PART.ANIM_DUST_KICKUP:
                _AnimatedDustKickup(position, intensity, dir);
                break;

            case C_PART.ANIM_WATER_SPLASH:
                // This exact color string stops the splash; the check is a plain string compare,
                // so the same color written with other letter case still splashes.
                if (color == "f8cf6a") {
                    return;
                }
                _AnimatedWaterSplash(position, intensity, dir, color);
                break;

            case C_PART.DUST_CLOUD:
                if (intensity == 0) {
                    // Two sizes of dust cloud: intensity 0 gives 5 or 6 puffs with
                    // max_travel_distance 1.75, and any other value gives 10 or 11 puffs with 2.5.
                    // Both last 1.2 to 1.85 s and drift up.
                    _DustCloudHelper(position, UnityEngine.Random.value > 0.5f ? 5 : 6, GL.sort_layer_fg_effects, 1.75f, 1.2f, 1.85f, 150f, 300f, Vector2.up, "cfcaab");
                } else {
                    _DustCloudHelper(position, UnityEngine.Random.value > 0.5f ? 10 : 11, GL.sort_layer_fg_effects, 2.5f, 1.2f, 1.85f, 150f, 300f, Vector2.up, "cfcaab");
                }
                break;

            case C_PART.SPARK_RAYS:
                _SparkRayParticles(intensity, position, deviation, color);
                break;

            case C_PART.SINGLE_SPARK_RAY:
                _SingleSparkRay(intensity, position, deviation, color);
                break;

            case C_PART.SPARK_DROPS:
                // Intensity 0 drops one sparklet; any other value drops four.
                _FallingSparklets(intensity == 0 ? 1 : 4, position, color);
                break;

            case C_PART.DEATH_DUST:
                // Rising sparklets plus a spinning cloud. The stronger form doubles the sparklets
                // to 6, uses 10 or 11 puffs spaced evenly on a ring (move pattern 1) and passes
                // Vector2.zero instead of an upward drift.
                if (intensity == 0) {
                    _RisingSparklets(3, position, "00ffff");
                    _DustCloudHelper(position, UnityEngine.Random.value > 0.5f ? 5 : 6, GL.sort_layer_fg_effects, 1.5f, 1.5f, 1.5f, 700f, 200f, Vector2.up, "9e578d", 0.07f);
                } else {
                    _RisingSparklets(6, position, "00ffff");
                    _DustCloudHelper(position, UnityEngine.Random.value > 0.5f ? 10 : 11, GL.sort_layer_fg_effects, 2f, 1.5f, 2f, 700f, 200f, Vector2.zero, "9e578d", 0.07f, 1);
                }
                break;
            
            case C_PART.BOMB_BLAST:
                // Four layers stacked by sort order within the fg effects layer: the dark puffs
                // take orders 2 to 7, the ring of 7 takes 11 to 17, the rays use 19 and the last
                // ring takes 21 to 25, so each later layer sorts above the earlier ones.
                _DustCloudHelper(position, 6, GL.sort_layer_fg_effects, 2f, 1f, 1.6f, 150f, 300f, Vector2.up, "252525", 0.025f);
                _DustCloudHelper(position, 7, GL.sort_layer_fg_effects, 1.75f, 0.45f, 0.6f, 150f, 300f, Vector2.up, "ed1c24", 0.15f, 1, 10);
                _CreatePowRays(position, 2, "ffffff", deviation, 19);
                _DustCloudHelper(position, 5, GL.sort_layer_fg_effects, 1.5f, 0.6f, 0.85f, 150f, 300f, Vector2.up, "e98c1d", 0.15f, 1, 20);

                break;
            
            case C_PART.ON_FIRE:
                // One flame puff, jittered by deviation and placed at random either on the effects
                // layer or on the background tiles layer, with SetColorLerp toward the final color
                // string.
                _DustCloudHelper(GL.M_GetLocationWithDevi(position, deviation), 1, UnityEngine.Random.value > 0.5f ? GL.sort_layer_fg_effects : GL.sort_layer_bg_tiles, 1.75f, 0.45f, 0.6f, 150f, 300f, Vector2.up, color, 0.15f, 2, 10, "000000");
                break;

            case C_PART.P1_CLOUD:
                // The bool picks the graphic set: P1_CLOUD uses the animated cloud graphic and
                // CLOUD uses the static puffs. Here intensity is the cloud variant number, not a
                // count.
                _Pho1_DustCloudHelper(false, position, intensity, deviation, color, dir);
                break;

            case C_PART.CLOUD:
                _Pho1_DustCloudHelper(true, position, intensity, deviation, color, dir);
                break;

            case C_PART.LINGERING_PARTICLE:
                // intensity is the lingering variant, 0 to 10; any other value throws.
                _CreateLingeringParticles(position, intensity, deviation, dir, color);
                break;

            case C_PART.AFTER_IMAGE:
                // intensity is the after-image variant; only 0 and 1 are handled.
                _CreateAfterImage(position, intensity, dir, color);
                break;

            case C_PART.P1_DEBRIS_SNAKE_STATUE:
            case C_PART.P1_DEBRIS_RUBBLE_BIG:
            case C_PART.P1_DEBRIS_RUBBLE_SMALL:
            case C_PART.P1_DEBRIS_WOOD_PLANKS:
            case C_PART.P1_DEBRIS_WOOD_CHIPS:
            case C_PART.P1_DEBRIS_ANURI_SKULL:
            case C_PART.P1_DEBRIS_ANURI_BONE:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_OW:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_BR:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_R:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_BL:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_GO:
            case C_PART.P1_DEBRIS_CRYSTAL_CHIP:
            case C_PART.P1_DEBRIS_METAL_PLANKS:
            case C_PART.P1_DEBRIS_METAL_CHIPS:
            case C_PART.P1_DEBRIS_SPHERE_BOX:
                // For debris, intensity is the piece count and deviation is the knockback vector,
                // not spawn jitter.
                _GenerateP1Debris(particle_type, position, intensity, deviation, color);
                break;
        }
    }

    /// <summary>
    /// Draws one stretched sprite from pos1 to pos2, with no particle budget check. color only
    /// matters for the warp and fading kinds. The warp kinds fall back to a fixed color string when
    /// it is null, and FADING_LINE passes null on to _DrawClineLine's white default.
    /// </summary>
    public void GenerateClineParticles(CLINE_PART particle_type, Vector3 pos1, Vector3 pos2, string color = null) {
        switch (particle_type) {
            case CLINE_PART.LIGHTNING:
                // Lightning and the wrecker bolt share animated graphic 0 at 5 tiles per sprite
                // length and differ only in lifetime, 0.2 s against 0.5 s.
                _DrawClineLine(true, 0, 5f, pos1, pos2, GL.white_color, 0.2f, 0.1f);
                break;

            case CLINE_PART.WRECKER_BOLT:
                _DrawClineLine(true, 0, 5f, pos1, pos2, GL.white_color, 0.5f, 0.1f);
                break;

            case CLINE_PART.P1_WARP_EFFECT:
                _DrawClineLine(false, 17, 5f, pos1, pos2, color == null ? "a863db" : color);
                break;

            case CLINE_PART.P1_WARP_EFFECT_2:
                // Only this kind sets the early alpha flag, so the color's alpha becomes 0.2 / 0.6
                // × 255, about 85 of 255 once the byte cast truncates it.
                _DrawClineLine(false, 44, 5f, pos1, pos2, color == null ? "a863db" : color, 0.2f, 0.6f, true);
                break;

            case CLINE_PART.FADING_LINE:
                _DrawClineLine(false, 28, 6f, pos1, pos2, color, 0.2f, 0.4f);
                break;

        }
    }

    /// <summary>
    /// Spawns num_particles physics debris pieces of one material kind. Each piece appears within
    /// one unit of spawn_position with a random scale of 0.9 to 1.1, random mirroring and random
    /// rotation. Box2D physics then launches it using the wood splinter material, whatever the
    /// debris kind.
    /// </summary>
    private void _GenerateP1Debris(C_PART particle_type, Vector3 spawn_position, int num_particles, Vector2 knockback_direction, string color) {
        //currently only implemented in P1 so far.
        int graphic_id = 0;
        // Both ids stay 0 for a kind with no case below, which would show graphic 0 with physics
        // profile 0.
        int physics_setting_id = 0;

        // A null color falls back to the shared white color string, so C_HexToColor always
        // receives a value.
        if (color == null) {
            color = GL.white_color;
        }

        // Spawn jitter is fixed here because the caller's deviation arrives as knockback_direction
        // instead.
        Vector2 deviation = Vector2.one;

        // Maps each debris kind to a static graphic id and a physics size profile: big rubble uses
        // 6, skulls 5, planks and bones 2, and chips, small rubble and statue pieces 1.
        switch (particle_type) {
            case C_PART.P1_DEBRIS_RUBBLE_BIG:
                graphic_id = 23;
                physics_setting_id = 6;
                break;

            case C_PART.P1_DEBRIS_RUBBLE_SMALL:
                graphic_id = 24;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_SNAKE_STATUE:
                graphic_id = 20;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_WOOD_PLANKS:
                graphic_id = 1;
                physics_setting_id = 2;
                break;

            case C_PART.P1_DEBRIS_WOOD_CHIPS:
                graphic_id = 0;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_OW:
                graphic_id = 46;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_BR:
                graphic_id = 25;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_BL:
                graphic_id = 29;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_GO:
                graphic_id = 33;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_SPHERE_BOX:
                graphic_id = 43;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_CRYSTAL_CHIP:
                graphic_id = 34;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_R:
                graphic_id = 26;
                physics_setting_id = 1;
                break;

            case C_PART.P1_DEBRIS_ANURI_SKULL:
                graphic_id = 21;
                physics_setting_id = 5;
                break;

            case C_PART.P1_DEBRIS_ANURI_BONE:
                graphic_id = 22;
                physics_setting_id = 2;
                break;

            case C_PART.P1_DEBRIS_METAL_PLANKS:
                graphic_id = 36;
                physics_setting_id = 2;
                break;

            case C_PART.P1_DEBRIS_METAL_CHIPS:
                graphic_id = 37;
                physics_setting_id = 1;
                break;
        }

        CustomParticleLogic gen_part;

        Vector2 velocity;
        for (int i=0; i < num_particles; ++i) {
            gen_part = custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(spawn_position,deviation));
            // Debris sorts among game objects at order 51 rather than with the foreground effects.
            gen_part.SetRenderProperties(GL.sort_layer_game_objects, 51, true);
            float sprite_scale = 0.9f + 0.2f * UnityEngine.Random.value;
            gen_part.SetGraphic_Static(graphic_id, GL.C_HexToColor(color), UnityEngine.Random.value > 0.5f ? sprite_scale * Vector3.one : sprite_scale * GL.flipped_x, 360f * UnityEngine.Random.value);

            // Pieces cycle through three launch rules by index. i = 0, 3, 6… fly along the
            // knockback, scaled by 0.5 to 1.5 on each axis; i = 1, 4, 7… fly the opposite way; the
            // rest get a random velocity with x from -8 to 8 and y from -6 to 14. With knockback
            // (4, 2), piece 0 gets x 2 to 6 and y 1 to 3.
            if (i % 3 == 0) {
                velocity = new Vector2(knockback_direction.x * (0.5f + UnityEngine.Random.value), knockback_direction.y * (0.5f + UnityEngine.Random.value));
            } else if (i % 3 == 1) {
                velocity = new Vector2(-knockback_direction.x * (0.5f + UnityEngine.Random.value), -knockback_direction.y * (0.5f + UnityEngine.Random.value));
            } else {
                velocity = new Vector2(-8f + 16f * UnityEngine.Random.value, -6f + 20f * UnityEngine.Random.value);
            }

            gen_part.SetMotion_Box2DPhysics(physics_setting_id, pm2d_wood_splinter, velocity, 3f + 3f * UnityEngine.Random.value, 1f, 3f, -45f + 90f * UnityEngine.Random.value, false);

        }


    }

    /// <summary>
    /// Public helper for static physics scraps. Speeds spread as x in [-vx, vx] and y in [-6, vy -
    /// 6]; with the ROBO_SCRAP values 12 and 28 that is x -12 to 12 and y -6 to 22. size_profile
    /// goes straight to SetMotion_Box2DPhysics as the physics profile, and every piece is drawn
    /// white at scale 0.8 to 1.2 among game objects at order 51.
    /// </summary>
    public void _GeneralPurposeParticles(int graphic_index, int size_profile, int num_particles, Vector3 location, Vector2 deviation, float vx = 8f, float vy = 20f) {

        CustomParticleLogic gen_part;

        for (int i = 0; i < num_particles; ++i) {
            gen_part = custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(location, deviation));
            gen_part.SetRenderProperties(GL.sort_layer_game_objects, 51, true);
            float sprite_scale = 0.8f + 0.4f * UnityEngine.Random.value;
            gen_part.SetGraphic_Static(graphic_index, Color.white, sprite_scale * Vector3.one, 360f * UnityEngine.Random.value);

            gen_part.SetMotion_Box2DPhysics(size_profile, pm2d_wood_splinter, new Vector2(-vx + 2*vx * UnityEngine.Random.value, -6f + vy * UnityEngine.Random.value), 3f + 3f * UnityEngine.Random.value, 1f, 3f, -45f + 90f * UnityEngine.Random.value, false);

        }


    }


    /// <summary>
    /// Places one sprite at the midpoint of pos1 and pos2, rotated along pos2 - pos1 and stretched
    /// on x so that one sprite length covers graphic_length_in_tiles units. For pos1 (0,0), pos2
    /// (10,0) and a length of 5, the sprite sits at (5,0) with an x scale of 2.
    /// </summary>
    private void _DrawClineLine(bool is_animated, int graphic_id, float graphic_length_in_tiles, Vector3 pos1, Vector3 pos2, string color_string, float particle_duration = 0.2f, float alpha_thres = 0.4f, bool sugu_set_alpha = false) {

        Vector3 cline_pos = 0.5f*(pos1 + pos2);
        float angle_to_dir = GL.M_Vector2ToAngle(pos2 - pos1);

        //gotta determine scaling as well.

        float distance = Vector2.Distance(pos1, pos2);

        // Vector2.Distance converts both Vector3 points, so the stretch ignores z; y and z scale
        // stay 1, so only the length changes.
        Vector3 scaled_xy = new Vector3(distance / graphic_length_in_tiles, 1f, 1f);

        CustomParticleLogic cline_part = custom_particle_prefab.Spawn(cline_pos);

        if (color_string == null) {
            color_string = GL.white_color;
        }

        // With sugu_set_alpha, alpha is particle_duration / alpha_thres scaled to 0–255 and cast
        // to byte; otherwise the hex string alone sets the color.
        Color color = sugu_set_alpha ? GL.C_HexToColor(color_string, (byte)(particle_duration / alpha_thres * 255f)) : GL.C_HexToColor(color_string);

        if (is_animated) {
            cline_part.SetGraphic_Animated(graphic_id, color, scaled_xy, 1f, angle_to_dir);
        } else {
            cline_part.SetGraphic_Static(graphic_id, color, scaled_xy, angle_to_dir);
        }

        // The line's lifetime is the caller's particle_duration, 0.2 s by default, with a fixed
        // 0.1 as the second argument.
        cline_part.SetMotion_None(particle_duration, 0.1f);

        return;
    }

    /// <summary>
    /// Spawns two rays at separately jittered positions and random rotations, sharing one scale and
    /// color. The scale bands are: intensity 0 gives 0.125 to 0.15, intensity 1 gives 0.1875 to
    /// 0.2125, and any other value 0.3375 to 0.3825. sort_layer is the sorting order within the fg
    /// effects layer; BOMB_BLAST raises it to 19 so the rays sit between its cloud rings.
    /// </summary>
    private void _CreatePowRays(Vector3 location, int intensity, string color_string, Vector2 deviation, int sort_layer = 1) {
        Vector3 scale;
        if (intensity == 0) {
            scale = 0.25f * (0.5f + 0.1f * UnityEngine.Random.value) * Vector3.one;
        } else if (intensity == 1) {
            scale = 0.25f * (0.75f + 0.1f * UnityEngine.Random.value) * Vector3.one;
        } else {
            scale = 0.45f * (0.75f + 0.1f * UnityEngine.Random.value) * Vector3.one;
        }

        Color color = color_string == null ? Color.white : GL.C_HexToColor(color_string);

        CustomParticleLogic pow_part;
        for (int i = 0; i < 2; i++) {
            pow_part = custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(location, deviation));
            pow_part.SetRenderProperties(GL.sort_layer_fg_effects, sort_layer);
            pow_part.SetGraphic_Static(6, color, scale, 360f * UnityEngine.Random.value);
            pow_part.SetMotion_None(0.2f, 0.3f);
            // The wobble targets sprite_transform with a base scale of one, on each of the two
            // rays in turn.
            PT2.juicer.J_ScaleSineWobbleAdvanced(pow_part.sprite_transform, Vector3.one, 0.25f, 0.5f, 1, 2, true);
        }
    }

    /// <summary>
    /// One expanding flash: the static graphic is spawned at a base scale, then LeanTween scales
    /// the particle's GameObject to twice that over 0.3 s with ease-out. Intensity 0 gives a random
    /// 0.112 to 0.168 per axis, 1 a fixed 0.23 lasting 0.2 s, 3 a fixed 0.29 lasting 0.25 s, and 2
    /// or any other value 0.2 to 0.3 lasting 0.3 s.
    /// </summary>
    private void _CreatePowBlasts(Vector3 location, string color, int intensity) {
        CustomParticleLogic pow_part = custom_particle_prefab.Spawn(location);
        pow_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);

        float dur = 0.3f;
        float xscale, yscale;

        if (intensity == 0) {
            xscale = 0.14f * (0.8f + 0.4f * UnityEngine.Random.value);
            yscale = 0.14f * (0.8f + 0.4f * UnityEngine.Random.value);
        } else if (intensity == 1) { //melee hit /enemies
            dur = 0.2f;
            xscale = 0.23f;
            yscale = 0.23f;
        } else if (intensity == 3) { //melee hit /enemies
            dur = 0.25f;
            xscale = 0.29f;
            yscale = 0.29f;
        } else {
            xscale = 0.25f * (0.8f + 0.4f * UnityEngine.Random.value);
            yscale = 0.25f * (0.8f + 0.4f * UnityEngine.Random.value);
        }

        Color pow_color = color == null ? Color.white : GL.C_HexToColor(color);

        var scale = new Vector3(xscale, yscale, 1f);

        pow_part.SetRenderProperties(GL.sort_layer_fg_effects, 0);

        pow_part.SetGraphic_Static(15, pow_color, scale, 360f * UnityEngine.Random.value);

        pow_part.SetMotion_None(dur, dur);

        // The target is twice the base scale on x and y, so with intensity 1 the flash grows from
        // 0.23 to 0.46; z goes from 1 to 2.
        LeanTween.scale(pow_part.gameObject, 2f * scale, 0.3f).setEase(LeanTweenType.easeOutQuad);
    }

    /// <summary>
    /// A single burst whose size comes from intensity and whose graphic and motion come from
    /// burst_type. Intensity 0 gives 0.112 to 0.168 per axis, 1 gives 0.2 to 0.3, and any higher
    /// value uses intensity itself times 0.9 to 1.1, so intensity 2 gives 1.8 to 2.2. Each axis is
    /// drawn separately, so bursts come out slightly uneven.
    /// </summary>
    private void _CreatePowBursts(Vector3 location, string color, int intensity, int burst_type) {

        CustomParticleLogic pow_part = custom_particle_prefab.Spawn(location);
        pow_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
        
        float xscale, yscale;

        if (intensity == 0) {
            xscale = 0.14f * (0.8f + 0.4f * UnityEngine.Random.value);
            yscale = 0.14f * (0.8f + 0.4f * UnityEngine.Random.value);
        } else if (intensity == 1) { //melee hit /enemies
            xscale = 0.25f * (0.8f + 0.4f * UnityEngine.Random.value);
            yscale = 0.25f * (0.8f + 0.4f * UnityEngine.Random.value);
        } else {
            xscale = intensity * (0.9f + 0.2f * UnityEngine.Random.value);
            yscale = intensity * (0.9f + 0.2f * UnityEngine.Random.value);
        }
        
        Color pow_color = color == null ? Color.white : GL.C_HexToColor(color);

        // Type 0 wobbles graphic 14 in place, type 1 gives graphic 14 direct tween motion 0, and
        // type 2 gives graphic 16 direct tween motion 1. A burst_type outside 0 to 2 leaves the
        // spawned particle without any graphic or motion call.
        if (burst_type == 0) {
            pow_part.SetGraphic_Static(14, pow_color, new Vector3(xscale, yscale, 1f), 360f * UnityEngine.Random.value);
            pow_part.SetMotion_None(0.2f, 0.3f);
            PT2.juicer.J_ScaleSineWobbleAdvanced(pow_part.sprite.transform, Vector3.one, 0.15f, 0.5f + 0.5f*UnityEngine.Random.value, 1, 0, true);
        } else if (burst_type == 1) {
            pow_part.SetGraphic_Static(14, pow_color, new Vector3(xscale, yscale, 1f), 360f * UnityEngine.Random.value);
            pow_part.SetMotion_None(0.2f, 0.3f);
            pow_part.SetMotion_TweenDirect(0);
        } else if (burst_type == 2) {
            pow_part.SetGraphic_Static(16, pow_color, new Vector3(xscale, yscale, 1f), 360f * UnityEngine.Random.value);
            pow_part.SetMotion_None(0.2f, 0.3f);
            pow_part.SetMotion_TweenDirect(1);
        }
    }

    /// <summary>
    /// Public one-shot graphic that returns the spawned particle, so the caller can change it
    /// further. scale applies equally to x and y, and is_animated picks the animated setup (with a
    /// fixed 1f argument) or the static one.
    /// </summary>
    public CustomParticleLogic NEWTYPE_GraphicBurst(bool is_animated, int graphic_id, Vector3 location, Color color, float scale, float rotation, float duration = 0.2f, float alpha_disappear_thres = 0.3f) {

        CustomParticleLogic burst = custom_particle_prefab.Spawn(location);
        burst.SetRenderProperties(GL.sort_layer_fg_effects, 1);

        if (is_animated) {
            burst.SetGraphic_Animated(graphic_id, color, new Vector3(scale, scale, 1f), 1f, rotation);
        } else {
            burst.SetGraphic_Static(graphic_id, color, new Vector3(scale, scale, 1f), rotation);
        }
        burst.SetMotion_None(duration, alpha_disappear_thres);

        return burst;
    }

    /// <summary>
    /// Same as NEWTYPE_GraphicBurst, but moved with SetMotion_CustomTweens along direction. It gets
    /// a random spin between -180 and 180, unit start and end scale, and an upward vector as the
    /// last motion argument.
    /// </summary>
    public CustomParticleLogic NEWTYPE_GraphicBurstMotion(bool is_animated, int graphic_id, Vector3 location, Vector3 direction, Color color, float scale, float rotation, float duration = 0.2f, float alpha_disappear_thres = 0.3f) {

        CustomParticleLogic burst = custom_particle_prefab.Spawn(location);
        burst.SetRenderProperties(GL.sort_layer_fg_effects, 1);

        if (is_animated) {
            burst.SetGraphic_Animated(graphic_id, color, new Vector3(scale, scale, 1f), 1f, rotation);
        } else {
            burst.SetGraphic_Static(graphic_id, color, new Vector3(scale, scale, 1f), rotation);
        }

        burst.SetMotion_CustomTweens(direction, duration, alpha_disappear_thres, -180f + 360f*UnityEngine.Random.value, Vector3.one, Vector3.one, 0f, Vector3.up);
        return burst;

    }

    /// <summary>
    /// Soft puffs: each spawns within deviation of location at scale 0.8 to 1.0 and rotation -60 to
    /// 60. Each axis of velocity is -2 to 2, using physics profile 0 and the splinter material.
    /// </summary>
    private void _FluffyParticles(int graphic_index, int num_particles, Vector3 location, Vector2 deviation, string color) {

        CustomParticleLogic gen_part;

        Color color_obj = color == null ? Color.white : GL.C_HexToColor(color);

        for (int i = 0; i < num_particles; ++i) {
            gen_part = custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(location, deviation));
             
            float sprite_scale = 0.8f + 0.2f * UnityEngine.Random.value;
            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
            gen_part.SetGraphic_Static(graphic_index, color_obj, sprite_scale * Vector3.one, -60f + 120f * UnityEngine.Random.value);
            
            gen_part.SetMotion_Box2DPhysics(0, pm2d_wood_splinter, new Vector2(-2f + 4f * UnityEngine.Random.value, -2f + 4f * UnityEngine.Random.value), 1.3f + 0.5f*UnityEngine.Random.value, 1f, -0.2f, 0f, false);

        }

    }

    //Spark rays
    private void _SingleSparkRay(int intensity, Vector3 location, Vector2 direction, string color = null) {
        // Single-ray form of _SparkRayParticles, aimed straight along direction rather than across
        // it. Only intensity 0 and 1 are accepted; any other value throws before anything spawns.
        // Intensity 0 gives an x target scale of 0.75 to 3.25 and intensity 1 gives 2.75 to 3.75,
        // with a y scale of 0.75 to 1.25 in both.
        float vel_left, vel_right;

        float acc_left = 0.75f;
        float acc_right = 0.5f;

        if (intensity == 0) {
            vel_left = 0.75f;
            vel_right = 2.5f;
        } else if (intensity == 1) {
            vel_left = 2.75f;
            vel_right = 1f;
        } else {
            throw new System.Exception("Unsupported 'type' for SingleSparkRay");
        }

        Color color_obj = color == null ? Color.white : GL.C_HexToColor(color);

        CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);


        float rotate_target = GL.M_Vector2ToAngle(direction);

        gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
        // About three rays in ten are drawn white whatever color was asked for, since Random.value
        // must exceed 0.7.
        gen_part.SetGraphic_Animated(6, UnityEngine.Random.value > 0.7f ? Color.white : color_obj, UnityEngine.Vector3.one, 1f, rotate_target);

        float duration = 0.175f + 0.075f * UnityEngine.Random.value;
        Vector3 target_scale = new Vector3(vel_left + vel_right * UnityEngine.Random.value, acc_left + acc_right * UnityEngine.Random.value, 1f);
        // Motion is 3 to 5 times GL.M_AngleToVector2 of the ray's angle. Start and end scale are
        // both target_scale, and -Vector3.up is passed as the last vector.
        gen_part.SetMotion_CustomTweens((3f + 2f * UnityEngine.Random.value) * GL.M_AngleToVector2(rotate_target), duration, 0.1f, 0f, target_scale, target_scale, 0f, -Vector3.up);
    }

    /// <summary>
    /// Spawns a spray of animated rays. Count and x target scale by intensity: 0 gives 2 rays and 1
    /// gives 5, both 0.75 to 3.25; 2 gives 8 rays at 2.75 to 3.75; 3 gives 8 rays at 4.75 to 8.75.
    /// Any other intensity throws before spawning.
    /// </summary>
    private void _SparkRayParticles(int intensity, Vector3 location, Vector2 direction, string color = null) {

        int num_part = 0;
        float vel_left = 0.75f;
        float vel_right = 2.5f;

        float acc_left = 0.75f;
        float acc_right = 0.5f;

        if (intensity == 0) {
            num_part = 2;
        } else if (intensity == 1) {
            num_part = 5;
        } else if (intensity == 2) {
            vel_left = 2.75f;
            vel_right = 1f;
            num_part = 8;
        } else if (intensity == 3) { //for title logo
            vel_left = 4.75f;
            vel_right = 4f;
            num_part = 8;
        } else {
            throw new System.Exception("Unsupported intensity level for SparkRayParticles");
        }

        Color color_obj = color == null ? Color.white : GL.C_HexToColor(color);

        for (int i = 0; i < num_part; i++) {
            CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);

            float rotate_target;
            // A zero direction scatters rays at random angles. Otherwise rays alternate 90 degrees
            // either side of the direction's angle, so with an angle of 0 the even rays point at
            // 90 and the odd ones at -90, making a spray across the direction rather than along
            // it.
            if (direction == Vector2.zero) {
                rotate_target = 360f * UnityEngine.Random.value;
            } else {
                rotate_target = GL.M_Vector2ToAngle(direction);
                if (i % 2 == 0) {
                    rotate_target += 90f;
                } else {
                    rotate_target -= 90f;
                }
            }

            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
            gen_part.SetGraphic_Animated(6, UnityEngine.Random.value > 0.7f ? Color.white : color_obj, UnityEngine.Vector3.one, 1f, rotate_target);

            float duration = 0.175f + 0.075f * UnityEngine.Random.value;
            Vector3 target_scale = new Vector3(vel_left + vel_right * UnityEngine.Random.value, acc_left + acc_right * UnityEngine.Random.value, 1f);
            gen_part.SetMotion_CustomTweens((3f + 2f * UnityEngine.Random.value) * GL.M_AngleToVector2(rotate_target), duration, 0.1f, 0f, target_scale, target_scale, 0f, -Vector3.up);
        }
    }

    //Spark Drops
    private void _FallingSparklets(int num_particles, Vector3 location, string color = null) {
        // A null color resolves to white, and white means no flash. Any other color runs
        // J_BCFlashAdvanced between that color and white over each sparklet's fall time.
        Color color_obj = color == null ? Color.white : GL.C_HexToColor(color);

        bool is_colored = color_obj != Color.white;

        for (int i=0; i<num_particles; i++) {

            CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);

            float rotation = 360f * UnityEngine.Random.value;

            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
            gen_part.SetGraphic_Static(13, Color.white, Vector3.one, rotation);

            float fall_duration = 0.2f + 0.2f * UnityEngine.Random.value;

            // Sparklets scatter like liquid drops, x -8 to 8 and y -6 to 14, living 0.2 to 0.4 s
            // with no physics material.
            Vector2 velocity = new Vector2(-8f + 16f*UnityEngine.Random.value, -6f + 20f * UnityEngine.Random.value);

            gen_part.SetMotion_Box2DPhysics(0, null, velocity, fall_duration, 0.1f, 3f + UnityEngine.Random.value, 0f, false);

            if (is_colored) {
                PT2.juicer.J_BCFlashAdvanced(gen_part.sprite, false, color_obj, Color.white, fall_duration, 2);
            }

        }

    }

    /// <summary>
    /// Slower, longer-lived counterpart of _FallingSparklets. Velocity is sideways only, -1.5 to
    /// 1.5, and lifetime is 1 to 1.4 s. The fifth argument is half the lifetime where the falling
    /// version uses 0.1, the sixth is between -1 and -0.5 where the falling version uses 3 to 4,
    /// and the final flag is true.
    /// </summary>
    private void _RisingSparklets(int num_particles, Vector3 location, string color = null) {
        Color color_obj = color == null ? Color.white : GL.C_HexToColor(color);

        bool is_colored = color_obj != Color.white;

        for (int i = 0; i < num_particles; i++) {

            CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);

            float rotation = 360f * UnityEngine.Random.value;

            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
            gen_part.SetGraphic_Static(13, Color.white, Vector3.one, rotation);

            float fall_duration = 1f + 0.4f * UnityEngine.Random.value;

            Vector2 velocity = new Vector2(-1.5f + 3f * UnityEngine.Random.value, 0f);

            gen_part.SetMotion_Box2DPhysics(0, null, velocity, fall_duration, fall_duration/2f, -0.5f - 0.5f*UnityEngine.Random.value, 0f, true);

            if (is_colored) {
                PT2.juicer.J_BCFlashAdvanced(gen_part.sprite, false, color_obj, Color.white, fall_duration, 2);
            }
        }
    }

    //Liquid Particles
    private void _LiquidParticlesHelper(int sprite_index, int num_particles, Vector3 location, Vector2 deviation, string color_string) {

        // Liquid drops: num_particles of them, each jittered by deviation, at scale 0.8 to 1.2 and
        // random rotation. They launch with x -8 to 8 and y -6 to 14 using physics profile 0 and
        // the splinter material; a null color means white.
        CustomParticleLogic gen_part;
        Color color = color_string == null ? Color.white : GL.C_HexToColor(color_string);

        for (int i = 0; i < num_particles; ++i) {
            gen_part = custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(location, deviation));

            float sprite_scale = 0.8f + 0.4f * UnityEngine.Random.value;
            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
            gen_part.SetGraphic_Static(sprite_index, color, sprite_scale * Vector3.one, 360f * UnityEngine.Random.value);

            gen_part.SetMotion_Box2DPhysics(0, pm2d_wood_splinter, new Vector2(-8f + 16f * UnityEngine.Random.value, -6f + 20f * UnityEngine.Random.value), 0.6f + 0.5f * UnityEngine.Random.value, 1f, 3f, -45f + 90f * UnityEngine.Random.value, false);

        }

    }

    /// <summary>
    /// Plays one animated dust puff at location with no motion. Facing LEFT mirrors it by negating
    /// the x scale of 0.9 to 1.1. Intensity 0 or less uses graphic 1 for 0.5 s, and any positive
    /// value uses graphic 2 for 0.75 s; the second SetMotion_None argument is always 1.5 times the
    /// duration.
    /// </summary>
    private void _AnimatedDustKickup(Vector3 location, int intensity, DIRECTION dir) {
        CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);


        float scale_x = 0.9f + 0.2f * UnityEngine.Random.value;

        scale_x = (dir == DIRECTION.LEFT) ? -scale_x : scale_x;

        Vector3 scale = new Vector3(scale_x, 1f, 1f);

        int graphic_index = 1;
        float duration = 0.5f;

        if (intensity > 0) {
            graphic_index = 2;
            duration = 0.75f;
        }

        gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
        gen_part.SetGraphic_Animated(graphic_index, Color.white, scale, 1f, 0f);
        gen_part.SetMotion_None(duration, 1.5f * duration);

    }

    /// <summary>
    /// Animated splash on WaterLogic's effects layer, two orders above its base order. The graphic
    /// is 10 plus intensity, so intensity 2 shows graphic 12. Below intensity 3 the splash is
    /// mirrored at random; from 3 up it is mirrored when dir is RIGHT. A null color takes
    /// WaterLogic's default splash color.
    /// </summary>
    private void _AnimatedWaterSplash(Vector3 location, int intensity, DIRECTION dir, string splash_color_string) {
        CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);


        float scale_x = 0.9f + 0.2f * UnityEngine.Random.value;

        if (intensity < 3) {
            scale_x = UnityEngine.Random.value > 0.5 ? -scale_x : scale_x;
        } else {
            scale_x = (dir == DIRECTION.RIGHT) ? -scale_x : scale_x;
        }

        Vector3 scale = new Vector3(scale_x, 1f, 1f);

        int graphic_index = 10;

        graphic_index += intensity;

        if (splash_color_string == null) {
            splash_color_string = WaterLogic.default_water_splash_color;
        }

        gen_part.SetRenderProperties(GL.ConvertSortLayerNameToID(WaterLogic.effects_water_sort_layer), WaterLogic.effects_water_sort_num + 2);
        gen_part.SetGraphic_Animated(graphic_index, GL.C_HexToColor(splash_color_string), scale, 1f, 0f);
        gen_part.SetMotion_None(0.75f, 0f);

        PT2.juicer.J_ScaleSineWobbleAdvanced(gen_part.sprite_transform, Vector3.one, 0.5f, 0.15f, 2, 0, true);
    }

    /// <summary>
    /// Two copies of animated graphic 7 at the same spot and scale, both lasting 0.769 s. The
    /// second is given rotation + 180 as its angle argument, and 0.05 instead of 0.2 as its second
    /// SetMotion_None argument.
    /// </summary>
    private void _DeathDustHelper(Vector3 location, int intensity) {
        CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);

        Vector3 scale = (0.85f + 0.3f * UnityEngine.Random.value)* Vector3.one;

        float rotation = 360f * UnityEngine.Random.value;

        float duration = 0.769f;

        gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
        gen_part.SetGraphic_Animated(7, Color.white, scale, rotation, 1f);
        gen_part.SetMotion_None(duration, 0.2f);


        gen_part = custom_particle_prefab.Spawn(location);

        gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);
        gen_part.SetGraphic_Animated(7, Color.white, scale, 1f, rotation + 180f);
        gen_part.SetMotion_None(duration, 0.05f);

    }

    /// <summary>
    /// Spawns num_particles cloud puffs that grow from scale 0.15–0.3 to 0.51–0.75 while moving and
    /// spinning. Each puff gets the next sorting order after start_sort_layer_num, a color jittered
    /// from string_color by color_variance, one of graphics 10 to 12, and a duration between
    /// min_duration and max_duration. move_pattern 0 sends puffs in random directions; any other
    /// value spaces them evenly on a ring.
    /// </summary>
    private void _DustCloudHelper(Vector3 location, int num_particles, int main_sort_layer, float max_travel_distance, float min_duration, float max_duration, float min_rotation, float add_on_rotation, Vector3 gravity_displacement, string string_color, float color_variance=0.025f, int move_pattern = 0, int start_sort_layer_num = 1, string lerp_end_color = null) {
        
        int sort_order_num = start_sort_layer_num;

        float duration_diff = max_duration - min_duration;

        Color color = GL.C_HexToColor(string_color);

        // The ring's start angle is chosen once per call, so all puffs share the same offset.
        float init_rot = 360f * UnityEngine.Random.value;

        for (int i = 0; i < num_particles; ++i) {

            // Incremented before use, so the first puff sorts at start_sort_layer_num + 1.
            ++sort_order_num;

            //spawn location.
            CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);

            float duration = min_duration + duration_diff * UnityEngine.Random.value;
            // Spin size is min_rotation to min_rotation + add_on_rotation, for example 150 to 450
            // for the dust cloud. Its sign is flipped at random here and again when passed to the
            // motion, each flip independent.
            float rotation = min_rotation + add_on_rotation * UnityEngine.Random.value;

            if (UnityEngine.Random.value > 0.5) {
                rotation = -rotation;
            }

            Vector2 velocity;

            if (move_pattern == 0) {
                velocity = GL.M_GetRandomVec2(max_travel_distance);
            } else {
                // Ring spacing: with 4 puffs and init_rot 30, the angles are 30, 120, 210 and 300,
                // each scaled by max_travel_distance.
                velocity = max_travel_distance * GL.M_AngleToVector2((init_rot + 360f / num_particles * i));
            }
            
            Vector3 c_start_scale = 0.5f * (0.3f + 0.3f * UnityEngine.Random.value) * Vector3.one;
            Vector3 c_end_scale = 0.6f * (0.85f + 0.4f * UnityEngine.Random.value) * Vector3.one;

            Color new_start_color = GL.C_GetNearbyColor(color, color_variance);

            gen_part.SetGraphic_Static(10 + UnityEngine.Random.Range(0,3), new_start_color, c_start_scale, 360f * UnityEngine.Random.value);
            gen_part.SetRenderProperties(main_sort_layer, sort_order_num, true);
            // The motion gets the duration and half of it, a start offset of 0 to 0.1, and a fixed
            // 1 as the last argument; move_pattern only shapes the velocity above.
            gen_part.SetMotion_CustomTweens(velocity, duration, duration / 2f, UnityEngine.Random.value > 0.5f ? rotation : -rotation, c_start_scale, c_end_scale, 0.1f * UnityEngine.Random.value, gravity_displacement, 1);

            // An optional second color string adds a lerp from the puff's jittered start color to
            // that color, with fraction argument 0.25.
            if (lerp_end_color != null) {
                gen_part.SetColorLerp(new_start_color, GL.C_HexToColor(lerp_end_color), 0.25f);
            }
        }

    }

    /// <summary>
    /// After-image type 0 shows graphic 18 and type 1 shows graphic 19. It is drawn white at scale
    /// 1.1, unmirrored when facing LEFT and mirrored otherwise, then flashed with the requested
    /// color (white if null) for 0.2 s. The particle is spawned before the type check, so an
    /// unknown type throws after a pool object has already been taken.
    /// </summary>
    private void _CreateAfterImage(Vector3 position, int after_img_type, DIRECTION after_img_facing, string color_string) {
        CustomParticleLogic after_img_part = custom_particle_prefab.Spawn(position);

        switch (after_img_type) {
            case 0:
            case 1:

                if (color_string == null) {
                    color_string = "ffffff";
                }

                Vector3 scale;
                Color color = GL.C_HexToColor(color_string);
                float duration = 0.2f;

                if (after_img_facing == DIRECTION.LEFT) {
                    scale = 1.1f * Vector3.one;
                } else {
                    scale = 1.1f * GL.flipped_x;
                }
                after_img_part.SetGraphic_Static(18 + after_img_type, Color.white, scale, 0f);
                after_img_part.SetRenderProperties(GL.sort_layer_fg_effects, 10);
                after_img_part.SetMotion_CustomTweens(Vector3.zero, duration, duration, 0f, scale, scale, 0f, Vector3.zero);
                PT2.juicer.J_BCFlashAdvanced(after_img_part.sprite, false, color, Color.white, duration, 3);

                break;

            default:
                throw new System.Exception("Unimplemented 'AFTER_IMAGE' type requested! Culprit : " + after_img_type);
        }

    }

    /// <summary>
    /// Spawns one lingering particle whose look and motion depend on linger_particle_type 0 to 10.
    /// The spawn point is jittered by up to ±deviation on each axis with z forced to 0: position
    /// (5,5) and deviation (1,2) give x 4 to 6 and y 3 to 7. Types 2, 3, 6, 7, 8 and 10 move the
    /// particle back to the exact position and use deviation as the motion vector instead. An
    /// unknown type throws after the particle is already spawned.
    /// </summary>
    private void _CreateLingeringParticles(Vector3 position, int linger_particle_type, Vector2 deviation, DIRECTION dir, string color_string) {

        Vector3 normal_pos = new Vector3(position.x - deviation.x + 2*deviation.x*UnityEngine.Random.value, position.y - deviation.y + 2 * deviation.y * UnityEngine.Random.value, 0f);

        CustomParticleLogic lingering_particle = custom_particle_prefab.Spawn(normal_pos);
  
        switch (linger_particle_type) {
            // Type 0: graphic 9 drifting along Vector3.up for 0.5 s, with a color flash only when
            // the color is not plain white.
            case 0:

                if (color_string == null) {
                    color_string = "ffffff";
                }

                Color color = GL.C_HexToColor(color_string);

                float duration = 0.5f;
                Vector3 scale = 0.75f * Vector3.one;

                lingering_particle.SetGraphic_Static(9, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);
                lingering_particle.SetMotion_CustomTweens(Vector3.up, duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);

                if (color != Color.white) {
                    PT2.juicer.J_BCFlashAdvanced(lingering_particle.sprite, false, color, Color.white, duration, 4);
                }

                break;

            // Type 1: a shorter 0.25 s streak of graphic 9 with a motion of ±3 on x toward dir;
            // any dir other than RIGHT goes left. It has no flash.
            case 1:

                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 0.25f;
                scale = (0.75f + 0.25f * UnityEngine.Random.value) * Vector3.one;

                lingering_particle.SetGraphic_Static(9, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);

                lingering_particle.SetMotion_CustomTweens( dir == DIRECTION.RIGHT ? new Vector3(3f, 0f, 0f) : new Vector3(-3f, 0f, 0f), duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);
                break;

            // Types 2 and 3 share the motion along deviation; only type 2 adds the color flash.
            case 2:
            case 3:

                lingering_particle._transform.position = position;
                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 0.5f;
                scale = 0.75f * Vector3.one;

                lingering_particle.SetGraphic_Static(9, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);
                lingering_particle.SetMotion_CustomTweens(deviation, duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);

                if (linger_particle_type == 2) {
                    PT2.juicer.J_BCFlashAdvanced(lingering_particle.sprite, false, color, Color.white, duration, 4);
                }

                break;

            // Type 4: a long-lived mote lasting 2.5 to 3 s at scale 0.75 to 1.25, drifting in a
            // random direction with a random last vector. Its color is lerped from Color.clear to
            // the given color with fraction 0.
            case 4:

                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 2.5f + 0.5f*UnityEngine.Random.value;
                scale = (0.75f + 0.5f * UnityEngine.Random.value) * Vector3.one;

                lingering_particle.SetGraphic_Static(9, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);

                lingering_particle.SetMotion_CustomTweens(GL.M_GetRandomVec3(0.5f + 0.25f * UnityEngine.Random.value), duration, 0.5f, 0f, scale, scale, 0f, GL.M_GetRandomVec3(0.5f + 0.25f * UnityEngine.Random.value));
                lingering_particle.SetColorLerp(Color.clear, color, 0f);

                break;

            // Type 5: like type 4, but the motion vector is 4 units straight down.
            case 5:

                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 2.5f + 0.5f*UnityEngine.Random.value;
                scale = (0.75f + 0.5f * UnityEngine.Random.value) * Vector3.one;

                lingering_particle.SetGraphic_Static(9, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);

                lingering_particle.SetMotion_CustomTweens(4f*Vector3.down, duration, 0.5f, 0f, scale, scale, 0f, GL.M_GetRandomVec3(0.5f + 0.25f * UnityEngine.Random.value));
                lingering_particle.SetColorLerp(Color.clear, color, 0f);

                break;

            // Type 6: graphic 40 moving along deviation and flashing between the given color and a
            // fixed second color string.
            case 6:

                lingering_particle._transform.position = position;
                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 0.5f;
                scale = 0.75f * Vector3.one;

                lingering_particle.SetGraphic_Static(40, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);
                lingering_particle.SetMotion_CustomTweens(deviation, duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);

                PT2.juicer.J_BCFlashAdvanced(lingering_particle.sprite, false, color, GL.C_HexToColor("00ff00"), duration, 4);

                break;

            // Type 7: graphic 40 at scale 0.85, turned 45 degrees and flashing with white.
            case 7:

                lingering_particle._transform.position = position;
                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 0.5f;
                scale = 0.85f * Vector3.one;


                lingering_particle.SetGraphic_Static(40, color, scale, 45f);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);
                lingering_particle.SetMotion_CustomTweens(deviation, duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);

                PT2.juicer.J_BCFlashAdvanced(lingering_particle.sprite, false, color, Color.white, duration, 4);

                break;

            // Type 8: graphic 9 on the background tiles layer at order -100, with 1 as the flash's
            // final argument instead of 4.
            case 8:

                lingering_particle._transform.position = position;
                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 0.5f;
                scale = 0.75f * Vector3.one;

                lingering_particle.SetGraphic_Static(9, color, scale, 0f);
                lingering_particle.SetRenderProperties(GL.sort_layer_bg_tiles, -100);
                lingering_particle.SetMotion_CustomTweens(deviation, duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);
                PT2.juicer.J_BCFlashAdvanced(lingering_particle.sprite, false, color, Color.white, duration, 1);

                break;
            // Type 9: graphic 45 moving with (0, -8, 0) for 4.5 to 5 s and spinning -360 to 360.
            // It grows from zero x and y scale to the full scale and passes 5 as the last
            // argument.
            case 9:

                if (color_string == null) {
                    color_string = "ffffff";
                }

                color = GL.C_HexToColor(color_string);

                duration = 4.5f + 0.5f*UnityEngine.Random.value;
                scale = (0.75f + 0.5f * UnityEngine.Random.value) * Vector3.one;

                lingering_particle.SetGraphic_Static(45, color, scale, 360f * UnityEngine.Random.value);
                lingering_particle.SetRenderProperties(GL.sort_layer_fg_effects, 10);

                lingering_particle.SetMotion_CustomTweens(new Vector3(0f, -8f, 0f), duration, 0.5f, -360f + 720f*UnityEngine.Random.value, new Vector3(0f, 0f, 1f), scale, 0f, GL.M_GetRandomVec3(0.5f + 0.25f * UnityEngine.Random.value), 5);
                

                break;

            // Type 10 ignores color_string and is always red; like type 8 it sits on the
            // background tiles layer at order -100.
            case 10:

                lingering_particle._transform.position = position;

                color = Color.red;

                duration = 0.5f;
                scale = 0.75f * Vector3.one;

                lingering_particle.SetGraphic_Static(45, color, scale, UnityEngine.Random.value);
                lingering_particle.SetRenderProperties(GL.sort_layer_bg_tiles, -100);
                lingering_particle.SetMotion_CustomTweens(deviation, duration, 0.2f, 0f, scale, scale, 0f, Vector3.zero);
                PT2.juicer.J_BCFlashAdvanced(lingering_particle.sprite, false, color, Color.white, duration, 1);

                break;

            default:
                throw new System.Exception("Unrecognized 'LINGERING_PARTILE' type: " + linger_particle_type);
        }
    }

    /// <summary>
    /// Sets up one of several cloud variants by type, then spawns num_particles puffs with those
    /// settings. Each puff's velocity is 5 times a direction, clamped to end_size, so end_size is
    /// the top speed: type 1 puffs move at most 2 and type 9 at most 10. Types 1, 2, 4, 5 and 6 use
    /// random directions, while the rest fan evenly from starting_angle. Type 3, and any value not
    /// listed, throws.
    /// </summary>
    private void _Pho1_DustCloudHelper(bool use_pho2_graphics, Vector3 location, int type, Vector2 deviation, string string_color= null, DIRECTION dir = DIRECTION.UP) {

        // A null color becomes this default hex string. Type 10 reads the string as a number
        // instead, so it needs numeric text from the caller.
        if (string_color == null) {
            string_color = "d4af86";
        }

        // Here deviation becomes the puff scale, with z fixed at 1; it is not spawn jitter.
        Vector3 dev = new Vector3(deviation.x, deviation.y, 1f); ;

        int num_particles;
        float min_duration, add_duration, end_size;

        bool use_random_velocities;

        // Default random start angle, kept by types that do not set their own, so their puffs fan
        // out evenly from a random offset.
        float starting_angle = UnityEngine.Random.value * 360f;

        int sort_order_start_num = 1;

        float max_travel_distance = 1f;

        Color end_color = Color.white;

        float lerp_fraction = 0.5f;

        Vector2 velocity;

        int move_pattern = 0;

        switch (type) {

            //arrow, from eagle eye
            case -2:

                // dir maps to a fixed angle: UP 90, LEFT 180, RIGHT 0, DOWN 270, LEFT_N_RIGHT
                // random. Any other dir sets end_size to 0, which clamps the velocity to zero so
                // the puff does not travel.
                num_particles = 1;
                min_duration = 0.75f;
                add_duration = 0.5f;
                end_size = 1f;
                use_random_velocities = false;

                if (dir==DIRECTION.UP) {
                    starting_angle = 90f;
                } else if (dir == DIRECTION.LEFT) {
                    starting_angle = 180f;
                } else if (dir == DIRECTION.RIGHT) {
                    starting_angle = 0f;
                } else if (dir == DIRECTION.DOWN) {
                    starting_angle = 270f;
                } else if (dir == DIRECTION.LEFT_N_RIGHT) {
                    starting_angle = 360f*UnityEngine.Random.value;
                } else {
                    end_size = 0f;
                }

                break;

            //arrow, from eagle eye, type 2
            case -1:

                // Same as type -2, except add_duration is 1.5 instead of 0.5.
                num_particles = 1;
                min_duration = 0.75f;
                add_duration = 1.5f;
                end_size = 1f;
                use_random_velocities = false;

                if (dir == DIRECTION.UP) {
                    starting_angle = 90f;
                } else if (dir == DIRECTION.LEFT) {
                    starting_angle = 180f;
                } else if (dir == DIRECTION.RIGHT) {
                    starting_angle = 0f;
                } else if (dir == DIRECTION.DOWN) {
                    starting_angle = 270f;
                } else if (dir == DIRECTION.LEFT_N_RIGHT) {
                    starting_angle = 360f * UnityEngine.Random.value;
                } else {
                    end_size = 0f;
                }

                break;

            case 0:
                // Three puffs spaced 120 degrees apart from the random start angle, with a top
                // speed of 1.
                num_particles = 3;
                min_duration = 1f + 0.5f*UnityEngine.Random.value;
                add_duration = 0.75f;
                end_size = 1f;
                use_random_velocities = false;
                break;

            case 1:
                // Types 1, 2, 4, 5 and 6 scatter puffs in random directions through
                // GL.M_GetRandomVec2 before clamping.
                num_particles = UnityEngine.Random.value > 0.5f ? 3 : 4;
                min_duration = 1f + 0.5f * UnityEngine.Random.value;
                add_duration = 0.75f;
                end_size = 2f;
                use_random_velocities = true;
                break;

            case 2:
                num_particles = UnityEngine.Random.value > 0.5f ? 6 : 5;
                min_duration = 1f + 0.5f*UnityEngine.Random.value;
                add_duration = 0.75f;
                end_size = 2.5f;
                use_random_velocities = true;
                break;

            case 4:
                // Type 4 starts sorting at 30, so its 8 puffs take orders 31 to 38, and it lerps
                // with fraction 1. max_travel_distance is only used as an argument to
                // SetGraphic_Animated, on the P1_CLOUD path.
                sort_order_start_num = 30;
                max_travel_distance = 2.5f;
                num_particles = 8;
                min_duration = 0.35f;
                add_duration = 0.05f;
                end_size = 1.125f;
                use_random_velocities = true;
                lerp_fraction = 1f;
                break;

            case 5:
                num_particles = UnityEngine.Random.value > 0.5f ? 7 : 8;
                min_duration = 1.5f + 0.5f * UnityEngine.Random.value;
                add_duration = 0.5f;
                end_size = 2f;
                use_random_velocities = true;
                // Types 5 and 6 switch to move pattern 1, which is passed through to
                // SetMotion_CustomTweens.
                ++move_pattern;
                break;

            case 6:
                num_particles = 4;
                min_duration = 1f + 0.5f*UnityEngine.Random.value;
                add_duration = 0.5f;
                end_size = 0.75f;
                use_random_velocities = true;
                ++move_pattern;
                break;

            //magic cloud on stun
            case 7:
                // Type 7 lerps toward a fixed end color string with fraction 0 and aims its single
                // puff upward, between 75 and 105 degrees.
                num_particles = 1;
                min_duration = 1.5f;
                add_duration = 1.5f;
                max_travel_distance = 0.5f;
                end_size = 3f;
                use_random_velocities = false;
                starting_angle = 75f + 30f * UnityEngine.Random.value;
                end_color = GL.C_HexToColor("1b1464");
                lerp_fraction = 0.0f;
                break;


            //collide trail cloud
            case 8:
                // Type 8: a single upward puff, 75 to 105 degrees, with a top speed of 0.5.
                max_travel_distance = 3f;
                num_particles = 1;
                min_duration = 1.0f;
                add_duration = 1.5f;
                end_size = 0.5f;
                use_random_velocities = false;
                starting_angle = 75f + 30f * UnityEngine.Random.value;
                break;

            //quake cloud
            case 9:
                max_travel_distance = 3f;
                num_particles = 1;
                // Type 9 lasts far longer than the others: a 10.75 s base before the 0.85 to 1.15
                // factor, with top speed 10.
                min_duration = 10.75f;
                add_duration = 1.5f;
                end_size = 10f;
                use_random_velocities = false;
                starting_angle = 75f + 30f * UnityEngine.Random.value;
                break;

            //just rainbow cloud
            case 10:
                // For type 10 the color argument carries the start angle as text, parsed with
                // float.Parse, and the color then becomes the white hex string. A non-numeric
                // string makes float.Parse throw a FormatException.
                num_particles = 1;
                min_duration = 1f;
                add_duration = 1.5f;
                end_size = 5.0f;
                use_random_velocities = false;
                starting_angle = float.Parse(string_color);
                string_color = "ffffff";
                break;

            default:
                throw new System.Exception("Unknown P1_CLOUD particle effect requested! Type #" + type);
        }

        for (int i = 0; i < num_particles; ++i) {

            // Pre-increment, so the first puff sorts one above sort_order_start_num: 2 by default
            // and 31 for type 4.
            ++sort_order_start_num;
            //spawn location.
            CustomParticleLogic gen_part = custom_particle_prefab.Spawn(location);

            if (use_random_velocities) {
                // ClampMagnitude keeps the direction and caps the length at end_size, so a 5-unit
                // vector with end_size 2 becomes length 2, and end_size 0 gives zero.
                velocity = Vector2.ClampMagnitude(5f * GL.M_GetRandomVec2(1f),end_size);
            } else {
                // Evenly spaced fan: with 1 puff this is just starting_angle, and with 3 it is
                // starting_angle, +120 and +240.
                velocity = Vector2.ClampMagnitude(5f * GL.M_AngleToVector2((i * (360f / (float)num_particles)) + starting_angle),end_size);
            }

            if (use_pho2_graphics) {

                // CLOUD path: static puffs 10 to 12 scaled from deviation, growing from a tenth of
                // that size to the full size. They spin 180 degrees, with the sign set by whether
                // dir is LEFT.
                Vector3 c_start_scale = 0.5f * dev;

                gen_part.SetGraphic_Static(10 + UnityEngine.Random.Range(0, 3), Color.white, c_start_scale, 360f * UnityEngine.Random.value);
                gen_part.SetRenderProperties(GL.sort_layer_fg_effects, sort_order_start_num, true);

                float rotation = dir == DIRECTION.LEFT ? -180f : 180f;

                gen_part.SetMotion_CustomTweens(velocity, min_duration * (0.85f + 0.3f * UnityEngine.Random.value), add_duration, rotation, 0.1f * c_start_scale, c_start_scale, 0f, (0.5f + 0.5f * UnityEngine.Random.value) * Vector3.up, move_pattern);
            } else {

                // P1_CLOUD path: animated graphic 8 at the deviation scale, turned to a random
                // multiple of 90 degrees, with the same start and end scale.
                gen_part.SetGraphic_Animated(8, Color.white, dev, max_travel_distance, UnityEngine.Random.Range(0, 4) * 90f); ;
                gen_part.SetRenderProperties(GL.sort_layer_fg_effects, sort_order_start_num, true);

                gen_part.SetMotion_CustomTweens(velocity, min_duration * (0.85f + 0.3f * UnityEngine.Random.value), add_duration, 0f, dev, dev, 0.1f * UnityEngine.Random.value, (0.5f + 0.5f * UnityEngine.Random.value) * Vector3.up, move_pattern);
            }

            // Every puff lerps from string_color (after any replacement above) toward end_color,
            // which stays white unless type 7 set it.
            gen_part.SetColorLerp(GL.C_HexToColor(string_color), end_color, lerp_fraction);

        }


    }

    /// <summary>
    /// Colored bits: num_particles of them, jittered by deviation and launched upward with x -8 to
    /// 8 and y 3 to 18. The normal size range is 0.5 to 1.5, and pieces larger than 1 switch to
    /// physics profile 7. The extra-small range is 0.5 to 0.75 with profile 0 only. color_string
    /// goes to C_HexToColor with no null fallback here.
    /// </summary>
    private void _ColorBits(int sprite_index, int num_particles, Vector3 location, Vector2 deviation, string color_string, bool x_small) {

        Color color = GL.C_HexToColor(color_string);

        CustomParticleLogic gen_part;

        for (int i = 0; i < num_particles; ++i) {
            gen_part = custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(location, deviation));

            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);

            float sprite_scale;
            int physics_index;

            if (x_small) {
                sprite_scale = 0.5f + 0.25f * UnityEngine.Random.value;
                physics_index = 0;
            } else {
                sprite_scale = 0.5f + 1f * UnityEngine.Random.value;
                physics_index = sprite_scale > 1f ? 7 : 0; //larger colored sheets will be thicker
            }

            gen_part.SetGraphic_Static(sprite_index, color, sprite_scale*Vector3.one, 360f * UnityEngine.Random.value);

            gen_part.SetMotion_Box2DPhysics(physics_index, pm2d_wood_splinter, new Vector2(-8f + 16f * UnityEngine.Random.value, 3f + 15f * UnityEngine.Random.value), 2f + 0.5f * UnityEngine.Random.value, 1f, 4f, -45f + 90f * UnityEngine.Random.value, false);

        }

    }

    /// <summary>
    /// Public cone-shaped spray. The angle and magnitude are shifted down by half their spread, so
    /// the random samples center on the requested values: direction 90 with funnel 60 gives 60 to
    /// 120 degrees, and magnitude 10 with variance 4 gives 8 to 12. Unlike _ColorBits, pieces
    /// larger than 1 use physics profile 1, and every piece spawns at the same point with no
    /// jitter.
    /// </summary>
    public void NEWTYPE_BitsConicalBlast(int graphic_id, float direction_angle, float funnel_width, int num_particles, Vector3 from_location, string color_string, float ejection_magnitude, float ejection_variance = 0f, bool x_small = true) {

        Color color = GL.C_HexToColor(color_string);

        direction_angle -= funnel_width / 2f;

        ejection_magnitude -= ejection_variance / 2f;

        for (int i = 0; i<num_particles; ++i) {

            CustomParticleLogic gen_part = custom_particle_prefab.Spawn(from_location);

            gen_part.SetRenderProperties(GL.sort_layer_fg_effects, 1);

            float sprite_scale;
            int physics_index;

            if (x_small) {
                sprite_scale = 0.5f + 0.25f * UnityEngine.Random.value;
                physics_index = 0;
            } else {
                sprite_scale = 0.5f + 1f * UnityEngine.Random.value;
                physics_index = sprite_scale > 1f ? 1 : 0; //larger colored sheets will be thicker
            }

            gen_part.SetGraphic_Static(graphic_id, color, sprite_scale * Vector3.one, 360f * UnityEngine.Random.value);

            gen_part.SetMotion_Box2DPhysics(physics_index, pm2d_wood_splinter, (ejection_magnitude + ejection_variance * UnityEngine.Random.value) * GL.M_AngleToVector2((direction_angle + funnel_width * UnityEngine.Random.value)), 1f + 0.5f * UnityEngine.Random.value, 1f, 4f, -45f + 90f * UnityEngine.Random.value, false);

        }


    }



    /// <summary>
    /// Clears every emitter slot and restarts the ring at slot 0, so the next
    /// CreateNewParticleEmitter call writes slot 0.
    /// </summary>
    public void ClearAllEmitters() {

        for (int i = 0; i < particle_emitters.Length; ++i) {
            particle_emitters[i].Clear();
        }

        _particle_emitter_index = 0;

    }

    /// <summary>
    /// Configures the emitter at the current ring slot, then advances the index and wraps it at the
    /// array length. Nothing checks whether the slot is already in use, so with 5 slots the sixth
    /// call reinitializes the first emitter.
    /// </summary>
    public void CreateNewParticleEmitter(ParticleEmitterLogic.EMISSION_TYPE emission_type, string particle_emitter_name, string color, string target, float x_position, float y_position, float width, float height, float particles_per_sec, float particles_per_tile_per_sec, int start_num_of_particles, bool start_paused) {

        particle_emitters[_particle_emitter_index].Initialize(emission_type, particle_emitter_name, target, color, x_position, y_position, width, height, particles_per_sec, particles_per_tile_per_sec, start_num_of_particles, start_paused);

        ++_particle_emitter_index;

        if (_particle_emitter_index >= particle_emitters.Length) {
            _particle_emitter_index = 0;
        }

    }

    /// <summary>
    /// Sends cmd to every emitter whose emitter_name matches exactly, so several emitters with the
    /// same name all receive it, and a name with no match does nothing.
    /// </summary>
    public void SendParticleEmitterNewCmd(string particle_emitter_name, string cmd) {

        for (int i=0; i<particle_emitters.Length; ++i) {
            if (particle_emitters[i].emitter_name == particle_emitter_name) {
                particle_emitters[i].ProcessCommand(cmd);
            }
        }
    }
    
}
