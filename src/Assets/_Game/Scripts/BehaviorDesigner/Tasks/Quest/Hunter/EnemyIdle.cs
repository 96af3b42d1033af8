/*
 * Holds the enemy idle. On start it clears any nav path, plays the idle animation and sets the
 * shared enemy state to Idle. Each update turns it toward a living scene target at a capped
 * angular speed. It always reports Running, and OnEnd sets the state back to None.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;
using pellavel.unity;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemyIdle : Action {

    [SharedRequired]
    [SerializeField]
    SharedSceneTarget _SceneTarget;

    [SerializeField]
    [BehaviorDesigner.Runtime.Tasks.Tooltip("degree per second")]
    SharedFloat _FaceToTargetRotationSpeed;

    [SharedRequired]
    [SerializeField]
    SharedEnemyState _State;

    Animator          m_animator;
    UnityEngine.AI.NavMeshAgent m_agent;
    int               m_idleStateHash;
    SceneTarget       m_target;
    float             m_rotationSpeed;

    bool              m_initialized;

    public override void OnAwake() {
      m_animator = GetComponent<Animator>();
      m_agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
      m_idleStateHash = Animator.StringToHash(StringEnum.GetStringValue(EnemyAnimationType.Idle));
    }

    public override void OnStart() {
      // The rotation speed is copied from the shared variable only on the first start, so later
      // changes to it have no effect.
      if(!m_initialized) {
        m_rotationSpeed = _FaceToTargetRotationSpeed.Value;
        m_initialized = true;
      }

      if(m_agent) {
        m_agent.ResetPath();
      }
      AnimatorState.SetState(m_animator, m_idleStateHash);
      _State.Value = EnemyState.Idle;
    }

    public override TaskStatus OnUpdate() {
      var t = _SceneTarget.Value;
      if(t != null && t.alive) {
        var dir = Helpers.GetDir3(transform.position, t.target.GetPosition());
        // RotateTowards takes radians, so the step is degrees per second times Deg2Rad times frame
        // time: 90 deg/s over 0.02 s turns about 0.031 rad.
        transform.forward = Vector3.RotateTowards(transform.forward, dir, m_rotationSpeed * Mathf.Deg2Rad * GameTime.gameDeltaTime, 0.0f);
      }
      return TaskStatus.Running;
    }

    public override void OnEnd() {
      _State.Value = EnemyState.None;
    }
  }
}
