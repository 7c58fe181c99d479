/*
 * Byte stream over an Android Bluetooth socket for a device node. Writes and reads happen only
 * while the socket reports connected; otherwise a write is dropped and a read returns 0. Reads
 * never block on the socket: they copy only bytes already available. Java I/O errors and other
 * exceptions close the stream, while ObjectDisposedException is ignored.
 */
using System;
using System.IO;
using Android.Bluetooth;
using Java.IO;
namespace WELVAVEX.Api.Communication
{
    public class AndroidBluetoothStream : DeviceStream
    {
        public override bool IsOpen
        {
            get
            {
                // Open state follows only the btDevice field, not whether the socket is still
                // connected.
                return this.btDevice != null;
            }
        }

        public bool NoUnbonding
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        {
            this.btSocket.InputStream.Flush();
            this.btSocket.OutputStream.Flush();
        }

        public override void Write(byte[] buffer, int offset, int length)
        {
            // When there is no socket or it is not connected, the data is silently dropped.
            if (this.btSocket != null && this.btSocket.IsConnected)
            {
                try
                {
                    this.btSocket.OutputStream.Write(buffer, offset, length);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Java.IO.IOException)
                {
                    // A Java I/O failure or any other exception closes the stream;
                    // ObjectDisposedException above is swallowed without closing.
                    this.Close();
                }
                catch (Exception)
                {
                    this.Close();
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int cap)
        {
            if (this.btSocket != null && this.btSocket.IsConnected)
            {
                int index = offset;
                try
                {
                    // cap is compared against the buffer index, not a count, so it is an end
                    // position: offset 4 and cap 10 copy at most 6 bytes. The loop also stops as
                    // soon as no byte is available.
                    while (this.btSocket.IsConnected && index < cap && this.btSocket.InputStream.IsDataAvailable())
                    {
                        buffer[index++] = (byte)this.btSocket.InputStream.ReadByte();
                    }
                    // Returns the bytes copied, which is 0 when nothing was waiting.
                    return index - offset;
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Java.IO.IOException)
                {
                    this.Close();
                }
                catch (Exception)
                {
                    this.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// The Address argument is not stored.
        /// </summary>
        public AndroidBluetoothStream(long Address, BluetoothDevice btDevice, BluetoothSocket btSocket)
        {
            this.btDevice = btDevice;
            this.btSocket = btSocket;
        }

        public BluetoothDevice btDevice;

        public BluetoothSocket btSocket;
    }
}
