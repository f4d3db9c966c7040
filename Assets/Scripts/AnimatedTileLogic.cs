/*
 * Sets up a sprite tile object and can animate it on each physics step. Set must come first. It
 * applies the sorting, colour, transform, graphic and material, clears every effect flag and
 * disables the component, so FixedUpdate stops running. ApplyAdditionalEffects then parses a
 * comma-separated effect string, sets one flag along with the shared timer, range and time-scale
 * fields, and re-enables the component so FixedUpdate can drive colour, rotation or vertical
 * position. SpriteEvent maps integer event ids to particles, sounds, tweens and projectiles, and
 * two private helpers spawn the beams.
 */
using System;
using System.Globalization;
using UnityEngine;

public class AnimatedTileLogic : MonoBehaviour
{
  public SpriteRenderer sprite;
  public Animator anim;
  /// <summary>
  /// Filled in Awake and read by every other method, so those methods rely on Awake having run
  /// first.
  /// </summary>
  public Transform _transform;

  private bool _USE_FLOAT_EFFECT;
  private bool _USE_ROTATE_EFFECT;
  private bool _USE_COLOR_SINE_TWEEN;
  private bool _USE_ROTATE_SINE_EFFECT;

  /// <summary>
  /// Has two uses. For the sine effects it is a phase kept in the range 0 to 2, where 2 is one full
  /// wave. For "rotate" it holds the degrees added on each FixedUpdate.
  /// </summary>
  private float _effect_timer;
  /// <summary>
  /// Phase units per second, set to 2 divided by the period in seconds, so the phase covers 0 to 2
  /// once per period.
  /// </summary>
  private float _time_scale;

  private Color _color1;
  private Color _color2;

  /// <summary>
  /// For "rotate_sine" these are z angles in degrees. For "float" they are absolute world Y values,
  /// worked out when the effect is applied.
  /// </summary>
  private float _low_distance;
  private float _high_distance;


  void Awake ()
  {
    _transform = transform;
  }


  /// <summary>
  /// Both the anim id and the loot id are -1, so Set falls through to the static branch and shows
  /// p1_tiles[0]. Passing false for use_all_bright selects the adaptive material.
  /// </summary>
  public void Reset()
  {
    Set(-1, 0, -1, "bg_tiles", 10, Color.white, 1f, 0f, 1f, 1f, false, 1f);
  }


  public void Set(int graphic_anim_id, int graphic_sprite_id, int graphic_loot_id, string sort_layer, int order, Color new_sprite_color, float sprite_alpha = 1f, float angle = 0f, float scale_x = 1f, float scale_y = 1f, bool use_all_bright = true, float anim_speed = 1f)
  {
    // Once the tile is detached from its parent, the scale set below acts directly at world level.
    _transform.parent = null;

    // Apply the sorting layer and order
    sprite.sortingLayerName = sort_layer;
    sprite.sortingOrder = order;

    // Apply the color
    if (new_sprite_color != sprite.color)
    {
      sprite.color = new_sprite_color;
    }

    // This runs after the colour step, so sprite_alpha always overrides the alpha carried by
    // new_sprite_color.
    if (sprite_alpha != sprite.color.a)
    {
      sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sprite_alpha);
    }

    // Apply the rotation & scale to the actual whole transform, not just the inspector values
    _transform.eulerAngles = new Vector3(0f, 0f, angle);
    _transform.localScale = new Vector3(scale_x, scale_y, 1f);

    // Apply the appropriate graphic!
    if (graphic_anim_id != -1)
    {
      anim.enabled = true;
      anim.SetInteger(GL.anim, graphic_anim_id);
    }
    else if (graphic_loot_id != -1)
    {
      anim.enabled = false;
      sprite.sprite = PT2.sprite_lib.all_item_sprites[graphic_loot_id];
    }
    else
    {
      anim.enabled = false;
      sprite.sprite = PT2.sprite_lib.p1_tiles[graphic_sprite_id];
    }

    // Apply the material
    sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

    // Apply the animation speed
    anim.speed = anim_speed;

    // Reset sprite to get effect
    sprite.enabled = false;
    sprite.enabled = true;

