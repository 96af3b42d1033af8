/*
 * Spreads repeated work across frames. A Balancer turns the frame count into a slot number (frame
 * modulo its group count), and each Instance draws a random slot, so an entity does its work only
 * on frames whose slot matches its own. LoadBalancing.Update must run once per frame, after Init,
 * to advance the slot. ForceRunThisFrame lets one Instance pass its next check regardless of slot.
 */
using UnityEngine;

namespace rpg
{
    public static class LoadBalancing
    {
#pragma warning disable 0414

        /// <summary>
        /// With 2 groups the slot alternates 0, 1, 0, … with frame parity.
        /// </summary>
        const int ENEMY_SET_DESTINATION = 2; // 2 groups - odd or even frames

#pragma warning restore 0414

        public static Balancer enemySetDestination { get; private set; }

        public static void Init()
        {
            enemySetDestination = new Balancer(ENEMY_SET_DESTINATION);
        }

        public static void Update()
        {
            int f = Time.frameCount;
            enemySetDestination.Update(f);
        }

        public class Balancer
        {
            private int runEveryFrame;
            /// <summary>
            /// Slot for the current frame, set by Update and compared against each Instance's id.
            /// </summary>
            public int currentValue { get; private set; }
            
            public Balancer(int runEveryFrame)
            {
                this.runEveryFrame = runEveryFrame;
            }

            public bool NeedRunThisFrame(int id)
            {
                return currentValue == id;
            }

            /// <summary>
            /// Creates an easy to check instance for each load balanced entity
            /// </summary>
            public Instance CreateInstance()
            {
                return new Instance(this);
            }
            
            public int GenerateID()
            {
                // Picks the slot for a new instance; e.g. with 2 groups a random 7 gives 7 % 2 =
                // 1, so that instance runs on odd frames.
                var id = pellavel.math.Random.Default.nextInt;
                return id % runEveryFrame;
            }

            public void Update(int currentFrame)
            {
                // E.g. frame 10 with 2 groups gives slot 0, and frame 11 gives slot 1.
                currentValue = currentFrame % runEveryFrame;
            }
        }

        public class Instance
        {
            Balancer balancer;
            int id;
            bool forceRun;

            public bool needRunThisFrame
            {
                get
                {
                    // Reading the property clears a forced run, so only the first read after
                    // ForceRunThisFrame returns true through this branch; later reads in the same
                    // frame fall back to the slot check.
                    if (forceRun)
                    {
                        forceRun = false;
                        return true;
                    }
                    else
                    {
                        return id == balancer.currentValue;
                    }                    
                }
            }

            internal Instance(Balancer b)
            {
                balancer = b;
                id = balancer.GenerateID();
            }

            public void ForceRunThisFrame()
            {
                forceRun = true;
            }
        }
    }
}
