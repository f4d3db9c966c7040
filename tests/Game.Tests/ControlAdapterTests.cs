// ControlAdapter reading the game's actions through the Rewired stand-in, with the input map that
// ships with the game (Assets/Rewired/input_map.csv) and scripted keys.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ControlAdapterTests : IDisposable {
	private readonly string _persistentPath;

	public ControlAdapterTests() {
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", "none");
		// RepoRoot climbs from the build output to the folder holding Game.csproj. If none is
		// found it returns null and Path.Combine throws, so the test fails here.
		Application.dataPath = Path.Combine(RepoRoot(), "Assets");
		// A fresh temp folder for each test, deleted in Dispose, keeps anything the adapter
		// persists from reaching another test.
		_persistentPath = Path.Combine(Path.GetTempPath(), "controladapter-" + Guid.NewGuid().ToString("N"));
		Application.persistentDataPath = _persistentPath;
		Engine.Reset();
	}

	public void Dispose() {
		Engine.Reset();
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", null);
		if (Directory.Exists(_persistentPath)) Directory.Delete(_persistentPath, true);
	}

	[Fact]
	public void PressedAndHeldFlagsFollowTheKeys() {
		ControlAdapter control = new GameObject("control").AddComponent<ControlAdapter>();
		// One step with no key down comes first, so the next step sees Space go from up to down,
		// which sets JUMP_PRESSED.
		Engine.Step();
		Input.SetKey(KeyCode.Space, true);
		Engine.Step();
		Assert.True(control.JUMP_PRESSED);
		Assert.True(control.JUMP_HELD);
		// PRESSED lasts for that one step only, while HELD stays as long as the key does.
		Engine.Step();
		Assert.False(control.JUMP_PRESSED);
		Assert.True(control.JUMP_HELD);
		Input.SetKey(KeyCode.Space, false);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.Step();
		Assert.False(control.JUMP_HELD);
		Assert.Equal(1f, control.LEFT_RIGHT_AXIS);
	}

	private static string RepoRoot() {
		string dir = AppContext.BaseDirectory;
		while (dir != null && !File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}
}
