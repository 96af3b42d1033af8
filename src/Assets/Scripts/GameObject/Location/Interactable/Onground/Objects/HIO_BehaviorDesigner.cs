/*
 * At init, adds a behavior tree that runs the configured external behavior on this object. When
 * the tree starts, it copies parameters into the tree from a sibling BehaviorDesignerParams
 * component, if there is one. Without an assigned external behavior, no tree is added.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace rpg.gameobject
{
    public class HIO_BehaviorDesigner : HeroInteractionObject
    {
        [SerializeField]
        ExternalBehavior _Behavior = null;

        BehaviorTree m_behaviorTree;

        protected override void Init()
        {
            base.Init();

            if (!_Behavior)
                return;

            m_behaviorTree = gameObject.AddComponent<BehaviorTree>();
            // The start handler is registered before ExternalBehavior is assigned, so it is
            // already in place whenever the tree starts.
            m_behaviorTree.OnBehaviorStart += (Behavior behavior) =>
            {
                var paramsList = GetComponent<BehaviorDesignerParams>();
                if (paramsList)
                {
                    paramsList.SetParameters(m_behaviorTree);
                }
            };
            m_behaviorTree.ExternalBehavior = _Behavior;
        }
    }
}
