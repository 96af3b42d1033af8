/*
 * Copies nav mesh area masks into shared variables every tick: this enemy's own mask into
 * _SelfMask and, while a scene target exists, the target's mask into _SceneTargetMask, so other
 * tasks can compare them. It never finishes and returns Running each tick.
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
using UnityEngine;
using rpg.gameitem;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class EnemyWatchForNavmeshMasks : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SharedRequired, SerializeField] private SharedInt _SelfMask;
        [SharedRequired, SerializeField] private SharedInt _SceneTargetMask;
        [SharedRequired, SerializeField] private SharedSceneTarget _SceneTarget;
        bool m_initialized;
        string m_loid;

        public override void OnStart()
        {
            if (!m_initialized)
            {
                var enemy_BD = GetComponent<Enemy_BD>();
                m_loid = enemy_BD.loid;
                m_initialized = true;
            }
        }

        public override TaskStatus OnUpdate()
        {
            _SelfMask.Value = GameObjectNavMeshAreaMask.GetMask(m_loid);
            var sceneTarget = _SceneTarget.Value;
            // With no target, the previous target mask is left as it was.
            if (sceneTarget != null && sceneTarget.target != null)
            {
                var targetMask = GameObjectNavMeshAreaMask.GetMask(sceneTarget.target.loid);
                _SceneTargetMask.Value = targetMask;
            }
            return TaskStatus.Running;
        }
    }
}
