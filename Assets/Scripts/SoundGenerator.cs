using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every sound goes through here. Common sounds are kept loaded in a table indexed by id;
/// uncommon ones are loaded by name when first asked for. Global sounds play on numbered
/// channels, positional ones on a pool of sources placed in the world, looping ones on a pool of
/// LoopingAudioLogic objects, and music through the MusicPlayerLogic.
/// </summary>
public class SoundGenerator : MonoBehaviour
{
	public static float ALL_SFX_VOL = 1f;

	const int NUM_COMMON_SFX = 256;
	const int NUM_GLOBAL_CHANNELS = 6;
	const int NUM_POSITIONAL_SOURCES = 24;
	const int NUM_LOOPING_OBJS = 12;

	const string COMMON_SFX_FOLDER = "Sfx/Common/";
	const string COMMON_SFX_FOLDER_PHO2 = "Sfx/Common_2/";
	const string UNCOMMON_SFX_FOLDER = "Sfx/";
	const string MUSIC_FOLDER = "Music/";

	public MusicPlayerLogic music_player;

	AudioClip[] _common_clips = new AudioClip[NUM_COMMON_SFX];
	Dictionary<string, AudioClip> _uncommon_clips = new Dictionary<string, AudioClip>();
	bool _common_sfx_loaded;
	bool _common_sfx_are_pho2;

	AudioSource[] _global_srcs;
	// Channels whose last sound was started as pausable; PauseAllSounds only touches these.
	bool[] _global_pausable;
	AudioSource[] _positional_srcs;
	int _next_positional_src;
	List<LoopingAudioLogic> _looping_objs = new List<LoopingAudioLogic>();

	AudioSource _transition_src;
	AudioSource _vocal_src;
	AudioSource _gale_loop_src;

	float _music_goal_vol = 1f;
	bool _paused;
	float _ocarina_muffle_timer;
	bool _ocarina_muffled;

	void Awake()
	{
		_global_srcs = new AudioSource[NUM_GLOBAL_CHANNELS];
		_global_pausable = new bool[NUM_GLOBAL_CHANNELS];
		for (int i = 0; i < NUM_GLOBAL_CHANNELS; i++)
		{
			_global_srcs[i] = _CreateSource( "GlobalChannel" + i, false );
		}

		_positional_srcs = new AudioSource[NUM_POSITIONAL_SOURCES];
		for (int i = 0; i < NUM_POSITIONAL_SOURCES; i++)
		{
			_positional_srcs[i] = _CreateSource( "PositionalSfx" + i, true );
		}

		_transition_src = _CreateSource( "TransitionMusic", false );
		_vocal_src = _CreateSource( "Vocals", false );
		_gale_loop_src = _CreateSource( "GaleLoop", false );
		_gale_loop_src.loop = true;

		for (int i = 0; i < NUM_LOOPING_OBJS; i++)
		{
			_CreateLoopingAudioObj();
		}

		if (music_player == null)
		{
			music_player = GetComponentInChildren<MusicPlayerLogic>();
		}
		if (music_player == null)
		{
			// The source must be there before MusicPlayerLogic's Awake reads it.
			GameObject music_obj = new GameObject( "MusicPlayer" );
			music_obj.transform.parent = transform;
			music_obj.AddComponent<AudioSource>();
			music_player = music_obj.AddComponent<MusicPlayerLogic>();
		}
	}

	AudioSource _CreateSource( string source_name, bool positional )
	{
		GameObject obj = new GameObject( source_name );
		obj.transform.parent = transform;
		AudioSource src = obj.AddComponent<AudioSource>();
		src.playOnAwake = false;
		src.loop = false;
		// Global sources are flat 2D; positional ones are placed in the world and fade with distance.
		src.spatialBlend = positional ? 1f : 0f;
		if (positional)
		{
			src.rolloffMode = AudioRolloffMode.Linear;
			src.maxDistance = 50f;
		}
		return src;
	}

