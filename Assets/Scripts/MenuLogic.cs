using UnityEngine;

/// <summary>
/// Pause menu that slides between the tool, status and badge pages, plus an art viewer reached only
/// by command.
/// </summary>
public class MenuLogic : MonoBehaviour
{
	public enum MENU_TYPE
	{
		NONE,
		P12_ITEM_COUNTS,
		P12_WHEEL_IDS,
		P12_WHEEL_DIS,
		P1_TOOLS_ITEMS,
		P1_STATUS,
		P1_BADGES,
		VIEW_ART,
	}

	public static float		ANIM_STANDARD_TIME = 0.1f;
	public enum SUMMON_STYLE
	{
		FROM_NOTHING,
		FROM_SIDE,
	}

	// VARIABLES AND REFERENCES
	public bool 					is_active;
	Transform						_transform;
	Transform						_item_grid_transform;
	Transform						_item_grid2_transform;

	public ItemGridLogic			item_grid;
	SpriteRenderer					_FG_sprite;
	SpriteRenderer					_BG_sprite;
	ControlAdapter					_control;
	DPSpritePalette					_avatar_sprite;
	Texture2D						_copy_texture;

	MENU_TYPE						_curr_menu_type;
	/// <summary>
	/// Order sets left/right scrolling: index 0 is badges, 1 tools, 2 status.
	/// </summary>
	MENU_TYPE[]						_menu_array;
	int								_menu_array_index;
	float							_capture_user_input_time;
	float							_animation_time;

	// meu screen to transition INTO
	Vector3							_FG_end_pos;
	Vector3							_FG_start_pos;

	float _ART_X_LIM				= 10f;
	float _ART_Y_LIM				= 10f;
	float _ART_ZOOM_LIM				= 2f;
	string _art_to_load;
	int _ART_CURR_ZOOM;

	// x, y, zoom tuples for each art entry
	float[] _art_gallery_params		= {
		17f, 34f, 2f, 	9f, 18f, 2f, 	18.62f, 34.5f, 2f, 		17.85f, 34.5f, 2f, 		7f, 11f, 1f, 	19.8f, 34.5f, 2f,
		20.25f, 12f, 2f, 	25f, 30.5f, 2f, 		20.25f, 34.5f, 2f, 		26.35f, 33f, 2f, 		52.16f, 23.35f, 2f, 		16.5f, 34.5f, 2f,
		20f, 34.5f, 2f, 		26.2f, 27.75f, 2f, 		16.8f, 13.78f, 2f, 26.3f, 30.75f, 2f, 	25.8f, 20.72f, 2f, 	13.25f, 26.21f, 2f,
		25.9f, 30.54f, 2f, 		26f, 34f, 2f, 			25.3f, 34.5f, 2f, 		16.5f, 19f, 1f, 26.6f, 31.24f, 2f, 26.26f, 21.84f, 2f,
		14.25f, 34.5f, 2f, 		26.7f, 35f, 2f, 		26.5f, 13.87f, 2f, 		26.4f, 34.75f, 2f, 26.24f, 34.5f, 2f, 5f, 10f, 1f,
		18.17f, 29.7f, 2f, 		22.97f, 13.17f, 2f, 26.2f, 22.14f, 2f
	};
	

	/*	. 
	 * 	init
	 * 	. 
	 */
	void Awake()
	{
		_transform = transform;
		foreach( Transform element in _transform )
		{
			if( element.name == "FG" )
			{
				_FG_sprite = element.GetComponent<SpriteRenderer>();
			}
			else if( element.name == "BG" )
			{
				_BG_sprite = element.GetComponent<SpriteRenderer>();
			}
			else if( element.name == "ItemGrid" )
			{
				_item_grid_transform = element;
				item_grid = element.GetComponent<ItemGridLogic>();
			}
		}

		// FG starts invisible; the visibility tween brings it in on the first summon.
		_FG_sprite.color = Color.clear;
	}


