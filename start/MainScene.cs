// The scenes, built in code as the scene files would hold them: "LoadScreen" (DPLoadScreen shows it for a frame) and
// "Main_Game_scene", the objects PT2.Initialize finds by name, with the fields the inspector sets.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Prefabs;

/// <summary>
/// Register installs a builder for each scene name plus two global settings. Build then creates the
/// game's object tree in code, wiring each component's fields before any of them wake.
/// </summary>
public static class MainScene
{
	public static void Register()
	{
		// LoadScreen is a single root object holding only a Camera.
		SceneManager.RegisterScene("LoadScreen", () => Obj("LoadScreen", null, typeof(Camera)));
		SceneManager.RegisterScene("Main_Game_scene", Build);
		// The project's script execution order: LevelBuildLogic.Start opens the first level, which needs GaleLogicOne.Start done.
		Engine.SetExecutionOrder(typeof(LevelBuildLogic), 1);
		// The project's layer collision matrix: the world map's terrain zones (AIZone layer, TerrainLogic.SetWorldMapTerrainProperties)
		// only name battle maps, they don't push the map-walking player, whose body is dynamic there.
		Physics2D.IgnoreLayerCollision(GL.num_layer_PLAYER, GL.num_layer_AIZone);
	}

	/// <summary>
	/// Creation order and wake order differ: TVHud is created first because the director needs its
	/// OptionsText child, but it is switched on sixth, in the loop below.
	/// </summary>
	static void Build()
	{
		// Roots start inactive and wake below in the order the code needs: the Awakes PT2.Initialize and DB.LoadGameData
		// read (DirectorLogic, ItemGridLogic, DisplayMessagesLogic, MapNameLogic) before GaleLogicOne's, which runs last.
		// MainCam is active from the start, as GameObject.Find (PT2.Initialize, ParallaxScroller.Awake) finds active objects only.
		GameObject tv_hud = Root("TVHud", typeof(TVHudLogic));
		// The options menu text, over the pause screen: AppearPauseScreen shows it with or without the paused label.
		GameObject director = Director(Part<TextMeshProUGUI>("OptionsText", tv_hud.transform));
		GameObject gui_camera = GuiCamera();
		GameObject map_display = MapDisplay();
		GameObject main_cam = MainCam();
		// Takes the camera so it can collect the parallax layers created just before it; swapping
		// these two calls would leave it nothing to find.
		GameObject level_builder = LevelBuilder(main_cam.transform);
		GameObject sprite_loader = SpriteLoader();
		GameObject player = Player();
		// Unity runs a component's Awake when its object first becomes active, so this array's
		// order is the order in which the roots' Awakes run, with the player last.
		foreach (GameObject go in new[] { director, gui_camera, map_display, main_cam, level_builder, tv_hud, sprite_loader, player })
			go.SetActive(true);
		// Made with Obj rather than Root, and outside the activation loop.
		Obj("FPSDisplay", null, typeof(FPSDisplay));
	}

	static GameObject Root(string name, params System.Type[] components)
	{
		GameObject go = new GameObject(name);
		// Deactivating before AddComponent defers each added component's Awake until the object is
		// switched on. On an active object, AddComponent would run Awake at once, before the
		// caller assigns the fields.
		go.SetActive(false);
		foreach (System.Type t in components) go.AddComponent(t);
		return go;
	}

	static GameObject Director(TextMeshProUGUI options_text)
	{
		// ControlAdapter is pointed at the ControlMapper added on this same object before
		// DirectorLogic joins it.
		GameObject go = Root("Director", typeof(ControlAdapter), typeof(CharacterController), typeof(Rewired.UI.ControlMapper.ControlMapper));
		go.GetComponent<ControlAdapter>().control_mapper = go.GetComponent<Rewired.UI.ControlMapper.ControlMapper>();
		DirectorLogic d = go.AddComponent<DirectorLogic>();
		// Three speech bubbles, Dialoguer0 to Dialoguer2, are built as children of the director
		// and stored in its three fields.
		d.dialoguer0 = Dialoguer(0, go.transform);
		d.dialoguer1 = Dialoguer(1, go.transform);
		d.dialoguer2 = Dialoguer(2, go.transform);
		// The script-action prefabs come from Asset by name and are only referenced here, not
		// instantiated.
		d.sa_movenpc_prefab = Asset<SA_MoveNpcLogic>("SA_MoveNpc");
		d.sa_systems_prefab = Asset<SA_SystemLogic>("SA_System");
		d.sa_bgtalk_prefab = Asset<SA_BgTalkLogic>("SA_BgTalk");
		d.sa_control_camera_prefab = Asset<SA_ControlCameraLogic>("SA_ControlCamera");
		d.sa_animator_prefab = Asset<SA_AnimateLogic>("SA_Animate");
		d.options_text = options_text;
		return go;
	}

