// The prefab assets, built in code as the prefab files would hold them, registered for Resources.Load("Prefabs/<name>").
// Pool prefabs the scene refers to are registered the same way. An area adds start/Prefabs.<Area>.cs with its own
// class and static void Register() (using the helpers below), and one call line in Program.Boot.
using System;
using TMPro;
using UnityEngine;

public static class Prefabs
{
	public static void Register()
	{
		Resources.RegisterPrefab("Prefabs/OpeningMenu", OpeningMenu);

		// Level pools (LevelBuildLogic)
		Resources.RegisterPrefab("Prefabs/AnimatedTile", AnimatedTile);
		Resources.RegisterPrefab("Prefabs/AONC", () => Hurtable(Obj("AONC", null, typeof(AONCLogic))));
		Resources.RegisterPrefab("Prefabs/Terrain", () => Obj("Terrain", null, typeof(BoxCollider2D), typeof(PolygonCollider2D), typeof(EdgeCollider2D), typeof(TerrainLogic)));
		Resources.RegisterPrefab("Prefabs/Trigger", () => Obj("Trigger", null, typeof(BoxCollider2D), typeof(PolygonCollider2D), typeof(TriggerLogic)));
		Resources.RegisterPrefab("Prefabs/AIZone", () => Obj("AIZone", null, typeof(BoxCollider2D), typeof(AIZone)));
		Resources.RegisterPrefab("Prefabs/Ladder", () => { GameObject l = Obj("Ladder", null, typeof(PolygonCollider2D)); l.layer = GL.num_layer_LADDER; l.GetComponent<PolygonCollider2D>().isTrigger = true; return l; });
		Resources.RegisterPrefab("Prefabs/Water", () => { GameObject water = Obj("Water", null, typeof(BoxCollider2D), typeof(WaterLogic)); water.GetComponent<BoxCollider2D>().isTrigger = true; return water; });	// a volume things enter
		Resources.RegisterPrefab("Prefabs/WaterCircle", () => Obj("WaterCircle", null, typeof(SpriteRenderer), typeof(Animator), typeof(WaterCircleLogic)));
		Resources.RegisterPrefab("Prefabs/Liftable", () => { GameObject l = Sprited("Liftable", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(CircleCollider2D), typeof(SpecialLiftableLogic), typeof(BoxLogic)); l.layer = GL.num_layer_LIFTABLE; return l; });
		Resources.RegisterPrefab("Prefabs/Npc", () => { GameObject npc = Sprited("Npc", typeof(BoxCollider2D), typeof(Mover2), typeof(NpcLogic)); npc.GetComponent<BoxCollider2D>().isTrigger = true; return npc; });	// its box offers it for talk
		Resources.RegisterPrefab("Prefabs/Door", () => Sprited("Door", typeof(BoxCollider2D), typeof(FunnelStart)));
		Resources.RegisterPrefab("Prefabs/PipeNode", () => Obj("PipeNode", null, typeof(PipeNodeLogic)));
		// Engines' pools (LightEngine, ParticleGenerator, JuiceEngine)
		Resources.RegisterPrefab("Prefabs/LightUnit", () => Obj("LightUnit", null, typeof(Light), typeof(LightUnitLogic)));
		Resources.RegisterPrefab("Prefabs/CustomParticle", () => Sprited("CustomParticle", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(CustomParticleLogic)));
		Resources.RegisterPrefab("Prefabs/JuiceSlave", () => Obj("JuiceSlave", null, typeof(JuiceSlaveLogic)));
		// Item generator's pools (its fighting pieces are CombatPrefabs')
		Resources.RegisterPrefab("Prefabs/DamageNumber", DamageNumber);
		Resources.RegisterPrefab("Prefabs/EnemyHealthBar", EnemyHealthBar);
		// Director's script actions
		Resources.RegisterPrefab("Prefabs/SA_MoveNpc", () => Obj("SA_MoveNpc", null, typeof(SA_MoveNpcLogic)));
		Resources.RegisterPrefab("Prefabs/SA_System", () => Obj("SA_System", null, typeof(SA_SystemLogic)));
		Resources.RegisterPrefab("Prefabs/SA_BgTalk", () => Obj("SA_BgTalk", null, typeof(SA_BgTalkLogic)));
		Resources.RegisterPrefab("Prefabs/SA_ControlCamera", () => Obj("SA_ControlCamera", null, typeof(SA_ControlCameraLogic)));
		Resources.RegisterPrefab("Prefabs/SA_Animate", () => Obj("SA_Animate", null, typeof(SA_AnimateLogic)));
		// The player's javelins
		Resources.RegisterPrefab("Prefabs/Javelin", () => Hurtable(Sprited("Javelin", typeof(EdgeCollider2D), typeof(MakeShiftOWPLogic))));
	}

	// ---- helpers for scene and prefab building ----

	/// <summary>A GameObject under parent (null: a root) with the given components.</summary>
	public static GameObject Obj(string name, Transform parent, params Type[] components) => Node(name, parent == null ? null : parent.gameObject, 0, components);
	public static T Part<T>(string name, Transform parent) where T : Component => Obj(name, parent).AddComponent<T>();
	public static TextMeshPro Text(string name, Transform parent, string text = "") { TextMeshPro t = Part<TextMeshPro>(name, parent); t.text = text; return t; }
	/// <summary>The registered prefab's component T (the asset, as an inspector field holds it).</summary>
	public static T Asset<T>(string name) where T : Component => Resources.Load<GameObject>("Prefabs/" + name).GetComponent<T>();

