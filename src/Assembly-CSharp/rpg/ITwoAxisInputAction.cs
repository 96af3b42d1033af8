/*
 * A Vector2 of both axes, plus each axis as a one-axis action.
 */
using UnityEngine;

namespace rpg {
    public interface ITwoAxisInputAction : IInputAction {
        Vector2 axes { get; }
        IOneAxisInputAction xAxis { get; }
        IOneAxisInputAction yAxis { get; }
    }
}
