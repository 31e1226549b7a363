// Stand-in for Unity audio (AudioSource, AudioClip, AudioListener, AudioMixer): plain, no sound; a played clip prints `name: ♪ clip`.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioListener : Behaviour
	{
		static AudioListener() { Host.ResetAll += () => pause = false; }
		/// <summary>
		/// Setting pause only stores the flag here, unlike Unity, where it pauses every source not
		/// marked ignoreListenerPause.
		/// </summary>
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private float m_Volume = 1f;
		[SerializeField] private bool m_Loop;
		[SerializeField] private bool m_IgnoreListenerPause;
		private bool _playing;
		private float _startedAt;

		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public bool ignoreListenerPause { get => m_IgnoreListenerPause; set => m_IgnoreListenerPause = value; }
		public bool isPlaying => _playing && (m_Loop || m_Clip == null || Time.unscaledTime - _startedAt < m_Clip.length);

		public void Play() { _playing = m_Clip != null; _startedAt = Time.unscaledTime; Print(m_Clip); }
		public void Stop() => _playing = false;
		public void PlayOneShot(AudioClip clip) => Print(clip);

		void Print(AudioClip played) { if (played != null) System.Console.WriteLine(name + ": \u266a " + played.name); }
	}

	public static partial class Host
	{
		// the host's
		public static AudioClip AudioClip(string name, float length) => new AudioClip { name = name, length = length };
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }
}
