/*
 * Base stream for device connections: readable and writable, never seekable. Seek and Position
 * throw NotSupportedException. Length is only a stored value that SetLength sets; nothing here
 * ties it to data sent or received.
 */
using System;
using System.IO;
namespace WELVAVEX.Api.Communication
{
    public abstract class DeviceStream : Stream
    {
        public abstract bool IsOpen { get; }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override long Length
        {
            get
            {
                // Returns whatever SetLength last stored, 0 until it is called.
                return this.length;
            }
        }

        public override void SetLength(long value)
        {
            this.length = value;
        }

        private long length;
    }
}
