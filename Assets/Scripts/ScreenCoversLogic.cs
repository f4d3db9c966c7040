using UnityEngine;

/// <summary>
/// Covers drawn over the game on the GUI camera: the cinematic black bars, a coloured haze that
/// flashes over the whole screen, and the dummy player avatar shown on the game-over screen.
/// </summary>
public class ScreenCoversLogic : MonoBehaviour
{
	public enum MENU_GALE_ACTION
	{
		SHOW_GALE_FALLING,
		FADE_GALE_OUT,
	}

	// Half the height and width of the GUI camera's view, in its units.
	const float HALF_SCREEN_HEIGHT = 11.25f;
	const float HALF_SCREEN_WIDTH = 20f;

	Transform _transform;
	SpriteRenderer _bar_top;
	SpriteRenderer _bar_bottom;
	SpriteRenderer _haze;
	SpriteRenderer _menu_gale_sprite;
	DPSpritePalette _menu_gale_palette;

	// Fraction of each half of the screen the bars cover (0 none, 1 all).
	float _bar_ratio, _bar_ratio_from, _bar_ratio_to;
	float _bar_alpha, _bar_alpha_from, _bar_alpha_to;

	Color _haze_color;
	float _haze_peak_alpha;
	float _haze_hold_time;
	float _haze_trans_time;

	void Awake()
	{
		_transform = transform;
		foreach (Transform child in _transform)
		{
			if (child.name == "BlackBarTop") { _bar_top = child.GetComponent<SpriteRenderer>(); }
			else if (child.name == "BlackBarBottom") { _bar_bottom = child.GetComponent<SpriteRenderer>(); }
			else if (child.name == "Haze") { _haze = child.GetComponent<SpriteRenderer>(); }
			else if (child.name == "MenuGale") { _menu_gale_sprite = child.GetComponent<SpriteRenderer>(); }
		}
		// A scene without the covers gets plain ones.
		if (_bar_top == null) { _bar_top = _CreateCover( "BlackBarTop", 90 ); }
		if (_bar_bottom == null) { _bar_bottom = _CreateCover( "BlackBarBottom", 90 ); }
		if (_haze == null) { _haze = _CreateCover( "Haze", 80 ); }
		if (_menu_gale_sprite == null) { _menu_gale_sprite = _CreateCover( "MenuGale", 95 ); }
		_menu_gale_palette = _menu_gale_sprite.GetComponent<DPSpritePalette>();
		if (_menu_gale_palette == null)
		{
			_menu_gale_palette = _menu_gale_sprite.gameObject.AddComponent<DPSpritePalette>();
		}

		_haze.transform.localScale = new Vector3( 2f * HALF_SCREEN_WIDTH, 2f * HALF_SCREEN_HEIGHT, 1f );
		_haze.enabled = false;
		_menu_gale_sprite.transform.localScale = Vector3.one;
		_menu_gale_sprite.enabled = false;
		_bar_ratio = 0f;
		_bar_alpha = 1f;
		_PlaceBars();
	}

	SpriteRenderer _CreateCover( string cover_name, int sort_order )
	{
		GameObject cover = new GameObject( cover_name );
		cover.transform.parent = transform;
		cover.transform.localPosition = Vector3.zero;
		SpriteRenderer sprite = cover.AddComponent<SpriteRenderer>();
		sprite.sprite = Sprite.Create( new Texture2D( 1, 1 ), new Rect( 0f, 0f, 1f, 1f ), new Vector2( 0.5f, 0.5f ), 1f );
		sprite.sortingLayerID = GL.sort_layer_ui_elements;
		sprite.sortingOrder = sort_order;
		return sprite;
	}

	#region Black bars
	/// <summary>
	/// Moves the bars to cover the ratio of each half of the screen (0.2 for cutscenes, over 1
	/// for a fully black screen), fading them to the alpha, over the time with the ease.
	/// </summary>
	public void BlackBarsMove( float ratio, float time, float alpha, LeanTweenType tween_type )
	{
		LeanTween.cancel( _bar_top.gameObject );
		_bar_ratio_from = _bar_ratio;
		_bar_ratio_to = ratio;
		_bar_alpha_from = _bar_ratio > 0f ? _bar_alpha : alpha;
		_bar_alpha_to = alpha;
		if (time <= 0f)
		{
			_BarsTween( 1f );
			return;
		}
		LeanTween.value( _bar_top.gameObject, _BarsTween, 0f, 1f, time ).setEase( tween_type ).setUseEstimatedTime( true );
	}

	public void CancelBlackBars()
	{
		LeanTween.cancel( _bar_top.gameObject );
		_bar_ratio = 0f;
		_PlaceBars();
	}

