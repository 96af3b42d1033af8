// Stand-in for Unity's legacy Animation and AnimationClip (UnityEngine): keeps the clips and which one plays for its length; no motion.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }

		public AnimationClip() { }
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
		AnimationClip m_playing;
		float m_start;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		public void AddClip(AnimationClip clip, string newName)
		{
			m_clips[newName] = clip;
		}

		internal bool Play(string animation)
		{
			if (!m_clips.TryGetValue(animation, out var c) || !c)
				return false;
			m_playing = c;
			m_start = Time.time;
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

		public void Sample() { }
	}
}
