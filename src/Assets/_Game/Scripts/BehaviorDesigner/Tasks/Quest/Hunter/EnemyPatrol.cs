/*
 * Walks the enemy between listed points. It picks a point, runs there, idles for a random time
 * between the min and max, then picks again. It only ends by failing, when the list is empty or
 * selection returns -1. After each start, the first pick is seeded with the nearest point, and
 * that index goes with the mode to SelectFromGameObjectList.SelectIndex, which chooses the index
 * actually used.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime.Tasks;
using pellavel.math;
using BehaviorDesigner.Runtime;
using pellavel.unity;
using rpg.gameobject;
using pellavel.behaviordesigner.tasks.unity.helpers;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  [TaskDescription("Mode: 0 - next; 1 - previous; 2 - random; 3 - by index")]
  public class EnemyPatrol : Action {

    [SerializeField]    
    SharedInt                 _Mode;

    [SerializeField]
    SharedGameObjectList      _Points;

    [SerializeField]
    SharedFloat               _MinIdleTime;

    [SerializeField]
    SharedFloat               _MaxIdleTime;

    UnityEngine.AI.NavMeshAgent         m_agent;
    Animator                  m_animator;
    int                       m_currentIndex;
    float                     m_idleDuration;
    float                     m_stateTime;
    State                     m_state;

    public override void OnAwake() {
      m_agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
      m_animator = GetComponent<Animator>();
      base.OnAwake();
    }

    public override void OnStart () {
      // -1 marks that no point has been chosen yet, which triggers the nearest-point search.
      m_currentIndex = -1;
      m_state = State.SelectPoint;
    }

    public override TaskStatus  OnUpdate() {
      switch(m_state) {
        case State.SelectPoint:
          var points = _Points.Value;
          if(points == null || points.Count == 0)
            return TaskStatus.Failure;
          
          if(m_currentIndex == -1) {
            float bestDist = float.MaxValue;
            Vector3 currentPosition = transform.position;
            for(int i = 0; i < points.Count; i++) {
              // Squared distance is enough to compare distances and avoids square roots.
              var dist = (points[i].transform.position - currentPosition).sqrMagnitude;
              if(dist < bestDist) {
                bestDist = dist;
                m_currentIndex = i;
              }
            }
          }

          // The nearest index is passed in as the current index rather than used as the
          // destination.
          m_currentIndex = SelectFromGameObjectList.SelectIndex(m_currentIndex, (SelectFromGameObjectList.Mode)_Mode.Value, points);
          if(m_currentIndex == -1) {
            return TaskStatus.Failure;
          }
          
          var p = points[m_currentIndex];
          m_agent.SetDestination(p.transform.position);
          AnimatorState.SetState(m_animator, EnemyAnimationNames.RunHash);
          m_state = State.Move;
          break;
        case State.Move:
          // Arrival needs an existing path with less than 0.3 units left. ResetPath then stops the
          // agent before it idles.
          if(m_agent.hasPath && m_agent.remainingDistance < 0.3f) {
            m_agent.ResetPath();
            AnimatorState.SetState(m_animator, EnemyAnimationNames.IdleHash);
            m_idleDuration = pellavel.math.Random.Default.Next(_MinIdleTime.Value, _MaxIdleTime.Value);
            m_stateTime = 0.0f;
            m_state = State.Idle;
          }
          break;
        case State.Idle:
          // Idle time builds from game delta time until it reaches the random duration.
          m_stateTime += GameTime.gameDeltaTime;
          if(m_idleDuration <= m_stateTime) {
            m_state = State.SelectPoint;
          }
          break;
      }

      return TaskStatus.Running;
    }

    enum State {
      SelectPoint,

      Move,

      Idle
    }
  }
}
