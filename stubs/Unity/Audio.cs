// Stand-in for Unity's audio types as plain data (no sound): AudioSource, AudioClip, AudioSettings, after Unity's public docs.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioClip : Object
	{
		public float length { get; internal set; } = 1f;
	}

	public static class AudioSettings
	{
		// The audio clock follows unscaled engine time.
		public static double dspTime => Time._unscaledTime;
	}

	// Playback is a position that advances with unscaled engine time at the pitch rate; isPlaying is true until the clip ends (or forever when looping).
	public class AudioSource : Behaviour
	{
		double _startDsp = -1, _pausedAt = -1;
		float _startOffset;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }

		float Elapsed => _startDsp < 0 ? 0f : (float)((( _pausedAt >= 0 ? _pausedAt : AudioSettings.dspTime) - _startDsp) * System.Math.Abs(pitch)) + _startOffset;
		public bool isPlaying
		{
			get
			{
				if (_startDsp < 0 || _pausedAt >= 0 || clip == null || !isActiveAndEnabled) return false;
				if (AudioSettings.dspTime < _startDsp) return true;   // scheduled
				return loop || Elapsed < clip.length;
			}
		}
		public void Play() { _startDsp = AudioSettings.dspTime; _pausedAt = -1; _startOffset = 0f; }
		public void PlayScheduled(double dspTime) { Play(); _startDsp = dspTime; }
		public void Stop() { _startDsp = -1; _pausedAt = -1; _startOffset = 0f; }
		public void Pause() { if (_startDsp >= 0 && _pausedAt < 0) _pausedAt = AudioSettings.dspTime; }
		public void UnPause() { if (_pausedAt >= 0) { _startDsp += AudioSettings.dspTime - _pausedAt; _pausedAt = -1; } }
	}
}
