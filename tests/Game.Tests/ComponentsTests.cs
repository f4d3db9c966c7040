// The game's own components written for issue 7, each reached through a first-commit caller:
// an NPC falling onto the ground and a conveyor belt pushing a Mover2 against a wall, a level change finishing when the TV hud's
// fade to black ends, and the heart hud's low-health warning on a SoundGenerator channel.
using System;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ComponentsTests : IDisposable {
	public ComponentsTests() { Engine.Reset(); }

	public void Dispose() {
		PT2.level_load_in_progress = false;
		Engine.Reset();
	}

	internal static GameObject Block(string name, int layer, Vector3 position, Vector2 size) {
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.position = position;
		go.AddComponent<BoxCollider2D>().size = size;
		return go;
	}

	/// <summary>A 5 x 1 conveyor belt at the origin (top at y 0.5) that runs right at 2 units a second.</summary>
	internal static void Belt() {
		GameObject belt = new GameObject("belt");
		belt.layer = GL.num_layer_GROUND;
		belt.AddComponent<BoxCollider2D>();
		GameObject gfx = new GameObject("gfx");
		gfx.transform.parent = belt.transform;
		gfx.AddComponent<SpriteRenderer>();
		gfx.AddComponent<Animator>();
		belt.AddComponent<ConveyerLogic>().Initialize(0, 0, 2f, DIRECTION.RIGHT, null);
	}

	[Fact]
	public void AFallingNpcLandsOnTheGround() {
		Block("ground", GL.num_layer_GROUND, new Vector3(0f, 0f, 0f), new Vector2(10f, 1f));	// top at y 0.5
		GameObject npc = Block("npc", GL.num_layer_NPC, new Vector3(0f, 4f, 0f), new Vector2(1f, 2f));
		Mover2 mover = npc.AddComponent<Mover2>();
		GameObject gfx = new GameObject("gfx");
		gfx.transform.parent = npc.transform;
		gfx.AddComponent<SpriteRenderer>();
		gfx.AddComponent<Animator>();
		gfx.AddComponent<SpriteEventScript>();
		npc.AddComponent<NpcLogic>();

		Engine.Run(90);

		Assert.True(mover.collision_info.below);
		Assert.Equal(1.5f, npc.transform.position.y, 1);	// standing: its 2-high box on the ground
	}

	[Fact]
	public void ABeltCarriesAMoverUntilAWallStopsIt() {
		Belt();	// a 5 x 1 belt, top at y 0.5

		// A wall standing on the belt, its left face at x 1.5.
		Block("wall", GL.num_layer_GROUND, new Vector3(2f, 2f, 0f), new Vector2(1f, 3f));
		GameObject walker = Block("walker", GL.num_layer_ENEMY, new Vector3(-1f, 1f, 0f), Vector2.one);
		walker.AddComponent<Mover2>().SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

		Engine.Run(120);	// 2 s at 2 units a second would carry it 4 units

		float x = walker.transform.position.x;
		Assert.True(x > 0.9f, "carried: " + x);
		Assert.True(x <= 1.0f + 0.001f, "stopped by the wall: " + x);
	}

	[Fact]
	public void ALevelChangeFinishesWhenTheFadeToBlackEnds() {
		PT2.tv_hud = new GameObject("TVHud").AddComponent<TVHudLogic>();
		PT2.level_load_in_progress = false;

		// An empty room name makes the load's callback only release the lock.
		PT2.LoadLevel("", 0, Vector3.zero, false, 0.5f);
		Assert.True(PT2.level_load_in_progress);

		Engine.Run(15);		// a quarter second: still fading
		Assert.True(PT2.level_load_in_progress);

		Engine.Run(30);
		Assert.False(PT2.level_load_in_progress);
	}

	[Fact]
	public void LowHealthSoundsTheWarningUntilItIsCancelled() {
		GameObject level_builder = new GameObject("LevelBuilder");
		PT2.sound_g = level_builder.AddComponent<SoundGenerator>();

		GameObject hud = new GameObject("HeartHud");
		GameObject hp_text = new GameObject("HPDisplay");
		hp_text.transform.parent = hud.transform;
		hp_text.AddComponent<TMPro.TextMeshPro>().text = "50";
		// The outline comes after the text, so it keeps the outline fields the text also sets.
		foreach (string part in new string[] { "HeartGraphic", "HeartOutlineGraphic" }) {
			GameObject child = new GameObject(part);
			child.transform.parent = hud.transform;
			child.AddComponent<SpriteRenderer>();
		}
		HeartHudLogic heart = hud.AddComponent<HeartHudLogic>();

		heart.J_UpdateHealth(5, 100);
		Assert.True(PT2.sound_g.GlobalAudioIsPlaying(2));

		heart.ForceCancelBlareSfx();
		Assert.False(PT2.sound_g.GlobalAudioIsPlaying(2));
	}
}
