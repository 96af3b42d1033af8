/*
 * A physical item that can be taken, controlled, dropped and left lying, driven by a small state
 * machine. Init caches its components, gathers its non-trigger child colliders and a ground hit
 * mask, and starts in Dropped. OnTake, OnControlled, OnDrop and OnLay switch states and are
 * ignored until base init has run. While Dropped, either a collision with terrain or the per-frame
 * ground probe switches the item to Laying. SetState applies each state's kinematic, obstacle,
 * collider, PhotonView and UI settings, then tells subclasses through OnNewState.
 */
using rpg.game;
using rpg.gameitem;
using System.Linq;
using UnityEngine;

using pellavel;
using pellavel.unity;

namespace rpg.gameobject
{
    public class HIO_CarriedItem : HeroInteractionObject
    {
        /// <summary>
        /// SetState has no case for None. None is only the default of m_state, so the first
        /// SetState(Dropped) in Init is never skipped as a repeat.
        /// </summary>
        public enum State { None, Laying, Taken, Dropped, Controlled };

        [SerializeField]
        AudioClip _TakeSound = null;
        [SerializeField]
        AudioClip _DropLandingSound = null;
        [SerializeField]
        AutoEffectRPG _DropLandingEffect = null;

        PhotonView m_photonView;

        Transform m_transform;
        Rigidbody m_rigidbody;

        Vector3 m_uiShift;

        State m_state;

        /// <summary>
        /// Set in Init. SetState and subclasses toggle it per state.
        /// </summary>
        protected UnityEngine.AI.NavMeshObstacle obstacle { get; private set; }

        /// <summary>
        /// Only non-trigger colliders. They are enabled and disabled together, and ground probes
        /// ignore hits on them.
        /// </summary>
        Collider[] m_colliders;
        int m_hitMask;
        /// <summary>
        /// Static, so every instance shares this scratch buffer for the non-allocating casts. At
        /// most 8 hits are seen per cast, and the buffer is read right after each cast.
        /// </summary>
        static RaycastHit[] m_hits = new RaycastHit[8];
        /// <summary>
        /// The probe reaches only 0.05 below the item.
        /// </summary>
        const float RAYCAST_DISTANCE = 0.05f;
        /// <summary>
        /// Shrinks the cast radius to 95% of the collider's radius.
        /// </summary>
        const float RAYCAST_SIZE_COEF = 0.95f;

        public PhotonView photonView { get { return m_photonView; } }
        public State state { get { return m_state; } }

        protected override void Init()
        {
            base.Init();

            m_transform = transform;
            m_rigidbody = GetComponent<Rigidbody>();
            obstacle = GetComponent<UnityEngine.AI.NavMeshObstacle>();

            m_photonView = GetComponent<PhotonView>();

            m_colliders = GetComponentsInChildren<Collider>().Where(c=>!c.isTrigger).ToArray();            
            m_hitMask = Layers.ToMask(new int[] { Layers.terrain, Layers._default, Layers.hp, Layers.gameItem });

            // Moving from None to Dropped turns on physics and colliders, so a freshly spawned
            // item falls until it lands.
            SetState(State.Dropped);
        }

        public void OnTake()
        {
            if (!initialized)
                return;

            SetState(State.Taken);
        }

        public void OnControlled()
        {
            if (!initialized)
                return;

            SetState(State.Controlled);
        }

        public void OnDrop(Vector3 force)
        {
            if (!initialized)
                return;

            // The impulse is applied only when the state actually changes. A drop while already
            // Dropped adds no force.
            if (SetState(State.Dropped))
            {
                m_rigidbody.AddForce(force, ForceMode.Impulse);
            }            
        }

        public void OnLay()
        {
            if (!initialized)
                return;

            SetState(State.Laying);
        }

        void OnCollisionEnter(Collision c)
        {
            if (!initialized)
                return;

            if (m_state != State.Dropped) //если не в состоянии падения, то ничего не делаем
                return;

            if (c.gameObject.layer != Layers.terrain) //если столкнулись не с землей, то ничего не делаем
                return;

            // Hitting the ground while falling lays the item down.
            SetState(State.Laying);
        }

        /// <summary>
        /// The ground probe also catches landings on the default, hp and gameItem layers, which the
        /// terrain-only collision check above ignores.
        /// </summary>
        void Update()
        {
            if (!initialized)
                return;

            switch (m_state)
            {
                case State.Dropped:
                    {
                        if (IsGrounded())
                            SetState(State.Laying);
                        break;
                    }
            }
        }

