/*
 * Two ways to face a target: Default as 0, WithSlowdown as 1.
 */
namespace rpg.bd
{
    public enum FaceToTargetType
    {
        Default,
        WithSlowdown
    }
}
