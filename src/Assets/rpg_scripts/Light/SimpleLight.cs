/*
 * Registers this light with the gameplay's light manager while the component is enabled and a
 * gameplay is set, and unregisters it on disable or destroy. AddLight is called from both OnEnable
 * and OnSetGameplay, so whichever of the two comes last does the registration. m_added keeps the
 * light from being added twice or removed when it was never added.
 */
using pellavel;
using UnityEngine;

namespace rpg
{
    public class SimpleLight : GameplayObject
    {
        [SerializeField] private Color _Color = Color.white;
        [SerializeField] private float _Intensity = 1.0f;

        private            bool       m_added;
        /// <summary>
        /// Starts as Initial, so an AddLight call from OnSetGameplay before the first OnEnable
        /// registers nothing.
        /// </summary>
        private            State      m_state;

        public bool on
        {
            // A negative intensity still counts as on; only exactly zero, or a disabled component,
            // reads as off.
            get { return isActiveAndEnabled && intensity != 0.0f; }
        }

        public float intensity
        {
            get { return _Intensity; }
            set { _Intensity = value; }
        }

        public Color color
        {
            get { return _Color; }
        }

        private void Start()
        {
        }

        protected override void OnSetGameplay()
        {
            AddLight();
        }

        protected override void OnEnable()
        {
            // Must be set before AddLight, which refuses to register unless the state is Enabled.
            m_state = State.Enabled;
            AddLight();
            
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            m_state = State.Disabled;
            RemoveLight();
            
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            m_state = State.Destroyed;
            RemoveLight();
            
            base.OnDestroy();
        }

        private void AddLight()
        {
            // Registers only once, only with a gameplay present, and only while enabled.
            if(m_added ||
               !gameplay ||
               m_state != State.Enabled)
            {
                return;
            }
            
            gameplay.lightManager.AddLight(this);
            m_added = true;
        }

        private void RemoveLight()
        {
            // Removes only what was added, and only when a gameplay is present to remove it from.
            if(!m_added ||
               !gameplay)
            {
                return;
            }
            
            gameplay.lightManager.RemoveLight(this);
            m_added = false;
        }

        private enum State
        {
            Initial,
            Enabled,
            Disabled,
            Destroyed
        }
    }
}
