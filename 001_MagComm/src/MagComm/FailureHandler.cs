using System;
namespace MagComm
{
    /// <summary>
    /// Method to handle mag failures
    /// </summary>
    /// <param name="ex">The thrown exception causing the failure</param>
    public delegate void FailureHandler(Exception ex);
}
