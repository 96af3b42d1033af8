/*
 * Named vibration kinds, numbered 0 to 6 in declaration order.
 */
using UnityEngine;
using pellavel;

namespace rpg {
    public enum Vibrations {
        Bomb,
        FinalDungeonUp,
        Digging,
        FriendlyKick,
        FriendlyKickBlocked,
        HeroDeath,
        PushBack
    }
}
