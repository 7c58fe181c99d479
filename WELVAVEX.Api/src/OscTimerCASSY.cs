using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace WELVAVEX.Api
{
	/// <summary>
	/// Provides access to all oszilloscope and timer functions of CASSY.
	/// </summary>
	public abstract class OscTimerCASSY : CASSY, ITimer, IOscilloscope
	{
		int nextTxdDelay;
		OscilloscopeStates oscilloscopeStatus;
		double triggerTime;
		double triggerDelay;
		TimerStates timerStatus;
		double canBitTime;
		int canBitCount;
		int canSkipped;
		double[][] timerTimes;
		int[][] timerStarts;
		uint[][] timerOverflows;

		/// <summary>
		/// Initializes a new instance of the <see cref="OscTimerCASSY"/> class. 
		/// </summary>
		/// <param name="container">An <see cref="System.ComponentModel.IContainer"/> to which the new component should be added.</param>
		/// <param name="pid">The product id of the actual device.</param>
		/// <param name="leftCASSY">The preceding CASSY module in a CASSY group. Can be <c>null</c>, if the device is not part of a group.</param>
		/// <param name="indexOffset">The offset of the device within its CASSY group.</param>
		protected OscTimerCASSY(IContainer container, Pids pid, CASSY leftCASSY, int indexOffset)
			: base(container, pid, leftCASSY, indexOffset)
		{
			oscilloscopeStatus = OscilloscopeStates.Stopped;
			timerStatus = TimerStates.Stopped;
			timerTimes = new double[2][];
			timerTimes[0] = new double[2];
			timerTimes[1] = new double[2];
			timerStarts = new int[2][];
			timerStarts[0] = new int[2];
			timerStarts[1] = new int[2];
			timerOverflows = new uint[2][];
			timerOverflows[0] = new uint[2];
			timerOverflows[1] = new uint[2];
		}

		/// <summary>
		/// The start of transmission delay for next command in milliseconds.
		/// </summary>
		[DefaultValue(0), Browsable(false)]
		protected int NextTxdDelay
		{
			get
			{
				return nextTxdDelay;
			}
			set
			{
				nextTxdDelay = value;
			}
		}

		/// <summary>
		/// The status of the oscilloscope.
		/// </summary>
		[Browsable(false)]
		public OscilloscopeStates OscilloscopeStatus
		{
			get
			{
				return oscilloscopeStatus;
			}
		}

		/// <summary>
		/// The actual value of the oscilloscope counter.
		/// </summary>
		[Browsable(false)]
		public int OscilloscopeCounter
		{
			get
			{
				return GetOscilloscopeCounter();
			}
		}

		/// <summary>
		/// The value of the over-sampling counter in the oscilloscope.
		/// </summary>
		[Browsable(false)]
		public ReadOnlyCollection<int> OscilloscopeCounter2
		{
			get
			{
				return GetOscilloscopeCounter2();
			}
		}

		/// <summary>
		/// The hardware time in seconds of the actual trigger.
		/// </summary>
		[Browsable(false)]
		public double TriggerTime
		{
			get
			{
				return triggerTime;
			}
		}

		/// <summary>
		/// The trigger delay of the oscilloscope.
		/// </summary>
		[Browsable(false)]
		public double TriggerDelay
		{
			get
			{
				return triggerDelay;
			}
		}

		/// <summary>
		/// The status of the timer.
		/// </summary>
		[Browsable(false)]
		public TimerStates TimerStatus
		{
			get
			{
				return timerStatus;
			}
		}

		/// <summary>
		/// The length of a CAN bit in seconds.
		/// </summary>
		[Browsable(false)]
		public double CanBitTime
		{
			get
			{
				return canBitTime;
			}
		}

		/// <summary>
		/// The received bit count in the last CAN bus inquiry.
		/// </summary>
		[Browsable(false)]
		public int CanBitCount
		{
			get
			{
				return canBitCount;
			}
		}

		/// <summary>
		/// The number of skipped bits in the last CAN bus inquiry.
		/// </summary>
		[Browsable(false)]
		public int CanSkipped
		{
			get
			{
				return canSkipped;
			}
		}

		/// <summary>
		/// Resets and configures the oscilloscope with trigger values.
		/// </summary>
		/// <param name="dt">The time between measurements in seconds.</param>
		/// <param name="count">The trigger position in the measured data (a negative value indicates a delay).</param>
		/// <param name="trigger">The trigger mode.</param>
		/// <param name="value">The trigger value.</param>
		public virtual void ResetOscilloscope(double dt, int count, TriggerBits trigger, int value)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 26, 1))
			{
				// The sample interval goes out in units of 10 µs as a signed 16-bit value, e.g. dt
				// = 0.0005 s is sent as 50.
				buffer.AddInt16((int)Math.Round(100000.0 * dt));
				buffer.AddInt16(count);
				buffer.AddByte((int)trigger);
				buffer.AddInt16(value);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.OscilloscopeError);
			}
			// CASSY Power and CASSY Profi have a trigger delay
			switch (CASSYClassType)
			{
				case CASSYTypes.Power:
					// Power's delay depends on dt: below 50 µs it is -40 µs, otherwise -50 µs; the
					// value is negative because the trigger is seen late.
					triggerDelay = (dt < 0.00005 ? -0.00004 : -0.00005);
					break;
				case CASSYTypes.Profi:
					triggerDelay = -0.0002;
					break;
				default:
					triggerDelay = 0.0;
					break;
			}
			// Below 20 µs per sample the next command gets a 5 ms transmit delay;
			// StartOscilloscope applies it and a stop clears it again.
			if (dt < 0.00002)
				NextTxdDelay = 5;
		}

		/// <summary>
		/// Resets and configures the over-sampling oscilloscope with trigger values.
		/// </summary>
		/// <param name="dt">The time between measurements in seconds.</param>
		/// <param name="sum">The number of values summed up per measurement.</param>
		/// <param name="preCount">The number of values before the trigger.</param>
		/// <param name="postCount">The number of values after the trigger.</param>
		/// <param name="mask">The channels to measure.</param>
		/// <param name="trigger">The trigger mode.</param>
		/// <param name="value">The trigger value.</param>
		public void ResetOscilloscope2(double dt, int sum, int preCount, int postCount, OscilloscopeChannels mask, TriggerBits trigger, int value)
		{
			triggerDelay = 0.0;
			using (CASSYBuffer buffer = new CASSYBuffer(this, 112, 1))
			{
				// Unlike ResetOscilloscope, this variant sends the interval in microseconds as a
				// 32-bit value, e.g. dt = 0.0005 s is sent as 500.
				int time = (int)Math.Round(1000000.0 * dt);
				buffer.AddInt32(time);
				buffer.AddInt16(sum);
				buffer.AddInt32(preCount);
				buffer.AddInt32(postCount);
				buffer.AddByte((int)mask);
				buffer.AddByte((int)trigger);
				buffer.AddInt16(value);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.OscilloscopeError);
			}
		}

		/// <summary>
		/// Arms the oscilloscope to capture new values.
		/// </summary>
		/// <param name="all">
		/// <para>A value indicating whether all modules in a CASSY group are armed simutaneously.</para>
		/// </param>
		public void StartOscilloscope(bool all)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 27, 1))
			{
				if (!buffer.Send(all))
					throw new CASSYException(Properties.Resources.OscilloscopeError);
				oscilloscopeStatus = OscilloscopeStates.TriggerWaiting;
				// The delay chosen in ResetOscilloscope only takes effect from arming onward, so
				// the device is not slowed down before a capture runs.
				TxdDelay = NextTxdDelay;
			}
		}

		/// <summary>
		/// Stops the oscilloscope.
		/// </summary>
		/// <param name="all">
		/// A value indicating whether all modules in a CASSY group should be stopped.
		/// </param>
		public void StopOscilloscope(bool all)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 28, 1))
			{
				if (!buffer.Send(all))
					throw new CASSYException(Properties.Resources.OscilloscopeError);
				// The delay is cleared only on a real transition, so repeated stops leave a
				// pending NextTxdDelay untouched while already stopped.
				if (OscilloscopeStatus != OscilloscopeStates.Stopped)
				{
					oscilloscopeStatus = OscilloscopeStates.Stopped;
					TxdDelay = NextTxdDelay = 0;
				}
			}
		}

		int GetOscilloscopeCounter()
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 29, 4))
			{
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.OscilloscopeError);
				// Every counter poll refreshes the cached status, which is how a finished capture
				// is noticed and the transmit delay is dropped.
				oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
				if (OscilloscopeStatus == OscilloscopeStates.Stopped)
					TxdDelay = NextTxdDelay = 0;
				return buffer.GetInt16(2);
			}
		}

		ReadOnlyCollection<int> GetOscilloscopeCounter2()
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 113, 18))
			{
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.OscilloscopeError);
				oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
				return new ReadOnlyCollection<int>(new int[] { buffer.GetInt32(2), buffer.GetInt32(6), buffer.GetInt32(10), buffer.GetInt32(14) });
			}
		}

		/// <summary>
		/// Reads the oscilloscope status and the trigger time.
		/// </summary>
		public void SetOscilloscopeStatusAndTimes()
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 116, 6))
			{
				if (buffer.Send())
				{
					oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
					// Trigger time ticks are 0.25 µs, so a raw count of 4000000 is 1 s.
					triggerTime = buffer.GetUInt32(2) * 0.00000025;
					if (OscilloscopeStatus == OscilloscopeStates.Stopped)
						TxdDelay = NextTxdDelay = 0;
				}
				else
				{
					// If this status request is refused, the older counter request is tried for
					// the status; if that fails too, the scope is treated as stopped.
					try
					{
						GetOscilloscopeCounter();
					}
					catch (CASSYException)
					{
						oscilloscopeStatus = OscilloscopeStates.Stopped;
					}
					triggerTime = 0.0;
				}
			}
		}

		/// <summary>
		/// Reads the oscilloscope status, the trigger time and the trigger delay from an over-sampled oscilloscope measurement.
		/// </summary>
		public void SetOscilloscopeStatusAndTimes2()
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 117, 12))
			{
				if (buffer.Send())
				{
					oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
					// The over-sampling device counts a 64-bit time at 72 MHz, e.g. 72000000 ticks
					// is 1 s.
					triggerTime = buffer.GetInt64(2) / 72000000.0;
					// The reported delay is in microseconds and replaces the zero set in
					// ResetOscilloscope2.
					triggerDelay = buffer.GetUInt16(10) / 1000000.0;
				}
				else
				{
					oscilloscopeStatus = OscilloscopeStates.Stopped;
					triggerTime = 0.0;
					triggerDelay = 0.0;
				}
			}
		}

		/// <summary>
		/// Sends the trim for an over-sampled oscilloscope measurement.
		/// </summary>
		/// <param name="ab">The input, 0 for AB1 and 1 for AB2.</param>
		/// <param name="range">The input range to measure with.</param>
		/// <param name="dt">The time between measurements in seconds.</param>
		public void TrimOscilloscopeArray2(int ab, CASSYRanges range, double dt)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 118 + (ab & 1), 2))
			{
				buffer.AddByte((int)range);
				buffer.AddInt32((int)Math.Round(1000000.0 * dt));
				if (buffer.Send())
					oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
			}
		}

		/// <summary>
		/// Gets an oscilloscope measurement.
		/// </summary>
		/// <param name="ab">The input, 0 for AB1 and 1 for AB2.</param>
		/// <param name="start">The start trigger position in the measured data.</param>
		/// <param name="count">The number of values to read.</param>
		/// <param name="delta">The difference between the indices of the values read.</param>
		/// <returns>A buffer containing the decoded values.</returns>
		public short[] GetOscilloscopeArray(int ab, int start, int count, int delta)
		{
			// Bit 0 of ab picks command 30 or 31; bit 1 adds 80, giving 110 or 111, so ab values 2
			// and 3 reach a further command pair.
			using (CASSYBuffer buffer = new CASSYBuffer(this, 30 + (ab & 1) + 40 * (ab & 2), 2))
			{
				buffer.AddInt16(start);
				buffer.AddInt16(count);
				buffer.AddInt16(delta);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.OscilloscopeError);
				oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
				if (oscilloscopeStatus == OscilloscopeStates.Stopped)
					TxdDelay = NextTxdDelay = 0;
				// Bluetooth and LAN share the longer 1 s idle timeout in the decoder, as both are
				// slow links.
				return DecodeOscilloscopeArray(buffer, count, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		/// <summary>
		/// Gets an over-sampled oscilloscope measurement.
		/// </summary>
		/// <param name="ab">The input, 0 for AB1 and 1 for AB2.</param>
		/// <param name="range">The input range to measure with.</param>
		/// <param name="skip">The number of values to skip.</param>
		/// <param name="count">The number of values to read.</param>
		/// <returns>A buffer containing the decoded values.</returns>
		public short[] GetOscilloscopeArray2(int ab, CASSYRanges range, int skip, int count)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 114 + (ab & 1), 2))
			{
				buffer.AddByte((int)range);
				buffer.AddInt32(skip);
				buffer.AddInt32(count);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.OscilloscopeError);
				oscilloscopeStatus = (OscilloscopeStates)buffer.GetByte(1);
				return DecodeOscilloscopeArray(buffer, count, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		/// <summary>
		/// Decodes the compressed sample stream: full 13-bit values, 7-bit deltas and paired 3-bit
		/// deltas, all added to the last absolute value, until the stop byte 0x20 arrives.
		/// </summary>
		static short[] DecodeOscilloscopeArray(CASSYBuffer buffer, int count, bool bluetooth)
		{
			// decode data
			Stopwatch watch1 = new Stopwatch();
			watch1.Start();
			int i = 0;
			int j = 0;
			int segment = 0;
			bool timeout = false;
			bool finished = false;
			short[] result = new short[count];
			// Input is read in blocks of up to 16384 bytes; i indexes the current block.
			buffer.Reset(16384);
			do
			{
				if (buffer.Read())
				{
					try
					{
						int l;
						do
						{
							l = j;
							// DIRECT PACKAGE
							if ((buffer.GetByte(i) & 0xE0) == 0x00)
							{
								// A direct value needs two bytes; if only one is left the inner
								// loop ends with j unchanged and waits for the next read.
								if (i + 1 < buffer.InputBufferSize)
								{
									// 13 BIT VALUE
									segment = buffer.GetInt16(i);
									i = i + 2;
									// Bit 12 is the sign of the 13-bit value, so 0x1FFF extends to
									// -1 and 0x0FFF stays 4095.
									if ((segment & 0x1000) == 0x1000)
										segment |= unchecked((int)0xFFFFE000);
									result[j++] = (short)segment;
								}
							}
							else
								// EXTENDED PACKAGE
								if ((buffer.GetByte(i) & 0x80) == 0x80)
								{
									// 7 BIT INCREMENT
									int inc = buffer.GetByte(i++) & 0x7F;
									// Bit 6 is the sign of the 7-bit increment, so 0x7F adds -1
									// and 0x3F adds 63.
									if ((inc & 0x40) == 0x40)
										inc |= unchecked((int)0xFFFFFF80);
									result[j++] = (short)(segment += inc);
								}
								else
									// CONTINUATION PACKAGE
									if ((buffer.GetByte(i) & 0xC0) == 0x40)
									{
										// TWO 3 BIT INCREMENTS
										int inc = (buffer.GetByte(i) & 0x3F) >> 3;
										if ((inc & 0x04) == 0x04)
											inc |= unchecked((int)0xFFFFFFF8);
										result[j++] = (short)(segment += inc);
										inc = buffer.GetByte(i++) & 0x07;
										if ((inc & 0x04) == 0x04)
											inc |= unchecked((int)0xFFFFFFF8);
										result[j++] = (short)(segment += inc);
									}
									else
										// STOP PACKAGE
										finished = buffer.GetByte(i) == 0x20;
						}
						while (i < buffer.InputBufferSize && j != l);
						// Each block received restarts the idle timer, so the timeout only
						// measures silence between blocks.
						watch1.Reset();
						watch1.Start();
						timeout = false;
					}
					// too few bytes in response
					catch (IndexOutOfRangeException)
					{
						// An index past the block or past count is reported as a transmission
						// error rather than a bare index exception.
						throw new CASSYException(Properties.Resources.TransmissionError);
					}
				}
				else
					if (watch1.ElapsedMilliseconds > (bluetooth ? 1000 : 50))
					{
						// Silence must exceed the limit twice before the transfer fails: 50 ms on
						// cable, 1 s on Bluetooth or LAN.
						if (timeout)
							throw new CASSYException(Properties.Resources.TransmissionError);
						else
							timeout = true;
					}
			}
			while (!finished);
			// truncate to the number of values decoded
			short[] result2 = new short[j];
			Array.Copy(result, result2, j);
			return result2;
		}

		/// <summary>
		/// Determines whether a timer input is high.
		/// </summary>
		/// <param name="ab">The input among A and B, 0 for A and 1 for B.</param>
		/// <param name="ef">The flag among E and F.</param>
		/// <returns>A value indicating whether the state of E or F for A or B is high.</returns>
		public bool GetTimerInput(int ab, int ef)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 32 + (ab & 1), 2))
			{
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.InvalidInput, ab);
				// ef picks the bit in the status byte, 0 for E and 1 for F.
				return (buffer.GetByte(1) & (1 << ef)) != 0;
			}
		}

		/// <summary>
		/// Resets and configures the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="mode">The timer operation mode.</param>
		/// <param name="run">A value indicating whether the timer should run continuously until explicitly stopped.</param>
		/// <param name="gateTime">The gate time in seconds in timer mode <see cref="TimerModes.Counter"/> <see cref="TimerModes.Mca"/>,
		/// or <see cref="TimerModes.GMCoincidence"/>, the sample time in seconds in timer mode <see cref="TimerModes.RecorderUS"/>, else ignored.</param>
		/// <param name="count">The number of records to save in timer modes <see cref="TimerModes.Recorder"/>,
		/// <see cref="TimerModes.RecorderE"/>, <see cref="TimerModes.RecorderF"/>, <see cref="TimerModes.Lin"/>,
		/// <see cref="TimerModes.RecorderUS"/> and <see cref="TimerModes.Can"/>, else ignored.</param>
		/// <param name="eEdge">The E input edge to trigger on.</param>
		/// <param name="fEdge">The F input edge to trigger on.</param>
		public void ResetTimer(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge)
		{
			// Both E and F unwrap state for this input is cleared, so times from a new run do not
			// inherit old overflow counts.
			timerTimes[ab & 1][0] = timerTimes[ab & 1][1] = 0.0;
			timerStarts[ab & 1][0] = timerStarts[ab & 1][1] = 0;
			timerOverflows[ab & 1][0] = timerOverflows[ab & 1][1] = 0;
			using (CASSYBuffer buffer = new CASSYBuffer(this, 34 + (ab & 1), 1))
			{
				// Bit 7 of the mode byte carries the continuous-run flag.
				buffer.AddByte((int)mode | (run ? 128 : 0));
				switch (mode)
				{
					case TimerModes.Counter:
					case TimerModes.Mca:
					case TimerModes.GMCoincidence:
						// Gate time is sent in units of 10 ms, e.g. 1.5 s is sent as 150.
						buffer.AddInt32((int)Math.Round(gateTime * 100.0));
						break;
					case TimerModes.Recorder:
					case TimerModes.RecorderE:
					case TimerModes.RecorderF:
					case TimerModes.Lin:
						buffer.AddInt16(count);
						buffer.AddByte((int)eEdge);
						buffer.AddByte((int)fEdge);
						break;
					case TimerModes.RecorderUS:
						buffer.AddInt16(count);
						// Here the sample time fits in one byte of 10 ms units, so at most 2.55 s
						// can be sent.
						buffer.AddByte((int)Math.Round(gateTime * 100.0));
						buffer.AddByte((int)eEdge);
						break;
					case TimerModes.Can:
						buffer.AddInt16(count);
						buffer.AddByte((int)eEdge);
						buffer.AddByte(0);
						// CAN mode sets a 5 ms transmit delay for later commands; it takes effect
						// now only when run is set, otherwise when StartTimer is called.
						NextTxdDelay = 5;
						break;
					default:
						// Unused modes still send four padding bytes so the command length stays
						// the same.
						buffer.AddInt16(0);
						buffer.AddInt16(0);
						break;
				}
				// The send is given a 200 ms allowance, longer than the default, for the timer
				// reset.
				if (!buffer.Send(200))
					throw new CASSYException(Properties.Resources.TimerError);
				if (run)
					TxdDelay = NextTxdDelay;
			}
		}

		/// <summary>
		/// Resets and configures the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="mode">The timer operation mode.</param>
		/// <param name="run">A value indicating whether the timer should run continuously until explicitly stopped.</param>
		/// <param name="gateTime">The gate time in seconds in timer mode <see cref="TimerModes.Counter"/> <see cref="TimerModes.Mca"/>,
		/// or <see cref="TimerModes.GMCoincidence"/>, the sample time in seconds in timer mode <see cref="TimerModes.RecorderUS"/>, else ignored.</param>
		/// <param name="count">The number of records to save in timer modes <see cref="TimerModes.Recorder"/>,
		/// <see cref="TimerModes.RecorderE"/>, <see cref="TimerModes.RecorderF"/>, <see cref="TimerModes.Lin"/>,
		/// <see cref="TimerModes.RecorderUS"/> and <see cref="TimerModes.Can"/>, else ignored.</param>
		/// <param name="eEdge">The E input edge to trigger on.</param>
		/// <param name="fEdge">The F input edge to trigger on.</param>
		public void ResetTimer2(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge)
		{
			timerTimes[ab & 1][0] = timerTimes[ab & 1][1] = 0.0;
			timerStarts[ab & 1][0] = timerStarts[ab & 1][1] = 0;
			timerOverflows[ab & 1][0] = timerOverflows[ab & 1][1] = 0;
			using (CASSYBuffer buffer = new CASSYBuffer(this, 120 + (ab & 1), 1))
			{
				buffer.AddByte((int)mode | (run ? 128 : 0));
				switch (mode)
				{
					case TimerModes.Counter:
					case TimerModes.Mca:
					case TimerModes.GMCoincidence:
						// This variant uses a 32-bit count, so the gate-time case pads with two
						// bytes to keep the same length as the others.
						buffer.AddInt32((int)Math.Round(gateTime * 100.0));
						buffer.AddByte(0);
            buffer.AddByte(0);
						break;
					case TimerModes.Recorder:
					case TimerModes.RecorderE:
					case TimerModes.RecorderF:
					case TimerModes.Lin:
						buffer.AddInt32(count);
						buffer.AddByte((int)eEdge);
						buffer.AddByte((int)fEdge);
						break;
					case TimerModes.RecorderUS:
						buffer.AddInt32(count);
						buffer.AddByte((int)Math.Round(gateTime * 100.0));
						buffer.AddByte((int)eEdge);
						break;
					case TimerModes.Can:
						buffer.AddInt32(count);
						buffer.AddByte((int)eEdge);
						buffer.AddByte(0);
						break;
					default:
						buffer.AddInt32(0);
						buffer.AddInt16(0);
						break;
				}
				if (!buffer.Send(200))
					throw new CASSYException(Properties.Resources.TimerError);
			}
		}
		
		/// <summary>
		/// Configures coincidence MCA on the shared timer reset command. e1 and e2 go out divided
		/// by 8, so 100 is sent as 12; dt1 and dt2 are sent as single bytes.
		/// </summary>
		public void ResetMcaCoincidenceTimer(int ab, int e1, int e2, int dt1, int dt2)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 34 + (ab & 1), 1))
			{
				buffer.AddByte((int)TimerModes.McaCoincidence);
				buffer.AddByte(e1 / 8);
				buffer.AddByte(e2 / 8);
				buffer.AddByte(dt1);
				buffer.AddByte(dt2);
				if (!buffer.Send(200))
					throw new CASSYException(Properties.Resources.TimerError);
			}
		}

		/// <summary>
		/// Starts the timer.
		/// </summary>
		/// <param name="all">A value indicating whether all modules in a CASSY group should be started.</param>
		public void StartTimer(bool all)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 37, 1))
			{
				if (!buffer.Send(all))
					throw new CASSYException(Properties.Resources.TimerError);
				// Applies any pending delay, such as the 5 ms set for CAN mode, while the timer
				// runs.
				TxdDelay = NextTxdDelay;
			}
		}

		/// <summary>
		/// Stops the timer.
		/// </summary>
		/// <param name="all">A value indicating whether all modules in a CASSY group should be stopped.</param>
		public void StopTimer(bool all)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 38, 1))
			{
				if (!buffer.Send(all))
					throw new CASSYException(Properties.Resources.TimerError);
				if (TimerStatus != TimerStates.Stopped)
				{
					timerStatus = TimerStates.Stopped;
					TxdDelay = NextTxdDelay = 0;
				}
			}
		}

		/// <summary>
		/// Gets the counter from the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <returns>The counter from the value retrieved.</returns>
		/// <remarks>
		/// The status of the timer is read as well. It is valid in <see cref="TimerModes.Counter"/>, <see cref="TimerModes.Mca"/>, or
		/// <see cref="TimerModes.GMCoincidence"/> timer mode only, otherwise it is set to <see cref="TimerStates.Invalid"/>.
		/// </remarks>
		[CLSCompliant(false)]
		public TimerCounter GetTimerCounter(int ab)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 39 + (ab & 1), 11))
			{
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.TimerError);
				// Byte 1 holds the mode the device is actually running; the status only counts as
				// valid for the counting modes.
				switch ((TimerModes)buffer.GetByte(1))
				{
					case TimerModes.Counter:
					case TimerModes.Mca:
					case TimerModes.GMCoincidence:
						timerStatus = (TimerStates)buffer.GetByte(2);
						break;
					default:
						timerStatus = TimerStates.Invalid;
						break;
				}
				// The first field is in 10 ms units, e.g. 250 is 2.5 s.
				return new TimerCounter(buffer.GetUInt32(3) / 100.0, buffer.GetUInt32(7));
			}
		}

		/// <summary>
		/// Gets the timer record counter from the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <returns>The timer record counter retrieved.</returns>
		/// <remarks>
		/// The status of the timer is read as well. It is valid in <see cref="TimerModes.Recorder"/>, <see cref="TimerModes.RecorderE"/>,
		/// <see cref="TimerModes.RecorderF"/>, <see cref="TimerModes.RecorderUS"/>, <see cref="TimerModes.Can"/> or
		/// <see cref="TimerModes.Lin"/> timer mode only, otherwise it is set to <see cref="TimerStates.Invalid"/>.
		/// </remarks>
		public TimerRecorder GetTimerRecorder(int ab)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 39 + (ab & 1), 11))
			{
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.TimerError);
				switch ((TimerModes)buffer.GetByte(1))
				{
					case TimerModes.Recorder:
					case TimerModes.RecorderE:
					case TimerModes.RecorderF:
					case TimerModes.RecorderUS:
					case TimerModes.Can:
					case TimerModes.Lin:
						timerStatus = (TimerStates)buffer.GetByte(2);
						break;
					default:
						timerStatus = TimerStates.Invalid;
						break;
				}
				// Recorder time ticks are 0.25 µs, the same as the oscilloscope trigger time.
				return new TimerRecorder(buffer.GetUInt32(3) * 0.00000025, buffer.GetInt16(7), buffer.GetInt16(9));
			}
		}

		/// <summary>
		/// Gets the hardware time and the latest value from the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <returns>The hardware time and the latest value retrieved.</returns>
		/// <remarks>
		/// The status of the timer is read as well. It is valid in <see cref="TimerModes.Bmw"/> or <see cref="TimerModes.RotMot"/> timer
		/// mode only, otherwise it is set to <see cref="TimerStates.Invalid"/>.
		/// </remarks>
		public TimerBmw GetTimerBmw(int ab)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 39 + (ab & 1), 11))
			{
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.TimerError);
				TimerModes mode = (TimerModes)buffer.GetByte(1);
				if (mode == TimerModes.Bmw || mode == TimerModes.RotMot)
					timerStatus = (TimerStates)buffer.GetByte(2);
				else
					timerStatus = TimerStates.Invalid;
				// The 32-bit tick count wraps every 2^32 × 0.25 µs = 1073.741824 s, so past wraps
				// are added back from the stored overflow count.
				double hardwareTime = (buffer.GetUInt32(3) + timerOverflows[ab & 1][0] * ((double)(1 << 16)) * ((double)(1 << 16))) * 0.00000025;
				// A time lower than the last one means one more wrap. This only holds if the input
				// is read at least once per wrap period.
				if (hardwareTime < timerTimes[ab & 1][0])
				{
					// hardware time counter has wrapped around
					timerOverflows[ab & 1][0]++;
					hardwareTime += 1073.741824;
				}
				timerTimes[ab & 1][0] = hardwareTime;
				double value = buffer.GetInt32(7);
				// Mode 2 values are divided by 1000; other modes are scaled by 0.18.
				if (buffer.GetByte(1) == 2)
					value /= 1000.0;
				else
					value *= 0.18;
				return new TimerBmw(hardwareTime, value);
			}
		}

		/// <summary>
		/// Gets an array of timer records from the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="ef">The timer input among E and F.</param>
		/// <param name="start">The index of the first record retrieved.</param>
		/// <param name="count">The number of records retrieved.</param>
		/// <returns>A buffer containing the array of timer records.</returns>
		/// <remarks>
		/// Before reading the records, the status of the timer is read.
		/// </remarks>
		public TimerRecord[] GetTimerArray(int ab, int ef, int start, int count)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 41 + (ab & 1), 2))
			{
				buffer.AddByte(ef);
				buffer.AddInt16(start);
				buffer.AddInt16(count);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.TimerError);
				timerStatus = (TimerStates)buffer.GetByte(1);
				// The resolution is 0.25 µs per tick here and 1/72 µs for GetTimerArray2.
				return DecodeTimerArray(buffer, ab, ef, start, count, 0.00000025, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		/// <summary>
		/// Gets an array of timer records from the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="ef">The timer input among E and F.</param>
		/// <param name="count">The number of records retrieved.</param>
		/// <returns>A buffer containing the array of timer records.</returns>
		/// <remarks>
		/// Before reading the records, the status of the timer is read.
		/// </remarks>
		public TimerRecord[] GetTimerArray2(int ab, int ef, int count)
		{
			using (CASSYBuffer buffer = new CASSYBuffer(this, 122 + (ab & 1), 2))
			{
				buffer.AddByte(ef);
				buffer.AddInt16(count);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.TimerError);
				timerStatus = (TimerStates)buffer.GetByte(1);
				return DecodeTimerArray(buffer, ab, ef, 0, count, 1.0 / 72000000.0, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		/// <summary>
		/// Decodes 5-byte edge records into absolute times and keeps per-input, per-edge wrap state
		/// between calls, so consecutive reads continue one timeline.
		/// </summary>
		TimerRecord[] DecodeTimerArray(CASSYBuffer buffer, int ab, int ef, int start, int count, double resolution, bool bluetooth)
		{
			// decode data
			if (start == 0)
			{
				timerTimes[ab & 1][ef & 1] = 0.0;
				timerStarts[ab & 1][ef & 1] = 0;
				timerOverflows[ab & 1][ef & 1] = 0;
			}
			Stopwatch watch1 = new Stopwatch();
			watch1.Start();
			int i = 0;
			int j = 0;
			bool timeout = false;
			bool finished = false;
			// Wraps are only counted when reading continues at or past the last record read; a
			// reread of earlier records must not count the same wrap again.
			bool frames = start >= timerStarts[ab & 1][ef & 1];
			TimerRecord[] result = new TimerRecord[count];
			buffer.Reset(16384);
			do
			{
				if (buffer.Read())
				{
					try
					{
						int l;
						do
						{
							l = j;
							// DOUBLE PACKAGE
							if (i + 4 < buffer.InputBufferSize)
							{
								// The low seven bits hold the edge code minus one; bit 7 flags an
								// extended record with a 4-byte absolute overflow count before the
								// time.
								TimerEdges edge = (TimerEdges)((buffer.GetByte(i) & 0x7F) + 1);
								if ((buffer.GetByte(i) & 0x80) != 0)
								{
									// An extended record needs nine bytes; if they are not all in
									// the block, decoding of the block stops at this record.
									if (i + 8 >= buffer.InputBufferSize)
										break;
									timerOverflows[ab & 1][ef & 1] = buffer.GetUInt32(i + 1);
									// The overflow count is given outright, so the comparison base
									// is reset so that the next time is not seen as a wrap.
									timerTimes[ab & 1][ef & 1] = 0;
									i += 4;
								}
								double time = buffer.GetUInt32(i + 1) * resolution;
								i += 5;
								if (frames && time < timerTimes[ab & 1][ef & 1])
									timerOverflows[ab & 1][ef & 1]++;
								timerTimes[ab & 1][ef & 1] = time;
								// Absolute time = ticks × resolution + overflows × 2^32 ×
								// resolution, e.g. one wrap at 0.25 µs adds 1073.741824 s.
								result[j++] = new TimerRecord(edge, time + (double)(1L << 32) * resolution * timerOverflows[ab & 1][ef & 1]);
							}
							else
								// STOP PACKAGE
								finished = buffer.GetByte(i) == 0xFF;
						}
						while (i < buffer.InputBufferSize && j != l);
						watch1.Reset();
						watch1.Start();
						timeout = false;
					}
					// too few bytes in response
					catch (IndexOutOfRangeException)
					{
						throw new CASSYException(Properties.Resources.TransmissionError);
					}
				}
				else
					if (watch1.ElapsedMilliseconds > (bluetooth ? 1000 : 50))
					{
						if (timeout)
							throw new CASSYException(Properties.Resources.TransmissionError);
						else
							timeout = true;
					}
			}
			while (!finished);
			TimerRecord[] result2 = new TimerRecord[j];
			Array.Copy(result, result2, j);
			// The next expected start is recorded so a following read from that index counts
			// wraps.
			timerStarts[ab & 1][ef & 1] = start + j;
			return result2;
		}

		/// <summary>
		/// Gets an MCA array from the timer.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="start">The index of the first counter retrieved.</param>
		/// <param name="count">The number of counters retrieved.</param>
		/// <param name="delta">The difference between the indices of adjoining elements in the array.</param>
		/// <param name="sum">The number of counters summed up.</param>
		/// <returns>A buffer containing the MCA array.</returns>
		/// <remarks>
		/// Before reading the array, the status of the timer is read.
		/// </remarks>
		[CLSCompliant(false)]
		public ushort[] GetMcaArray(int ab, int start, int count, int delta, int sum)
		{
			bool bluetooth = Connection == Connection.Bluetooth || Connection == Connection.Lan;
			using (CASSYBuffer buffer = new CASSYBuffer(this, 60 + (ab & 1), 2))
			{
				buffer.AddInt16(start);
				buffer.AddInt16(count);
				buffer.AddInt16(delta);
				buffer.AddByte(sum);
				if (!buffer.Send())
					throw new CASSYException(Properties.Resources.MCAError);
				timerStatus = (TimerStates)buffer.GetByte(1);
				// decode data
				Stopwatch watch1 = new Stopwatch();
				watch1.Start();
				int i = 0;
				int j = 0;
				bool timeout = false;
				bool finished = false;
				ushort[] result = new ushort[count];
				buffer.Reset(16384);
				do
				{
					if (buffer.Read())
					{
						try
						{
							int l;
							do
							{
								l = j;
								// DIRECT PACKAGE
								if ((buffer.GetByte(i) & 0xE0) == 0x00)
								{
									if (i + 1 < buffer.InputBufferSize)
									{
										// Counts in the MCA stream are absolute, not deltas like
										// oscilloscope samples.
										result[j++] = buffer.GetUInt16(i);
										i += 2;
									}
								}
								else
									// EXTENDED PACKAGE
									if ((buffer.GetByte(i) & 0x80) == 0x80)
									{
										// 7 BIT CONTENTS
										result[j++] = (ushort)(buffer.GetByte(i++) & 0x7F);
									}
									else
										// CONTINUATION PACKAGE
										if ((buffer.GetByte(i) & 0xC0) == 0x40)
										{
											// TWO 3 BIT CONTENTS
											result[j++] = (ushort)((buffer.GetByte(i) & 0x3F) >> 3);
											result[j++] = (ushort)(buffer.GetByte(i++) & 0x07);
										}
										else
											// STOP PACKAGE
											finished = buffer.GetByte(i) == 0x20;
							}
							while (i < buffer.InputBufferSize && j != l);
							watch1.Reset();
							watch1.Start();
							timeout = false;
						}
						// too few bytes in response
						catch (IndexOutOfRangeException)
						{
							throw new CASSYException(Properties.Resources.TransmissionError);
						}
					}
					else
						if (watch1.ElapsedMilliseconds > (bluetooth ? 1000 : 50))
						{
							if (timeout)
								throw new CASSYException(Properties.Resources.TransmissionError);
							else
								timeout = true;
						}
				}
				while (!finished);
				// always check all counters were transmitted
				if (j != count)
					throw new CASSYException(Properties.Resources.TransmissionError);
				return result;
			}
		}

		/// <summary>
		/// Gets data from the timer used to read CAN messages.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="offset">The offset in bits from the last start of reception to the chosen id.
		/// It is incremented by the offset returned by CASSY.</param>
		/// <param name="id">The id of a CAN message.</param>
		/// <param name="bits">The number of bits to be retrieved starting at the chosen id.</param>
		/// <returns>A buffer containing the Boolean input values determined from the CAN message.</returns>
		/// <remarks>
		/// Before reading the CAN message, the status of the timer is read. <see cref="CanBitCount"/>,
		/// <see cref="CanBitTime"/> and <see cref="CanSkipped"/> are updated by this call.
		/// </remarks>
		public bool[] FindCanMessage(int ab, ref int offset, int id, int bits)
		{
			bool bluetooth = Connection == Connection.Bluetooth || Connection == Connection.Lan;
			using (CASSYBuffer buffer = new CASSYBuffer(this, 62 + (ab & 1), 9))
			{
				buffer.AddInt16(offset);
				buffer.AddInt16(id);
				buffer.AddByte(bits);
				// These are zeroed before sending, so a failed request leaves no figures from the
				// previous call.
				canBitCount = 0;
				canBitTime = 0;
				canSkipped = 0;
				// Waits up to 500 ms for the reply.
				if (!buffer.Send(500))
					throw new CASSYException(Properties.Resources.CANBusError);
				timerStatus = (TimerStates)buffer.GetByte(1);
				// Any state other than waiting ends the transmit delay set for CAN mode.
				if (TimerStatus != TimerStates.Waiting)
					TxdDelay = NextTxdDelay = 0;
				offset += buffer.GetUInt16(2);
				// receive number in CAN bits
				canBitCount = buffer.GetByte(4);
				// receive average CAN bit length
				if (CanBitCount > 0)
					canBitTime = 0.000001 * buffer.GetUInt16(5) / CanBitCount;
				// receive skipped bits
				canSkipped = buffer.GetUInt16(7);
				// decode data
				Stopwatch watch1 = new Stopwatch();
				watch1.Start();
				int i = 0;
				bool timeout = false;
				bool[] result = new bool[canBitCount];
				buffer.Reset(16384);
				do
				{
					if (buffer.Read())
					{
						int value;
						do
						{
							value = buffer.GetByte(i);
							// Bits are packed most significant first; bits past canBitCount in the
							// last byte are dropped.
							for (int j = 0; j < 8; j++)
								if (8 * i + j < canBitCount)
									result[8 * i + j] = (value & (0x80 >> j)) != 0;
							i++;
						}
						while (i < buffer.InputBufferSize);
						watch1.Reset();
						watch1.Start();
						timeout = false;
					}
					else
						if (watch1.ElapsedMilliseconds > (bluetooth ? 1000 : 50))
						{
							if (timeout)
								throw new CASSYException(Properties.Resources.TransmissionError);
							else
								timeout = true;
						}
				}
				while (i < (CanBitCount + 7) / 8);
				return result;
			}
		}

		/// <summary>
		/// Gets long pulses from the timer used to read LIN messages.
		/// </summary>
		/// <param name="ab">The timer input among A and B, 0 for A and 1 for B.</param>
		/// <param name="offset">The offset in records to start reading from. It is advanced by the records read.</param>
		/// <param name="sync">A value indicating whether a synchronisation mark has been found.</param>
		/// <returns>The times of the records following a synchronisation mark, or an empty array.</returns>
		public double[] FindLinMessage(int ab, ref int offset, ref bool sync)
		{
			int offsetMessage = offset;
			List<double> values = new List<double>();
			int records;
			do
			{
				records = 0;
				// Records are read 20 at a time from input E, paired as start and end of a pulse.
				TimerRecord[] records2 = GetTimerArray(ab, 0, offset, 20);
				for (; records < records2.Length - 1; records += 2)
				{
					double s = records2[records + 1].Time - records2[records].Time;
					// A gap longer than 1000 s breaks the sync.
					if (s > 1000.0)
						sync = false;
					else
					{
						// A pulse of at least 0.55 ms is a sync mark: it ends a collected message
						// or starts a new one.
						if (s >= 0.00055)
						{
							if (sync && values.Count > 0)
							{
								// Offset is advanced only to the sync mark that ends the message,
								// so the next call reads from that mark again.
								offset += records;
								return values.ToArray();
							}
							values.Clear();
							sync = true;
						}
						if (sync)
						{
							values.Add(records2[records].Time);
							values.Add(records2[records + 1].Time);
						}
					}
				}
				offset += records;
			}
			while (records != 0 && offset - offsetMessage <= 100);
			// Sync stays set only if nothing was read, so a later call can carry on from a sync
			// mark already found.
			sync = sync && offset == offsetMessage;
			return new double[0];
		}
	}
}
