/*
 * A position and a rotation, also available together as one Transformation value.
 */
namespace rpg.game {
    public interface ITransformation {
        Position position { get; }
        Rotation rotation { get; }

        Transformation asTransformation { get; }
    }
}
