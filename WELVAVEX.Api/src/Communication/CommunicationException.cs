/*
 * Exception that carries a CommunicationError code, read through Error by callers and DeviceError
 * handlers.
 */
using System;

namespace WELVAVEX.Api.Communication
{
    public class CommunicationException : Exception
    {
        private CommunicationError error;

        public CommunicationException(CommunicationError error)
        {
            this.error = error;
        }

        public CommunicationError Error
        {
            get
            {
                return this.error;
            }
        }
    }
}
