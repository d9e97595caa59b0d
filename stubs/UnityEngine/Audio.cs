// Stand-in for Unity's AudioSource and AudioClip (the engine is absent): no sound; a source plays for its clip's length in real (unscaled) time; PlayClipAtPoint makes a one-shot source object.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }
		public AudioClip(float length) { this.length = length; }
	}

	public class AudioSource : Behaviour
	{
		bool m_playing, m_paused;
		float m_start, m_pausedAt, m_volume = 1f;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
		public bool isPlaying
		{
			get
			{
				if (m_playing && !m_paused && !loop && (clip == null || (Time.unscaledTime - m_start) * Math.Abs(pitch) >= clip.length))
					m_playing = false;
				return m_playing && !m_paused;
			}
		}
		public void Play()
		{
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			m_playing = clip != null;
			m_paused = false;
			m_start = Time.unscaledTime;
		}
		public void Stop() { m_playing = m_paused = false; }
		public void Pause() { if (isPlaying) { m_paused = true; m_pausedAt = Time.unscaledTime; } }
		public void UnPause() { if (m_paused) { m_paused = false; m_start += Time.unscaledTime - m_pausedAt; } }
		// as Unity: a "One shot audio" object plays the clip there and is removed when it ends
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip; source.volume = volume;
			source.Play();
			go.AddComponent<OneShotAudio>();
		}
	}

	internal class OneShotAudio : MonoBehaviour
	{
		void Update() { if (!GetComponent<AudioSource>().isPlaying) Destroy(gameObject); }
	}
}

namespace UnityEngine.Audio
{
	internal class AudioNamespace { }
}