	LoopingAudioLogic _CreateLoopingAudioObj()
	{
		GameObject obj = new GameObject( "LoopingAudio" + _looping_objs.Count );
		obj.transform.parent = transform;
		obj.AddComponent<AudioSource>();
		LoopingAudioLogic looping = obj.AddComponent<LoopingAudioLogic>();
		_looping_objs.Add( looping );
		return looping;
	}

	void Update()
	{
		// The muffle timer runs on unscaled time so a paused game still lets the music come back.
		if (_ocarina_muffle_timer > 0f)
		{
			_ocarina_muffle_timer -= Time.unscaledDeltaTime;
			if (_ocarina_muffle_timer <= 0f)
			{
				Ocarina_MuffleToggle( false, 1f );
			}
		}
	}

	#region Clips
	/// <summary>
	/// The common table is kept when the same game's set is asked for again.
	/// </summary>
	public void LoadAllCommonSfx( bool load_pho2_data )
	{
		if (_common_sfx_loaded && _common_sfx_are_pho2 == load_pho2_data)
		{
			return;
		}
		string folder = load_pho2_data ? COMMON_SFX_FOLDER_PHO2 : COMMON_SFX_FOLDER;
		for (int i = 0; i < NUM_COMMON_SFX; i++)
		{
			_common_clips[i] = Resources.Load<AudioClip>( folder + i );
		}
		_common_sfx_loaded = true;
		_common_sfx_are_pho2 = load_pho2_data;
	}

	/// <summary>
	/// Puts an uncommon sound, by name, into a common slot (a level swapping a shared sound).
	/// </summary>
	public void ReloadCommonSfx( int common_sfx_id, string uncommon_sfx_name )
	{
		_common_clips[common_sfx_id] = GetUncommonAudioClip( uncommon_sfx_name );
	}

	public AudioClip GetCommonAudioClip( int common_sfx_id )
	{
		if (!_common_sfx_loaded)
		{
			LoadAllCommonSfx( false );
		}
		if (common_sfx_id < 0 || common_sfx_id >= NUM_COMMON_SFX)
		{
			return null;
		}
		return _common_clips[common_sfx_id];
	}

	public AudioClip GetUncommonAudioClip( string uncommon_sfx_name )
	{
		if (string.IsNullOrEmpty( uncommon_sfx_name ))
		{
			return null;
		}
		AudioClip clip;
		if (!_uncommon_clips.TryGetValue( uncommon_sfx_name, out clip ) || clip == null)
		{
			clip = Resources.Load<AudioClip>( UNCOMMON_SFX_FOLDER + uncommon_sfx_name );
			_uncommon_clips[uncommon_sfx_name] = clip;
		}
		return clip;
	}

	/// <summary>
	/// A level lists the sound packs and single sounds it uses (comma separated). They are loaded
	/// now; unless add_only is set, uncommon sounds the level does not list are let go.
	/// </summary>
	public void ManageUncommonSfxMemory( string included_sfx_packs, string included_sfx_solos, bool add_only )
	{
		HashSet<string> wanted = new HashSet<string>();
		char[] separators = new char[] { ',', '|' };
		foreach (string list in new string[] { included_sfx_packs, included_sfx_solos })
		{
			if (string.IsNullOrEmpty( list ))
			{
				continue;
			}
			foreach (string entry in list.Split( separators ))
			{
				string sfx_name = entry.Trim();
				if (sfx_name.Length > 0)
				{
					wanted.Add( sfx_name );
				}
			}
		}

		if (!add_only)
		{
			List<string> to_release = new List<string>();
			foreach (string loaded_name in _uncommon_clips.Keys)
			{
				if (!wanted.Contains( loaded_name ))
				{
					to_release.Add( loaded_name );
				}
			}
			foreach (string loaded_name in to_release)
			{
				_uncommon_clips.Remove( loaded_name );
			}
		}

		foreach (string sfx_name in wanted)
		{
			GetUncommonAudioClip( sfx_name );
		}
	}
	#endregion

	#region Global sounds
	public void PlayGlobalCommonSfx( int common_sfx_id, float volume = 1f, float pitch = 1f, int channel = 0 )
	{
		_PlayGlobal( GetCommonAudioClip( common_sfx_id ), volume, pitch, channel, true );
	}

