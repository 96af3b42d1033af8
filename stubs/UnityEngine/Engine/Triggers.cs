// Stand-in for Unity's trigger messages: each frame, the overlaps of trigger colliders (with a Rigidbody on either side) found from
// the colliders' shapes send OnTriggerEnter, OnTriggerStay and OnTriggerExit to both objects. No simulation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Triggers
	{
		static Dictionary<(int, int), (Collider, Collider)> s_touching = new Dictionary<(int, int), (Collider, Collider)>();

		static bool Overlap(Collider x, Collider y)
		{
			Shape a = x.GetShape(), b = y.GetShape();
			if (!a.box) return b.Distance(a.a, a.b, out _) <= a.radius;
			if (!b.box) return a.Distance(b.a, b.b, out _) <= b.radius;
			// Two boxes are tested here by their axis-aligned bounds, so rotated boxes can count
			// as overlapping where Unity's physics, which tests the boxes as oriented, would not.
			return x.bounds.Intersects(y.bounds);
		}

		static void Send(Collider to, Collider other, string message)
		{
			if (!Object.Alive(to)) return;
			to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = to.attachedRigidbody;
			if (body && body.gameObject != to.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		internal static void Update()
		{
			Collider[] live = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
			var now = new Dictionary<(int, int), (Collider, Collider)>();
			for (int i = 0; i < live.Length; i++)
				for (int j = i + 1; j < live.Length; j++)
				{
					Collider x = live[i], y = live[j];
					if (!x.isTrigger && !y.isTrigger || x.attachedRigidbody == null && y.attachedRigidbody == null || x.attachedRigidbody == y.attachedRigidbody) continue;
					if (Overlap(x, y)) now[(x.GetInstanceID(), y.GetInstanceID())] = (x, y);
				}
			var before = s_touching;
			s_touching = now;
			foreach (var pair in now)
			{
				string message = before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
				Send(pair.Value.Item1, pair.Value.Item2, message);
				Send(pair.Value.Item2, pair.Value.Item1, message);
			}
			foreach (var pair in before)
				if (!now.ContainsKey(pair.Key) && Object.Alive(pair.Value.Item1) && Object.Alive(pair.Value.Item2))
				{
					Send(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit");
					Send(pair.Value.Item2, pair.Value.Item1, "OnTriggerExit");
				}
		}

		internal static void Clear() { s_touching.Clear(); }
	}
}
