// Prefabs for the combat jobs, built in code from the game's own classes: every enemy and boss prefab that
// LevelBuildLogic's PREFAB_NAME_MAP names (with the children each class looks up by type or name), and the
// pooled pieces of ItemGenerator that take part in fights (projectile, borrowed hitbox, carcass, loot, coin,
// world map foe). Art stays blank: sprites and animations are the stand-in's placeholders.
using UnityEngine;
using static Prefabs;

public static class CombatPrefabs
{
	/// <summary>
	/// Neither the Enemy calls nor the direct RegisterPrefab calls build anything here. Each one
	/// hands over a builder as a delegate, so a GameObject is made only when that delegate is
	/// invoked. Enemy adds the "Prefabs/" prefix itself, while the direct calls spell out the full
	/// path.
	/// </summary>
	public static void Register()
	{
		// regular enemies
		Enemy<AquaFoeLogic>("EnemyAquaFoe", Body.Circle, "Hitbox", "HitboxTail");
		Enemy<BoarLogic>("EnemyBoar", Body.Mover, "Hitbox", "HitboxHoofs");
		Enemy<BorgLogic>("EnemyBorg", Body.Mover, "Hitbox", "Hitbox2");
		Enemy<BowKnightLogic>("EnemyBowKnight", Body.Mover, "Hitbox");
		Enemy<CrawlerLogic>("EnemyCrawler", Body.CircleRigid, "Hitbox");
		Enemy<CreepLogic>("EnemyCreep", Body.Box, "Hitbox");
		Enemy<DrakeLogic>("EnemyDrake", Body.Mover, "Hitbox");
		Enemy<GreenToadLogic>("EnemyGreenToad", Body.Mover, "Hitbox");
		Enemy<HarpyLogic>("EnemyHarpy", Body.Box, "Hitbox");
		// Varmint and JointCritter must keep a child named "Hitbox". Wire finds that child and
		// replaces its box collider with a circle.
		Enemy<JointCritterLogic>("EnemyJointCritter", Body.Joint, "Hitbox");
		Enemy<KoboldLogic>("EnemyKobold", Body.Mover, "Hitbox");
		Enemy<ManEaterLogic>("EnemyManEater", Body.BoxRigid, "Hitbox");
		Enemy<MineLogic>("EnemyMine", Body.Mover, "Hitbox");
		// Nest is given no hitbox names, so the loop in Enemy adds none. It gets only a body, a
		// graphic and one hurtbox.
		Enemy<NestLogic>("EnemyNest", Body.Box);
		Enemy<NinjaLogic>("EnemyNinja", Body.Mover, "Hitbox");
		// Seven names give seven separate hitbox children, all hanging directly from the root.
		Enemy<ShadowLogic>("EnemyGaleShadow", Body.Mover, "Hitbox_front", "Hitbox_air", "Hitbox_charged", "Hitbox_whirl1", "Hitbox_whirl2", "Hitbox_head", "Hitbox_rocket");
		Enemy<SlimeLogic>("EnemySlime", Body.Mover, "Hitbox");
		Enemy<SpearKnightLogic>("EnemySpearKnight", Body.Mover, "Hitbox", "Hitbox2", "Hitbox3");
		Enemy<StealerBirdLogic>("EnemyStealerBird", Body.Box, "Hitbox");
		Enemy<TentacleLogic>("EnemyTentacle", Body.Box, "Hitbox");
		Enemy<TrollLogic>("EnemyTroll", Body.Mover, "HitboxClub", "HitboxFeet");
		Enemy<VarmintLogic>("EnemyVarmint", Body.Box, "Hitbox");
		Enemy<VikingLogic>("EnemyViking", Body.Mover, "Hitbox", "Hitbox2");
		Enemy<WendigoLogic>("EnemyWendigo", Body.Mover, "Hitbox", "Hitbox2");
		Enemy<WreckerLogic>("EnemyWrecker", Body.Mover, "Hitbox", "Hitbox2");
		Enemy<ZombotLogic>("EnemyZombot", Body.Mover, "Hitbox");
		// These builders need shapes that Enemy cannot make, so they are passed in as method
		// groups. The same goes for the boss builders further down.
		Resources.RegisterPrefab("Prefabs/EnemyMegalith", Megalith);
		Resources.RegisterPrefab("Prefabs/EnemyRobotFlyer", RobotFlyer);
		Resources.RegisterPrefab("Prefabs/EnemyTurret", Turret);
		Resources.RegisterPrefab("Prefabs/EnemyShootTarget", ShootTarget);
		// bosses
		Enemy<P1BossKoboldLogic>("EnemyP1BossKobold", Body.Mover, "Hitbox");
		Enemy<P1CohortLogic>("EnemyP1Cohort", Body.Mover, "Hitbox");
		Enemy<MatriarchLogic>("EnemyMatriarch", Body.Mover, "Hitbox");
		Enemy<SlimeBossLogic>("EnemySlimeBoss", Body.Mover, "Hitbox");
		Enemy<PhalanxLogic>("EnemyPhalanx", Body.Box, "Hitbox");
		// BossToad does not use Root, because it needs several root colliders of its own sizes.
		Resources.RegisterPrefab("Prefabs/EnemyP1BossToad", BossToad);
		Resources.RegisterPrefab("Prefabs/EnemyP1BossDrake", BossDrake);
		Resources.RegisterPrefab("Prefabs/EnemyP1BossKobold2", BossKobold2);
		Resources.RegisterPrefab("Prefabs/EnemyP1KoboldShip", KoboldShip);
		Resources.RegisterPrefab("Prefabs/EnemyQueen", QueenBug);
		Resources.RegisterPrefab("Prefabs/EnemySuperComputer", SuperComp);
		Resources.RegisterPrefab("Prefabs/EnemyGreatMother", GreatMother);
		// ItemGenerator's pieces that take part in fights, with the layers, triggers and owners the physics and the hit
		// code go by.
		Resources.RegisterPrefab("Prefabs/Projectile", Projectile);
		Resources.RegisterPrefab("Prefabs/Hitbox", BorrowedHitbox);
		Resources.RegisterPrefab("Prefabs/Carcass", Carcass);
		Resources.RegisterPrefab("Prefabs/Loot", Loot);
		Resources.RegisterPrefab("Prefabs/Pickup", Pickup);
		Resources.RegisterPrefab("Prefabs/WorldMapFoe", WorldMapFoe);
	}

