/*
 * Drives one looping, positional AudioSource. SetUp loads a clip and sets volume, pan, pitch,
 * distance and rolloff, then marks the instance occupied. Play activates the object and starts the
 * clip, and Release deactivates it, stops it and clears the clip and the followed transform.
 * FixedUpdate steps volume toward a goal by a fixed amount per physics tick. It also keeps the
 * object at a followed transform's position and releases itself once that transform is inactive in
 * the hierarchy.
 */
using UnityEngine;

public class LoopingAudioLogic : MonoBehaviour
{
	public bool occupied;

	public AudioSource _audio_src;
	Transform _transform, _client_to_follow;

	bool _adjust_vol_gradually;
	/// <summary>
	/// _adjust_vol_goal is already scaled by SoundGenerator.ALL_SFX_VOL, while
	/// _adjust_vol_goal_TRUE keeps the unscaled volume so UnPause can rescale it with the current
	/// global setting.
	/// </summary>
	float _adjust_vol_rate = 0.01f,
			_adjust_vol_goal,
			_adjust_vol_goal_TRUE;

	void Awake()
	{
		occupied = false;
		_transform = transform;
		_audio_src = GetComponent<AudioSource>();
		Reset();
		// Starts inactive, so FixedUpdate does not run until Play or PlayOneShot activates the
		// object.
		gameObject.SetActive( false );
	}

	public void Reset()
	{
		_audio_src.rolloffMode = AudioRolloffMode.Logarithmic;
		_audio_src.spread = 90f;
		_audio_src.loop = true;
		_audio_src.spatialBlend = 1; // 3d level
		_audio_src.maxDistance = 50;
		_adjust_vol_gradually = false;
	}

	public void SetUp( bool use_common_sfx, int common_sfx_id, string uncommon_sfx_name, bool loop_audio, float max_vol = 1f, float pan_level = 0.95f, float pitch_level = 1f, float max_distance = 50f, bool linear_rolloff = true )
	{
		if (use_common_sfx)
		{
			_audio_src.clip = PT2.sound_g.GetCommonAudioClip( common_sfx_id );
		} else
		{
			_audio_src.clip = PT2.sound_g.GetUncommonAudioClip( uncommon_sfx_name );
		}
		_adjust_vol_goal_TRUE = max_vol;
		// Applied volume is always the requested volume times the global SFX multiplier.
		_audio_src.volume = max_vol * SoundGenerator.ALL_SFX_VOL;
		_audio_src.spatialBlend = pan_level;
		_audio_src.pitch = pitch_level;
		_audio_src.maxDistance = max_distance;
		_audio_src.rolloffMode = (linear_rolloff ? AudioRolloffMode.Linear : AudioRolloffMode.Logarithmic);
		_audio_src.loop = loop_audio;
		occupied = true;
	}

	public void ChangeAudioProperties( float max_vol = 1f, float pan_level = 0.95f, float pitch_level = 1f )
	{
		_adjust_vol_goal_TRUE = max_vol;
		_audio_src.volume = max_vol * SoundGenerator.ALL_SFX_VOL;
		_audio_src.spatialBlend = pan_level;
		_audio_src.pitch = pitch_level;
	}

	public void AdjustVolumeGradually( float goal_volume, float change_per_fixed_frame = 0.01f )
	{
		_adjust_vol_gradually = true;
		_adjust_vol_goal_TRUE = goal_volume;
		_adjust_vol_goal = goal_volume * SoundGenerator.ALL_SFX_VOL;
		_adjust_vol_rate = change_per_fixed_frame;
		// Play also activates the object, which FixedUpdate needs in order to run the fade.
		Play();
	}

	public void UnPause()
	{
		_adjust_vol_goal = (_adjust_vol_goal_TRUE) * SoundGenerator.ALL_SFX_VOL;
		// The fade resumes only if the current volume differs from the rescaled goal, for example
		// after ALL_SFX_VOL changed while paused.
		_adjust_vol_gradually = ( _audio_src.volume != _adjust_vol_goal );
		_audio_src.UnPause();
	}

	public void Follow( Transform client_to_follow )
	{
		_client_to_follow = client_to_follow;
		_transform.position = _client_to_follow.position;
		occupied = true;
	}

	public void PlayOneShot( float new_pitch )
	{
		_audio_src.pitch = new_pitch;
		gameObject.SetActive( true );
		if (!_audio_src.isPlaying)
		{
			_audio_src.Play();
		}
	}

	public void Play()
	{
		gameObject.SetActive( true );
		if (!_audio_src.isPlaying)
		{
			_audio_src.Play();
		}
	}

	public void Stop()
	{
		_audio_src.Stop();
	}

	public void Release()
	{
		gameObject.SetActive( false );
		occupied = false;
		if (_audio_src.isPlaying)
		{
			_audio_src.Stop();
		}
		_client_to_follow = null;
		_audio_src.clip = null;
	}

	void FixedUpdate()
	{
		if (_adjust_vol_gradually)
		{
			_audio_src.volume += ( ( _audio_src.volume < _adjust_vol_goal ) ? _adjust_vol_rate : -_adjust_vol_rate );
			// With volume 0.5, goal 0.8 and rate 0.1, ticks give 0.6 and then 0.7. Since |0.7-0.8|
			// <= 0.1, the volume snaps to 0.8 and the fade ends.
			if (Mathf.Abs( _audio_src.volume - _adjust_vol_goal ) <= _adjust_vol_rate)
			{
				_audio_src.volume = _adjust_vol_goal;
				_adjust_vol_gradually = false;
			}
		}
		if (_client_to_follow != null)
		{
			_transform.position = _client_to_follow.position;
			// Once the followed object is inactive, this source frees itself.
			if (!_client_to_follow.gameObject.activeInHierarchy)
			{
				Release();
			}
		}
	}

}
