// Stand-in for Unity's audio types as plain data (no sound): AudioSource, AudioClip, AudioSettings, after Unity's public docs.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioClip : Object
	{
		public float length { get; internal set; } = 1f;
		public int samples => (int)(length * frequency);
		public int frequency { get; internal set; } = 44100;
		public int channels { get; internal set; } = 2;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, length = (float)lengthSamples / frequency, channels = channels, frequency = frequency };
	}

	public static class AudioSettings
	{
		// The audio clock follows unscaled engine time.
		public static double dspTime => Time._unscaledTime;
		public static int outputSampleRate => 44100;
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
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
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public float panStereo { get; set; }
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float dopplerLevel { get; set; } = 1f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }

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
		public float time
		{
			get { if (clip == null || _startDsp < 0) return 0f; float e = Elapsed; return loop && clip.length > 0f ? e % clip.length : System.Math.Min(e, clip.length); }
			set { _startOffset = value; if (_startDsp >= 0) _startDsp = AudioSettings.dspTime; }
		}
		public void Play() { _startDsp = AudioSettings.dspTime; _pausedAt = -1; _startOffset = 0f; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); _startDsp += delay; }
		public void PlayScheduled(double dspTime) { Play(); _startDsp = dspTime; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { _startDsp = -1; _pausedAt = -1; _startOffset = 0f; }
		public void Pause() { if (_startDsp >= 0 && _pausedAt < 0) _pausedAt = AudioSettings.dspTime; }
		public void UnPause() { if (_pausedAt >= 0) { _startDsp += AudioSettings.dspTime - _pausedAt; _pausedAt = -1; } }
		public void SetScheduledEndTime(double dspTime) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
	}
}