	/// <summary>
	/// The fighting parts of the scene's player (MainScene): its body on the player layer, its hurtbox and hitboxes on
	/// theirs as triggers, and the clips whose events swing the sword.
	/// </summary>
	public static void ArmPlayer(GameObject player)
	{
		// Only the root goes on the player layer here. Hurtbox and hitbox objects are moved to
		// their own layers below, whatever layer they had before.
		player.layer = GL.num_layer_PLAYER;
		// The true argument includes inactive children, so hurtboxes that are switched off right
		// now are set up too. Every one found gets the same team, material and a poise of 1.
		foreach (Hurtbox hurtbox in player.GetComponentsInChildren<Hurtbox>(true))
		{
			hurtbox.gameObject.layer = GL.num_layer_HURTBOX;
			// This throws if a hurtbox object has no Collider2D, because GetComponent then returns
			// null.
			hurtbox.GetComponent<Collider2D>().isTrigger = true;
			hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.FRIENDLY;
			hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
			hurtbox.poise = 1f;
		}
		// Inactive hitboxes are included as well. An attack hitbox that is enabled only during a
		// swing therefore already has its layer, trigger flag and friendly team.
		foreach (Hitbox hitbox in player.GetComponentsInChildren<Hitbox>(true))
		{
			hitbox.gameObject.layer = GL.num_layer_HITBOX;
			hitbox.GetComponent<Collider2D>().isTrigger = true;
			hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.FRIENDLY;
		}
		// GaleLogicOne's animation states (the anim_state values its _GoToState sets) and the events their clips send
		// to SpriteEventScript: the swing opens the front hitbox, the end lets the next attack chain.
		RuntimeAnimatorController controller = new RuntimeAnimatorController("anim");
		// Clip(0.35f, false, 0.1f, 100, 0.3f, 101) makes a non-looping 0.35 s clip that sends
		// event 100 at 0.1 s and event 101 at 0.3 s, both before the clip ends. The aerial clip
		// sends only 103, at 0.1 s.
		controller.AddState(17, Clip(0.35f, false, 0.1f, 100, 0.3f, 101));	// first swing
		controller.AddState(18, Clip(0.35f, false, 0.1f, 100, 0.3f, 101));	// second swing
		controller.AddState(19, Clip(0.35f, false, 0.1f, 103));			// aerial swing
		// Find checks only direct children named "Graphic". If that child or its Animator is
		// missing, this line throws.
		player.transform.Find("Graphic").GetComponent<Animator>().runtimeAnimatorController = controller;
	}

