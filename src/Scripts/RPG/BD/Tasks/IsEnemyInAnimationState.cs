/*
 * Succeeds while the Animator on the operated object reports a state hash equal to the hash of the
 * state chosen in _State. OnAwake converts the enum to its string value and hashes it once. The
 * Animator is re-fetched whenever the operated object changes.
 */
using UnityEngine;
using System;
using Random = System.Random;
using NLog;
using rpg.game;
using pellavel;
using pellavel.unity;
using pellavel.math;
using pellavel.behaviordesigner.tasks.unity;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    [BehaviorDesigner.Runtime.Tasks.TaskDescription("Returns success if the specified name matches the name of the active state or transition.")]
    public class IsEnemyInAnimationState : Conditional_OperatedObject
    {
        [BehaviorDesigner.Runtime.Tasks.Tooltip("The state name to compare"), SerializeField]
        SharedEnemyAnimation _State;

        int     m_state;

        Animator m_animator;

        public override void OnAwake()
        {
            onOperatedObjectUpdated += () => m_animator = operatedObject.GetComponent<Animator>();
            // The hash is computed only at awake, so changing _State afterwards does not change
            // which state is matched.
            m_state = Animator.StringToHash(StringEnum.GetStringValue(_State.Value));

            base.OnAwake();
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            // A missing Animator logs a warning on every update for as long as it stays missing.
            if(m_animator == null)
            {
                LOG.Warning("Animator is null");
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
            }

            if(AnimatorState.GetStateHash(m_animator) == m_state)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }

        public override void OnReset()
        {
            _State = null;
            base.OnReset();
        }
    }
}
