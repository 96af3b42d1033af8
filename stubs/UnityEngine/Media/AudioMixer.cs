// Stand-in for Unity's audio mixer (UnityEngine.Audio): exposed parameters keep their values, groups found by path; no sound.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		internal AudioMixer audioMixer { get; set; }
		internal string path;
	}

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

		public AudioMixer() { }

		public bool SetFloat(string name, float value)
		{
			m_values[name] = value;
			return true;
		}

		// An exposed parameter nobody has set is unknown: false and 0, as for a name the mixer doesn't expose.
		public bool GetFloat(string name, out float value) => m_values.TryGetValue(name, out value);

		// The mixer's groups are the editor's; a group is made the first time its path is asked for.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			var res = m_groups.FindAll(g => g.path.Contains(subPath));
			if (res.Count == 0)
			{
				int slash = subPath.LastIndexOf('/');
				var g = new AudioMixerGroup { audioMixer = this, path = subPath };
				g.name = slash >= 0 ? subPath.Substring(slash + 1) : subPath;
				m_groups.Add(g);
				res.Add(g);
			}
			return res.ToArray();
		}
	}
}