	// "Dialoguer" + index, inactive until DirectorLogic.Awake: a speech bubble with its text and tail.
	static DialoguerLogic Dialoguer(int index, Transform parent)
	{
		GameObject go = Obj("Dialoguer" + index, parent);
		// Deactivated on its own, so activating the director later still leaves this bubble off.
		go.SetActive(false);
		DialoguerLogic d = go.AddComponent<DialoguerLogic>();
		d.text_bubble = Part<Image>("Bubble", go.transform).rectTransform;
		d.text_tail = Part<Image>("Tail", go.transform).rectTransform;
		// The text is parented under the bubble rather than the dialoguer root, so it follows the
		// bubble's rect.
		d.text_mesh_pro = Part<TextMeshProUGUI>("Text", d.text_bubble);
		d.text_transform = d.text_mesh_pro.rectTransform;
		return d;
	}

	static GameObject GuiCamera()
	{
		// One root under the GUI camera holds every HUD panel, so activating it runs all their
		// Awakes together, after the director's.
		GameObject go = Root("GuiCamera", typeof(Camera));
		Transform t = go.transform;

		ThingWheelLogic wheel = Part<ThingWheelLogic>("ThingWheel", t);
		// HighlightDiamond goes into no field; it exists only as a named child of the wheel.
		Part<SpriteRenderer>("HighlightDiamond", wheel.transform);
		wheel.tool_hud_graphic = Part<SpriteRenderer>("ToolHudGraphic", wheel.transform);
		wheel.tool_hud_number_graphic = Part<SpriteRenderer>("ToolHudNumber", wheel.transform);

		Transform heart = Part<HeartHudLogic>("HeartHud", t).transform;
		Part<SpriteRenderer>("HeartGraphic", heart);
		// The outline comes after the HP text: Awake's HPDisplay branch also sets the outline fields.
		Text("HPDisplay", heart, "0");
		Part<SpriteRenderer>("HeartOutlineGraphic", heart);

		Part<StaminaHudLogic>("StaminaHud", t);

		Transform money = Part<MoneyHudLogic>("MoneyHud", t).transform;
		Text("AmountDisplay", money);
		Part<SpriteRenderer>("CurrencyGraphic", money);
		// NewGetText is a second money text with its own Background child.
		Part<SpriteRenderer>("Background", Text("NewGetText", money).transform);

		Menu(t);
		Text("Text", Part<SubCommandsLogic>("SubCommands", t).transform);

		DisplayMessagesLogic messages = Part<DisplayMessagesLogic>("DisplayMessages", t);
		// Only the first message node is built, and DisplayMessagesLogic keeps it in
		// first_msg_node.
		messages.first_msg_node = Obj("MessageNode", messages.transform).transform;
		Text("Text", messages.first_msg_node);
		Part<SpriteRenderer>("Background", messages.first_msg_node);

		GameBoardLogic board = Part<GameBoardLogic>("GameBoard", t);
		// Timer and Score each get a plain holder with a Text and a Background under it, and the
		// board keeps all three references for each group.
		board.timer_transform = Obj("Timer", board.transform).transform;
		board.timer_text = Text("Text", board.timer_transform);
		board.timer_bg = Part<SpriteRenderer>("Background", board.timer_transform);
		board.score_transform = Obj("Score", board.transform).transform;
		board.score_text = Text("Text", board.score_transform);
		board.score_bg = Part<SpriteRenderer>("Background", board.score_transform);

		Part<SpriteRenderer>("Graphic", Part<CamHudLogic>("CamHud", t).transform);
		Part<ScreenCoversLogic>("ScreenCovers", t);
		FishingGame(t);
		return go;
	}

