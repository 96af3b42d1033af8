/*
 * Lets behavior tree tasks share a Hero value, with an implicit conversion wrapping a Hero
 * directly.
 */
using BehaviorDesigner.Runtime;

namespace rpg.gameobject
{
    [System.Serializable]
    public class SharedHero : SharedVariable<Hero>
    {
        public static implicit operator SharedHero(Hero value)
        {
            return new SharedHero { Value = value };
        }
    }
}
