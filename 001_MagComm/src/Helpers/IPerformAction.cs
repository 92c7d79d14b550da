/*
 * Declares a single parameterless operation that returns nothing when performed.
 */
namespace Helpers
{
    public interface IPerformAction
    {
        void Perform();
    }
}