	/// <summary>
	/// A clip whose events call SpriteEventScript.SendAnimEvent: pairs of (time, event id).
	/// </summary>
	static AnimationClip Clip(float length, bool loop, params float[] events)
	{
		AnimationClip clip = new AnimationClip();
		clip.length = length;
		clip.isLooping = loop;
		// The loop reads events two at a time, and the i + 1 bound drops a trailing unpaired
		// value. For example, (0.1, 100, 0.3) yields one event and an empty list yields none.
		for (int i = 0; i + 1 < events.Length; i += 2)
		{
			AnimationEvent evt = new AnimationEvent();
			evt.time = events[i];
			evt.functionName = "SendAnimEvent";
			// The id arrives as a float in the params array and is truncated back to int. Whole
			// numbers such as 100 or 103 come back unchanged.
			evt.intParameter = (int)events[i + 1];
			clip.AddEvent(evt);
		}
		return clip;
	}

	// ============================================================= PARTS ================================================================= //

	enum Body { Box, Mover, Circle, CircleRigid, BoxRigid, Joint }

	/// <summary>
	/// The switch covers all six Body values, so every root gets exactly one collider one unit
	/// across: either a 1 by 1 box or a circle of radius 0.5. Mover adds Mover2, the Rigid cases
	/// add a Rigidbody2D, and Joint adds both a Rigidbody2D and a DistanceJoint2D.
	/// </summary>
	static GameObject Root(string name, Body body)
	{
		GameObject go = Node(name, null, GL.num_layer_ENEMY);
		switch (body)
		{
			case Body.Mover:
				go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
				go.AddComponent<Mover2>();
				break;
			case Body.Box:
				go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
				break;
			case Body.BoxRigid:
				go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
				go.AddComponent<Rigidbody2D>();
				break;
			case Body.Circle:
				go.AddComponent<CircleCollider2D>().radius = 0.5f;
				break;
			case Body.CircleRigid:
				go.AddComponent<CircleCollider2D>().radius = 0.5f;
				go.AddComponent<Rigidbody2D>();
				break;
			case Body.Joint:
				go.AddComponent<CircleCollider2D>().radius = 0.5f;
				go.AddComponent<Rigidbody2D>();
				go.AddComponent<DistanceJoint2D>();
				break;
		}
		return go;
	}

	/// <summary>
	/// The common enemy shape: a body, an AnimObject graphic, one Hurtbox and the named hitboxes; the
	/// class goes on last so that its lookups in Awake find the rest.
	/// </summary>
	static void Enemy<T>(string prefab, Body body, params string[] hitboxes) where T : MonoBehaviour
	{
		// The lambda captures prefab, body and hitboxes, so each call of the registered delegate
		// builds a fresh object from the same arguments. prefab is used twice: for the path after
		// "Prefabs/" and for the root's name.
		Resources.RegisterPrefab("Prefabs/" + prefab, () =>
		{
			GameObject go = Root(prefab, body);
			Graphic(go, "AnimObject");
			Hurt(go, go.transform);
			// Hitboxes are made in the order given. Each is parented to the root and gets the root
			// transform as Hit's second argument.
			foreach (string hitbox in hitboxes)
			{
				Hit(go, go.transform, hitbox);
			}
			T logic = go.AddComponent<T>();
			// Wire runs after the class has been added, so the references it sets are filled in
			// only after AddComponent returns.
			Wire(logic, go);
			return go;
		});
	}

