/*
 * Gives breakable and scripted props their collision box, hit points and reaction to being struck.
 * One of SetAONC, SetBlockField or SetSpike is called after Awake to pick the prop type, spawn its
 * tile graphic and size the Hurtbox found among its children. Incoming hits arrive through
 * ReceiveAttackResult, which first drops hits on recycled objects and then passes each type to its
 * own handler. Handlers spend hp, play particles and sounds, and on a fatal hit write the object
 * code and GIS command to the save file, drop loot when no GIS command is set, and recycle the
 * object. Web eggs and kindling also schedule follow-up steps through delayed calls.
 */
using UnityEngine;

public class AONCLogic : MonoBehaviour, IOwnHurtbox
{
    public enum AONC_TYPE
    {
        NONE = 0,
        INVISIBLE = 1,
        BLOCK_FIELD = 2,
        SPIKE_BEHAVIOR = 3,

        P1_ANURI_CORPSE = 4,
        P1_ANURI_SKULL = 5,

        GHOUL_STANDING = 6,
        GHOUL_BROKEN = 7,
        GHOUL_BROKEN_BROWN = 8,

        CACTI_S = 9,
        CACTI_L = 10,

        KINDLING = 11,
        KINDLING_ALREADY_BURNING = 12,

        CHANDELIER = 13,
        WEB_EGG_S = 14,
        WEB_EGG_L = 15,
        THOMAS_CAM = 16,

        HARPY_LAMP = 17,

        HOLO_PROJECTOR = 18,
        HOLO_PROJECTOR_2 = 19
    }

    /// <summary>
    /// Prop type chosen by the Set methods and used as the dispatch key in ReceiveAttackResult; it
    /// stays NONE until one of them runs.
    /// </summary>
    AONCLogic.AONC_TYPE _type;
    Transform _transform;

    /// <summary>
    /// Child Hurtbox cached in Awake; every Set method writes its size, material and other values,
    /// so Awake must have run first.
    /// </summary>
    Hurtbox _hurtbox;
    /// <summary>
    /// Tile graphic spawned by SetAONC and parented under this object; SetBlockField and SetSpike
    /// set it to null because those props have no graphic.
    /// </summary>
    AnimatedTileLogic _animated_tile_logic;

    /// <summary>
    /// Remaining hit points; handlers subtract final_damage_transferred from it, and block fields
    /// and spikes start at int.MaxValue.
    /// </summary>
    int hp;
    /// <summary>
    /// Key passed to the save file through OC_WriteAndDoGisCmd when the prop is destroyed.
    /// </summary>
    string _object_code;
    /// <summary>
    /// Optional GIS instruction string; when it is non-null, handlers skip their loot drop and the
    /// command is run through the save file or PT2.GIS_ProcessInstructions.
    /// </summary>
    string _gis_cmd;
    /// <summary>
    /// Only read by the web egg path: when true, the egg is hidden and rebuilt after a delay
    /// instead of being recycled.
    /// </summary>
    bool _restores_self;

    void Awake()
    {
        // Caches the transform and child Hurtbox once, so that pooled reuse through the Set
        // methods does not have to look them up again.
        _transform = this.transform;
        _hurtbox = this.GetComponentInChildren<Hurtbox>();
    }

