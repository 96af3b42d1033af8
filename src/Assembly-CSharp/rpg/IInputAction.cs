/*
 * One action's id, its button-style state flags, and the controllers that feed it.
 */
using UnityEngine;

namespace rpg {
    public interface IInputAction {
        int actionID { get; }
        bool changed { get; }
        bool pressed { get; }
        bool down { get; }
        bool up { get; }
        bool repeated { get; }
        IController[] GetInputControllers();
    }
}
