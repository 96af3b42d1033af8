/*
 * A pushable rigidbody object. EnableMove sets position constraints so it can slide along X, Z or
 * both, and IsGrounded box-casts below its box collider. FixedUpdate measures speed from position
 * changes and uses it to switch a move effect and particles while a move is in progress. Base
 * UpdatePosition is called when SetOnMove(false) is called, or when the object comes to rest with
 * no move in progress.
 */
using rpg.gameitem;
using UnityEngine;

namespace rpg.gameobject
{
    public class HIO_Movable : HeroInteractionObject
    {
        public enum MoveType
        {
            None,
            X,
            Z,
            XZ,
        }

        [SerializeField]
        Rigidbody _Rigidbody = null;

        [SerializeField]
        BoxCollider _BoxCollider = null;

        [SerializeField]
        GameObject _MoveEffect = null;

        [SerializeField]
        ParticleSystem _MoveParitcles = null;

        /// <summary>
        /// Only exposed through deltaHeroPos; this class does not read it.
        /// </summary>
        [SerializeField]
        float _DeltaHeroPos;

        Transform m_transform;

        Vector3 m_lastPos;

        bool m_moving;
        bool m_effectMoving;

        /// <summary>
        /// Set by SetOnMove. The move effect plays only while this is true and the object is
        /// actually moving.
        /// </summary>
        bool m_onMove;

        public float deltaHeroPos { get { return _DeltaHeroPos; } }
        public Vector3 velocity { get { return _Rigidbody.velocity; } set { _Rigidbody.velocity = value; } }

        public Rigidbody rigidbody { get { return _Rigidbody; } }

        protected override void Init()
        {
            base.Init();

            m_transform = transform;
            m_lastPos = m_transform.position;            
        }

        public void SetOnMove(bool onMove)
        {
            m_onMove = onMove;

            // Ending a move always calls UpdateOnEndMove at once, even if the object is still
            // sliding.
            if (!m_onMove)
            {
                UpdateOnEndMove();
            }
        }

        public void EnableMove(MoveType type)
        {
            switch (type)
            {
                case MoveType.X:
                    // Each case clears the freeze flags for the allowed axes and sets them for the
                    // others. Y stays frozen during moves, and rotation flags are left untouched.
                    _Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;
                    _Rigidbody.constraints |= RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
                    break;
                case MoveType.Z:
                    _Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionZ;
                    _Rigidbody.constraints |= RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX;
                    break;
                case MoveType.XZ:
                    _Rigidbody.constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
                    _Rigidbody.constraints |= RigidbodyConstraints.FreezePositionY;
                    break;
                default:
                    // For None, horizontal motion is frozen and Y is released, so the object can
                    // still fall.
                    _Rigidbody.constraints |= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                    _Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;
                    break;
            }
        }

        public bool IsGrounded()
        {
            // The box starts 0.1 above the collider center, uses 0.51 of its size as half-extents,
            // ignores the object's rotation, and reaches 0.3 down. Any hit on groundMask counts.
            return Physics.BoxCast(_BoxCollider.transform.TransformPoint(_BoxCollider.center + Vector3.up * 0.1f), _BoxCollider.size * 0.51f, Vector3.down, Quaternion.identity, 0.3f, Layers.groundMask);
        }

        void FixedUpdate()
        {
            if (!initialized)
                return;

            var pos = m_transform.position;

            var posDelta = (pos - m_lastPos).magnitude;
            m_lastPos = pos;

            // Moving means a speed above 0.01 units per second. Example: with fixedDeltaTime 0.02,
            // a step of 0.0002 gives exactly 0.01, which still counts as stopped.
            var mov = (posDelta / Time.fixedDeltaTime) > 0.01f;

            var effectMoving = mov && m_onMove;
            if (m_effectMoving != effectMoving)
            {
                m_effectMoving = effectMoving;
                _MoveEffect.SetActive(effectMoving);
                if (effectMoving)
                {
                    _MoveParitcles.Play();
                }
                else
                {
                    _MoveParitcles.Stop();
                }
            }

            // Everything below runs only when the moving state flips.
            if (mov == m_moving)
                return;

            m_moving = mov;

            // Covers an object that comes to rest after SetOnMove(false) was already called.
            if (!m_onMove && !m_moving)
            {
                UpdateOnEndMove();
            }
        }

        void UpdateOnEndMove()
        {
            UpdatePosition(false);
        }
    }
}
