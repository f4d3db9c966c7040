using UnityEngine;

//
// the manager class of "terrain" objects (collision related)
//
public class TerrainLogic : MonoBehaviour
{
    //----------------------------------------------------------------
    // public
    //----------------------------------------------------------------

     // NOTE that we map our TILED descriptions into different types of
    // colliders/materials/footstep sfx/++etc dependeing on the "terrain profile"
    // of the object
    public enum TERRAIN_TYPE
    {
        TILES,			// standard tiles
        WEAK_ROCK,      // arbitrary rock that can be destroyed
        GRASS,			// standard tall grass that can be destroyed
        HARD_GRASS,		// little stone pebbles that are reckoned w/ grass
        DIRT,           // dirt + friable terrain
        GRAVEL,         // gravel
        SAND,           // slip-n-slidable
        SAND_ROCK,      // sand collider w/ rock response
        WET_ROCK,       // for sewers
        WOOD,           // wooden crates and junk
        HARD_WOOD,      // ornate wood for bosses
        METAL,          // heavy metal door
        STICKY_WEB,     // sticky stuff that's remove-able
        HARD_CRYSTAL,   // hard crystal that resists everything
        RUG,            // fluffy collider
        RUG_ROCK,       // fluffy collider but hard response
        CAVE,           // collider that typically covers caves
        WEAK_GLASS,     // glass collider that can breake
        SILENT_GROUND    // collider w/ the silent ground profile
    }

    COLLISION_TYPE _collision_type;

    // object colliders
    public BoxCollider2D _box_collider;
	public PolygonCollider2D _polygon_collider;
    public EdgeCollider2D _edge_collider;

    // misc refs
	public	Transform _transform = null;
    public TERRAIN_TYPE terrain_type;
    public Hurtbox.HURTBOX_MATERIAL _hurt_material;
    public bool _stickable;

    // state
    bool _vulnerable_to_bombs = false;
    bool _vulnerable_to_bosses = false;
    string _layers_to_erase;
    int _tmx_start_x = 0;
    int _tmx_start_y = 0;
    int _shave_extra = 0;

    // GIS/object code related
    string _object_code;
    string _destroyed_GIS;

    // special FX when this terrain is destroyed
    enum DESTROYED_FX
    {
        COMMON_EXPLOSION,
        NONE,
        NATURAL_QUAKE
    }
    DESTROYED_FX _destroyed_FX;
    string _particle_color;
    string _tiles_to_erase = null;

    static Vector3 POLY_VECTOR_SCALE = new Vector3(1,-1,1);              // y-axis down in TILED

    //----------------------------------------------------------------
    // class methods
    //----------------------------------------------------------------

    void Awake()
    {
        // get components
        _box_collider = GetComponent<BoxCollider2D>();
		_polygon_collider = GetComponent<PolygonCollider2D>();
		_edge_collider = GetComponent<EdgeCollider2D>();

        _transform = transform;
    }


    // ================================================================================
    public void SetRectangularCollider(float width, float height,
                                       int tmx_start_x, int tmx_start_y)
    {
        // disable the other colliders
        _edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;
        // Awake must have found all three colliders, or this line throws. They are all switched
        // off first so that exactly one collider stays active.
        _box_collider.enabled = true;                                         // NOTE that we assume the object is rectangular

        // specify what type of collision and transform identity
        _collision_type = COLLISION_TYPE.BOX;
        // Box terrain uses an identity scale because the size is applied directly to the collider.
        _transform.localScale = Vector3.one;
        gameObject.layer = GL.num_layer_GROUND;                                   // M2 TERRAIN LAYER
        gameObject.tag = GL.tag_untagged;

        // specify the tmx col/row start indices (useful when erasign the map tiles)
        _tmx_start_x = tmx_start_x;
        _tmx_start_y = tmx_start_y;

        // set size
        _box_collider.size = new Vector2(width, height);
    }

    // ================================================================================
    public void SetPolygonCollider(Vector2[] poly_points)
    {
        // disable the other colliders
        _edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;
        _polygon_collider.enabled = true;

        // specify what type of stuff
        _collision_type = COLLISION_TYPE.POLYGON;
        // Flips y because TILED points run y-down. Without this the polygon would be mirrored
        // vertically.
        _transform.localScale = POLY_VECTOR_SCALE;
        gameObject.layer = GL.num_layer_GROUND;
        gameObject.tag = GL.tag_untagged;

        // TILED esque indices into our polygon colliders
        _polygon_collider.SetPath(0, poly_points);
    }

