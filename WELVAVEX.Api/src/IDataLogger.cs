using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Defines the interface, which provides methods to configure datalogging and reading the measured data.
    /// </summary>
    public interface IDataLogger
    {
        /// <summary>
		/// Gets the CASSY type.
		/// </summary>
		CASSYTypes CASSYClassType { get; }

        /// <summary>
        /// Gets the comm port, to which this CASSY is connected (used on desktop implementations of AbstractIO only).
        /// </summary>
        string CommPort { get; }
     
        /// <summary>
        /// Gets a boolean indicating wether the CASSY is connected or not.
        /// </summary>
        /// <remarks>
        /// True: the CASSY is connected. Parts (like functions) are still available.
        /// False: the CASSY is disconnected. This instance is obsolete and must be released.
        /// 
        /// Note: As long as a measurement thread (of the sample environment (md), 
        /// not a SetSourceThread or ResetOscilloscopeThread) is running,
        /// it will return true even the CASSY is disconnected.
        /// </remarks>
        bool IsOpen { get; }

        /// <summary>
        /// Gets if the data logger is running or not.
        /// </summary>
		bool DataLoggerEnabled { get; }

		/// <summary>
		/// Gets if the data logger is ready to read the records or not.
		/// </summary>
		bool DataLoggerComplete { get; }

        /// <summary>
        /// Returns the path of the data in the file system's memory
        /// </summary>
        string DataPath { get; }

        /// <summary>
        /// Returns the data logger.
        /// </summary>
        DataLogger GetDataLogger(ILineCounter lineCounter);
    }
}
