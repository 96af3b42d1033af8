/*
 * On the master, when the death event arrives, spawns _SpawnGameItemID at this object with chance
 * _Probability unless _DoNotSpawn is set. UI_ForceSpawn sends a custom event to this object's own
 * loid; receiving it clears _DoNotSpawn, so a later death can spawn.
 */
using System;
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using pellavel.math;

namespace rpg.gameobject
{
public class HPSpawnOnDead : HPObject
{
    [SerializeField]
    private string _SpawnGameItemID;
    [SerializeField]
    private float _Probability = 1;
    [SerializeField]
    private bool _DoNotSpawn;

    private const string FORCE_SPAWN_EVENT = "notSpawn";

    public void UI_ForceSpawn()
    {
        QHEvents.SendA2A_CustomEvent(loid, new QHEvents.CustomEventParams() { eventName = FORCE_SPAWN_EVENT });
    }

    protected override void OnGameEvent(IEvent e)
    {
        base.OnGameEvent(e);

        if (e.eventType == QHEventType.A2A_CustomEvent)
        {
            var cep = e.As<QHEvents.CustomEventParams>();
            if (cep != null && cep.eventName == FORCE_SPAWN_EVENT)
                _DoNotSpawn = false;
            // Custom events never go on to the spawn check.
            return;
        }

        if (!isMaster || _DoNotSpawn || e.eventType != QHEventType.S2S_Dead || string.IsNullOrEmpty(_SpawnGameItemID))
            return;
        if (pellavel.math.Random.Default.nextFloat > _Probability)
            return;
        var heal = GameItemManager.CreateGameItem(_SpawnGameItemID);
        if (!heal)
            return;
        App.game.AddToLocation(heal, new Transformation(transform));
    }
}

} // namespace rpg.gameobject
