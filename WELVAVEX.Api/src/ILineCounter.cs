namespace WELVAVEX.Api
{
    /// <summary>
    /// Represents an interface for line counting.
    /// </summary>
    public interface ILineCounter
    {
        /// <summary>
        /// Gets or sets the line counter.
        /// </summary>
        int LineCounter { get; set; }

        /// <summary>
        /// Gets a value indicating whether the object is closed or not. If set to true, this means that
        /// the object was in fact the ILineCounter of a datalogger.
        /// </summary>
		bool Closed { get; }
    }
}
