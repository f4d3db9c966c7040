/*
 * Plays one looping, non-spatial background track and fades it toward a goal volume. PlayMusic and
 * AdjustVolumeAndRate set the goal and rate and enable the component. Update then moves the volume
 * each frame, snaps it once within 0.01, stops the source at silence and disables itself.
 */
using UnityEngine;

public class MusicPlayerLogic : MonoBehaviour
{
	public AudioSource audio_src;
	public string music_name;
	
	float _goal_volume = 1f,
			_vol_change_rate = 1f;
	public static float volume_multiplier = 1f;
	public static float ALL_BGM_VOL = 0.7f;

	void Awake()
	{
		audio_src = GetComponent<AudioSource>();
		audio_src.spatialBlend = 0f;
		enabled = false;
	}

	public void PlayMusic( AudioClip song_to_play, float goal_volume = 1f, float fade_rate = 1f, string initial_transition = null )
	{
		if ( audio_src.clip != null &&
			 audio_src.clip != song_to_play )
		{
			Resources.UnloadAsset( audio_src.clip );
		}
		music_name = song_to_play.name;
		audio_src.clip = song_to_play;
		audio_src.loop = true;
		_goal_volume = goal_volume;
		_vol_change_rate = fade_rate;
		// Starts silent so Update fades in.
		audio_src.volume = 0f; 
		if (initial_transition != null)
		{
			float t = PT2.sound_g.PlayTransitionMusic( initial_transition );
			// Starts on the DSP clock after the duration returned for the transition.
			audio_src.PlayScheduled( AudioSettings.dspTime + t );
		} else
		{
			audio_src.Play();
		}
		enabled = true;
	}

	public void Bench()
	{
		AdjustVolumeAndRate( 0f, 0.5f, false );
	}

	public void AdjustVolumeAndRate( float new_goal_vol, float vol_change_rate, bool restart_song = false )
	{
		_goal_volume = new_goal_vol;
		// Already at the goal with no restart, so there is nothing to fade.
		if ( (new_goal_vol == audio_src.volume) && (!restart_song) )
		{
			enabled = false;
			return;
		}
		_vol_change_rate = vol_change_rate;
		enabled = true;
		if (restart_song)
		{
			audio_src.Stop();
			audio_src.Play();
		}
		// Update stops the source at silence, so an audible goal must restart playback.
		if (_goal_volume > 0.01f && !audio_src.isPlaying)
		{
			audio_src.Play();
		}
	}

	public void TweakVolChangeRate( float vol_change_rate )
	{
		_vol_change_rate = vol_change_rate;
	}

	void Update()
	{
		float change_rate = _vol_change_rate * Time.unscaledDeltaTime;
		// For example, goal 1 gives 1*1*0.7 = 0.7. Rate 1 moves 1.0 per unscaled second, so fades
		// continue when timeScale is 0.
		float goal_vol = _goal_volume * volume_multiplier * ALL_BGM_VOL;
		float new_vol = Mathf.MoveTowards( audio_src.volume, goal_vol, change_rate );
		audio_src.volume = new_vol;

		if (Mathf.Abs( audio_src.volume - goal_vol ) < 0.01f)
		{
			audio_src.volume = goal_vol;
			if (audio_src.volume <= 0.00001f)
			{
				audio_src.Stop();
			}
			enabled = false; // stop function
			return;
		}
	}

}
