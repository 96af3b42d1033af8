/*
 * Extends the social library's achievement with an inspector-set type and string parameter exposed
 * read-only.
 */
using System;

namespace rpg
{
    public class Achievement : pellavel.social.unity.Achievement
    {
        /// <summary>
        /// Values are explicit and grouped with gaps; because Unity serializes enums as integers,
        /// renumbering would change what existing assets mean.
        /// </summary>
        public enum Type
        {
            Kill            = 0,
            KillExplosion   = 1,

            OpenLocation    = 50,
            CompleteLocation= 51,

            Quest           = 60,
            FindSecret      = 61,
            DigTreasure     = 62,
            Interact        = 63,

            Survival        = 65,

            Buy             = 66,

            HeroDeath       = 100,
            HeroDeathPoison = 101,
            HeroDeathFall   = 102,
            HeroDeathDrown  = 103
        }

        [UnityEngine.SerializeField]
        private Type _Type;
        [UnityEngine.SerializeField]
        private string _StringParameter;

        #region properties
        public Type achievementType { get { return _Type; } }
        public string stringParameter { get { return _StringParameter; } }
        #endregion
    }
}
