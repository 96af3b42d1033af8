/*
 * Drives a shader touch effect on one renderer. OnTriggerEnter and OnTriggerExit keep a list of
 * touching rigidbodies. Each frame, Update eases every touch toward the toucher's forward
 * direction or, once the toucher has left, plays a decaying cosine oscillation before dropping it.
 * The summed, scaled force goes into a MaterialPropertyBlock, optionally with a bending rotation
 * matrix. Awake destroys the script and its collider when no shared material enables the
 * touch-reaction keyword. Once the list empties, the block is cleared once.
 */
using System.Collections.Generic;
using System.Linq;
using pellavel;
using pellavel.utils;
using UnityEngine;

namespace rpg
{
    public class TouchReaction : MonoBehaviour
    {
        [SerializeField] private float    _OscillationDuration = 1.0f;
        [SerializeField] private float    _OscillationFreq     = 2.0f;
        [SerializeField] private float    _AmplitudeSpeed      = 10.0f;
        [SerializeField] private float    _AmplitudeScale      = 0.1f;
        [SerializeField] private float    _BendingScale        = 10.0f;
        [SerializeField] private Renderer _Renderer;
        [SerializeField] private SphereCollider _Collider;
        [SerializeField] private bool     _EnableBending;

        private Transform               m_transform;
        /// <summary>
        /// xyz hold the scaled force sum each frame; w holds the local y of the floor point under
        /// the object, set once in Awake.
        /// </summary>
        private Vector4                 m_force;
        private MaterialPropertyBlock   m_propertyBlock;

        /// <summary>
        /// Starts true so an untouched object never clears its block; it is set false after each
        /// write, so the clear in Update runs once per idle spell.
        /// </summary>
        private bool                    m_resetted = true;
        private List<Touch>             m_touches = new List<Touch>();

        /// <summary>
        /// Turns a force into Euler angles: a 90° turn about Y maps (1,0,0) to (0,0,-1), so a push
        /// along local X bends about Z.
        /// </summary>
        private static readonly Quaternion  FORCE_ROTATION = Quaternion.Euler(0.0f, 90.0f, 0.0f);
        private static readonly int         FORCE_PID      = Shader.PropertyToID("_TouchReactionForce");
        private static readonly int         ROTATION_PID   = Shader.PropertyToID("_TouchReactionRotation");

        private void Awake()
        {
            m_transform = transform;

            var hasTargetMaterial = _Renderer.sharedMaterials
                .Any(m => m.IsKeywordEnabled("PELLAVEL_TOUCHREACTION_ON"));

            if (!hasTargetMaterial)
            {
                LOG.Warning("'PELLAVEL_TOUCHREACTION' is not set to any material. TouchReaction script and the collider will be destroyed. object=" + name);

                Destroy(this);
                Destroy(_Collider);
                
                return;
            }

            m_propertyBlock = new MaterialPropertyBlock();

            var floorPosition = m_transform.position;
            floorPosition.y   = 0.0f;
            // For example, an unrotated object at world y = 2 with unit scale gets a local floor y
            // of -2.
            floorPosition     = m_transform.InverseTransformPoint(floorPosition);

            m_force.w = floorPosition.y;
        }

        private void OnTriggerEnter(Collider c)
        {
            // Only colliders whose own GameObject has a Rigidbody count as touches.
            var rb = c.GetComponent<Rigidbody>();
            if (!rb)
            {
                return;
            }

            var touch = m_touches.FirstOrDefault(t => t.rb == rb);
            // On re-entry during the decay, the same entry is reused and goes back to following
            // the toucher from its current force.
            if (touch != null)
            {
                touch.left = false;
            }
            else
            {
                touch = new Touch
                {
                    rb        = rb,
                    transform = c.transform
                };

                m_touches.Add(touch);
            }
        }

        private void OnTriggerExit(Collider c)
        {
            var rb = c.GetComponent<Rigidbody>();
            if (!rb)
            {
                return;
            }

            var touch = m_touches.FirstOrDefault(t => t.rb == rb);
            if (touch == null)
            {
                return;
            }

            touch.left         = true;
            touch.time         = 0.0f;
            // Freezes the current force as the starting amplitude of the decay.
            touch.desiredForce = touch.currentForce;
        }

        private void Update()
        {
            if (m_touches.Count == 0)
            {
                if (!m_resetted)
                {
                    m_resetted = true;
                    _Renderer.SetPropertyBlock(null);
                }

                return;
            }

            var force    = Vector3.zero;
            var rotation = Quaternion.identity;

            // Angular frequency in radians per second; a frequency of 2 gives about 12.57.
            var w = _OscillationFreq * Mathf.PI * 2.0f;
            var d = GameTime.gameDeltaTime;
            for (var i = 0; i < m_touches.Count; i++)
            {
                var touch = m_touches[i];

                if (!touch.transform)
                {
                     Array.UnstableRemoveAt(m_touches, i);
                     // Steps back so the entry now at index i is checked too.
                     i--;
                     continue;
                }
                
                if (touch.left)
                {
                    touch.time += d;

                    if (touch.time >= _OscillationDuration)
                    {
                        Array.UnstableRemoveAt(m_touches, i);
                        i--;
                        continue;
                    }

                    // With a duration of 1 and a frequency of 2, at time 0.25 this gives cos(π) ×
                    // 0.75 = -0.75 times the frozen force.
                    touch.currentForce = touch.desiredForce * (Mathf.Cos(touch.time * w) * (1.0f - touch.time / _OscillationDuration));
                    force             += touch.currentForce;
                    
                    if (_EnableBending)
                    {
                        rotation *= CalulateRotation(touch.currentForce);
                    }
                }
                else
                {
                    touch.UpdateDesiredForce(m_transform);
                    // Moves at most _AmplitudeSpeed per second: with 10 and a 0.02 s frame, that
                    // is 0.2 per step.
                    touch.currentForce = Vector3.MoveTowards(
                        touch.currentForce,
                        touch.desiredForce,
                        _AmplitudeSpeed * d);
                    
                    force             += touch.currentForce;
                    
                    if (_EnableBending)
                    {
                        rotation *= CalulateRotation(touch.currentForce);
                    }
                }
            }

            // The scale applies to the total, so with 0.1 two aligned unit forces give 0.2.
            force *= _AmplitudeScale;

            m_force.x = force.x;
            m_force.y = force.y;
            m_force.z = force.z;
            m_propertyBlock.SetVector(FORCE_PID, m_force);

            if (_EnableBending)
            {
                // The rotation is the product of every touch's rotation, built in list order.
                m_propertyBlock.SetMatrix(ROTATION_PID, Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one));
            }
            
            _Renderer.SetPropertyBlock(m_propertyBlock);
            m_resetted = false;
        }

        private Quaternion CalulateRotation(Vector3 force)
        {
            // The result is in degrees: a force of (1,0,0) with a scale of 10 gives -10° about Z.
            return Quaternion.Euler(FORCE_ROTATION * (force * _BendingScale));
        }

        private class Touch
        {
            public Vector3          desiredForce;
            public Vector3          currentForce;
            public float            time;
            public Rigidbody        rb;
            public Transform        transform;
            public bool             left;

            public void UpdateDesiredForce(Transform self)
            {
                // InverseTransformDirection ignores scale, so the length of the toucher's forward
                // vector is kept in local space.
                desiredForce = self.InverseTransformDirection(transform.forward);
            }
        }
    }
}
