/*
 * Wraps a TCP client as a DeviceStream whose Read never waits more than briefly. Read serves bytes
 * from an internal 1000-byte buffer and, when that is empty, starts an asynchronous read whose
 * completion AsyncRead records. Until data arrives Read returns 0, so a caller has to call again.
 * Write sends synchronously and reports a broken connection to DeviceManager. Close releases any
 * waiting Read and closes both the stream and the client.
 */
using System;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Linq;

namespace WELVAVEX.Api.Communication
{
    public class NetworkStream : DeviceStream
    {
        System.IO.Stream stream;
        byte[] readBuffer = new byte[1000];
        AutoResetEvent readEvent = new AutoResetEvent(false);
        /// <summary>
        /// -1 means no data and no read running, 0 means a read is running, and a positive value
        /// counts unread bytes in readBuffer from readBufferOffset on.
        /// </summary>
        int readBufferLength;
        int readBufferOffset;

        public override bool IsOpen
        {
            get
            {
                return stream != null;
            }
        }


        public TcpClient client { get; private set; }

        public NetworkStream(TcpClient client)
        {
            stream = client.GetStream();
            this.client = client;
            readBufferLength = -1;
            readBufferOffset = 0;
            this.client.ReceiveTimeout = 500;
        }
        public override void Flush()
        {
            stream.Flush();
            // Discards bytes still buffered, so the next Read starts a fresh socket read.
            if (readBufferLength > 0)
            {
                readBufferLength = -1;
            }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (readBufferLength == 0)
            {
                // With a read running, waits at most 10 ms for it to finish before checking the
                // buffer.
                readEvent.WaitOne(10);
            }
            if (readBufferLength > 0)
            {
                // E.g. 300 bytes buffered and count 100: three calls return 100 each, and after
                // the third the state goes back to -1.
                int length = Math.Min(readBufferLength, count);
                Array.Copy(readBuffer, readBufferOffset, buffer, offset, length);
                readBufferOffset += length;
                readBufferLength -= length;
                if (readBufferLength == 0)
                {
                    readBufferLength = -1;
                }
                return length;
            }
            try
            {
                if (readBufferLength < 0)
                {
                    readEvent.Reset();
                    readBufferLength = 0;
                    readBufferOffset = 0;
                    // Read still returns 0 on this call; the bytes come on a later one.
                    stream.BeginRead(readBuffer, 0, readBuffer.Length, AsyncRead, null);
                }
            }
            catch (IOException)
            {
                return 0;
            }
            catch (ArgumentOutOfRangeException)
            {
                return 0;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
            return 0;
        }

        private void AsyncRead(IAsyncResult ar)
        {
            try
            {
                int length = stream.EndRead(ar);
                // End of stream (0 bytes) or a failed read sets -1, so the next Read starts a new
                // read.
                readBufferLength = length > 0 ? length : -1;
                readEvent.Set();
            }
            catch { readBufferLength = -1; }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                stream.Write(buffer, offset, count);
            }
            catch (IOException)
            {
                // The client is closed and the error raised through DeviceManager.InvokeError,
                // whose handlers run at once on this thread.
                client.Close();
                DeviceManager.Instance.InvokeError(new CommunicationException(CommunicationError.SERVER_CONNECTION_CLOSED));
            }
            catch (ArgumentOutOfRangeException)
            {
                //e.g. connection is invalid
            }
            catch (ObjectDisposedException)
            {
                //connection has already been closed
            }
            
        }

        public override void Close()
        {
            // Wakes a Read waiting in WaitOne before the stream goes away; IsOpen is false from
            // here on.
            readEvent.Set();
            stream.Close();
            stream = null;
            client.Close();
        }
    }
}