	/// <summary>A GameObject on the layer, under parent (null: a root), with the given components.</summary>
	internal static GameObject Node(string name, GameObject parent, int layer, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		if (parent != null) go.transform.SetParent(parent.transform, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}
	/// <summary>The usual graphic child, on its parent's layer: sprite, animator and the animation-event relay.</summary>
	internal static GameObject Graphic(GameObject parent, string name = "Graphic") => Node(name, parent, parent.layer, typeof(SpriteRenderer), typeof(Animator), typeof(SpriteEventScript));
	internal static SpriteRenderer Sprite(GameObject parent, string name) => Node(name, parent, parent.layer).AddComponent<SpriteRenderer>();
	/// <summary>A trigger box child on the hurtbox layer whose hits go to holder's logic.</summary>
	internal static Hurtbox Hurt(GameObject parent, Transform holder, string name = "Hurtbox", float w = 1f, float h = 1f, Hitbox.TEAM_ORIENTATION team = Hitbox.TEAM_ORIENTATION.ENEMY,
		Hurtbox.HURTBOX_MATERIAL material = Hurtbox.HURTBOX_MATERIAL.HIDE, float poise = 1f)
	{
		GameObject go = Node(name, parent, GL.num_layer_HURTBOX);
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(w, h);
		Hurtbox hurtbox = go.AddComponent<Hurtbox>();
		hurtbox.logic_holder = holder;
		hurtbox.team_orientation = team;
		hurtbox.hurtbox_material = material;
		// knockback is divided by it
		hurtbox.poise = poise;
		return hurtbox;
	}
	/// <summary>A trigger child on the hitbox layer (a box, or a circle when round) owned by holder's logic.</summary>
	internal static Hitbox Hit(GameObject parent, Transform holder, string name = "Hitbox", float w = 1f, float h = 1f, Hitbox.TEAM_ORIENTATION team = Hitbox.TEAM_ORIENTATION.ENEMY, bool round = false)
	{
		GameObject go = Node(name, parent, GL.num_layer_HITBOX);
		if (round)
		{
			go.AddComponent<CircleCollider2D>().isTrigger = true;
		}
		else
		{
			BoxCollider2D box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(w, h);
		}
		Hitbox hitbox = go.AddComponent<Hitbox>();
		hitbox.logic_holder = holder;
		hitbox.team_orientation = team;
		hitbox._cleanup_method = Hitbox.CLEANUP_METHOD.OWNED;
		return hitbox;
	}
	/// <summary>An animation event that calls SpriteEventScript.SendAnimEventString with the message.</summary>
	internal static AnimationEvent StringEvent(float time, string message)
	{
		AnimationEvent e = new AnimationEvent();
		e.time = time;
		e.functionName = "SendAnimEventString";
		e.stringParameter = message;
		return e;
	}

	/// <summary>A root with the components and a "Graphic" child holding the sprite, its Animator and SpriteEventScript.</summary>
	static GameObject Sprited(string name, params Type[] components)
	{
		GameObject go = Obj(name, null, components);
		Graphic(go);
		return go;
	}
	/// <summary>Adds a "Hurtbox" child whose logic holder is the root; returns the root.</summary>
	static GameObject Hurtable(GameObject root)
	{
		Hurtbox h = Obj("Hurtbox", root.transform, typeof(BoxCollider2D)).AddComponent<Hurtbox>();
		h.logic_holder = root.transform;
		return root;
	}

	static GameObject AnimatedTile()
	{
		GameObject go = Sprited("AnimatedTile", typeof(AnimatedTileLogic));
		AnimatedTileLogic tile = go.GetComponent<AnimatedTileLogic>();
		tile.sprite = go.GetComponentInChildren<SpriteRenderer>();
		tile.anim = tile.sprite.GetComponent<Animator>();
		return go;
	}
	static GameObject DamageNumber()
	{
		GameObject go = Obj("DamageNumber", null, typeof(DamageNumberLogic));
		Part<SpriteRenderer>("Left Graphic", go.transform);
		Part<SpriteRenderer>("Right Graphic", go.transform);
		return go;
	}
	static GameObject EnemyHealthBar()
	{
		GameObject go = Obj("EnemyHealthBar", null, typeof(EnemyHealthHudLogic));
		Part<SpriteRenderer>("BackGraphic", go.transform);
		Part<SpriteRenderer>("FrontGraphic", go.transform);
		return go;
	}

	// The title screen: the logo, the background art, the info/stats/credits texts and the first menu choice, which
	// Initialize copies into the other 18.
	static GameObject OpeningMenu()
	{
		GameObject go = Obj("OpeningMenu", null);
		OpeningMenuLogic menu = go.AddComponent<OpeningMenuLogic>();
		menu.dratetra_logo = Part<SpriteRenderer>("CompanyLogo", go.transform);
		menu.dratetra_logo.sprite = Resources.Load<Sprite>("Art/company_logo");
		menu.bg_art = Obj("BgArt", go.transform).transform;
		menu.info_text = Text("InfoText", go.transform);
		menu.file_stats_text = Text("FileStatsText", menu.bg_art);
		menu.credits_text = Text("CreditsText", go.transform);
		SpriteRenderer box = Part<SpriteRenderer>("MenuChoice", Obj("MenuChoices", go.transform).transform);
		box.sprite = Resources.Load<Sprite>("Art/menu_choice_box");
		Text("Text", box.transform);
		menu.menu_choices = new MenuChoiceLogic[19];
		menu.menu_choices[0] = box.gameObject.AddComponent<MenuChoiceLogic>();
		return go;
	}
}
