/*
 * Runs a save point that sits on the floor at the location given to SetUp, with a hovering book
 * and a pulsing light. SetUp parses the optional attribute string, can refuse to appear when a ql
 * expression is false, then activates the object and takes a light from the light engine. Each
 * fixed step, FixedUpdate bobs the book and checks a one-unit square for the player. On entry it
 * plays a sound and half-heals once, and while the player stands there it brightens the floor,
 * widens the light and emits particles. Sprite events from the animator arrive at
 * InformStringEvent and step the save sequence along.
 */
using UnityEngine;

public class SaveCircleLogic : MonoBehaviour, IMessageInterface
{
	// state cache
	private Vector2 _top_left_pt;
	private Vector2 _bottom_right_pt;
	/// <summary>
	/// Seconds into the book's two-second hover cycle; it wraps by subtracting the period rather
	/// than resetting to zero.
	/// </summary>
	private float _up_down_timer;
	/// <summary>
	/// Counts fixed steps while the player stands here; particles spawn once it passes 12, so every
	/// 13th step, and it is not reset when the player leaves.
	/// </summary>
	private int _particle_timer;

	// helper ref
	private Color _dim_color;

	// state
	private bool _stepped_on;
	/// <summary>
	/// Cleared while the save animation plays so the book stops bobbing, and set again by the
	/// spin_loop event.
	/// </summary>
	private bool _hover_up_down;

	private Transform _book_transform;
	private LightUnitLogic _light_logic;

	// publicized
	public SpriteRenderer book_sprite;
	public SpriteRenderer floor_light_sprite;
	public Animator animator;


	void Awake()
	{
		_book_transform = this.book_sprite.transform;

		// Sends the animator's sprite events to InformStringEvent on this object.
		this.animator.GetComponent<SpriteEventScript>().client = this;

		_dim_color = new Color(1.0f, 1.0f, 1.0f, 0.6f);
	}

	public void SetDown()
	{
		this.gameObject.SetActive(false);

		// Drops the light reference, so SetUp must run again before FixedUpdate, which reads
		// _light_logic every step.
		_light_logic = null;
	}

	public bool SetUp(Vector3 location, string attributes)
	{
		_up_down_timer = 0.0f;
		_stepped_on = false;

		this.transform.position = location;

		_top_left_pt = new Vector2(location.x - 0.5f, location.y + 0.5f);
		_bottom_right_pt = new Vector2(location.x + 0.5f, location.y - 0.5f);

		_hover_up_down = true;

		// defaults, in case you don't want overrides
		float color_intensity_min = 3.0f;
		float color_intensity_max = 6.0f;
		float color_intensity_change_rate = 0.04f;

		// Default sort layers are set before the attributes are parsed so that sort and sort_book
		// entries override them.
		floor_light_sprite.sortingLayerID = GL.sort_layer_game_objects;
		floor_light_sprite.sortingOrder = 60;

		book_sprite.sortingLayerID = GL.sort_layer_game_objects;
		book_sprite.sortingOrder = 40;

		// Attributes are semicolon-separated key=value pairs. For example, intensity=2,5,0.05
		// gives the light pulse a minimum of 2, a maximum of 5 and a rate of 0.05, and any unknown
		// key throws.
		if (attributes != null)
		{
			string[] pre_split = attributes.Split(';');
			foreach (string pair in pre_split)
			{
				string[] split = pair.Split('=');
				switch (split[0])
				{
					case "intensity":
						string[] more_split = split[1].Split(',');
						color_intensity_min = float.Parse(more_split[0]);
						color_intensity_max = float.Parse(more_split[1]);
						color_intensity_change_rate = float.Parse(more_split[2]);

						break;
					case "sort":
						GL.ResolveSpriteRenderOrder(floor_light_sprite, split[1]);
						break;
					case "sort_book":
						GL.ResolveSpriteRenderOrder(book_sprite, split[1]);
						break;

					case "ql":
							 // if we're asked to honor a QL state, we expect it to be true,
						// ... otherwise, don't render.
						if (!PT2.save_file.QL_EvaluateExpression(split[1]))
							return false;
						break;
					default:
						throw new System.Exception("Unrecognized property requested of 'SaveCircle' object. Culprit: " + split[0]);
				}
			}
		}

		// Activation and the light request come only after every attribute has been handled, so a
		// false ql check returns without claiming a light.
		this.gameObject.SetActive(true);

		// make light and assign position
		Light l = PT2.light_eng.RequestBulbLight(Color.cyan, 4.0f, 3.0f);

		_light_logic = l.GetComponent<LightUnitLogic>();
		l.transform.position = new Vector3(location.x, location.y, -1.0f);
		_light_logic.enabled = false;

		_light_logic.SetLightBehavior(LightUnitLogic.LIGHT_OBJ_BEHAVIOR.PULSATE_INTENSITY, color_intensity_min, color_intensity_max, color_intensity_change_rate, 0.0f);
		_light_logic.SetColorBehavior(LightUnitLogic.COLOR_BEHAVIOR.STATIC, Color.white, Color.white, 0.0f, 0.0f);

		animator.SetInteger(GL.anim, 50);

		return true;
	}

