/*
 * Play modes Single, Coop and Couch, numbered 1 to 3, with None as 0.
 */
using System;

namespace rpg.game {
    public enum GameMode {
        None = 0,
        Single,
        Coop,
        Couch
    }
}
