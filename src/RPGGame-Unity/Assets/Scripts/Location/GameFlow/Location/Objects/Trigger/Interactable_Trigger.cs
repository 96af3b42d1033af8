/*
 * Tracks which objects are inside a trigger area, using enter and exit events addressed to this
 * object's loid, and keeps a saved map of the loids inside. Subclasses react through OnTrigger and
 * query membership with InTrigger. The behavior reports itself changed while anything is inside,
 * and it is not available for direct interaction.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace rpg.location
{
    public class Interactable_Trigger : Interactable
    {
        public override BehaviorType type { get { return BehaviorType.iTrigger; } }
        public override bool changed { get { return base.changed || triggerObjects.Count > 0; } }
        public override bool availableForInteraction { get { return false; } }

        //////////////////////////////////////////////////////////////////////////
        [DataMember]
        private Dictionary<string, bool>     triggerObjects = new Dictionary<string, bool>();

        //////////////////////////////////////////////////////////////////////////
        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            game.GameEvents.SubscribeForReceiver<Interactable_Trigger>(me.loid, this, (me, e)=>
                {
                switch(e.eventType)
                {
                case game.QHEventType.M2A_OnTriggerEnter:
                {
                    game.QHEvents.OnTriggerParam p = e.As<game.QHEvents.OnTriggerParam>();
                    // Events without a trigger payload are dropped before the map or OnTrigger is
                    // touched.
                    if (p == null)
                        return;
                    me.triggerObjects[p.loid] = true;
                    me.OnTrigger(p.loid, p.itemID, true);
                    break;
                }
                case game.QHEventType.M2A_OnTriggerExit:
                {
                    game.QHEvents.OnTriggerParam p = e.As<game.QHEvents.OnTriggerParam>();
                    if (p == null)
                        return;
                    // OnTrigger is called on exit even when the loid was not being tracked.
                    if (me.triggerObjects.ContainsKey(p.loid))
                        me.triggerObjects.Remove(p.loid);
                    me.OnTrigger(p.loid, p.itemID, false);
                    break;
                }
                }
            });
        }
        protected override void OnDeinit()
        {
            game.GameEvents.UnsubscribeReceiver(me.loid, this);
            base.OnDeinit();
        }

        //////////////////////////////////////////////////////////////////////////
        public bool InTrigger(string objectID)
        {
            if (string.IsNullOrEmpty(objectID))
                return false;
            bool ret;
            // A loid absent from the map leaves ret false.
            triggerObjects.TryGetValue(objectID, out ret);
            return ret;
        }
        public bool InTrigger(Regex reg)
        {
            if (reg == null)
                return false;

            // True if any tracked loid matches, so a pattern such as ^hero_ finds any loid
            // starting with hero_ that is inside.
            foreach(KeyValuePair<string, bool> kv in triggerObjects)
            {
                if (kv.Value && reg.IsMatch(kv.Key))
                    return true;
            }
            return false;
        }
        public void RemoveFromTrigger(string objectID)
        {
            // Removes an object without calling OnTrigger, so subclasses get no exit notification.
            if (string.IsNullOrEmpty(objectID) == false && triggerObjects.ContainsKey(objectID))
                triggerObjects.Remove(objectID);
        }

        /// <summary>
        /// Hook for subclasses, called after the map is updated on both enter and exit.
        /// </summary>
        protected virtual void OnTrigger(string loid, string itemID, bool inTrigger)
        {
        }
    }
}
