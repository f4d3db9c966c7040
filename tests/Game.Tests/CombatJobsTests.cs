// The combat jobs, each from the program's start with scripted keys: a save slot whose level field
// names a test level is loaded from the title menu, then the keys play: the player's control, and a fight.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CombatJobsTests : StartRun
{
	// Opens the level from slot 0 holding a new game (the bat equipped, swimming, and the given tools held and on the
	// wheel), as the player does from the title menu.
	void StartIn(string level, params int[] tools)
	{
		List<(int, string)> set = new List<(int, string)> { (1 + (int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT, "1"), (229 + 31, "14") };	// the swimming ability (status slot 31)
		for (int i = 0; i < tools.Length; i++)
		{
			set.Add((65 + i, tools[i].ToString()));	// the tools held,
			set.Add((213 + i, tools[i].ToString()));	// on the wheel
			set.Add((221 + i, i.ToString()));
		}
		OpenSlot(NewGame(level, set.ToArray()), 60);
	}

	static void WalkTo(float x)
	{
		for (int i = 0; i < 600 && Mathf.Abs(Player.position.x - x) > 0.3f; i++)
		{
			Hold(Player.position.x < x ? KeyCode.RightArrow : KeyCode.LeftArrow, 1);
		}
	}

	// Walks to the target and swings until it is gone (or time runs out).
	static void FightUntilGone(GameObject target, int max_swings = 60, bool until_hit = false)
	{
		for (int k = 0; k < max_swings && target.activeInHierarchy; k++)
		{
			float dx = target.transform.position.x - Player.position.x;
			KeyCode toward = dx > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow;
			if (Mathf.Abs(dx) > 1.2f || Mathf.Sign(Player.localScale.x) != Mathf.Sign(dx))
			{
				Hold(toward, Mathf.Abs(dx) > 1.2f ? 6 : 1);
				continue;
			}
			Hold(KeyCode.Z, 1);
			// past the swing, long enough for the sword's damage dropoff to clear (1.5 s), or until the swing lands when
			// asked to stop there (its IPEAS sound starts)
			for (int f = 0; f < 95 && !(until_hit && Program.Dump().Contains("audio hit_gale_metal_wpn")); f++) Program.Run(1);
		}
	}

	[Fact]
	public void AFightHurtsBothSidesDropsLootAndProjectilesFlyBounceAndHit()
	{
		StartIn("test_combat", 30);	// with the slingshot
		GreenToadLogic toad = UnityEngine.Object.FindObjectsOfType<GreenToadLogic>().Single();
		TMPro.TMP_Text hearts = GameObject.Find("GuiCamera").transform.Find("HeartHud/HPDisplay").GetComponent<TMPro.TMP_Text>();
		Assert.Equal("30", hearts.text);

		// The toad sees the player, leaps, and its body slam (p1_toad_body_slam, 2) knocks the player back.
		float start_x = Player.position.x;
		for (int i = 0; i < 600 && PT2.gale_interacter.stats.hp == 30; i++) Program.Run(1);
		Assert.Equal(28, PT2.gale_interacter.stats.hp);
		Program.Run(60);
		Assert.Equal("28", hearts.text);
		Assert.True(Player.position.x < start_x);

		// Swings until one lands: p1_gale_atk's damage shown as a number over the toad, the toad knocked away, and the
		// IPEAS cell for GALE_METAL_WPN on HIDE (a burst of particles and its sound).
		for (int i = 0; i < 30 && !Program.Dump().Contains("audio hit_gale_metal_wpn"); i++)
		{
			FightUntilGone(toad.gameObject, 1, true);
		}
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CustomParticleLogic>());
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<DamageNumberLogic>(), n => n.enabled);
		// knocked the way the player faces (p1_gale_atk's angle, 45 or 135 degrees)
		float toad_x = toad.transform.position.x, side = Mathf.Sign(Player.localScale.x);
		Program.Run(10);
		Assert.True((toad.transform.position.x - toad_x) * side > 0.1f);

		// Fought to the end: the toad goes, a carcass flies, and its drop table (P1_TOAD: 3 coins and item 3) pays out
		// where the player picks it up.
		FightUntilGone(toad.gameObject);
		Assert.False(toad.gameObject.activeInHierarchy);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<CarcassLogic>());
		Program.Run(60);
		for (int i = 0; i < 10; i++)
		{
			Component drop = UnityEngine.Object.FindObjectsOfType<PickupLogic>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<LootLogic>()).FirstOrDefault();
			if (drop == null) break;
			WalkTo(drop.transform.position.x);
			Program.Run(10);
		}
		Assert.Equal(3, PT2.save_file.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		Assert.Contains("Got Item 1!", Program.Dump());

		// Projectiles: a sling stone (gale_sling_rock: a projectile that REFLECTs off the ground) flies, and bounces where it
		// lands.
		Program.Press(KeyCode.E, 20);
		Program.Press(KeyCode.X, 20);
		Program.Press(KeyCode.X, 1);
		ProjectileLogic stone = UnityEngine.Object.FindObjectsOfType<ProjectileLogic>().Single();
		Vector3 previous = stone.transform.position;
		float falling = 0f;
		int bounces = 0;
		for (int i = 0; i < 180 && stone.gameObject.activeInHierarchy; i++)
		{
			Program.Run(1);
			float dy = stone.transform.position.y - previous.y;
			if (falling < 0f && dy > 0f) bounces++;
			falling = dy;
			previous = stone.transform.position;
		}
		Assert.True(bounces > 0);

		// A turret further on wakes as the player comes near and fires: its bullet (p1_turret_bullet, 2) flies at the
		// player and hits.
		int hp = PT2.gale_interacter.stats.hp;
		WalkTo(40.5f);
		ProjectileLogic bullet = null;
		for (int i = 0; i < 600 && bullet == null; i++)
		{
			Program.Run(1);
			bullet = UnityEngine.Object.FindObjectsOfType<ProjectileLogic>().FirstOrDefault();
		}
		Assert.NotNull(bullet);
		float bullet_x = bullet.transform.position.x;
		for (int i = 0; i < 120 && PT2.gale_interacter.stats.hp == hp; i++) Program.Run(1);
		Assert.True(bullet.transform.position.x < bullet_x);
		Assert.Equal(hp - 2, PT2.gale_interacter.stats.hp);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AnAerialSwingEndsInLandingLag()
	{
		// A jump and a swing in the air (the aerial swing, anim 19); on landing the player is held in landing lag (anim
		// 4) for a moment, shorter the further the swing played, before standing again.
		StartIn("test_player");
		Animator anim = Player.Find("Graphic").GetComponent<Animator>();
		int anim_id = Animator.StringToHash("anim");
		Input.SetKey(KeyCode.Space, true);
		Program.Run(3);
		Program.Press(KeyCode.Z, 0);
		Assert.Equal(19, anim.GetInteger(anim_id));
		Input.SetKey(KeyCode.Space, false);
		bool lag = false;
		for (int i = 0; i < 120 && !lag; i++)
		{
			Program.Run(1);
			lag = anim.GetInteger(anim_id) == 4;
		}
		Assert.True(lag);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ThePlayerRunsJumpsLiftsUsesToolsClimbsSwimsAndIsHurtBySpikes()
	{
		// The tools held: slingshot (30), javelin (31), lamp (43) and flute (32), the items sheet's tool rows.
		StartIn("test_player", 30, 31, 43, 32);
		float ground = Player.position.y;
		Transform cam = GameObject.Find("MainCam").transform;
		BoxCollider2D body = Player.GetComponent<BoxCollider2D>();
		Program.Run(30);
		Assert.Equal(ground, Player.position.y, 2);	// stands on the ground

		float x = Player.position.x;
		Hold(KeyCode.RightArrow, 30);
		Assert.True(Player.position.x > x + 2f);
		x = Player.position.x;
		Hold(KeyCode.LeftArrow, 20);
		Assert.True(Player.position.x < x - 1f);

		Hold(KeyCode.Space, 10);
		Assert.True(Player.position.y > ground + 1f);
		Program.Run(60);
		Assert.Equal(ground, Player.position.y, 2);	// and lands

		float standing = body.size.y;
		Input.SetKey(KeyCode.DownArrow, true);
		Program.Run(10);
		Assert.True(body.size.y < standing);	// crouched
		Input.SetKey(KeyCode.DownArrow, false);
		Program.Run(10);

		// The box: grabbed (held A), lifted over the head (up), thrown (attack).
		BoxLogic box = UnityEngine.Object.FindObjectsOfType<BoxLogic>().Single();
		WalkTo(box.transform.position.x - 1f);
		Hold(KeyCode.RightArrow, 1);
		Input.SetKey(KeyCode.A, true);
		Program.Run(2);
		Hold(KeyCode.UpArrow, 2);
		Input.SetKey(KeyCode.A, false);
		Program.Run(40);
		Assert.True(box.transform.position.y > Player.position.y + 1f);
		Program.Press(KeyCode.Z, 60);
		Assert.True(box.transform.position.x > Player.position.x + 3f);

		// The tools, each equipped from the wheel (E) and used (X): a sling stone flies, a javelin is thrown, the lamp
		// lights, the flute plays a note of a song.
		Program.Press(KeyCode.E, 20);
		Assert.Equal(30, PT2.save_file.tool_hud_ID);
		Program.Press(KeyCode.X, 20);
		Program.Press(KeyCode.X, 5);
		ProjectileLogic stone = UnityEngine.Object.FindObjectsOfType<ProjectileLogic>().Single();
		Vector3 from = stone.transform.position;
		Program.Run(5);
		Assert.NotEqual(from, stone.transform.position);
		Program.Run(60);

		Program.Press(KeyCode.E, 20);
		Assert.Equal(31, PT2.save_file.tool_hud_ID);
		Hold(KeyCode.X, 30);
		Program.Run(10);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<ProjectileLogic>());
		Program.Run(60);

		Program.Press(KeyCode.E, 20);
		Assert.Equal(43, PT2.save_file.tool_hud_ID);
		Program.Press(KeyCode.X, 30);
		Assert.True(Player.Find("Lamp").gameObject.activeSelf);
		Program.Press(KeyCode.Z, 30);

		Program.Press(KeyCode.E, 20);
		Assert.Equal(32, PT2.save_file.tool_hud_ID);
		Program.Press(KeyCode.X, 40);
		Input.SetKey(KeyCode.UpArrow, true);
		Program.Press(KeyCode.X, 2);
		Input.SetKey(KeyCode.UpArrow, false);
		Assert.Contains("audio flute_u", Program.Dump());
		Program.Press(KeyCode.E, 40);

		// The ladder: up it, then off with a jump.
		WalkTo(29.5f);
		Hold(KeyCode.UpArrow, 60);
		Assert.True(Player.position.y > ground + 2f);
		Hold(KeyCode.Space, 2);
		Program.Run(90);
		Assert.Equal(ground, Player.position.y, 2);
		Assert.Equal(Player.position.x, cam.position.x, 1);	// the camera follows

		// The pool: in, afloat at the surface and swimming along, then out.
		WalkTo(52f);
		Program.Run(60);
		Assert.True(Player.position.y > ground + 4f);
		x = Player.position.x;
		Hold(KeyCode.RightArrow, 30);
		Assert.True(Player.position.x > x + 1f);
		Assert.True(Player.position.y > ground + 4f);
		Hold(KeyCode.Space, 20);

		// The spike hurts (p1_spikes) and the heart HUD shows it.
		WalkTo(75.5f);
		Program.Run(60);
		Assert.True(PT2.gale_interacter.stats.hp < 30);
		Assert.Contains("HPDisplay (-20.0, 10.9): " + PT2.gale_interacter.stats.hp, Program.Dump());
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
