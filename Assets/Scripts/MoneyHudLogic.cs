using UnityEngine;


/// <summary>
/// Currency counter that slides on screen, counts one step at a time toward the saved total, and
/// shows a running "+N" for recent gains.
/// </summary>
public class MoneyHudLogic : MonoBehaviour
{
	// VARIABLES AND REFERENCES
	static float MAX_ONSCREEN_TIME		= 4f;

	static Vector3 _OFFSCREEN_POS		= new Vector3(19.05f, 14f, 10f);
	static Vector3 _ONSCREEN_POS		= new Vector3(19.05f, 10.67f, 10f);
	static Vector3 _GET_TEXT_POS		= new Vector3(-0.61f, -0.4f, 0f);

	Transform 						_transform;
	SpriteRenderer 					_currency_graphic;
	Transform						_currency_graphic_transform;
	TMPro.TextMeshPro 				_text;
	TMPro.TextMeshPro				_new_get_text;
	SpriteRenderer 					_new_get_text_bg;

	float 							_update_timer;
	string							_number_format_string;
	int								_dest_display_amt;
	int								_curr_display_amt;
	int 							_new_get_amt;

	float							_NEW_GET_HOLD_TIME		= 2f;
	float							_new_get_timer;

	PickupLogic.PICKUP_CLASS		_last_pickup_class;

	bool							_is_onscreen;
	bool							_summoned_in_dialogue;
	float							_onscreen_timer;
	

	/*	. 
	 * 	init
	 * 	. 
	 */
	void Awake()
	{
		_transform = transform;
		foreach( Transform child in _transform )
		{
			if( child.name == "AmountDisplay" )
			{
				_text = child.GetComponent<TMPro.TextMeshPro>();
			}
			else if( child.name == "CurrencyGraphic" )
			{
				_currency_graphic_transform	= child;
				_currency_graphic = child.GetComponent<SpriteRenderer>();
			}
			else
			{
				_new_get_text 	= child.GetComponent<TMPro.TextMeshPro>();
				_new_get_text_bg = child.GetComponentInChildren<SpriteRenderer>();
			}
		}
		_is_onscreen = false;
		_transform.localPosition = _OFFSCREEN_POS;
	}


	/*	 . 
	 * 	hud functions
	 * 	 . */
	// this is a universal function that can be called by anything to fix up the hud -- can update graphic, but not always desireable
	// (like when referring to repeated talks with BartCoaches)
	public void UpdateGraphic(PickupLogic.PICKUP_CLASS pickup_class, int old_value_for_currency,
		bool do_number_scrolling, bool bring_on_screen = true)
	{
		// save the old displayed amount for tween effects
		_dest_display_amt 				= PT2.save_file.GetInt(10);		// money
		bool update_graphic				= false;
		if( _last_pickup_class != pickup_class )
		{
			// The count starts from the old value only when the pickup class changes; otherwise it
			// carries on from what is already showing.
			_curr_display_amt			= old_value_for_currency;
			// convert the money since we're updating the graphic
			update_graphic				= true;
		}

		_currency_graphic.sprite 		= PT2.sprite_lib.hud_sprites[54];		// always and only money post redo -- can globalize later?
		// Four zero-padded digits, so 42 shows as 0042.
		_number_format_string 			= "D4";

		// updating the number directly like this will force skip the scrolling 0's effect -- momentarily for bartcoaches
		if( !do_number_scrolling )
		{
			_curr_display_amt			= _dest_display_amt;
			_text.text					= _curr_display_amt.ToString(_number_format_string);
		}

		_last_pickup_class 				= pickup_class;

		// tween for cool animation effect
		if( update_graphic )
		{
			_currency_graphic_transform.localScale = 0.85f * Vector3.one;
			_currency_graphic.color 	= Color.clear;
			LeanTween.scale(_currency_graphic_transform.gameObject, 
				0.65f * Vector3.one, 0.1f).setUseEstimatedTime(true);
			LeanTween.color(_currency_graphic.gameObject, 
				Color.white, 0.1f).setUseEstimatedTime(true);
		}

		// sometimes we don't need to do this
		if( bring_on_screen )
		{
			BringOnScreen();
		}
	}

	// show a text hud for getting new money -- smaller and in bosdey and nothing else changes
	public void NewGetDisplay(int amount)
	{
		// display a new amount
		if( _new_get_timer > 3f )
		{
			_new_get_amt				= amount;
		}
		// add this to the old amount
		else
		{
			_new_get_amt				+= amount;
		}

		// Negative amounts already carry their own minus sign, and zero shows without a sign.
		_new_get_text.text				= ((_new_get_amt > 0) ? "+" : string.Empty) + _new_get_amt.ToString();
		_new_get_timer					= 0f;
		_new_get_text.alpha 			= 1f;
		_new_get_text.transform.localPosition = _GET_TEXT_POS;
		_new_get_text_bg.color 			= new Color(0f, 0f, 0f, 0.44f);
	}

