/*
 * The modifier input's two flags: whether it is in use and whether it is on.
 */
namespace rpg {
    public interface IInputActionModifier {
        bool inUse { get; }
        bool isOn { get; }
    }
}
