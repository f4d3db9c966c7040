// The world jobs from the program's start: a save slot names a test level, the title menu is confirmed with
// scripted keys, and the level's dialogue, scripts, build, puzzles and world objects run through the game's code.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class WorldJobsTests : StartRun
{
	/// <summary>
	/// The texts the dialogue bubbles show now.
	/// </summary>
	private static string Bubbles()
	{
		string all = "";
		foreach (DialoguerLogic d in UnityEngine.Object.FindObjectsOfType<DialoguerLogic>())
			if (d.text_mesh_pro.enabled)
				all += d.name + ": " + d.text_mesh_pro.text + "\n";
		return all;
	}

	[Fact]
	public void TalkingToAnNpcRunsItsDialogueAndCutscene()
	{
		OpenSlot(NewGame("test_dialogue"));
		Program.Run(60);
		Transform npc = PT2.director.name_transform_map["tnpc"];

		// Talk: the line reveals in a bubble while the NPC walks (SA_MoveNpc), animates (SA_Animate) and the camera
		// moves (SA_ControlCamera).
		Program.Press(KeyCode.Z, 60);
		Assert.Contains("Hello there, traveller.", Bubbles());
		Assert.Equal(7f, npc.position.x, 2);
		Assert.Equal(5f, PT2.camera_control.transform.position.x, 2);
		Program.Press(KeyCode.Z, 60);
		Program.Press(KeyCode.Z, 60);
		Assert.Contains("Will you help me?", Bubbles());

		// The second choice is taken and its branch runs: a GIS variable, its line, then background talk (SA_BgTalk)
		// and a wait (SA_System).
		// The bubble still types (33 characters at 30 a second), so the first Down only finishes the typing; the second
		// moves the highlight.
		Program.Press(KeyCode.DownArrow, 10);
		Assert.Contains("<i>Yes</i>", Bubbles());
		Program.Press(KeyCode.DownArrow, 10);
		Assert.Contains("<i>No</i>", Bubbles());
		Program.Press(KeyCode.Z, 90);
		Assert.Equal(2, PT2.director.var_int_map["td_choice"]);
		Assert.Contains("Oh well.", Bubbles());
		Program.Press(KeyCode.Z, 60);
		Assert.Contains("*hums a tune*", Bubbles());
		Assert.Equal(1, PT2.director.var_int_map["td_done"]);
		Program.Run(120);
		Assert.False(PT2.director.is_directing);
		Assert.Equal(0, Engine.ExceptionCount);

		// An NPC whose line id is not in the sheet: DB.GetLine throws, which the engine logs, and no dialogue opens.
		Input.SetKey(KeyCode.LeftArrow, true);
		for (int i = 0; i < 60 && PT2.gale_script.GetTransform().position.x > 1.8f; i++)
		{
			Program.Run(1);
		}
		Input.SetKey(KeyCode.LeftArrow, false);
		Program.Run(20);
		Program.Press(KeyCode.Z, 60);
		Assert.Equal(1, Engine.ExceptionCount);
		Assert.False(PT2.director.DialoguersAreInOperation());
	}

	[Fact]
	public void FlipNpcWithACountAndATimeAlternatesTheFacing()
	{
		// The line's FLIP_NPC,flipper,left,3,0.2 turns the NPC left, right, then left, 0.2 s apart.
		OpenSlot(NewGame("test_flip"), 60);
		Transform npc = PT2.director.name_transform_map["flipper"];
		Program.Press(KeyCode.Z, 1);
		string facings = "";
		for (int i = 0; i < 60; i++)
		{
			Program.Run(1);
			string f = npc.localScale.x < 0f ? "L" : "R";
			if (!facings.EndsWith(f)) facings += f;
		}
		Assert.Equal("LRL", facings);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void LevelTriggerRunsAGisScriptAndQlShowsLayersAndObjects()
	{
		// The player appears inside a trigger whose GIS sets variables, save flags, items, money, sound, music, camera
		// and fades, spawns loot, runs a GIS pack (CONTINUE_IF, then DELAY before change_scene) and stops at ABORT_IF.
		OpenSlot(NewGame("test_gis"));
		Program.Run(10);
		Dictionary<string, int> vars = PT2.director.var_int_map;
		Assert.Equal(5, vars["gis_n"]);
		Assert.Equal(1, vars["gis_pak"]);
		Assert.True(PT2.save_file.QL_EvaluateExpression("POC_PRESENT,gis_flag&XOC_PRESENT,gis_x&OC_PRESENT,gis_oc&SI_TRUE,700"));
		Assert.True(PT2.save_file.QL_EvaluateExpression("ITEM_HAVE_COUNT,22,1&MONEY_HAVE,P1_RAI,40"));
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<LootLogic>());
		Assert.Contains("audio gis_theme", Program.Dump());
		// Built before the flag was set: the QL layer is not drawn, the "before" NPC exists and the "after" one not.
		Assert.Equal(-1, PT2.level_builder.tile_map.GetTile(30, 17, 1));
		Assert.True(PT2.director.name_transform_map.ContainsKey("gis_before"));
		Assert.False(PT2.director.name_transform_map.ContainsKey("gis_after"));

		// After the delay, change_scene reopens the level at door 9001 with the flag set.
		Program.Run(60);
		Assert.Equal(9001, LevelBuildLogic.door_end_id);
		Assert.Equal(30f, PT2.gale_script.GetTransform().position.x, 1);
		Assert.Equal(8, PT2.level_builder.tile_map.GetTile(30, 17, 1));
		Assert.False(PT2.director.name_transform_map.ContainsKey("gis_before"));
		Assert.True(PT2.director.name_transform_map.ContainsKey("gis_after"));
		Assert.Equal(5, vars["gis_n"]);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ALevelIsBuiltFromItsFileAndADoorLeadsToTheNextLevel()
	{
		OpenSlot(NewGame("test_build"));
		Program.Run(60);
		LevelBuildLogic builder = PT2.level_builder;
		tk2dTileMap map = builder.tile_map;

		// Tiles: base64, zlib, GIDs row by row from the top, the top three bits the flip flags. The back layer is
		// drawn first; the "front_1" layer's QL fails, so "front_2" takes the next slot.
		Assert.Equal(0, map.GetTile(0, 7, 0));
		Assert.Equal(4, map.GetTile(2, 27, 1));
		Assert.Equal(tk2dTileFlags.None, map.GetTileFlags(2, 27, 1));
		Assert.Equal(tk2dTileFlags.FlipX, map.GetTileFlags(3, 27, 1));
		Assert.Equal(tk2dTileFlags.FlipY, map.GetTileFlags(4, 27, 1));
		Assert.Equal(tk2dTileFlags.FlipX | tk2dTileFlags.Rot90, map.GetTileFlags(5, 27, 1));
		Assert.Equal(tk2dTileFlags.FlipX | tk2dTileFlags.FlipY, map.GetTileFlags(6, 27, 1));
		Assert.Equal(-1, map.GetTile(7, 27, 2));
		Assert.Equal(6, map.GetTile(8, 27, 2));

		// Solid ground (the player stands on it), a solid slope and a one-way platform, a ladder, water, the
		// lighting, a particle emitter, parallax art, the level's music, the memory pools and a lazy object.
		TerrainLogic[] terrain = builder.transform.Find("Colliders").GetComponentsInChildren<TerrainLogic>();
		Assert.Contains(terrain, t => t.GetComponent<BoxCollider2D>().enabled);
		Assert.Contains(terrain, t => t.GetComponent<PolygonCollider2D>().enabled);
		Assert.Contains(terrain, t => t.GetComponent<EdgeCollider2D>().enabled);
		Assert.Equal(8.2f, PT2.gale_script.GetTransform().position.y, 0);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<PolygonCollider2D>(), c => c.gameObject.layer == GL.num_layer_LADDER && Mathf.Approximately(c.bounds.size.y, 10f));
		Assert.Equal(GL.num_layer_WATER, PT2.director.name_transform_map["pool"].gameObject.layer);
		Assert.Equal("Sprites/Diffuse", PT2.light_eng.adaptive_light_group.shader.name);
		Assert.Contains(PT2.p_g.particle_emitters, e => e.emitter_name == "pollen");
		Assert.Equal("sky", builder.parallax_scrollers[0].GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);
		Assert.Contains("audio build_theme", Program.Dump());
		Assert.True(LevelBuildLogic.prefabs_in_memory.ContainsKey("PuzzleHitSwitch"));
		Assert.True(PT2.director.name_transform_map.ContainsKey("lazy_npc"));
		Assert.False(PT2.director.name_transform_map.ContainsKey("lazy_hidden"));
		Assert.Equal(0, Engine.ExceptionCount);

		// Walking right into the door loads the next level at the end door with the door's id.
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 300 && LevelBuildLogic.level_name != "test_build2"; i++)
		{
			Program.Run(1);
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(120);
		Assert.Equal("test_build2", LevelBuildLogic.level_name);
		Assert.Equal(7, LevelBuildLogic.door_end_id);
		Assert.Equal(4f, PT2.gale_script.GetTransform().position.x, 0);
		Assert.Contains("audio build2_theme", Program.Dump());

		// A door to a level that has no file: the load throws (logged) once the old level is cleared.
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 400 && LevelBuildLogic.level_name != "test_nowhere"; i++)
		{
			Program.Run(1);
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(60);
		Assert.Equal("test_nowhere", LevelBuildLogic.level_name);
		Assert.Equal(1, Engine.ExceptionCount);
	}

	[Fact]
	public void ALightFromThePoolDropsTheBehaviourOfItsLastUse()
	{
		// The first level's bulb pulses and changes colour; through the door, the jelly gets that light back from the
		// pool with its own steady intensity and colour.
		OpenSlot(NewGame("test_lights"), 30);
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 300 && LevelBuildLogic.level_name != "test_lights2"; i++) Program.Run(1);
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(60);
		Light light = UnityEngine.Object.FindObjectOfType<VarmintLogic>().GetComponentInChildren<Light>();
		Assert.Equal(2f, light.intensity);
		Assert.Equal((Color32)GL.C_HexToColor("67ffff", 255), (Color32)light.color);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AWeightSwitchFiresATrapThatHitsASwitchWhichOpensADoor()
	{
		OpenSlot(NewGame("test_puzzle"));
		Program.Run(60);
		Dictionary<string, Transform> names = PT2.director.name_transform_map;
		float door_y = names["door1"].position.y;
		int boxes = UnityEngine.Object.FindObjectsOfType<BoxLogic>().Length;
		Collider2D[] wall = { names["wall"].GetComponent<BoxCollider2D>(), names["wall"].GetComponent<EdgeCollider2D>() };
		Assert.DoesNotContain(wall, c => c.enabled);
		Assert.All(LevelBuildLogic._last_puzzle_messages, m => Assert.Equal(PUZZLE_MSG.NONE, m));

		// The player walks onto the weight switch (puzzle 3): the trap shooter fires an arrow, the arrow strikes the
		// hit switch (puzzle 1), the lift door on 1 rises, and the reroute rule for 1 sends FLIP_ON to puzzle 2
		// (conveyor; solid wall: it turns solid; spawner: it makes a box) and sets a variable.
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 60 && PT2.gale_script.GetTransform().position.x < 5.9f; i++)
		{
			Program.Run(1);
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(90);
		Assert.Equal(PUZZLE_MSG.FLIP_ON, LevelBuildLogic._last_puzzle_messages[3]);
		Assert.Equal(PUZZLE_MSG.ACTIVATE, LevelBuildLogic._last_puzzle_messages[1]);
		Assert.Equal(door_y + 4f, names["door1"].position.y, 2);
		Assert.Equal(PUZZLE_MSG.FLIP_ON, LevelBuildLogic._last_puzzle_messages[2]);
		Assert.Equal(1, PT2.director.var_int_map["puz_rr"]);
		Assert.Contains(wall, c => c.enabled);
		Assert.Equal(boxes + 1, UnityEngine.Object.FindObjectsOfType<BoxLogic>().Length);

		// The rule also put up a shooting target in the arrow's path: stepping off the weight switch and back on
		// fires the trap again, and the arrow scores on the target.
		Input.SetKey(KeyCode.LeftArrow, true);
		for (int i = 0; i < 60 && PT2.gale_script.GetTransform().position.x > 4.5f; i++)
		{
			Program.Run(1);
		}
		Input.SetKey(KeyCode.LeftArrow, false);
		Program.Run(30);
		Assert.Equal(PUZZLE_MSG.FLIP_OFF, LevelBuildLogic._last_puzzle_messages[3]);
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<ShootTargetLogic>());
		Assert.False(PT2.save_file.QL_EvaluateExpression("GB_SCORE_GT,999"));
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 60 && PT2.gale_script.GetTransform().position.x < 5.9f; i++)
		{
			Program.Run(1);
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(60);
		Assert.True(PT2.save_file.QL_EvaluateExpression("GB_SCORE_GT,999"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void TriggersAndWorldObjectsActInALevel()
	{
		OpenSlot(NewGame("test_world", (1 + (int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT, "1")));
		Dictionary<string, Transform> names = PT2.director.name_transform_map;
		Vector3 perro = names["perro"].position, puki = names["puki"].position, bird = names["bird"].position, weed = names["weed"].position;
		Transform fan = names["recycler"].Find("Sucker");
		bool carcass_seen = false, on_bridge = false;
		for (int i = 0; i < 300; i++)
		{
			Program.Run(1);
			carcass_seen |= UnityEngine.Object.FindObjectsOfType<CarcassLogic>().Length > 0;
			on_bridge |= PT2.gale_script.GetTransform().position.y > 11.5f && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.STANDING_ON_OWP);
		}

		// The player dropped onto a crumbling bridge (a falling platform), which broke under her.
		Assert.True(on_bridge);
		Assert.False(names["bridge"].GetComponent<EdgeCollider2D>().enabled);
		Assert.Equal(8.2f, PT2.gale_script.GetTransform().position.y, 0);
		// The trigger the player fell into ran its GIS; after its DELAY a puzzle message fired a trap arrow that
		// killed the mouse, which left a carcass.
		Assert.Equal(1, PT2.director.var_int_map["world_trig"]);
		Assert.True(PT2.save_file.POC_Exists("world_entered"));
		Assert.False(names["mouse"].gameObject.activeInHierarchy);
		Assert.True(carcass_seen);
		// Critters wander or flee, the tumbleweed rolls, the boxes fall (one onto the ground, one floats in the
		// water, which makes a water circle), and the spin script turns the recycler's fan.
		Assert.NotEqual(perro.x, names["perro"].position.x);
		Assert.NotEqual(puki.x, names["puki"].position.x);
		Assert.True(Vector3.Distance(bird, names["bird"].position) > 3f);
		Assert.True(names["weed"].position.x < weed.x);
		Assert.Equal(8f, names["box"].position.y, 1);
		Assert.InRange(names["box2"].position.y, 9f, 10.5f);
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<WaterCircleLogic>());
		Assert.NotEqual(0f, fan.eulerAngles.z);
		Assert.Equal(0, Engine.ExceptionCount);

		// A bat swing at the box knocks the fruit on it away, and the player walks on.
		Hold(KeyCode.RightArrow, 50);
		Hold(KeyCode.Z, 1);
		Program.Run(60);
		Assert.InRange(names["fruit"].position.x, 9f, 20f);
		Hold(KeyCode.LeftArrow, 30);
		Assert.InRange(PT2.gale_script.GetTransform().position.x, 3f, 6.5f);
		Assert.Equal(8.2f, PT2.gale_script.GetTransform().position.y, 0);
	}
}