	// this much here can be done on awake
	void Start()
	{
		// the most heavily-acessed function, so buffer it here
		_control = PT2.director.control;

		// define the menu folders in the order we want for L/R scrolling
		// .. THIS DOES NOT INCLUDE THE ART VIEWER BECAUSE IT IS ACCESSED VIA A COMMAND
		_menu_array = new MENU_TYPE[]{ 	MENU_TYPE.P1_BADGES, MENU_TYPE.P1_TOOLS_ITEMS, MENU_TYPE.P1_STATUS };

		_avatar_sprite 			= _FG_sprite.GetComponentInChildren<DPSpritePalette>();
		Texture2D gale_tex	= PT2.gale_script.GetTransform().GetComponent<GaleLogicOne>().original_texture;
		// Palette swaps write into this copy, so the source texture is left untouched.
		_copy_texture 		= new Texture2D(gale_tex.width, gale_tex.height, gale_tex.format, false);
		_copy_texture.filterMode = FilterMode.Point;
		_copy_texture.SetPixels32(gale_tex.GetPixels32());
		_copy_texture.Apply();
	}


	public void TurnOn()
	{
		// update the index we use to keep track of which menu we're on
		_menu_array_index 			= 1;					// the P1 TOOLS menu
		// Must match the tools entry in _menu_array; changing that order changes the opening page.
		Summon(_menu_array[_menu_array_index], SUMMON_STYLE.FROM_NOTHING);

		// turn on the hud HERE so that we can keep KIM STATUS menu going between maps
		PT2.hud_money.BringOnScreen();
		item_grid.bart_talk_timer 	= 0f;
		item_grid._text.maxVisibleWords = int.MaxValue;			// make sure the text displays perfectly
		PT2.director.control.ResetPulseChecking();
	}

