// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Audio: clips are silent placeholders with a length; AudioSource keeps the playing state on the
// simulated clock and records every sound started in AudioSource.playLog.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		float m_Length;

		// The stand-in's constructor for silent placeholder clips.
		public AudioClip(string name, float length)
		{
			this.name = name;
			m_Length = length;
		}

		public float length { get { return m_Length; } }
	}

	public class AudioSource : Behaviour
	{
		// Stand-in extra: the name of the clip of every Play, PlayDelayed and PlayOneShot, in order.
		public static readonly List<string> playLog = new List<string>();

		AudioClip m_Clip;
		bool m_Loop;
		float m_Volume = 1f;
		[NonSerialized] float startTime;
		[NonSerialized] bool playing;
		[NonSerialized] double playStart;
		[NonSerialized] float playOffset;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = value; }
		}

		// Where the next Play starts in the clip; while playing, the current position.
		public float time
		{
			get { return playing ? playOffset + (float)Math.Max(0.0, Engine.Now - playStart) : startTime; }
			set { startTime = value; }
		}

		// True from Play/PlayDelayed until the rest of the clip has played, unless it loops.
		public bool isPlaying
		{
			get
			{
				if (!playing || m_Clip == null)
					return false;
				return m_Loop || Engine.Now < playStart + (m_Clip.length - playOffset);
			}
		}

		public void Play() { PlayAfter(0f); }

		public void PlayDelayed(float delay) { PlayAfter(delay); }

		void PlayAfter(float delay)
		{
			if (m_Clip == null)
				return;
			playLog.Add(m_Clip.name);
			playing = true;
			playStart = Engine.Now + delay;
			playOffset = startTime;
			startTime = 0f;
		}

		public void Stop()
		{
			playing = false;
		}

		// Does not change isPlaying.
		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null)
				playLog.Add(clip.name);
		}
	}
}
