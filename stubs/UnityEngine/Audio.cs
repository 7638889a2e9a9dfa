// Stand-in for the engine's audio: AudioSource, AudioListener and AudioSettings. No sound is
// played here. A source plays from Play (or its scheduled time) until its clip's length has run
// out (looping sources until stopped); dspTime is the game's unscaled time.
namespace UnityEngine
{
	public static class AudioSettings
	{
		public static double dspTime { get { return Engine.s_UnscaledTime; } }
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		double m_StartTime;

		public AudioSource() { volume = 1f; }

		public AudioClip clip { get; set; }
		public float volume { get; set; }
		public bool loop { get; set; }
		public float dopplerLevel { get; set; }
		public float minDistance { get; set; }
		public float maxDistance { get; set; }
		public float spatialBlend { get; set; }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || clip == null) return false;
				return loop || AudioSettings.dspTime <= m_StartTime + clip.length;
			}
		}

		public void Play() { PlayScheduled(AudioSettings.dspTime); }

		public void PlayScheduled(double time)
		{
			m_Playing = true;
			m_StartTime = time;
		}

		public void SetScheduledStartTime(double time) { m_StartTime = time; }
		public void Pause() { m_Playing = false; }
		public void Stop() { m_Playing = false; }
	}
}
