/*
 * Raises ThreadedTick from its own background thread at a steady rate. Enabling resets stopEvent
 * and starts a new thread. Disabling clears running and sets stopEvent to wake the waiting thread.
 * The thread keeps a schedule that grows by Interval each pass, so late ticks are caught up with
 * short pauses, each at least MinInterval. The thread reads Interval, MinInterval and
 * PreventStandBy on every pass, while Priority applies only when a thread is created.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using WELVAVEX.Api;

namespace WELVAVEX.Components
{
    /// <summary>Im Gegensatz zur normalen <see cref="Timer"/>-Component, feuert
    /// diese den Event in einem eigenen Hintergrund-Thread.</summary>
    /// <seealso cref="Timer"/>
    public class ThreadedTimer : Component
    {
        bool enabled;
        bool preventStandBy;
        /// <summary>
        /// Last stand-by setting passed to the system, so the call is made only on a change and
        /// always from the timer thread.
        /// </summary>
        bool lastPreventStandBy;
        Thread thread;
        ManualResetEvent stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Volatile because the caller writes it and the timer thread reads it.
        /// </summary>
        volatile bool running;
        IContainer components;

        int interval = 100;
        int minInterval = 5;
        ThreadPriority priority = ThreadPriority.Normal;

        [Description("Intervall zwischen zwei ThreadedTicks in Millisekunden.")]
        [DefaultValue(100)]
        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }

        [DefaultValue(5)]
        [Description("Minimales Intervall, das als Pause zwischen zwei ThreadTicks eingehalten werden muss, um die Reaktionsfähigkeit des Rechners nicht zu sehr einzuschränken.")]
        public int MinInterval
        {
            get
            {
                return minInterval;
            }
            set
            {
                minInterval = value;
            }
        }

        [DefaultValue(false)]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                SetEnabled(value);
            }
        }

        [DefaultValue(false)]
        [Description("Gibt an oder legt fest, ob das System während des ThreadedTimers in den StandBy geschaltet werden dürfen.")]
        public bool PreventStandBy
        {
            get
            {
                return preventStandBy;
            }
            set
            {
                preventStandBy = value;
            }
        }

        [Description("Priorität des ThreadedTimers. Kann nur verändert werden, während Enabled == false.")]
        [DefaultValue(ThreadPriority.Normal)]
        public ThreadPriority Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        public event EventHandler<TimerEventArgs> ThreadedTick;

        public ThreadedTimer()
            : this(null)
        {
        }

        public ThreadedTimer(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            if (container != null)
            {
                container.Add(this);
            }

            InitializeComponent();
        }

        void SetEnabled(bool value)
        {
            if (enabled != value)
            {
                enabled = value;
                if (Enabled)
                {
                    // stopEvent is still set from the last disable; the new thread must wait again.
                    stopEvent.Reset();
                    running = true;
                    thread = new Thread(delegate()
                    {
                        // Target time of the next tick since the thread started. It grows by
                        // Interval on each pass instead of being measured from the end of the
                        // handler.
                        long totalMilliseconds = 0;
                        Stopwatch stopWatch = new Stopwatch();
                        stopWatch.Start();
                        // If Dispose closes stopEvent while the thread still uses it, the
                        // ObjectDisposedException ends the thread quietly.
                        try
                        {
                            // A thread left from before a quick disable and enable ends here.
                            while (running && thread == Thread.CurrentThread)
                            {
                                if (lastPreventStandBy != preventStandBy)
                                    NativeMethods.ThreadPreventStandBy(lastPreventStandBy = preventStandBy);
                                EventHandler<TimerEventArgs> tick = ThreadedTick;
                                // The handler runs on the timer thread and gets the stopwatch time
                                // at the tick.
                                if (tick != null)
                                    tick(this, new TimerEventArgs(stopWatch.ElapsedMilliseconds));
                                long elapsedMilliseconds = stopWatch.ElapsedMilliseconds;
                                // These are read once per pass, so changes apply from the next
                                // wait, and MinInterval is capped at Interval.
                                int myInterval = interval;
                                int myMinInterval = minInterval;
                                if (myMinInterval > myInterval)
                                    myMinInterval = myInterval;
                                totalMilliseconds += myInterval;
                                int waitMilliseconds = (int)(totalMilliseconds - elapsedMilliseconds);
                                // Example with Interval 100 and MinInterval 5: if the target is
                                // 200 ms and the handler ends at 130 ms, the wait is 70 ms. If it
                                // ends at 450 ms, the wait is only 5 ms, and the ticks keep 5 ms
                                // pauses until the schedule is met. More than 10 intervals behind,
                                // the target is pulled up, so it stays at most 10 intervals back.
                                if (waitMilliseconds < myMinInterval)
                                {
                                    if (-waitMilliseconds > 10 * myInterval)
                                        totalMilliseconds = elapsedMilliseconds - 10 * myInterval;
                                    waitMilliseconds = myMinInterval;
                                }
                                // Returns early when a disable sets stopEvent.
                                WELVAVEX.Api.Ports.NativeMethods.WaitForEvent(stopEvent, waitMilliseconds);
                            }
                        }
                        catch (ObjectDisposedException)
                        { }
                    });
                    // Priority is read only here, so a change while running applies at the next
                    // enable.
                    thread.Priority = priority;
                    // A background thread does not keep the process alive.
                    thread.IsBackground = true;
                    thread.Start();
                }
                else
                {
                    // running is cleared before the Set, so the woken thread sees it and leaves
                    // the loop.
                    running = false;
                    stopEvent.Set();
                }
            }
        }

        #region Disposing of Windows.Forms Class Composition Designer
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Stops the thread and sets stopEvent before the event is closed.
                    Enabled = false;
                    stopEvent.Close();
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Components Designer generated code
        /// <summary>
        /// Required method for Windows.Forms Class Composition Designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion
    }

    /// <summary>Event-Argumente für den <see cref="ThreadedTimer"/></summary>
    /// <seealso cref="ThreadedTimer"/>
    public class TimerEventArgs : EventArgs
    {
        long elapsedMilliseconds;

        public long ElapsedMilliseconds { get { return elapsedMilliseconds; } }

        /// <summary>
        /// Milliseconds on the timer thread's stopwatch since that thread started.
        /// </summary>
        public TimerEventArgs(long elapsedMilliseconds)
        {
            this.elapsedMilliseconds = elapsedMilliseconds;
        }
    }
}
