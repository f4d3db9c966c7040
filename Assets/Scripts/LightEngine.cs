/*
 * Switches the scene between unlit and diffuse lighting by swapping shaders on shared sprite
 * materials, and owns one directional sun light plus a pool of LightUnitLogic lights handed out on
 * request. _Initialize must run before anything touches the sun or the pool; Awake calls it,
 * SetLighting calls it if needed, and the initialized flag limits it to one run so only one Sun
 * object is created. SetLighting with save_setting stores a baseline that DisableLightingEffects
 * reapplies, and the sun tweens keep their endpoints in fields read by LeanTween callbacks.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class LightEngine : MonoBehaviour
{
	public Material tile_atlas_material;

	public Material adaptive_light_group;

	public Material always_bright_group;

	public Material top_tile_layer;

	public Material palette_swap_adaptive_group;

	public Material palette_swap_always_bright;

	public LightUnitLogic light_prefab;

	private Shader _shader_tile_unlit;

	private Shader _shader_tile_diffuse;

	private Shader _shader_unlit;

	private Shader _shader_diffuse;

	private Shader _shader_palette_unlit;

	private Shader _shader_palette_diffuse;

	private bool initialized;

	private GameObject sun;

	private Light sun_light;

	/// <summary>
	/// The four _saved_ fields hold the last SetLighting call made with save_setting true; until
	/// such a call they are default colors, UNLIT and zero intensity.
	/// </summary>
	private Color _saved_ambient_light_val;

	private Color _saved_light_color;

	private LightEngine.LIGHTING _saved_desired_light;

	private float _saved_sun_intensity;

	/// <summary>
	/// Endpoints for the sun tweens, captured when a tween starts; a second tween started before
	/// the first ends replaces them, so both running callbacks lerp toward the newest target.
	/// </summary>
	private Color _from_sun_color;

	private Color _to_sun_color;

	private float _from_sun_val;

	private float _to_sun_val;

	public enum LIGHTING
	{
		UNLIT,
		DIFFUSE
	}

	private void Awake()
	{
		this._Initialize();
		base.enabled = false;
	}

	private void _Initialize()
	{
		if (this.initialized)
		{
			return;
		}
		this.initialized = true;
		this._shader_tile_unlit = Shader.Find("Sprites/Default");
		this._shader_tile_diffuse = Shader.Find("Sprites/Diffuse");
		this._shader_unlit = Shader.Find("Sprites/Default");
		this._shader_diffuse = Shader.Find("Sprites/Diffuse");
		this._shader_palette_unlit = Shader.Find("DP Shaders/Sprite Palette");
		this._shader_palette_diffuse = Shader.Find("DP Shaders/Sprite Palette Lighting");
		this.sun = new GameObject();
		this.sun.name = "Sun";
		// Only rotation matters for a directional light, so the Sun's position is left at the
		// origin.
		this.sun.transform.Rotate(new Vector3(45f, 0f, 0f));
		this.sun_light = this.sun.AddComponent<Light>();
		this.sun_light.type = LightType.Directional;
		this.sun_light.intensity = 0f;
		this.sun_light.enabled = false;
		this.sun_light.cullingMask = GL.mask_LIT_OBJECT;
		// The pool must exist before RequestBulbLight or RequestSpotLight call Spawn.
		this.light_prefab.CreatePool();
	}

	public Light RequestBulbLight(Color32 light_color, float range = 5f, float intensity = 1.5f)
	{
		// Pooled instances keep the state of their last use, so behaviours and follow targets are
		// cleared before the light is handed out.
		LightUnitLogic light_unit = this.light_prefab.Spawn<LightUnitLogic>();
		light_unit.SetLightBehavior(LightUnitLogic.LIGHT_OBJ_BEHAVIOR.STATIC, 0f, 0f, 0f);
		light_unit.SetColorBehavior(LightUnitLogic.COLOR_BEHAVIOR.STATIC, Color.white, Color.white, 0f, 0f);
		Light light = light_unit.GetComponent<Light>();
		light.type = LightType.Point;
		light.range = range;
		light.intensity = intensity;
		light.color = light_color;
		return light;
	}

	public Light RequestSpotLight(Color32 light_color, float range = 20f, float spot_angle = 40f, float intensity = 2f)
	{
		// Same reset as RequestBulbLight; both setters also clear any follow target the pooled
		// light had.
		LightUnitLogic light_unit = this.light_prefab.Spawn<LightUnitLogic>();
		light_unit.SetLightBehavior(LightUnitLogic.LIGHT_OBJ_BEHAVIOR.STATIC, 0f, 0f, 0f);
		light_unit.SetColorBehavior(LightUnitLogic.COLOR_BEHAVIOR.STATIC, Color.white, Color.white, 0f, 0f);
		Light light = light_unit.GetComponent<Light>();
		light.type = LightType.Spot;
		light.color = light_color;
		light.range = range;
		light.spotAngle = spot_angle;
		light.intensity = intensity;
		return light;
	}

	public void RecycleAllLights()
	{
		this.light_prefab.RecycleAll<LightUnitLogic>();
	}

	public void DisableLightingEffects(bool enabled)
	{
		// True forces UNLIT while keeping the saved ambient and sun color; false reapplies the
		// saved mode. Neither branch overwrites the saved values, because save_setting is passed
		// as false.
		if (enabled)
		{
			this.SetLighting(this._saved_ambient_light_val, this._saved_light_color, LightEngine.LIGHTING.UNLIT, this._saved_sun_intensity, false);
		}
		else
		{
			this.SetLighting(this._saved_ambient_light_val, this._saved_light_color, this._saved_desired_light, this._saved_sun_intensity, false);
		}
	}

	public void SetLighting(Color ambient_light_val, Color light_color, LightEngine.LIGHTING desired_light, float sun_intensity = 0f, bool save_setting = false)
	{
		if (save_setting)
		{
			this._saved_ambient_light_val = ambient_light_val;
			this._saved_light_color = light_color;
			this._saved_desired_light = desired_light;
			this._saved_sun_intensity = sun_intensity;
		}
		// Lets SetLighting work even when it is called before this component's Awake.
		if (!this.initialized)
		{
			this._Initialize();
		}
		// These materials are shared assets, so each shader swap changes every renderer that uses
		// them at once.
		if (desired_light == LightEngine.LIGHTING.UNLIT)
		{
			this.tile_atlas_material.shader = this._shader_tile_unlit;
			this.top_tile_layer.shader = this._shader_tile_unlit;
			this.adaptive_light_group.shader = this._shader_unlit;
			this.palette_swap_adaptive_group.shader = this._shader_palette_unlit;
			this.sun_light.enabled = false;
		}
		else if (desired_light == LightEngine.LIGHTING.DIFFUSE)
		{
			this.tile_atlas_material.shader = this._shader_tile_diffuse;
			this.top_tile_layer.shader = this._shader_tile_diffuse;
			this.adaptive_light_group.shader = this._shader_diffuse;
			this.palette_swap_adaptive_group.shader = this._shader_palette_diffuse;
			// A zero sun_intensity disables the sun and leaves its old intensity on the component;
			// any other value enables it at that value. Example: DIFFUSE with 0.8 lights the sun
			// at 0.8, DIFFUSE with 0 turns it off.
			if (sun_intensity == 0f)
			{
				this.sun_light.enabled = false;
			}
			else
			{
				this.sun_light.enabled = true;
				this.sun_light.intensity = sun_intensity;
			}
		}
		// Color and ambient are applied in both modes, so an UNLIT call still sets the sun color
		// used when DIFFUSE is picked later.
		this.sun_light.color = light_color;
		RenderSettings.ambientLight = ambient_light_val;
	}

	public void SetTopTileLayerAlpha(float new_alpha_value, float duration = 0.25f, bool set_immediately = false)
	{
		// RGB stays white so only the layer's transparency changes.
		Color target_color = new Color(Color.white.r, Color.white.g, Color.white.b, new_alpha_value);
		if (set_immediately)
		{
			this.top_tile_layer.color = target_color;
		}
		else
		{
			// The fade is handed to a JuiceSlaveLogic from PT2.juicer, which receives the target
			// color and duration.
			JuiceSlaveLogic newJSL = PT2.juicer.GetNewJSL();
			newJSL.SetAlphaTilesTween(target_color, duration);
		}
	}

	public void TweenSunColor(Color new_color, float duration = 1f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad)
	{
		this._from_sun_color = this.sun_light.color;
		this._to_sun_color = new_color;
		// LeanTween drives a value from 0 to 1 over duration with the chosen ease, and
		// _LeanTween_ChangeColor maps it onto the captured endpoints; the tween is attached to the
		// level builder's GameObject, not this one.
		LeanTween.value(PT2.level_builder.gameObject, new Action<float>(this._LeanTween_ChangeColor), 0f, 1f, duration).setEase(lean_tween_type);
	}

	private void _LeanTween_ChangeColor(float time_in_tween)
	{
		this.sun_light.color = Color.Lerp(this._from_sun_color, this._to_sun_color, time_in_tween);
	}

	public void TweenSunIntensity(float desired_intensity = 0f, float duration = 1f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad)
	{
		// Starts from the current intensity: from 0.2 toward 1, a linear ease at halfway gives
		// 0.6.
		this._from_sun_val = this.sun_light.intensity;
		this._to_sun_val = desired_intensity;
		LeanTween.value(PT2.level_builder.gameObject, new Action<float>(this._LeanTween_ChangeIntensity), 0f, 1f, duration).setEase(lean_tween_type);
	}

	private void _LeanTween_ChangeIntensity(float time_in_tween)
	{
		this.sun_light.intensity = Mathf.Lerp(this._from_sun_val, this._to_sun_val, time_in_tween);
	}
}