	// The inventory menu: FG (with the avatar), BG, the ItemGrid and the texts ItemGridLogic finds among its siblings.
	static void Menu(Transform gui)
	{
		Transform menu = Part<MenuLogic>("Menu", gui).transform;
		// The Avatar sits under FG and gets a SpriteRenderer added after its DPSpritePalette.
		Part<DPSpritePalette>("Avatar", Part<SpriteRenderer>("FG", menu).transform).gameObject.AddComponent<SpriteRenderer>();
		Part<SpriteRenderer>("BG", menu);
		ItemGridLogic grid = Part<ItemGridLogic>("ItemGrid", menu);
		Obj("RealCursor", grid.transform);
		Part<SpriteRenderer>("ShadowCursor", grid.transform);
		Obj("LeftPane", grid.transform);
		Obj("RightPane", grid.transform);
		grid.art_bg = Part<SpriteRenderer>("ArtBg", grid.transform);
		grid.art_unlock = Part<SpriteRenderer>("ArtUnlock", grid.transform);
		// Nested three deep: a Text under the menu, an Effects holder under that, and an Effects
		// text inside, giving Menu/Text/Effects/Effects.
		Text("Effects", Obj("Effects", Text("Text", menu).transform).transform);
		Text("CapacityText", menu);
		Text("MaxHpText", menu);
		Text("MenuName", menu);
		Text("LeftTrigger", menu);
		Text("RightTrigger", menu);
	}

	static void FishingGame(Transform gui)
	{
		FishingGameLogic f = Part<FishingGameLogic>("FishingMiniGame", gui);
		// Circle, Section and Arrow go under ReverseGroup, so a transform on that group moves them
		// together. Alert and FishStamina hang from the game root and are not affected by it.
		f.reverse_group = Obj("ReverseGroup", f.transform).transform;
		f.circle_graphic = Part<SpriteRenderer>("Circle", f.reverse_group);
		f.circle_transform = f.circle_graphic.transform;
		// Circle2 is a child of Circle and follows its transform.
		f.circle_graphic2 = Part<SpriteRenderer>("Circle2", f.circle_transform);
		f.section_graphic = Part<SpriteRenderer>("Section", f.reverse_group);
		f.section_transform = f.section_graphic.transform;
		f.arrow_graphic = Part<SpriteRenderer>("Arrow", f.reverse_group);
		f.arrow_transform = f.arrow_graphic.transform;
		f.alert_graphic = Part<SpriteRenderer>("Alert", f.transform);
		f.fish_stamina_transform = Obj("FishStamina", f.transform).transform;
		f.fish_stamina_bg_bar = Part<SpriteRenderer>("BgBar", f.fish_stamina_transform);
		// The shadow and HP bars are kept as transforms, and the background bar as a renderer.
		f.fish_stamina_shadow_bar = Part<SpriteRenderer>("ShadowBar", f.fish_stamina_transform).transform;
		f.fish_stamina_hp_bar = Part<SpriteRenderer>("HpBar", f.fish_stamina_transform).transform;
	}

	static GameObject MapDisplay()
	{
		GameObject go = Root("MapDisplay", typeof(MapNameLogic));
		Text("MapName", go.transform);
		Part<SpriteRenderer>("Window", go.transform);
		return go;
	}

