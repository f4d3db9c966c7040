/*
 * Scrolls a background texture on a quad by rewriting the material's texture offset each
 * LateUpdate from the MainCam position, a constant auto-scroll and an extra add offset, all
 * wrapped into 0 to 1. LoadNewArt swaps texture, tiling, speeds and frame animation; LoadCutscene
 * parses a script command, moves the layer to the front and tweens the add offset from a start to
 * an end value over a set time, and EndCutscene stops that tween and sends the layer back.
 * Animated art is stepped through by advancing the y offset one frame height at a time.
 */
using System;
using UnityEngine;

public class ParallaxScroller : MonoBehaviour
{
	/// <summary>
	/// Parallax factors: offset per world unit of camera movement, scaled again by tiling.
	/// </summary>
	public float scroll_speed_x;

	public float scroll_speed_y;

	/// <summary>
	/// Fixed offset added last; for y it counts in frames when the art is animated, since it is
	/// scaled by _animate_offset.
	/// </summary>
	public float add_x;

	public float add_y;

	public float auto_scroll_x;

	public float auto_scroll_y;

	/// <summary>
	/// Accumulated auto-scroll, kept in 0 to 1 and reset whenever new art loads.
	/// </summary>
	private float _auto_scroll_x_total;

	private float _auto_scroll_y_total;

	private float _autoscroll_y_tracker;

	private MeshRenderer _mesh_render;

	private Vector2 _offset;

	private Vector2 _tiling;

	private Transform _anchor_point;

	private float _wait_time;

	private bool _animated;

	/// <summary>
	/// Height of one animation frame in texture space (1/num_frames), or 1 for still art.
	/// </summary>
	private float _animate_offset;

	private float _animated_speed;

	private int _scale_profile;

	private float _cutscene_start_add_x;

	private float _cutscene_start_add_y;

	private float _cutscene_end_add_x;

	private float _cutscene_end_add_y;

	public static float LOCK_SCROLL_X = 0.02381f;

	public static float LOCK_SCROLL_Y = 0.04234f;

	private void Awake()
	{
		this._anchor_point = GameObject.Find("MainCam").transform;
		this._offset = new Vector2(0f, 0f);
		this._tiling = new Vector2(0f, 0f);
		this._mesh_render = base.GetComponent<MeshRenderer>();
		this._auto_scroll_x_total = 0f;
		this._auto_scroll_y_total = 0f;
		this._wait_time = 0f;
	}

	public void SetSortLayerAndOrder(int sort_layer, int sort_number)
	{
		this._mesh_render.sortingLayerID = sort_layer;
		this._mesh_render.sortingOrder = sort_number;
		// Hiding the renderer also pauses LateUpdate's scrolling; the layer stays hidden until
		// EnableLayer or LoadNewArt shows it again.
		this._mesh_render.enabled = false;
	}

	public void EnableLayer(bool enabled)
	{
		this._mesh_render.enabled = enabled;
	}

	public void SetAutoSpeedX(float new_auto_spd_x)
	{
		this.auto_scroll_x = new_auto_spd_x;
	}

	public void SetAddY(float new_add_y)
	{
		this.add_y = new_add_y;
	}

	public void SetAutoSpeedY(float new_auto_spd_y)
	{
		this.auto_scroll_y = new_auto_spd_y;
	}

