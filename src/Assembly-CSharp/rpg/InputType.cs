/*
 * Device kinds, with None as 0, used by IController and by binding-name lookups.
 */
namespace rpg {
    public enum InputType {
        None,
        Keyboard,
        Mouse,
        Joystick
    }
}
