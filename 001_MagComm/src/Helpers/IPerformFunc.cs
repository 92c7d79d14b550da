/*
 * Declares a single parameterless operation that produces a value of type T.
 */
namespace Helpers
{
    public interface IPerformFunc<T>
    {
        T Perform();
    }
}