    // ORGANIZATION
    public void SetAONC(AONCLogic.AONC_TYPE aonc_type, bool face_right, float angle, string object_code, string gis, string sort_format, int custom_hp_value, bool use_all_bright, bool restores_self,
                        string custom_size, string AT_effects = null)
    {
        // Type, object code, GIS command and restore flag are stored before the switch, because
        // later handlers and delayed calls read them.
        this._type = aonc_type;
        this._object_code = object_code;
        this._gis_cmd = gis;
        this._restores_self = restores_self;

        // Set animated tile
        this._animated_tile_logic = PT2.level_builder.animated_tile_prefab.Spawn(_transform.position);
        // Limb number defaults to 0 here; several cases below change it to -1.
        this._hurtbox.limb_number = 0;

        // Set Logic data
        float y_offset = 0;
        // Each case sets the tile graphic, collider, hurtbox material, poise, starting hp and a
        // vertical y_offset; types with no case (NONE, BLOCK_FIELD, SPIKE_BEHAVIOR) keep only the
        // defaults above.
        switch (aonc_type)
        {
            case AONCLogic.AONC_TYPE.INVISIBLE:
                this._animated_tile_logic.Set(-1, -1, 1, "bg_tiles", -100, Color.white, 1, 0, 1, 1, true);

                // custom_size is parsed with PT2.GIS_ParseVec when given; otherwise the collider
                // falls back to a 1 by 1 box.
                if (custom_size != null)
                {
                    this._hurtbox.SetColliderSize(PT2.GIS_ParseVec(custom_size), Vector2.zero);
                }
                else
                {
                    this._hurtbox.SetColliderSize(Vector2.one, Vector2.zero);
                }
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
                this._hurtbox.poise = 1;
                y_offset = 0;
                this.hp = 1;
                break;
            case AONCLogic.AONC_TYPE.P1_ANURI_CORPSE:
                this._animated_tile_logic.Set(-1, 2, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                // The first vector works out to (1, 1.625), and the second is a small downward
                // shift of the collider to match the graphic.
                this._hurtbox.SetColliderSize(new Vector2(2 * 0.5f, 3.25f / 2.0f), new Vector2(0.25f, -0.09375f));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                this._hurtbox.poise = 1;
                this.hp = 14;
                y_offset = -0.0937f;
                break;
            case AONCLogic.AONC_TYPE.P1_ANURI_SKULL:
                this._animated_tile_logic.Set(-1, 3, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(1.90f * 0.5f, 1.3f / 2.0f), new Vector2(0, 0));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                this._hurtbox.poise = 1;
                y_offset = -0.1875f;
                this.hp = 1;
                break;
            case AONCLogic.AONC_TYPE.CACTI_S:
                this._animated_tile_logic.Set(-1, 44, -1, "bg_tiles", 30, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(2 * 0.5f, 1.8f / 2.0f), new Vector2(0, 0));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                this._hurtbox.poise = 1;
                this.hp = 5;
                this._hurtbox.limb_number = -1;
                y_offset = -0.0937f;
                break;
            case AONCLogic.AONC_TYPE.CACTI_L:
                this._animated_tile_logic.Set(-1, 45, -1, "bg_tiles", 30, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(1.2f * 0.5f, 4.0f / 2.0f), new Vector2(0, 0));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                this._hurtbox.poise = 1;
                y_offset = -0.1875f;
                this._hurtbox.limb_number = -1;
                this.hp = 10;
                break;
            case AONCLogic.AONC_TYPE.GHOUL_STANDING:
                // Picks between two tiles by world x position. For example, x = 4 gives 4 % 2.5 =
                // 1.5, which is above 1.25, so tile 31 is used. x = 3.75 gives exactly 1.25 and
                // uses tile 32. Because C# % keeps the sign, any negative x gives a result of 0 or
                // less and always takes the else branch.
                if (_transform.position.x % 2.5f > 1.25f)
                {
                    this._animated_tile_logic.Set(-1, 31, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                    this._hurtbox.SetColliderSize(new Vector2(1.5f, 2), new Vector2(0, -0.09375f));
                    y_offset = 0.092f;
                }
                else
                {
                    this._animated_tile_logic.Set(-1, 32, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                    this._hurtbox.SetColliderSize(new Vector2(1.5f, 1.9f), new Vector2(0, 0));
                    y_offset = -0.04f;
                }
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
                // Standing ghouls start at 25 hp and broken ones at 15; both take double damage
                // from bombs in _P1_GhouslAtkResult.
                this._hurtbox.poise = 2.5f;
                this.hp = 25;
                break;
            case AONCLogic.AONC_TYPE.GHOUL_BROKEN:
            // Both broken variants share setup here; they differ only in how _P1_GhouslAtkResult
            // breaks them apart.
            case AONCLogic.AONC_TYPE.GHOUL_BROKEN_BROWN:
                if (_transform.position.x % 2.5f > 1.25f)
                {
                    this._animated_tile_logic.Set(-1, 33, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                    this._hurtbox.SetColliderSize(new Vector2(1.5f, 1.2f), new Vector2(0, 0));
                    y_offset = -0.38f;
                }
                else
                {
                    this._animated_tile_logic.Set(-1, 34, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                    this._hurtbox.SetColliderSize(new Vector2(1.5f, 1.15f), new Vector2(0, 0));
                    y_offset = -0.44f;
                }
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
                this._hurtbox.poise = 2.5f;
                this.hp = 15;
                break;
            case AONCLogic.AONC_TYPE.WEB_EGG_S:
                this._animated_tile_logic.Set(-1, 37, -1, "bg_tiles", 25, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(2.125f / 2.0f, 2.125f / 2.0f), new Vector2(0, 0));
                y_offset = 0;
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
                this._hurtbox.poise = 2.5f;
                this._hurtbox.limb_number = -1;
                // A small egg starts at 2 hp, but _P1WebEggAtkResult clamps any surviving hit to 1
                // hp, so the starting value only matters for the first hit.
                this.hp = 2;
                break;
            case AONCLogic.AONC_TYPE.WEB_EGG_L:
                this._animated_tile_logic.Set(-1, 36, -1, "bg_tiles", 24, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(3.25f / 2.0f, 3.25f / 2.0f), new Vector2(0, 0));
                y_offset = 0;
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
                this._hurtbox.poise = 2.5f;
                this._hurtbox.limb_number = -1;
                this.hp = 15;
                break;
            case AONCLogic.AONC_TYPE.THOMAS_CAM:
                this._animated_tile_logic.Set(-1, 30, -1, "fg_tiles", 20, Color.white, 1, 0, 1, 1, use_all_bright);
                // The collider is a thin 1 by 0.4375 strip shifted downward. The prop has 1 hp and
                // is destroyed by its handler on any hit.
                this._hurtbox.SetColliderSize(new Vector2(2 * 0.5f, 0.875f / 2.0f), new Vector2(0, -0.28125f));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S;
                this._hurtbox.poise = 1;
                y_offset = 0;
                this._hurtbox.limb_number = -1;
                this.hp = 1;
                break;
            case AONCLogic.AONC_TYPE.HARPY_LAMP:
                this._animated_tile_logic.Set(-1, 117, -1, "bg_tiles", 30, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(1.5f * 0.625f, 1.5f * 0.625f), new Vector2(0, -0.03125f));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S;
                this._hurtbox.poise = 1;
                y_offset = 0;
                this._hurtbox.limb_number = -1;
                this.hp = 1;
                break;
            case AONCLogic.AONC_TYPE.HOLO_PROJECTOR:
            case AONCLogic.AONC_TYPE.HOLO_PROJECTOR_2:
                // The two projector types differ only in their tile setup. The first type passes
                // 56 as the first argument and always passes false in place of use_all_bright.
                if(aonc_type == AONCLogic.AONC_TYPE.HOLO_PROJECTOR)
                {
                    this._animated_tile_logic.Set(56, -1, -1, "bg_tiles", 24, Color.white, 1, 0, 1, 1, false);
                }
                else
                {
                    this._animated_tile_logic.Set(-1, 162, -1, "bg_tiles", 30, Color.white, 1, 0, 1, 1, use_all_bright);
                }
                this._hurtbox.SetColliderSize(new Vector2(2.25f / 2.0f, 2.25f / 2.0f), new Vector2(0, 0));
                y_offset = 0;
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
                this._hurtbox.poise = 1;
                this._hurtbox.limb_number = -1;
                this.hp = 12;
                break;
            case AONCLogic.AONC_TYPE.KINDLING:
            // The already-burning kindling variant shares this setup, but ReceiveAttackResult has
            // no case for it, so hits on it do nothing and return true.
            case AONCLogic.AONC_TYPE.KINDLING_ALREADY_BURNING:
                this._animated_tile_logic.Set(-1, 24, -1, "bg_tiles", 30, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(2 * 0.5f, 0.5f / 2.0f), new Vector2(0, -0.19f));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                this._hurtbox.poise = 1;
                y_offset = 0;
                this._hurtbox.limb_number = -1;
                this.hp = 1;
                break;
            case AONCLogic.AONC_TYPE.CHANDELIER:
                this._animated_tile_logic.Set(-1, 29, -1, "fg_tiles", -1, Color.white, 1, 0, 1, 1, use_all_bright);
                this._hurtbox.SetColliderSize(new Vector2(2, 2), new Vector2(0, 0));
                this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S;
                this._hurtbox.poise = 1;
                this.hp = 1;
                y_offset = 0;
                break;
        }

        // Apply custom hp
        if (custom_hp_value != -1)
        {
            this.hp = custom_hp_value;
        }

        // Apply sorting format
        if (sort_format != null)
        {
            GL.ResolveSpriteRenderOrder(this._animated_tile_logic.sprite, sort_format);
        }

        // Apply additional effect if any
        if (AT_effects != null)
        {
            this._animated_tile_logic.ApplyAdditionalEffects(AT_effects);
        }

        // The tile is parented only after it is fully configured, and its local scale is reset to
        // 1 so that the parent's flip and rotation below apply to it unchanged.
        this._animated_tile_logic._transform.parent = this._transform;
        this._animated_tile_logic._transform.localScale = new Vector3(1, 1, 1);
        // Facing is expressed through the parent scale, using Vector3.one when facing right and
        // GL.flipped_x otherwise.
        this._transform.localScale = (face_right) ? Vector3.one : GL.flipped_x;
        this._transform.eulerAngles = new Vector3(0, 0, angle);

        // The offset is added in world space after rotation; for example, a skull at y = 5 ends up
        // at y = 4.8125.
        if (y_offset != 0)
        {
            this._transform.position = this._transform.position + new Vector3(0, y_offset, 0);
        }
    }

    /// <summary>
    /// Sets up an invisible rectangular blocker with no tile graphic and a wood hurtbox. Because
    /// ReceiveAttackResult has no case for BLOCK_FIELD, hits on it do nothing and return true.
    /// </summary>
    public void SetBlockField(float block_width, float block_height)
    {
        this._type = AONCLogic.AONC_TYPE.BLOCK_FIELD;
        this._animated_tile_logic = null;
        this._hurtbox.SetColliderSize(new Vector2(block_width, block_height), new Vector2(0, 0));
        this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.WOOD;
        // int.MaxValue hp, and no handler that reads hp, so the block is never destroyed by
        // damage.
        this.hp = int.MaxValue;
    }

    /// <summary>
    /// Sets up a graphic-free spike hurtbox of the given size and material; ReceiveAttackResult
    /// returns false for this type at once, so it never takes damage.
    /// </summary>
    public void SetSpike(float spike_width, float spike_height, Hurtbox.HURTBOX_MATERIAL hurt_material)
    {
        this._type = AONCLogic.AONC_TYPE.SPIKE_BEHAVIOR;
        this._animated_tile_logic = null;
        this._hurtbox.SetColliderSize(new Vector2(spike_width, spike_height), new Vector2(0, 0));
        this._hurtbox.hurtbox_material = hurt_material;
        // ipeas_only is set only by this method; SetAONC and SetBlockField leave its value as it
        // was.
        this._hurtbox.ipeas_only = true;
        this.hp = int.MaxValue;
    }

    /// <summary>
    /// Entry point for hits on this prop: it sends each type to its handler and returns that
    /// handler's result. Types without a case fall through to true.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Exit if recycled
        if (ObjectPool.IsARecycled(gameObject))
        {
            return false;
        }

        switch (_type)
        {
            case AONCLogic.AONC_TYPE.SPIKE_BEHAVIOR:
                return false;
            case AONCLogic.AONC_TYPE.INVISIBLE:
                return this._P1_NoneAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.KINDLING:
                return this._P1_KindlingAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.P1_ANURI_CORPSE:
            case AONCLogic.AONC_TYPE.P1_ANURI_SKULL:
                return this._P1_AnuriCorpseAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.CACTI_S:
            case AONCLogic.AONC_TYPE.CACTI_L:
                return this._P1_CactiAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.GHOUL_STANDING:
            case AONCLogic.AONC_TYPE.GHOUL_BROKEN:
            case AONCLogic.AONC_TYPE.GHOUL_BROKEN_BROWN:
                return this._P1_GhouslAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.THOMAS_CAM:
                return this._P1_ThomasCamAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.HARPY_LAMP:
                return this._P1_HarpyLampAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.HOLO_PROJECTOR:
            case AONCLogic.AONC_TYPE.HOLO_PROJECTOR_2:
                return this._P1_HoloProjAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.CHANDELIER:
                return this._P1_ChandelierAtkResult(attack_result);
            case AONCLogic.AONC_TYPE.WEB_EGG_S:
            case AONCLogic.AONC_TYPE.WEB_EGG_L:
                return this._P1WebEggAtkResult(attack_result);
        }
        return true;
    }

    /// <summary>
    /// Kindling has three outcomes. A bomb scatters it, runs the GIS command and returns true
    /// without lighting a fire. A non-flame hit only shakes it and returns false. A flame hit turns
    /// it into the campfire, runs the GIS command, records a fire-lit flag for the current level
    /// and returns true.
    /// </summary>
    private bool _P1_KindlingAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Check if it's a bomb
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            // Shared code for incineration
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, this._transform.position, 4, Vector2.zero, DIRECTION.UP, "99572d", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, this._transform.position, 1, Vector2.one, DIRECTION.UP, null, false);
            // The object is recycled before the GIS command runs; _transform.position is still
            // read afterwards for the command's position.
            gameObject.Recycle();

            // If has GIS, do it
            if (this._gis_cmd != null)
            {
                PT2.GIS_ProcessInstructions(this._gis_cmd, this._transform.position);
            }

            return true;
        }
        else
        {
            // Every non-bomb hit gets these particles, whether or not it carries flame.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, Vector2.one, DIRECTION.UP, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "99572d", false);
        }

        // Check if not a flame
        if (!attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            // Shake and exit
            PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear);
            return false;
        }

        // Create campfire
        this._CreateCampfire(false);

        // AONC counter
        if (this._gis_cmd != null)
        {
            PT2.GIS_ProcessInstructions(this._gis_cmd, this._transform.position);
        }
        // The flag key is the level name plus "_fire_lit", so each level records at most one lit
        // fire under that key.
        PT2.save_file.OC_Write(LevelBuildLogic.level_name + "_fire_lit");
        return true;
    }