    // ================================================================================
    public void SetEdgeCollider(Vector2[] edge_points)
    {
        // disable the other colliders
        _edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;
        _edge_collider.enabled = true;

        // specify what type of stuff
        _collision_type = COLLISION_TYPE.LINE;
        _transform.localScale = POLY_VECTOR_SCALE;
        // An edge collider always lands on the one-way platform layer, never on ground.
        gameObject.layer = GL.num_layer_ONEWAYPLATFORM;          // ONLY USE LINE COLLIDER FOR ONE-WAY PLATFORMS
        gameObject.tag = GL.tag_untagged;

        // TILED esque indices into our colliders
        _edge_collider.points = edge_points;
    }


    //--------------------------------
    public string maps_to_load;
    public int map_priority = 0;
    public void SetWorldMapTerrainProperties(string properties)
    {
        gameObject.layer = GL.num_layer_AIZone;
        _vulnerable_to_bombs = false;
        _vulnerable_to_bosses = false;

        // Entries are separated by ';' and written as key=value. Unknown keys are ignored here,
        // but a "priority" or "maps" entry with no '=' throws on words[1].
        var sub_properties = properties.Split(';');
        for (int i=0; i < sub_properties.Length; i++)
        {
            string[] words = sub_properties[i].Split('=');

            switch(words[0])
            {
            case "priority":
                map_priority = int.Parse(words[1]);
                break;

            case "maps":
                maps_to_load = words[1];
                break;

            default:
                break; 
            }
        }
    }

    //--------------------------------
    public void SetExtraProperties(string properties)
    {
        // defaults
        _vulnerable_to_bombs = false;
        _vulnerable_to_bosses = false;
        // "-1" means there are no layers to erase. DealDmgToTerrain then recycles without erasing
        // tiles or playing fx.
        _layers_to_erase = "-1";
        _shave_extra = 0;
        _object_code = _destroyed_GIS = null;
        _destroyed_FX = DESTROYED_FX.NONE;
        _particle_color = "ffffff";
        _tiles_to_erase = null;

        // A null or empty string keeps the defaults above and gives plain TILES with a rock hurt
        // material that can be stuck to.
        if (string.IsNullOrEmpty(properties))
        {
            // use default
            _SetTerrainCommonAttributes(true, TERRAIN_TYPE.TILES, TERRAIN_TYPE.TILES, Hurtbox.HURTBOX_MATERIAL.ROCK,true);
            return;
        }

        // NOTE: defaults
        bool use_presets=true;
        TERRAIN_TYPE preset_terrain_profile = TERRAIN_TYPE.TILES, custom_terrain_profile=TERRAIN_TYPE.TILES;
        Hurtbox.HURTBOX_MATERIAL custom_hurt_material = Hurtbox.HURTBOX_MATERIAL.NONE;
        bool custom_stickable=true;

        // collection
        string name = null;                                //  for future reference
        // The save-file key is the level name plus this object's position. Two terrain pieces at
        // the same x,y in one level share one key, so destroying one counts for both.
        _object_code = LevelBuildLogic.level_name + "destruct" + _transform.position.x + "_" + _transform.position.y;
        string ql = null;                                  //  for when we've already destroyed

        // Every key except "unstickable" must carry "=value", or words[1] throws.
        string[] sub_properties = properties.Split(';');
        for (int i=0; i < sub_properties.Length; i++)
        {
            string[] words = sub_properties[i].Split('=');

            switch(words[0])
            {
            case "profile":
                // use_presets follows whichever of profile, footstep, hurt or unstickable comes
                // last. A "profile" entry after a footstep entry discards the custom values.
                use_presets = true;
                // Enum.Parse throws if the name does not match a TERRAIN_TYPE member exactly.
                preset_terrain_profile = (TERRAIN_TYPE)System.Enum.Parse(typeof(TERRAIN_TYPE),words[1]);
                break;

            case "footstep":
                // In custom mode an unset hurt material stays NONE and stickiness stays true.
                use_presets = false;
                custom_terrain_profile = (TERRAIN_TYPE)System.Enum.Parse(typeof(TERRAIN_TYPE),words[1]);
                break;

            case "hurt":
                use_presets = false;
                custom_hurt_material = (Hurtbox.HURTBOX_MATERIAL)System.Enum.Parse(typeof(Hurtbox.HURTBOX_MATERIAL),words[1]);
                break;

            case "unstickable":
                use_presets = false;
                custom_stickable = false;
                break;

            case "name":
                name = words[1];
                break;

            case "destroyed_by_bomb":
            case "destroyed_by_bombs":
                _vulnerable_to_bombs = true;
                break;

            case "destroyed_by_boss":
            case "destroyed_by_bosses":
                _vulnerable_to_bosses = true;
                break;

            case "layers_to_erase":
                _layers_to_erase = words[1];
                break;

            case "tiles_to_erase":
                _tiles_to_erase = words[1];
                break;

            case "shave_extra":
                _shave_extra = int.Parse(words[1]);
                break;

            case "ql":
                ql = words[1];
                break;

            case "destroyed_GIS":
                _destroyed_GIS = words[1];
                break;

            case "particle_color":
                _particle_color = words[1];
                break;

            case "destroyed_FX":
                _destroyed_FX = (DESTROYED_FX)System.Enum.Parse(typeof(DESTROYED_FX),words[1]);
                break;


            default:
                // Any unrecognised key aborts the level load with an error, so misspelt keys fail
                // loudly.
                throw new System.Exception("'terrain' object encountered an unknown parameter: " + words[0]);
            }
        }

        // set common attributes
        _SetTerrainCommonAttributes(use_presets, preset_terrain_profile, custom_terrain_profile, 
                                    custom_hurt_material, custom_stickable);

        // check QL to see if we've already destroyed this object. if so, recycle
        bool already_destroyed = !PT2.save_file.OC_ShouldISpawn(_object_code, ql);

        if (already_destroyed)
        {
            // Tiles are erased even on reload, so a piece destroyed earlier does not leave its
            // tiles behind.
            _EraseTiles();
            gameObject.Recycle();
        }

        // hashtable connections
        else if (name != null)
        {
            // Only surviving objects get registered by name. A recycled one never enters
            // name_transform_map.
            PT2.director.name_transform_map[name] = _transform;
        }
    }
    
