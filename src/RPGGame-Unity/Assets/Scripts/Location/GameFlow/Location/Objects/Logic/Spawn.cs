/*
 * Drives a spawn point: DoSpawn sends a spawn request for spawnID at a position with a random yaw
 * and marks the point as spawned. When the point has a spawnID, OnInit listens for the reply
 * naming the spawned object's loid and for that object's death. The death clears both fields so
 * the point can spawn again, and OnDeinit removes both subscriptions.
 */
using System;
using System.Runtime.Serialization;

namespace rpg.location
{
    public class Spawn : Behavior
    {
        public override BehaviorType type { get { return BehaviorType.Spawn; } }
        /// <summary>
        /// Saved when it carries a spawnID or a spawn type other than Level, in addition to
        /// whatever the base requires.
        /// </summary>
        public override bool needSave { get { return base.needSave || string.IsNullOrEmpty(spawnID) == false || spawnType != SpawnType.Level; } }
        /// <summary>
        /// Counts as changed while something is spawned or a spawned loid is recorded, so the
        /// location state keeps it.
        /// </summary>
        public override bool changed { get { return base.changed || spawned ||  string.IsNullOrEmpty(spawnedLOID) == false; } }
        public enum SpawnType
        {
            Level = 0,
            Special
        };

        /// <summary>
        /// These short fields are what gets serialized; the properties below only wrap them.
        /// </summary>
        [DataMember]
        private string      st;
        [DataMember]
        public bool         s;
        [DataMember]
        private string      sl;
        [DataMember]
        private SpawnType   stt;

        //////////////////////////////////////////////////////////////////////////
        public SpawnType spawnType
        {
            get { return stt; }
            set { stt = value; }
        }
        public string spawnID
        {
            get { return st; }
            set { st = value; }
        }
        public bool spawned
        {
            get { return s; }
            set { s = value; }
        }
        public string spawnedLOID
        {
            get {return sl; }
            set { sl = value; }
        }
        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);

            // Without a spawnID no handlers are registered, so spawned, once set by DoSpawn, is
            // not cleared by events.
            if (string.IsNullOrEmpty(st))
                return;

            game.GameEvents.SubscribeForReceiver<Spawn>(me.loid, this, (me, e) =>
                {
                    switch(e.eventType)
                    {
                    case game.QHEventType.M2M_Spawned:
                        me.spawnedLOID = e.asString;
                        break;
                    }
                });
            game.GameEvents.SubscribeForEvent<Spawn>(game.QHEventType.S2S_Dead, this, (me, e) =>
                {
                    // Deaths of other objects are ignored; only the recorded spawned loid resets
                    // the point.
                    if (e.receiver != me.sl)
                        return;
                    me.spawned = false;
                    me.spawnedLOID = null;
                });
        }
        protected override void OnDeinit()
        {
            game.GameEvents.UnsubscribeReceiver(me.loid, this);
            game.GameEvents.UnsubscribeEvent(game.QHEventType.S2S_Dead, this);
            base.OnDeinit();
        }

        //////////////////////////////////////////////////////////////////////////
        public void DoSpawn(int heroLevel)
        {
            DoSpawn(heroLevel, me.transform.position);
        }
        public void DoSpawn(int heroLevel, game.Position spawnPosition)
        {
            // Only the yaw is random; pitch and roll stay zero.
            game.Rotation rotation = game.Rotation.FromEuler(0.0f, pellavel.math.Random.Default.nextAngleRadians, 0.0f);
            game.QHEvents.SendM2M_Spawn(me.loid, new game.QHEvents.SpawnParams()
                {
                    spawnID = spawnID,
                    heroLevel = heroLevel,
                    position = spawnPosition,
                    rotation = rotation
                });
            // Set right after the request is sent, before the spawned loid arrives in the
            // M2M_Spawned reply.
            spawned = true;
        }
    }
}