	public void LoadNewArt(string graphic_name, bool auto_tile, float tile_x, float tile_y, float new_add_x, float new_add_y, float scroll_x, float scroll_y, float auto_scroll_x, float auto_scroll_y, float num_frames, float art_speed, int new_scale_profile)
	{
		// _scale_profile starts at 0, so profile 0 keeps the existing scale until another profile
		// has been applied; values other than 0 and 1 are recorded without changing the scale.
		if (this._scale_profile != new_scale_profile)
		{
			if (new_scale_profile == 0)
			{
				base.transform.localScale = new Vector3(42f, 23.625f, 1f);
			}
			if (new_scale_profile == 1)
			{
				base.transform.localScale = new Vector3(54f, 30.275f, 1f);
			}
			this._scale_profile = new_scale_profile;
		}
		this._mesh_render.enabled = true;
		// Compared by name so the same texture is not reloaded; it is set on the shared material,
		// so every renderer sharing that material changes too.
		if (graphic_name != this._mesh_render.sharedMaterial.mainTexture.name)
		{
			Texture texture = Resources.Load<Texture>("LevelArt/" + graphic_name);
			this._mesh_render.sharedMaterial.SetTexture("_MainTex", texture);
		}
		this._auto_scroll_x_total = 0f;
		this._auto_scroll_y_total = 0f;
		this.add_x = new_add_x;
		this.add_y = new_add_y;
		this.scroll_speed_x = scroll_x;
		this.scroll_speed_y = scroll_y;
		this.auto_scroll_x = auto_scroll_x;
		this.auto_scroll_y = auto_scroll_y;
		if (auto_tile)
		{
			// Auto tiling shows 672 by 378 texture pixels across the quad; a 1344 by 756 texture
			// gets 0.5 by 0.5, so half of it is visible each way.
			tile_x = 672f / (float)this._mesh_render.sharedMaterial.mainTexture.width;
			tile_y = 378f / (float)this._mesh_render.sharedMaterial.mainTexture.height;
		}
		// Any frame count other than exactly 1 counts as animated; 4 frames give _animate_offset
		// 0.25, a quarter of the texture per frame.
		this._animated = (num_frames != 1f);
		if (this._animated)
		{
			this._animate_offset = 1f / num_frames;
			this._animated_speed = art_speed;
		}
		else
		{
			this._animate_offset = 1f;
		}
		this._tiling = new Vector2(tile_x, tile_y);
		this._mesh_render.sharedMaterial.SetTextureScale("_MainTex", this._tiling);
		this._mesh_render.sharedMaterial.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0.5f);
		this._mesh_render.material.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0.5f);
	}

	public void EndCutscene()
	{
		// Stopping the tween freezes add_x and add_y at their current cutscene values;
		// SetSortLayerAndOrder then moves the layer back and hides it.
		LeanTween.cancel(base.gameObject);
		this.SetSortLayerAndOrder(GL.sort_layer_back_parallax, -100);
	}

	public void LoadCutscene(string[] command_args)
	{
		// command_args[2] is the texture name and every later entry is a key$value pair such as
		// scroll_time$8; an unknown key throws.
		string graphic_name = command_args[2];
		int sort_number = 0;
		float new_zoom = 1.91f;
		float scroll_time = 10f;
		this._cutscene_start_add_x = 0f;
		this._cutscene_start_add_y = 0f;
		this._cutscene_end_add_x = 0f;
		this._cutscene_end_add_y = 0f;
		float scroll_x = 0f;
		float scroll_y = 0f;
		float auto_scroll_x = 0f;
		float auto_scroll_y = 0f;
		float num_frames = 1f;
		float art_speed = 0.1f;
		for (int i = 3; i < command_args.Length; i++)
		{
			string[] pair = command_args[i].Split(new char[]
			{
				'$'
			});
			switch (pair[0])
			{
			case "sort_num":
				sort_number = int.Parse(pair[1]);
				break;
			case "scroll_time":
				scroll_time = float.Parse(pair[1]);
				break;
			case "start_add_x":
				this._cutscene_start_add_x = float.Parse(pair[1]);
				break;
			case "start_add_y":
				this._cutscene_start_add_y = float.Parse(pair[1]);
				break;
			case "end_add_x":
				this._cutscene_end_add_x = float.Parse(pair[1]);
				break;
			case "end_add_y":
				this._cutscene_end_add_y = float.Parse(pair[1]);
				break;
			case "auto_scroll_x":
				auto_scroll_x = float.Parse(pair[1]);
				break;
			case "auto_scroll_y":
				auto_scroll_y = float.Parse(pair[1]);
				break;
			case "zoom":
				new_zoom = float.Parse(pair[1]);
				break;
			case "anim_frames":
				num_frames = float.Parse(pair[1]);
				break;
			case "anim_speed":
				art_speed = float.Parse(pair[1]);
				break;
			default:
				throw new Exception("Script Action 'CUTSCENE_START' received an unrecognized parameter! Culprit: " + pair[0]);
			}
		}
		if (graphic_name != this._mesh_render.sharedMaterial.mainTexture.name)
		{
			Texture texture = Resources.Load<Texture>("LevelArt/" + graphic_name);
			this._mesh_render.sharedMaterial.SetTexture("_MainTex", texture);
		}
		float tex_width = (float)this._mesh_render.sharedMaterial.mainTexture.width;
		float tex_height = (float)this._mesh_render.sharedMaterial.mainTexture.height;
		bool pans_x = this._cutscene_start_add_x != this._cutscene_end_add_x;
		bool pans_y = this._cutscene_start_add_y != this._cutscene_end_add_y;
		float tile_x = 1f;
		float tile_y = 1f;
		if (pans_x && pans_y)
		{
			throw new Exception("Cutscene art does not support diagonal scrolling! Only movement in either the X or Y axis exclusively is allowed!");
		}
		// Tiling along the panned axis is set so the other axis fills a 16:9 view. Example: a 2048
		// by 576 texture panning in x gives 576/(2048*0.5625) = 0.5, half its width on screen.
		if (pans_x)
		{
			tile_x = tex_height / (tex_width * 0.5625f);
		}
		else if (pans_y)
		{
			tile_y = tex_width / (tex_height * 1.7778f);
		}
		// Animated cutscene art divides both tilings by the frame count.
		if (num_frames != 1f)
		{
			tile_x /= num_frames;
			tile_y /= num_frames;
		}
		PT2.camera_control.ForceZoom(0, 0f, new_zoom);
		// SetSortLayerAndOrder hides the renderer and LoadNewArt, called next, shows it again, so
		// this order matters.
		this.SetSortLayerAndOrder(GL.sort_layer_front_parallax, sort_number);
		this.LoadNewArt(graphic_name, false, tile_x, tile_y, this._cutscene_start_add_x, this._cutscene_start_add_y, scroll_x, scroll_y, auto_scroll_x, auto_scroll_y, num_frames, art_speed, 0);
		// A previous cutscene tween on this object is cancelled first, so only one tween drives
		// add_x and add_y.
		LeanTween.cancel(base.gameObject);
		LeanTween.value(base.gameObject, new Action<float>(this._TweenMoveCutscene), 0f, 1f, scroll_time);
	}

	private void _TweenMoveCutscene(float time_in_tween)
	{
		// The add values move linearly from start to end, and the offset is recomputed here with
		// the same formula LateUpdate uses.
		this.add_x = Mathf.Lerp(this._cutscene_start_add_x, this._cutscene_end_add_x, time_in_tween);
		this.add_y = Mathf.Lerp(this._cutscene_start_add_y, this._cutscene_end_add_y, time_in_tween);
		this._offset.x = Mathf.Repeat(this._anchor_point.position.x * this.scroll_speed_x * this._tiling.x + this._auto_scroll_x_total + this.add_x, 1f);
		this._offset.y = Mathf.Repeat(this._anchor_point.position.y * this.scroll_speed_y * this._tiling.y + this._auto_scroll_y_total + this.add_y * this._animate_offset, 1f);
		this._mesh_render.sharedMaterial.SetTextureOffset("_MainTex", this._offset);
	}

	private void LateUpdate()
	{
		// Hidden layers skip all scrolling, including the animation timer.
		if (!this._mesh_render.enabled)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		if (this._animated)
		{
			this._wait_time += deltaTime;
			if (this._wait_time > this._animated_speed)
			{
				// Subtracting rather than zeroing keeps leftover time: with art_speed 0.1, an
				// accumulated 0.13 steps one frame and keeps 0.03.
				this._wait_time -= this._animated_speed;
				this._autoscroll_y_tracker += this._animate_offset;
				this._auto_scroll_y_total += this._animate_offset;
			}
		}
		this._auto_scroll_x_total = Mathf.Repeat(this._auto_scroll_x_total + this.auto_scroll_x * deltaTime, 1f);
		this._auto_scroll_y_total = Mathf.Repeat(this._auto_scroll_y_total + this.auto_scroll_y * deltaTime, 1f);
		// Example: camera x 10, scroll_speed_x 0.05, tiling 0.5, auto total 0.1 and add_x 0.7 sum
		// to 1.05, which Repeat wraps to 0.05.
		this._offset.x = Mathf.Repeat(this._anchor_point.position.x * this.scroll_speed_x * this._tiling.x + this._auto_scroll_x_total + this.add_x, 1f);
		this._offset.y = Mathf.Repeat(this._anchor_point.position.y * this.scroll_speed_y * this._tiling.y + this._auto_scroll_y_total + this.add_y * this._animate_offset, 1f);
		this._mesh_render.sharedMaterial.SetTextureOffset("_MainTex", this._offset);
	}
}
