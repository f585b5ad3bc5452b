// Stand-in for Unity's audio (UnityEngine): AudioSource, AudioClip, AudioListener, AudioLowPassFilter; no sound, playback state kept on the unscaled clock.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		bool playing, offsetSet;
		float startTime, offset, oneShotEnd = float.NegativeInfinity;

		float Length { get { return clip == null ? 0f : clip.length; } }
		/// <summary>
		/// Pitch is ignored. In Unity a pitch of 2 plays a clip in half its length, but here
		/// playback always takes the clip's length in unscaled seconds.
		/// </summary>
		float Elapsed { get { return offset + Time.unscaledTime - startTime; } }

		public bool isPlaying
		{
			get { return Time.unscaledTime < oneShotEnd || (playing && clip != null && (loop || Elapsed < Length)); }
		}

		/// <summary>Playback position in seconds (wraps when looping); a position set before Play is where Play starts.</summary>
		public float time
		{
			get
			{
				if (!playing || Length <= 0f) return offset;
				return loop ? Elapsed % Length : Mathf.Min(Elapsed, Length);
			}
			set { offset = value; startTime = Time.unscaledTime; offsetSet = true; }
		}

		public void Play()
		{
			if (!offsetSet) offset = 0f;
			offsetSet = false; playing = true; startTime = Time.unscaledTime;
		}
		public void Stop() { playing = false; offset = 0f; offsetSet = false; oneShotEnd = float.NegativeInfinity; }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
	}
}