	/// <summary>
	/// Inspector references of the classes built by Enemy.
	/// </summary>
	static void Wire(MonoBehaviour logic, GameObject go)
	{
		// This check stands apart from the else-if chain below. A JointCritterLogic therefore gets
		// both the circle hitbox and its own branch further down.
		if (logic is VarmintLogic || logic is JointCritterLogic)
		{
			// their hitbox is a circle (SetColliderSize(false, ...)); Hitbox keeps its box beside it, off
			GameObject hitbox = go.transform.Find("Hitbox").gameObject;
			// This relies on Hit having put a BoxCollider2D on the "Hitbox" child. If Find or
			// GetComponent returned null, this line would throw.
			hitbox.GetComponent<BoxCollider2D>().enabled = false;
			hitbox.AddComponent<CircleCollider2D>().isTrigger = true;
		}
		if (logic is AquaFoeLogic aqua)
		{
			// Both names match the strings passed for EnemyAquaFoe in Register, so renaming either
			// one there breaks these lookups.
			aqua._hitbox = go.transform.Find("Hitbox").GetComponent<Hitbox>();
			aqua._hitbox_tail = go.transform.Find("HitboxTail").GetComponent<Hitbox>();
		}
		else if (logic is CrawlerLogic crawler)
		{
			// The scan points are children of the root on the enemy layer, placed against the 0.5
			// radius body circle. GroundScan at (0, -0.5) is the bottom edge, NoseScan at (0.5, 0)
			// is the front edge, and MandibleScan at (0.5, -0.25) sits below the nose. BodyScan
			// keeps whatever position Node gives it.
			crawler.body_scan_pt = Node("BodyScan", go, go.layer).transform;
			crawler.ground_scan_pt = Node("GroundScan", go, go.layer).transform;
			crawler.ground_scan_pt.localPosition = new Vector3(0f, -0.5f, 0f);
			crawler.nose_scan_pt = Node("NoseScan", go, go.layer).transform;
			crawler.nose_scan_pt.localPosition = new Vector3(0.5f, 0f, 0f);
			crawler.mandible_scan_pt = Node("MandibleScan", go, go.layer).transform;
			crawler.mandible_scan_pt.localPosition = new Vector3(0.5f, -0.25f, 0f);
		}
		else if (logic is JointCritterLogic critter)
		{
			// GetComponentInChildren returns the first Hurtbox it finds. Enemy made only one, so
			// this is the body's hurtbox.
			critter.hurtbox = go.GetComponentInChildren<Hurtbox>();
			Sprite(go, "StringGraphic");
		}
		else if (logic is HarpyLogic || logic is StealerBirdLogic)
		{
			// the item it carries, and that item's own hurtbox
			Sprite(go, "CarriedItem");
			// Only the harpy gets the second hurtbox, "CarriedHurtbox". The stealer bird gets the
			// carried sprite alone.
			if (logic is HarpyLogic)
			{
				Hurt(go, go.transform, "CarriedHurtbox");
			}
		}
		else if (logic is ZombotLogic)
		{
			// The palette goes on the object holding the first Animator the search meets, and the
			// root is checked before its children.
			go.GetComponentInChildren<Animator>().gameObject.AddComponent<DPSpritePalette>();
		}
		else if (logic is PhalanxLogic)
		{
			// MouthBarrel is only created and named here; no field is set to it.
			Node("MouthBarrel", go, go.layer);
		}
	}

	// ============================================================= ONE-OFF ENEMIES ======================================================== //

	static GameObject Megalith()
	{
		// No hurtbox or hitbox is made for the Megalith. Its parts are sprites under "Graphic",
		// and the laser sprite sits one level deeper under "Laser", so it moves with that node.
		GameObject go = Root("EnemyMegalith", Body.Box);
		GameObject gfx = Node("Graphic", go, go.layer);
		GameObject laser = Node("Laser", gfx, go.layer);
		MegalithLogic logic = go.AddComponent<MegalithLogic>();
		logic.graphic_parent = gfx.transform;
		logic.base_sprite = Sprite(gfx, "Base");
		logic.eye_sprite = Sprite(gfx, "Eye");
		logic.laser_sprite = Sprite(laser, "LaserSprite");
		logic.sight_sprite = Sprite(gfx, "Sight");
		logic.music_sprite = Sprite(gfx, "Music");
		return go;
	}

