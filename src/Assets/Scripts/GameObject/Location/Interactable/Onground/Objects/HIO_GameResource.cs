/*
 * A mineable node. It turns accumulated mining power into whole resource units, up to a fixed
 * amount, then spawns an optional mined prefab and destroys itself.
 */
using rpg.gameitem;
using UnityEngine;

namespace rpg.gameobject
{
    public class HIO_GameResource : HeroInteractionObject
    {
        public enum ResourceType
        {
            Wood,
            Stone,
        }

        public ResourceType _Type;
        public int _Amount = 1;

        public float _MinePower = 1f;

        public AudioClip _MineSound;
        public AutoEffect _MineEffect;

        public GameObject _MinedResource;

        int m_amount;
        float m_powerDone;

        protected override void Init()
        {
            base.Init();

            m_amount = _Amount;
        }

        /// <summary>
        /// Returns the units mined by this call, or 0 before init or for non-positive power.
        /// Leftover power carries over between calls. Example: with _MinePower 1.5, Mine(2) yields
        /// 1 unit and keeps 0.5; a following Mine(1) reaches 1.5 and yields 1 more.
        /// </summary>
        public int Mine(float power)
        {
            if (!initialized)
                return 0;

            if (power <= 0f)
                return 0;

            m_powerDone += power;
            var count = Mathf.FloorToInt(m_powerDone / _MinePower);

            // The count is capped by the units that remain.
            if (count > m_amount)
                count = m_amount;

            m_amount -= count;
            m_powerDone -= count * _MinePower;

            if (count > 0)
            {
                AutoEffect.Create(_MineEffect, transform);
                Sound.PlaySoundAtPoint(_MineSound, transform.position, 0f, false, Sound3DRange.Default);
            }

            // With _Amount set to 0, the first positive Mine call destroys the node.
            if (m_amount <= 0)
            {
                if (_MinedResource)
                {
                    // The replacement keeps this node's position, rotation and parent.
                    Instantiate(_MinedResource, transform.position, transform.rotation).transform.SetParent(transform.parent);
                }

                Destroy(gameObject);
            }
            return count;
        }
    }
}