    // Pause optional animation features
    _USE_COLOR_SINE_TWEEN  = false;
    _USE_ROTATE_EFFECT     = false;
    _USE_FLOAT_EFFECT      = false;
    _USE_ROTATE_SINE_EFFECT= false;
    // With the component disabled, FixedUpdate does nothing until ApplyAdditionalEffects sets
    // enabled back to true.
    enabled = false;
  }



  /// <summary>
  /// The expected form is name,a,b,periodSecs with an optional phase offset, except "rotate", which
  /// is name,degreesPerStep. Too few fields makes the index read fail, and an unknown name throws.
  /// Flags are never cleared here, so a second call adds another flag, but FixedUpdate runs only
  /// the first flag that is set in its else-if chain.
  /// </summary>
  public void ApplyAdditionalEffects(string new_effects)
  {
    enabled = true;
    string[] effect_params = new_effects.Split(',');

    if (effect_params[0] == "alpha_sine")
    {
      _USE_COLOR_SINE_TWEEN = true;
      // Takes RGB from the sprite's colour at call time, so only alpha oscillates. This is why Set
      // has to run first.
      _color1 = new Color(sprite.color.r, sprite.color.g, sprite.color.b, float.Parse(effect_params[1], CultureInfo.InvariantCulture));
      _color2 = new Color(sprite.color.r, sprite.color.g, sprite.color.b, float.Parse(effect_params[2], CultureInfo.InvariantCulture));

      float secs_per_full_period = float.Parse(effect_params[3], CultureInfo.InvariantCulture);
      // Example: a period of 4 seconds gives a time scale of 0.5, so the phase goes from 0 to 2 in
      // 4 seconds.
      _time_scale = 2f / secs_per_full_period;

      if (effect_params.Length > 4)
      {
        // The offset is in phase units. An offset of 1 starts the wave at sin(π) = 0, which is the
        // midpoint between the two values.
        _effect_timer = float.Parse(effect_params[4], CultureInfo.InvariantCulture);
      }
      else
      {
        _effect_timer = 0f;
      }
    }


    // Add a SineWave color tween to the sprite, optional timer-offset in the 5th parameter
    else if (effect_params[0] == "color_sine")
    {
      _USE_COLOR_SINE_TWEEN = true;
      _effect_timer = 0f;
      _color1 = PT2.GIS_ParseColor(effect_params[1]);
      _color2 = PT2.GIS_ParseColor(effect_params[2]);

      float secs_per_full_period = float.Parse(effect_params[3], CultureInfo.InvariantCulture);
      _time_scale = 2f / secs_per_full_period;

      if (effect_params.Length > 4)
      {
        _effect_timer = float.Parse(effect_params[4], CultureInfo.InvariantCulture);
      }
    }
    // Add a constant rotation effect based on a time value
    else if (effect_params[0] == "rotate")
    {
      _USE_ROTATE_EFFECT = true;
      // The value is added as degrees on every fixed step and is not scaled by time, so the speed
      // in degrees per second depends on the fixed timestep.
      _effect_timer = float.Parse(effect_params[1], CultureInfo.InvariantCulture);
    }
    // Add a sine-wave rotation effect based on a time value
    else if (effect_params[0] == "rotate_sine")
    {
      _USE_ROTATE_SINE_EFFECT = true;
      _low_distance = float.Parse(effect_params[1], CultureInfo.InvariantCulture);
      _high_distance = float.Parse(effect_params[2], CultureInfo.InvariantCulture);
      float secs_per_full_period = float.Parse(effect_params[3], CultureInfo.InvariantCulture);
      _time_scale = 2f / secs_per_full_period;

      if (effect_params.Length > 4)
      {
        _effect_timer = float.Parse(effect_params[4], CultureInfo.InvariantCulture);
      }
      else
      {
        _effect_timer = 0f;
      }
    }
    // Add a sine-wave floating effect based on a time value
    else if (effect_params[0] == "float")
    {
      _USE_FLOAT_EFFECT = true;
      // The offsets are added to the current Y, so the range stays anchored to wherever the tile
      // was when the effect started.
      _low_distance = _transform.position.y + float.Parse(effect_params[1], CultureInfo.InvariantCulture);
      _high_distance = _transform.position.y + float.Parse(effect_params[2], CultureInfo.InvariantCulture);
      float secs_per_full_period = float.Parse(effect_params[3], CultureInfo.InvariantCulture);
      _time_scale = 2f / secs_per_full_period;

      if (effect_params.Length > 4)
      {
        _effect_timer = float.Parse(effect_params[4], CultureInfo.InvariantCulture);
      }
      else
      {
        _effect_timer = 0f;
      }
    }
    else
    {
      throw new Exception("Unrecognized 'effect' requested of AnimatedTileLogic! Culprit: "+ effect_params[0]);
    }
  }

  void FixedUpdate ()
  {
    // Sine wave color change self timer
    if (_USE_COLOR_SINE_TWEEN)
    {
      // Inside FixedUpdate, Time.deltaTime returns the fixed timestep. Subtracting 2 instead of
      // resetting to 0 keeps any overshoot, so the wave does not stutter.
      _effect_timer += _time_scale * Time.deltaTime;
      if (_effect_timer > 2f)
      {
        _effect_timer -= 2f;
      }
      // Example: at phase 0.5, sin(0.5π) = 1 gives lerp_t = 1, which is fully _color2. At phase
      // 1.5, sin = -1 gives lerp_t = 0, which is fully _color1.
      float raw_sin3 = Mathf.Sin(_effect_timer * Mathf.PI);
      float lerp_t = 0.5f * (raw_sin3 + 1f);
      sprite.color = Color.Lerp(_color1, _color2, lerp_t);
    }
    // Rotate self
    else if (_USE_ROTATE_EFFECT)
    {
      // This reads the current local z angle and adds the step to it, so the rotation keeps
      // accumulating for as long as the flag stays set.
      _transform.localEulerAngles = new Vector3(0f, 0f, _transform.localEulerAngles.z + _effect_timer);
    }
    // Sine-wave rotate self
    else if (_USE_ROTATE_SINE_EFFECT)
    {
      _effect_timer += _time_scale * Time.deltaTime;
      if (_effect_timer > 2f)
      {
        _effect_timer -= 2f;
      }
      float raw_sin3 = Mathf.Sin(_effect_timer * Mathf.PI);
      float lerp_t = 0.5f * (raw_sin3 + 1f);
      // Overwrites the z angle each step, so any rotation Set applied is replaced by a value
      // between the low and high angles.
      _transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(_low_distance, _high_distance, lerp_t) );
    }
    // Floating self
    else if (_USE_FLOAT_EFFECT)
    {
      _effect_timer += _time_scale * Time.deltaTime;
      if (_effect_timer > 2f)
      {
        _effect_timer -= 2f;
      }
      float raw_sin3 = Mathf.Sin(_effect_timer * Mathf.PI);
      float lerp_t = 0.5f * (raw_sin3 + 1f);
      // X is re-read every step so horizontal movement is kept, but z is forced to 0 on each step.
      _transform.position = Vector3.Lerp(new Vector3(_transform.position.x, _low_distance, 0f), new Vector3(_transform.position.x, _high_distance, 0f), lerp_t);
    }
  }


  /// <summary>
  /// Any id without a matching case does nothing.
  /// </summary>
  public void SpriteEvent (int event_id)
  {
    switch (event_id)
    {
      // Chest - shimmer
      case 0:
        // The particle spawns within ±0.5 of the tile on X and up to 1.5 above it on Y, with a
        // random sideways drift between -0.3 and 0.3.
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.5f + 1f * UnityEngine.Random.value, _transform.position.y + 1.5f * UnityEngine.Random.value, 0f), 2, new Vector2(-0.3f + 0.6f * UnityEngine.Random.value, 1f), DIRECTION.UP, "fbd815", false);
        break;
      // Chest - gem-turning sound
      case 1:
      PT2.sound_g.PlayGlobalUncommonSfx("p1_slotting_gem");
        break;
      // Woodland Prison Door (Stellanite) Opening Sound
      case 2:
      PT2.sound_g.PlayGlobalUncommonSfx("p1_anuri_gate_opening");
        break;

      // Portal to Mister Sunshine - Harmonic Laser Code - Frequency "N"
      case 11:
        PT2.item_gen.EmitMusicalNote(_transform.position, 'N');
        PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.35f, 0.05f, 1, 1, true, LeanTweenType.linear);
        break;
      // "D",
      case 12:
        PT2.item_gen.EmitMusicalNote(_transform.position, 'D');
        PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.35f, 0.05f, 1, 1, true, LeanTweenType.linear);
        break;
      // "L",
      case 13:
        PT2.item_gen.EmitMusicalNote(_transform.position, 'L');
        PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.35f, 0.05f, 1, 1, true, LeanTweenType.linear);
        break;
      // "U"
      case 14:
        PT2.item_gen.EmitMusicalNote(_transform.position, 'U');
        PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.35f, 0.05f, 1, 1, true, LeanTweenType.linear);
        break;
      // "R"
      case 15:
        PT2.item_gen.EmitMusicalNote(_transform.position, 'R');
        PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.35f, 0.05f, 1, 1, true, LeanTweenType.linear);
        break;

      // For the toggled object instruction 777
      case 777:
        PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, GL.flipped_x, 1f, 0.1f, 5);
        break;


      // Fire one or two stell beams at gale, plus a kobold beam
      case 8343:
        _FireStellBeam();
        // Random.value above 0.35 gives a 65% chance of a second beam.
        if (UnityEngine.Random.value > 0.35f)
        {
          // The delayed beam runs _FireStellBeam's door check again when it fires, 0.25 seconds
          // later.
          LeanTween.delayedCall(0.25f, _FireStellBeam);
        }
        _FireKoboldBeam(true);
        break;

      // Ket unleashing his fist
      case 83432:
        _FireKoboldBeam(false);
        break;

      // For instruction 570 when a starfish bounces off one of the platforms in 3-4
      case 570:
        PT2.sound_g.PlayUncommonSfx("cymbal", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        break;

      // For 'illegal birb' easter egg
      case 1539: PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[2], Vector3.zero);
        break;
      // For 'illegal birb' easter egg
      case 1540: PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[3], Vector3.zero);
        break;
    }
  }

  private void _FireKoboldBeam(bool go_straight)
  {
    Vector3 pos;
    float angle;
    Vector2 vel_vect;
    if (go_straight)
    {
      // The straight shot fires only if the save file holds the "hort_fire_ok" entry.
      if (!PT2.save_file.OC_Exists("hort_fire_ok"))
      {
        return;
      }
      // Spawns 20 to 25 units to the left of gale_interacter at a height of 107 to 112, and
      // travels at angle 0 with speed 15.
      pos = new Vector3(PT2.gale_interacter.transform.position.x-20f - 5f * UnityEngine.Random.value, 107f + 5f * UnityEngine.Random.value, 0f);
      angle = 0f;
      vel_vect = GL.C_GetVector2FromAngle(angle, 15f);
    }
    else
    {
      // The angled shot is skipped when the tile is more than 30 units from gale_script's
      // transform.
      if (Vector2.Distance(_transform.position, PT2.gale_script.GetTransform().position) > 30)
      {
        return;
      }
      // The shot starts 10/16 of a unit to the right of the tile, and the two bursts appear a
      // further unit to the right.
      pos = new Vector3(_transform.position.x + (10f / 16f), _transform.position.y, 0f);
      angle = 340;
      vel_vect = GL.C_GetVector2FromAngle(angle, 25f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, pos + new Vector3(1f, 0, 0), 0, Vector2.zero, DIRECTION.NONE, GL.red_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, pos + new Vector3(1f, 0, 0), 1, Vector2.zero, DIRECTION.NONE, GL.white_color);
    }
    // Both branches share this projectile setup. Only the position, angle and speed differ.
    ProjectileLogic shot = PT2.item_gen.SummonProjectile(pos);
    shot.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_BULLET_END);
    shot.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, vel_vect, angle, angle, 0f, true, 0f, 0f);
    PT2.sound_g.PlayUncommonSfx("p1_kobold_shoot", pos, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));
  }

  private void _FireStellBeam()
  {
    // The beam fires only when LevelBuildLogic.door_end_id is 600. Otherwise there is no wobble,
    // particle, shot or sound.
    if (LevelBuildLogic.door_end_id != 600)
    {
      return;
    }

    PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.25f, 0.15f, 2);

    // The beam starts 1.5 units left of the tile and 1.125 units above it.
    Vector3 pos = new Vector3(_transform.position.x - 1.5f, _transform.position.y + 1.125f, 0f);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, pos, 0, Vector2.zero, DIRECTION.NONE, GL.cyan_color);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, pos, 1, Vector2.zero, DIRECTION.NONE, GL.white_color);
    // The angle is random between 125 and 155 degrees, and the shot moves at speed 20.
    float angle = 125 + 30f  *UnityEngine.Random.value;
    ProjectileLogic shot = PT2.item_gen.SummonProjectile(pos);
    Vector2 vel_vect = GL.C_GetVector2FromAngle(angle, 20f);
    shot.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_STELLANITE_BEAM);
    shot.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, vel_vect, angle, angle, 0f, true, 0f, 0f);
    PT2.sound_g.PlayUncommonSfx("stell_beam", pos, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));
  }
}