	/// <summary>
	/// Returns the sound's length in seconds (0 when it has no clip), so callers can wait on it.
	/// </summary>
	public float PlayGlobalUncommonSfx( string uncommon_sfx_name, float volume = 1f, float pitch = 1f, int channel = 0, bool pausable = true )
	{
		AudioClip clip = GetUncommonAudioClip( uncommon_sfx_name );
		_PlayGlobal( clip, volume, pitch, channel, pausable );
		return clip == null ? 0f : clip.length / Mathf.Max( 0.01f, Mathf.Abs( pitch ) );
	}

	/// <summary>
	/// Channel 0 lets its sounds overlap (each takes a free flat source from the positional
	/// pool); every other channel holds one sound at a time, which a new one replaces, so it can
	/// be stopped and waited on.
	/// </summary>
	void _PlayGlobal( AudioClip clip, float volume, float pitch, int channel, bool pausable )
	{
		if (clip == null)
		{
			return;
		}
		channel = Mathf.Clamp( channel, 0, NUM_GLOBAL_CHANNELS - 1 );
		if (channel == 0)
		{
			_PlayPositional( clip, transform.position, volume, 0f, pitch, 0f );
			return;
		}
		AudioSource src = _global_srcs[channel];
		_global_pausable[channel] = pausable;
		src.Stop();
		src.clip = clip;
		src.pitch = pitch;
		src.volume = volume * ALL_SFX_VOL;
		src.Play();
	}

	public void StopGlobalSfx( int channel )
	{
		if (channel < 0 || channel >= NUM_GLOBAL_CHANNELS)
		{
			return;
		}
		_global_srcs[channel].Stop();
	}

	public bool GlobalAudioIsPlaying( int channel )
	{
		if (channel < 0 || channel >= NUM_GLOBAL_CHANNELS)
		{
			return false;
		}
		return _global_srcs[channel].isPlaying;
	}

	/// <summary>
	/// Dialogue voice blips; a new blip cuts off the one before it.
	/// </summary>
	public void PlayGlobalVocalSfx( int common_sfx_id, float pitch = 1f )
	{
		AudioClip clip = GetCommonAudioClip( common_sfx_id );
		if (clip == null)
		{
			return;
		}
		_vocal_src.Stop();
		_vocal_src.clip = clip;
		_vocal_src.pitch = pitch;
		_vocal_src.volume = ALL_SFX_VOL;
		_vocal_src.Play();
	}
	#endregion

	#region Positional sounds
	/// <summary>
	/// Returns the index of the source playing it, for StopSfx; -1 when there is no clip.
	/// </summary>
	public int PlayCommonSfx( int common_sfx_id, Vector3 position, float volume = 1f, float pan_level = 0.95f, float pitch = 1f, float delay = 0f )
	{
		return _PlayPositional( GetCommonAudioClip( common_sfx_id ), position, volume, pan_level, pitch, delay );
	}

	public int PlayUncommonSfx( string uncommon_sfx_name, Vector3 position = default(Vector3), float volume = 1f, float pan_level = 0.95f, float pitch = 1f, float delay = 0f )
	{
		return _PlayPositional( GetUncommonAudioClip( uncommon_sfx_name ), position, volume, pan_level, pitch, delay );
	}

	int _PlayPositional( AudioClip clip, Vector3 position, float volume, float pan_level, float pitch, float delay )
	{
		if (clip == null)
		{
			return -1;
		}
		// Takes the next free source, or failing that the oldest one in turn.
		int index = _next_positional_src;
		for (int i = 0; i < NUM_POSITIONAL_SOURCES; i++)
		{
			int candidate = (_next_positional_src + i) % NUM_POSITIONAL_SOURCES;
			if (!_positional_srcs[candidate].isPlaying)
			{
				index = candidate;
				break;
			}
		}
		_next_positional_src = (index + 1) % NUM_POSITIONAL_SOURCES;

		AudioSource src = _positional_srcs[index];
		src.Stop();
		src.transform.position = position;
		src.clip = clip;
		src.volume = volume * ALL_SFX_VOL;
		src.spatialBlend = pan_level;
		src.pitch = pitch;
		if (delay > 0f)
		{
			src.PlayScheduled( AudioSettings.dspTime + delay );
		} else
		{
			src.Play();
		}
		return index;
	}

