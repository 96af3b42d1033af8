/*
 * Sends analytics events through StatSystem, prefixing each name with "QH_". Init runs once,
 * guarded by a flag, and first starts StatSystem and then sends a "segment" event with fixed
 * platform and build properties. InitEvents hooks quest-variable changes from GameEvents so they
 * are forwarded as "quest_variable" events. The other public methods build a property collection
 * from their arguments or game state and send one event each.
 */
using UnityEngine;
using pellavel.stat;
using rpg.game;
using rpg.gameitem;

namespace rpg
{
    public static class STAT
    {
        static bool m_initialized;

        public static void Init()
        {
            // A repeated call returns here, so StatSystem.Init and the segment event happen once
            // per run.
            if (m_initialized) {
                return;
            }


            // StatSystem is initialised before the first SendEvent below.
            StatSystem.Init();
            var props = new EventPropertyCollection();
            props.AddProperty("runtimePlatform", Application.platform.ToString() );
            props.AddProperty("platform", pellavel.unity.Platform.name);
            props.AddProperty("version", Application.version);
            props.AddProperty("editor", false);
            props.AddProperty("live", true );
            props.AddProperty("steam", true );
            props.AddProperty("demo", false);
            SendEvent("segment", props);

            m_initialized = true;
        }

        public static void InitEvents()
        {
            // m_eventSubscriber is the subscriber object passed to GameEvents, and the lambda
            // ignores it and handles only the event.
            GameEvents.SubscribeForEvent( QHEventType.M2M_SetQuestVariable, m_eventSubscriber, (me, e) => OnQuestVariableSet(e) );
        }

        static void SendEvent( string eventName, EventPropertyCollection collection )
        {
            // Every event name passes through here, so "segment" is sent as "QH_segment".
            StatSystem.SendEvent("QH_" + eventName, collection );
        }

        public static void HeroUsePoint_Health( int heroLevel )
        {
            HeroUsePoint( "health", heroLevel );
        }

        public static void HeroUsePoint_Damage( int heroLevel )
        {
            HeroUsePoint( "damage", heroLevel );
        }

        public static void HeroUsePoint_Armor( int heroLevel )
        {
            HeroUsePoint( "armor", heroLevel );
        }

        public static void HeroUsePoint_Block( int heroLevel )
        {
            HeroUsePoint( "block", heroLevel );
        }

        static void HeroUsePoint( string parameterName, int heroLevel )
        {
        }

        public static void OnHeroSkillUpgraded( Hero.SkillType skillType, Hero hero )
        {
        }

        public static void OnLocationEntered()
        {
            // Reads App.game.firstHero with no null check, so a game and a first hero must exist
            // when a location is entered.
            var game = App.game;
            var hero = game.firstHero;
            var props = new EventPropertyCollection();
            props.AddProperty( "location", game.currentLocationID );
            props.AddProperty( "heroLevel", hero.level );
            props.AddProperty( "gameMode", game.gameMode.ToString() );
            SendEvent("location_enter", props );
        }

        public static void OnCreatedCoopGame()
        {
            // Sent with a null collection: this event carries no properties.
            SendEvent("create_coop", null );
        }

        public static void OnCouchGameStarted(int playerCount)
        {
            var props = new EventPropertyCollection();
            props.AddProperty("players", playerCount );
            SendEvent("start_couch", props );
        }

        public static void OnJoinedCoopGame(int playerCount)
        {
            var props = new EventPropertyCollection();
            props.AddProperty("players", playerCount);
            SendEvent("join_coop", props );
        }

        public static void OnEventStarted(string eventName)
        {
            var props = new EventPropertyCollection();
            props.AddProperty( "eventName", eventName );
            SendEvent( "start_event", props );
        }

        public static void OnSurvivalEnd(string survivalID, int wave)
        {
            var props = new EventPropertyCollection();
            props.AddProperty("survivalID", survivalID );
            props.AddProperty( "wave", wave);
            SendEvent("survival_end", props );
        }

        public static void OnRateUsClicked(string place)
        {
            var props = new EventPropertyCollection();
            props.AddProperty("place", place);
            SendEvent("rate_us", props );
        }


        static void OnQuestVariableSet( IEvent e )
        {
            // If the event does not yield SetQuestVariableParams, nothing is sent.
            var p = e.As<QHEvents.SetQuestVariableParams>();
            if (p == null) {
                return;
            }

            var props = new EventPropertyCollection();
            props.AddProperty("name", p.variable);
            props.AddProperty("value", p.value);
            SendEvent("quest_variable", props );
        }

        class EventSubscriber
        {
        }

        /// <summary>
        /// A static initializer creates this before any static method runs, so InitEvents always
        /// has a subscriber to pass.
        /// </summary>
        static EventSubscriber m_eventSubscriber = new EventSubscriber();
    }
}
