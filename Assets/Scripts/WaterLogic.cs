/// <summary>
/// Builds a rectangular body of water. SetWater sizes the trigger box, lays out a fill tile and a
/// row of animated surface tiles along the top edge, and picks behaviour per type. Colliders
/// entering the trigger spawn pooled ripple circles, limited in total and per collider. Only the
/// acid type leaves the component enabled, so only acid runs FixedUpdate, which periodically hits a
/// player inside the box. Awake must run before SetWater, because SetWater uses the collider.
/// </summary>
public class WaterLogic : UnityEngine.MonoBehaviour {
    private WaterLogic.WATER_TYPE _type;
    private UnityEngine.Transform _transform;
    private UnityEngine.BoxCollider2D _box;
    private float _wait_time;
    private float _surface_y_pos;
    public UnityEngine.Color _water_splash_color;
    public string _water_splash_color_string;
    private string _fg_sort_layer_name;
    private int _fg_sort_number;
    private bool _water_moves;
    private bool _create_water_circles;
    private float _acid_wait_time;

    public static string default_water_surface_color = "649ea8";
    public static string default_water_splash_color = "91dfe0";
    public static string effects_water_sort_layer = "fg_tiles";
    /// <summary>
    /// SetWater raises this to the highest foreground sort number any water has used so far; this
    /// class never lowers it.
    /// </summary>
    public static int effects_water_sort_num = 100;
    /// <summary>
    /// Counts ripple circles per collider across all water instances; OnTriggerEnter2D stops at 2
    /// per collider, and this class only adds and increments entries.
    /// </summary>
    public static System.Collections.Generic.Dictionary<UnityEngine.Collider2D, int> colliders_with_circles = new System.Collections.Generic.Dictionary<UnityEngine.Collider2D, int>();

    private enum WATER_TYPE : int {
        P1_CLEAR_WATER = 0,
        P1_WAVY_WATER = 1,
        P1_STILL_WATER = 2,
        P1_ACID_WATER = 3,
    }

    private void Awake() {
        _transform = base.transform;
        _box = base.GetComponent<UnityEngine.BoxCollider2D>();
    }

