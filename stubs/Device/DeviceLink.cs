// Stand-in link to the simulated device: what is written goes to the device, its answers are read
// back. A device stream reads without blocking, as the library's streams do; a blocking link
// serves a Bluetooth socket.
using System;
using System.Collections.Generic;
using System.Threading;
using WELVAVEX.Api.Communication;

namespace WELVAVEX.Device
{
    public class DeviceLink : DeviceStream
    {
        readonly SimulatedDevice device;
        readonly bool blocking;
        readonly Queue<byte> answers = new Queue<byte>();
        bool open = true;

        public DeviceLink(SimulatedDevice device, bool blocking = false)
        {
            this.device = device;
            this.blocking = blocking;
        }

        public override bool IsOpen { get { return open; } }

        public override void Flush() { }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] answer = device.Receive(buffer, offset, count);
            lock (answers)
            {
                foreach (byte b in answer)
                    answers.Enqueue(b);
                Monitor.PulseAll(answers);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (answers)
            {
                while (blocking && open && answers.Count == 0)
                    Monitor.Wait(answers);
                int n = 0;
                while (n < count && answers.Count > 0)
                    buffer[offset + n++] = answers.Dequeue();
                return n;
            }
        }

        public override void Close()
        {
            lock (answers)
            {
                open = false;
                Monitor.PulseAll(answers);
            }
            base.Close();
        }
    }
}
