/*
 * Shows an enemy health bar on the GUI camera and animates it with LeanTween value tweens. SetUp
 * picks a sprite style, stacks the bar by slot, and slides and fades it in. UpdateHealth draws
 * drops at once; for rises it sets a chase flag so FixedUpdate eases the bar's x scale toward the
 * target. Exit fades the bar out and then recycles it. SetUp needs the two child renderers that
 * Awake finds.
 */
using UnityEngine;

public class EnemyHealthHudLogic : MonoBehaviour
{
	Transform _transform;

	Transform _bar_graphic_transform;
	SpriteRenderer _bar_graphic;

	Transform _holder_graphic_transform;
	SpriteRenderer _holder_graphic;

	float _last_health_percentage;
	float _resting_y_pos;

	Color _health_bar_color;

	bool _chase_mode;

	bool _use_pho1_hud;

	float _bar_x_offset;

	/// <summary>
	/// Children are matched by exact name; if one is missing, its fields stay null.
	/// </summary>
	void Awake()
	{
		_transform = transform;

		foreach (Transform t in _transform)
		{
			if (t.name == "FrontGraphic")
			{
				_bar_graphic_transform = t;
				_bar_graphic = t.GetComponent<SpriteRenderer>();
			}
			else if (t.name == "BackGraphic")
			{
				_holder_graphic_transform = t;
				_holder_graphic = t.GetComponent<SpriteRenderer>();
			}
		}
	}
 	
	public void SetUp (int slot_position = 0, string health_bar_color = "E85050", float start_health_percentage = 1, bool extra_juicy_entrance = false, bool use_pho1_hud = false)
	{
		_use_pho1_hud = use_pho1_hud;

		// The two styles swap sorting order, so with use_pho1_hud the holder draws over the bar.
		// Each style has its own bar x offset, which the UpdateHealth shake also uses as its rest
		// position.
		if (use_pho1_hud)
		{
			_holder_graphic.sprite = PT2.sprite_lib.hud_sprites[17];
			_bar_graphic.sprite = PT2.sprite_lib.hud_sprites[18];

			_holder_graphic.sortingOrder = 1;
			_bar_graphic.sortingOrder = 0;

			_bar_x_offset = -5.125f;
		}
		else
		{
			_holder_graphic.sprite = PT2.sprite_lib.hud_sprites[15];
			_bar_graphic.sprite = PT2.sprite_lib.hud_sprites[16];

			_holder_graphic.sortingOrder = 0;
			_bar_graphic.sortingOrder = 1;

			_bar_x_offset = - 6.094f;
		}

		_bar_graphic_transform.localPosition = new Vector3(_bar_x_offset, 0, 0);
		_holder_graphic_transform.localPosition = Vector3.zero;

		_transform.parent = PT2.gui_camera.transform;

		// Each slot sits 1.1 units above the one before it. Slot 2 rests at y -8.8 and starts 5
		// units lower, at -13.8.
		_resting_y_pos = -11 + slot_position * 1.1f;

		_transform.localPosition = new Vector3(0, _resting_y_pos - 5, 10);

		_health_bar_color = GL.C_HexToColor(health_bar_color, 255);
		_last_health_percentage = start_health_percentage;

		// This is the entrance tween's duration, not a delay, so higher slots arrive later: slot 2
		// takes 0.7 s.
		float entrance_delay = 0.5f + 0.1f * slot_position;

		LeanTween.value(gameObject, _EnterSceneTween, 0, 1, entrance_delay).setEase(LeanTweenType.easeOutQuad);

		if (extra_juicy_entrance)
		{
			// StayDown holds the bar empty for entrance_delay + 0.5 s. FillUp is delayed by that
			// same time, then grows the bar over 1 s to the start fraction.
			_bar_graphic_transform.localScale = new Vector3(0, 1, 1);

			LeanTween.value(gameObject, _BloodGaugeFillUp, 0, 1, 1).setDelay(entrance_delay + 0.5f);
			LeanTween.value(gameObject, _BloodGaugeStayDown, 0, 1, entrance_delay + 0.5f);
		}
		else
		{
			_bar_graphic_transform.localScale = new Vector3(_last_health_percentage, 1, 1);
		}
	}

