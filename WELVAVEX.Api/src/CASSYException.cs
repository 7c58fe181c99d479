using System;
using System.Globalization;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Represents errors that occur on calling external library.
    /// </summary>
    public class CASSYException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CASSYException"/> class without message.
        /// </summary>
        public CASSYException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CASSYException"/> class with error message.
        /// </summary>
        /// <param name="message">The contents of error message</param>
        public CASSYException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CASSYException"/> class
        /// with or without context parameter for formatting the message.
        /// </summary>
        /// <param name="message">
        /// A message that describes where the error was occured.
        /// </param>
        /// <param name="abxy">
        /// An identifier of the sensor.
        /// <para>Only used for formatting the message.</para>
        /// </param>
        /// <example>
        /// Format the message of an exception thrown from indexer with a sensor identifier that has no existence.
        /// <code>
        /// throw new CASSYException("Specified channel at {0} is not found.", idx);
        /// </code>
        /// </example>
        public CASSYException(string message, int abxy)
            : base(GetErrorString(message, abxy))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CASSYException"/> class with error message and
        /// inner exception.
        /// </summary>
        /// <param name="message">The contents of error message</param>
        /// <param name="exception">The inner exception</param>
        /// <example>
        /// <code>
        /// try
        /// {
        ///     // error occured in the process.
        /// }
        /// catch (Exception ex)
        /// {
        ///     // throw exception with error message and inner exception.
        ///     throw new CASSYException("ModeChanged Event", ex);
        /// }
        /// </code>
        /// </example>
        public CASSYException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Maps a sensor index to its letter and fills it into the {0} placeholder: -1 gives "T", 0
        /// "A", 1 "B", 2 "X", 3 "Y". For example, "Channel {0} missing" with 2 becomes "Channel X
        /// missing".
        /// </summary>
        private static string GetErrorString(string message, int abxy)
        {
            if (message != null)
            {
                // Only the mapped indices call string.Format, so a message with stray braces or an
                // index above {0} throws FormatException only for them.
                switch (abxy)
                {
                    case -1:
                        return string.Format(CultureInfo.InvariantCulture, message, "T");

                    case 0:
                        return string.Format(CultureInfo.InvariantCulture, message, "A");

                    case 1:
                        return string.Format(CultureInfo.InvariantCulture, message, "B");

                    case 2:
                        return string.Format(CultureInfo.InvariantCulture, message, "X");

                    case 3:
                        return string.Format(CultureInfo.InvariantCulture, message, "Y");
                }
            }

            // Any index outside -1..3 leaves the message unformatted, so a "{0}" stays in the text
            // as it is. A null message is returned as null.
            return message;
        }
    }
}
