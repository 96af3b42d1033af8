/*
 * Runs a boss's summoning cast as a conditional. It returns Running while casting, Success when
 * the cast ends, and Failure when it cannot summon. In the waiting phase it checks enemy state,
 * cooldowns, line of sight to the current target and the number of living summons, then starts the
 * cast animation. Spawning waits for the "onSummon" animation event, which OnAnimationEvent turns
 * into the m_summon flag for the next OnUpdate. Summoned enemies are kept in a list and counted by
 * their alive flag to enforce the cap.
 */
using BehaviorDesigner.Designer;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System;
using System.Collections.Generic;
using pellavel;
using rpg.location;
using rpg.gameobject;
using rpg.game;
using pellavel.unity;
using rpg.bd.tasks;
using UnityEngine;
using rpg.gameitem;
using System.Linq;
using pellavel.math;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class EnemyUndertakerBossSummon : Conditional
    {
        [SerializeField] SharedGameObjectList _SummonPoints;
        [SerializeField] SharedInt _SummonAmount;
        [SerializeField] SharedString _SummonEnemyID;
        [SerializeField] SharedFloat _SummonIntervalMin;
        [SerializeField] SharedFloat _SummonIntervalMax;
        [SerializeField] SharedInt _SummonMaxAlive;
        [SerializeField] SharedString _SummonEffect;
        [SharedRequired, SerializeField] SharedEnemyState _State;
        [SharedRequired, SerializeField] SharedSceneTarget _SceneTarget;
        [SerializeField] SharedFloat _SightHeight;
        /// <summary>
        /// Internal phase. None while waiting to be allowed to cast; OnSummon from the start of the
        /// cast until the animator leaves the cast state.
        /// </summary>
        private enum State
        {
            None,
            OnSummon
        }

        rpg.location.Enemy m_enemy;
        Enemy_BD m_enemyObject;
        double m_lastSummonedTime;
        bool m_summon;
        Vector3 m_lineOfShighUpShift;
        State m_state;
        private bool m_registered;
        Animator m_animator;
        EnemySounds m_sounds;

        public override void OnAwake()
        {
            m_enemyObject = GetComponent<Enemy_BD>();
            m_sounds = GetComponent<EnemySounds>();
            m_animator = GetComponent<Animator>();
            m_enemy = m_enemyObject.locationObject.behavior.asEnemy;
            // Starting the clock at awake makes the first summon wait for the interval too.
            m_lastSummonedTime = GameTime.gameTime;
        }

        public override void OnStart()
        {
            if (!m_registered)
            {
                m_registered = true;
                Owner.RegisterEvent<string>("onAnimationEvent", OnAnimationEvent);
                // Eye height for the line-of-sight test is captured here, from the shared value at
                // the time of registration.
                m_lineOfShighUpShift = new Vector3(0, _SightHeight.Value, 0);
            }
        }

        public override void OnBehaviorComplete()
        {
            if (m_registered)
            {
                m_registered = false;
                Owner.UnregisterEvent<string>("onAnimationEvent", OnAnimationEvent);
            }
            base.OnBehaviorComplete();
        }

        public override TaskStatus OnUpdate()
        {
            if (!m_enemy.alive)
                return TaskStatus.Failure;

            switch (m_state)
            {
                case State.None:
                    // Summoning only starts from the None or Idle enemy states.
                    if (_State.Value != EnemyState.None && _State.Value != EnemyState.Idle)
                        return TaskStatus.Failure;
                    var time = GameTime.gameTime;
                    if (time - m_lastSummonedTime < _SummonIntervalMin.Value)
                        return TaskStatus.Failure;
                    // The cooldown depends on visibility. A hidden living target allows a summon
                    // after the minimum interval; otherwise the maximum interval must pass.
                    // Example with min 5 and max 15: a hidden target triggers a cast at 5 seconds,
                    // a visible one at 15. With no living target, the maximum applies.
                    bool targetHidden = false;
                    var targetWrapper = _SceneTarget.Value;
                    if (targetWrapper != null)
                    {
                        var target = targetWrapper.target;
                        if (target && target.alive)
                            targetHidden = !IsTargetInLineOfSight.IsInLineOfSight(target, transform.position + m_lineOfShighUpShift);
                    }

                    if (!targetHidden)
                    {
                        if (time - m_lastSummonedTime < _SummonIntervalMax.Value)
                            return TaskStatus.Failure;
                    }

                    if (m_summonedEnemies.Count(e => e.alive) >= _SummonMaxAlive.Value)
                        return TaskStatus.Failure;

                    // The cooldown restarts when the cast begins, not when the enemies appear.
                    m_lastSummonedTime = time;
                    AnimatorState.SetState(m_animator, EnemyAnimationNames.CastHash);
                    m_summon = false;
                    m_state = State.OnSummon;
                    break;
                case State.OnSummon:
                    if(m_summon)
                    {
                        m_summon = false;
                        var summonPoints = new List<GameObject>(pellavel.utils.Array.GetNonNull(_SummonPoints.Value.ToArray()));
                        // Spawns fill up to the cap: amount 3, cap 4 and 2 alive give 2. Each
                        // spawn takes a random point and removes it, so no point is used twice and
                        // the loop stops when points run out.
                        var amount = Mathf.Min(_SummonAmount.Value, _SummonMaxAlive.Value - m_summonedEnemies.Count(e => e.alive));
                        for (int i = 0; i < amount; i++)
                        {
                            if (summonPoints.Count == 0)
                                break;

                            var summonPointIndex = pellavel.math.Random.Default.Next(summonPoints.Count);
                            var summonPoint = summonPoints[summonPointIndex];
                            summonPoints.RemoveAt(summonPointIndex);
                            var enemyItem = GameItemManager.CreateGameItem<rpg.gameitem.Enemy>(_SummonEnemyID.Value);
                            // Stop spawning entirely if no item can be created for this ID.
                            if (!enemyItem)
                                break;
                            var lo = App.game.GetCurrentLocation().AddRuntimeObject(enemyItem, new Transformation(summonPoint.transform));
                            if(lo != null)
                            {
                                var enemy = lo.behavior.asEnemy;
                                // Summons join the boss's group before the GameItemAdded event is
                                // broadcast.
                                enemy.enemyGroupID = m_enemyObject.enemyGroupID;
                                QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams
                                {
                                    loid = lo.loid,
                                    itemID = enemyItem.itemID,
                                    position = lo.transform.position
                                });
                                m_summonedEnemies.Add(enemy);
                                if (!string.IsNullOrEmpty(_SummonEffect.Value))
                                {
                                    NetObject.Create<NetObject>(_SummonEffect.Value, lo.transform.position.asVector, Quaternion.identity);
                                }
                            }
                        }

                    }
                    // The task stays in OnSummon, whether or not the event fired, until the
                    // animator leaves the cast state.
                    if (AnimatorState.GetStateHash(m_animator) != EnemyAnimationNames.CastHash)
                    {
                        m_state = State.None;
                        return TaskStatus.Success;
                    }
                    break;
            }

            return TaskStatus.Running;
        }

        /// <summary>
        /// Holds every enemy this task has summoned, living or dead. Only living ones count toward
        /// _SummonMaxAlive.
        /// </summary>
        List<rpg.location.Enemy> m_summonedEnemies = new List<rpg.location.Enemy>();

        /// <summary>
        /// "onSummon" is honored only during a cast. "onCastSound" plays the cast sound and
        /// broadcasts it only when it actually played.
        /// </summary>
        private void OnAnimationEvent(string eventName)
        {
            switch (eventName)
            {
                case "onSummon":
                    if(m_state == State.OnSummon)
                        m_summon = true;
                    break;
                case "onCastSound":
                    if (m_sounds.Play(EnemySounds.SoundType.Cast))
                        QHEvents.SendM2O_EnemyPlaySound(m_enemyObject.loid, EnemySounds.SoundType.Cast);
                    break;
            }
        }
    }
}
