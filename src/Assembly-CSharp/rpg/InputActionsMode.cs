/*
 * Modes Default, ControllerOnly and NoController, read through IInputActions.mode.
 */
namespace rpg {
    public enum InputActionsMode {
        Default,
        ControllerOnly,
        NoController
    }
}