	static GameObject RobotFlyer()
	{
		GameObject go = Root("EnemyRobotFlyer", Body.Mover);
		GameObject gfx = Node("Graphic", go, go.layer);
		// The hurtbox hangs from the root, while the propeller, gun and hitbox hang from
		// "Graphic". The hitbox still passes the root transform as its second argument.
		Hurt(go, go.transform);
		RobotFlyerLogic logic = go.AddComponent<RobotFlyerLogic>();
		GameObject propeller = Graphic(gfx, "Propeller");
		// The gun is a bare node given a renderer and an Animator by type, and gun_anim below
		// reads that Animator back.
		GameObject gun = Node("Gun", gfx, go.layer, typeof(SpriteRenderer), typeof(Animator));
		Hit(gfx, go.transform);
		// GetComponent returns null if Graphic put no Animator on the propeller, which would leave
		// propeller_anim empty.
		logic.propeller_anim = propeller.GetComponent<Animator>();
		logic.gun_anim = gun.GetComponent<Animator>();
		return go;
	}

	static GameObject Turret()
	{
		GameObject go = Root("EnemyTurret", Body.Box);
		GameObject gfx = Node("Graphic", go, go.layer);
		TurretGunLogic logic = go.AddComponent<TurretGunLogic>();
		logic.graphic_parent = gfx.transform;
		logic.base_sprite = Sprite(gfx, "Base");
		logic.gun_sprite = Sprite(gfx, "Gun");
		// The Animator is added to the gun sprite's own object. The laser sprite is made a child
		// of that object, so it moves and turns with the gun.
		logic.gun_sprite.gameObject.AddComponent<Animator>();
		logic.laser_sprite = Sprite(logic.gun_sprite.gameObject, "Laser");
		// Hurt returns the Hurtbox it made, so the class's field can take it directly.
		logic.hurtbox = Hurt(go, go.transform);
		return go;
	}

	static GameObject ShootTarget()
	{
		GameObject go = Root("EnemyShootTarget", Body.Box);
		Hurt(go, go.transform);
		Sprite(go, "MainGraphic");
		Sprite(go, "StickGraphic");
		// The class goes on after the hurtbox and both sprites already exist.
		go.AddComponent<ShootTargetLogic>();
		return go;
	}

	static GameObject BossToad()
	{
		// The root is built with Node rather than Root, because Root would add a 1 by 1 collider.
		// Here the root holds a 4 by 3 box, a 3 by 1 box and a circle of radius 1.5 together.
		GameObject go = Node("EnemyP1BossToad", null, GL.num_layer_ENEMY);
		go.AddComponent<BoxCollider2D>().size = new Vector2(4f, 3f);
		go.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
		go.AddComponent<CircleCollider2D>().radius = 1.5f;
		go.AddComponent<Mover2>();
		Graphic(go, "AnimObject");
		Hit(go, go.transform, "HitboxFront");
		Hit(go, go.transform, "HitboxBack");
		Hit(go, go.transform, "HitboxWindAll");
		// The two trailing numbers size the hurtbox, 2 by 3 for both front and back. Calls without
		// them use Hurt's defaults.
		Hurt(go, go.transform, "HurtboxFront", 2f, 3f);
		Hurt(go, go.transform, "HurtboxBack", 2f, 3f);
		go.AddComponent<P1BossToadLogic>();
		return go;
	}

	static GameObject BossDrake()
	{
		GameObject go = Root("EnemyP1BossDrake", Body.Mover);
		Graphic(go, "AnimObject");
		Hit(go, go.transform, "HitboxCirc");
		Hit(go, go.transform, "HitboxTail");
		Hurt(go, go.transform, "HurtboxFront");
		Hurt(go, go.transform, "HurtboxBack");
		Hurt(go, go.transform, "HurtboxCirc");
		// No references are set on P1BossDrakeLogic. Its two hitboxes and three hurtboxes exist
		// only as children with the names above.
		go.AddComponent<P1BossDrakeLogic>();
		return go;
	}

	static GameObject BossKobold2()
	{
		GameObject go = Root("EnemyP1BossKobold2", Body.Mover);
		Graphic(go, "AnimObject");
		Hurt(go, go.transform);
		P1BossKobold2Logic logic = go.AddComponent<P1BossKobold2Logic>();
		// Hit returns the Hitbox it makes, so each attack's hitbox goes straight into its field.
		// All three are made after the class has been added.
		logic._swipe_hitbox = Hit(go, go.transform, "HitboxSwipe");
		logic._dive_hitbox = Hit(go, go.transform, "HitboxDive");
		logic._dive_slash_hitbox = Hit(go, go.transform, "HitboxDiveSlash");
		return go;
	}