	// IMessageInterface methods.
	public void InformEvent(int event_id)
	{
	}

	public void InformStringEvent(string message)
	{
		// The animator's events drive the save: save_anim switches to state 51 and freezes the
		// book, fx2 hazes the screen and shows the save text, and spin_loop returns to state 50
		// and resumes the hover.
		if (message == "save_anim")
		{
			PT2.sound_g.PlayCommonSfx(248, Vector3.zero, 1.0f, 0.0f, 1.3f, 0.15f);
			this.animator.SetInteger(GL.anim, 51);
			_hover_up_down = false;
		}
		else if (message == "fx1")
		{
			PT2.sound_g.PlayGlobalCommonSfx(190, 1.0f, 1.0f);
		}
		else if (message == "fx2")
		{
			PT2.screen_covers.HazeScreen("ffffff", 1.0f, 0.75f, 0.0f);
			PT2.director.StartCommand(DB.GetLine("SAVE_GAME_TEXT"), null, true);
		}
		else if (message == "spin_loop")
		{
			this.animator.SetInteger(GL.anim, 50);
			_hover_up_down = true;
		}
	}


	void FixedUpdate()
	{
		// book up and down logic
		if (_hover_up_down)
		{
			// book up and down logic
			_up_down_timer += Time.deltaTime;

			float up_down_period = 2.0f;
			if (_up_down_timer > up_down_period)
			{
				_up_down_timer -= up_down_period;
			}

			// Dividing by half the period gives one full sine cycle every 2 s: at t=0.5 the book
			// sits at 2.65, and at t=1.5 it sits at 2.35.
			float sin = Mathf.Sin((_up_down_timer / (up_down_period / 2.0f)) * Mathf.PI);
			_book_transform.localPosition = new Vector3(0.0f, 2.5f + (sin * 0.15f), 0.0f);
		}

		// check for player
		if (Physics2D.OverlapArea(_top_left_pt, _bottom_right_pt, GL.mask_PLAYER))
		{
			// Runs only on the step the player enters; _stepped_on stays true while they remain
			// and clears once they leave, so entering again heals again.
			if (!_stepped_on)
			{
				PT2.sound_g.PlayGlobalCommonSfx(225);

				// half-heal Gale
				PT2.gale_script.SendGaleCommand(GALE_CMD.HALF_HEAL);
			}

			_stepped_on = true;

			// Lerp by 0.1 per step eases the floor toward opaque white, while MoveTowards grows
			// the range by 0.02 per step, so going from 4 to 6 takes 100 steps.
			this.floor_light_sprite.color = Color.Lerp(this.floor_light_sprite.color, Color.white, 0.1f);
			_light_logic._light.range = Mathf.MoveTowards(_light_logic._light.range, 6.0f, 0.02f);

			// particle effect
			_particle_timer++;
			if (_particle_timer > 12)
			{
				PT2.p_g.GenerateCustomParticles(
					ParticleGenerator.C_PART.LINGERING_PARTICLE,
					GL.M_GetLocationWithDevi(this.transform.position, new Vector2(1.0f, 1.5f)),
					0,
					Vector2.zero,
					DIRECTION.RIGHT,
					null,
					false);

				_particle_timer = 0;
			}

			this.animator.speed = 1.1f;
		}
		else
		{
			_stepped_on = false;

			// Eases back toward the 0.6-alpha dim colour and a range of 4 at the same rates.
			this.floor_light_sprite.color = Color.Lerp(this.floor_light_sprite.color, _dim_color, 0.1f);
			_light_logic._light.range = Mathf.MoveTowards(_light_logic._light.range, 4.0f, 0.02f);

			this.animator.speed = 0.7f;
		}
	}
}