    /// <summary>
    /// water_type_enum must be a WATER_TYPE member name, or Enum.Parse throws. surface_sort_fg and
    /// surface_sort_bg take the form "layer,number"; null keeps fg_tiles,100 and bg_tiles,1. width
    /// must be a multiple of 4 * scale_x, or that multiple plus 2 when corner_type is nonzero.
    /// </summary>
    public void SetWater(string water_type_enum, float width, float height, float water_anim_spd, float scale_x, string surface_color_string, string splash_color_string, string fill_color_string, string fill_name = null, float fill_alpha = 0.5f, string surface_sort_fg = null, string surface_sort_bg = null, bool water_moves = false, int corner_type = 0, bool gfx_only = false, bool fill_all_bright = false) {
        bool has_corners = corner_type != 0;
        _type = (WaterLogic.WATER_TYPE)System.Enum.Parse(typeof(WaterLogic.WATER_TYPE), water_type_enum);
        _box.size = new UnityEngine.Vector2(width, height);
        _water_moves = water_moves;
        // gfx_only water goes on the ignore layer and gets no foreground surface tiles.
        base.gameObject.layer = gfx_only ? GL.num_layer_IGNORE : GL.num_layer_WATER;
        string bg_sort_layer_name = "bg_tiles";
        int bg_sort_number = 1;
        _fg_sort_layer_name = "fg_tiles";
        _fg_sort_number = 100;
        if (surface_sort_bg != null) {
            // Example: "bg_tiles,5" gives layer bg_tiles and number 5. A string without a comma
            // fails at the index, and a non-numeric number fails in int.Parse.
            string[] bg_parts = surface_sort_bg.Split(new char[]{','});
            bg_sort_layer_name = bg_parts[0];
            bg_sort_number = int.Parse(bg_parts[1]);
        }
        if (surface_sort_fg != null) {
            string[] fg_parts = surface_sort_fg.Split(new char[]{','});
            _fg_sort_layer_name = fg_parts[0];
            _fg_sort_number = int.Parse(fg_parts[1]);
        }
        if (_fg_sort_number > effects_water_sort_num) {
            effects_water_sort_num = _fg_sort_number;
        }
        if (_fg_sort_layer_name == "fg_tiles") {
            effects_water_sort_layer = _fg_sort_layer_name;
        }
        float tile_width = 0f;
        int bg_tile_anim = 0;
        int fg_tile_anim = 0;
        int corner_fg_anim = corner_type == 1 ? 8 : -8;
        int corner_bg_anim = 9;
        _water_splash_color = UnityEngine.Color.white;
        // Every type uses 4-unit tiles scaled by scale_x; only acid sets enabled to true, which is
        // what lets FixedUpdate run.
        switch (_type) {
        case WaterLogic.WATER_TYPE.P1_CLEAR_WATER:
            tile_width = 4f * scale_x;
            bg_tile_anim = 1;
            fg_tile_anim = 3;
            _create_water_circles = true;
            base.enabled = false;
            break;
        case WaterLogic.WATER_TYPE.P1_WAVY_WATER:
            tile_width = 4f * scale_x;
            bg_tile_anim = 1;
            fg_tile_anim = 2;
            _create_water_circles = false;
            base.enabled = false;
            break;
        case WaterLogic.WATER_TYPE.P1_STILL_WATER:
            tile_width = 4f * scale_x;
            bg_tile_anim = 10;
            fg_tile_anim = 11;
            _create_water_circles = true;
            base.enabled = false;
            break;
        case WaterLogic.WATER_TYPE.P1_ACID_WATER:
            tile_width = 4f * scale_x;
            bg_tile_anim = 1;
            fg_tile_anim = 3;
            _create_water_circles = true;
            base.enabled = true;
            break;
        }
        // The fill covers the whole box one sort step below the surface tiles and sits 0.01 lower;
        // fill_name lets the director look it up by name.
        if (fill_alpha > 0f) {
            AnimatedTileLogic fill_tile = PT2.level_builder.GetAnimatedTile(_transform.position);
            if (fill_name != null) {
                PT2.director.name_transform_map[fill_name] = fill_tile._transform;
            }
            fill_tile.Set(0, -1, -1, _fg_sort_layer_name, _fg_sort_number - 1, GL.C_HexToColor(fill_color_string, 255), fill_alpha, 0f, width, height, fill_all_bright, 1f);
            fill_tile._transform.parent = _transform;
            fill_tile._transform.localPosition = new UnityEngine.Vector3(0f, -0.01f, 0f);
        }
        UnityEngine.Color surface_color = GL.C_HexToColor(surface_color_string, 255);
        _water_splash_color_string = splash_color_string;
        _water_splash_color = GL.C_HexToColor(_water_splash_color_string, 255);
        // Example: width 12 with scale_x 1 gives remainder 0 and passes. Width 14 passes only with
        // corners, since 14 % 4 = 2 and the corner pair takes those 2 units.
        float remainder = width % tile_width;
        if (has_corners) {
            remainder -= 2f;
        }
        if (UnityEngine.Mathf.Abs(remainder) > 0.01f) {
            throw new System.Exception("WATER TYPE '" + _type.ToString() + "' can not be used with the requested width of " + width + " and scale_x of " + scale_x + " / Remainder: " + remainder);
        }
        int tile_count = (int)(width / tile_width);
        // This is the centre of the first tile. For width 12 at x = 0, start_x = -6 + 2 = -4,
        // giving tiles at -4, 0 and 4. With corners and width 14, start_x = -7 + 2 + 1 = -4,
        // leaving one unit free at each end.
        float start_x = _transform.position.x - width / 2f + 0.5f * tile_width;
        if (has_corners) {
            start_x++;
        }
        // Surface tiles sit on the top edge of the box.
        _surface_y_pos = base.transform.position.y + height / 2f;
        for (int idx = 0; idx < tile_count; idx++) {
            AnimatedTileLogic bg_tile = PT2.level_builder.GetAnimatedTile(new UnityEngine.Vector3(start_x + idx * tile_width, _surface_y_pos, 0f));
            bg_tile.Set(bg_tile_anim, -1, -1, bg_sort_layer_name, bg_sort_number, surface_color, 1f, 0f, scale_x, 1f, true, water_anim_spd);
            bg_tile._transform.parent = _transform;
            if (!gfx_only) {
                AnimatedTileLogic fg_tile = PT2.level_builder.GetAnimatedTile(new UnityEngine.Vector3(start_x + idx * tile_width, _surface_y_pos, 0f));
                fg_tile.Set(fg_tile_anim, -1, -1, _fg_sort_layer_name, _fg_sort_number, surface_color, 1f, 0f, scale_x, 1f, true, water_anim_spd);
                fg_tile._transform.parent = _transform;
            }
        }
        // The corners fill those end units: for width 14 at x = 0 they are centred at -6.5 and
        // 6.5. The left pair uses an x scale of -1 to mirror the right.
        if (has_corners) {
            AnimatedTileLogic corner_bg = PT2.level_builder.GetAnimatedTile(new UnityEngine.Vector3(start_x - 0.5f - 0.5f * tile_width, _surface_y_pos, 0f));
            corner_bg.Set(corner_bg_anim, -1, -1, bg_sort_layer_name, bg_sort_number, surface_color, 1f, 0f, -1f, 1f, true, water_anim_spd);
            corner_bg._transform.parent = _transform;
            corner_bg = PT2.level_builder.GetAnimatedTile(new UnityEngine.Vector3(0.5f + start_x + (tile_count - 0.5f) * tile_width, _surface_y_pos, 0f));
            corner_bg.Set(corner_bg_anim, -1, -1, bg_sort_layer_name, bg_sort_number, surface_color, 1f, 0f, 1f, 1f, true, water_anim_spd);
            corner_bg._transform.parent = _transform;
            AnimatedTileLogic corner_fg = PT2.level_builder.GetAnimatedTile(new UnityEngine.Vector3(start_x - 0.5f - 0.5f * tile_width, _surface_y_pos, 0f));
            corner_fg.Set(corner_fg_anim, -1, -1, _fg_sort_layer_name, _fg_sort_number, surface_color, 1f, 0f, -1f, 1f, true, water_anim_spd);
            corner_fg._transform.parent = _transform;
            corner_fg = PT2.level_builder.GetAnimatedTile(new UnityEngine.Vector3(0.5f + start_x + (tile_count - 0.5f) * tile_width, _surface_y_pos, 0f));
            corner_fg.Set(corner_fg_anim, -1, -1, _fg_sort_layer_name, _fg_sort_number, surface_color, 1f, 0f, 1f, 1f, true, water_anim_spd);
            corner_fg._transform.parent = _transform;
        }
    }

