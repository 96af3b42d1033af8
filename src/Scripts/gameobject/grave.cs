/*
 * On the master, when its death event arrives, spawns the game item _GameItemID at the grave with
 * chance _Probability: spawning happens only when the random value does not exceed it. In the
 * tutorial location it also needs the event receiver's local hero to be above level 2.
 */
using System;
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using pellavel.math;

namespace rpg.gameobject
{
public class Grave : HPObject
{
    [SerializeField]
    private string _GameItemID;
    [SerializeField]
    private float _Probability = 1;

    protected override void OnGameEvent(IEvent e)
    {
        base.OnGameEvent(e);

        if (e.eventType != QHEventType.S2S_Dead)
            return;
        if (!isMaster || string.IsNullOrEmpty(_GameItemID))
            return;
        if (App.game.currentLocationID == "level_tutorial_v2")
        {
            gameitem.Hero hero = App.game.GetLocalHero(e.receiver);
            if (!hero || hero.level <= 2)
                return;
        }
        if (pellavel.math.Random.Default.nextFloat > _Probability)
            return;
        var heal = GameItemManager.CreateGameItem(_GameItemID);
        if (!heal)
            return;
        App.game.AddToLocation(heal, new Transformation(transform));
    }
}

} // namespace rpg.gameobject