        void FixedUpdate()
        {
            if (!initialized)
                return;

            switch (m_state)
            {
                case State.Taken:
                    {
                        // While taken, the item is kinematic and is snapped to its parent's origin
                        // on every physics step.
                        m_transform.localPosition = Vector3.zero;
                        break;
                    }
                case State.Dropped:
                    {
                        var velocity = m_rigidbody.velocity;
                        // The clamps remove upward motion and cap the speed. Example: a velocity
                        // of (15, 5, -12) becomes (10, 0, -10); falling speed is capped at 20.
                        velocity.y = Mathf.Clamp(velocity.y, -20f, 0f);
                        velocity.x = Mathf.Clamp(velocity.x, -10f, 10f);
                        velocity.z = Mathf.Clamp(velocity.z, -10f, 10f);
                        m_rigidbody.velocity = velocity;
                        break;
                    }
            }
        }

        /// <summary>
        /// Subclass hook, called after m_state has been updated.
        /// </summary>
        protected virtual void OnNewState(State newState) { }

        /// <summary>
        /// Only sphere and capsule colliders are probed. Colliders of any other shape never make
        /// the item count as grounded.
        /// </summary>
        bool IsGrounded()
        {
            foreach (var c in m_colliders)
            {
                var sc = c as SphereCollider;
                if (sc)
                {
                    var n = Physics.SphereCastNonAlloc(sc.transform.TransformPoint(sc.center), sc.radius * RAYCAST_SIZE_COEF, Vector3.down, m_hits, RAYCAST_DISTANCE, m_hitMask, QueryTriggerInteraction.Ignore);
                    if (CheckHits(n))
                        return true;
                }

                var cc = c as CapsuleCollider;
                if (cc)
                {
                    var p = cc.transform.TransformPoint(cc.center);
                    var r = cc.radius * RAYCAST_SIZE_COEF;
                    // d is half the distance between the capsule's end-sphere centers, always
                    // along world up. Example: height 2 and radius 0.5 give r = 0.475 and d.y = (2
                    // - 0.95) * 0.5 = 0.525.
                    var d = new Vector3(0f, (cc.height - r * 2f) * 0.5f, 0f);
                    var n = Physics.CapsuleCastNonAlloc(p + d, p - d, r, Vector3.down, m_hits, RAYCAST_DISTANCE, m_hitMask, QueryTriggerInteraction.Ignore);
                    if (CheckHits(n))
                        return true;
                }
            }

            return false;
        }

        bool CheckHits(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var hit = m_hits[i];

                // The item's own colliders are skipped. A hit counts only if its surface normal is
                // within about 26 degrees of straight up (dot greater than 0.9).
                if (System.Array.IndexOf(m_colliders, hit.collider) == -1
                && Vector3.Dot(hit.normal, Vector3.up) > 0.9f)
                    return true;
            }

            return false;
        }

        bool SetState(State state)
        {
            // Re-entering the current state does nothing and returns false. OnDrop relies on this
            // to decide whether to push the item.
            if (state == m_state)
                return false;

            switch (state)
            {
                case State.Laying:
                    {
                        SetKinematic(true);
                        obstacle.enabled = true;
                        EnableColliders(true);

                        // The landing sound and effect play only when coming from Dropped, not
                        // when the item is laid directly from Taken or Controlled.
                        if (m_state == State.Dropped)
                        {
                            Sound.PlaySoundAtPoint(_DropLandingSound, m_transform.position, Sound3DRange.Near);
                            AutoEffectRPG.Create(_DropLandingEffect, m_transform);
                        }

                        UpdatePosition(false);

                        // The PhotonView is enabled only in Dropped and disabled in every other
                        // state handled here.
                        if (m_photonView)
                        {
                            m_photonView.enabled = false;
                        }

                        break;
                    }
                case State.Taken:
                    {
                        if (m_photonView)
                        {
                            // Ownership is requested before the view is disabled.
                            m_photonView.RequestOwnership();
                            m_photonView.enabled = false;
                        }

                        SetKinematic(true);
                        obstacle.enabled = false;
                        EnableColliders(false);
                        Sound.PlaySoundAtPoint(_TakeSound, m_transform.position, 0f, false, Sound3DRange.Default);

                        ShowUI(false);
                        break;
                    }
                case State.Dropped:
                    {
                        obstacle.enabled = true;
                        SetKinematic(false);
                        EnableColliders(true);

                        if (m_photonView)
                        {
                            m_photonView.enabled = true;
                        }

                        break;
                    }
                case State.Controlled:
                    {
                        SetKinematic(true);
                        obstacle.enabled = false;
                        EnableColliders(false);

                        ShowUI(false);

                        if (m_photonView)
                        {
                            m_photonView.enabled = false;
                        }
                        break;
                    }
            }

            // m_state is assigned after the switch, so the Laying case can still read the previous
            // state. OnNewState runs last, with the new state.
            m_state = state;

            OnNewState(state);

            return true;
        }

        void EnableColliders(bool enable)
        {
            m_colliders.ForEach(c => c.enabled = enable);
        }

        void SetKinematic(bool kinematic)
        {
            // Always uses ContinuousDynamic collision detection.
            PhysicsHelper.SetKinematic(kinematic, CollisionDetectionMode.ContinuousDynamic, m_rigidbody);
        }
    }
}