	public void StopSfx( int sfx_index )
	{
		if (sfx_index < 0 || sfx_index >= NUM_POSITIONAL_SOURCES)
		{
			return;
		}
		_positional_srcs[sfx_index].Stop();
	}
	#endregion

	#region Looping sounds
	/// <summary>
	/// Hands out a free looping source (the pool grows when all are taken). The caller sets it up
	/// and releases it when done.
	/// </summary>
	public LoopingAudioLogic RequestLoopingAudioObj()
	{
		foreach (LoopingAudioLogic looping in _looping_objs)
		{
			if (!looping.occupied)
			{
				looping.occupied = true;
				return looping;
			}
		}
		LoopingAudioLogic new_looping = _CreateLoopingAudioObj();
		new_looping.occupied = true;
		return new_looping;
	}

	public void StopAllLoopingAudio()
	{
		foreach (LoopingAudioLogic looping in _looping_objs)
		{
			if (looping.occupied)
			{
				looping.Release();
			}
		}
		StopGaleLoopingSfx();
	}

	/// <summary>
	/// The player's own looping sound (hovering, slipping, reeling...); one at a time.
	/// </summary>
	public void PlayGaleLoopingSfx( int common_sfx_id, float volume = 1f )
	{
		AudioClip clip = GetCommonAudioClip( common_sfx_id );
		if (clip == null)
		{
			return;
		}
		_gale_loop_src.Stop();
		_gale_loop_src.clip = clip;
		_gale_loop_src.pitch = 1f;
		_gale_loop_src.volume = volume * ALL_SFX_VOL;
		_gale_loop_src.Play();
	}

	public void StopGaleLoopingSfx()
	{
		_gale_loop_src.Stop();
	}

	public void SetPitchGaleLoopingSfx( float pitch )
	{
		_gale_loop_src.pitch = pitch;
	}

	public void AdjustGaleLoopSfx( float volume )
	{
		_gale_loop_src.volume = volume * ALL_SFX_VOL;
	}
	#endregion

	#region Music
	/// <summary>
	/// The id is the song name, optionally followed by comma separated options:
	/// vol=goal volume, rate=fade rate, trans=transition played before the song.
	/// The same song already playing only has its volume adjusted.
	/// </summary>
	public void PlayMusic( string id_str )
	{
		string[] parts = id_str.Split( ',' );
		string song_name = parts[0].Trim();
		float goal_vol = 1f;
		float fade_rate = 1f;
		string transition = null;
		for (int i = 1; i < parts.Length; i++)
		{
			string[] option = parts[i].Split( '=' );
			if (option.Length < 2)
			{
				continue;
			}
			switch (option[0].Trim())
			{
				case "vol":
					goal_vol = float.Parse( option[1], System.Globalization.CultureInfo.InvariantCulture );
					break;
				case "rate":
					fade_rate = float.Parse( option[1], System.Globalization.CultureInfo.InvariantCulture );
					break;
				case "trans":
					transition = option[1].Trim();
					break;
			}
		}

		_music_goal_vol = goal_vol;
		if (music_player.music_name == song_name && music_player.audio_src.clip != null)
		{
			music_player.AdjustVolumeAndRate( goal_vol, fade_rate, false );
			return;
		}

		AudioClip song = Resources.Load<AudioClip>( MUSIC_FOLDER + song_name );
		if (song == null)
		{
			// No such song: whatever is playing fades out instead.
			music_player.Bench();
			return;
		}
		music_player.PlayMusic( song, goal_vol, fade_rate, transition );
	}

