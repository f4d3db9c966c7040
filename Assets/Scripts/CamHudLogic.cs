/*
 * Shows a camera zoom icon and dims it whenever the camera cannot change. The fields are static so
 * the static methods work without a reference, and they hold the last awakened instance.
 * FixedUpdate chooses the icon from the camera's zoom settings. JuiceCamHud shakes or wobbles the
 * icon, and OnScreen slides it between two heights.
 */
using UnityEngine;

public class CamHudLogic : MonoBehaviour {

    /// <summary>
    /// Static and shared, so it is set by whichever instance ran Awake last.
    /// </summary>
    private static SpriteRenderer _sprite;
    private Color  _inactive_color;

    private static Transform _transform;

    // Use this for initialization
    void Awake() {
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        // Plain white at half alpha marks the icon as unavailable.
        _inactive_color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
    }

    public static void JuiceCamHud(bool shake) {
        if (shake) {
            PT2.juicer.J_ShakeAdvanced(_sprite.transform);
        }
        else {
            PT2.juicer.J_TimeFree_ScaleSineWobble(_sprite.transform, Vector3.one, 0.45f, 0.15f, 1, 2, true,
                LeanTweenType.linear, null, 0.0f, 0.0f);
        }
    }

    public static void OnScreen(bool is_on_screen) {
        if (is_on_screen) {
            // On screen the icon sits at y -11; off screen it is at -16 with the same x and z.
            _transform.localPosition = new Vector3(-20.5f, -11f, 10f);
        }
        else {
            _transform.localPosition = new Vector3(-20.5f, -16f, 10f);
        }
    }

    void FixedUpdate() {
		if (!PT2.camera_control.CamCanChange ()) {
            _sprite.color = _inactive_color;
            return;
        }
        else {
            _sprite.color = Color.white;
        }

        
        // Any _no_zoom value other than -1 shows a fixed icon and skips zoom-based selection.
        if (PT2.camera_control._no_zoom != -1) {
            _sprite.sprite = PT2.sprite_lib.hud_sprites[75];
            return;
        }

		int zoom_index = PT2.camera_control._zoom_config_index;
		int useable_configs = PT2.camera_control._useable_zoom_configurations;

		// Example: with 3 usable configs and index 1, icon 79 is shown. Any other config count
		// leaves the sprite unchanged.
		if (useable_configs == 2) {
			if (zoom_index == 0) {
				_sprite.sprite = PT2.sprite_lib.hud_sprites [76];
			} else {
				_sprite.sprite = PT2.sprite_lib.hud_sprites [78];
			}
		}
		if (useable_configs == 3) {
			if (zoom_index == 0) {
				_sprite.sprite = PT2.sprite_lib.hud_sprites [77];
			} else if (zoom_index == 1) {
				_sprite.sprite = PT2.sprite_lib.hud_sprites [79];
			} else { // zoom_index == 2
				_sprite.sprite = PT2.sprite_lib.hud_sprites [80];
			}
		}
	}   
}
