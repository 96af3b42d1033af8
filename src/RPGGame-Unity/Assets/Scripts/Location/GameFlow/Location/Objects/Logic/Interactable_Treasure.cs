/*
 * Treats a trigger area as a dig site. On a dig event, if the event's receiver is inside the
 * trigger and the site is not yet dug, it marks itself interacted and announces the interaction.
 * When a drop is configured, it also requests that drop at the position carried by the event. It
 * subscribes to dig events in OnInit and unsubscribes in OnDeinit before the base trigger cleanup.
 */
namespace rpg.location
{
    public class Interactable_Treasure : Interactable_Trigger
    {
        public override BehaviorType type { get { return BehaviorType.iTreasure; } }
        public bool digged { get { return interacted; } }

        //////////////////////////////////////////////////////////////////////////
        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            game.GameEvents.SubscribeForEvent<Interactable_Treasure>(game.QHEventType.A2A_Dig, this, (me, e)=>
                {
                    me.OnEvent(e);
                });
        }
        protected override void OnDeinit()
        {
            game.GameEvents.UnsubscribeEvent(game.QHEventType.A2A_Dig, this);

            base.OnDeinit();
        }

        //////////////////////////////////////////////////////////////////////////
        private void OnEvent(game.IEvent e)
        {
            switch(e.eventType)
            {
            case game.QHEventType.A2A_Dig:
                // digged mirrors interacted, so a second dig at the same site does nothing.
                if (digged == false && InTrigger(e.receiver))
                {
                    interacted = true;
                    game.QHEvents.SendM2A_Interacted(me.loid, e.receiver);
                    if (string.IsNullOrEmpty(drop) == false)
                    {
                        game.QHEvents.SendM2M_Drop(me.loid, new game.QHEvents.DropParams()
                            {
                                dropID = drop,
                                position = e.As<game.Position>()
                            });
                    }
                }
                break;
            }

        }
    }
}
