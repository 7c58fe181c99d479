/*
 * Wraps a claimed USB interface as a stream of fixed-size packets. Write splits data into packets,
 * and Read hands them out through a one-packet buffer. One in request is kept queued at all times.
 * _Read polls the kernel for a completed request with a non-blocking ioctl, then dequeues it
 * through the hidden UsbRequest.dequeue and queues it again. closeMutex serializes reads, writes
 * and Close.
 */
using System;
using Android.Hardware.Usb;
using Java.Nio;
using Java.Lang.Reflect;
using System.Threading;

using WELVAVEX.Api;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace WELVAVEX.Api.Communication
{
    /// <summary>
    /// Communication implementation for Android
    /// </summary>
    public class AndroidUsbStream: DeviceStream
    {
        /// <summary>
        /// inSize counts the bytes of inReport not yet returned, and inStart is the index of the
        /// next one; when inSize is zero, the next Read fetches a new packet.
        /// </summary>
        int inSize, inStart;
        ByteBuffer inReport, outReport;
        
        
        public UsbDevice device;
        public UsbDeviceConnection connection;
        public UsbRequest inReq, outReq; // in and out endpoints
        int maxPacketLength;
		Method dequeueMethod;
        Stopwatch writeWatch;
        Mutex closeMutex;

        public override bool IsOpen
        {
            get
            {
                return true;
            }
        }

        public UsbDevice Dev { get; private set; }


        #region i/o
        public override void Flush()
        {
            if (IsOpen)
            {
                // Discards only the rest of the current packet; once inSize reaches zero, the loop
                // ends without fetching another.
                var stream = new byte[maxPacketLength];
                while (inSize > 0 && Read(stream, 0, maxPacketLength) > 0) ;
            }
        }
        
        public override void Write(byte[] req, int offset, int count)
        {
			if (IsOpen)
			{
				byte[] segment = new byte[maxPacketLength];	//first byte is length
				
				// An empty write still sends a packet: count becomes 7 and the copy is skipped, so
				// with maxPacketLength 64 the packet has length byte 0 followed by 7 zero bytes.
				bool zeroByte = count == 0;
				if (zeroByte)
					count = 7;
				
		        while (count > 0)
		        {
					int datalen = count;
					int data = 1;
					// When enough bytes remain and the first is itself at least maxPacketLength-1,
					// the whole packet is sent raw with no length byte. Otherwise the payload is
					// capped at maxPacketLength-1 after a length byte. With 64 and 100 bytes
					// starting with 5: length 63 plus 63 bytes, then length 37 plus 37.
					if (count >= (maxPacketLength - 1) && req[offset] >= (maxPacketLength - 1))
					{
						datalen = maxPacketLength;
						data = 0;
					}
					else
					{
						if (datalen > maxPacketLength - 1)
							datalen = maxPacketLength - 1;
						if (zeroByte)
							segment[0] = 0;
						else
							segment[0] = (byte)datalen;
					            
			        }
					for (int i = 0; i < datalen && !zeroByte; i++)
					{
						segment[data + i] = req[offset + i];
					}
					
					offset += datalen;
					count -= datalen;
					
		            // _Write copies only this many bytes into outReport, so the rest of the report
		            // keeps its earlier contents.
		            _Write(segment,datalen + data);
				}
            
            
            
        }
        }
		
        public void _Write(byte[] req, int count)
        {
            for (int i = 0; i < count;i++)
            {
                outReport.Put(i, (sbyte)req[i]);
            }

            if (outReq == null)
                return;

            closeMutex.WaitOne();
            outReq.Queue(outReport, maxPacketLength);
            writeWatch.Reset();
            writeWatch.Start();
            while (connection != null && UnsafeNativeMethods.RequestStatus(connection.FileDescriptor) <= 0 && writeWatch.ElapsedMilliseconds < 100);
            try
            {
                // Errors from dequeue are logged and swallowed, so the mutex is always released
                // afterwards.
                if (dequeueMethod != null)
                    dequeueMethod.Invoke(outReq);
            }
            catch (Exception e)
            {
                Console.WriteLine("The device gone away! Closing ..");
            }
            closeMutex.ReleaseMutex();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = 0;
            if (IsOpen)
            {
                // A new packet is fetched only after the previous one is used up; status 0 means
                // nothing has completed, so Read returns 0 instead of blocking.
                if (inSize == 0)
                {
                    int status = _Read();
                    if (status == 0)
                        return 0;
                    // Byte 0 is the length: 10 gives inSize 10 and inStart 1. A value of
                    // maxPacketLength or more means the whole packet is data from index 0.
                    inSize = (byte)inReport.Get(0);
                    inStart = 1; // note down buffer offset (1 byte length per block)
                    if (inSize >= maxPacketLength)
                    {
                        inSize = maxPacketLength;
                        inStart = 0;
                    }
                }
                n = inSize; // number of bytes left in buffer

                // With inSize 10 and count 4, this call returns 4 bytes and leaves 6 for the next
                // call, starting at index 5.
                if (n > count)
                    n = count; // does the rest fit into count?
                
                if (n > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        buffer[offset + i] = (byte)inReport.Get(inStart + i);
                    }

                    // shift values:
                    inSize -= n;
                    inStart += n;
                }
            }
            return n;
        }

        int _Read()
        {
            closeMutex.WaitOne();
            int status;
            try
            {
                // On a completed request, the in request is dequeued and queued again right away,
                // so one read stays pending.
                status = UnsafeNativeMethods.RequestStatus(connection.FileDescriptor);
                if (status > 0 && inReq != null)
                {
                    dequeueMethod.Invoke(inReq);
                    inReq.Queue(inReport, maxPacketLength);
                }
            }
            finally
            {
                closeMutex.ReleaseMutex();
            }
            return status;
        }
        #endregion


        /// <summary>
        /// Waiting on the mutex lets a running _Read or _Write finish before the requests and the
        /// connection are closed.
        /// </summary>
        public override void Close()
        {
            if (IsOpen)
            {
                // hold for current data to be processed
                closeMutex.WaitOne();

                if (inReq != null)
                    inReq.Close();
                if (outReq != null)
                    outReq.Close();
                
                if (connection != null)
                    connection.Close();

                closeMutex.ReleaseMutex();
            }
        }
        
        
        public AndroidUsbStream (UsbDevice device, UsbDeviceConnection connection, UsbRequest inReq, UsbRequest outReq, int maxPacketLength)  : base()
        {
            this.device = device;
            this.connection = connection;
            this.inReq = inReq;
            this.outReq = outReq;
            this.maxPacketLength = maxPacketLength;
            this.writeWatch = new Stopwatch();
            this.writeWatch.Start();
            this.closeMutex = new Mutex();
            
            inReport = ByteBuffer.Allocate(maxPacketLength);
            outReport = ByteBuffer.Allocate(maxPacketLength);
            
            inReq.Queue(inReport, maxPacketLength); // kicks off usb communication
			
			// look up the hidden dequeue method via reflection
			Java.Lang.Class cls = Java.Lang.Class.ForName("android.hardware.usb.UsbRequest");
			// If the platform has no dequeue method, this throws and the stream is never built.
			dequeueMethod = cls.GetDeclaredMethod("dequeue");
            dequeueMethod.Accessible = true;
			
        }
    }

	/// <summary>
	/// Calls libc directly to reap completed USB requests without blocking.
	/// </summary>
	internal static unsafe class UnsafeNativeMethods
	{
		// _IOW('U', 12, void*)
		const int USBDEVFS_REAPURB = unchecked((int)(((1U << 30) | (85 << 8) | 12 << 0 | (4 << 16)))); // 0x4004550C
		// _IOW('U', 13, void*)
		const int USBDEVFS_REAPURBNDELAY = unchecked((int)(((1U << 30) | (85 << 8) | 13 << 0 | (4 << 16)))); // 0x4004550D

		const int F_GETFL = 3;
		const int F_SETFL = 4;
		const int O_NONBLOCK = 0x0800;

		/// <summary>
		/// The fields are laid out in sequence for the native call; only actualLength and
		/// userContext are read here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct UrbData
		{
			char type;
			char ep;
			public int status;
			uint flags;
			IntPtr ptrToUserspace;
			int bufferLength;
			public int actualLength;
			int startFrame;
			int numPackets;
			int errorCount;
			uint signr;

			public UsbRequest* userContext;
			IntPtr toIsoFrame;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct UsbRequest
		{
			IntPtr dev;
			IntPtr buffer;
			int buffer_length;
			public int actual_length;
			int max_packet_size;
			IntPtr private_data;
			int endpoint;
			IntPtr client_data;
		}

		[DllImport("/system/lib/libc.so")]
		static extern int ioctl(int fd, int mode, UrbData** urb);
		[DllImport("/system/lib/libc.so")]
		static extern int fcntl(int fd, int cmd, int arg);

		public static int RequestStatus(int fd)
		{
			// the System.Runtime.InteropServices.Marshal class would be too slow.
			UrbData* cr;

			// On success, the ioctl stores a pointer to the completed request in cr; a negative
			// result means none has completed, and 0 is returned.
			int n = ioctl(fd, USBDEVFS_REAPURBNDELAY, &cr);

			if (n < 0)
				return 0;

			// The length is copied into the native request through userContext, so a completed
			// zero-length transfer also returns 0.
			var length = (*cr).actualLength;
			(*(*cr).userContext).actual_length = length;
			return length;
		}

		public static void SetNonBlocking(int fd)
		{
			// If the flags cannot be read, the descriptor is left unchanged; otherwise O_NONBLOCK
			// is added to the existing flags.
			int flags = fcntl(fd, F_GETFL, 0);
			if (flags < 0)
				return;

			fcntl(fd, F_SETFL, flags | O_NONBLOCK);
		}
	}
}
