/*
 * Picks a flee point, sends the agent there with the run animation, and succeeds when it arrives
 * or once it has spent 0.2 seconds of game time outside lit nav areas. It fails only when no flee
 * path can be found. Whether the enemy is lit is read on each Flee update from a shared navmesh
 * mask.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemyFlee : Action {

    [SharedRequired]
    [SerializeField]
    SharedInt _CurrentNavMeshMask;

    NavMeshAgent m_agent;

    Animator m_animator;

    int m_runStateHash;

    Vector3 m_destinationPoint;

    /// <summary>
    /// Set true on each start, so out-of-light time can only build up after a Flee update sees the
    /// mask leave the light areas.
    /// </summary>
    bool    m_inLight;

    /// <summary>
    /// Game time gathered while unlit. It is reset only on the change from lit to unlit.
    /// </summary>
    float   m_outOfLightTime;

    State m_state;

    public override void OnAwake() {
      m_agent = GetComponent<NavMeshAgent>();
      m_animator = GetComponent<Animator>();
      m_runStateHash = Animator.StringToHash(pellavel.StringEnum.GetStringValue(EnemyAnimationType.Run));
      base.OnAwake();
    }

    public override void OnStart () {
      m_state = State.SeekFleePoint;
      m_inLight = true;
    }

    public override TaskStatus  OnUpdate() {
      if(!m_inLight) {
        m_outOfLightTime += pellavel.GameTime.gameDeltaTime;
        if(m_outOfLightTime >= 0.2f) {
          return TaskStatus.Success;
        }
      }

      switch(m_state) {
        case State.SeekFleePoint:
          if(!tasks.FindFleePoint.SeekFleePath(this.transform.position, ref m_destinationPoint)) {
            return TaskStatus.Failure;
          }
          m_agent.SetDestination(m_destinationPoint);
          AnimatorState.SetState(m_animator, m_runStateHash);
          m_state = State.Flee;
          break;
        case State.Flee:
          // Any shared bit counts as lit: a mask with one area bit inside allLightAreasMask gives
          // l = true.
          var l = (_CurrentNavMeshMask.Value & NavMeshAreas.allLightAreasMask) != 0;
          if(l != m_inLight) {
            if(!l) {
              m_outOfLightTime = 0.0f;
            }
            m_inLight = l;
          }

          // pathPending is checked first because remainingDistance means nothing until the path
          // has been computed.
          if(!m_agent.pathPending && m_agent.remainingDistance < 0.1f) {
            return TaskStatus.Success;
          }
          break;
      }
      return TaskStatus.Running;
    }

    enum State {
      SeekFleePoint,
      Flee
    }
  }
}
