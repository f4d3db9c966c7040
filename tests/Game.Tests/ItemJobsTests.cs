// Issue 14's jobs from the program's start: each test writes save slot 0 naming its test level and holding its items,
// boots the start, loads the slot from the title with scripted keys and plays the job with more keys.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class ItemJobsTests : IDisposable {
	readonly ITestOutputHelper _out;
	readonly string _dir = Path.Combine(Path.GetTempPath(), "itemjobs-" + Guid.NewGuid().ToString("N"));

	public ItemJobsTests(ITestOutputHelper output) { _out = output; }

	public void Dispose() {
		Engine.Reset();
		try { Directory.Delete(_dir, true); } catch (IOException) { }
	}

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

	/// <summary>Writes the slot as the game stores it, boots the start, loads slot 0 from the title (confirm on the title,
	/// on the slot, on "Play this file?") and waits out the second after a level opens in which the menus stay shut.</summary>
	void StartIn(string save) {
		Directory.CreateDirectory(_dir);
		using (FileStream f = File.Create(Path.Combine(_dir, "file_0_save.dat")))
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, new FileDataX(save));
		Program.Boot(_dir);
		Program.Run(300);
		Program.Press(KeyCode.Z, 60);
		Program.Press(KeyCode.Z, 60);
		Program.Press(KeyCode.Z, 260);
		Assert.Equal(save.Substring(0, save.IndexOf(',')), LevelBuildLogic.level_name);
	}

	string Dump() { string d = Program.Dump(); _out.WriteLine(d); return d; }

	static void Press(KeyCode key, int frames_after = 20) { Program.Press(key, frames_after); }

	// 1. Inventory: the gear-ring key 1 (the wheel's bottom slot) puts the apple in hand and the tool key eats it (its TIDAL
	// command ACT1,EAT and EFFECT,hp,4); then the menu: items page, cursor, swap, the sub-commands, the status and badge
	// pages, earning a badge and the art viewer.
	[Fact]
	public void InventoryMenuAndItemWheel() {
		StartIn(Slot("test_items", 20, new[] { 100, 103 }, new[] { 4, 2 }, tools: new[] { 7 }, wheel_ids: new[] { 0, 0, 100 }, wheel_dis: new[] { -1, -1, 0 }, hp: 20, bool_set: 15));
		SaveFile save = PT2.save_file;
		int[] items = save.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true), counts = save.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);

		Press(KeyCode.Alpha1, 30);
		_out.WriteLine("hud " + save.tool_hud_ID + "/" + save.tool_hud_DI);
		Press(KeyCode.X, 120);
		_out.WriteLine("hp " + PT2.gale_interacter.stats.hp + " count " + counts[0]);
		Dump();

		Press(KeyCode.I, 30);
		Dump();
		Press(KeyCode.RightArrow);
		Dump();
		Press(KeyCode.C); Press(KeyCode.LeftArrow); Press(KeyCode.C, 30);
		_out.WriteLine("items " + items[0] + "," + items[1]);
		Press(KeyCode.RightArrow);
		Press(KeyCode.Z);
		Dump();
		Press(KeyCode.DownArrow); Press(KeyCode.Z, 30);
		_out.WriteLine("eat: hp " + PT2.gale_interacter.stats.hp + " counts " + counts[0] + "," + counts[1]);
		Press(KeyCode.Z); Press(KeyCode.DownArrow); Press(KeyCode.DownArrow); Press(KeyCode.Z, 30);
		_out.WriteLine("split: items " + string.Join(",", items[0], items[1], items[2]) + " counts " + string.Join(",", counts[0], counts[1], counts[2]) + " slots " + save.SLOTS_USED);
		Press(KeyCode.RightArrow); Press(KeyCode.Z); Press(KeyCode.DownArrow); Press(KeyCode.DownArrow); Press(KeyCode.DownArrow); Press(KeyCode.Z, 30);
		_out.WriteLine("discard: items " + string.Join(",", items[0], items[1], items[2]) + " slots " + save.SLOTS_USED);
		Press(KeyCode.LeftArrow); Press(KeyCode.Z); Press(KeyCode.Z, 30);
		_out.WriteLine("equip: hud " + save.tool_hud_ID + "/" + save.tool_hud_DI);
		Press(KeyCode.RightArrow); Press(KeyCode.RightArrow);
		Dump();
		Press(KeyCode.Z); Dump(); Press(KeyCode.Z, 30);
		_out.WriteLine("bat " + save.GetInt((int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT));
		Press(KeyCode.A, 30);
		Dump();
		Press(KeyCode.Q, 30); Press(KeyCode.Q, 30);
		Dump();
		Press(KeyCode.Z, 30);
		_out.WriteLine("badge " + save.GetBadgeStatus(0));
		Press(KeyCode.Z, 60);
		_out.WriteLine("art " + PT2.menu.item_grid.art_unlock.sprite + " " + PT2.menu.item_grid.art_bg.color);
		Press(KeyCode.X, 30);
		Press(KeyCode.I, 30);
		Dump();
	}

	[Fact]
	public void MoneyLootAndSelling() {
		StartIn(Slot("test_money", 20, new[] { 103 }, new[] { 1 }, wheel_ids: new[] { 0, 0, 103 }, wheel_dis: new[] { -1, -1, 0 }));
		SaveFile save = PT2.save_file;
		Press(KeyCode.Alpha1, 30);
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 12; i++) {
			Program.Run(15);
			_out.WriteLine("x " + PT2.gale_script.GetTransform().position + " money " + save.GetInt((int)SaveFile.SAVE_ENUMS.MONEY) + " gems " + save.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS)[0]);
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Dump();
	}
}
