/*
 * Keeps a list of the game item objects whose colliders are inside this trigger, finding each one
 * from the entering collider up through its parents. Every enter and exit event is then passed on
 * to the base trigger actions.
 */
using System.Collections.Generic;
using pellavel.unity;
using UnityEngine;

namespace rpg.gameobject
{
    // the game item objects that stand in the trigger
    public class TriggerGameObjectDetector : TriggerActions
    {
        public List<GameItemObject> triggedGameObjects => m_gameObjects;

        private List<GameItemObject> m_gameObjects = new List<GameItemObject>();

        protected override void OnTriggerEnter(Collider c)
        {
            var g = c.GetComponentInParent<GameItemObject>();
            // An object with several colliders is listed only once, and the first of its colliders
            // to leave removes it from the list.
            if (g && !m_gameObjects.Contains(g))
                m_gameObjects.Add(g);

            base.OnTriggerEnter(c);
        }

        protected override void OnTriggerExit(Collider c)
        {
            var g = c.GetComponentInParent<GameItemObject>();
            if (g)
                m_gameObjects.Remove(g);

            base.OnTriggerExit(c);
        }
    }
}