	void _BarsTween( float time_in_tween )
	{
		_bar_ratio = Mathf.LerpUnclamped( _bar_ratio_from, _bar_ratio_to, time_in_tween );
		_bar_alpha = Mathf.Lerp( _bar_alpha_from, _bar_alpha_to, time_in_tween );
		_PlaceBars();
	}

	void _PlaceBars()
	{
		float bar_height = Mathf.Max( 0f, _bar_ratio ) * HALF_SCREEN_HEIGHT;
		Vector3 bar_scale = new Vector3( 2f * HALF_SCREEN_WIDTH, bar_height, 1f );
		_bar_top.transform.localScale = bar_scale;
		_bar_bottom.transform.localScale = bar_scale;
		// Each bar hangs in from its screen edge.
		_bar_top.transform.localPosition = new Vector3( 0f, HALF_SCREEN_HEIGHT - 0.5f * bar_height, 0f );
		_bar_bottom.transform.localPosition = new Vector3( 0f, -HALF_SCREEN_HEIGHT + 0.5f * bar_height, 0f );
		Color bar_color = new Color( 0f, 0f, 0f, _bar_alpha );
		_bar_top.color = bar_color;
		_bar_bottom.color = bar_color;
		_bar_top.enabled = _bar_bottom.enabled = bar_height > 0f;
	}
	#endregion

	#region Haze
	/// <summary>
	/// Washes the screen in the colour: up to the peak alpha over trans_in seconds, held for
	/// hold_time, then back out over trans_in again.
	/// </summary>
	public void HazeScreen( string hex_color, float peak_alpha, float trans_in, float hold_time )
	{
		LeanTween.cancel( _haze.gameObject );
		_haze_color = GL.C_HexToColor( hex_color );
		_haze_peak_alpha = peak_alpha;
		_haze_hold_time = hold_time;
		_haze_trans_time = Mathf.Max( 0.01f, trans_in );
		_haze.enabled = true;
		LeanTween.value( _haze.gameObject, _HazeInTween, 0f, 1f, _haze_trans_time ).setUseEstimatedTime( true ).setOnComplete( _HazeHold );
	}

	public void CancelHazeScreen()
	{
		LeanTween.cancel( _haze.gameObject );
		_haze.enabled = false;
	}

	void _HazeInTween( float time_in_tween )
	{
		_haze.color = new Color( _haze_color.r, _haze_color.g, _haze_color.b, _haze_peak_alpha * time_in_tween );
	}

	void _HazeHold()
	{
		LeanTween.value( _haze.gameObject, _HazeOutTween, 0f, 1f, _haze_trans_time ).setDelay( _haze_hold_time ).setUseEstimatedTime( true ).setOnComplete( CancelHazeScreen );
	}

	void _HazeOutTween( float time_in_tween )
	{
		_haze.color = new Color( _haze_color.r, _haze_color.g, _haze_color.b, _haze_peak_alpha * (1f - time_in_tween) );
	}
	#endregion

	#region Menu avatar
	/// <summary>
	/// The game-over avatar: it drops in from above the screen's middle, or fades away when the
	/// game carries on.
	/// </summary>
	public void AnimateMenuGale( MENU_GALE_ACTION action )
	{
		LeanTween.cancel( _menu_gale_sprite.gameObject );
		if (action == MENU_GALE_ACTION.SHOW_GALE_FALLING)
		{
			_menu_gale_sprite.enabled = true;
			_menu_gale_palette.color = Color.white;
			_menu_gale_sprite.color = Color.white;
			_menu_gale_sprite.transform.localPosition = new Vector3( 0f, HALF_SCREEN_HEIGHT, -1f );
			LeanTween.moveLocal( _menu_gale_sprite.gameObject, new Vector3( 0f, 0f, -1f ), 1f ).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true );
		}
		else
		{
			LeanTween.value( _menu_gale_sprite.gameObject, _MenuGaleFadeTween, 1f, 0f, 1f ).setUseEstimatedTime( true ).setOnComplete( _DisableMenuGaleSprite );
		}
	}

	void _MenuGaleFadeTween( float alpha )
	{
		Color faded = new Color( 1f, 1f, 1f, alpha );
		_menu_gale_sprite.color = faded;
		_menu_gale_palette.color = faded;
	}

	public void _DisableMenuGaleSprite()
	{
		LeanTween.cancel( _menu_gale_sprite.gameObject );
		_menu_gale_sprite.enabled = false;
	}

	/// <summary>
	/// The avatar wears the player's current colours (their palette texture).
	/// </summary>
	public void UpdateDummyAvatar( Texture2D palette_texture )
	{
		_menu_gale_palette.SetPalette( palette_texture, true );
		_menu_gale_palette.SetPaletteIndex( 1 );
	}
	#endregion
}