	static GameObject KoboldShip()
	{
		GameObject go = Root("EnemyP1KoboldShip", Body.Box);
		Graphic(go, "AnimObject");
		GameObject gun = Node("Gun", go, go.layer);
		// The gun sits 1 unit below the ship's centre. Its graphic, the laser beam, the laser
		// hitbox and the gun hurtbox are all its children, so they follow it.
		gun.transform.localPosition = new Vector3(0f, -1f, 0f);
		Graphic(gun, "GunGraphic");
		GameObject laser = Node("LaserBeam", gun, go.layer);
		laser.AddComponent<Animator>();
		Hit(gun, go.transform, "HitboxLaser");
		P1KoboldShipLogic logic = go.AddComponent<P1KoboldShipLogic>();
		logic._gun_transform = gun.transform;
		logic._laser_beam_transform = laser.transform;
		// The body hurtbox is 4 by 2 and hangs from the root. The gun hurtbox hangs from the gun
		// but still passes the root transform, like the other parts.
		logic._body_hurtbox = Hurt(go, go.transform, "HurtboxBody", 4f, 2f);
		logic._gun_hurtbox = Hurt(gun, go.transform, "HurtboxGun");
		return go;
	}

	static GameObject QueenBug()
	{
		GameObject go = Root("EnemyQueen", Body.Box);
		Graphic(go, "AnimObject");
		QueenBugLogic logic = go.AddComponent<QueenBugLogic>();
		// The body hitbox is 3 by 2 and the flesh hurtbox 2 by 2. The fang hitbox and mask hurtbox
		// take the defaults.
		logic.body_hitbox = Hit(go, go.transform, "HitboxBody", 3f, 2f);
		logic.fang_hitbox = Hit(go, go.transform, "HitboxFang");
		logic.flesh_hurtbox = Hurt(go, go.transform, "HurtboxFlesh", 2f, 2f);
		logic.mask_hurtbox = Hurt(go, go.transform, "HurtboxMask");
		return go;
	}

	static GameObject SuperComp()
	{
		GameObject go = Root("EnemySuperComputer", Body.Box);
		SuperCompLogic logic = go.AddComponent<SuperCompLogic>();
		logic.shield_graphic = Graphic(go, "Shield").GetComponent<SpriteRenderer>();
		// The skull node carries the skull graphic, the eye and the skull hurtbox. The shield
		// graphic and shield hurtbox stay on the root.
		GameObject skull = Node("MajorSkull", go, go.layer);
		logic.major_skull = skull.transform;
		logic.skull_graphic = Graphic(skull, "Skull").GetComponent<SpriteRenderer>();
		logic.eye_graphic = Sprite(skull, "Eye");
		logic.shield_hurtbox = Hurt(go, go.transform, "HurtboxShield", 3f, 3f);
		logic.skull_hurtbox = Hurt(skull, go.transform, "HurtboxSkull");
		logic.shock_panels = ShockPanels(go, 3);
		return go;
	}

	static GameObject GreatMother()
	{
		GameObject go = Root("EnemyGreatMother", Body.Box);
		GreatMotherLogic logic = go.AddComponent<GreatMotherLogic>();
		logic.shield_graphic = Graphic(go, "Shield").GetComponent<SpriteRenderer>();
		GameObject skull = Node("MajorSkull", go, go.layer);
		logic.major_skull = skull.transform;
		logic.skull_graphic = Graphic(skull, "Skull").GetComponent<SpriteRenderer>();
		logic.eye_graphic = Sprite(skull, "Eye");
		logic.gun_graphic = Sprite(skull, "Gun");
		// GunTip is a child of the gun sprite's object, and no field is set to it.
		Node("GunTip", logic.gun_graphic.gameObject, go.layer);
		// The array has eight slots, all of them null, because no sprite is put into them here.
		logic.boss_sprites = new Sprite[8];
		logic.shield_hurtbox = Hurt(go, go.transform, "HurtboxShield", 3f, 3f);
		logic.skull_hurtbox = Hurt(skull, go.transform, "HurtboxSkull");
		logic.skull_saw_hitbox = Hit(skull, go.transform, "HitboxSaw");
		logic.shock_panels = ShockPanels(go, 3);
		return go;
	}