	public void Summon(MENU_TYPE menu_type, SUMMON_STYLE summon_style)
	{
		is_active 						= true;
		_curr_menu_type 				= menu_type;

		// Read before choosing the end position, so a side scroll tweens from wherever the FG
		// currently sits.
		_FG_start_pos					= _FG_sprite.transform.localPosition;

		// determine the end position based on type
		switch( _curr_menu_type )
		{
			case MENU_TYPE.P1_TOOLS_ITEMS:
				if( summon_style == SUMMON_STYLE.FROM_NOTHING )
				{
					// Item indexes are compacted only on a fresh open, not while scrolling between
					// pages.
					PT2.save_file.CompressItemIndexes();
				}
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);		// a cool magical sweep sound
				_FG_end_pos 			= new Vector3(0f, 0f, 10f);
				break;
			case MENU_TYPE.P1_STATUS:
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);		// a cool magical sweep sound
				_FG_end_pos 			= new Vector3(-40f, 0f, 10f);
				break;
			case MENU_TYPE.P1_BADGES:
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);		// a cool magical sweep sound
				_FG_end_pos 			= new Vector3(40f, 0f, 10f);
				break;
		}

		// Input stays locked for the length of the slide, 0.2 s with the standard time.
		FreezeForAnimations(2f * ANIM_STANDARD_TIME);

		// when not switching screens, just turn the alpha of the junk on -- if we're arriving from any other state
		if( summon_style == SUMMON_STYLE.FROM_NOTHING )
		{
			item_grid.SetAttributes(_curr_menu_type, null, false);
			_FG_sprite.transform.localPosition = _FG_end_pos;
			// Estimated time keeps the tweens running while the game is paused.
			LeanTween.value(gameObject, _TweenMenuVisibility, 0f, 1f, ANIM_STANDARD_TIME).setUseEstimatedTime(true);
			item_grid.Summon(_curr_menu_type, summon_style);
		}

		else
		{
			// leantween in the screen and swap it over to the other screen
			LeanTween.delayedCall(ANIM_STANDARD_TIME, _SetItemGridAttributes).setUseEstimatedTime(true);
			LeanTween.moveLocal(_FG_sprite.gameObject, _FG_end_pos, 2f * ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeInOutQuad);
			item_grid.Summon(_curr_menu_type, summon_style);
		}
	}


	public void EnterArtViewerMode(string art_to_load)
	{
		// take this menu out of the scrolling menu system -- it's accessed by command only
		_curr_menu_type				= MENU_TYPE.VIEW_ART;
		// Locks input for two standard times so the two chained fades finish before zooming is
		// possible.
		_animation_time 			= ANIM_STANDARD_TIME * 2f;
		_art_to_load				= art_to_load;

		// tween in the screen and display the appropriate art
		LeanTween.value(gameObject, _TweenArtViewer1, 0f, 1f, ANIM_STANDARD_TIME).setUseEstimatedTime(true).setOnComplete(_LoadArt);

		// get the x, - y limits and max zoom based on our art set
		int art_index 				= int.Parse(art_to_load);
		_ART_X_LIM					= _art_gallery_params[(art_index * 3) + 0];
		_ART_Y_LIM					= _art_gallery_params[(art_index * 3) + 1];
		_ART_ZOOM_LIM				= _art_gallery_params[(art_index * 3) + 2];
		_ART_CURR_ZOOM				= 0;
	}

	void _LoadArt()
	{
		item_grid.art_unlock.sprite = Resources.Load<Sprite>("ArtUnlock/" + _art_to_load);
		item_grid.art_unlock.transform.localPosition = new Vector3(0f, 0f, 10f);
		item_grid.art_unlock.transform.localScale	= new Vector3(1.1f, 1.1f, 1f);
	}

	void _TweenArtViewer1(float val_in_tween)
	{
		item_grid.art_bg.color = Color.Lerp(Color.clear, Color.black, val_in_tween);
		// This starts a new art-fade tween on every tick of the background fade, not once.
		LeanTween.value(gameObject, _TweenArtViewer2, 0f, 1f, ANIM_STANDARD_TIME).setUseEstimatedTime(true);
	}

	void _TweenArtViewer2(float val_in_tween)
	{
		item_grid.art_unlock.color = Color.Lerp(Color.clear, Color.white, val_in_tween);
	}

	void ExitArtViewerMode(bool play_sfx)
	{
		if( play_sfx )
		{
			PT2.sound_g.PlayGlobalCommonSfx(121, 1f, 1.2f, 0);		// pop sound
		}

		_animation_time				= ANIM_STANDARD_TIME;
		// Leaving the viewer always returns to the badges page.
		_curr_menu_type 			= MENU_TYPE.P1_BADGES;		// back to badges
		LeanTween.value(gameObject, _TweenArtOut, 0f, 1f, ANIM_STANDARD_TIME).setUseEstimatedTime(true);
	}

	void _TweenArtOut(float val_in_tween)
	{
		item_grid.art_bg.color = Color.Lerp(Color.black, Color.clear, val_in_tween);
		item_grid.art_unlock.color = Color.Lerp(Color.white, Color.clear, val_in_tween);
	}


	void ZoomOnArtUnlock()
	{
		_ART_CURR_ZOOM++;
		// Zoom cycles 0, 1, ... up to the entry's limit and wraps back to 0; a limit of 1 skips
		// the 4.4 step.
		if( _ART_CURR_ZOOM > Mathf.RoundToInt(_ART_ZOOM_LIM) )
		{
			_ART_CURR_ZOOM = 0;
		}

		if( _ART_CURR_ZOOM == 0 )
		{
			PT2.sound_g.PlayGlobalCommonSfx(13, 1f, 1.3f, 0);
			LeanTween.scale(item_grid.art_unlock.gameObject, new Vector3(1.1f, 1.1f, 1f), ANIM_STANDARD_TIME).setUseEstimatedTime(true);
			// Back at zoom 0 the pan offset shrinks (x halved, y cut to a third) toward the
			// smaller limits that apply unzoomed.
			LeanTween.moveLocal(item_grid.art_unlock.gameObject, new Vector3(item_grid.art_unlock.transform.localPosition.x / 2f, item_grid.art_unlock.transform.localPosition.y / 3f, 10f), ANIM_STANDARD_TIME).setUseEstimatedTime(true);
		}
		else if( _ART_CURR_ZOOM == 1 )
		{
			PT2.sound_g.PlayGlobalCommonSfx(12, 1f, 1.3f, 0);
			LeanTween.scale(item_grid.art_unlock.gameObject, new Vector3(2.2f, 2.2f, 1f), ANIM_STANDARD_TIME).setUseEstimatedTime(true);
		}
		else
		{
			PT2.sound_g.PlayGlobalCommonSfx(12, 1f, 1.3f, 0);
			LeanTween.scale(item_grid.art_unlock.gameObject, new Vector3(4.4f, 4.4f, 1f), ANIM_STANDARD_TIME).setUseEstimatedTime(true);
		}
		_animation_time 			= ANIM_STANDARD_TIME;
	}

	void _TweenArtZoom(float val_in_tween)
	{
	}


	// uses val 0->1 for alpha
	void _TweenMenuVisibility(float val_in_tween)
	{
		// Value 0 hides the whole menu and 1 shows it, so Dismiss runs the same tween backwards.
		_BG_sprite.color = Color.Lerp(Color.clear, Color.black, val_in_tween);
		Color FG_color 		= Color.Lerp(Color.clear, Color.white, val_in_tween);
		_FG_sprite.color 	= FG_color;
		_avatar_sprite.color = FG_color;
	}

	void _SetItemGridAttributes()
	{
		item_grid.SetAttributes(_curr_menu_type, null, false);
	}


	public void Dismiss()
	{
		is_active 						= false;

		switch( _curr_menu_type )
		{
			case MENU_TYPE.P1_TOOLS_ITEMS:
				break;
			case MENU_TYPE.VIEW_ART:
				// Fades out the art layers too if the menu closes while viewing art, without the
				// pop sound.
				ExitArtViewerMode(false);
				break;
		}

		PT2.sound_g.PlayGlobalCommonSfx(121, 1f, 1f, 2);		// pop sound
		LeanTween.value(gameObject, _TweenMenuVisibility, 1f, 0f, ANIM_STANDARD_TIME).setUseEstimatedTime(true);
		item_grid.Dismiss();
		// Cleared last because ExitArtViewerMode sets it to badges.
		_curr_menu_type 				= MENU_TYPE.NONE;
	}


	void Update()
	{
		if( !is_active )
		{
			return;
		}

		// if Bart is talking, do not take input and return
		if( item_grid.bart_talk_timer > 0f )
		{
			item_grid.bart_talk_timer 	-= Time.unscaledDeltaTime;
			return;
		}

		// play out the animation time before allowing control
		if( _animation_time > 0f )
		{
			_animation_time				-= Time.unscaledDeltaTime;
			return;
		}
			
		// pause menu is summoning, for some reason
		if( PT2.director.control.START_PRESSED )
		{
			return;
		}

		// if we are in the art viewer, handle the input for that and return
		if( _curr_menu_type == MENU_TYPE.VIEW_ART )
		{
			// confirm and cam both zoom in on the art -- but limit check both
			if( PT2.director.control.CONFIRM_PRESSED || PT2.director.control.CAM_PRESSED )
			{
				ZoomOnArtUnlock();
			}
			// back to the scrolling menus system, we finished viewing the art
			else if( PT2.director.control.CANCEL_PRESSED )
			{
				ExitArtViewerMode(true);
			}
			// check if we're trying to pan over the art -- only able to do this in max zoom state
			else if( !PT2.director.control.IsControlStickDeadZone(0.05f, true) )
			{
				// Vertical pan range grows with zoom: a third of the limit at zoom 0, two thirds
				// at zoom 1, the full limit above. With a y limit of 34.5, zoom 0 allows about
				// ±11.5.
				float y_limit					= _ART_Y_LIM;
				if( _ART_CURR_ZOOM == 0 )
				{
					y_limit						*= 0.33334f;
				}
				if( _ART_CURR_ZOOM == 1 )
				{
					y_limit						*= 0.66667f;
				}

				// move the art to make it look like the panning is working even though we're not really zooming the zoom
				Vector3 new_art_pos				= item_grid.art_unlock.transform.localPosition + 0.5f * 
					new Vector3(-PT2.director.control.LEFT_RIGHT_AXIS, -PT2.director.control.UP_DOWN_AXIS, 0f);
				item_grid.art_unlock.transform.localPosition = new Vector3(
					Mathf.Clamp(new_art_pos.x, -_ART_X_LIM, _ART_X_LIM),
					Mathf.Clamp(new_art_pos.y, -y_limit, y_limit), 10f);
			}
			return;
		}

		// need to tell the item if what we're doing triggers Bart's comments
		if( _curr_menu_type == MENU_TYPE.P1_TOOLS_ITEMS )
		{
			item_grid.CheckForEquipRequest();
		}

		// general menu commands: you can switch screens from any image/file
		if( PT2.director.control.GRAB_PRESSED || PT2.director.control.CROUCH_PRESSED || PT2.director.control.NEXT_ITEM )
		{
			_HandleMenuChange(DIRECTION.RIGHT);
		}
		else if( PT2.director.control.SPRINT_PRESSED || PT2.director.control.CAM_PRESSED || PT2.director.control.PREV_ITEM )
		{
			_HandleMenuChange(DIRECTION.LEFT);
		}

		// item grid specific commands for swapping items, specific file manipulation (I/P inspector, card in wheel it...)
		else if( PT2.director.control.ALT_TOOL_PRESSED )
		{
			item_grid.HandleSwap();
		}
		else if( PT2.director.control.CONFIRM_PRESSED )
		{
			item_grid.HandleConfirm();
		}
		else if( PT2.director.control.CANCEL_PRESSED )
		{
			item_grid.HandleCancel();
		}

		// handle D-pad pad input
		else if( _control.DPAD_HAS_INPUT || _control.PULSE_HAS_INPUT )
		{
			if( _control.DPAD_D_PRESSED || _control.PULSE_DOWN )
			{
				item_grid.MoveCursor(DIRECTION.DOWN, true);
			}
			else if( _control.DPAD_U_PRESSED || _control.PULSE_UP )
			{
				item_grid.MoveCursor(DIRECTION.UP, true);
			}
			else if( _control.DPAD_L_PRESSED || _control.PULSE_LEFT )
			{
				item_grid.MoveCursor(DIRECTION.LEFT, true);
			}
			else if( _control.DPAD_R_PRESSED || _control.PULSE_RIGHT )
			{
				item_grid.MoveCursor(DIRECTION.RIGHT, true);
			}
		}
	}

	public void _HandleMenuChange(DIRECTION dir)
	{
		// An index of -1 blocks page scrolling entirely.
		if( _menu_array_index == -1 )
		{
			return;
		}

		// dismiss any sub-menus
		if( PT2.sub_commands.IsActive() )
		{
			PT2.sub_commands.Dismiss();
		}

		// back up the menu array index to compare to later
		int backup_menu_array_index				= _menu_array_index;

		// update array index for proper scrolling
		_menu_array_index 						+= (dir == DIRECTION.RIGHT) ? 1 : -1;
		// No wraparound: scrolling past either end stays put and plays the ding below.
		_menu_array_index 						= Mathf.Clamp(_menu_array_index, 0, _menu_array.Length - 1);
		
		// kick back if we went nowhere
		if( _menu_array_index == backup_menu_array_index )
		{
			PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);		// LEFT/RIGHT ding
		}

		// scroll if there is something to scroll to
		else
		{
			_curr_menu_type							= _menu_array[_menu_array_index];
			Summon(_curr_menu_type, SUMMON_STYLE.FROM_SIDE);
		}
	}

	// want to ensure certain animations don't get fiddled with, so lock out heavier input, too
	public void FreezeForAnimations(float duration)
	{
		// Only ever extends the lock, so a short freeze cannot cut a longer running one.
		_animation_time = (duration > _animation_time) ? duration : _animation_time;
		// Pausing and menus stay blocked 0.1 s longer than menu input.
		PT2.director.DisallowPausingAndMenus(duration + 0.1f);
	}

	// a fancy custom avatar thingy
	public void AvatarSetParent(Transform new_parent, Vector3 new_local_position)
	{
		if( new_parent == null )
		{
			_avatar_sprite.transform.parent = _FG_sprite.transform;
			_avatar_sprite.color = Color.clear;
		}
		else
		{
			_avatar_sprite.transform.parent = new_parent;
			_avatar_sprite.color = Color.white;
		}
		_avatar_sprite.transform.localPosition = new_local_position;
	}

	public void AvatarSetupColorSwap(GALE_PALETTLE_INDEX gale_palette_index, Color new_color)
	{
		// Column 1 of the copied texture holds the swap palette; the row is chosen by the palette
		// index. Changes show only after AvatarApplyColorSwap.
		_copy_texture.SetPixel(1, (int)gale_palette_index, new_color);
	}

	public void AvatarApplyColorSwap()
	{
		_copy_texture.Apply();
		_avatar_sprite.SetPalette(_copy_texture, true);
		_avatar_sprite.SetPaletteIndex(1);
	}
}