	// Active before the level builder: the parallax layers (its children) measure from it in their Awake.
	static GameObject MainCam()
	{
		GameObject go = Root("MainCam", typeof(Camera), typeof(tk2dCamera), typeof(CameraLogic));
		// Five parallax layers, Parallax0 to Parallax4, each get their own new Material on
		// Unlit/Transparent with the LevelArt/none texture, so changing one layer's material
		// leaves the others alone.
		for (int i = 0; i < 5; i++)
			Obj("Parallax" + i, go.transform, typeof(MeshRenderer), typeof(ParallaxScroller)).GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = Resources.Load<Texture2D>("LevelArt/none") };
		return go;
	}

	static GameObject LevelBuilder(Transform main_cam)
	{
		GameObject go = Root("LevelBuilder");
		Transform render = Obj("AllTiles Render Data", go.transform).transform;
		// Six render layers, Layer 0 to Layer 5, are created under AllTiles Render Data.
		for (int i = 0; i < 6; i++) Obj("Layer " + i, render);
		Obj("Colliders", go.transform);

		LightEngine light = go.AddComponent<LightEngine>();
		// Every material is a new instance, so the two Sprite Palette Lighting groups and the two
		// Sprites/Default ones do not share state.
		light.tile_atlas_material = new Material(Shader.Find("Sprites/Default"));
		light.adaptive_light_group = new Material(Shader.Find("DP Shaders/Sprite Palette Lighting"));
		light.always_bright_group = new Material(Shader.Find("Sprites/Default"));
		light.top_tile_layer = new Material(Shader.Find("Sprites/Diffuse"));
		light.palette_swap_adaptive_group = new Material(Shader.Find("DP Shaders/Sprite Palette Lighting"));
		light.palette_swap_always_bright = new Material(Shader.Find("DP Shaders/Sprite Palette"));
		light.light_prefab = Asset<LightUnitLogic>("LightUnit");

		ParticleGenerator particles = go.AddComponent<ParticleGenerator>();
		particles.custom_particle_prefab = Asset<CustomParticleLogic>("CustomParticle");
		// Eight emitter slots, each null when the array is created.
		particles.particle_emitters = new ParticleEmitterLogic[8];

		ItemGenerator items = go.AddComponent<ItemGenerator>();
		items.damage_number_prefab = Asset<DamageNumberLogic>("DamageNumber");
		items.carcass_prefab = Asset<CarcassLogic>("Carcass");
		items.projectile_prefab = Asset<ProjectileLogic>("Projectile");
		items.loot_prefab = Asset<LootLogic>("Loot");
		items.pickup_prefab = Asset<PickupLogic>("Pickup");
		items.hitbox_prefab = Asset<Hitbox>("Hitbox");
		items.enemy_health_bar_prefab = Asset<EnemyHealthHudLogic>("EnemyHealthBar");
		items.world_map_foe_prefab = Asset<WorldMapFoeLogic>("WorldMapFoe");

		go.AddComponent<SoundGenerator>();
		go.AddComponent<JuiceEngine>().juice_slave_prefab = Asset<JuiceSlaveLogic>("JuiceSlave");

		LevelBuildLogic level = go.AddComponent<LevelBuildLogic>();
		level.animated_tile_prefab = Asset<AnimatedTileLogic>("AnimatedTile");
		level.AONC_prefab = Asset<AONCLogic>("AONC");
		level.terrain_prefab = Asset<TerrainLogic>("Terrain");
		level.trigger_prefab = Asset<TriggerLogic>("Trigger");
		level.ai_zone_prefab = Asset<AIZone>("AIZone");
		// In this method the ladder is the one prefab loaded straight from Resources as a
		// GameObject, at Prefabs/Ladder, instead of through Asset.
		level.ladder_prefab = Resources.Load<GameObject>("Prefabs/Ladder");
		level.water_prefab = Asset<WaterLogic>("Water");
		level.water_circle_prefab = Asset<WaterCircleLogic>("WaterCircle");
		level.liftable_prefab = Asset<BoxLogic>("Liftable");
		level.npc_prefab = Asset<NpcLogic>("Npc");
		level.door_prefab = Asset<FunnelStart>("Door");
		level.pipe_node_prefab = Asset<PipeNodeLogic>("PipeNode");
		level.tile_map = go.AddComponent<tk2dTileMap>();
		level.tile_map.height = 128;
		// includeInactive is true because MainCam and its layers are still inactive at this point;
		// without it the array would come back empty.
		level.parallax_scrollers = main_cam.GetComponentsInChildren<ParallaxScroller>(true);
		return go;
	}

	static GameObject SpriteLoader()
	{
		GameObject go = Root("SpriteLoader", typeof(SpriteLib));
		SaveCircleLogic circle = Part<SaveCircleLogic>("SaveCircle", go.transform);
		circle.book_sprite = Part<SpriteRenderer>("Book", circle.transform);
		circle.floor_light_sprite = Part<SpriteRenderer>("FloorLight", circle.transform);
		// The save circle's Animator is taken from the GameObject that Graphic returns for it, and
		// AnimateSaveCircle then sets that animator up.
		circle.animator = Graphic(circle.gameObject).GetComponent<Animator>();
		SavePrefabs.AnimateSaveCircle(circle.animator);
		return go;
	}

	// The player and the children GaleLogicOne.Start looks up by name.
	static GameObject Player()
	{
		// The Gale root carries the physics bodies and both movers, and GaleLogicOne is added
		// after them.
		GameObject go = Root("Gale", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(CircleCollider2D), typeof(LiftableMover), typeof(Mover2));
		go.tag = GL.tag_player;	// what NPCs' and doors' triggers look for
		Transform t = go.transform;
		GaleLogicOne gale = go.AddComponent<GaleLogicOne>();
		gale.original_texture = Resources.Load<Texture2D>("Art/gale");
		gale.my_javelin_prefab = Asset<MakeShiftOWPLogic>("Javelin");
		gale._hurtbox = Obj("Hurtbox", t, typeof(BoxCollider2D)).AddComponent<Hurtbox>();
		// The hurtbox, like every hitbox below, points logic_holder at the player root t.
		gale._hurtbox.logic_holder = t;

		GameObject interacter = Obj("Interacter", t, typeof(BoxCollider2D), typeof(GaleInteracter));
		interacter.layer = GL.num_layer_INTERACTER;	// a trigger: loot, pickups and water report to it
		interacter.GetComponent<BoxCollider2D>().isTrigger = true;
		interacter.tag = GL.tag_player;	// touch doors take only the player's interacter
		Part<SpriteRenderer>("InteractSign", interacter.transform);
		GameObject graphic = Obj("Graphic", t, typeof(SpriteRenderer), typeof(Animator), typeof(DPSpritePalette), typeof(SpriteEventScript));
		Part<SpriteRenderer>("ItemSprite", graphic.transform);
		Part<SpriteRenderer>("AimReticule", t);
		// Seven named hitbox children, each with a BoxCollider2D and a Hitbox whose logic_holder
		// is the player root.
		foreach (string name in new[] { "Hitbox_front", "Hitbox_air", "Hitbox_charged", "Hitbox_whirl1", "Hitbox_whirl2", "Hitbox_head", "Hitbox_rocket" })
			Obj(name, t, typeof(BoxCollider2D)).AddComponent<Hitbox>().logic_holder = t;
		GameObject timer = Obj("GaleTimer", t, typeof(SpriteRenderer), typeof(GaleTimerLogic));
		// The timer face and its Hand child take their sprites straight from Resources under Art.
		timer.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Art/gale_timer");
		Part<SpriteRenderer>("Hand", timer.transform).sprite = Resources.Load<Sprite>("Art/gale_timer_hand");
		CookingInterfaceLogic cooking = Obj("CookingInterface", t).AddComponent<CookingInterfaceLogic>();
		// CookingInterface is a child holding three renderers: Bar, Button and Remaining.
		cooking._bar_sprite = Part<SpriteRenderer>("Bar", cooking.transform);
		cooking._button_sprite = Part<SpriteRenderer>("Button", cooking.transform);
		cooking._remaining_indicator_sprite = Part<SpriteRenderer>("Remaining", cooking.transform);

		// The lamp is a holder with a sprite and a Light under it, and GaleLogicOne keeps all
		// three.
		gale._lamp_parent_transform = Obj("Lamp", t).transform;
		gale._lamp_sprite_transform = Part<SpriteRenderer>("LampSprite", gale._lamp_parent_transform).transform;
		gale._lamp_bulblight = Part<Light>("LampLight", gale._lamp_parent_transform);
		// The lure: its graphic, then the fishing line (the inspector's _string_transform), both read by its Awake; it
		// stays disabled (INACTIVE) until cast.
		gale._fish_lure_logic = Root("FishLure", typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(FishLureLogic)).GetComponent<FishLureLogic>();
		gale._fish_lure_transform = gale._fish_lure_logic.transform;
		Part<SpriteRenderer>("Graphic", gale._fish_lure_transform);
		gale._fish_lure_logic._string_transform = Part<SpriteRenderer>("String", gale._fish_lure_transform).transform;
		// FishLure is its own root, not a child of the player. Activating it here, after
		// _string_transform is set, runs its Awake during Build, before any root in the activation
		// loop wakes.
		gale._fish_lure_logic.gameObject.SetActive(true);
		// Arming runs while the player root is still inactive, before its Awakes.
		CombatPrefabs.ArmPlayer(go);
		return go;
	}
}
