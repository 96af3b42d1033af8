/*
 * Behavior-tree action that plays a chosen enemy sound. Only when playback actually starts does it
 * send an event with the enemy's loid and the sound type. It reports success in every case,
 * including a missing sound component or a missing sound.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.gameobject;
using rpg.game;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class PlayEnemySound: BehaviorDesigner.Runtime.Tasks.Action {
	[SerializeField] SharedEnemySound _SoundType;

	Enemy_BD m_enemy;
	EnemySounds m_sounds;

//-------------------------------------------------------------------------------

	public override void OnAwake() {
		m_sounds = GetComponent<EnemySounds>();
		m_enemy = GetComponent<Enemy_BD>();
	}

	public override TaskStatus OnUpdate() {
		if (!m_sounds)
			return TaskStatus.Success;
		if (!m_sounds.GetSound(_SoundType.Value))
			return TaskStatus.Success;
		// Play reporting true is what gates the event.
		if (m_sounds.Play(_SoundType.Value)) {
			QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, _SoundType.Value, false);
		}
		return TaskStatus.Success;
	}

	public override void OnReset() {
		_SoundType = (SharedEnemySound)EnemySounds.SoundType.None;
		m_sounds = null;
	}
}
}
