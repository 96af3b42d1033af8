/*
 * A carried item that explodes at most once per instance. A local M2M_Explode event calls
 * GameHelpers.Explode with the item's value, value2 and position, broadcasts M2A_Exploded, and
 * runs the configured actions. An incoming M2A_Exploded runs those actions only if this instance
 * has not already exploded itself.
 */
using rpg.game;
using rpg.gameitem;
using UnityEngine;
using UnityEngine.Events;

namespace rpg.gameobject
{
    public class HIO_Bomb : HIO_CarriedItem
    {
        [SerializeField]
        UnityEvent _ExplosionActions = null;

        bool m_exploded;

        protected override void OnGameEvent(IEvent e)
        {
            switch (e.eventType)
            {
                case QHEventType.M2A_Exploded:
                    {
                        if (!m_exploded)
                            _ExplosionActions.Invoke();
                        break;
                    }
                case QHEventType.M2M_Explode:
                    {
                        OnExplode(e.asString);
                        break;
                    }
            }

            // Base event handling still runs after either case.
            base.OnGameEvent(e);
        }
        protected override void OnNewState(State newState)
        {
            switch (newState)
            {
                // The NavMesh obstacle is on only while the bomb lies at rest, so navmesh agents
                // avoid it only then.
                case State.Laying:
                    {
                        obstacle.enabled = true;
                        break;
                    }
                case State.Dropped:
                    {
                        obstacle.enabled = false;
                        break;
                    }
                default:
                    {
                        obstacle.enabled = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// dropperID is the event's string payload, forwarded unchanged to the explosion.
        /// </summary>
        void OnExplode(string dropperID)
        {
            if (m_exploded)
                return;

            // The flag is set before any side effects, so a repeated explode event, or a later
            // M2A_Exploded, adds nothing more.
            m_exploded = true;

            UpdatePosition(false);

            var item = gameItem.asInteractable;

            GameHelpers.Explode(item.value, item.value2, transform.position, dropperID);
            QHEvents.SendM2A_Exploded(loid);
            _ExplosionActions.Invoke();
        }
    }
}
