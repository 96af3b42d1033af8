/*
 * A carried item tagged as a box or a sphere, with an optional effect object and sound that other
 * code can switch on or play. Both calls do nothing when their reference is unassigned.
 */
using UnityEngine;

namespace rpg.gameobject
{
    public class HIO_PlatformItem : HIO_CarriedItem
    {
        public enum PlatformItemType
        {
            Box,
            Sphere,
        }

        [SerializeField]
        PlatformItemType _PlatformItemType;

        [SerializeField]
        GameObject _PlatformEffect = null;

        [SerializeField]
        AudioSource _PlatformSound = null;

        public PlatformItemType platformItemType { get { return _PlatformItemType; } }

        public void EnablePlatformEffect(bool enable)
        {
            if (_PlatformEffect)
            {
                _PlatformEffect.SetActive(enable);
            }
        }

        public void PlayOnPlatformSound()
        {
            if (_PlatformSound)
            {
                _PlatformSound.Play();
            }
        }
    }
}
