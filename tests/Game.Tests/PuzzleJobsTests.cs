// The puzzle jobs left after the world jobs (the conveyor, PipeNodeLogic), each from the program's start
// with scripted keys: a save slot names a test level, the title menu is confirmed, and the keys play.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PuzzleJobsTests : StartRun
{
	// Opens the level from slot 0 holding a new game with the bat equipped, as the player does from the title menu.
	void StartIn(string level)
	{
		OpenSlot(NewGame(level, (1 + (int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT, "1")), 60);
	}

	static void WalkTo(float x)
	{
		for (int i = 0; i < 600 && Mathf.Abs(Player.position.x - x) > 0.2f; i++)
		{
			Hold(Player.position.x < x ? KeyCode.RightArrow : KeyCode.LeftArrow, 1);
		}
	}

	[Fact]
	public void ThePlayerGoesIntoAPipeAndComesOutAtItsExit()
	{
		// test_pipes: an up-entrance at x 8, a bend above it at y 13, another at x 20, and the exit below that at y 10.
		StartIn("test_pipes");
		WalkTo(8f);
		Program.Run(20);
		Assert.Equal("pipe_UP", PT2.gale_interacter._up_interact_object.tag);

		Program.Press(KeyCode.UpArrow, 1);
		BoxCollider2D platbox = PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ).GetComponent<BoxCollider2D>();
		Assert.False(platbox.enabled);
		float top = 0f;
		for (int i = 0; i < 180; i++)
		{
			Program.Run(1);
			top = Mathf.Max(top, Player.position.y);
		}
		// Carried (remote controlled, the platform box off) up through the bends, let out at the exit and dropped to the
		// floor, in control again.
		Assert.Equal(13f, top, 1);
		Assert.Equal(20f, Player.position.x, 1);
		Assert.Equal(8.2f, Player.position.y, 0);
		Assert.True(platbox.enabled);
		WalkTo(22f);
		Assert.Equal(22f, Player.position.x, 0);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ABoxRidesARunningConveyorWithThePlayerOnIt()
	{
		// test_conveyor: a belt set in the floor, running right (x 9.5 to 14.5, 2 units a second), and a box dropped
		// onto it at x 11.
		OpenSlot(NewGame("test_conveyor"));
		Transform box = PT2.director.name_transform_map["box"];

		// The player runs after the box and jumps onto it; the belt carries the box and, through it, the player on top.
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 90 && Player.position.x < box.position.x - 2.2f; i++) Program.Run(1);
		Input.SetKey(KeyCode.Space, true);
		for (int i = 0; i < 60 && Player.position.y < box.position.y + 2f; i++) Program.Run(1);
		for (int i = 0; i < 60 && Player.position.y > box.position.y + 1.25f; i++)
		{
			Input.SetKey(KeyCode.RightArrow, Player.position.x < box.position.x);
			Program.Run(1);
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Input.SetKey(KeyCode.Space, false);
		Program.Run(5);
		Assert.Equal(8f, box.position.y, 1);
		Assert.Equal(9.2f, Player.position.y, 1);
		float x = box.position.x, player_x = Player.position.x;
		Program.Run(12);
		Assert.Equal(x + 0.4f, box.position.x, 1);
		Assert.Equal(player_x + 0.4f, Player.position.x, 1);

		// Off the belt's end the box is no longer carried, nor the player on it.
		Program.Run(30);
		x = box.position.x;
		player_x = Player.position.x;
		Assert.True(x > 15f, "carried off the end: " + x);
		Program.Run(30);
		Assert.Equal(x, box.position.x, 3);
		Assert.Equal(player_x, Player.position.x, 3);

		// The player stepping on the belt is carried by itself too (through the Mover2).
		WalkTo(10f);
		Program.Run(15);
		x = Player.position.x;
		Program.Run(30);
		Assert.Equal(x + 1f, Player.position.x, 1);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AWeightSwitchCyclesAnUnrestrictedConveyor()
	{
		// test_conveyor_cycle: a stopped belt (x 16 to 21) under a box, on the weight switch's puzzle 1. Pressing the switch
		// (FLIP_ON) starts it right, letting go (FLIP_OFF) turns it left.
		StartIn("test_conveyor_cycle");
		Transform box = PT2.director.name_transform_map["box"];
		float x = box.position.x;
		WalkTo(8f);
		Program.Run(20);
		Assert.True(box.position.x > x + 0.3f, "carried right: " + box.position.x);
		WalkTo(5f);
		Program.Run(5);
		x = box.position.x;
		Program.Run(20);
		Assert.True(box.position.x < x - 0.3f, "carried left: " + box.position.x);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AWeightSwitchMakesAShockPanelHurtThePlayer()
	{
		// test_shock: stepping on the weight switch (puzzle 3, FLIP_ON) runs the level's reroute rule, which sends the
		// computer "cutscene_shock": its panel 1, above the switch, charges for a second and then shocks.
		StartIn("test_shock");
		int hp = PT2.gale_interacter.stats.hp;
		WalkTo(8f);
		Program.Run(10);
		Assert.Equal(PUZZLE_MSG.FLIP_ON, LevelBuildLogic._last_puzzle_messages[3]);
		// Charging, not live yet: no harm. Then the jolt: p1_comp_shock_panel's 4 damage, once.
		Program.Run(40);
		Assert.Equal(hp, PT2.gale_interacter.stats.hp);
		for (int i = 0; i < 60 && PT2.gale_interacter.stats.hp == hp; i++) Program.Run(1);
		Program.Run(60);
		Assert.Equal(hp - 4, PT2.gale_interacter.stats.hp);
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