    /// <summary>
    /// Moves the scene's shared campfire objects, looked up by name in
    /// PT2.director.name_transform_map, onto this kindling's spot, starts the looping fire audio
    /// and then recycles the kindling. quietly skips the sound, the particles and the grow-in scale
    /// tween.
    /// </summary>
    private void _CreateCampfire(bool quietly)
    {
        // Zero hp
        this.hp = 0;

        // Sound and particles
        if(!quietly)
        {
            PT2.sound_g.PlayUncommonSfx("bomb_ipeas_rxn", _transform.position, 1, 0.3f, 1, 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, GL.black_color, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "8a8550", false);
        }

        // Update campfire NPC
        Transform campfireNPCtransform = PT2.director.name_transform_map["campfire_npc"];
        // Each campfire piece gets a fixed vertical offset from the kindling: the NPC at +0.6875,
        // the wood at 0 and the graphic at -0.3125, all with z set to 0.
        campfireNPCtransform.position = new Vector3(_transform.position.x, _transform.position.y + 0.6875f, 0);

        // Update campfire Wood
        Transform campfireWooddtransform = PT2.director.name_transform_map["campfire_wood"];
        campfireWooddtransform.position = new Vector3(_transform.position.x, _transform.position.y, 0);

        // Update campfire Graphic
        Transform campfireGraphictransform = PT2.director.name_transform_map["campfire_graphic"];
        campfireGraphictransform.position = new Vector3(_transform.position.x, _transform.position.y - 0.3125f, 0);
        if(!quietly)
        {
            // The graphic is set to zero scale first so that the tween grows it from nothing to
            // full size over 1.5 s.
            campfireGraphictransform.localScale = Vector3.zero;
            PT2.juicer.J_ScaleTween(campfireGraphictransform, Vector3.one, Vector3.zero, 1.5f, LeanTweenType.easeOutQuad, 0);
        }
        

        // Create looping audio file
        LoopingAudioLogic campfire_audio = PT2.sound_g.RequestLoopingAudioObj();
        campfire_audio.Follow(campfireGraphictransform);
        campfire_audio.SetUp(true, 214, null, loop_audio: true, max_distance: 30f);
        campfire_audio.AdjustVolumeGradually(1, 0.01f);

        // The light is optional and is only moved when the map has it; unlike the other pieces, it
        // keeps its own z value.
        if (PT2.director.name_transform_map.ContainsKey("campfire_light"))
        {
            Transform campfireLightTransform = PT2.director.name_transform_map["campfire_light"].transform;
            campfireLightTransform.position = new Vector3(_transform.position.x, _transform.position.y+1.0f, campfireLightTransform.position.z);
        }

        // Remove ourselves
        this.gameObject.Recycle();
    }