	void _ManageNewGetDisplay()
	{
		// After hold time plus just over 1 s the fade is done and the timer stops advancing, which
		// also keeps later gains in the start-fresh branch.
		if( _new_get_timer > _NEW_GET_HOLD_TIME + 1.05f )
		{
			return;
		}

		_new_get_timer 					+= Time.unscaledDeltaTime;
		if( _new_get_timer < _NEW_GET_HOLD_TIME )
		{
			return;
		}

		// this makes the text shrink and go away
		float val_in_tween 				= 1f - Mathf.Clamp(_new_get_timer - _NEW_GET_HOLD_TIME, 0f, 1f);
		_new_get_text.alpha 			= val_in_tween;
		_new_get_text_bg.color 			= new Color(0f, 0f, 0f, 0.44f * val_in_tween);
		if( val_in_tween < 0.4f )
		{
			_new_get_text.transform.localPosition = Vector3.Lerp(_GET_TEXT_POS,
				_text.transform.localPosition, (0.4f - val_in_tween) / 0.4f);
		}


	}

	public void BringOnScreen()
	{
		// Each call restarts the 4 s display window even when the HUD is already on screen.
		_onscreen_timer 				= MAX_ONSCREEN_TIME;
		if( _is_onscreen )
		{
			return;
		}

		_is_onscreen 					= true;
		LeanTween.moveLocal(gameObject, _ONSCREEN_POS, 0.3f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);
	}

	public void GIS_ShowHud(PickupLogic.PICKUP_CLASS money_type)
	{
		UpdateGraphic(money_type, _curr_display_amt, false, true);
		_summoned_in_dialogue			= true;
	}

	public void GIS_ForceHudHide()
	{
		if( !_is_onscreen )
		{
			return;
		}

		_summoned_in_dialogue			= false;
		_is_onscreen 					= false;
		LeanTween.moveLocal(gameObject, _OFFSCREEN_POS, 0.3f).setEase(LeanTweenType.easeInQuad).setUseEstimatedTime(true);
	}

	/*	. 
	 * 	update
	 * 	. 
	 */
	void Update()
	{
		_ManageNewGetDisplay();

		// manage the current amount and the scrolling/update to the destination amount
		if( _curr_display_amt != _dest_display_amt )
		{
			_UpdateMoneyAmtDisplay();
		}

		// this is the lateupdate duties for animating the onscreen presence of the hud
		if( _is_onscreen )
		{
			_ManageOnScreenPresence();
		}
	}

	public void ForceSilent()
	{
		_curr_display_amt			= _dest_display_amt;
		transform.localPosition 	= _OFFSCREEN_POS;
	}

	// updated in update, don't update yourself per LELO
	void _UpdateMoneyAmtDisplay()
	{
		// manage display speed by directly counting up or down here
		_update_timer 					+= Time.unscaledDeltaTime;
		// One step every 25 ms, about 40 per second, so a change of 200 takes about 5 s to count
		// out.
		if( _update_timer < 0.025f )		// increment every X milliseconds to speed up money display
		{
			return;
		}

		_update_timer 					= 0f;
		_curr_display_amt 				+= (_curr_display_amt < _dest_display_amt) ? 1 : -1;
		_text.text						= _curr_display_amt.ToString(_number_format_string);
		// Counting keeps the HUD on screen until the count finishes.
		_onscreen_timer					= MAX_ONSCREEN_TIME;
		// The final step plays a different sound from the in-between steps.
		PT2.sound_g.PlayGlobalCommonSfx((_curr_display_amt == _dest_display_amt) ? 138 : 137, 1f, 1f, 2);		// a twong up sound
	}

	// update flow does not allow all action at the same time that LateUpdate does -- 
	void _ManageOnScreenPresence()
	{
		// leave the hud alone while the menu is open
		if( PT2.menu.is_active )
		{
			return;
		}

		// you can't turn this off in director, be it talking or not
		else if( PT2.director.is_directing )
		{
			// During directed scenes a HUD shown by dialogue stays up until hidden explicitly.
			if( _summoned_in_dialogue )
			{
				return;
			}
		}

		// this turns off both the ability to hide the hud when NOT in a dialogue
		else
		{
			// Outside directed scenes the dialogue flag is cleared so the normal timeout applies
			// again.
			_summoned_in_dialogue		= false;
		}


		_onscreen_timer 				-= Time.unscaledDeltaTime;
		if( _onscreen_timer <= 0f )
		{
			GIS_ForceHudHide();
		}
	}
}
