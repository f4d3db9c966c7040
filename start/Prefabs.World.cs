// Prefabs for the world jobs, built in code from the game's own classes: the puzzle pieces and critters that
// LevelBuildLogic's PREFAB_NAME_MAP names for "puzzle" objects (with the children each class looks up by type
// or name). Art stays blank: sprites and animations are the stand-in's placeholders.
using UnityEngine;
using static Prefabs;

public static class WorldPrefabs
{
	public static void Register()
	{
		Resources.RegisterPrefab("Prefabs/PuzzleHitSwitch", HitSwitch);
		Resources.RegisterPrefab("Prefabs/PuzzleLiftDoor", LiftDoor);
		Resources.RegisterPrefab("Prefabs/PuzzleConveyor", Conveyor);
		Resources.RegisterPrefab("Prefabs/PuzzleSpawner", Spawner);
		Resources.RegisterPrefab("Prefabs/PuzzleSolidWall", SolidWall);
		Resources.RegisterPrefab("Prefabs/PuzzleTrapShooter", TrapShooter);
		Resources.RegisterPrefab("Prefabs/PuzzleRecycler", Recycler);
		Resources.RegisterPrefab("Prefabs/PuzzleMassChecker", MassChecker);
		Resources.RegisterPrefab("Prefabs/PuzzleMakeShiftOWP", FallingPlatform);
		Resources.RegisterPrefab("Prefabs/PuzzleFruit", Fruit);
		Resources.RegisterPrefab("Prefabs/PuzzleAnimalLife", AnimalLife);
		Resources.RegisterPrefab("Prefabs/PuzzleAnimalLifeSmall", AnimalLifeSmall);
	}

	// ============================================================= PARTS ================================================================= //

	/// <summary>
	/// The world's hurtboxes: neutral, of no material, poise 1 (critters set their own).
	/// </summary>
	static Hurtbox Hurt(GameObject parent, float w = 1f, float h = 1f)
	{
		return Prefabs.Hurt(parent, parent.transform, "Hurtbox", w, h, Hitbox.TEAM_ORIENTATION.NEUTRAL, Hurtbox.HURTBOX_MATERIAL.NONE);
	}

	/// <summary>
	/// Terrain pieces carry all three collider kinds; TerrainLogic keeps one of them on.
	/// </summary>
	static GameObject Terrain(string name)
	{
		return Node(name, null, GL.num_layer_GROUND, typeof(BoxCollider2D), typeof(PolygonCollider2D), typeof(EdgeCollider2D), typeof(TerrainLogic));
	}

	/// <summary>
	/// A clip that sends one SpriteEventScript string event at the given time.
	/// </summary>
	static AnimationClip StringEventClip(float length, float time, string message)
	{
		AnimationClip clip = new AnimationClip();
		clip.length = length;
		clip.AddEvent(StringEvent(time, message));
		return clip;
	}

	// ============================================================= PUZZLES =============================================================== //

	static GameObject HitSwitch()
	{
		GameObject go = Node("PuzzleHitSwitch", null, GL.num_layer_GROUND);
		go.AddComponent<BoxCollider2D>();
		GameObject gfx = Graphic(go);
		GameObject highlight = Node("Highlight", gfx, go.layer);
		Hurt(go);
		HitSwitchLogic logic = go.AddComponent<HitSwitchLogic>();
		logic._sprite = gfx.GetComponent<SpriteRenderer>();
		logic._highlight = highlight.AddComponent<SpriteRenderer>();
		return go;
	}

	static GameObject LiftDoor()
	{
		GameObject go = Terrain("PuzzleLiftDoor");
		// LiftDoorLogic tells its two sprites apart by sorting order: the higher one is the front.
		Sprite(go, "Back").sortingOrder = 0;
		Sprite(go, "Front").sortingOrder = 1;
		go.AddComponent<LiftDoorLogic>();
		return go;
	}

