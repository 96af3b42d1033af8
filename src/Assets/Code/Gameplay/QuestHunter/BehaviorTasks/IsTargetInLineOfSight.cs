/*
 * Behavior-tree condition that checks whether anything blocks the view from a point raised above
 * this enemy to its target. The plain check casts one sphere and passes only if the first thing
 * hit belongs to the target's game item. The deep check collects every hit and sorts them by
 * distance. It skips this enemy, and optionally enemies and HP objects, then lets the first
 * remaining hit decide. Both checks are static and can be called without a task instance.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.gameobject;
using rpg.location;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class IsTargetInLineOfSight: Conditional {
	[SharedRequired] [SerializeField] SharedSceneTarget _Target;
	[SerializeField] SharedFloat _SightHeight;
	[SerializeField] SharedBool _Deep;
	[SerializeField] SharedBool _IgnoreEnemies;
	[SerializeField] SharedBool _IgnoreHPs;

	Vector3 m_upShift;
	string m_selfLoid;
	bool m_initialized;

//-------------------------------------------------------------------------------

	public override TaskStatus OnUpdate() {
		SceneTargetWrapper wrapper = _Target.Value;
		if (wrapper == null)
			return TaskStatus.Failure;
		// A sight height of zero or less passes without any cast; here only a null wrapper fails,
		// and liveness is not checked.
		if (_SightHeight.Value <= 0)
			return TaskStatus.Success;

		// The height offset, and the own loid when deep mode is on, are cached on the first run,
		// so later changes to _SightHeight are not seen.
		if (!m_initialized) {
			m_upShift = new Vector3(0, _SightHeight.Value, 0);
			if (_Deep.Value) {
				m_selfLoid = GetComponent<Enemy_BD>().loid;
			}
			m_initialized = true;
		}

		if (_Deep.Value) {
			bool visible = IsInLineOfSightDeep(wrapper.target, transform.position + m_upShift, m_selfLoid, _IgnoreEnemies.Value, _IgnoreHPs.Value);
			return visible ? TaskStatus.Success : TaskStatus.Failure;
		}
		return IsInLineOfSight(wrapper.target, transform.position + m_upShift) ? TaskStatus.Success : TaskStatus.Failure;
	}

	public static bool IsInLineOfSight(SceneTarget target, Vector3 pos) {
		Vector3 dir = target.GetTargetPosition() - pos;
		// When the eye point is below height 1, the cast direction is kept level.
		if (pos.y < 1)
			dir.y = 0;
		float dist = dir.magnitude;
		dir *= 1 / dist;

		// The mask covers every layer except the decoration physics layers, and trigger colliders
		// are ignored by the cast.
		int mask = -1;
		mask &= ~Layers.decorationPhysicsMask;
		RaycastHit hit;
		if (!Physics.SphereCast(pos, 0.2f, dir, out hit, dist, mask, QueryTriggerInteraction.Ignore))
			return false;

		// A hit on anything without a GameItemObject, or on a different item, counts as blocked.
		GameItemObject gio = hit.collider.GetComponentInParent<GameItemObject>();
		return gio && gio.gameItem == target.lo.gameItem;
	}

	public static bool IsInLineOfSightDeep(SceneTarget target, Vector3 pos, string selfLoid, bool ignoreEnemies, bool ignoreHPs) {
		Vector3 dir = target.GetTargetPosition() - pos;
		if (pos.y < 1)
			dir.y = 0;
		float dist = dir.magnitude;
		dir *= 1 / dist;

		int mask = -1;
		mask &= ~Layers.decorationPhysicsMask;
		RaycastHit[] hits = Physics.SphereCastAll(pos, 0.2f, dir, dist, mask, QueryTriggerInteraction.Ignore);
		// Physics.SphereCastAll returns hits in no set order, so they are sorted nearest first
		// before the first one decides.
		System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		foreach (RaycastHit hit in hits) {
			GameItemObject gio = hit.collider.GetComponentInParent<GameItemObject>();
			// A collider with no GameItemObject above it blocks the view at once.
			if (!gio)
				return false;
			if (ignoreEnemies && gio.behavior.type == BehaviorType.Enemy)
				continue;
			if (ignoreHPs && gio.behavior.type == BehaviorType.HP)
				continue;
			if (gio.loid == selfLoid)
				continue;
			return gio.gameItem == target.lo.gameItem;
		}
		// No hits, or only skipped ones, count as a clear view, whereas the plain check returns
		// false when nothing is hit.
		return true;
	}

	public override void OnReset() {
		_Target = null;
		base.OnReset();
	}
}
}
