// ControlAdapter reading the game's actions through the Rewired stand-in, with the input map that
// ships with the game (001_part/Assets/Rewired/input_map.csv) and scripted keys.
using System;
using System.IO;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ControlAdapterTests : IDisposable {
	private readonly string _persistentPath;

	public ControlAdapterTests() {
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", "none");
		Application.dataPath = Path.Combine(RepoRoot(), "001_part", "Assets");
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
		Engine.Step();
		Input.SetKey(KeyCode.Space, true);
		Engine.Step();
		Assert.True(control.JUMP_PRESSED);
		Assert.True(control.JUMP_HELD);
		Engine.Step();
		Assert.False(control.JUMP_PRESSED);
		Assert.True(control.JUMP_HELD);
		Input.SetKey(KeyCode.Space, false);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.Step();
		Assert.False(control.JUMP_HELD);
		Assert.Equal(1f, control.LEFT_RIGHT_AXIS);
	}

	[Fact]
	public void ARemapSavedInTheControlMapperDrivesTheActionAfterARestart() {
		ControlAdapter control = new GameObject("control").AddComponent<ControlAdapter>();
		control.control_mapper = control.gameObject.AddComponent<ControlMapper>();
		bool closed = false;
		control.control_mapper.onScreenClosed += () => closed = true;
		control.control_mapper.Open();
		control.control_mapper.SelectAction("Jump", ControllerType.Keyboard);
		Engine.Step();
		Input.SetKey(KeyCode.J, true);
		Engine.Step();
		Input.SetKey(KeyCode.J, false);
		control.control_mapper.Close(false);
		Assert.True(closed);
		ReInput.userDataStore.Save();

		Engine.Reset();
		control = new GameObject("control").AddComponent<ControlAdapter>();
		Engine.Step();
		Input.SetKey(KeyCode.J, true);
		Engine.Step();
		Assert.True(control.JUMP_PRESSED);
		Input.SetKey(KeyCode.J, false);
		Input.SetKey(KeyCode.Space, true);
		Engine.Step();
		Assert.False(control.JUMP_HELD);
	}

	private static string RepoRoot() {
		string dir = AppContext.BaseDirectory;
		while (dir != null && !File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}
}