	static ShockPanelLogic[] ShockPanels(GameObject parent, int count)
	{
		// With count 3 the panels are named ShockPanel0, ShockPanel1 and ShockPanel2, each a child
		// of parent on the parent's layer. A count of 0 gives an empty array.
		ShockPanelLogic[] panels = new ShockPanelLogic[count];
		for (int i = 0; i < count; i++)
		{
			GameObject panel = Node("ShockPanel" + i, parent, parent.layer);
			Graphic(panel, "AnimObject");
			// Unlike the other parts, each panel's hitbox passes the panel's own transform, not
			// the boss root, as its second argument.
			Hit(panel, panel.transform);
			panels[i] = panel.AddComponent<ShockPanelLogic>();
		}
		return panels;
	}

	// ============================================================= ITEM GENERATOR ========================================================= //

	static GameObject Projectile()
	{
		GameObject go = Node("Projectile", null, GL.num_layer_HITBOX);
		Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
		// A kinematic body lets trigger contacts register while gravity and forces leave it in
		// place, so all its motion must come from code.
		rb.isKinematic = true;
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		// A box and a circle trigger both stay present; nothing here switches either one off.
		CircleCollider2D circle = go.AddComponent<CircleCollider2D>();
		circle.isTrigger = true;
		Graphic(go, "Graphic");
		// The Hitbox sits on the root itself rather than on a child made by Hit. Its logic_holder
		// points back at that same root, and its team is neutral.
		Hitbox hitbox = go.AddComponent<Hitbox>();
		hitbox.logic_holder = go.transform;
		hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
		go.AddComponent<ProjectileLogic>();
		return go;
	}

	static GameObject BorrowedHitbox()
	{
		GameObject go = Node("Hitbox", null, GL.num_layer_HITBOX);
		go.AddComponent<Rigidbody2D>().isKinematic = true;
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		go.AddComponent<CircleCollider2D>().isTrigger = true;
		Hitbox hitbox = go.AddComponent<Hitbox>();
		// Only the cleanup method is set here; team and logic holder stay at Hitbox's defaults.
		hitbox._cleanup_method = Hitbox.CLEANUP_METHOD.BORROWED;
		return go;
	}

	static GameObject Carcass()
	{
		GameObject go = Node("Carcass", null, GL.num_layer_DEAD);
		// Unlike the projectile, this body is not made kinematic, so gravity acts on the carcass.
		// It carries both a 0.4 circle and a 0.8 by 0.5 box.
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<CircleCollider2D>().radius = 0.4f;
		go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.5f);
		Graphic(go, "Graphic");
		go.AddComponent<CarcassLogic>();
		return go;
	}

	static GameObject Loot()
	{
		GameObject go = Node("Loot", null, GL.num_layer_LOOT);
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<CircleCollider2D>().radius = 0.4f;
		Hurtbox hurtbox = Hurt(go, go.transform);
		// This assignment comes after Hurt, so it replaces whatever team Hurt gave the hurtbox.
		hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
		LootLogic logic = go.AddComponent<LootLogic>();
		logic._sprite = Sprite(go, "Graphic");
		logic._highlight = Sprite(go, "Highlight");
		return go;
	}

	static GameObject Pickup()
	{
		GameObject go = Node("Pickup", null, GL.num_layer_PICKUP);
		// A dynamic body with a 0.5 by 0.5 box, on its own layer, carrying only a graphic and
		// PickupLogic.
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
		Sprite(go, "Graphic");
		go.AddComponent<PickupLogic>();
		return go;
	}

	static GameObject WorldMapFoe()
	{
		GameObject go = Node("WorldMapFoe", null, GL.num_layer_ENEMY);
		go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
		// the map-walking player's body is a dynamic circle: the foe must not wall it off, it closes in to 0.5 to start a battle
		go.GetComponent<BoxCollider2D>().isTrigger = true;
		// Mover2 is added only after the box has already been made a trigger.
		go.AddComponent<Mover2>();
		Graphic(go, "Graphic");
		go.AddComponent<WorldMapFoeLogic>();
		return go;
	}
}
