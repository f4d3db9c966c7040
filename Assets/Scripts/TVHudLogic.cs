using UnityEngine;

/// <summary>
/// The covers in front of the whole picture: the black screen used for every level change and
/// the darkened pause screen. FadeToBlack's callback is what loads the next level, so it is
/// always called once the screen is black, even when another fade cuts in first.
/// </summary>
public class TVHudLogic : MonoBehaviour
{
	Transform _transform;
	SpriteRenderer _screen;
	SpriteRenderer _pause_screen;
	GameObject _pause_text;

	float _screen_alpha;
	float _pause_alpha;
	float _master_alpha = 1f;

	// Waiting for the screen to turn black.
	System.Action _on_black_callback;
	System.Action _on_clear_callback;

	float _fade_from, _fade_to;
	float _master_from, _master_to;
	float _pause_from, _pause_to;

	void Awake()
	{
		_transform = transform;
		foreach (Transform child in _transform)
		{
			if (child.name == "Screen")
			{
				_screen = child.GetComponent<SpriteRenderer>();
			}
			else if (child.name == "PauseScreen")
			{
				_pause_screen = child.GetComponent<SpriteRenderer>();
			}
			else if (child.name == "PauseText")
			{
				_pause_text = child.gameObject;
			}
		}
		// A scene without the covers gets plain ones, drawn over everything.
		if (_screen == null)
		{
			_screen = _CreateCover( "Screen", 200 );
		}
		if (_pause_screen == null)
		{
			_pause_screen = _CreateCover( "PauseScreen", 199 );
		}
		if (_pause_text == null)
		{
			_pause_text = new GameObject( "PauseText" );
			_pause_text.transform.parent = _transform;
		}
		_pause_text.SetActive( false );

		_screen_alpha = 0f;
		_pause_alpha = 0f;
		_ApplyAlphas();
	}

	SpriteRenderer _CreateCover( string cover_name, int sort_order )
	{
		GameObject cover = new GameObject( cover_name );
		cover.transform.parent = _transform;
		cover.transform.localPosition = Vector3.zero;
		// Large enough to cover any view the camera can zoom out to.
		cover.transform.localScale = new Vector3( 100f, 100f, 1f );
		SpriteRenderer sprite = cover.AddComponent<SpriteRenderer>();
		sprite.sprite = Sprite.Create( new Texture2D( 1, 1 ), new Rect( 0f, 0f, 1f, 1f ), new Vector2( 0.5f, 0.5f ), 1f );
		sprite.sortingLayerID = GL.sort_layer_ui_elements;
		sprite.sortingOrder = sort_order;
		return sprite;
	}

	void _ApplyAlphas()
	{
		_screen.color = new Color( 0f, 0f, 0f, _screen_alpha * _master_alpha );
		_screen.enabled = _screen_alpha * _master_alpha > 0f;
		_pause_screen.color = new Color( 0f, 0f, 0f, _pause_alpha * _master_alpha );
		_pause_screen.enabled = _pause_alpha * _master_alpha > 0f;
	}

	#region Fades
	/// <summary>
	/// Fades the screen to black over the time, then calls the callback (null is allowed).
	/// zoom_in closes the black in from the edges as it fades.
	/// </summary>
	public void FadeToBlack( System.Action callback_when_black, float time_to_fade, bool zoom_in = false )
	{
		_FinishPendingFades();
		_on_black_callback = callback_when_black;
		_fade_from = _screen_alpha;
		_fade_to = 1f;
		_screen.transform.localScale = zoom_in ? new Vector3( 300f, 300f, 1f ) : new Vector3( 100f, 100f, 1f );
		if (time_to_fade <= 0f)
		{
			_ScreenFadeTween( 1f );
			_FadeToBlackComplete();
			return;
		}
		LeanTween.value( _screen.gameObject, _ScreenFadeTween, 0f, 1f, time_to_fade ).setUseEstimatedTime( true ).setOnComplete( _FadeToBlackComplete );
		if (zoom_in)
		{
			LeanTween.scale( _screen.gameObject, new Vector3( 100f, 100f, 1f ), time_to_fade ).setEase( LeanTweenType.easeOutQuad ).setUseEstimatedTime( true );
		}
	}

