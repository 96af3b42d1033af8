// Stand-in for Unity's Animator (UnityEngine): keeps parameters and the current state of each layer; no controller, no motion.
// As the game's controllers do, a trigger leads to the state of its name. Clips are blank: a state played ends after one plain
// length and the layer goes on to the state that its clip names (if a prefab's animator was given one), else back to its
// default state (the first one it entered), which goes on. A clip's events are sent to the object's behaviours, as Unity sends
// animation events, in the frame that the playing state's time passes them.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9,
	}

	public class AnimatorControllerParameter
	{
		internal string name { get; set; }
		public int nameHash { get; internal set; }
		public AnimatorControllerParameterType type { get; set; }
	}

	public struct AnimatorStateInfo
	{
		int m_fullPath, m_shortName, m_tag;
		float m_normalizedTime;

		internal AnimatorStateInfo(int fullPathHash, int shortNameHash, int tagHash, float normalizedTime)
		{
			m_fullPath = fullPathHash;
			m_shortName = shortNameHash;
			m_tag = tagHash;
			m_normalizedTime = normalizedTime;
		}

		public int tagHash => m_tag;
		public float normalizedTime => m_normalizedTime;

		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == m_fullPath || h == m_shortName;
		}
	}

	public struct AnimatorTransitionInfo
	{
		public bool IsUserName(string name) => false;
	}

	public class Animator : Behaviour
	{
		class Param
		{
			public AnimatorControllerParameterType type;
			public float f;
			public int i;
			public bool b;
		}

		class State
		{
			public int shortName, fullPath, tag;
			public float normalizedTime, at, sent;
			public int endFrame;
		}

		class Clip
		{
			public readonly List<(float time, string function, object parameter)> events = new List<(float, string, object)>();
			public string next;
		}

		// the controller's clips by state: a type of the stand-in's own, which Instantiate copies by reference, so the copies of a
		// prefab share them as they share its controller
		class Clips : Dictionary<int, Clip> { }

		const float CLIP_LENGTH = 1;

		static readonly uint[] s_crcTable = BuildCrcTable();
		static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

		readonly Dictionary<int, Param> m_params = new Dictionary<int, Param>();
		readonly List<int> m_paramOrder = new List<int>();
		readonly Dictionary<int, State> m_states = new Dictionary<int, State>();
		readonly Dictionary<int, State> m_defaults = new Dictionary<int, State>();
		Clips m_clips;
		float m_speed = 1;

		public float speed
		{
			get { return m_speed; }
			set
			{
				foreach (var layer in new List<int>(m_states.Keys))
					Current(layer);
				m_speed = value;
			}
		}

		static uint[] BuildCrcTable()
		{
			var t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		// Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name)
		{
			if (name == null)
				name = "";
			uint c = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
				c = s_crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			int h = (int)(c ^ 0xFFFFFFFFu);
			lock (s_names)
				s_names[h] = name;
			return h;
		}

		static string NameOf(int hash)
		{
			lock (s_names)
				return s_names.TryGetValue(hash, out var n) ? n : null;
		}

		Param GetParam(int hash, AnimatorControllerParameterType type)
		{
			if (!m_params.TryGetValue(hash, out var p))
			{
				p = new Param { type = type };
				m_params[hash] = p;
				m_paramOrder.Add(hash);
			}
			return p;
		}

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				var res = new AnimatorControllerParameter[m_paramOrder.Count];
				for (int i = 0; i < res.Length; i++)
				{
					int h = m_paramOrder[i];
					res[i] = new AnimatorControllerParameter { name = NameOf(h) ?? "", nameHash = h, type = m_params[h].type };
				}
				return res;
			}
		}

		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		internal void SetBool(int id, bool value) => GetParam(id, AnimatorControllerParameterType.Bool).b = value;

		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id)
		{
			GetParam(id, AnimatorControllerParameterType.Trigger);
			Play(id);
		}
		public void ResetTrigger(int id) => GetParam(id, AnimatorControllerParameterType.Trigger).b = false;

		Clip GetClip(string state)
		{
			if (m_clips == null)
				m_clips = new Clips();
			int h = StringToHash(state);
			if (!m_clips.TryGetValue(h, out var c))
			{
				c = new Clip();
				m_clips[h] = c;
			}
			return c;
		}

		// The editor's part, for a prefab built in code: an event of a state's clip (a function of the object's behaviours, its
		// parameter or null, the time in the clip), and the state that the controller goes on to when the clip ends.
		public void AddClipEvent(string state, string function, object parameter, float time) => GetClip(state).events.Add((time, function, parameter));
		public void SetNextState(string state, string next) => GetClip(state).next = next;

		State GetState(int layer)
		{
			if (layer < 0)
				layer = 0;
			if (!m_states.TryGetValue(layer, out var s))
			{
				s = new State();
				m_states[layer] = s;
			}
			return s;
		}

		// A state named "Base Layer.X" or "X" by name or by hash. Without a controller, a state's tag is taken to be its
		// short name (the game's controllers tag each state with its own name).
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

		internal void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			var s = GetState(layer);
			string name = NameOf(stateNameHash);
			if (name != null)
			{
				int dot = name.LastIndexOf('.');
				string shortName = dot >= 0 ? name.Substring(dot + 1) : name;
				s.shortName = StringToHash(shortName);
				s.fullPath = dot >= 0 ? stateNameHash : StringToHash(LayerName(layer) + "." + shortName);
			}
			else
			{
				s.shortName = stateNameHash;
				s.fullPath = stateNameHash;
			}
			s.tag = s.shortName;
			s.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime;
			s.sent = s.normalizedTime;
			s.at = Time.time;
			s.endFrame = 0;
			if (!m_defaults.ContainsKey(Mathf.Max(layer, 0)))
				m_defaults[Mathf.Max(layer, 0)] = new State { shortName = s.shortName, fullPath = s.fullPath, tag = s.tag };
		}

		// the layer's state at this time: a played state that ran out its length a frame before is in the state that its clip
		// names, else back in the default one
		State Current(int layer)
		{
			var s = GetState(layer);
			s.normalizedTime += (Time.time - s.at) * m_speed / CLIP_LENGTH;
			s.at = Time.time;
			Clip c = null;
			State d = null;
			m_clips?.TryGetValue(s.shortName, out c);
			if (s.normalizedTime < 1 || c?.next == null && (!m_defaults.TryGetValue(Mathf.Max(layer, 0), out d) || d.shortName == s.shortName))
				return s;
			if (s.endFrame == 0)
				s.endFrame = Time.frameCount;
			else if (Time.frameCount > s.endFrame && c?.next != null)
				Play(c.next, layer, 0);
			else if (Time.frameCount > s.endFrame)
			{
				s.shortName = d.shortName;
				s.fullPath = d.fullPath;
				s.tag = d.tag;
				s.normalizedTime = 0;
				s.sent = 0;
				s.endFrame = 0;
			}
			return s;
		}

		// each frame, after the behaviours' Update: the events of each playing clip that its time has passed
		internal static void Evaluate()
		{
			foreach (Animator a in FindObjectsOfType<Animator>())
			{
				if (a.m_clips == null)
					continue;
				foreach (int layer in new List<int>(a.m_states.Keys))
				{
					var s = a.Current(layer);
					if (!a.m_clips.TryGetValue(s.shortName, out var c))
						continue;
					var due = c.events.FindAll(e => e.time / CLIP_LENGTH >= s.sent && e.time / CLIP_LENGTH < s.normalizedTime);
					s.sent = s.normalizedTime;
					foreach (var e in due)
						a.gameObject.SendMessage(e.function, e.parameter);
				}
			}
		}

		static string LayerName(int layer) => layer <= 0 ? "Base Layer" : "Layer " + layer;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var s = Current(layerIndex);
			return new AnimatorStateInfo(s.fullPath, s.shortName, s.tag, s.normalizedTime);
		}

		public bool IsInTransition(int layerIndex) => false;
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

		public void Rebind()
		{
			foreach (var p in m_params.Values)
			{
				p.f = 0;
				p.i = 0;
				p.b = false;
			}
			m_states.Clear();
			m_defaults.Clear();
		}
	}
}