    //--------------------------------
    private void _SetTerrainCommonAttributes( bool using_presets, 
                                              TERRAIN_TYPE preset_terrain_profile, 
                                              TERRAIN_TYPE custom_footstep_sfx,
                                              Hurtbox.HURTBOX_MATERIAL custom_hurt_material, 
                                              bool custom_stickable)
    {
        // z stays 0 for custom profiles and for any preset without a case below, such as
        // WEAK_ROCK's siblings not listed.
        float z = 0f;

        // by default, the various terrain compnents supply attack defense for the player
        if (using_presets)
        {
            switch(preset_terrain_profile)
            {
            case TERRAIN_TYPE.TILES:

                // default
                terrain_type = TERRAIN_TYPE.TILES;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 0f;

                break;

            case TERRAIN_TYPE.WEAK_ROCK:

                // arbitrary rock that can be destroyed (weak hurtbox)
                terrain_type = TERRAIN_TYPE.TILES;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK;
                _stickable = false;
                z = 0f;
                break;

            case TERRAIN_TYPE.GRASS:

                terrain_type = TERRAIN_TYPE.GRASS;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
                _stickable = true;
                z = 1f;

                break;

            case TERRAIN_TYPE.HARD_GRASS:

                // little stone pebbles that reckoned along w/ grass
                terrain_type = TERRAIN_TYPE.HARD_GRASS;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 8f;

                break;

            case TERRAIN_TYPE.DIRT:

                // dirt+other friable surfaces
                terrain_type = TERRAIN_TYPE.DIRT;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
                _stickable = true;
                z = 2f;
                break;

            case TERRAIN_TYPE.GRAVEL:

                terrain_type = TERRAIN_TYPE.GRAVEL;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 3f;
                break;

            case TERRAIN_TYPE.SAND:

                // sand
                terrain_type = TERRAIN_TYPE.SAND;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
                _stickable = true;
                z = 4f;

                break;

            case TERRAIN_TYPE.SAND_ROCK:

                // sand w/ rock response
                terrain_type = TERRAIN_TYPE.SAND;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 4f;

                break;

            case TERRAIN_TYPE.WOOD:

                terrain_type = TERRAIN_TYPE.WOOD;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.WOOD;
                _stickable = true;
                z = 5f;

                break;
            
            case TERRAIN_TYPE.RUG:

                // similar to wood
                terrain_type = TERRAIN_TYPE.RUG;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.WOOD;
                _stickable = true;
                z = 12f;

                break;

            case TERRAIN_TYPE.METAL:

                terrain_type = TERRAIN_TYPE.METAL;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_W;
                _stickable = false;
                z = 6f;

                break;

            case TERRAIN_TYPE.WET_ROCK:

                // regular rock that just has a wet footstep
                terrain_type = TERRAIN_TYPE.WET_ROCK;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 7f;

                break;

            case TERRAIN_TYPE.STICKY_WEB:
                terrain_type = TERRAIN_TYPE.STICKY_WEB;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
                _stickable = true;
                z = 9f;

                break;

            case TERRAIN_TYPE.HARD_CRYSTAL:
                terrain_type = TERRAIN_TYPE.HARD_CRYSTAL;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
                _stickable = false;
                z = 11f;

                break;

            case TERRAIN_TYPE.CAVE:
                terrain_type = TERRAIN_TYPE.CAVE;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 13f;

                break;

            case TERRAIN_TYPE.HARD_WOOD:
                terrain_type = TERRAIN_TYPE.WOOD;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.WOOD;
                _stickable = true;
                z = 14f;
                break;

            // similar to tiles
            case TERRAIN_TYPE.RUG_ROCK:

                terrain_type = TERRAIN_TYPE.RUG_ROCK;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 12f;

                break;

            case TERRAIN_TYPE.WEAK_GLASS:

                terrain_type = TERRAIN_TYPE.WEAK_GLASS;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L;
                _stickable = false;
                z = 11f;
                break;

            case TERRAIN_TYPE.SILENT_GROUND:
                // SILENT_GROUND reports TILES, so only z = 59 tells it apart from plain tiles.
                terrain_type = TERRAIN_TYPE.TILES;
                _hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                _stickable = true;
                z = 59f;

                break;
                
            default:
                // An unlisted preset leaves terrain_type, _hurt_material and _stickable as they
                // were before the call.
                break;
            }
        }

        //
        // custom values (overriding the presets)!
        // -------------------------------------------
        else
        {
            terrain_type = custom_footstep_sfx;
            _hurt_material = custom_hurt_material;
            _stickable = custom_stickable;
        }

        // hack for gathering sfx - move us back away from the camera
        _transform.position = new Vector3(_transform.position.x, _transform.position.y, z);
    }

