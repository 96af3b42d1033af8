/*
 * An axis action with value and rawValue floats, a settable sensitivity, and up, down, left and
 * right sub-actions.
 */
using UnityEngine;

namespace rpg {
    public interface IOneAxisInputAction : IInputAction {
        float value { get; }
        float rawValue { get; }
        float sensitivity { get; set; }
        IInputAction upInput { get; }
        IInputAction downInput { get; }
        IInputAction rightInput { get; }
        IInputAction leftInput { get; }
    }
}
