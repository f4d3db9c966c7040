// Stands in for Rewired's core (outside input plug-in): ReInput, the static entry point. On first
// use it loads the input map, makes the player, a hidden GameObject whose behaviour updates input
// every frame, and the platform input manager (see PlatformHost).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public static class ReInput {
		internal const float AxisDeadZone = 0.1f;

		private static State _state;
		private static uint _absFrame;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<bool> ApplicationFocusChangedEvent;

		public static Data.ConfigVars configVars = new Data.ConfigVars();
		public static readonly TimeHelper time = new TimeHelper();

		public static PlayerHelper players { get { return EnsureState().players; } }
		public static ControllerHelper controllers { get { return EnsureState().controllers; } }
		public static UserDataStore userDataStore { get { return EnsureState().userDataStore; } }

		public static double realTime { get { return UnityEngine.Time.realtimeSinceStartup; } }
		public static double unscaledTime { get { return UnityEngine.Time.unscaledTime; } }
		public static uint absFrame { get { return _absFrame; } }
		/// <summary>
		/// Always Update in this stub, unlike Rewired, which reports the loop it is updating in at
		/// the time of the call, such as FixedUpdate or OnGUI.
		/// </summary>
		public static UpdateLoopType currentUpdateLoop { get { return UpdateLoopType.Update; } }
		public static bool applicationRunInBackground { get { return true; } }

		public static Platform currentPlatform {
			get {
				if (OperatingSystem.IsLinux()) return Platform.Linux;
				if (OperatingSystem.IsMacOS()) return Platform.OSX;
				if (OperatingSystem.IsWindows()) return Platform.Windows;
				return Platform.Unknown;
			}
		}

		public static bool IsInputAllowed(ControllerType controllerType) {
			return true;
		}

		internal static InputMap Map { get { return EnsureState().map; } }

		private static State EnsureState() {
			if (_state != null && _state.host != null) return _state;
			if (_state != null && _state.starting) return _state;
			if (_state != null) Shutdown();
			var state = new State();
			_state = state;
			state.starting = true;
			try {
				state.map = InputMap.Load();
				state.players = new PlayerHelper();
				state.controllers = new ControllerHelper();
				state.userDataStore = new UserDataStore();
				// The stub makes its own hidden manager object on first use; Rewired makes none
				// itself and needs an Input Manager object placed in the scene.
				var go = new GameObject("Rewired Input Manager");
				go.hideFlags = HideFlags.HideInHierarchy;
				UnityEngine.Object.DontDestroyOnLoad(go);
				state.host = go.AddComponent<ReInputHost>();
				state.platform = new PlatformHost();
				state.platform.Start();
			} finally {
				state.starting = false;
			}
			return state;
		}

		// Once a frame, from the host's Update or from the first query of the frame, whichever
		// comes first: the platform back-end updates, then every player's actions.
		internal static void Tick() {
			State state = EnsureState();
			int frame = UnityEngine.Time.frameCount;
			if (state.lastFrame == frame) return;
			state.lastFrame = frame;
			_absFrame++;
			state.platform.Update();
			foreach (Player player in state.players.AllPlayers) player.Update();
		}

		internal static void OnHostDestroyed(ReInputHost host) {
			if (_state != null && _state.host == (object)host) Shutdown();
		}

		private static void Shutdown() {
			State state = _state;
			_state = null;
			if (state.platform != null) state.platform.Destroy();
			ControllerConnectedEvent = null;
			ApplicationFocusChangedEvent = null;
		}

		internal static void RaiseControllerConnected(Joystick joystick) {
			Action<ControllerStatusChangedEventArgs> handler = ControllerConnectedEvent;
			if (handler != null) handler(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
		}

		internal static void RaiseApplicationFocusChanged(bool focus) {
			Action<bool> handler = ApplicationFocusChangedEvent;
			if (handler != null) handler(focus);
		}

		private sealed class State {
			public bool starting;
			public int lastFrame = -1;
			public InputMap map;
			public PlayerHelper players;
			public ControllerHelper controllers;
			public UserDataStore userDataStore;
			public ReInputHost host;
			public PlatformHost platform;
		}

		public sealed class TimeHelper {
			public double unscaledTime { get { return UnityEngine.Time.unscaledTime; } }
		}

		public sealed class PlayerHelper {
			private readonly List<Player> _players = new List<Player>();

			internal PlayerHelper() {
				// Only one player, id 0, exists in this stub; Rewired makes the players defined in
				// its Input Manager data plus a System player.
				_players.Add(new Player(0));
			}

			public IList<Player> AllPlayers { get { return _players; } }

			public Player GetPlayer(int playerId) {
				if (playerId < 0 || playerId >= _players.Count) return null;
				return _players[playerId];
			}
		}

		public sealed class ControllerHelper {
			internal readonly List<Joystick> joysticks = new List<Joystick>();
			private readonly Keyboard _keyboard = new Keyboard();
			private readonly Mouse _mouse = new Mouse();

			internal ControllerHelper() {
			}

			public IList<Joystick> Joysticks { get { return joysticks; } }
			public Keyboard Keyboard { get { return _keyboard; } }
			public Mouse Mouse { get { return _mouse; } }

			public Joystick GetJoystick(int joystickId) {
				for (int i = 0; i < joysticks.Count; i++) {
					if (joysticks[i].id == joystickId) return joysticks[i];
				}
				return null;
			}
		}

		// Keeps the player's input map between runs.
		public sealed class UserDataStore {
			internal UserDataStore() {
			}

			// Writes the current map under Application.persistentDataPath; the next start loads it.
			public void Save() {
				Map.Save();
			}
		}
	}

	// The hidden behaviour that updates input every frame.
	internal sealed class ReInputHost : MonoBehaviour {
		private void Update() {
			ReInput.Tick();
		}

		private void OnApplicationFocus(bool hasFocus) {
			ReInput.RaiseApplicationFocusChanged(hasFocus);
		}

		private void OnDestroy() {
			ReInput.OnHostDestroyed(this);
		}
	}
}