	/// <summary>
	/// Plays the short piece leading into a song and returns its length, after which the song
	/// is scheduled.
	/// </summary>
	public float PlayTransitionMusic( string transition_name )
	{
		AudioClip clip = Resources.Load<AudioClip>( MUSIC_FOLDER + transition_name );
		if (clip == null)
		{
			return 0f;
		}
		_transition_src.Stop();
		_transition_src.clip = clip;
		_transition_src.volume = MusicPlayerLogic.volume_multiplier * MusicPlayerLogic.ALL_BGM_VOL;
		_transition_src.Play();
		return clip.length;
	}

	/// <summary>
	/// With a song name, that song is brought in (loaded if it is not the one playing); with
	/// null, the current song is faded to the goal volume. stop_transition also cuts a transition
	/// piece still playing.
	/// </summary>
	public void AdjustMusicVolume( string song_name, float goal_vol, float vol_change_rate = 1f, bool restart_song = false, bool stop_transition = false )
	{
		if (stop_transition)
		{
			_transition_src.Stop();
		}
		_music_goal_vol = goal_vol;
		if (song_name != null && song_name != music_player.music_name)
		{
			AudioClip song = Resources.Load<AudioClip>( MUSIC_FOLDER + song_name );
			if (song != null)
			{
				music_player.PlayMusic( song, goal_vol, vol_change_rate );
				return;
			}
		}
		if (music_player.audio_src.clip == null)
		{
			return;
		}
		music_player.AdjustVolumeAndRate( goal_vol, vol_change_rate, restart_song );
	}

	/// <summary>
	/// The music volume setting changed: the player fades to the new level.
	/// </summary>
	public void BGM_Changed()
	{
		if (music_player.audio_src.clip == null)
		{
			return;
		}
		music_player.TweakVolChangeRate( 4f );
		music_player.enabled = true;
		if (_music_goal_vol > 0.01f && !music_player.audio_src.isPlaying)
		{
			music_player.audio_src.Play();
		}
	}
	#endregion

	#region Pause and ocarina
	/// <summary>
	/// Pauses every world sound (positional, looping and the player's loop) and pausable global
	/// channels; menu sounds keep playing.
	/// </summary>
	public void PauseAllSounds( bool pause )
	{
		if (_paused == pause)
		{
			return;
		}
		_paused = pause;

		foreach (AudioSource src in _positional_srcs)
		{
			if (pause) { src.Pause(); } else { src.UnPause(); }
		}
		for (int i = 1; i < NUM_GLOBAL_CHANNELS; i++)
		{
			if (!_global_pausable[i])
			{
				continue;
			}
			if (pause) { _global_srcs[i].Pause(); } else { _global_srcs[i].UnPause(); }
		}
		foreach (LoopingAudioLogic looping in _looping_objs)
		{
			if (!looping.occupied)
			{
				continue;
			}
			if (pause) { looping._audio_src.Pause(); } else { looping.UnPause(); }
		}
		if (pause) { _gale_loop_src.Pause(); } else { _gale_loop_src.UnPause(); }
	}

	/// <summary>
	/// The music is turned down while the ocarina plays, fading over fade_time seconds.
	/// </summary>
	public void Ocarina_MuffleToggle( bool muffle, float fade_time )
	{
		_ocarina_muffled = muffle;
		if (!muffle)
		{
			_ocarina_muffle_timer = 0f;
		}
		MusicPlayerLogic.volume_multiplier = muffle ? 0.2f : 1f;
		if (music_player.audio_src.clip != null)
		{
			music_player.TweakVolChangeRate( 1f / Mathf.Max( 0.01f, fade_time ) );
			music_player.enabled = true;
		}
	}

	/// <summary>
	/// Keeps the music muffled for the given seconds (a song being played), then lets it back.
	/// </summary>
	public void Ocarina_MuffleTimeout( float seconds )
	{
		if (!_ocarina_muffled)
		{
			Ocarina_MuffleToggle( true, 0.1f );
		}
		_ocarina_muffle_timer = seconds;
	}

	public void ForceStopOcarina()
	{
		_vocal_src.Stop();
		Ocarina_MuffleToggle( false, 0.02f );
	}
	#endregion
}
