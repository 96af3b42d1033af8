/*
 * Runs a Behavior Designer tree on this object and switches it on and off as the object's active
 * state, the component's enabled flag and, optionally, renderer visibility change.
 * CreateBehaviorTree must run before SetBehavior, which assigns the external behavior and starts
 * it. Every state change goes through UpdateBehaviorExecution, which compares the wanted state
 * with the cached m_behaviorEnabled and toggles the tree only when they differ.
 */
using BehaviorDesigner.Runtime;
using System;
using UnityEngine;
using pellavel.unity;

namespace rpg.gameobject
{
    public class AutoBehaviorTree : MonoBehaviour
    {
        [SerializeField] private ExternalBehavior _Behavior;
        [SerializeField] private bool _RunOnAwake;
        [SerializeField] private VisibleActions _EnableByRenderer;
        private BehaviorTree m_behaviorTree;
        private bool m_behaviorEnabled;
        private bool m_visible;

        public event Func<bool> isExecutionEnabled;

        public BehaviorTree behaviorTree => m_behaviorTree;
        public bool behaviorEnabled => m_behaviorEnabled;

        private void Awake()
        {
            if (!_Behavior)
                return;

            // With no visibility source, or in coop mode, the object counts as always visible, so
            // only the active and enabled state gate execution.
            if (!_EnableByRenderer || App.isCoop)
            {
                m_visible = true;
            }
            else
            {
                _EnableByRenderer.onVisibleChanged += (visible) =>
                {
                    m_visible = visible;
                    UpdateBehaviorExecution();
                };
            }

            if (_RunOnAwake)
            {
                CreateBehaviorTree();
                SetBehavior();
            }
        }

        public void CreateBehaviorTree()
        {
            if (m_behaviorTree)
                return;

            m_behaviorTree = gameObject.AddComponent<BehaviorTree>();
            // The tree stays idle until SetBehavior enables it, and pauses rather than resets
            // while the component is disabled.
            m_behaviorTree.StartWhenEnabled = false;
            m_behaviorTree.PauseWhenDisabled = true;
            m_behaviorTree.RestartWhenComplete = false;
            // Each start of the behavior reapplies parameters from a BehaviorDesignerParams
            // component on the same object, if one exists.
            m_behaviorTree.OnBehaviorStart += (behavior) =>
            {
                BehaviorDesignerParams p = GetComponent<BehaviorDesignerParams>();
                if (p)
                {
                    p.SetParameters(m_behaviorTree);
                }
            };
        }

        public void SetBehavior()
        {
            m_behaviorTree.ExternalBehavior = _Behavior;
            m_behaviorTree.EnableBehavior();
            // Ticks the tree once right away instead of waiting for the manager's next update; the
            // call after it may then disable the tree if the object is hidden or inactive.
            BehaviorManager.instance.Tick(m_behaviorTree);
            m_behaviorEnabled = true;
            UpdateBehaviorExecution();
        }

        public void SendEvent(string eventName)
        {
            if (m_behaviorTree)
            {
                m_behaviorTree.SendEvent(eventName);
            }
        }

        public void UpdateBehaviorExecution()
        {
            // A subscriber to isExecutionEnabled replaces the default test entirely; with several
            // subscribers, the multicast call returns only the last one's result.
            bool isEnabled = isExecutionEnabled != null ? isExecutionEnabled() : gameObject.activeInHierarchy && enabled && m_visible;
            if (m_behaviorEnabled == isEnabled || !m_behaviorTree)
                return;

            if (isEnabled)
            {
                m_behaviorTree.EnableBehavior();
            }
            else
            {
                m_behaviorTree.DisableBehavior(true);
            }
            m_behaviorEnabled = isEnabled;
        }

        private void OnEnable()
        {
            UpdateBehaviorExecution();
        }

        private void OnDisable()
        {
            UpdateBehaviorExecution();
        }
    }
}
