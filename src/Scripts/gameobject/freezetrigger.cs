/*
 * Freezes each living scene target that the assigned detector reports, by sending one freeze event
 * per target with the stored freezer loid and duration; m_freezed remembers targets, so one that
 * leaves and comes back is not frozen again. Nothing happens until Init hooks the detector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellavel;
using pellavel.unity;
using pellavel.math;
using rpg.game;

namespace rpg.gameobject
{
public class FreezeTrigger : MonoBehaviour
{
    [SerializeField]
    private TriggerDetector _TargetDetector;

    private List<SceneTarget> m_freezed = new List<SceneTarget>(8);

    private string m_freezerLOID;

    private float m_freezeDuration;

    public void Init(string loid, float duration)
    {
        m_freezerLOID = loid;
        m_freezeDuration = duration;

        if (_TargetDetector)
        {
            _TargetDetector.onEnterActions += OnTriggerEnter;
        }
    }

    void OnTriggerEnter(Collider c)
    {
        SceneTarget t = GameHelpers.GetSceneTarget(c);
        if (t == null || !t.alive || m_freezed.Contains(t))
            return;
        QHEvents.SendA2A_Freeze(m_freezerLOID, new QHEvents.FreezeParams() { target = t.loid, duration = m_freezeDuration } );
        m_freezed.Add(t);
    }
}

} // namespace rpg.gameobject