    /// <summary>
    /// Spawns a ripple for an entering collider, unless 20 ripples already exist or this collider
    /// has already had 2.
    /// </summary>
    private void OnTriggerEnter2D(UnityEngine.Collider2D other) {
        if (!_create_water_circles) {
            return;
        }
        if (ObjectPoolExtensions.CountSpawned<WaterCircleLogic>(PT2.level_builder.water_circle_prefab) >= 20) {
            return;
        }
        if (colliders_with_circles.ContainsKey(other)) {
            if (colliders_with_circles[other] >= 2) {
                return;
            }
            colliders_with_circles[other]++;
        } else {
            colliders_with_circles[other] = 1;
        }
        WaterCircleLogic circle = ObjectPoolExtensions.Spawn<WaterCircleLogic>(PT2.level_builder.water_circle_prefab);
        // The ripple is drawn one sort step above the foreground surface.
        circle.Assign(other, _box, _water_splash_color, _fg_sort_layer_name, _fg_sort_number + 1, _water_moves);
    }

    /// <summary>
    /// Runs only for acid water. Inside FixedUpdate, Time.deltaTime is the fixed step, so the check
    /// repeats roughly every 0.33 s.
    /// </summary>
    private void FixedUpdate() {
        _acid_wait_time += UnityEngine.Time.deltaTime;
        if (_acid_wait_time < 0.33f) {
            return;
        }
        _acid_wait_time = 0f;
        // The area is built from the transform position and the box size, so the collider's offset
        // and the object's scale are not included.
        UnityEngine.Vector2 top_left = new UnityEngine.Vector2(_transform.position.x - _box.size.x / 2f, _transform.position.y + _box.size.y / 2f);
        UnityEngine.Vector2 bottom_right = new UnityEngine.Vector2(_transform.position.x + _box.size.x / 2f, _transform.position.y - _box.size.y / 2f);
        if (UnityEngine.Physics2D.OverlapArea(top_left, bottom_right, GL.mask_PLAYER) != null) {
            // Sends one HIT command per check while any collider on the player mask overlaps the
            // box.
            string cmd = string.Format("HIT,name(gale),{0},kb_angle$90,size$vec3(0.25/0.25/1)", "p1_acid_pool");
            PT2.GIS_ProcessInstructions(cmd, UnityEngine.Vector3.zero);
        }
    }
}
