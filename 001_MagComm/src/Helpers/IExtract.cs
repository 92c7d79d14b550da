/*
 * Declares a generic contract that produces a Y value from a T value.
 */
namespace Helpers
{
    public interface IExtract<T, Y>
    {
        Y Extract(T val);
    }
}
