// The enemy jobs, each from the program's start with scripted keys: a save slot whose level field
// names a test level is loaded from the title menu, then the level's enemies, bosses and world map foes run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EnemyJobsTests : StartRun
{
	// Opens the level from slot 0 holding a new game (the bat equipped, the given hp), as the player does from the title menu.
	void StartIn(string level, int hp = 30)
	{
		OpenSlot(NewGame(level, (1 + (int)SaveFile.SAVE_ENUMS.HP, hp.ToString()), (1 + (int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT, "1")));
	}

	// Every enemy and boss class a level places.
	static readonly Type[] KINDS = {
		typeof(AquaFoeLogic), typeof(BoarLogic), typeof(BorgLogic), typeof(BowKnightLogic), typeof(CrawlerLogic), typeof(CreepLogic),
		typeof(DrakeLogic), typeof(GreenToadLogic), typeof(HarpyLogic), typeof(JointCritterLogic), typeof(KoboldLogic), typeof(ManEaterLogic),
		typeof(MegalithLogic), typeof(MineLogic), typeof(NestLogic), typeof(NinjaLogic), typeof(RobotFlyerLogic), typeof(ShadowLogic),
		typeof(SlimeLogic), typeof(SpearKnightLogic), typeof(StealerBirdLogic), typeof(TentacleLogic), typeof(TrollLogic), typeof(TurretGunLogic),
		typeof(VarmintLogic), typeof(VikingLogic), typeof(WendigoLogic), typeof(WreckerLogic), typeof(ZombotLogic),
		typeof(P1BossToadLogic), typeof(P1BossDrakeLogic), typeof(P1BossKoboldLogic), typeof(P1BossKobold2Logic), typeof(P1KoboldShipLogic),
		typeof(P1CohortLogic), typeof(QueenBugLogic), typeof(SuperCompLogic), typeof(GreatMotherLogic), typeof(MatriarchLogic),
		typeof(SlimeBossLogic), typeof(PhalanxLogic),
	};

	const BindingFlags FIELDS = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

	// The state an enemy's machine is in: the method its StateFn holds, or the Phalanx's state enum.
	static string StateOf(MonoBehaviour enemy)
	{
		object state = (enemy.GetType().GetField("StateFn", FIELDS) ?? enemy.GetType().GetField("_state", FIELDS)).GetValue(enemy);
		return state is Delegate fn ? fn.Method.Name : state?.ToString();
	}

	// The states each enemy went through, in order (repeats folded), frame by frame until the frames are run or until().
	static Dictionary<MonoBehaviour, List<string>> Watch(int frames, Func<bool> until = null)
	{
		Dictionary<MonoBehaviour, List<string>> seen = new Dictionary<MonoBehaviour, List<string>>(ReferenceEqualityComparer.Instance);
		for (int f = 0; f < frames && (until == null || !until()); f++)
		{
			Program.Run(1);
			foreach (MonoBehaviour enemy in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => KINDS.Contains(b.GetType())))
			{
				if (!seen.TryGetValue(enemy, out List<string> states)) seen[enemy] = states = new List<string>();
				string state = StateOf(enemy);
				if (state != null && (states.Count == 0 || states[states.Count - 1] != state)) states.Add(state);
			}
		}
		return seen;
	}

	[Fact]
	public void EveryEnemyAndBossKindRunsItsStateMachineBesideThePlayer()
	{
		// test_enemies_crowd places one of each kind within twelve tiles of the player (who has hp to spare; the Man-Eater,
		// which can't swallow most kinds, behind a wall, and the boss toad's fruit and light beside it); a trigger at
		// the door sends the bosses the messages their cutscenes send to start a fight, and summons a krill. The crowd
		// runs long enough for the megalith to scan the critters' hitboxes and for stray hits to land on it.
		StartIn("test_enemies_crowd", 9999);
		Dictionary<MonoBehaviour, List<string>> seen = Watch(1000);

		Assert.Equal(0, Engine.ExceptionCount);
		foreach (Type kind in KINDS)
			Assert.True(seen.Any(e => e.Key.GetType() == kind && e.Value.Count > 0), kind.Name + " never ran a state");
		// Varmints of every kind, by their states: the level's bee, jelly, cave bat, aviad and slug, the trigger's krill
		// and the Phalanx's shield drones.
		string[] varmint_states = seen.Where(e => e.Key is VarmintLogic).SelectMany(e => e.Value).ToArray();
		foreach (string kind in new[] { "_Bee_", "_STATE_Jelly", "_CaveBat", "_Aviad", "_Slug_", "_Krill", "_STATE_ShieldDrone" })
			Assert.Contains(varmint_states, state => state.StartsWith(kind));
		// Most went on from their first state: they noticed the player, moved, attacked or summoned; and they hurt.
		Assert.True(seen.Values.Count(states => states.Count > 1) > 30);
		Assert.True(PT2.gale_interacter.stats.hp < 9999);
	}

	[Fact]
	public void EnemiesAloneWithThePlayerNoticeAndHurtThem()
	{
		// Each level holds the player and one enemy six tiles away: the enemy's machine goes to its alerted state, then its
		// attack (a leap, a charge, an arrow, a turret's shots, thrown knives, a spit or roll) takes hp, as the heart HUD shows.
		foreach ((string kind, string noticed) in new[] {
			("toad", "_P1_ToadState_Aggro"), ("boar", "_STATE_AggroIdle"), ("bowknight", "_STATE_AggroIdle"),
			("turret", "_STATE_LockedOn"), ("harpy", "_STATE_AlertToBattle"), ("drake", "_STATE_P1Drake_Emerging") })
		{
			StartIn("test_enemies_" + kind);
			TMPro.TMP_Text hearts = GameObject.Find("GuiCamera").transform.Find("HeartHud/HPDisplay").GetComponent<TMPro.TMP_Text>();
			Dictionary<MonoBehaviour, List<string>> seen = Watch(900, () => PT2.gale_interacter.stats.hp < 30);
			Program.Run(30);

			List<string> states = seen.Single().Value;
			Assert.True(states.Contains(noticed), kind + ": " + string.Join(" ", states));
			Assert.True(PT2.gale_interacter.stats.hp < 30, kind + ": " + string.Join(" ", states));
			Assert.Equal(PT2.gale_interacter.stats.hp.ToString(), hearts.text);
			Assert.Equal(0, Engine.ExceptionCount);
		}
	}

	[Fact]
	public void AJellyKilledRunsItsDefeatGis()
	{
		// The jelly's defeated_GIS (VAR_SET,jelly_done,1) runs when the bat kills it.
		StartIn("test_enemies_jelly");
		VarmintLogic jelly = UnityEngine.Object.FindObjectsOfType<VarmintLogic>().Single();
		for (int k = 0; k < 300 && jelly.gameObject.activeInHierarchy; k++)
		{
			float dx = jelly.transform.position.x - Player.position.x;
			if (Mathf.Abs(dx) > 1.2f || Mathf.Sign(Player.localScale.x) != Mathf.Sign(dx))
			{
				Hold(dx > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow, Mathf.Abs(dx) > 1.2f ? 6 : 1);
				continue;
			}
			Program.Press(KeyCode.Z, 30);
		}
		Assert.False(jelly.gameObject.activeInHierarchy);
		Assert.Equal(1, PT2.director.var_int_map.GetValueOrDefault("jelly_done"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ANestBlownUpDropsItsDefeatLootWhereItStood()
	{
		// test_nest: the trigger at the door tells the nest (at x 20) to explode; its defeated_GIS spawns loot at its place.
		StartIn("test_nest");
		Transform nest = PT2.director.name_transform_map["nest"];
		float x = nest.position.x;
		for (int i = 0; i < 300 && nest.gameObject.activeInHierarchy; i++) Program.Run(1);
		Assert.False(nest.gameObject.activeInHierarchy);
		Assert.Equal(x, UnityEngine.Object.FindObjectsOfType<LootLogic>().Single().transform.position.x, 0);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AWorldMapFoeWandersTouchingItStartsItsBattleAndWinningReturnsToTheMap()
	{
		StartIn("test_worldmap", 9999);
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_MAP_MODE));

		// Walking the map summons foes around the player (ItemGenerator.SummonWorldMapFoe); they wander, and the player
		// walks into the nearest one.
		Dictionary<WorldMapFoeLogic, Vector3> spawned_at = new Dictionary<WorldMapFoeLogic, Vector3>();
		float wandered = 0f;
		for (int f = 0; f < 1200 && LevelBuildLogic.level_name == "test_worldmap"; f++)
		{
			WorldMapFoeLogic[] foes = UnityEngine.Object.FindObjectsOfType<WorldMapFoeLogic>();
			foreach (WorldMapFoeLogic foe in foes)
			{
				if (!spawned_at.ContainsKey(foe)) spawned_at[foe] = foe.transform.position;
				wandered = Mathf.Max(wandered, Vector3.Distance(spawned_at[foe], foe.transform.position));
			}
			Vector3 d = foes.Length == 0 ? Vector3.right : foes.OrderBy(x => Vector3.Distance(x.transform.position, Player.position)).First().transform.position - Player.position;
			Input.SetKey(KeyCode.RightArrow, d.x > 0.1f);
			Input.SetKey(KeyCode.LeftArrow, d.x < -0.1f);
			Input.SetKey(KeyCode.UpArrow, d.y > 0.1f);
			Input.SetKey(KeyCode.DownArrow, d.y < -0.1f);
			Program.Run(1);
		}
		foreach (KeyCode key in new[] { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.DownArrow }) Input.SetKey(key, false);
		Assert.True(wandered > 2f);
		// The map terrain zone under the player names the battle map.
		Assert.Equal("test_worldmap_battle", LevelBuildLogic.level_name);
		Vector3 contact = new Vector3(WorldMapFoeLogic.X_WHERE_BATTLE_OCCURRED, WorldMapFoeLogic.Y_WHERE_BATTLE_OCCURRED, 0f);
		Program.Run(60);
		Assert.False(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_MAP_MODE));

		// The battle's foe falls to the bat; its defeated_GIS (change_scene,RETURN_FROM_MAP_BATTLE,1) takes the player back
		// to the map, to the place of the battle.
		GreenToadLogic toad = UnityEngine.Object.FindObjectsOfType<GreenToadLogic>().Single();
		for (int k = 0; k < 300 && toad.gameObject.activeInHierarchy; k++)
		{
			float dx = toad.transform.position.x - Player.position.x;
			KeyCode toward = dx > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow;
			if (Mathf.Abs(dx) > 1.2f || Mathf.Sign(Player.localScale.x) != Mathf.Sign(dx))
			{
				Hold(toward, Mathf.Abs(dx) > 1.2f ? 6 : 1);
				continue;
			}
			Program.Press(KeyCode.Z, 30);
		}
		Program.Run(60);
		Assert.Equal("test_worldmap", LevelBuildLogic.level_name);
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_MAP_MODE));
		Assert.True(Vector3.Distance(contact, Player.position) < 0.01f, Player.position + " vs " + contact);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AZombotSpawnedByScriptWithADeathPackRunsThePackWhenItFalls()
	{
		// test_gis's trigger has run its pack 0 once (gis_pak 1); a script spawns a zombot with pack 0 as its death pack,
		// and blasts bring it down.
		StartIn("test_gis", 9999);
		Program.Run(60);
		PT2.GIS_ProcessInstructions("SPAWN_white_zombot,tmx(20/118),0", Vector3.zero);
		ZombotLogic zombot = UnityEngine.Object.FindObjectsOfType<ZombotLogic>().Single();
		for (int k = 0; k < 40 && zombot.gameObject.activeInHierarchy; k++)
		{
			Vector3 at = zombot.transform.position;
			PT2.GIS_ProcessInstructions("SPAWN_explosion,P1_MOTHER_EXPLOSION,vec3(" + at.x + "/" + at.y + "/0)", Vector3.zero);
			Program.Run(20);
		}
		Assert.False(zombot.gameObject.activeInHierarchy);
		Assert.Equal(2, PT2.director.var_int_map["gis_pak"]);
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