	public void FadeToClear( float time_to_fade, System.Action callback_when_clear = null )
	{
		_FinishPendingFades();
		_on_clear_callback = callback_when_clear;
		_screen.transform.localScale = new Vector3( 100f, 100f, 1f );
		_fade_from = _screen_alpha;
		_fade_to = 0f;
		if (time_to_fade <= 0f)
		{
			_ScreenFadeTween( 1f );
			_FadeToClearComplete();
			return;
		}
		LeanTween.value( _screen.gameObject, _ScreenFadeTween, 0f, 1f, time_to_fade ).setUseEstimatedTime( true ).setOnComplete( _FadeToClearComplete );
	}

	/// <summary>
	/// A new fade cutting in ends the old one at its goal first, so its callback still runs.
	/// </summary>
	void _FinishPendingFades()
	{
		LeanTween.cancel( _screen.gameObject );
		if (_on_black_callback != null)
		{
			_ScreenFadeTween( 1f );
			_FadeToBlackComplete();
		}
		if (_on_clear_callback != null)
		{
			_FadeToClearComplete();
		}
	}

	void _ScreenFadeTween( float time_in_tween )
	{
		_screen_alpha = Mathf.Lerp( _fade_from, _fade_to, time_in_tween );
		_ApplyAlphas();
	}

	void _FadeToBlackComplete()
	{
		_screen_alpha = 1f;
		_ApplyAlphas();
		System.Action callback = _on_black_callback;
		// Cleared first: the callback itself usually starts the fade back to clear.
		_on_black_callback = null;
		if (callback != null)
		{
			callback();
		}
	}

	void _FadeToClearComplete()
	{
		_screen_alpha = 0f;
		_ApplyAlphas();
		System.Action callback = _on_clear_callback;
		_on_clear_callback = null;
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Sets the black screen's alpha at once, stopping any fade (its callback is dropped).
	/// </summary>
	public void DirectSetScreen( float alpha )
	{
		LeanTween.cancel( _screen.gameObject );
		_on_black_callback = null;
		_on_clear_callback = null;
		_screen.transform.localScale = new Vector3( 100f, 100f, 1f );
		_screen_alpha = alpha;
		_ApplyAlphas();
	}

	/// <summary>
	/// Back at the title: no fade left running, the picture clear and no pause screen.
	/// </summary>
	public void EnsureClearnessForOpening()
	{
		LeanTween.cancel( gameObject );
		LeanTween.cancel( _pause_screen.gameObject );
		DirectSetScreen( 0f );
		_master_alpha = 1f;
		_pause_alpha = 0f;
		_pause_text.SetActive( false );
		_ApplyAlphas();
	}
	#endregion

	#region Pause screen and master
	/// <summary>
	/// Darkens (or clears) the picture behind a pause or options screen to the given alpha and shows
	/// (or hides) the options text on it, with or without the paused label.
	/// </summary>
	public void AppearPauseScreen( bool appear, bool show_paused_text, float alpha )
	{
		LeanTween.cancel( _pause_screen.gameObject );
		_pause_from = _pause_alpha;
		_pause_to = appear ? alpha : 0f;
		_pause_text.SetActive( appear && show_paused_text );
		PT2.director.options_text.gameObject.SetActive( appear );
		LeanTween.value( _pause_screen.gameObject, _PauseScreenTween, 0f, 1f, 0.125f ).setUseEstimatedTime( true );
	}

	void _PauseScreenTween( float time_in_tween )
	{
		_pause_alpha = Mathf.Lerp( _pause_from, _pause_to, time_in_tween );
		_ApplyAlphas();
	}

	/// <summary>
	/// Brings the covers back in after a menu hid them.
	/// </summary>
	public void TvHudMaster_FadeIn( float time_to_fade = 0.125f )
	{
		_MasterFade( 1f, time_to_fade );
	}

	/// <summary>
	/// Hides the covers (while the menu is up), keeping their own alphas for later.
	/// </summary>
	public void TvHudMaster_FadeOut( float time_to_fade )
	{
		_MasterFade( 0f, time_to_fade );
	}

	void _MasterFade( float goal_alpha, float time_to_fade )
	{
		LeanTween.cancel( gameObject );
		_master_from = _master_alpha;
		_master_to = goal_alpha;
		if (time_to_fade <= 0f)
		{
			_MasterTween( 1f );
			return;
		}
		LeanTween.value( gameObject, _MasterTween, 0f, 1f, time_to_fade ).setUseEstimatedTime( true );
	}

	void _MasterTween( float time_in_tween )
	{
		_master_alpha = Mathf.Lerp( _master_from, _master_to, time_in_tween );
		_ApplyAlphas();
	}
	#endregion
}