    // disable one or all of our object's colliders
    public void SetProperties(COLLISION_TYPE collision_type)
    {
        // Any type other than BOX or LINE, including POLYGON, enables the polygon collider.
        _edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;

        if (collision_type == COLLISION_TYPE.BOX)
        {
            _box_collider.enabled = true;
        }
        else if (collision_type == COLLISION_TYPE.LINE)
        {
            _edge_collider.enabled = true;
        }
        else
        {
            _polygon_collider.enabled = true;
        }
    }

    public void DealDmgToTerrain(Hitbox.AttackStat attack_stats)
    {
        // check that we're registered to take damage
        bool is_bomb = attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);
        bool is_boss_move = attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOSS_MOVE);

        // Damage counts only if the attack carries the effect this terrain was flagged for. Every
        // other hit is ignored.
        if ((_vulnerable_to_bombs && is_bomb) || (_vulnerable_to_bosses && is_boss_move))
        {
            // if we've been hit and recycled, but we're still in the update cycle,
            // then recyling won't work
            if (ObjectPool.IsARecycled(gameObject)) { return; }

            // OC
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _destroyed_GIS, transform.position);

            // no fx.
            if (_layers_to_erase == "-1") 
            {
                gameObject.Recycle(); 
                return;
            }

            else
            {
                // erase tiles and activate visual fx (unless we're specified to do a fx-only)
                if (_layers_to_erase != "fx_only") { _EraseTiles(); }
                _BreakFx();
                gameObject.Recycle(); 
            }
        }
    }

    void _EraseTiles()
    {
        //      used to erase the tiles from the tile-map renderer (used when -we're broken)..

        int rows, cols, col_start_idx, row_start_idx;

        // check to see if we have a custom erasure area
        if (_tiles_to_erase != null)
        {
            string[] pts = _tiles_to_erase.Split(',');

            var pt1 = PT2.GIS_ParseVec(pts[0]);
            var pt2 = PT2.GIS_ParseVec(pts[1]);
            
            // In these coordinates y grows upward, so the upper-left point needs the larger y and
            // the smaller x.
            if (pt1.x > pt2.x || pt1.y < pt2.y)
            {
                throw new System.Exception("'erase_tiles' expects TMX coordinates to be aligned starting with 'upper-left' followed by 'bottom-right'");
            }

            // The span is inclusive. (3,10) to (5,8) gives 3 rows and 3 columns.
            rows = (int) (pt1.y - pt2.y) + 1;
            cols = (int) (pt2.x - pt1.x) + 1;

            col_start_idx = (int) pt1.x;
            // With pt1.y = 10: posy = 117 and row_start = (int)(127.5 - 117 - 3 + 0.5) = 8. That
            // equals pt2.y, the bottom row.
            float posy = 127.5f - pt1.y - 0.5f;
            row_start_idx = (int) (127.5f - posy - rows + 0.5f);
        }

        // otherwise, we default to the terrain's collider and refer to the TMX space
        else
        {
            // Collider sizes are truncated. A width of 2.9 erases only 2 columns.
            rows = (int) _box_collider.size.y;
            cols = (int) _box_collider.size.x;

            col_start_idx = _tmx_start_x;
            row_start_idx = _tmx_start_y;
        }

        PT2.level_builder.EraseTiles(_layers_to_erase, col_start_idx, row_start_idx, cols, rows, _shave_extra);
        // The tile map is rebuilt after erasing so the removed tiles disappear from view.
        PT2.level_builder.tile_map.Build(false);
    }

    void _BreakFx()
    {
        // the sound the occurs when we break our target
        PT2.sound_g.PlayCommonSfx(171, 
                                  _transform.position, 1f, 0.30f, GL.M_RandomPitch(1f,0.1f), 0f);

        // camera bump
        PT2.camera_control.ActionRotate(0.4f, 1f, 2f, false);
        PT2.camera_control.ActionShake(0.5f, 0.0625f, 2, 0, false);

        // get our left-most position uses MAP-VEC format
        float start_x, start_y;
        int cols, rows;
        
        // if we have a custom erasure profile, use those
        if (_tiles_to_erase != null)
        {
            string[] pts = _tiles_to_erase.Split(',');

            var pt1 = PT2.GIS_ParseVec(pts[0]);
            Vector3 pt2 = PT2.GIS_ParseVec(pts[1]);
            
            start_x = pt1.x;
            // Starts at the bottom-left cell, since j counts upward from pt2.y.
            start_y = pt2.y;

            cols = (int) (pt2.x - pt1.x) + 1;
            rows = (int) (pt1.y - pt2.y) + 1;
        }
        else
        {
            // This gives cell centres. A width of 4 at x = 10 gives start 8.5 and cells at 8.5,
            // 9.5, 10.5 and 11.5.
            start_x = _transform.position.x - (_box_collider.size.x) / 2f + 0.50f;
            start_y = _transform.position.y - (_box_collider.size.y) / 2f + 0.50f;

            cols = (int) _box_collider.size.x;
            rows = (int) _box_collider.size.y;
        }

        // pseudo-random generation..
        int cnt = 0;
        for (int i=0; i < cols; i++)
        {
            for (int j=0; j < rows; j++)
            {
                // z is 0, so the particles do not inherit the terrain's profile depth.
                Vector3 pos = new Vector3(start_x + i, start_y + j, 0f);

                // cloud..
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, pos,
                                                -2, Vector2.one, DIRECTION.LEFT_N_RIGHT);

                // Cells cycle through big rubble, small rubble and colour bits.
                if (cnt == 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_BIG,
                                                    pos,
                                                    1, new Vector2( -6+12*Random.value, 6 + 6*Random.value),
                                                    DIRECTION.NONE, _particle_color);
                }
                else if (cnt == 1)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL,
                                                    pos,
                                                    1, GL.M_GetRandomVec2(20f),
                                                    DIRECTION.NONE, _particle_color);
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS,
                                                    pos,
                                                    1, Vector2.zero,
                                                    DIRECTION.UP, _particle_color);
                }


                // The counter is not reset per column, so the pattern runs on across columns.
                cnt = (cnt+1)%3;
            }
        }
    }
}
