/*
 * Explosion spawns an effect prefab and remembers its name. Explode applies area damage only once
 * and raises an exploded event. In co-op it also asks peers to create the same prefab at the same
 * position and rotation. FirePillar is a repeating damage trigger: once initialized, it steers
 * toward its target and broadcasts its position every frame. Copies that are not initialized only
 * lerp toward the last received position. When its duration runs out, it runs its finish actions
 * and tells peers to run theirs.
 */
using UnityEngine;
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.location;

namespace rpg.gameobject
{
    public class Explosion : MonoBehaviour
    {
        /// <summary>
        /// Makes Explode one-shot: a second call returns before any damage, event or co-op message.
        /// </summary>
        bool m_exploded;
        /// <summary>
        /// Kept so co-op peers can recreate the same prefab; it stays unset for instances not made
        /// through Create.
        /// </summary>
        string m_prefab;

        public static Explosion Create(string prefab, Vector3 pos, Quaternion rot)
        {
            var e = ResourceHelper.Create<Explosion>(prefab, pos, rot);
            // If the prefab fails to load, the null result is returned without storing the name.
            if (e)
                e.m_prefab = prefab;
            return e;
        }

        public void Explode(float explosionDamage, float explosionRadius, string exploderLOID)
        {
            if (m_exploded)
                return;

            m_exploded = true;
            GameHelpers.Explode(explosionDamage, explosionRadius, transform.position, exploderLOID);

            QHEvents.SendM2A_Exploded(exploderLOID);

            if (App.isCoop)
                App.coop.SendCreateGameObject(m_prefab, transform.position, transform.rotation);
        }
    }

    public class FirePillar : AutoDamageRepeatTrigger, NetObject.IMessage
    {
        [SerializeField] float _Speed;
        [SerializeField] float _RotationSpeed;
        [SerializeField] UnityEngine.Events.UnityEvent _FinishActions;

        /// <summary>
        /// Resolved once in Init; while it is null, the pillar stays in place until its duration
        /// ends.
        /// </summary>
        ILocationObject m_target;

        Vector3 m_netDesiredPos;
        bool m_waitForDestroy;

        void NetObject.IMessage.OnMessage(string message, object param)
        {
            switch (message)
            {
                case "pos":
                    // A "pos" message with any other payload type is ignored and the last desired
                    // position is kept.
                    if (param is Position)
                        m_netDesiredPos = ((Position)param).asVector;
                    break;
                case "finish":
                    _FinishActions.Invoke();
                    break;
            }
        }

        void OnStart()
        {
            // Seeding with the current position stops a copy that has not yet received "pos" from
            // drifting toward the origin.
            m_netDesiredPos = transform.position;
        }

        public void Init(string loid, string targetLoid, float damage, DamageType damageType, float duration)
        {
            m_target = App.game.location.GetObject(targetLoid);
            Init(loid, damage, damageType, duration, 0f);
            // The extra two seconds let the finish actions and the "finish" message run before the
            // object is removed.
            UnityEngine.Object.Destroy(gameObject, duration + 2);
        }

        protected override void Update()
        {
            base.Update();
            float deltaTime = GameTime.gameDeltaTime;
            if (!initialized)
            {
                // The lerp factor is deltaTime times _Speed; with speed 5 and a 0.02 s frame, the
                // pillar closes 10% of the remaining gap.
                transform.position = Vector3.Lerp(transform.position, m_netDesiredPos, deltaTime * _Speed);
            }
            else
            {
                if (time >= duration)
                {
                    // The flag keeps the finish actions and the network message from repeating on
                    // every frame after the duration.
                    if (!m_waitForDestroy)
                    {
                        _FinishActions.Invoke();
                        SendNetMessage("finish");
                        m_waitForDestroy = true;
                    }
                }
                else if (m_target != null)
                {
                    Vector3 desiredDir = (m_target.transform.position.asVector - transform.position).normalized;
                    // Turns at most _RotationSpeed degrees per second; at 90 and a 0.02 s frame
                    // that is 1.8 degrees. A magnitude delta of 0 keeps forward at unit length.
                    transform.forward = Vector3.RotateTowards(transform.forward, desiredDir, _RotationSpeed * Mathf.Deg2Rad * deltaTime, 0f);
                    transform.position += transform.forward * (_Speed * deltaTime);
                    SendNetMessage("pos", new Position(transform.position));
                }
            }
        }
    }
}
