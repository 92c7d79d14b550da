namespace MagComm
{
    /// <summary>
    /// Interface for creating filtering algorithms to be used with the MagComm
    /// data read event.
    /// </summary>
    public interface IDataFilter
    {
        /// <summary>
        /// Filtering method
        /// </summary>
        /// <param name="data">Data to test against the filter</param>
        /// <returns>True if the data does not violate the filter, False if it does</returns>
        bool FilterData(double data);
    }
}
