using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace WELVAVEX.Api {
    // CASSY Buffer is basically a simple Byte builder for supplying and accessing data sent between a CASSY
    // and the computer used as control device. The overall purpose of this class is to decrease the number
    // of slow USB/Bluetooth/LAN<->device<->software packet transfers needed by combining the device control
    // and communication messages into the smallest number of packets possible.
    public class CASSYBuffer : IDisposable {
        private CASSY cassy;
        private byte[] inputBuffer;
        private byte[] outputBuffer;
        private int inputBufferSize;
        private int outputBufferSize;
        private readonly byte[] codes = new byte[] { 0x00, 0xFF, 0xFE, 0xFC, 0xF8, 0xF0, 0xE0, 0xC0, 0x80 };
        private bool mutexDisposed;

        // Number of bytes currently held in the reception buffer
        public int InputBufferSize {
            get {
                return inputBufferSize;
            }
        }

        // Generate the output buffer of the specified type and of the specified maximum size
        public CASSYBuffer(CASSY cassy, int command, int answerSize) {
            this.cassy = cassy;
            try {
                // Either failure sets mutexDisposed, which makes every Send return false without
                // writing.
                cassy.Mutex.WaitOne();
            } catch (ObjectDisposedException) {
                mutexDisposed = true;
            } catch (AbandonedMutexException) {
                mutexDisposed = true;
            }
            inputBuffer = new Byte[answerSize];
            // Appends do not check capacity, so the whole escaped packet must fit in 10000 bytes
            // or the next add throws.
            outputBuffer = new Byte[10000];
            // Every packet opens with 0x1B, then the device address code (codes[0] is 0x00, used
            // for broadcast), then the command byte. A device index out of range, which Send
            // refuses, takes codes[0], so the buffer still exists to release the mutex.
            outputBuffer[outputBufferSize++] = 0x1B;
            outputBuffer[outputBufferSize++] = cassy.Index >= 0 && cassy.Index < codes.Length ? codes[cassy.Index] : codes[0];
            outputBuffer[outputBufferSize++] = (byte)command;
            // A command byte of 0x1B is doubled, like any 0x1B added later, so it cannot be
            // confused with the 0x1B that opens a packet.
            if (command == 0x1B) {
                outputBuffer[outputBufferSize++] = 0x1B;
            }
        }

        // Sets the mutual exclusion mutex handle to finished allowing another device access to the CASSY
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Sets the mutual exclusion mutex handle to finished allowing another device access to the CASSY
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                try {
                    cassy.Mutex.ReleaseMutex();
                } catch (ObjectDisposedException) {
                }
            }
        }

        #region Read and Write Functions
        // Read any data from the port as sent by CASSY into the reception buffer
        public bool Read() {
            int bytesRead = cassy.Read(inputBuffer, inputBufferSize, inputBuffer.Length - inputBufferSize);
            inputBufferSize += bytesRead;
            return (bytesRead > 0);
        }

        // Resets the buffer at the expense of losing all data stored in the current reception buffer
        public void Reset(int maxBufferSize) {
            inputBuffer = new byte[maxBufferSize];
            inputBufferSize = 0;
        }

        // Remove the specified number of bytes from the reception buffer after they have been processed
        public void Flush(int count) {
            // count must not exceed InputBufferSize; the unprocessed tail moves to the front.
            for (int i = 0; i < inputBufferSize - count; i++) {
                inputBuffer[i] = inputBuffer[i + count];
            }
            inputBufferSize -= count;
        }

        // Send out the specified number of bytes in the transmission buffer to the CASSY expecting a long response
        public bool Send(bool toAll) {
            return Send(100, toAll);
        }

        // Send out the specified number of bytes in the transmission buffer to the CASSY expecting a long response
        public bool Send() {
            return Send(100, false);
        }

        // Send out the specified number of bytes in the transmission buffer to the CASSY and wait for a long response
        public bool Send(int maxTime) {
            return Send(maxTime, false);
        }

        // Send out the specified number of bytes in the transmission buffer to the CASSY and wait for a long response
        private bool Send(int maxTime, bool toAll) {
            // Range flags are cleared first so a refused or failed send leaves both false.
            cassy.OverRange = cassy.UnderRange = false;
            // Commands 0x10 and above also need a valid device whose firmware is not in the error
            // state.
            if ((mutexDisposed) || ((cassy.Index < 0) || (cassy.Index > 8)) || (!cassy.IsOpen) || ((outputBuffer[2] >= 0x10) && ((!cassy.Valid) || (cassy.FirmwareStatus == FirmwareStates.Error)))) {
                return false;
            }
            if (toAll) {
                // Broadcast overwrites the address byte with the all-devices code 0x00.
                outputBuffer[1] = 0x00;
            }
            cassy.Write(outputBuffer, outputBufferSize);
            // No reply is awaited for broadcasts or a zero answer size; the short sleep spaces the
            // packets out.
            if ((toAll) || (inputBuffer.Length == 0)) {
                Thread.Sleep(25);
                return true;
            } else {
                switch (cassy.FirstCASSY.Pid) {
                    // Example: 384 bytes adds 384 / 3.84 = 100 ms; the size is capped at 1024, so
                    // at most about 266 ms is added.
                    case Pids.CASSY2: if ((cassy.Index > 1)) { maxTime += (int)(Math.Min(1024, outputBufferSize) / 3.84); } break;
                    case Pids.MobileCASSY: maxTime <<= 1; break;
                }
                if ((cassy.Connection == Connection.Bluetooth) || ((cassy.CASSYClassType != CASSYTypes.CassyLink) && (cassy.FirstCASSY.Connection == Connection.Lan))) { maxTime += 1000; }
                // The extra second for a USB link back from idle is granted once, then the flag is
                // cleared.
                if ((cassy.Connection == Connection.Usb) && (cassy.UsbIdle)) { maxTime += 1000; cassy.UsbIdle = false; }
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // After the timeout passes, one more Read is attempted before giving up; any
                // received byte restarts the clock and clears this flag.
                bool sendLastReceive = false;
                while (inputBufferSize < inputBuffer.Length) {
                    if (Read()) { stopWatch.Reset(); stopWatch.Start(); sendLastReceive = false; } else {
                        if (stopWatch.ElapsedMilliseconds > maxTime) {
                            if (sendLastReceive) { return false; } else { sendLastReceive = true; }
                        }
                    }
                    // A reply whose first byte is 0x00 fails at once.
                    if ((inputBufferSize > 0) && (inputBuffer[0] == 0x00)) { return false; }
                }
                // In the status byte, low 7 bits equal to 2 mean over range and 3 mean under
                // range.
                cassy.OverRange = (inputBuffer[0] & 0x7F) == 0x02;
                cassy.UnderRange = (inputBuffer[0] & 0x7F) == 0x03;
                // The button flag is OR-ed in, so a press stays set until cleared elsewhere.
                cassy.ButtonPressed |= ((inputBuffer[0] & 0x80) == 0x80);
                return true;
            }
        }
        #endregion

        #region Get Functions
        /// <summary>
        /// Values arrive most significant byte first; example: 0x01 0x02 read as Int16 gives 258.
        /// </summary>
        private byte[] ValueToBitConverter(int start, int count) {
            byte[] bytes = new byte[count];
            if (BitConverter.IsLittleEndian) {
                for (int i = 0; i < count; i++) {
                    bytes[i] = inputBuffer[start + count - 1 - i];
                }
            } else {
                for (int i = 0; i < count; i++) {
                    bytes[i] = inputBuffer[start + i];
                }
            }
            return bytes;
        }

        // Get an 8-Bit byte from the input buffer
        public byte GetByte(int index) {
            return inputBuffer[index];
        }

        // Get an 16-Bit word from the input buffer
        public Int16 GetInt16(int index) {
            return BitConverter.ToInt16(ValueToBitConverter(index, 2), 0);
        }

        // Get an unsigned 16-Bit word from the input buffer
        [CLSCompliant(false)]
        public UInt16 GetUInt16(int index) {
            return BitConverter.ToUInt16(ValueToBitConverter(index, 2), 0);
        }

        // Get an 32-Bit word from the input buffer
        public Int32 GetInt32(int index) {
            return BitConverter.ToInt32(ValueToBitConverter(index, 4), 0);
        }

        // Get an unsigned 32-Bit word from the input buffer
        [CLSCompliant(false)]
        public UInt32 GetUInt32(int index) {
            return BitConverter.ToUInt32(ValueToBitConverter(index, 4), 0);
        }

        // Get an 64-Bit word from the input buffer
        public Int64 GetInt64(int index) {
            return BitConverter.ToInt64(ValueToBitConverter(index, 8), 0);
        }

        public String GetString(int index) {
            StringBuilder value = new StringBuilder();
            // Reads up to a 0x00 terminator, one char per byte; a missing terminator runs past the
            // buffer end and throws.
            while (inputBuffer[index] != 0x00) {
                value.Append((char)inputBuffer[index++]);
            }
            return value.ToString();
        }
        #endregion

        #region Add Functions
        /// <summary>
        /// Writes most significant byte first, through AddByte so 0x1B bytes get doubled.
        /// </summary>
        private void BitConverterToValue(byte[] bytes) {
            if (BitConverter.IsLittleEndian) {
                for (int i = bytes.Length - 1; i >= 0; i--) {
                    AddByte(bytes[i]);
                }
            } else {
                for (int i = 0; i < bytes.Length; i++) {
                    AddByte(bytes[i]);
                }
            }
        }

        // Appends an 8-Bit value to the output buffer
        public void AddByte(int value) {
            outputBuffer[outputBufferSize++] = (byte)value;
            if ((byte)value == 0x1B) {
                outputBuffer[outputBufferSize++] = 0x1B;
            }
        }

        // Appends an 16-Bit value to the output buffer
        public void AddInt16(int value) {
            BitConverterToValue(BitConverter.GetBytes((Int16)(value & 0xFFFF)));
        }

        // Appends an 32-Bit value to the output buffer
        public void AddInt32(int value) {
            BitConverterToValue(BitConverter.GetBytes((Int32)(value & 0xFFFFFFFF)));
        }

        // Adds a firmware update package to the output buffer
        public void AddHex(int start, int count, byte[] firmware) {
            // Record layout: count, 16-bit address, type, data, checksum. A negative count sends
            // the whole firmware from offset 0.
            int myStart = count < 0 ? 0 : start;
            // Type 2 for addresses of 65536 and above, 1 for negative ones (sent as address 0),
            // otherwise 0.
            int type = start >= 1 << 16 ? 2 : start < 0 ? 1 : 0;
            if (start < 0) {
                start = 0;
            }
            if (count < 0) {
                count = firmware.Length;
            }
            AddByte(count);
            AddInt16(start);
            AddByte(type);
            // The checksum is the negated sum of all record bytes, and only its low byte is sent.
            // Example: count 2, address 0x0100, type 0, data 0x10 0x20 sums to 51, giving 0xCD.
            int chksum = -count - (start & 0xFF) - (start >> 8) - type;
            for (int i = 0; i < count; i++) {
                AddByte(firmware[myStart + i]);
                chksum -= firmware[myStart + i];
            }
            AddByte(chksum);
        }
        #endregion
    }
}
