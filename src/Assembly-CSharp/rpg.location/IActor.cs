/*
 * A marker interface that declares no members of its own.
 */
namespace rpg.location {
    public interface IActor {
    }
}
