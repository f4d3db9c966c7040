// The item jobs from the program's start: each test writes save slot 0 naming its test level and holding its items,
// boots the start, loads the slot from the title with scripted keys and plays the job with more keys.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class ItemJobsTests : StartRun {
	public ItemJobsTests(ITestOutputHelper output) : base(output) { }

	/// <summary>A slot's save string (280 fields, SaveFile's layout): level, 64 general ints, 20 tools, 64 items and their
	/// counts, the wheel's 8 ids and 8 data indexes, 48 status ints, the badges and the bools.</summary>
	static string Slot(string level, int money, int[] items, int[] counts, int[] tools = null, int[] wheel_ids = null, int[] wheel_dis = null, int hp = 30, int bool_set = -1) {
		StringBuilder s = new StringBuilder(level);
		for (int i = 0; i < 64; i++) s.Append(',').Append(i == 1 ? hp : i == 10 ? money : i == 12 ? 8 : 0);
		for (int i = 0; i < 20; i++) s.Append(',').Append(tools != null && i < tools.Length ? tools[i] : 0);
		for (int i = 0; i < 64; i++) s.Append(',').Append(i < items.Length ? items[i] : 0);
		for (int i = 0; i < 64; i++) s.Append(',').Append(i < counts.Length ? counts[i] : 0);
		for (int i = 0; i < 8; i++) s.Append(',').Append(wheel_ids != null && i < wheel_ids.Length ? wheel_ids[i] : 0);
		for (int i = 0; i < 8; i++) s.Append(',').Append(wheel_dis != null && i < wheel_dis.Length ? wheel_dis[i] : -1);
		for (int i = 0; i < 48; i++) s.Append(',').Append(i == 4 || i == 5 || i == 16 || i == 17 || i == 28 || i == 29 ? 1 : i == 12 ? 10 : 0);
		s.Append(',').Append('0', 48).Append(',');
		for (int i = 0; i < 1040; i++) s.Append(i == bool_set ? '1' : '0');
		return s.Append(',').ToString();
	}

	/// <summary>Opens the slot's level from the title and waits out the second after a level opens in which the menus stay shut.</summary>
	void StartIn(string save) {
		OpenSlot(save, 60);
	}

	/// <summary>A bool's index in the save, as SaveFile numbers the bools sheet: sheet row i (file line i + 2) is bool i + 2.</summary>
	static int BoolIndex(string name) {
		string data = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		for (string dir = AppContext.BaseDirectory; data == null && dir != null; dir = Path.GetDirectoryName(dir))
			if (Directory.Exists(Path.Combine(dir, "Assets"))) data = Path.Combine(dir, "Assets");
		return Array.IndexOf(File.ReadAllLines(Path.Combine(data, "Resources", "Data", "Phoenotopia 2 - Spread Sheets - p1_bools.csv")), name) + 1;
	}

	/// <summary>The screen dump shows, on the text at that object path under the GUI camera, text starting so.</summary>
	void Shown(string path, string text) {
		Assert.Matches("(?m)^text GuiCamera/" + System.Text.RegularExpressions.Regex.Escape(path) + " \\([^)]*\\): " + System.Text.RegularExpressions.Regex.Escape(text), Dump());
	}

	static void Press(KeyCode key, int frames_after = 20) { Program.Press(key, frames_after); }

	// Inventory. The gear-ring key 1 (the wheel's bottom slot) puts the apple in hand and the tool key eats it (its TIDAL
	// commands ACT1,EAT and EFFECT,hp,4). Then the menu: the items page, the cursor, a swap, the sub-commands (eat, split,
	// discard, equip, wear), the status and badge pages, earning a badge, and the art viewer of an earned badge after the
	// game is cleared (the bool GAME_CLR).
	[Fact]
	public void InventoryMenuAndItemWheel() {
		StartIn(Slot("test_items", 20, new[] { 100, 103 }, new[] { 4, 2 }, tools: new[] { 7 }, wheel_ids: new[] { 0, 0, 100 }, wheel_dis: new[] { -1, -1, 0 }, hp: 20, bool_set: BoolIndex("GAME_CLR")));
		SaveFile save = PT2.save_file;
		int[] items = save.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true), counts = save.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);

		Press(KeyCode.Alpha1, 30);
		Assert.Equal((100, 0), (save.tool_hud_ID, save.tool_hud_DI));
		Press(KeyCode.X, 120);
		Assert.Equal((24, 3), (PT2.gale_interacter.stats.hp, counts[0]));

		Press(KeyCode.I, 30);
		Shown("Menu/MenuName", "Items");
		Press(KeyCode.RightArrow);
		Shown("Menu/Text", "<b><size=15><#ffffff>Gem<");
		Press(KeyCode.C); Press(KeyCode.LeftArrow); Press(KeyCode.C, 30);		// swap the gem onto the apple's cell
		Assert.Equal((103, 100), (items[0], items[1]));
		Press(KeyCode.RightArrow); Press(KeyCode.Z);
		Shown("SubCommands/Text", "> Equip\\n  Eat\\n  Split\\n  Discard");
		Press(KeyCode.DownArrow); Press(KeyCode.Z, 30);						// eat
		Assert.Equal((28, 2, 2), (PT2.gale_interacter.stats.hp, counts[1], save.GetInt((int)SaveFile.SAVE_ENUMS.EAT_COUNT)));
		Press(KeyCode.Z); Press(KeyCode.DownArrow); Press(KeyCode.DownArrow); Press(KeyCode.Z, 30);	// split
		Assert.Equal((100, 1, 1, 3), (items[2], counts[1], counts[2], save.SLOTS_USED));
		Press(KeyCode.RightArrow); Press(KeyCode.Z); Press(KeyCode.DownArrow); Press(KeyCode.DownArrow); Press(KeyCode.DownArrow); Press(KeyCode.Z, 30);	// discard
		Assert.Equal((0, 2), (items[2], save.SLOTS_USED));
		Press(KeyCode.LeftArrow); Press(KeyCode.Z); Press(KeyCode.Z, 30);		// equip
		Assert.Equal((100, 1), (save.tool_hud_ID, save.tool_hud_DI));
		Press(KeyCode.RightArrow); Press(KeyCode.RightArrow); Press(KeyCode.Z);	// over to the tools pane: the bat
		Shown("SubCommands/Text", "> Wear");
		Press(KeyCode.Z, 30);
		Assert.Equal(2, save.GetInt((int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT));

		Press(KeyCode.A, 30);
		Shown("Menu/MenuName", "Status");
		Press(KeyCode.Q, 30); Press(KeyCode.Q, 30);
		Shown("Menu/MenuName", "Badges");
		Assert.False(save.GetBadgeStatus(0));
		Press(KeyCode.Z, 30);													// 20 coins: "MONEY_HAVE,P1_RAI,10" holds
		Assert.True(save.GetBadgeStatus(0));
		Press(KeyCode.Z, 60);													// the earned badge's art
		Assert.Equal(("0", Color.black), (PT2.menu.item_grid.art_unlock.sprite.name, PT2.menu.item_grid.art_bg.color));
		Press(KeyCode.X, 30); Press(KeyCode.I, 30);
		Assert.Equal((false, 1f, Color.clear), (PT2.menu.is_active, Time.timeScale, PT2.menu.item_grid.art_bg.color));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// Money, loot and selling. Walking over the loot adds two gems to the one held; the gem in hand is sold to the
	// recycler (send_message from the shop's GIS) at 3 x its price 10, paid out as coins that the player picks up (the
	// money HUD counts them); GIS money_adjust adds 15 and demo_money_set sets 7; the pawn's GIS (CONTINUE_IF holding an apple,
	// SELL_equipped_item, money_adjust by the apple's price) sells the apple.
	[Fact]
	public void MoneyLootAndSelling() {
		StartIn(Slot("test_money", 20, new[] { 103, 100 }, new[] { 1, 1 }, wheel_ids: new[] { 0, 0, 103, 100 }, wheel_dis: new[] { -1, -1, 0, 1 }));
		SaveFile save = PT2.save_file;
		int[] items = save.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true), counts = save.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);
		Press(KeyCode.Alpha1, 30);
		Walk(KeyCode.RightArrow, 108);
		Shown("DisplayMessages/MessageNode/Text", "Got 2 Gem!");
		Assert.Equal(3, counts[0]);
		Press(KeyCode.Z, 200);													// to the shop: the recycler takes the gems
		Assert.Equal((0, 30), (items[0], save.GetInt((int)SaveFile.SAVE_ENUMS.RECYCLER_GAINS)));
		Walk(KeyCode.LeftArrow, 60);
		Walk(KeyCode.RightArrow, 150);											// through the coins, to the bank
		Assert.Equal(40, save.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		Shown("MoneyHud/AmountDisplay", "0040");
		Press(KeyCode.Z, 30);
		Assert.Equal(55, save.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		Walk(KeyCode.RightArrow, 40);
		Press(KeyCode.Z, 30);
		Assert.Equal(7, save.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		Press(KeyCode.Alpha2, 30);
		Walk(KeyCode.RightArrow, 40);
		Press(KeyCode.Z, 30);													// the pawn buys apples at their price 5
		Assert.Equal((0, 0, 0, 12), (items[1], counts[1], save.tool_hud_ID, save.GetInt((int)SaveFile.SAVE_ENUMS.MONEY)));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// Cooking. Talking to the fire with an apple in hand (the fire's GIS: CONTINUE_IF,CAN_COOK_EQUIPPED_ITEM, then
	// PERFORM_COOKING sent to the player) starts the minigame; the apple's COOK command shows U,L,D,R, each step's arrow
	// on the marker. Each direction entered as the marker crosses the middle cooks it into a baked apple (TIMES_COOKED 1);
	// a wrong direction and the clock running out burns the second apple.
	[Fact]
	public void CookingAtAFire() {
		StartIn(Slot("test_cooking", 0, new[] { 100, 100 }, new[] { 1, 1 }, wheel_ids: new[] { 0, 0, 100, 100 }, wheel_dis: new[] { -1, -1, 0, 1 }));
		SaveFile save = PT2.save_file;
		int[] items = save.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true);
		Transform marker = PT2.gale_script.GetTransform().GetComponentInChildren<CookingInterfaceLogic>()._button_sprite.transform;
		Walk(KeyCode.RightArrow, 40);
		Press(KeyCode.Z, 30);													// empty-handed: the fire's CONTINUE_IF stops it
		Assert.False(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING));
		Press(KeyCode.Alpha1, 30);
		Press(KeyCode.Z, 10);
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING));
		foreach ((KeyCode key, int arrow) in new[] { (KeyCode.UpArrow, SPR.TRINKET.DPAD_U_A), (KeyCode.LeftArrow, SPR.TRINKET.DPAD_L_F),
													 (KeyCode.DownArrow, SPR.TRINKET.DPAD_D_F), (KeyCode.RightArrow, SPR.TRINKET.DPAD_R_F) }) {
			Assert.Same(PT2.sprite_lib.puzzle_sprites[arrow], marker.GetComponent<SpriteRenderer>().sprite);
			for (int i = 0; i < 120 && Mathf.Abs(marker.localPosition.x) > 0.4f; i++) Program.Run(1);
			Press(key, 10);
		}
		Program.Run(200);
		Assert.Equal((101, 1, 101), (items[0], save.GetInt((int)SaveFile.SAVE_ENUMS.TIMES_COOKED), save.tool_hud_ID));
		Shown("DisplayMessages/MessageNode/Text", "Got Baked Apple!");

		Program.Run(60);
		Press(KeyCode.Alpha2, 30);
		Press(KeyCode.Z, 10);
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING));
		for (int i = 0; i < 120 && Mathf.Abs(marker.localPosition.x) > 0.4f; i++) Program.Run(1);
		Press(KeyCode.DownArrow, 10);											// U was shown
		Program.Run(700);
		Assert.Equal((102, 1), (items[1], save.GetInt((int)SaveFile.SAVE_ENUMS.TIMES_COOKED)));
		Shown("DisplayMessages/MessageNode(Clone)/Text", "Got Burnt Apple!");
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// Fishing. With the rod (tool 40, ACT1,FISH_CAST) in hand the tool key held and let go casts the lure into the pond;
	// the fish there sees it, bites, and the reel minigame starts. Left alone, the player's stamina runs out and the fish
	// gets away; the second time the arrow keys keep the arrow on the fish's section until its stamina is gone: the fish is
	// landed (FISH_CAUGHT 1) and drops its loot (drop_sheet P1_FISH_S: a fish, item 104), which lands in the player's hands.
	[Fact]
	public void FishingWonAndLost() {
		StartIn(Slot("test_fishing", 0, new int[0], new int[0], tools: new[] { 40 }, wheel_ids: new[] { 0, 0, 40 }, wheel_dis: new[] { -1, -1, 0 }));
		SaveFile save = PT2.save_file;
		FishingGameLogic game = PT2.fishing_game;
		Press(KeyCode.Alpha1, 30);
		for (int round = 0; round < 2; round++) {
			Input.SetKey(KeyCode.X, true); Program.Run(90); Input.SetKey(KeyCode.X, false);
			for (int i = 0; i < 600 && !PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING_FIGHTING); i++) Program.Run(1);
			Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING_FIGHTING));	// a bite: the minigame is on
			for (int i = 0; i < 900 && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING_FIGHTING); i++) {
				// Steering the arrow (Left turns it anticlockwise, Right clockwise, Shift faster) onto the section.
				float delta = Mathf.DeltaAngle(game.arrow_transform.localEulerAngles.z, game.section_transform.localEulerAngles.z);
				Input.SetKey(KeyCode.LeftArrow, round == 1 && delta > 3f);
				Input.SetKey(KeyCode.RightArrow, round == 1 && delta < -3f);
				Input.SetKey(KeyCode.LeftShift, round == 1 && Mathf.Abs(delta) > 10f);
				Program.Run(1);
			}
			Input.SetKey(KeyCode.LeftArrow, false); Input.SetKey(KeyCode.RightArrow, false); Input.SetKey(KeyCode.LeftShift, false);
			Program.Run(400);
			Assert.Equal(round, save.GetInt((int)SaveFile.SAVE_ENUMS.FISH_CAUGHT));
			Assert.Equal(round == 0 ? 0 : 104, save.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true)[0]);
			if (round == 0) Program.Run(700);									// the fish swims home
		}
		Shown("DisplayMessages/MessageNode/Text", "Got Fish!");
		Assert.Equal(0, Engine.ExceptionCount);
	}

	static void Walk(KeyCode key, int frames) { Hold(key, frames); Program.Run(10); }
}
