/*
 * Tracks whether a placement preview may be put down where it currently stands, and tints its
 * indicator renderers to match. Non-trigger colliders that enter this object's trigger are
 * collected in a list, and placement is allowed only while that list is empty. Moving the preview
 * through SetPosition or SetTranform re-checks the tint, and the trigger callbacks re-check it as
 * overlaps begin and end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace rpg.gameobject
{
    public class LocObjPlaceChecker : MonoBehaviour
    {
        [SerializeField]
        Renderer[] _Indicators = null;
        [SerializeField]
        Color _AllowedPlaceColor;
        [SerializeField]
        Color _ProhibitedPlaceColor;

        /// <summary>
        /// Overlapping non-trigger colliders with no duplicates. The capacity of 8 is only a
        /// preallocation, not a limit.
        /// </summary>
        List<Collider> m_colliders = new List<Collider>(8);

        bool m_allowed;
        Transform m_transform;

        void Awake()
        {
            m_transform = transform;
            // m_allowed is forced to false so that the SetAllowed(true) call below gets past its
            // early return and paints the indicators with the allowed color at start.
            m_allowed = false;
            SetAllowed(true);
        }

        public bool CanPlaceHere()
        {
            return m_colliders.Count == 0;
        }

        public void SetPosition(Vector3 pos)
        {
            // An unchanged position skips the re-check. Overlap changes still arrive through the
            // trigger callbacks.
            if (m_transform.position == pos)
                return;

            m_transform.position = pos;

            UpdateAllowance();
        }

        public void SetTranform(Vector3 pos, Quaternion rot)
        {
            if (m_transform.position == pos && m_transform.rotation == rot)
                return;

            m_transform.position = pos;
            m_transform.rotation = rot;

            UpdateAllowance();
        }

        void OnTriggerEnter(Collider other)
        {
            // Other triggers never block placement.
            if (other.isTrigger)
                return;

            if (m_colliders.Contains(other))
                return;

            m_colliders.Add(other);
            UpdateAllowance();
        }

        void OnTriggerExit(Collider other)
        {
            // Remove returns false for colliders that were never tracked, such as triggers, so
            // only tracked exits update the tint.
            if (m_colliders.Remove(other))
                UpdateAllowance();
        }

        void UpdateAllowance()
        {
            SetAllowed(CanPlaceHere());
        }

        void SetAllowed(bool allowed)
        {
            // Materials are touched only on a real change between allowed and prohibited.
            if (m_allowed == allowed)
                return;

            var color = allowed ? _AllowedPlaceColor : _ProhibitedPlaceColor;
            foreach(var indicator in _Indicators)
            {
                indicator.material.SetColor(Shaders.highlightColor, color);
            }

            m_allowed = allowed;
        }
    }
}