    /// <summary>
    /// Parameterless wrapper so that the delayed call can run the quiet campfire path.
    /// </summary>
    private void _CreateCampfire2()
    {
        this._CreateCampfire(true);
    }

    /// <summary>
    /// Lights the campfire quietly 0.1 s later through a delayed call, with no sound or grow-in. It
    /// is public, so other code can start the fire without a flame hit.
    /// </summary>
    public void TriggerCampFire()
    {
        LeanTween.SafeDelayedCall(0.1f, this._CreateCampfire2);
    }

    /// <summary>
    /// A chandelier breaks on any hit: it sparkles, turns into a falling projectile, records its
    /// object code, runs its GIS command and recycles. It returns false even though it was
    /// destroyed.
    /// </summary>
    private bool _P1_ChandelierAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Do some fancy sparkling light
        PT2.juicer.J_SparkLight(Color.white, this._transform.position, 0.4f, 4, 5, 3, -2);

        // Create projectile
        ProjectileLogic new_proj = PT2.item_gen.SummonProjectile(_transform.position);
        new_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_CHANDELIER);
        float tween_duration = -25;
        Vector2 dir = new Vector2(0, -1);

        // The projectile's horizontal term is -5 when the knock-back points right (x > 0) and 5
        // otherwise, including when x = 0.
        new_proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, dir, 270, 0, tween_duration, true, attack_result.knock_back.x > 0 ? -5 : 5, 0);

        // AONC counter
        PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
        gameObject.Recycle();
        return false;
    }

    /// <summary>
    /// One-hit prop: it always bursts into particles, drops a small box of loot only when no GIS
    /// command is set, records itself and recycles, returning true.
    /// </summary>
    private bool _P1_ThomasCamAtkResult(Hurtbox.AttackResult attack_result)
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, GL.white_color, false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
        if(_gis_cmd == null)
        {
            PT2.item_gen.DropLoot(_transform.position, "P1_BOX_S", true);
        }
        PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
        gameObject.Recycle();
        return true;
    }

    /// <summary>
    /// Same one-hit pattern as the handler above, with its own particle colours and loot key; the
    /// loot is dropped only when _gis_cmd is null.
    /// </summary>
    private bool _P1_HarpyLampAtkResult(Hurtbox.AttackResult attack_result)
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 4, Vector2.zero, DIRECTION.UP, "428437", false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "f9ae01", false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
        if (_gis_cmd == null)
        {
            PT2.item_gen.DropLoot(_transform.position, "P1_HARPY_LAMP", true);
        }
        PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
        gameObject.Recycle();
        return true;
    }

    /// <summary>
    /// Takes damage until hp reaches 0 or below; with the default 12 hp, a 5-damage hit leaves 7
    /// and only shakes the prop, while a later hit of 7 or more breaks it.
    /// </summary>
    private bool _P1_HoloProjAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Decrease hp
        this.hp -= attack_result.final_damage_transferred;
        if (this.hp <= 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, null, false);
            PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
            // The carcass is spawned with the hit's knock_back, so the debris moves in the
            // direction of the blow.
            PT2.item_gen.CreateCarcass(-68, this._transform.position, attack_result.knock_back, true, true);

            // Sound and particles
            PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener", _transform.position, 1, 0.4f, GL.M_RandomPitch(1.05f, 0.05f), 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.cyan_color, false);

            // Kill it
            gameObject.Recycle();
            return true;
        }
        else
        {
            // Shake and exit
            PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "8a8550", false);
        }

        return false;
    }

    /// <summary>
    /// A web egg survives at most one non-flame hit that does not reduce hp to 0 or below: any
    /// surviving hp is clamped to 1, so the next damaging hit breaks it. For example, a large egg
    /// with 15 hp hit for 3 drops to 12, is clamped to 1, and breaks on the next hit of 1 or more.
    /// Flame always breaks it at once.
    /// </summary>
    private bool _P1WebEggAtkResult(Hurtbox.AttackResult attack_result)
    {
        // hp check
        if(this.hp <= 0)
        {
            return true;
        }

        // Down hp
        this.hp -= attack_result.final_damage_transferred;
        // The clamp only applies to surviving eggs; a hit that takes hp to 0 or below is left as
        // is.
        if (this.hp > 0)
        {
            this.hp = 1;
        }

        // Flame check
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            // Flame sets hp to 0 after the clamp, so it breaks the egg regardless of how much
            // damage it dealt.
            this.hp = 0;
        }

        // Check for Shake
        if (this.hp > 0)
        {
            // Shake and exit
            PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "8a8550", false);
            return false;
        }
        else
        {
            // The fatal hit only wobbles the sprite; the actual burst waits for the delayed call
            // 0.5 s later, which matches the wobble's duration.
            PT2.juicer.J_ScaleSineWobble(_animated_tile_logic.sprite.transform, 0.5f, 0.2f, 3, LeanTweenType.linear);
            LeanTween.SafeDelayedCall(0.5f, this._DelayedWebEggDestroyed);
            return true;
        }
    }

    /// <summary>
    /// Runs 0.5 s after a fatal hit. It bursts the egg with particles and splinters sized to the
    /// large or small type, drops that type's loot only when no GIS command is set, and records the
    /// object. It then either hides the egg for a later rebuild or recycles it.
    /// </summary>
    private void _DelayedWebEggDestroyed()
    {
        PT2.sound_g.PlayUncommonSfx("tumbleweed_hit", _transform.position, 1, 0.6f, GL.M_RandomPitch(1.0f, 0.1f), 0);
        // Large eggs get a bigger cloud, more bits and puffs, and 4 splinters using graphic 39;
        // small eggs get 3 splinters using graphic 38.
        if (this._type == AONCLogic.AONC_TYPE.WEB_EGG_L)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, GL.white_color, false);
            if (_gis_cmd == null)
            {
                PT2.item_gen.DropLoot(_transform.position, "P1_WEBAONC_L", true);
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.up, DIRECTION.UP, "8a8550", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF, base.transform.position, 4, Vector2.zero, DIRECTION.NONE, "d7a46a", false);
            this._WebEggParticles(39, 4, 3);
        }
        else
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, GL.white_color, false);
            if (_gis_cmd == null)
            {
                PT2.item_gen.DropLoot(_transform.position, "P1_WEBAONC_S", true);
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "8a8550", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF, base.transform.position, 3, Vector2.zero, DIRECTION.NONE, "d7a46a", false);
            this._WebEggParticles(38, 3, 1);
        }
        PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
        // The restore call is scheduled before the object is deactivated; _TweenRestoreWebEgg
        // reactivates it 4 s later with fresh hp.
        if(this._restores_self)
        {
            LeanTween.SafeDelayedCall(4, this._TweenRestoreWebEgg);
            this.gameObject.SetActive(false);
        }
        else
        {
            gameObject.Recycle();
        }
    }

    /// <summary>
    /// Spawns num_particles physics splinters around this position. Each gets a random scale
    /// between 0.9 and 1.1, a 50% chance of being mirrored, a random spin angle, and an initial
    /// velocity with x in [-5, 5) and y in [5, 12), so each splinter is thrown upward.
    /// </summary>
    private void _WebEggParticles(int graphic_index, int num_particles, int size_profile)
    {
        // Create paticles
        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic custom_particle = PT2.p_g.custom_particle_prefab.Spawn(GL.M_GetLocationWithDevi(base.transform.position, Vector2.one));
            custom_particle.SetRenderProperties(GL.sort_layer_game_objects, 51, true);
            float sc = 0.9f + 0.2f * UnityEngine.Random.value;
            custom_particle.SetGraphic_Static(graphic_index, Color.white, ((UnityEngine.Random.value > 0.5f)? sc * Vector3.one : sc * GL.flipped_x), 360 * UnityEngine.Random.value);
            Vector2 init_vel = new Vector2(-5 + 10 * UnityEngine.Random.value, 5 + 7 * UnityEngine.Random.value);
            custom_particle.SetMotion_Box2DPhysics(size_profile, PT2.p_g.pm2d_wood_splinter, init_vel, 3 + 3 * UnityEngine.Random.value,1, 3, -15 + 30 *UnityEngine.Random.value, false);
        }
    }

    /// <summary>
    /// Rebuilds a hidden web egg: it reactivates it, resets hp, regrows the sprite from zero scale
    /// over 0.5 s with a shake, and plays the inflate sound.
    /// </summary>
    private void _TweenRestoreWebEgg()
    {
        // Reactivate us
        this.gameObject.SetActive(true);

        // Reset HP
        this.hp = (this._type == AONCLogic.AONC_TYPE.WEB_EGG_L)? 20 : 10;

        // Reset Scale
        this._animated_tile_logic.sprite.transform.localScale = Vector3.zero;

        // Tween
        PT2.juicer.J_ScaleTween(this._animated_tile_logic.sprite.transform, Vector3.one, Vector3.zero, 0.5f, LeanTweenType.linear);

        // Shake
        PT2.juicer.J_ShakeZero(this._animated_tile_logic.sprite.transform, 1, 0.03125f, LeanTweenType.linear);

        // Sound
        PT2.sound_g.PlayUncommonSfx("p1_nest_inflate", _transform.position, 1, 0.5f, 1.1f, 0);
    }

    /// <summary>
    /// Invisible triggers are consumed by any hit: the object code and GIS command are recorded and
    /// the object is recycled.
    /// </summary>
    private bool _P1_NoneAtkResult(Hurtbox.AttackResult attack_result)
    {
        // AONC counter
        PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
        gameObject.Recycle();
        return true;
    }

    /// <summary>
    /// Shared by the corpse (14 hp) and the skull (1 hp): each hit spends hp, and at 0 or below the
    /// prop scatters, drops loot with a type-specific key only when no GIS command is set, records
    /// itself and recycles. A surviving hit only shakes it.
    /// </summary>
    private bool _P1_AnuriCorpseAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Decrease hp
        this.hp -= attack_result.final_damage_transferred;
        if (this.hp <= 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, null, false);
            // Only the full corpse throws extra bone and skull debris along the knock-back; the
            // skull just uses the shared cloud and bits.
            if(this._type == AONCLogic.AONC_TYPE.P1_ANURI_CORPSE)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_ANURI_BONE, _transform.position, 2, attack_result.knock_back, DIRECTION.RIGHT, null, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_ANURI_SKULL, _transform.position, 1, attack_result.knock_back, DIRECTION.RIGHT, null, false);
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "8a8550", false);
            if (_gis_cmd == null)
            {
                PT2.item_gen.DropLoot(_transform.position, (this._type == AONCLogic.AONC_TYPE.P1_ANURI_CORPSE) ? "P1_AONC_ANURI_SKEL" : "P1_AONC_ANURI_SKUL", true);
            }
            PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
            gameObject.Recycle();
            return true;
        }
        else
        {
            // Shake and exit
            PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "8a8550", false);
        }
        return false;
    }

    /// <summary>
    /// Small cacti start at 5 hp and large ones at 10; each hit subtracts damage. At 0 or below the
    /// cactus bursts, drops cactus loot only when no GIS command is set, records itself and
    /// recycles; otherwise it only shakes.
    /// </summary>
    private bool _P1_CactiAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Decrease hp
        this.hp -= attack_result.final_damage_transferred;
        if (this.hp <= 0)
        {
            // The large cactus is taller, so it spawns two clouds, 0.5 above and 0.3 below its
            // centre, instead of one.
            if(this._type == AONCLogic.AONC_TYPE.CACTI_L)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector2(_transform.position.x, _transform.position.y + 0.5f), 1, Vector2.one, DIRECTION.UP, "c79d7d", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector2(_transform.position.x, _transform.position.y - 0.3f), 1, Vector2.one, DIRECTION.UP, "c79d7d", false);
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, "c79d7d", false);
            }
            
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 4, Vector2.zero, DIRECTION.UP, "8a8550", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 4, Vector2.zero, DIRECTION.UP, "ecdab7", false);
            if (_gis_cmd == null)
            {
                PT2.item_gen.DropLoot(_transform.position, "P1_AONC_CACTI", true);
            }
            PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
            gameObject.Recycle();
            return true;
        }
        else
        {
            // Shake and exit
            PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, "c79d7d", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "8a8550", false);
        }
        return false;
    }

    /// <summary>
    /// Bomb hits count double. For example, a standing ghoul with 25 hp hit by a bomb for 10 loses
    /// 20 and is left at 5. At 0 or below the ghoul breaks into pieces along the knock-back and
    /// records itself; this handler returns false on both the break path and the shake path.
    /// </summary>
    private bool _P1_GhouslAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Decrease hp
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            this.hp -= 2 * attack_result.final_damage_transferred;
        }
        else
        {
            this.hp -= attack_result.final_damage_transferred;
        }
        
        if (this.hp <= 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, null, false);
            // Both broken variants call Zombot_BreakIntoPieces with true and the red carcass
            // colour; only the standing ghoul passes false and the blue colour.
            if(this._type == AONCLogic.AONC_TYPE.GHOUL_BROKEN_BROWN)
            {
                ZombotLogic.Zombot_BreakIntoPieces(_transform.position, true, attack_result.knock_back, ZombotLogic.carcass_red_color);
            }
            else if(this._type == AONCLogic.AONC_TYPE.GHOUL_BROKEN)
            {
                ZombotLogic.Zombot_BreakIntoPieces(_transform.position, true, attack_result.knock_back, ZombotLogic.carcass_red_color);
            }
            else
            {
                ZombotLogic.Zombot_BreakIntoPieces(_transform.position, false, attack_result.knock_back, ZombotLogic.carcass_blue_color);
            }
            
            // Loot is dropped only when no GIS command is set, as in the other handlers.
            if (_gis_cmd == null)
            {
                PT2.item_gen.DropLoot(_transform.position, "P1_AONC_ZOMBOT", true);
            }
            PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._gis_cmd, this._transform.position);
            gameObject.Recycle();
        }
        else
        {
            // Shake and exit
            PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "8a8550", false);
        }
        return false;
    }
}
