using System;
using System.Threading.Tasks;

namespace MagComm
{
    public class Reading
    {
        public Reading(double data, bool valid, int? counter, byte? strength)
        {
            Data = data;
            Valid = valid;
            Counter = counter;
            Strength = strength;
        }

        public double Data { get; }
        public int? Counter { get; }
        public byte? Strength { get; }
        public bool Valid { get; }
    }

    public static class Helper
    {
        private const int DEFAULT_ATTEMPTS = 3;

        /// <summary>
        /// Special helper function for trying to retrieve an async value.
        /// On success it invokes the success delegate. After each failed
        /// attempt it calls the failure delegate.
        /// </summary>
        /// <typeparam name="T">Type of the return value of the async operation</typeparam>
        /// <param name="getter">Delegate for retrieving the value</param>
        /// <param name="onSuccess">Delegate for handling the successfull retrieval</param>
        /// <param name="onFail">Delegate for handling each failed attempt</param>
        /// <param name="attempts">Number of tries before failure</param>
        /// <returns></returns>
        public static async Task GetAsyncValue<T>(Func<Task<T>> getter, Action<T> onSuccess, Action onFail, int attempts = DEFAULT_ATTEMPTS)
        {
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    // Any exception, including a timeout, counts as a failed attempt.
                    var t = await getter();
                    onSuccess(t);
                    break;
                }
                catch { }

                // Not reached after a success, because of the break. When all attempts fail,
                // onFail runs once per attempt and onSuccess never runs.
                onFail();
            }
        }

        /// <summary>
        /// Simpler version of the function that throws an exception if unsuccessful
        /// </summary>
        /// <typeparam name="T">Type of the return value from the async function</typeparam>
        /// <param name="getter">Async function delegate to retrieve the value</param>
        /// <param name="valName">name of the value for the exception message</param>
        /// <param name="attempts">Number of attempts before failure</param>
        /// <returns></returns>
        public static async Task<T> GetAsyncValue<T>(Func<Task<T>> getter, string valName, int attempts = DEFAULT_ATTEMPTS)
        {
            for (var i = 0; i < attempts; i++)
            {
                try
                {
                    return await getter();
                }
                catch { }
            }

            // Throws only after every attempt has failed; the individual exceptions are discarded.
            throw new Helpers.MsgBoxException(string.Format("Attempt to get {0} from magnet was unsuccessful", valName), "Value Retrieval Failure");
        }
    }
}
