/*
 * The UI context: None, map, chest, shop, exit, pause, general UI or dialog.
 */
namespace rpg {
    public enum OnUIType {
        None,
        OnMap,
        OnChest,
        OnShop,
        OnExit,
        OnPause,
        OnUI,
        OnDialog
    }
}
