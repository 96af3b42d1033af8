/*
 * Chases the scene target with the NavMeshAgent while playing the run animation. The target is
 * captured in OnStart, so a change to the shared value takes effect only when the task restarts.
 * Path recalculation is spread across frames by a load-balancing instance. Between its turns, the
 * agent keeps following the last path it was given.
 */
using BehaviorDesigner.Designer;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System;
using pellavel;
using rpg.location;
using rpg.gameobject;
using rpg.game;
using pellavel.unity;
using rpg.bd.tasks;
using UnityEngine;
using pellavel.math;
using UnityEngine.AI;

namespace rpg.bd
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class MoveToTarget : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SharedRequired, SerializeField] private SharedSceneTarget _SceneTarget;
        NavMeshAgent m_agent;
        Animator m_animator;
        int m_stateHash;
        SceneTarget m_target;
        NavMeshPath m_path;
        LoadBalancing.Instance m_loadBalancing;

        public override void OnAwake()
        {
            m_agent = GetComponent<NavMeshAgent>();
            m_animator = GetComponent<Animator>();
            m_stateHash = Animator.StringToHash(StringEnum.GetStringValue(EnemyAnimationType.Run));
            // Each task gets its own instance of the shared enemy destination balancer.
            m_loadBalancing = LoadBalancing.enemySetDestination.CreateInstance();
            base.OnAwake();
        }

        public override void OnStart()
        {
            var targetWrapper = _SceneTarget.Value;
            if (targetWrapper == null || targetWrapper.target == null)
            {
                m_target = null;
                return;
            }

            m_target = targetWrapper.target;
            AnimatorState.SetState(m_animator, m_stateHash);
            // Force a path on the first update instead of waiting for this instance's turn.
            m_loadBalancing.ForceRunThisFrame();
        }

        public override TaskStatus OnUpdate()
        {
            if(m_target == null)
            {
                return TaskStatus.Failure;
            }

            if (m_loadBalancing.needRunThisFrame)
            {
                if (m_path == null)
                    m_path = new NavMeshPath();

                var targetPos = m_target.GetPosition();
                // An unreachable target ends the task with Success, not Failure. The path object
                // is reused across recalculations.
                if (!m_agent.CalculatePath(targetPos, m_path))
                    return TaskStatus.Success;

                m_agent.SetPath(m_path);
                return TaskStatus.Running;
            }
            else
            {
                return TaskStatus.Running;
            }
        }
    }
}
