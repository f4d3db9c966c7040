// The game's own added components, each reached through a first-commit caller:
// an NPC falling onto the ground, a level change finishing when the TV hud's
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

	static GameObject Block(string name, int layer, Vector3 position, Vector2 size) {
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.position = position;
		go.AddComponent<BoxCollider2D>().size = size;
		return go;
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