	static GameObject Conveyor()
	{
		GameObject go = Terrain("PuzzleConveyor");
		// The belt is its box: nothing sets up the polygon and edge, which would stand in the way of what it carries.
		go.GetComponent<PolygonCollider2D>().enabled = go.GetComponent<EdgeCollider2D>().enabled = false;
		Graphic(go);
		go.AddComponent<ConveyerLogic>();
		return go;
	}

	static GameObject Spawner()
	{
		GameObject go = new GameObject("PuzzleSpawner");
		go.AddComponent<BoxCollider2D>();
		// The spawn animations (front loader 2, back loader 12) send "spawn" halfway through.
		RuntimeAnimatorController controller = new RuntimeAnimatorController("anim");
		controller.AddState(2, StringEventClip(1f, 0.5f, "spawn"));
		controller.AddState(12, StringEventClip(1f, 0.5f, "spawn"));
		Graphic(go).GetComponent<Animator>().runtimeAnimatorController = controller;
		go.AddComponent<SpawnerLogic>();
		return go;
	}

	static GameObject SolidWall()
	{
		GameObject go = Node("PuzzleSolidWall", null, GL.num_layer_GROUND);
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<EdgeCollider2D>();
		Graphic(go);
		Hurt(go);
		go.AddComponent<SolidWallLogic>();
		return go;
	}

	static GameObject TrapShooter()
	{
		GameObject go = new GameObject("PuzzleTrapShooter");
		Graphic(go);
		Hurt(go);
		go.AddComponent<TrapShooterLogic>();
		return go;
	}

	static GameObject Recycler()
	{
		GameObject go = new GameObject("PuzzleRecycler");
		RecyclerLogic logic = go.AddComponent<RecyclerLogic>();
		logic.base_transform = Node("Base", go, go.layer).transform;
		logic.sucker_transform = Node("Sucker", go, go.layer).transform;
		// The suction fan turns on its own.
		logic.sucker_transform.gameObject.AddComponent<SpinScript>();
		logic.chute_transform = Node("Chute", go, go.layer).transform;
		GameObject sold = Node("SoldItem", go, go.layer);
		logic.sold_item_transform = sold.transform;
		logic.sold_item_sprite = sold.AddComponent<SpriteRenderer>();
		logic.light_sprite = Sprite(go, "Light");
		logic.price_display = Node("Price", go, go.layer).AddComponent<TMPro.TextMeshPro>();
		return go;
	}

	static GameObject MassChecker()
	{
		GameObject go = new GameObject("PuzzleMassChecker");
		Graphic(go);
		go.AddComponent<MassCheckerLogic>();
		return go;
	}

	static GameObject FallingPlatform()
	{
		GameObject go = Node("PuzzleMakeShiftOWP", null, GL.num_layer_ONEWAYPLATFORM);
		go.AddComponent<EdgeCollider2D>();
		Sprite(go, "Graphic");
		Hurt(go);
		go.AddComponent<MakeShiftOWPLogic>();
		return go;
	}

	// ============================================================= CRITTERS ============================================================== //

	static GameObject Fruit()
	{
		GameObject go = Node("PuzzleFruit", null, GL.num_layer_ENEMY);
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<CircleCollider2D>().radius = 0.4f;
		Graphic(go);
		Hit(go, go.transform, team: Hitbox.TEAM_ORIENTATION.FRIENDLY, round: true);
		Hurt(go);
		go.AddComponent<FruitLogic>();
		return go;
	}

	static GameObject AnimalLife()
	{
		GameObject go = new GameObject("PuzzleAnimalLife");
		go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
		go.AddComponent<Mover2>();
		Graphic(go);
		Hurt(go);
		Hit(go, go.transform, team: Hitbox.TEAM_ORIENTATION.FRIENDLY);
		go.AddComponent<AnimalLifeLogic>();
		return go;
	}

	static GameObject AnimalLifeSmall()
	{
		GameObject go = new GameObject("PuzzleAnimalLifeSmall");
		go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
		go.AddComponent<Mover2>();
		Graphic(go);
		Hurt(go, 0.5f, 0.5f);
		go.AddComponent<AnimalLifeSmallLogic>();
		return go;
	}
}
