/*
 * Shows a text label over a dark backdrop sized to fit it, and fades both in or out. FadeInName
 * sets the text, scale, position and backdrop size, then enables the component so FixedUpdate runs
 * the fade. FadeOutName only flips the direction and enables it. FixedUpdate disables the
 * component once alpha reaches 1 or 0, so the loop stops when idle.
 */
using UnityEngine;

public class MapNameLogic : MonoBehaviour
{
	// VARIABLES AND REFERENCES
	public TMPro.TextMeshPro _map_name_text;
	RectTransform _rect_transform;
	SpriteRenderer _bg_window;
	bool _fading_in;


	/*	. 
	 * 	init
	 * 	. 
	 */
	void Awake()
	{
		_map_name_text = GetComponentInChildren<TMPro.TextMeshPro>();
		_rect_transform = _map_name_text.GetComponent<RectTransform>();
		_bg_window = GetComponentInChildren<SpriteRenderer>();
	}


	/*	. 
	 * 	functions
	 * 	. 
	 */
	// starts the transition for the window to appear
	public void FadeInName(string text_to_display, Vector3 position, bool used_for_map = true)
	{
		if( used_for_map )
		{
			transform.localScale 	= new Vector3(0.5f, 0.5f, 1f);
		}
		else
		{
			text_to_display = PT2.director.control.ParseControlPrompts(text_to_display);
			transform.localScale	= Vector3.one;
		}

		transform.position			= position;
		_map_name_text.text			= text_to_display;

		float display_width 		= _map_name_text.preferredWidth + 1f;
		// The backdrop width is capped near the text box width. For example, with a box width of
		// 10 and a preferred width of 12, 13 exceeds 10, so the width becomes 11.
		if( display_width > _rect_transform.sizeDelta.x )
		{				
			display_width 			= _rect_transform.sizeDelta.x + 1f;
		}
		_bg_window.size 			= new Vector2(display_width, _map_name_text.preferredHeight + 0.4f);

		_fading_in					= true;
		enabled						= true;
	}

	// starts the transition for the window to disappear
	public void FadeOutName()
	{
		_fading_in 					= false;
		enabled						= true;
	}

	// immediately removes the window and text
	public void ForceQuit()
	{
		_fading_in 					= false;
		_map_name_text.alpha 		= 0f;
		_bg_window.color 			= Color.clear;
		enabled						= false;
	}


	/*	. 
	 * 	loop
	 * 	. 
	 */
	void FixedUpdate()
	{
		if( _fading_in )
		{
			// Alpha rises 3 per second, so a full fade takes about a third of a second.
			_map_name_text.alpha 	+= 3f * Time.deltaTime;
			// The backdrop follows the text alpha scaled down, peaking at 0.8 when the text is
			// fully opaque.
			_bg_window.color 		= new Color(0f, 0f, 0f, _map_name_text.alpha / 1.25f);
			if( _map_name_text.alpha >= 1f )
			{
				_map_name_text.alpha = 1f;
				enabled = false;
			}
		}
		else
		{
			_map_name_text.alpha   	-= 3f * Time.deltaTime;
			_bg_window.color 		= new Color(0f, 0f, 0f, _map_name_text.alpha / 1.25f);
			if( _map_name_text.alpha <= 0f )
			{
				_map_name_text.alpha = 0f;
				enabled = false;
			}
		}
	}
}
