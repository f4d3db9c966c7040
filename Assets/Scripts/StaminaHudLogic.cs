using System;
using UnityEngine;

/// <summary>
/// The stamina bar under the heart. Its frame is as long as the maximum stamina and the bar
/// inside follows the current stamina, turning red when too low for an action.
/// </summary>
public class StaminaHudLogic : MonoBehaviour {

    // Transforms
    private Transform _transform;
    private Transform _bar_graphic_transform;
    private SpriteRenderer _bar_graphic;
    private Transform _holder_graphic_transform;
    private SpriteRenderer _holder_graphic;

    // One unit of bar length per this much stamina.
    const float STAMINA_PER_UNIT = 25f;
    // Below this the bar shows red, matching the player's STAMINA_ACTION_LIMIT.
    const float LOW_STAMINA = 25f;

    float   _max_stamina = 100f;
    float   _shown_stamina = 100f;
    float   _goal_stamina = 100f;
    Color   _bar_color;
    Color   _low_bar_color;
    Color   _flash_color;
    float   _flash_time;

	void Awake() {
        _bar_color = GL.C_HexToColor("5ec74a", 255);
        _low_bar_color = GL.C_HexToColor("e95050", 255);

        _transform = transform;

		foreach( Transform child in _transform ) {
			if (child.name == "StaminaBar") {
				_bar_graphic_transform = child;
				_bar_graphic = child.GetComponent<SpriteRenderer>();
			}
            else if (child.name == "StaminaBarHolder") {
                _holder_graphic_transform = child;
                _holder_graphic = child.GetComponent<SpriteRenderer>();
            }
		}
        // A scene without the bar's graphics gets plain ones.
        if (_bar_graphic == null) {
            _bar_graphic = _CreateGraphic("StaminaBar", 1);
            _bar_graphic_transform = _bar_graphic.transform;
        }
        if (_holder_graphic == null) {
            _holder_graphic = _CreateGraphic("StaminaBarHolder", 0);
            _holder_graphic_transform = _holder_graphic.transform;
        }
        _RenderBar();
	}

    private SpriteRenderer _CreateGraphic(string graphic_name, int sort_order) {
        GameObject graphic = new GameObject(graphic_name);
        graphic.transform.parent = transform;
        graphic.transform.localPosition = Vector3.zero;
        SpriteRenderer sprite = graphic.AddComponent<SpriteRenderer>();
        sprite.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0f, 0.5f), 1f);
        sprite.sortingLayerID = GL.sort_layer_ui_elements;
        sprite.sortingOrder = sort_order;
        return sprite;
    }

    void Update() {
        // Unscaled time, so the bar still settles while the menu has the game paused.
        if (_shown_stamina != _goal_stamina) {
            // Drains and refills at up to 200 stamina a second.
            _shown_stamina = Mathf.MoveTowards(_shown_stamina, _goal_stamina, 200f * Time.unscaledDeltaTime);
        }
        if (_flash_time > 0f) {
            _flash_time -= Time.unscaledDeltaTime;
        }
        _RenderBar();
    }

    private void _RenderBar() {
        _holder_graphic_transform.localScale = new Vector3(_max_stamina / STAMINA_PER_UNIT + 0.25f, 0.5f, 1f);
        _holder_graphic_transform.localPosition = new Vector3(-0.125f, 0f, 0f);
        float ratio = _max_stamina <= 0f ? 0f : Mathf.Clamp01(_shown_stamina / _max_stamina);
        _bar_graphic_transform.localScale = new Vector3(ratio * _max_stamina / STAMINA_PER_UNIT, 0.25f, 1f);

        Color color = (_goal_stamina < LOW_STAMINA) ? _low_bar_color : _bar_color;
        if (_flash_time > 0f) {
            // Blinks between the flash colour and the bar colour eight times a second.
            color = (Mathf.FloorToInt(_flash_time * 16f) % 2 == 0) ? _flash_color : color;
        }
        _bar_graphic.color = color;
    }

    /// <summary>
    /// New maximum (a new file or an upgrade): the bar is shown full at once.
    /// </summary>
    public void J_InitializeStaminaHud(float max_stamina) {
        _max_stamina = max_stamina;
        _goal_stamina = _shown_stamina = max_stamina;
        _RenderBar();
    }

    public void J_SetCurrentStamina(float current_stamina) {
        _goal_stamina = current_stamina;
    }

    /// <summary>
    /// Not enough stamina for what was tried: the bar blinks red.
    /// </summary>
    public void J_FlashStaminaBar() {
        _flash_color = Color.white;
        _flash_time = 0.5f;
        PT2.juicer.J_ShakeZero(_transform, 0.25f, 0.0625f, LeanTweenType.linear);
    }

    public void J_StaminaHeal() {
        _flash_color = Color.white;
        _flash_time = 0.25f;
        _goal_stamina = PT2.gale_interacter.stats.stamina;
        PT2.juicer.J_ScaleSineWobble(_bar_graphic_transform, 0.25f, 0.15f, 2);
    }

    /// <summary>
    /// Eating from the menu happens while paused: the bar jumps to the new values.
    /// </summary>
    public void FromMenu_ForceUpdate() {
        _max_stamina = PT2.gale_interacter.stats.max_stamina;
        _goal_stamina = _shown_stamina = PT2.gale_interacter.stats.stamina;
        _RenderBar();
    }

    /// <summary>
    /// A stamina upgrade: the frame grows to the new maximum with a spin, like the heart's.
    /// </summary>
    public void J_UpgradeFX() {
        PT2.sound_g.PlayGlobalCommonSfx(185, 1f, 1f, 2);
        _max_stamina = PT2.gale_interacter.stats.max_stamina;
        _flash_color = GL.C_HexToColor("ffffb2", 255);
        _flash_time = 1.5f;
        LeanTween.scale(_transform.gameObject, 1.5f * Vector3.one, 0.5f).setUseEstimatedTime(true).setOnComplete(_UpgradeFX_step1);
        PT2.screen_covers.HazeScreen("b2ffb2", 1f, 0.75f, 1f);
        // Locks pausing for the 0.5 s grow and 0.25 s shrink.
        PT2.director.DisallowPausingAndMenus(1f);
    }

    private void _UpgradeFX_step1() {
        LeanTween.scale(_transform.gameObject, Vector3.one, 0.25f).setUseEstimatedTime(true);
    }

    public void OnScreen(bool is_on_screen) {
        if (is_on_screen) {
            _transform.localPosition = new Vector3(-18f, 9.9f, 10f);
        }
        else {
            _transform.localPosition = new Vector3(-18f, 19.55f, 10f);
        }
    }
}
