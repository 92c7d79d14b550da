/*
 * Enumerates four named options, valued 0 through 3, for resolving collisions.
 */
namespace Helpers
{
    public enum CollisionAction
    {
        DiscardNew = 0,
        ReplaceOld = 1,
        Exception = 2,
        Duplicate = 3,
    }
}