	public void Exit()
	{
		LeanTween.value(gameObject, _ExitSceneTween, 0, 1, 0.5f).setEase(LeanTweenType.easeInQuad).setOnComplete(CleanUp);
	}

	void _BloodGaugeStayDown(float time_in_tween)
	{
		_bar_graphic_transform.localScale = new Vector3(0, 1, 1);
	}

	void _BloodGaugeFillUp(float time_in_tween)
	{
		if (time_in_tween == 0)
		{
			PT2.sound_g.PlayGlobalUncommonSfx("health_bar_refill");
		}

		_bar_graphic_transform.localScale = new Vector3(_last_health_percentage * time_in_tween, 1, 1);
	}

	void _EnterSceneTween (float time_in_tween)
	{
		_transform.localPosition = new Vector3(0, Mathf.Lerp(_resting_y_pos - 5, _resting_y_pos, time_in_tween), 10);

		_bar_graphic.color = Color.Lerp(Color.clear, _health_bar_color, time_in_tween);
		_holder_graphic.color = Color.Lerp(Color.clear, Color.white, time_in_tween);

		if (time_in_tween == 1)
		{
			if (!_use_pho1_hud)
			{
				PT2.sound_g.PlayGlobalUncommonSfx("health_bar_entrance");
			}
		}
	}

	void _ExitSceneTween(float time_in_tween)
	{
		_transform.localPosition = new Vector3(0, Mathf.Lerp(_resting_y_pos, _resting_y_pos - 5, time_in_tween), 10);

		_bar_graphic.color = Color.Lerp(_health_bar_color, Color.clear, time_in_tween);
		_holder_graphic.color = Color.Lerp(Color.white, Color.clear, time_in_tween);
	}

	/// <summary>
	/// This runs when the exit tween completes. Cancelling every tween on the object also stops any
	/// fill-up tween still running before the object is recycled.
	/// </summary>
	void CleanUp ()
	{ 
		_transform.parent = null;

		LeanTween.cancel(gameObject);
		gameObject.Recycle();
	}

	public void UpdateHealth(int hp, int max_hp, bool flash = true)
	{
		if (flash && LeanTween.maxSearch < 150)
		{
			PT2.juicer.J_ShakeZero(_holder_graphic_transform, 0.25f, 0.0625f);
			PT2.juicer.J_ShakeAdvanced(_bar_graphic_transform, new Vector3(_bar_x_offset, 0, 0), 0.25f, 0.0625f, 0, false);

			if (_use_pho1_hud)
			{
				PT2.juicer.J_BCFlashAdvanced(_bar_graphic, false, Color.clear, Color.white, 0.3f);
			}
			else
			{
				PT2.juicer.J_BCFlashAdvanced(_bar_graphic, false, Color.yellow, Color.red, 0.3f);
			}
		}

		float health_percentage = (float)hp/(float)max_hp;

		// The new fraction is compared with the bar's drawn width, not the last target. A rise
		// turns on chase mode for FixedUpdate, while a drop or no change is applied at once below.
		_chase_mode = health_percentage > _bar_graphic_transform.localScale.x;

		_last_health_percentage = health_percentage;

		if (_last_health_percentage < 0)
		{
			_last_health_percentage = 0;
		}

		if (!_chase_mode)
		{
			_bar_graphic_transform.localScale = new Vector3(_last_health_percentage, 1, 1);
		}
	}

	void FixedUpdate()
	{
		if (_chase_mode)
		{
			// Each physics step moves the bar 10% of the remaining gap: going from 0.5 toward 1.0
			// gives 0.55, then 0.595. Once the step is under 0.001 (a gap under 0.01), the bar
			// snaps to the target and chasing stops.
			float d = (_last_health_percentage - _bar_graphic_transform.localScale.x) * 0.1f;

			if (d < 0.001f)
			{
				_bar_graphic_transform.localScale = new Vector3(_last_health_percentage, 1, 1);
				_chase_mode = false;
			}
			else
			{
				_bar_graphic_transform.localScale = new Vector3(_bar_graphic_transform.localScale.x + d, 1, 1);
			}
		}
	}

}
