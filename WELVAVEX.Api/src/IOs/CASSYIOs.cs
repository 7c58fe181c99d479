/*
 * Keeps the ordered list of CASSYIO inputs of a measurement setup and measures them in one of
 * three ways: single readings, a slow oscilloscope driven by a timer thread, or a fast
 * oscilloscope run by the devices and polled from a worker thread, each with optional trigger and
 * pretrigger. Mode, interval, sample count and trigger settings live here. Their setters stop a
 * running recording first and raise MeasurementParameterChanged, and every mode choice passes
 * through GetAllowedMeasurementMode so it fits the channels of the selected quantities.
 * StartOscilloscope sets oscilloscopeMode, which the slow tick and the fast worker poll;
 * StopOscilloscope resets it and waits on oscilloscopeThreadStopped until the running loop has
 * signalled its end. When CASSYs become invalid, TranslateCASSYs moves or converts inputs from
 * missing devices onto valid ones, at most one move per call. Settings load from and save to an
 * "ios" XML element, and can also be taken from a parameter line of an AnsiStreamReader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.IO;
using WELVAVEX.Components;
using System.Diagnostics;
using System.Threading;

namespace WELVAVEX.Api.IOs
{
    public class CASSYIOs : EventCollection<CASSYIO>, IDisposable
    {
        /// <summary>
        /// Signalled whenever no recording loop is running. It starts signalled so StopOscilloscope
        /// never blocks before the first start. StartOscilloscope resets it, and
        /// StopSlowOscilloscope or the fast worker's finally block sets it again.
        /// </summary>
        private ManualResetEvent oscilloscopeThreadStopped =
            new ManualResetEvent(true);
        /// <summary>
        /// Static, so one lock is shared by every instance. DoSingleMeasurement holds it for its
        /// whole run, which serializes readings made from caller threads with those made on the
        /// slow oscilloscope timer thread.
        /// </summary>
        private static Mutex singleMeasurementMutex =
            new Mutex();

        /// <summary>
        /// True while TranslateCASSYs runs and during Dispose. It is handed to items when they are
        /// added or removed, and copied into SelectedQuantitiesChanging arguments, so receivers see
        /// when a change comes from a translation.
        /// </summary>
        private bool translating;
        /// <summary>
        /// When false, GetAllowedMeasurementMode answers an AutoOscilloscope suggestion with the
        /// current mode, and item_SelectedQuantitiesChanged applies no input defaults.
        /// </summary>
        private bool autoDefaults;
        /// <summary>
        /// The configured mode. oscilloscopeMode below is the mode of the recording in progress and
        /// is SingleMeasurement whenever none runs; both loops poll it to know when to quit.
        /// </summary>
        private MeasurementMode measurementMode;
        private MeasurementMode oscilloscopeMode;
        private double oscilloscopeInterval;
        /// <summary>
        /// This and the next fields are snapshots taken in item_SelectedQuantitiesChanging before a
        /// selection change, so item_SelectedQuantitiesChanged can tell whether the changed input's
        /// defaults differ. The interval snapshot is NaN when the input had no selection, and NaN
        /// compares unequal to every value, so any default then counts as changed.
        /// </summary>
        private double lastDefaultOscilloscopeInterval;
        private double lastDefaultOscilloscopeTime;
        /// <summary>
        /// Seconds taken off the slow recording length, both in the tick's stop test and in
        /// OscilloscopeRemainingTime.
        /// </summary>
        private double slowOscilloscopeReducedTime;
        /// <summary>
        /// Passed to IOscilloscope2 devices as the oversampling count when the fast oscilloscope is
        /// reset; the constructor default is 10.
        /// </summary>
        private int oscilloscopeOversamplingCount;

        private bool trigger;
        /// <summary>
        /// Stored number of samples kept before the trigger. The PretriggerCount property clamps it
        /// when read, so code should read the property rather than this field.
        /// </summary>
        private int pretriggerCount;
        private int oscilloscopeCount;
        private CASSYQuantity triggerQuantity;
        private CASSYQuantity lastDefaultTriggerQuantity;
        private double triggerValue;
        /// <summary>
        /// Trigger quantity value from the previous slow tick. It is NaN after a start, so a level
        /// crossing needs two valid readings before it can fire.
        /// </summary>
        private double lastTriggerValue;
        /// <summary>
        /// Timer time in seconds at which the slow trigger fired; stored slow times and
        /// CASSYTimerTime values are made relative to it.
        /// </summary>
        private double triggerTime;
        /// <summary>
        /// Timer time at which the next slow sample is due. It moves forward one interval each time
        /// the tick handler takes a sample or pretrigger sample.
        /// </summary>
        private double nextTime;
        private double minimumSlowOscilloscopeInterval;
        private bool triggerRising;
        /// <summary>
        /// True once the pretrigger buffer has dropped its first old entry, or from the start when
        /// there is no trigger. Until then the slow trigger is only tested after PretriggerCount
        /// pretrigger samples exist.
        /// </summary>
        private bool pretriggerFull;
        /// <summary>
        /// Set by DoSingleMeasurement while any ITimerPending quantity still waits for its timer;
        /// while it is set, timers are not armed again.
        /// </summary>
        private bool waitingForTimer;
        /// <summary>
        /// Snapshots of SlowOscilloscopeAllowed and FastOscilloscopeAllowed from before a selection
        /// change; a difference afterwards raises MeasurementParameterChanged.
        /// </summary>
        private bool lastSlowAllowed;
        private bool lastFastAllowed;
        private DateTime oscilloscopeStartTime;
        private DateTime oscilloscopeTriggerTime;
        private OscilloscopeStates oscilloscopeStatus =
            OscilloscopeStates.Stopped;
        /// <summary>
        /// Runs from the trigger onward and feeds OscilloscopeElapsedTime, which the fast loop
        /// compares with the recording length to stop the device timers.
        /// </summary>
        private Stopwatch oscilloscopeWatch = new Stopwatch();
        /// <summary>
        /// Replaced by a fresh instance at every slow start, so handlers and settings from an
        /// earlier run are not carried over.
        /// </summary>
        private ThreadedTimer oscilloscopeTimer = new ThreadedTimer();
        /// <summary>
        /// Corrected timer times of buffered pretrigger samples, oldest first. It is kept in step
        /// with each slow quantity's pretriggerValues: entries are added and removed at the same
        /// positions.
        /// </summary>
        private List<double> pretriggerTimes;
        /// <summary>
        /// Sample times in seconds relative to the trigger, negative for pretrigger samples, shared
        /// as x values by all quantities of a recording.
        /// </summary>
        private List<double> times;
        /// <summary>
        /// A wrapper over the same list, so it shows every later addition; times is only ever
        /// cleared, never reassigned, which keeps this view valid.
        /// </summary>
        private ReadOnlyCollection<double> timesReadOnlyCollection;

        /// <summary>
        /// CASSY class types that TranslateCASSYs handles as sensor devices, with inputs A, B and
        /// an input at index 2.
        /// </summary>
        private static CASSYTypes[] sensorCASSYs = new CASSYTypes[]
        {
            CASSYTypes.Sensor, CASSYTypes.Sensor2,
            CASSYTypes.Mobile2
        };

        /// <summary>
        /// Class types handled as single-input devices: TranslateCASSYs tries to move their input 0
        /// between each other and onto sensor devices.
        /// </summary>
        private static CASSYTypes[] otherCASSYs = new CASSYTypes[]
        {
            CASSYTypes.Pocket, CASSYTypes.Pocket2, CASSYTypes.PocketBattery,
            CASSYTypes.Mobile, CASSYTypes.Jwm, CASSYTypes.UmiP,
            CASSYTypes.UmiC, CASSYTypes.UmiB, CASSYTypes.MicroVoltage,
            CASSYTypes.MicroCurrent, CASSYTypes.MicroTemperature,
            CASSYTypes.MicroPH
        };

        /// <summary>
        /// Raised after any setter changes a recording parameter, after Read, and when the trigger
        /// quantity's symbol or range changes.
        /// </summary>
        public event EventHandler MeasurementParameterChanged;
        public event EventHandler<SelectedQuantitiesChangingEventArgs>
            SelectedQuantitiesChanging;
        public event EventHandler QuantitySelected;
        public event EventHandler<SelectedQuantityConvertedEventArgs>
            SelectedQuantityConverted;
        /// <summary>
        /// Raised twice per slow tick: first before measuring, where the handler can disable the
        /// tick, then after the trigger test, where it decides on pretrigger, measurement, cancel
        /// or stop.
        /// </summary>
        public event EventHandler<SlowOscilloscopeTickEventArgs>
            SlowOscilloscopeTick;

        public ReadOnlyCollection<CASSY> ContainedCASSYs
        {
            get { return GetContainedCASSYs(); }
        }

        /// <summary>
        /// Shorthand for the three-argument indexer with box set to true, which looks for the input
        /// whose SensorBox is zero or more.
        /// </summary>
        public CASSYIO this[CASSY cassy, int ab]
        {
            get { return GetItemOf(cassy, ab, true); }
        }

        public CASSYIO this[CASSY cassy, int ab, bool box]
        {
            get { return GetItemOf(cassy, ab, box); }
        }

        public bool AutoDefaults
        {
            get { return autoDefaults; }
            set { autoDefaults = value; }
        }

        /// <summary>
        /// The setter clamps to the range 0.01 to 0.1 seconds and re-evaluates the automatic mode
        /// choice.
        /// </summary>
        public double MinimumSlowOscilloscopeInterval
        {
            get { return minimumSlowOscilloscopeInterval; }
            set { SetMinimumSlowOscillscopeInterval(value); }
        }

        public bool FastOscilloscopeAllowed
        {
            get { return GetFastOscilloscopeAllowed(); }
        }

        public bool SlowOscilloscopeAllowed
        {
            get { return GetSlowOscilloscopeAllowed(); }
        }

        public bool PreferSlowOscilloscope
        {
            get { return GetPreferSlowOscilloscope(); }
        }

        /// <summary>
        /// The same static lock as singleMeasurementMutex, exposed to other classes in the
        /// assembly.
        /// </summary>
        internal static Mutex SingleMeasurementMutex
        {
            get { return singleMeasurementMutex; }
        }

        public MeasurementMode MeasurementMode
        {
            get { return measurementMode; }
            set { SetMeasurementMode(value); }
        }

        public MeasurementMode OscilloscopeMode
        {
            get { return oscilloscopeMode; }
        }

        public OscilloscopeError OscilloscopeError
        {
            get { return GetOscilloscopeError(); }
        }

        public double OscilloscopeTime
        {
            get { return GetOscilloscopeTime(); }
        }

        public double SlowOscilloscopeReducedTime
        {
            get { return slowOscilloscopeReducedTime; }
            set { slowOscilloscopeReducedTime = value; }
        }

        public double OscilloscopeRemainingTime
        {
            get { return GetOscilloscopeRemainingTime(); }
        }

        public double OscilloscopeInterval
        {
            get { return oscilloscopeInterval; }
            set { SetOscilloscopeInterval(value); }
        }

        /// <summary>
        /// Static, so it holds the interval last set by any instance; every constructor, Read and
        /// interval change updates it.
        /// </summary>
        internal static double LastOscilloscopeInterval
        {
            get; private set;
        }

        public int OscilloscopeOversamplingCount
        {
            get { return oscilloscopeOversamplingCount; }
            set { SetOscilloscopeOversamplingCount(value); }
        }

        public int OscilloscopeCount
        {
            get { return oscilloscopeCount; }
            set { SetOscilloscopeCount(value); }
        }

        public int MaxOscilloscopeCount
        {
            get { return GetMaxOscilloscopeCount(); }
        }

        /// <summary>
        /// Keeps the pretrigger below the sample count. With osccount 10 and pretrigger 15 it
        /// returns 9; with osccount 0, an unlimited recording, the stored value is returned
        /// unchanged.
        /// </summary>
        public int PretriggerCount
        {
            get { return (oscilloscopeCount == 0) ||
                    (oscilloscopeCount > pretriggerCount) ?
                    pretriggerCount : oscilloscopeCount - 1; }
            set { SetPretriggerCount(value); }
        }

        public bool Trigger
        {
            get { return trigger; }
            set { SetTrigger(value); }
        }

        public ReadOnlyCollection<CASSYQuantity> TriggerQuantities
        {
            get { return GetTriggerQuantities(); }
        }

        public CASSYQuantity TriggerQuantity
        {
            get { return triggerQuantity; }
            set { SetTriggerQuantity(value); }
        }

        public double TriggerValue
        {
            get { return triggerValue; }
            set { SetTriggerValue(value); }
        }

        public bool TriggerRising
        {
            get { return triggerRising; }
            set { SetTriggerRising(value); }
        }

        public DateTime OscilloscopeStartTime
        {
            get { return oscilloscopeStartTime; }
        }

        public DateTime OscilloscopeTriggerTime
        {
            get { return oscilloscopeTriggerTime; }
        }

        public OscilloscopeStates OscilloscopeStatus
        {
            get { return oscilloscopeStatus; }
        }

        private ReadOnlyCollection<CASSY> ActiveFastOscilloscopeCASSYs
        {
            get { return GetActiveFastOscilloscopeCASSYs(); }
        }

        /// <summary>
        /// The stopwatch counts whole milliseconds, so 1234 ms is reported as 1.234 seconds.
        /// </summary>
        public double OscilloscopeElapsedTime
        {
            get { return oscilloscopeWatch.ElapsedMilliseconds / 1000.0; }
        }

        public ReadOnlyCollection<double> Times
        {
            get { return timesReadOnlyCollection; }
        }

        /// <summary>
        /// Copies all current sample times into a new array.
        /// </summary>
        public double[] GetTimes()
        {
            return GetTimes(times.Count);
        }

        /// <summary>
        /// Copies at most maxCount leading times: with 5 stored times and maxCount 3 the array has
        /// 3 entries; a maxCount of zero or less gives an empty array.
        /// </summary>
        public double[] GetTimes(int maxCount)
        {
            double[] times = new double[Math.Min(this.times.Count, maxCount)];
            for (int i = 0; i < times.Length; i++)
            {
                times[i] = this.times[i];
            }
            return times;
        }

        /// <summary>
        /// Defaults: fast mode, rising trigger, 0.1 s interval and minimum slow interval,
        /// oversampling 10. The item handlers are attached here so that items added later,
        /// including by the XML constructor, are wired up.
        /// </summary>
        public CASSYIOs()
        {
            triggerRising = true;
            measurementMode = Api.IOs.MeasurementMode.FastOscilloscope;
            LastOscilloscopeInterval =
                oscilloscopeInterval = 0.1;
            minimumSlowOscilloscopeInterval = 0.1;
            oscilloscopeOversamplingCount = 10;
            pretriggerTimes = new List<double>();
            times = new List<double>();
            timesReadOnlyCollection =
                new ReadOnlyCollection<double>(times);
            CollectionChanged += new EventHandler(CASSYIOs_CollectionChanged);
            ItemAdded += new EventHandler<ListEventArgs<CASSYIO>>(
                CASSYIOs_ItemAdded);
            ItemRemoved += new EventHandler<ListEventArgs<CASSYIO>>(
                CASSYIOs_ItemRemoved);
           }

        private void CASSYIOs_CollectionChanged(object sender, EventArgs e)
        {
            // After any collection change the trigger quantity is dropped when it is no longer
            // among the selectable trigger quantities, for example because its input was removed.
            if (!TriggerQuantities.Contains(TriggerQuantity))
                TriggerQuantity = null;
        }

        private void CASSYIOs_ItemAdded(object sender, ListEventArgs<CASSYIO> e)
        {
            // Each added input is watched for mean time changes, because mean times take part in
            // choosing between fast and slow mode.
            e.Item.MeanTimeChanged += new EventHandler(Item_MeanTimeChanged);
        }

        private void CASSYIOs_ItemRemoved(
            object sender, ListEventArgs<CASSYIO> e)
        {
            // Detaches the same handler so removed inputs no longer steer the mode.
            e.Item.MeanTimeChanged -= new EventHandler(Item_MeanTimeChanged);
        }

        /// <summary>
        /// A changed mean time may move the automatic fast or slow choice in
        /// GetAllowedMeasurementMode, so the mode is re-evaluated unless single measurement is set.
        /// </summary>
        private void Item_MeanTimeChanged(object sender, EventArgs e)
        {
            if (MeasurementMode != MeasurementMode.SingleMeasurement)
                MeasurementMode = GetAllowedMeasurementMode(
                    MeasurementMode.AutoOscilloscope);
        }

        /// <summary>
        /// Chains to the default constructor for defaults and handlers, then reads the "ios"
        /// element. Settings go straight into the fields, so no setter stops anything or raises an
        /// event while loading.
        /// </summary>
        public CASSYIOs(XmlReader xml, CASSYs cassys, bool labm)
            : this()
        {
            // If the reader is not on an "ios" element, skips forward to the next sibling with
            // that name.
            if (xml.Name != "ios")
                xml.ReadToNextSibling("ios");

            int count = 0;
            int triggerIOIndex = -1;
            int triggerQuantityIndex = -1;
            // Unknown attributes are ignored and missing ones keep the constructor defaults, which
            // matches Write leaving out default values.
            for (int i = 0; i < xml.AttributeCount; i++)
            {
                xml.MoveToAttribute(i);
                switch (xml.Name)
                {
                    case "count":
                        count = xml.ReadContentAsInt();
                        break;
                    case "measurementmode":
                        // The integer is cast to the enum without a range check.
                        measurementMode = (MeasurementMode)xml.ReadContentAsInt();
                        break;
                    case "oscinterval":
                        LastOscilloscopeInterval = oscilloscopeInterval = xml.ReadContentAsDouble();
                        break;
                    case "osccount":
                        oscilloscopeCount = xml.ReadContentAsInt();
                        break;
                    case "trigger":
                        trigger = xml.ReadContentAsBoolean();
                        break;
                    case "pretriggercount":
                        pretriggerCount = xml.ReadContentAsInt();
                        break;
                    case "triggerio":
                        triggerIOIndex = xml.ReadContentAsInt();
                        break;
                    case "triggerquantity":
                        triggerQuantityIndex = xml.ReadContentAsInt();
                        break;
                    case "triggervalue":
                        triggerValue = xml.ReadContentAsDouble();
                        break;
                    case "triggerrising":
                        triggerRising = xml.ReadContentAsBoolean();
                        break;
                }
            }
            // Returns from the attributes to the element so IsEmptyElement and ReadStartElement
            // act on it.
            xml.MoveToElement();

            // An empty element has no child inputs, so count is not used and the trigger indexes
            // are not resolved.
            if (xml.IsEmptyElement)
            {
                xml.Skip();
                return;
            }
            xml.ReadStartElement();
            // Reads exactly count child inputs in order; Add runs InsertItem, which subscribes
            // each item's events.
            for (int i = 0; i < count; i++)
                Add(ReadSensorIO(xml, cassys, labm));
            xml.ReadEndElement();

            // The trigger quantity is stored as two indexes, input position and quantity position
            // within that input, and can only be resolved after all inputs are read. The field is
            // set directly, so no SymbolChanged or RangeChanged handlers are attached here.
            if (triggerIOIndex >= 0 && triggerQuantityIndex >= 0)
                triggerQuantity = this[triggerIOIndex][triggerQuantityIndex];
        }

        /// <summary>
        /// Takes recording settings from the reader's current line by parameter position: 0 mode
        /// code, 1 interval, 2 recording time, 4 trigger flag, 5 trigger quantity index into
        /// visibleQuantities, 6 trigger value, 7 rising flag. Fields are set directly and one
        /// MeasurementParameterChanged is raised at the end before the line is consumed.
        /// </summary>
        public void Read(AnsiStreamReader reader,
            System.Collections.ObjectModel.Collection<IQuantity> visibleQuantities)
        {
            // Codes 0 and 1 choose automatic mode from the line's interval; 2, 5 and 6 set fast
            // mode with a fixed interval; 3 and 4 choose single measurement. Any other code leaves
            // mode and interval unchanged.
            switch (reader.PeekParameterAsInt(0))
            {
                case 0:
                case 1:
                    autoDefaults = true;
                    LastOscilloscopeInterval = oscilloscopeInterval = reader.PeekParameterAsDouble(1);
                    measurementMode = GetAllowedMeasurementMode(
                        Api.IOs.MeasurementMode.AutoOscilloscope);
                    break;
                case 2:
                    LastOscilloscopeInterval = oscilloscopeInterval = 0.0001;
                    measurementMode = Api.IOs.MeasurementMode.FastOscilloscope;
                    break;
                case 3:
                case 4:
                    measurementMode = Api.IOs.MeasurementMode.SingleMeasurement;
                    break;
                case 5:
                    LastOscilloscopeInterval = oscilloscopeInterval = 0.1;
                    measurementMode = Api.IOs.MeasurementMode.FastOscilloscope;
                    break;
                case 6:
                    LastOscilloscopeInterval = oscilloscopeInterval = 0.00001;
                    measurementMode = Api.IOs.MeasurementMode.FastOscilloscope;
                    break;
            }
            // A positive time gives a sample count that includes the sample at time zero: 2 s at
            // 0.1 s gives 21. Zero or less means an unlimited recording, count 0.
            if (reader.PeekParameterAsDouble(2) > 0)
                oscilloscopeCount = (int)Math.Round(
                    reader.PeekParameterAsDouble(2) / oscilloscopeInterval) + 1;
            else
                oscilloscopeCount = 0;
            trigger = reader.PeekParameterAsBoolean(4);
            int index = reader.PeekParameterAsInt(5);
            // An index outside visibleQuantities leaves the trigger quantity unchanged, and a
            // quantity that is not a CASSYQuantity sets it to null.
            if (index >= 0 && index < visibleQuantities.Count)
                triggerQuantity = visibleQuantities[index] as CASSYQuantity;
            triggerValue = reader.PeekParameterAsDouble(6);
            triggerRising = reader.PeekParameterAsBoolean(7);

            // The first visible quantity with TimerStart set overrides the trigger settings: it
            // becomes the trigger quantity with the trigger on, and its flag is cleared so it
            // applies only once.
            foreach (IQuantity qty in visibleQuantities)
            {
                ITimerStart start = qty as ITimerStart;
                if (start != null && start.TimerStart)
                {
                    start.TimerStart = false;
                    trigger = true;
                    triggerQuantity = start as CASSYQuantity;
                    break;
                }
            }

            OnMeasurementParameterChanged();
            reader.ReadLine();
        }

        public void Dispose()
        {
            // Standard dispose pattern; SuppressFinalize tells the runtime no finalizer needs to
            // run for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // translating is set before Clear so the items are removed with that flag. Clear
                // runs ClearItems, which calls StopOscilloscope, and that may wait on
                // oscilloscopeThreadStopped, so the event is only closed afterwards.
                translating = true;
                Clear();
                oscilloscopeThreadStopped.Close();
                oscilloscopeTimer.Dispose();
            }
        }

        /// <summary>
        /// Overridable factory for each child input read from XML; the default passes
        /// CASSYIO.Create on as the delegate used to create sensor inputs.
        /// </summary>
        protected virtual CASSYIO ReadSensorIO(XmlReader xml,
            CASSYs cassys, bool labm)
        {
            return CASSYIO.Create(xml, cassys,
                new CreateSensorIO(CASSYIO.Create), labm);
        }

        /// <summary>
        /// Writes the "ios" element with count and measurement mode always, other settings only
        /// when they differ from the constructor defaults, then one child element per input in list
        /// order.
        /// </summary>
        public void Write(XmlWriter xml, CASSYs cassys)
        {
            xml.WriteStartElement("ios");
            xml.WriteAttributeString("count", XmlConvert.ToString(Count));
            xml.WriteAttributeString("measurementmode",
                XmlConvert.ToString((int)measurementMode));
            if (OscilloscopeInterval != 0)
                xml.WriteAttributeString("oscinterval",
                    XmlConvert.ToString(oscilloscopeInterval));
            if (OscilloscopeCount != 0)
                xml.WriteAttributeString("osccount",
                    XmlConvert.ToString(oscilloscopeCount));
            if (Trigger)
                xml.WriteAttributeString("trigger",
                    XmlConvert.ToString(trigger));
            if (PretriggerCount != 0)
                xml.WriteAttributeString("pretriggercount",
                    XmlConvert.ToString(pretriggerCount));
            // The trigger quantity is saved as two indexes, its input's position here and its
            // position within that input, which the XML constructor resolves again after reading
            // the inputs.
            if (TriggerQuantity != null)
            {
                xml.WriteAttributeString("triggerio",
                    XmlConvert.ToString(IndexOf(TriggerQuantity.Input)));
                xml.WriteAttributeString("triggerquantity",
                    XmlConvert.ToString(TriggerQuantity.Input.IndexOf(
                    TriggerQuantity)));
            }
            if (TriggerValue != 0)
                xml.WriteAttributeString("triggervalue",
                    XmlConvert.ToString(triggerValue));
            if (!TriggerRising)
                xml.WriteAttributeString("triggerrising",
                    XmlConvert.ToString(triggerRising));

            // Inputs are written in list order, which is what the trigger indexes above refer to.
            foreach (CASSYIO input in Items)
                input.Write(xml, cassys);
            xml.WriteEndElement();
        }
        
        /// <summary>
        /// Only runs while no recording is active, since oscilloscopeMode is SingleMeasurement
        /// then. Each input may return a replacement built from a rescan; returns true if any input
        /// was replaced.
        /// </summary>
        public bool Scan(ScanMode scanMode)
        {
            bool changed = false;

            if (OscilloscopeMode == MeasurementMode.SingleMeasurement)
            {
                for (int i = 0; i < Count; i++)
                {
                    CASSYIO.ConversionList list = new CASSYIO.ConversionList();
                    CASSYIO input = Items[i].Scan(scanMode, list);
                    if (Items[i] != input)
                    {
                        // The trigger quantity is saved before the swap so that, if the
                        // replacement leaves TriggerQuantity null, the matching converted quantity
                        // from the conversion list can be selected instead.
                        CASSYQuantity triggerQuantityConverted =
                            TriggerQuantity;
                        SetItem(i, input);
                        if (TriggerQuantity == null)
                            TriggerQuantity = list.GetConvertedQuantity(
                                triggerQuantityConverted);
                        // Conversion notifications are sent only after the new input is in place
                        // and the trigger quantity is settled.
                        list.OnQuantitiesConverted();
                        changed = true;
                    }
                }
            }

            return changed;
        }

        protected override void ClearItems()
        {
            // The recording is stopped before inputs are reset, so no loop reads from inputs being
            // torn down.
            StopOscilloscope();
            foreach (CASSYIO input in Items)
            {
                input.Reset();
                input.OnRemovedFromCASSYIOs(translating);
            }
            base.ClearItems();
        }

        /// <summary>
        /// Unsubscribes from the item before it leaves the list, mirroring what InsertItem
        /// subscribed; null items are allowed and skipped.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            CASSYIO item = Items[index];
            if (item != null)
            {
                item.OnRemovedFromCASSYIOs(translating);
                item.SelectedQuantitiesChanging -= item_SelectedQuantitiesChanging;
                item.SelectedQuantitiesChanged -= item_SelectedQuantitiesChanged;
                item.QuantitySelected -= item_QuantitySelected;
                item.SelectedQuantityConverted -= item_SelectedQuantityConverted;
            }
            base.RemoveItem(index);
        }

        protected override void InsertItem(int index, CASSYIO item)
        {
            // The item is inserted first so that it is already in the list when OnAddedToCASSYIOs
            // runs and its events can reach this collection.
            base.InsertItem(index, item);
            if (item != null)
            {
                item.OnAddedToCASSYIOs(translating);
                item.SelectedQuantitiesChanging += item_SelectedQuantitiesChanging;
                item.SelectedQuantitiesChanged += item_SelectedQuantitiesChanged;
                item.QuantitySelected += item_QuantitySelected;
                item.SelectedQuantityConverted += item_SelectedQuantityConverted;
            }
        }

        /// <summary>
        /// Does nothing when the same item is set again, so handlers are never attached twice.
        /// Otherwise the old item is notified and unsubscribed before the swap and the new one
        /// notified and subscribed after.
        /// </summary>
        protected override void SetItem(int index, CASSYIO item)
        {
            if (Items[index] != item)
            {
                if (Items[index] != null)
                {
                    Items[index].OnRemovedFromCASSYIOs(translating);
                    Items[index].SelectedQuantitiesChanging -= item_SelectedQuantitiesChanging;
                    Items[index].SelectedQuantitiesChanged -= item_SelectedQuantitiesChanged;
                    Items[index].QuantitySelected -= item_QuantitySelected;
                    Items[index].SelectedQuantityConverted -= item_SelectedQuantityConverted;
                }
                base.SetItem(index, item);
                if (Items[index] != null)
                {
                    Items[index].OnAddedToCASSYIOs(translating);
                    Items[index].SelectedQuantitiesChanging += item_SelectedQuantitiesChanging;
                    Items[index].SelectedQuantitiesChanged += item_SelectedQuantitiesChanged;
                    Items[index].QuantitySelected += item_QuantitySelected;
                    Items[index].SelectedQuantityConverted += item_SelectedQuantityConverted;
                }
            }
        }

        /// <summary>
        /// Swaps oldItem for newItem at oldItem's position; if oldItem is not in the list nothing
        /// happens.
        /// </summary>
        private void Replace(CASSYIO oldItem, CASSYIO newItem)
        {
            int index = IndexOf(oldItem);
            if (index >= 0) SetItem(index, newItem);
        }

        /// <summary>
        /// Forwards the event with the translating flag filled in. If no receiver cancels, the
        /// input's current defaults and the allowed slow and fast modes are saved for comparison in
        /// item_SelectedQuantitiesChanged.
        /// </summary>
        private void item_SelectedQuantitiesChanging(
            object sender, SelectedQuantitiesChangingEventArgs e)
        {
            e.Translating = translating;
            if (SelectedQuantitiesChanging != null)
                SelectedQuantitiesChanging(sender, e);
            if (e.Cancel) return;

            CASSYIO input = sender as CASSYIO;
            // NaN when the input had nothing selected, so the comparison after the change always
            // sees a difference.
            lastDefaultOscilloscopeInterval = input.SelectedQuantities.Count > 0 ?
                input.DefaultOscilloscopeInterval : Double.NaN;
            lastDefaultOscilloscopeTime = input.DefaultOscilloscopeTime;
            lastDefaultTriggerQuantity = input.DefaultTriggerQuantity;
            lastSlowAllowed = SlowOscilloscopeAllowed;
            lastFastAllowed = FastOscilloscopeAllowed;
        }

        /// <summary>
        /// With AutoDefaults on, applies the changed input's default mode, interval, time and
        /// trigger, but only when it is now the single input with a selection and its defaults
        /// differ from the snapshot; then re-checks the mode. The trigger quantity is always
        /// re-validated at the end.
        /// </summary>
        private void item_SelectedQuantitiesChanged(
            object sender, EventArgs e)
        {
            if (AutoDefaults)
            {
                int selectedQuantitiesCount = 0;
                foreach (CASSYIO input in Items)
                {
                    if (input.SelectedQuantities.Count > 0)
                        selectedQuantitiesCount++;
                }

                CASSYIO item = sender as CASSYIO;
                // selectedQuantitiesCount counts inputs, not quantities: defaults are applied only
                // when exactly one input has a selection and it is the input that changed.
                if (selectedQuantitiesCount == 1 &&
                    item.SelectedQuantities.Count > 0)
                {
                    if (item.DefaultOscilloscopeInterval !=
                        lastDefaultOscilloscopeInterval ||
                        item.DefaultOscilloscopeTime !=
                        lastDefaultOscilloscopeTime ||
                        item.DefaultTriggerQuantity !=
                        lastDefaultTriggerQuantity)
                    {
                        double interval = item.DefaultOscilloscopeInterval;
                        // The default interval picks the mode: 0 means single measurement, 0.001 s
                        // gives fast, 0.05 s gives slow. The interval is assigned after the mode
                        // so its setter sees the new mode.
                        MeasurementMode = interval == 0 ?
                            MeasurementMode.SingleMeasurement :
                            interval < 0.01 ?
                            MeasurementMode.FastOscilloscope :
                            MeasurementMode.SlowOscilloscope;
                        OscilloscopeInterval = interval;
                        // The count again includes the sample at time zero: a default time of 2 s
                        // at 0.05 s gives 41 samples; a zero time or interval means unlimited.
                        if (item.DefaultOscilloscopeTime == 0 ||
                            interval == 0)
                            OscilloscopeCount = 0;
                        else
                            OscilloscopeCount = (int)Math.Round(
                                item.DefaultOscilloscopeTime / interval) + 1;

                        Trigger = item.DefaultTriggerQuantity != null;
                        TriggerQuantity = item.DefaultTriggerQuantity;
                    }
                }

                // Runs even when no defaults were applied, because the selection change alone can
                // change which of fast and slow mode is allowed.
                if (MeasurementMode != MeasurementMode.SingleMeasurement)
                {
                    MeasurementMode = GetAllowedMeasurementMode(
                        MeasurementMode.AutoOscilloscope);
                }
                // MeasurementParameterChanged is raised here only for a change in allowed modes;
                // the setters above raise their own.
                if (SlowOscilloscopeAllowed != lastSlowAllowed ||
                    FastOscilloscopeAllowed != lastFastAllowed)
                    OnMeasurementParameterChanged();
            }

            // A deselected trigger quantity is no longer a valid trigger and is cleared.
            if (!TriggerQuantities.Contains(TriggerQuantity))
                TriggerQuantity = null;
        }

        private void item_QuantitySelected(object sender, EventArgs e)
        {
            if (QuantitySelected != null) QuantitySelected(sender, e);
        }

        private void item_SelectedQuantityConverted(
            object sender, SelectedQuantityConvertedEventArgs e)
        {
            if (SelectedQuantityConverted != null)
                SelectedQuantityConverted(sender, e);
        }

        /// <summary>
        /// Places the input before the first input of indexCASSY, so inputs of one CASSY stay
        /// together; with no such input it is appended at the end.
        /// </summary>
        public void Insert(CASSY indexCASSY, CASSYIO cassyio)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].CASSY == indexCASSY)
                {
                    Insert(i, cassyio);
                    return;
                }
            }
            Insert(Count, cassyio);
        }

        /// <summary>
        /// True when any input of the CASSY has at least one selected quantity.
        /// </summary>
        public bool IsActive(CASSY cassy)
        {
            foreach (CASSYIO input in Items)
            {
                if (input.CASSY == cassy && input.SelectedQuantities.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first input of the CASSY with the given ab; box chooses inputs whose
        /// SensorBox is zero or more, otherwise those with a negative SensorBox. Null when none
        /// matches.
        /// </summary>
        private CASSYIO GetItemOf(CASSY cassy, int ab, bool box)
        {
            foreach (CASSYIO input in Items)
                if (input.CASSY == cassy && input.AB == ab)
                    if ((box && input.SensorBox >= 0) ||
                        (!box && input.SensorBox < 0))
                        return input;
            return null;
        }

        /// <summary>
        /// Returns a snapshot of all inputs of the CASSY in list order; later list changes do not
        /// affect it.
        /// </summary>
        public ReadOnlyCollection<CASSYIO> GetItemsOf(CASSY cassy)
        {
            List<CASSYIO> items = new List<CASSYIO>();
            foreach (CASSYIO input in Items)
            {
                if (input.CASSY == cassy)
                    items.Add(input);
            }
            return new ReadOnlyCollection<CASSYIO>(items);
        }

        /// <summary>
        /// Distinct CASSYs in order of their first input.
        /// </summary>
        private ReadOnlyCollection<CASSY> GetContainedCASSYs()
        {
            List<CASSY> cassyList = new List<CASSY>();
            foreach (CASSYIO input in Items)
            {
                if (!cassyList.Contains(input.CASSY))
                    cassyList.Add(input.CASSY);
            }
            return new ReadOnlyCollection<CASSY>(cassyList);
        }

        /// <summary>
        /// Collects CASSYs whose Valid flag equals valid and whose class type is one of types, in
        /// the order of cassys.
        /// </summary>
        private static ReadOnlyCollection<CASSY> GetCASSYs(
            CASSYs cassys, bool valid, params CASSYTypes[] types)
        {
            List<CASSY> list = new List<CASSY>();
            foreach (CASSY cassy in cassys)
            {
                if (cassy.Valid == valid)
                    foreach (CASSYTypes type in types)
                        if (cassy.CASSYClassType == type)
                            list.Add(cassy);
            }
            return new ReadOnlyCollection<CASSY>(list);
        }

        /// <summary>
        /// Like GetCASSYs but only valid CASSYs that also share the given Index, which gives a
        /// same-position replacement priority during translation.
        /// </summary>
        private ReadOnlyCollection<CASSY> GetValidCASSYs(
            CASSYs cassys, int index, params CASSYTypes[] types)
        {
            List<CASSY> list = new List<CASSY>();
            foreach (CASSY cassy in cassys)
            {
                if (cassy.Valid && cassy.Index == index)
                    foreach (CASSYTypes type in types)
                        if (cassy.CASSYClassType == type)
                            list.Add(cassy);
            }
            return new ReadOnlyCollection<CASSY>(list);
        }

        /// <summary>
        /// Moves inputs of invalid CASSYs onto valid ones. Groups are handled in the order sensor,
        /// Power, Profi, other, and each candidate list is tried from closest match to loosest. The
        /// first successful move returns true at once; callers loop until it returns false, after
        /// which pairs of Pocket and Mobile devices may have their boxes exchanged.
        /// </summary>
        internal bool TranslateCASSYs(CASSYs cassys)
        {
            try
            {
                translating = true;
                // Paired with EnableCollectionChanged in the finally block, which also runs on the
                // early returns, so it is always undone.
                DisableCollectionChanged();
                foreach (CASSY cassy in GetCASSYs(cassys, false,
                    sensorCASSYs))
                {
                    // For an invalid sensor CASSY: first a valid sensor CASSY at the same Index,
                    // then any valid sensor CASSY, then the single-input types, then Profi. The ||
                    // stops at the first move.
                    if (TranslateBetweenSensorCASSYs(cassy,
                        GetValidCASSYs(cassys, cassy.Index, sensorCASSYs)) ||
                        TranslateBetweenSensorCASSYs(cassy,
                        GetCASSYs(cassys, true, sensorCASSYs)) ||
                        TranslateFromSensorToOtherCASSY(cassy,
                        GetCASSYs(cassys, true, otherCASSYs)) ||
                        TranslateFromSensorToOtherCASSY(cassy,
                        GetCASSYs(cassys, true, CASSYTypes.Profi)))
                    {
                        return true;
                    }
                    else
                        continue;
                }
                // Power devices: same Index first, then any Power, then input 1 of a Profi.
                foreach (CASSY cassy in GetCASSYs(cassys, false,
                    CASSYTypes.Power))
                {
                    if (TranslateBetweenOtherCASSYs(cassy,
                        GetValidCASSYs(cassys, cassy.Index, CASSYTypes.Power)) ||
                        TranslateBetweenOtherCASSYs(cassy,
                        GetCASSYs(cassys, true, CASSYTypes.Power)) ||
                        TranslateFromPowerToProfiCASSY(cassy,
                        GetCASSYs(cassys, true, CASSYTypes.Profi)))
                    {
                        return true;
                    }
                    else
                        continue;
                }
                // Profi devices: another Profi with all six inputs, then a sensor CASSY, then a
                // Power device.
                foreach (CASSY cassy in GetCASSYs(cassys, false,
                    CASSYTypes.Profi))
                {
                    if (TranslateBetweenProfiCASSYs(cassy,
                        GetCASSYs(cassys, true, CASSYTypes.Profi)) ||
                        TranslateFromOtherToSensorCASSY(cassy,
                        GetCASSYs(cassys, true, sensorCASSYs)) ||
                        TranslateFromProfiToPowerCASSY(cassy,
                        GetCASSYs(cassys, true, CASSYTypes.Power)))
                    {
                        return true;
                    }
                    else
                        continue;
                }
                // Single-input devices: another such device, then a sensor CASSY.
                foreach (CASSY cassy in GetCASSYs(cassys, false,
                    otherCASSYs))
                {
                    if (TranslateBetweenOtherCASSYs(cassy,
                        GetCASSYs(cassys, true, otherCASSYs)) ||
                        TranslateFromOtherToSensorCASSY(cassy,
                        GetCASSYs(cassys, true, sensorCASSYs)))
                    {
                        return true;
                    }
                }
                // Only reached when nothing was moved. Pocket and Pocket2 are exchanged as one
                // group and Mobile devices as another.
                ExchangeOtherCASSYs(cassys,
                    GetCASSYs(cassys, true, CASSYTypes.Pocket, CASSYTypes.Pocket2));
                ExchangeOtherCASSYs(cassys,
                    GetCASSYs(cassys, true, CASSYTypes.Mobile));
            }
            finally
            {
                // Each input is told translation is over even after an early return, and the
                // translating flag is cleared before collection changes are re-enabled.
                foreach (CASSYIO input in Items)
                    input.OnTranslateComplete();
                translating = false;
                EnableCollectionChanged();
            }
            return false;
        }

        /// <summary>
        /// Moves inputs A and B of an invalid sensor CASSY onto input 0 of a single-input or Profi
        /// device, but only while the sensor CASSY's input 2 is absent or idle. Box types come
        /// first, then Micro conversions, then plain moves of the box inputs.
        /// </summary>
        private bool TranslateFromSensorToOtherCASSY(CASSY sensorCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                CASSYIO validInput = this[validCASSY, 0];
                // Sensor and Mobile2 devices look up A and B as their box inputs; other sensor
                // types use the inputs whose SensorBox is negative.
                CASSYIO activeInput0 = this[sensorCASSY, 0,
                    sensorCASSY.CASSYClassType == CASSYTypes.Sensor ||
                    sensorCASSY.CASSYClassType == CASSYTypes.Mobile2];
                CASSYIO activeInput1 = this[sensorCASSY, 1,
                    sensorCASSY.CASSYClassType == CASSYTypes.Sensor ||
                    sensorCASSY.CASSYClassType == CASSYTypes.Mobile2];
                CASSYIO activeInput0UI = this[sensorCASSY, 0,
                    true];
                CASSYIO activeInput1UI = this[sensorCASSY, 1,
                    true];
                CASSYIO activeInput2 = this[sensorCASSY, 2];

                if (activeInput2 == null || activeInput2.SelectedQuantities.Count == 0)
                {
                    // Each "as" cast yields null unless input 0 is that box type, and
                    // ConvertFromSensorCASSYToUIInput rejects a null target, so only the matching
                    // branch can succeed.
                    if (ConvertFromSensorCASSYToUIInput(
                        activeInput0, activeInput1,
                        validInput as Box524062))
                        return true;
                    else if (ConvertFromSensorCASSYToUIInput(
                        activeInput0, activeInput1,
                        validInput as Box5240621))
                        return true;
                    else if (ConvertFromSensorCASSYToUIInput(
                        activeInput0, activeInput1,
                        validInput as Box524016AnalogIn))
                        return true;
                    else if (validCASSY is MicroCASSY)
                    {
                        if (ConvertInput(activeInput0, validInput))
                            return true;
                        else if (ConvertInput(activeInput1, validInput))
                            return true;
                        else if (ConvertInput(activeInput0UI, validInput))
                            return true;
                        else if (ConvertInput(activeInput1UI, validInput))
                            return true;
                    }

                    // Falls back to moving a box input as it is when the target accepts it
                    // unconverted.
                    if (TranslateInput(activeInput0UI, validInput))
                        return true;
                    else if (TranslateInput(activeInput1UI, validInput))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The reverse move: input 0 of an invalid single-input or Profi device onto input A or B
        /// of a valid sensor CASSY, trying A before B and box conversions before Micro conversions
        /// and plain moves.
        /// </summary>
        private bool TranslateFromOtherToSensorCASSY(CASSY activeCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                for (int ab = 0; ab < 2; ab++)
                {
                    CASSYIO validInput = this[validCASSY, ab,
                        validCASSY.CASSYClassType == CASSYTypes.Sensor ||
                        validCASSY.CASSYClassType == CASSYTypes.Mobile2];
                    CASSYIO validInputUI = this[validCASSY, ab,
                        true];
                    CASSYIO activeInput = this[activeCASSY, 0];
                    if (ConvertFromUIInputToSensorCASSY(
                        activeInput as Box524062, validInput))
                        return true;
                    else if (ConvertFromUIInputToSensorCASSY(
                        activeInput as Box5240621, validInput))
                        return true;
                    else if (ConvertFromUIInputToSensorCASSY(
                        activeInput as Box524016AnalogIn, validInput))
                        return true;
                    else if (activeCASSY is MicroCASSY)
                    {
                        if (ConvertInput(activeInput, validInput))
                            return true;
                        else if (ConvertInput(activeInput, validInputUI))
                            return true;
                    }

                    if (TranslateInput(activeInput, validInputUI))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves A, B, their box inputs and input 2 from an invalid sensor CASSY to a valid one.
        /// The |= lets every pair be tried on the same target, so several inputs can move in one
        /// call; true if any moved.
        /// </summary>
        private bool TranslateBetweenSensorCASSYs(CASSY activeCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                bool feedback = false;
                for (int ab = 0; ab < 2; ab++)
                {
                    CASSYIO validInput = this[validCASSY, ab,
                        validCASSY.CASSYClassType == CASSYTypes.Sensor ||
                        validCASSY.CASSYClassType == CASSYTypes.Mobile2];
                    CASSYIO activeInput = this[activeCASSY, ab,
                        activeCASSY.CASSYClassType == CASSYTypes.Sensor ||
                        activeCASSY.CASSYClassType == CASSYTypes.Mobile2];
                    feedback |= ConvertInput(activeInput, validInput);
                    CASSYIO validInputUI = this[validCASSY, ab,
                        true];
                    CASSYIO activeInputUI = this[activeCASSY, ab,
                        true];
                    feedback |= TranslateInput(activeInputUI, validInputUI);
                }
                CASSYIO validInput2 = this[validCASSY, 2];
                CASSYIO activeInput2 = this[activeCASSY, 2];
                feedback |= TranslateInput(activeInput2, validInput2);
                if (feedback)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Profi devices have six inputs, 0 to 5; all are tried on the same target and the result
        /// is true if any moved.
        /// </summary>
        private bool TranslateBetweenProfiCASSYs(CASSY activeCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                bool feedback = false;
                for (int i = 0; i < 6; i++)
                    feedback |= TranslateInput(this[activeCASSY, i],
                        this[validCASSY, i]);
                if (feedback)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A Profi's input 1 corresponds to a Power device's input 0, so only that pair is
        /// converted.
        /// </summary>
        private bool TranslateFromProfiToPowerCASSY(CASSY activeCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                if (ConvertInput(this[activeCASSY, 1],
                    this[validCASSY, 0]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The mirror of TranslateFromProfiToPowerCASSY: Power input 0 goes to Profi input 1.
        /// </summary>
        private bool TranslateFromPowerToProfiCASSY(CASSY activeCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                if (ConvertInput(this[activeCASSY, 0],
                    this[validCASSY, 1]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Single-input devices swap input 0. When either side is a Micro device a conversion is
        /// tried first, then a plain move.
        /// </summary>
        private bool TranslateBetweenOtherCASSYs(CASSY activeCASSY,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            foreach (CASSY validCASSY in validCASSYs)
            {
                CASSYIO activeInput = this[activeCASSY, 0];
                CASSYIO validInput = this[validCASSY, 0];

                if (activeCASSY is MicroCASSY || validCASSY is MicroCASSY)
                {
                    if (ConvertInput(activeInput, validInput))
                        return true;
                }

                if (TranslateInput(activeInput, validInput))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks every pair once, j after i. Two compatible devices are swapped when at least one
        /// has an invalid box that the other is currently scanning and that other is idle or itself
        /// invalid. Example: A set up for box X but invalid, B idle and scanning X: the inputs
        /// trade CASSYs so A's setup lands on the device holding X.
        /// </summary>
        private void ExchangeOtherCASSYs(CASSYs cassys,
            ReadOnlyCollection<CASSY> validCASSYs)
        {
            for (int i = 0; i < validCASSYs.Count; i++)
            {
                CASSY cassyA = validCASSYs[i];
                for (int j = i + 1; j < validCASSYs.Count; j++)
                {
                    CASSY cassyB = validCASSYs[j];
                    CASSYIO inputA = this[cassyA, 0];
                    CASSYIO inputB = this[cassyB, 0];
                    // Both inputs must accept the other device, since each ends up on it.
                    if (inputA.IsCompatibleTo(cassyB) && inputB.IsCompatibleTo(cassyA))
                    {
                        bool a = !inputA.SensorBoxValid &&
                            inputB.ScannedSensorBox == inputA.SensorBox &&
                            (inputB.SelectedQuantities.Count == 0 ||
                            !inputB.SensorBoxValid);
                        bool b = !inputB.SensorBoxValid &&
                            inputA.ScannedSensorBox == inputB.SensorBox &&
                            (inputA.SelectedQuantities.Count == 0 ||
                            !inputA.SensorBoxValid);
                        if (a || b)
                        {
                            // Equal scanned boxes would gain nothing from swapping, so no swap is
                            // done then.
                            if (inputA.ScannedSensorBox != inputB.ScannedSensorBox)
                            {
                                inputA.SetCASSY(cassyB, 0);
                                inputB.SetCASSY(cassyA, 0);

                                // The CASSY list order is exchanged as well, keeping each device's
                                // position in step with its new input.
                                cassys.Exchange(cassyA, cassyB);

                                // After moving to another device, ranges and calibration are read
                                // again for the new hardware.
                                inputA.InitRanges();
                                inputB.InitRanges();
                                foreach (CASSYQuantity quantity in inputA)
                                    quantity.ReadCalibration();
                                foreach (CASSYQuantity quantity in inputB)
                                    quantity.ReadCalibration();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A plain move with no conversion list.
        /// </summary>
        private bool TranslateInput(CASSYIO activeInput,
            CASSYIO validInput)
        {
            return TranslateInput(null, activeInput, validInput);
        }

        /// <summary>
        /// Moves activeInput into validInput's slot and puts a new input built by CASSYIO.Create
        /// into activeInput's old slot. The target must be idle, the source must have a selection
        /// and be compatible with the target's CASSY, and any conversion list must be complete.
        /// </summary>
        private bool TranslateInput(CASSYIO.ConversionList list,
            CASSYIO activeInput, CASSYIO validInput)
        {
            // With a conversion list, the trigger quantity is looked up by its converted
            // counterpart, so the trigger survives a conversion.
            CASSYQuantity triggerQuantityConverted = list != null ?
                list.GetConvertedQuantity(TriggerQuantity) : TriggerQuantity;

            if (list == null || list.IsComplete)
            {
                if (activeInput != null && validInput != null &&
                    validInput.SelectedQuantities.Count == 0 &&
                    activeInput.IsCompatibleTo(validInput.CASSY) &&
                    activeInput.SelectedQuantities.Count > 0)
                {
                    // The old slot is filled before activeInput takes the target slot, so the same
                    // object is never in the list twice.
                    Replace(activeInput, CASSYIO.Create(activeInput));
                    Replace(validInput, activeInput);
                    // The mean time is saved and restored around SetCASSY so the moved input keeps
                    // its own value.
                    double meanTime = activeInput.MeanTime;
                    activeInput.SetCASSY(validInput.CASSY, validInput.AB);
                    activeInput.MeanTime = meanTime;
                    activeInput.InitRanges();
                    foreach (CASSYQuantity quantity in activeInput)
                        quantity.ReadCalibration();
                    // The trigger is set again only when the moved input holds the trigger
                    // quantity.
                    if (triggerQuantityConverted != null &&
                        activeInput.Contains(triggerQuantityConverted))
                        TriggerQuantity = triggerQuantityConverted;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same class type means a direct move. Otherwise a new input built from the target is
        /// filled by a ConversionList from the source, moved into the target slot, and only then
        /// are conversions announced and the source slot reset.
        /// </summary>
        private bool ConvertInput(CASSYIO activeInput,
            CASSYIO validInput)
        {
            if (activeInput != null && validInput != null &&
                validInput.SelectedQuantities.Count == 0)
            {
                if (activeInput.CASSY.CASSYClassType ==
                    validInput.CASSY.CASSYClassType)
                {
                    if (TranslateInput(activeInput, validInput))
                        return true;
                }
                else
                {
                    // The conversion target is a new input built from validInput, so nothing in
                    // the list changes until TranslateInput succeeds.
                    CASSYIO convertedValidInput = CASSYIO.Create(validInput);
                    CASSYIO.ConversionList list =
                        new CASSYIO.ConversionList();
                    list.Convert(activeInput, convertedValidInput);
                    if (TranslateInput(list, convertedValidInput, validInput))
                    {
                        validInput.MeanTime = activeInput.MeanTime;
                        list.OnQuantitiesConverted();
                        // The source is replaced only after a successful conversion, so a failed
                        // attempt leaves the list unchanged.
                        Replace(activeInput, CASSYIO.Create(activeInput));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts inputs A and B of a sensor CASSY onto one input. Pocket, Pocket2 and Profi
        /// targets first try to take both in one conversion; failing that, A alone, then B alone.
        /// </summary>
        private bool ConvertFromSensorCASSYToUIInput(CASSYIO activeInputA,
            CASSYIO activeInputB, CASSYIO validInput)
        {
            if (activeInputA != null && activeInputB != null &&
                validInput != null && validInput.SelectedQuantities.Count == 0)
            {
                // Only these three target types are offered the combined conversion of both
                // inputs.
                if (validInput.CASSY.CASSYClassType == CASSYTypes.Pocket ||
                    validInput.CASSY.CASSYClassType == CASSYTypes.Pocket2 ||
                    validInput.CASSY.CASSYClassType == CASSYTypes.Profi)
                {
                    CASSYIO convertedValidInput =
                        CASSYIO.Create(validInput);
                    CASSYIO.ConversionList list =
                        new CASSYIO.ConversionList();
                    list.Convert(activeInputA, convertedValidInput);
                    list.Convert(activeInputB, convertedValidInput);
                    if (TranslateInput(list, convertedValidInput, validInput))
                    {
                        validInput.MeanTime = activeInputA.MeanTime;
                        list.OnQuantitiesConverted();
                        Replace(activeInputA, CASSYIO.Create(activeInputA));
                        Replace(activeInputB, CASSYIO.Create(activeInputB));
                        return true;
                    }
                }

                {
                    // Single-input fallback with A; the mean time comes from the input that was
                    // converted.
                    CASSYIO convertedValidInput = CASSYIO.Create(validInput);
                    CASSYIO.ConversionList list =
                        new CASSYIO.ConversionList();
                    list.Convert(activeInputA, convertedValidInput);
                    if (TranslateInput(list, convertedValidInput, validInput))
                    {
                        validInput.MeanTime = activeInputA.MeanTime;
                        list.OnQuantitiesConverted();
                        Replace(activeInputA, CASSYIO.Create(activeInputA));
                        return true;
                    }
                }

                {
                    // Last fallback with B, used when A could not be converted.
                    CASSYIO convertedValidInput = CASSYIO.Create(validInput);
                    CASSYIO.ConversionList list =
                        new CASSYIO.ConversionList();
                    list.Convert(activeInputB, convertedValidInput);
                    if (TranslateInput(list, convertedValidInput, validInput))
                    {
                        validInput.MeanTime = activeInputB.MeanTime;
                        list.OnQuantitiesConverted();
                        Replace(activeInputB, CASSYIO.Create(activeInputB));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts one input onto a sensor CASSY. With more than one selected quantity and both A
        /// and B idle, the quantities are split across inputs 0 and 1; otherwise the whole input is
        /// converted onto validInput.
        /// </summary>
        private bool ConvertFromUIInputToSensorCASSY(CASSYIO activeInput,
            CASSYIO validInput)
        {
            if (activeInput != null && validInput != null &&
                validInput.SelectedQuantities.Count == 0)
            {
                CASSYIO validInput0 = this[validInput.CASSY, 0,
                    validInput.CASSY.CASSYClassType == CASSYTypes.Sensor ||
                    validInput.CASSY.CASSYClassType == CASSYTypes.Mobile2];
                CASSYIO validInput1 = this[validInput.CASSY, 1,
                    validInput.CASSY.CASSYClassType == CASSYTypes.Sensor ||
                    validInput.CASSY.CASSYClassType == CASSYTypes.Mobile2];
                // A split needs both target inputs free and at least two quantities to share
                // between them.
                if (validInput0 != null && validInput0.SelectedQuantities.Count == 0 &&
                    validInput1 != null && validInput1.SelectedQuantities.Count == 0 &&
                    activeInput != null && activeInput.SelectedQuantities.Count > 1)
                {
                    // CASSYIO.Create gets the target with input index 0 or 1, giving the two
                    // halves one conversion list fills.
                    CASSYIO convertedValidInput0 = CASSYIO.Create(validInput, 0);
                    CASSYIO convertedValidInput1 = CASSYIO.Create(validInput, 1);
                    CASSYIO.ConversionList list =
                        new CASSYIO.ConversionList();
                    list.Convert(activeInput, convertedValidInput0);
                    list.Convert(activeInput, convertedValidInput1);
                    // The && runs the second move only after the first succeeded.
                    if (TranslateInput(list, convertedValidInput0, validInput0) &&
                        TranslateInput(list, convertedValidInput1, validInput1))
                    {
                        validInput0.MeanTime = activeInput.MeanTime;
                        validInput1.MeanTime = activeInput.MeanTime;
                        list.OnQuantitiesConverted();
                        Replace(activeInput, CASSYIO.Create(activeInput));
                        return true;
                    }
                }

                {
                    // Whole-input fallback onto validInput.
                    CASSYIO convertedValidInput = CASSYIO.Create(validInput);
                    CASSYIO.ConversionList list =
                        new CASSYIO.ConversionList();
                    list.Convert(activeInput, convertedValidInput);
                    if (TranslateInput(list, convertedValidInput, validInput))
                    {
                        validInput.MeanTime = activeInput.MeanTime;
                        list.OnQuantitiesConverted();
                        Replace(activeInput, CASSYIO.Create(activeInput));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clamps to 0.01 to 0.1 s: 0.005 becomes 0.01 and 0.5 becomes 0.1. A real change
        /// re-evaluates the automatic mode.
        /// </summary>
        private void SetMinimumSlowOscillscopeInterval(double value)
        {
            if (value < 0.01) value = 0.01;
            if (value > 0.1) value = 0.1;
            if (minimumSlowOscilloscopeInterval != value)
            {
                minimumSlowOscilloscopeInterval = value;
                if (MeasurementMode != MeasurementMode.SingleMeasurement)
                    MeasurementMode = GetAllowedMeasurementMode(
                        MeasurementMode.AutoOscilloscope);
            }
        }

        /// <summary>
        /// The requested mode is passed through GetAllowedMeasurementMode, so the stored mode may
        /// differ from value.
        /// </summary>
        private void SetMeasurementMode(MeasurementMode value)
        {
            if (measurementMode != value)
            {
                measurementMode = GetAllowedMeasurementMode(value);
                // Re-assigning the interval runs its setter, which adapts interval and count to
                // the new mode. Switching to fast at 0.1 s, for example, forces 0.05 s with a
                // rescaled count; otherwise the setter does nothing.
                OscilloscopeInterval = OscilloscopeInterval;
                OnMeasurementParameterChanged();
            }
        }

        /// <summary>
        /// Turns a suggestion into an allowed mode. Single measurement passes through, and without
        /// AutoDefaults an AutoOscilloscope suggestion keeps the current mode. Otherwise Auto
        /// becomes fast or slow from interval and mean times, slow wins when both are allowed, the
        /// interval is at least 0.01 s and slow is preferred, and a mode the selected quantities
        /// forbid is replaced by the other one.
        /// </summary>
        private MeasurementMode GetAllowedMeasurementMode(
            MeasurementMode suggestion)
        {
            if (suggestion != MeasurementMode.SingleMeasurement)
            {
                if (AutoDefaults)
                {
                    if (suggestion == MeasurementMode.AutoOscilloscope)
                    {
                        // Intervals below the minimum slow interval suggest fast: at 0.05 s with a
                        // minimum of 0.1 s the suggestion is fast.
                        suggestion = OscilloscopeInterval < MinimumSlowOscilloscopeInterval ?
                            MeasurementMode.FastOscilloscope :
                            MeasurementMode.SlowOscilloscope;
                        // A fast suggestion at 0.01 s or more turns slow when some active fast
                        // CASSY averages over a time no longer than the interval. Example: a mean
                        // time of 0.02 s at a 0.05 s interval gives slow. The start value of 0.1
                        // also caps the minimum.
                        if (suggestion == MeasurementMode.FastOscilloscope &&
                            OscilloscopeInterval >= 0.01)
                        {
                            double minMeanTime = 0.1;
                            foreach (CASSY cassy in ActiveFastOscilloscopeCASSYs)
                                minMeanTime = Math.Min(minMeanTime, cassy.MeanTime);
                            if (minMeanTime <= OscilloscopeInterval)
                                suggestion = MeasurementMode.SlowOscilloscope;
                        }
                    }

                    // If neither mode is allowed the suggestion is returned unchanged, and
                    // GetOscilloscopeError then reports incompatible quantities.
                    bool slow = SlowOscilloscopeAllowed;
                    bool fast = FastOscilloscopeAllowed;
                    if (slow && fast &&
                        OscilloscopeInterval >= 0.01 && PreferSlowOscilloscope)
                        suggestion = MeasurementMode.SlowOscilloscope;
                    if (slow || fast)
                    {
                        if (suggestion == MeasurementMode.FastOscilloscope &&
                            !fast)
                            return MeasurementMode.SlowOscilloscope;
                        else if (
                            suggestion == MeasurementMode.SlowOscilloscope &&
                            !slow)
                            return MeasurementMode.FastOscilloscope;
                    }
                    return suggestion;
                }
                else if (suggestion == MeasurementMode.AutoOscilloscope)
                    return measurementMode;
            }
            return suggestion;
        }

        /// <summary>
        /// True unless some selected quantity that supports an oscilloscope mode lacks the slow
        /// one; quantities with neither mode are ignored, and no selection gives true.
        /// </summary>
        private bool GetSlowOscilloscopeAllowed()
        {
            bool allowed = true;
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in
                    input.SelectedQuantities)
                {
                    if (quantity.IsSlowOscilloscopeChannel ||
                        quantity.IsFastOscilloscopeChannel)
                        allowed = allowed &&
                            quantity.IsSlowOscilloscopeChannel;
                }
            }
            return allowed;
        }

        /// <summary>
        /// The fast counterpart: every selected quantity with any oscilloscope mode must support
        /// fast.
        /// </summary>
        private bool GetFastOscilloscopeAllowed()
        {
            bool allowed = true;
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in
                    input.SelectedQuantities)
                {
                    if (quantity.IsSlowOscilloscopeChannel ||
                        quantity.IsFastOscilloscopeChannel)
                        allowed = allowed &&
                            quantity.IsFastOscilloscopeChannel;
                }
            }
            return allowed;
        }

        /// <summary>
        /// True when any oscilloscope-capable selected quantity prefers slow, and also true when
        /// nothing is selected at all.
        /// </summary>
        private bool GetPreferSlowOscilloscope()
        {
            bool measured = false;
            bool preferSlow = false;
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in
                    input.SelectedQuantities)
                {
                    measured = true;
                    if (quantity.IsSlowOscilloscopeChannel ||
                        quantity.IsFastOscilloscopeChannel)
                        preferSlow = preferSlow ||
                            quantity.PreferSlowOscilloscope;
                }
            }
            return measured ? preferSlow : true;
        }

        /// <summary>
        /// The first sample is at time zero: 11 samples at 0.1 s last 1.0 s. Counts of zero or less
        /// mean unlimited and give 0.
        /// </summary>
        private double GetOscilloscopeTime()
        {
            if (oscilloscopeCount <= 0)
                return 0;
            return (oscilloscopeCount - 1) * oscilloscopeInterval;
        }

        /// <summary>
        /// Returns -1 in single mode or for unlimited recordings. While recording after the trigger
        /// it subtracts the slow reduction, the pretrigger span and the time since the trigger.
        /// Example: 10 s, reduction 0.5 s, 5 pretrigger samples at 0.1 s, 3 s since the trigger
        /// leave 6 s. Negative results become 0.
        /// </summary>
        private double GetOscilloscopeRemainingTime()
        {
            if (MeasurementMode == MeasurementMode.SingleMeasurement ||
                OscilloscopeTime == 0) return -1;

            double remainingTime = OscilloscopeTime;

            // Before the trigger only the slow reduction is taken off, since the recording has not
            // started yet.
            if (OscilloscopeStatus != OscilloscopeStates.Stopped)
            {
                if (MeasurementMode == MeasurementMode.SlowOscilloscope)
                    remainingTime -= SlowOscilloscopeReducedTime;
                if (OscilloscopeStatus != OscilloscopeStates.TriggerWaiting)
                    remainingTime -=
                        PretriggerCount * OscilloscopeInterval +
                        (DateTime.Now - OscilloscopeTriggerTime).TotalSeconds;
            }

            return remainingTime < 0 ? 0 : remainingTime;
        }

        /// <summary>
        /// Stops the recording and stores the interval, re-evaluates the automatic mode, then fits
        /// the interval to the mode while keeping the total recording time, and records it in
        /// LastOscilloscopeInterval.
        /// </summary>
        private void SetOscilloscopeInterval(double value)
        {
            // These flags make the setter act even when value equals the current interval, which
            // SetMeasurementMode relies on after a mode change.
            bool forceSlowOscilloscope =
                measurementMode == MeasurementMode.SlowOscilloscope &&
                value < 0.01;
            bool forceFastOscilloscope =
                measurementMode == MeasurementMode.FastOscilloscope &&
                value >= 0.1;
            if (oscilloscopeInterval != value ||
                forceSlowOscilloscope || forceFastOscilloscope)
            {
                // Any recording in progress is stopped before its interval changes.
                StopOscilloscope();
                oscilloscopeInterval = value;

                if (measurementMode != MeasurementMode.SingleMeasurement)
                    measurementMode = GetAllowedMeasurementMode(
                        MeasurementMode.AutoOscilloscope);

                //changed to slow osc mode. reduce to minimum slow interval
                if (measurementMode == MeasurementMode.SlowOscilloscope &&
                    value < 0.01)
                {
                    oscilloscopeInterval = 0.01;

                    // Keeps the total time: 101 samples at 0.005 s span 0.5 s, which at 0.01 s is
                    // round(100 / 0.01 * 0.005) + 1 = 51 samples. An unlimited count stays 0.
                    oscilloscopeCount = oscilloscopeCount > 0 ?
                        (int)Math.Round((oscilloscopeCount - 1) / oscilloscopeInterval * value) + 1 :
                        0;
                }
                else if (measurementMode == MeasurementMode.FastOscilloscope &&
                    value >= 0.1)
                {
                    // Fast mode with an interval of 0.1 s or more falls back to 0.05 s, and the
                    // count keeps the total recording time: 11 samples at 0.1 s become 21.
                    oscilloscopeInterval = 0.05;
                    oscilloscopeCount = oscilloscopeCount > 0 ?
                        (int)Math.Round((oscilloscopeCount - 1) / oscilloscopeInterval * value) + 1 :
                        0;
                }

                // Records the interval actually stored, after any forcing to 0.01 or 0.05 s.
                LastOscilloscopeInterval = oscilloscopeInterval;
                OnMeasurementParameterChanged();
            }
        }

        /// <summary>
        /// Only a running fast recording is stopped, because the oversampling count is only handed
        /// to the devices when a fast recording starts.
        /// </summary>
        private void SetOscilloscopeOversamplingCount(int value)
        {
            if (oscilloscopeOversamplingCount != value)
            {
                if (OscilloscopeMode == MeasurementMode.FastOscilloscope)
                    StopOscilloscope();
                oscilloscopeOversamplingCount = value;
                OnMeasurementParameterChanged();
            }
        }

        /// <summary>
        /// A fast recording is stopped because the devices were sized for the old count; a slow
        /// recording keeps running.
        /// </summary>
        private void SetOscilloscopeCount(int value)
        {
            if (oscilloscopeCount != value)
            {
                if (OscilloscopeMode == MeasurementMode.FastOscilloscope)
                    StopOscilloscope();
                oscilloscopeCount = value;
                OnMeasurementParameterChanged();
            }
        }

        /// <summary>
        /// The pretrigger shapes both slow buffering and fast device setup, so any recording is
        /// stopped first.
        /// </summary>
        private void SetPretriggerCount(int value)
        {
            if (pretriggerCount != value)
            {
                StopOscilloscope();
                pretriggerCount = value;
                OnMeasurementParameterChanged();
            }
        }

        private void SetTrigger(bool value)
        {
            if (trigger != value)
            {
                StopOscilloscope();
                trigger = value;
                OnMeasurementParameterChanged();
            }
        }

        /// <summary>
        /// Trigger candidates are the selected quantities that are analog or digital trigger
        /// channels, in input order.
        /// </summary>
        private ReadOnlyCollection<CASSYQuantity> GetTriggerQuantities()
        {
            List<CASSYQuantity> triggerQuantities =
                new List<CASSYQuantity>();
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in
                    input.SelectedQuantities)
                {
                    if (quantity.IsAnalogTriggerChannel ||
                        quantity.IsDigitalTriggerChannel)
                        triggerQuantities.Add(quantity);
                }
            }
            return new ReadOnlyCollection<CASSYQuantity>(triggerQuantities);
        }

        /// <summary>
        /// Values that are not current trigger candidates are stored as null. The change handlers
        /// move from the old quantity to the new one, so only the active trigger quantity reports
        /// symbol or range changes.
        /// </summary>
        private void SetTriggerQuantity(CASSYQuantity value)
        {
            if (triggerQuantity != value)
            {
                StopOscilloscope();
                if (triggerQuantity != null)
                {
                    triggerQuantity.SymbolChanged -= triggerQuantity_Changed;
                    triggerQuantity.RangeChanged -= triggerQuantity_Changed;
                }
                triggerQuantity =
                    TriggerQuantities.Contains(value) ? value : null;
                if (triggerQuantity != null)
                {
                    triggerQuantity.SymbolChanged += triggerQuantity_Changed;
                    triggerQuantity.RangeChanged += triggerQuantity_Changed;
                }
                OnMeasurementParameterChanged();
            }
        }

        /// <summary>
        /// A new symbol or range on the trigger quantity changes what the trigger means, so
        /// listeners are told.
        /// </summary>
        private void triggerQuantity_Changed(object sender, EventArgs e)
        {
            OnMeasurementParameterChanged();
        }

        private void SetTriggerValue(double value)
        {
            if (triggerValue != value)
            {
                StopOscilloscope();
                triggerValue = value;
                OnMeasurementParameterChanged();
            }
        }

        private void SetTriggerRising(bool value)
        {
            if (triggerRising != value)
            {
                StopOscilloscope();
                triggerRising = value;
                OnMeasurementParameterChanged();
            }
        }

        private void OnMeasurementParameterChanged()
        {
            if (MeasurementParameterChanged != null)
                MeasurementParameterChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the trigger flags sent to one CASSY when a fast recording starts. Devices
        /// implementing IOscilloscope2 wait on a sync bit, others on both channel bits.
        /// </summary>
        private TriggerBits GetTriggerBits(CASSY firstCASSY, CASSY cassy)
        {
            TriggerBits triggerBits = TriggerBits.None;
            TriggerBits waitBit = cassy is IOscilloscope2 ? TriggerBits.WaitSync : TriggerBits.WaitChan1 ^ TriggerBits.WaitChan2;
            if (Trigger && TriggerQuantity != null)
            {
                IWaveform w = TriggerQuantity as IWaveform;
                if (w != null)
                {
                    // A waveform trigger makes the device follow the common trigger line, except a
                    // single-shot generator on its own CASSY; the owning CASSY also drives that
                    // line.
                    if (!w.SingleShot || TriggerQuantity.CASSY != cassy)
                        triggerBits = TriggerBits.TG;
                    if (TriggerQuantity.CASSY == cassy)
                        triggerBits |= TriggerBits.SetTG;
                }
                else if (TriggerQuantity.CASSY == cassy)
                {
                    // The trigger quantity's own device triggers on it directly. The Rising bit is
                    // flipped once when the range maps Min to a larger integer than Max and once
                    // more when TriggerRising is set, so the two flips cancel for an inverted
                    // range with a rising trigger.
                    triggerBits = TriggerQuantity.TriggerBits | waitBit;
                    if (GetTriggerInt(TriggerQuantity.Range.Min) >
                        GetTriggerInt(TriggerQuantity.Range.Max))
                        triggerBits ^= TriggerBits.Rising;
                    if (TriggerRising)
                        triggerBits ^= TriggerBits.Rising;
                    if (cassy.CASSYClassType == CASSYTypes.Profi)
                        triggerBits |= TriggerBits.TrigAsSensor;
                }
                else
                    triggerBits |= TriggerBits.TG;
            }
            // Without a usable trigger, anything set above is replaced: the first CASSY waits with
            // its wait bit and every other CASSY on channel 1.
            if (Count > 0)
            {
                if (!Trigger || TriggerQuantity == null)
                    triggerBits = firstCASSY == cassy ? waitBit : TriggerBits.WaitChan1;
            }
            // A Pocket with more than one fast analog channel also gets SetSource.
            if (cassy.CASSYClassType == CASSYTypes.Pocket &&
                HasFastAnalogMultiplexInput(cassy))
                triggerBits |= TriggerBits.SetSource;

            // Toggling relays flip their measured value between 0 and 1 each time this runs, so it
            // changes state as well as returning flags. The source output only flips when its
            // value is exactly 0 or 1.
            RelaySource relay = this[cassy, 2] as RelaySource;
            if (relay != null)
            {
                IToggle toggleR = relay.QuantityR as IToggle;
                IToggle toggleS = relay.QuantityS as IToggle;
                if (relay.QuantityR.Selected && toggleR != null && toggleR.Toggle)
                {
                    relay.QuantityR.MeasuredValue = 1 - relay.QuantityR.MeasuredValue;
                    triggerBits |= TriggerBits.TrigAsSensor;
                }
                if (relay.QuantityS.Selected && toggleS != null && toggleS.Toggle)
                {
                    if (relay.QuantityS.MeasuredValue == 0 || relay.QuantityS.MeasuredValue == 1)
                    {
                        relay.QuantityS.MeasuredValue = 1 - relay.QuantityS.MeasuredValue;
                        triggerBits |= TriggerBits.SetSource;
                    }
                }
            }

            return triggerBits;
        }

        /// <summary>
        /// True when input 0 of the CASSY has more than one selected quantity that is both a fast
        /// oscilloscope and an analog trigger channel.
        /// </summary>
        private bool HasFastAnalogMultiplexInput(CASSY cassy)
        {
            CASSYIO input = this[cassy, 0];
            if (input == null) return false;

            int channels = 0;
            foreach (CASSYQuantity quantity in input.SelectedQuantities)
                if (quantity.IsFastOscilloscopeChannel &&
                    quantity.IsAnalogTriggerChannel)
                    channels++;

            return channels > 1;
        }

        /// <summary>
        /// Only analog trigger quantities convert a level into a device integer; otherwise 0 is
        /// sent.
        /// </summary>
        private int GetTriggerInt(double y)
        {
            if (TriggerQuantity == null ||
                !TriggerQuantity.IsAnalogTriggerChannel)
                return 0;
            return TriggerQuantity.GetTriggerInt(y);
        }

        /// <summary>
        /// Only in fast mode: sets one flag per selected fast analog quantity of the CASSY, sensor
        /// A or B when the quantity is a sensor, input A or B otherwise.
        /// </summary>
        private OscilloscopeChannels GetFastAnalogOscilloscopeChannels(CASSY cassy)
        {
            OscilloscopeChannels channels = OscilloscopeChannels.None;

            if (MeasurementMode == MeasurementMode.FastOscilloscope)
            {
                foreach (CASSYIO input in Items)
                {
                    if (input.CASSY == cassy)
                    {
                        foreach (CASSYQuantity quantity in
                            input.SelectedQuantities)
                        {
                            if (quantity.IsFastOscilloscopeChannel &&
                                quantity.IsAnalogTriggerChannel)
                            {
                                if (quantity.IsSensor)
                                    channels |= quantity.AB == 0 ?
                                        OscilloscopeChannels.SensorA :
                                        OscilloscopeChannels.SensorB;
                                else
                                    channels |= quantity.AB == 0 ?
                                        OscilloscopeChannels.InputA :
                                        OscilloscopeChannels.InputB;
                            }
                        }
                    }
                }
            }

            return channels;
        }

        /// <summary>
        /// Distinct CASSYs with at least one selected fast oscilloscope channel, in order of first
        /// appearance. A CASSY already listed is not added again.
        /// </summary>
        private ReadOnlyCollection<CASSY> GetActiveFastOscilloscopeCASSYs()
        {
            List<CASSY> cassys = new List<CASSY>();
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in input.SelectedQuantities)
                {
                    if (quantity.IsFastOscilloscopeChannel &&
                        !cassys.Contains(input.CASSY))
                    {
                        cassys.Add(input.CASSY);
                        break;
                    }
                }
            }
            return new ReadOnlyCollection<CASSY>(cassys);
        }

        /// <summary>
        /// Passes the stop to every input.
        /// </summary>
        public void StopMeasurement()
        {
            foreach (CASSYIO input in Items)
                input.StopMeasurement();
        }

        /// <summary>
        /// Takes one reading of all selected quantities under the shared mutex and shows them on
        /// displays. Returns true when no timer-based quantity is still pending, meaning the values
        /// are complete; the slow tick uses this to decide whether new values exist.
        /// </summary>
        public bool DoSingleMeasurement()
        {
            try
            {
                SingleMeasurementMutex.WaitOne();
                // Timers are armed only when no earlier call left a timer pending.
                if (!waitingForTimer)
                {
                    CASSYs cassys = null;
                    foreach (CASSYIO input in Items)
                    {
                        foreach (CASSYQuantity quantity in
                            input.SelectedQuantities)
                        {
                            ITimerPending timerPending = quantity as ITimerPending;
                            if (timerPending != null)
                            {
                                timerPending.TimerPending = false;
                                IGateTime gateTime = quantity as IGateTime;
                                // Quantities with no gate time, or a positive one, are armed; a
                                // zero gate time leaves the quantity not pending.
                                if (gateTime == null || gateTime.GateTime > 0)
                                {
                                    timerPending.TimerPending = true;
                                    cassys = input.CASSY.CASSYs;
                                    // A CASSY outside a CASSYs collection starts its timer
                                    // directly, and the listed exceptions are swallowed. cassys
                                    // keeps the value from the last armed quantity.
                                    if (cassys == null)
                                        try
                                        {
                                            input.TimerCASSY.StartTimer(false);
                                        }
                                        catch (NullReferenceException) { }
                                        catch (CASSYException) { }
                                }
                            }
                        }
                    }
                    // One collection-wide start after the loop, so grouped devices begin together.
                    if (cassys != null)
                        try
                        {
                            cassys.StartTimers();
                        }
                        catch (CASSYException) { }
                }

                // The reading pass runs on every call, pending or not, so displays and pending
                // flags stay current.
                bool pending = false;
                IDisplay display = null;
                int cassyOffs = 0;
                foreach (CASSYIO input in Items)
                {
                    foreach (CASSYQuantity quantity in input.SelectedQuantities)
                    {
                        // When an input has a pending quantity only that one is measured; the
                        // others keep their last value and are shown with feedback false.
                        bool feedback = quantity == input.PendingQuantity ||
                            input.PendingQuantity == null;
                        if (feedback)
                        {
                            try
                            {
                                quantity.SetMeasuredValue();
                            }
                            catch (Exception)
                            {
                                // A failed reading becomes NaN instead of ending the whole pass.
                                quantity.MeasuredValue = Double.NaN;
                            }
                            IAutoRange autoRange =
                                quantity as IAutoRange;
                            if (quantity.ValueValid &&
                                autoRange != null && autoRange.AutoRange)
                            {
                                autoRange.DoAutoRange();
                            }
                        }
                        // Each display's slot counter starts at 0 whenever the display changes
                        // from the previous visible quantity. Quantities are numbered 0, 1, 2 per
                        // consecutive run on one display.
                        IDisplay newDisplay = quantity.Visible ?
                            quantity.CASSY as IDisplay : null;
                        if (newDisplay != null)
                        {
                            if (newDisplay != display)
                            {
                                display = newDisplay;
                                cassyOffs = 0;
                            }
                            quantity.SetDisplayValue(display,
                                cassyOffs++, feedback);
                        }
                        ITimerPending qtyTimer = quantity as ITimerPending;
                        // Any still-pending timer quantity makes the whole call report incomplete.
                        if (qtyTimer != null)
                            pending |= qtyTimer.TimerPending;
                        IMcaControl mcaQuantity = quantity as IMcaControl;
                        if (mcaQuantity != null)
                            mcaQuantity.PlannedTime = OscilloscopeTime;
                    }
                }
                // Stores and returns in one step: pending true sets waitingForTimer and returns
                // false.
                return !(waitingForTimer = pending);
            }
            finally
            {
                SingleMeasurementMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Starts single-shot function generators (at most one per input), builds a new
        /// high-priority timer and resets the stopwatch and trigger state. The first sample is due
        /// shortly before time zero.
        /// </summary>
        private void StartSlowOscilloscope()
        {
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in
                    input.SelectedQuantities)
                {
                    IWaveform w = quantity as IWaveform;
                    if (w != null && w.SingleShot &&
                        quantity.StartFunctionGenerator(true))
                        break;
                }
            }

            oscilloscopeTimer.Dispose();
            oscilloscopeTimer = new ThreadedTimer();
            oscilloscopeTimer.Priority = System.Threading.ThreadPriority.Highest;
            oscilloscopeTimer.PreventStandBy = true;
            oscilloscopeTimer.ThreadedTick += oscilloscopeTimer_ThreadedTick;
            // The timer ticks every 10 ms at most while waiting for the trigger: 0.1 s gives 10 ms
            // and 0.005 s gives 5 ms. After the trigger it is slowed.
            oscilloscopeTimer.Interval = Math.Min(
                10, (int)Math.Round(1000 * OscilloscopeInterval));
            oscilloscopeTimer.MinInterval = 2;

            oscilloscopeWatch.Reset();

            // Without a trigger the pretrigger counts as full from the start, so the first tick
            // triggers at once.
            pretriggerFull = !Trigger || TriggerQuantity == null;
            lastTriggerValue = Double.NaN;
            // Takes a tenth of an interval plus 2 ms, capped at 50 ms: 0.1 s gives -0.012 s, 1 s
            // would give -0.102 and is capped to -0.05.
            nextTime =
                -OscilloscopeInterval / 10 - 0.002;
            if (nextTime < -0.05)
                nextTime = -0.05;
            oscilloscopeTimer.Enabled = true;
        }

        /// <summary>
        /// One slow tick on the timer thread: check for stop, let listeners disable the tick,
        /// measure, test the trigger, then let listeners decide whether the reading is stored as
        /// pretrigger or measurement. Finally trim the pretrigger buffer and store values.
        /// </summary>
        private void oscilloscopeTimer_ThreadedTick(object sender, TimerEventArgs e)
        {
            double timerValue = e.ElapsedMilliseconds / 1000.0;

            // Ends when the mode is no longer slow, StopOscilloscope having reset it, or when a
            // running limited recording has passed its length. With 10 s, 5 pretrigger samples at
            // 0.1 s and a 0.5 s reduction it stops 9 s after the trigger.
            if (OscilloscopeMode != MeasurementMode.SlowOscilloscope ||
                (oscilloscopeStatus == OscilloscopeStates.Run &&
                OscilloscopeTime > 0 && timerValue - triggerTime >
                OscilloscopeTime - PretriggerCount *
                OscilloscopeInterval - SlowOscilloscopeReducedTime))
            {
                StopSlowOscilloscope();
                return;
            }

            // The index is the number of the next sample, and the time is counted from the
            // trigger.
            SlowOscilloscopeTickEventArgs tickEventArgs =
                new SlowOscilloscopeTickEventArgs(
                oscilloscopeStatus, times.Count + 1,
                timerValue - triggerTime);
            OnSlowOscilloscopeTick(tickEventArgs);
            if (tickEventArgs.Disabled) return;

            // Measures on every tick; newVals is false while a timer quantity is pending.
            bool newVals = DoSingleMeasurement();

            if (oscilloscopeStatus == OscilloscopeStates.TriggerWaiting)
            {
                // The trigger is only tested once the pretrigger buffer is full, or already holds
                // PretriggerCount samples.
                if (pretriggerFull || pretriggerTimes.Count >= PretriggerCount)
                {
                    bool trigger = !Trigger || TriggerQuantity == null;
                    if (!trigger && newVals)
                    {
                        ITriggered triggered = TriggerQuantity as ITriggered;
                        if (triggered != null)
                            trigger = triggered.Triggered;
                        else
                        {
                            // A level crossing needs two valid readings. For a rising trigger at
                            // 2.0, a last value of 1.9 and a current value of 2.1 fire; for
                            // falling, the last value must be above 2.0 and the current one at or
                            // below it.
                            if (!Double.IsNaN(TriggerQuantity.Value) &&
                                !Double.IsNaN(lastTriggerValue))
                                trigger =
                                    ((TriggerQuantity.Value > TriggerValue) == TriggerRising) &&
                                    ((lastTriggerValue <= TriggerValue) == TriggerRising);
                            lastTriggerValue = TriggerQuantity.Value;
                        }
                    }
                    if (trigger)
                    {
                        // The trigger time is the averaged IBmwTime when quantities provide one,
                        // otherwise the timer time. The next sample is then scheduled relative to
                        // it.
                        triggerTime = GetBmwCorrectedTime(timerValue);
                        nextTime = -OscilloscopeInterval / 10 - 0.002;
                        if (nextTime < -0.05)
                            nextTime = -0.05;
                        nextTime += triggerTime;
                        // Buffered pretrigger samples become the first stored samples, with
                        // negative times relative to the trigger.
                        foreach (double pretriggerTime in pretriggerTimes)
                        {
                            double t = pretriggerTime;
                            times.Add(t - triggerTime);
                        }
                        foreach (CASSYIO input in Items)
                            foreach (CASSYQuantity quantity in input.SelectedQuantities)
                                foreach (double pretriggerValue in quantity.pretriggerValues)
                                {
                                    double value = pretriggerValue;
                                    if (!AddOwnSlowOscilloscopeTimeValues(quantity,
                                        value, triggerTime))
                                    {
                                        // CASSYTimerTime quantities buffered timer times, so they
                                        // are made relative to the trigger like the shared times.
                                        quantity.values.Add(
                                            quantity is CASSYTimerTime ?
                                            value - triggerTime :
                                            value);
                                    }
                                }
                        oscilloscopeStatus = OscilloscopeStates.Run;
                        oscilloscopeTriggerTime = DateTime.Now;
                        oscilloscopeWatch.Start();
                        // After the trigger the timer ticks at the interval, but at most every 100
                        // ms: 0.5 s gives 100 ms, 0.05 s gives 50 ms.
                        oscilloscopeTimer.Interval = Math.Min(100,
                            (int)Math.Round(1000.0 * OscilloscopeInterval));
                    }
                }
            }

            // Measurement is offered only when the reading is complete and the sample is due.
            tickEventArgs = new SlowOscilloscopeTickEventArgs(
                newVals && timerValue >= nextTime, oscilloscopeStatus,
                times.Count + 1, timerValue - triggerTime);
            OnSlowOscilloscopeTick(tickEventArgs);
            if (tickEventArgs.StopMeasurement)
            {
                StopSlowOscilloscope();
                return;
            }
            // Moving nextTime forward one interval per stored sample keeps samples on the planned
            // time grid.
            if (tickEventArgs.DoPretrigger || tickEventArgs.DoMeasurement)
                nextTime += OscilloscopeInterval;

            // Pretrigger samples are only buffered when a pretrigger is set. Slow channels that
            // are not MCA channels take part, and CASSYTimerTime quantities without their own time
            // store the timer time.
            if (tickEventArgs.DoPretrigger &&
                !tickEventArgs.CancelMeasurement && PretriggerCount > 0)
            {
                pretriggerTimes.Add(GetBmwCorrectedTime(timerValue));
                foreach (CASSYIO input in Items)
                    foreach (CASSYQuantity quantity in input.SelectedQuantities)
                    {
                        if (quantity.IsSlowOscilloscopeChannel &&
                            !quantity.IsMcaOscilloscopeChannel)
                        {
                            CASSYTimerTime timerTime =
                                quantity as CASSYTimerTime;
                            quantity.pretriggerValues.Add((timerTime != null &&
                                !timerTime.CanOwnSlowOscilloscopeTime) ?
                                timerValue : quantity.Value);
                        }
                    }
            }
            // Drops samples older than the pretrigger span: with 5 samples at 0.1 s, entries more
            // than 0.5 s old go, from pretriggerTimes and every quantity's pretriggerValues alike,
            // keeping both lists in step.
            while (pretriggerTimes.Count > 0 &&
                timerValue - pretriggerTimes[0] > PretriggerCount * OscilloscopeInterval)
            {
                pretriggerFull = true;
                pretriggerTimes.RemoveAt(0);
                foreach (CASSYIO input in Items)
                    foreach (CASSYQuantity quantity in input.SelectedQuantities)
                    {
                        if (quantity.IsSlowOscilloscopeChannel &&
                            !quantity.IsMcaOscilloscopeChannel)
                        {
                            quantity.pretriggerValues.RemoveAt(0);
                        }
                    }
            }

            bool stopMeasurement = false;
            if (tickEventArgs.DoMeasurement && !tickEventArgs.CancelMeasurement)
            {
                // The fallback time from the sample count is only used when no input has a
                // selection; otherwise the corrected time since the trigger is used.
                double time = times.Count * OscilloscopeInterval;
                foreach (CASSYIO input in Items)
                {
                    if (input.SelectedQuantities.Count > 0)
                    {
                        time = GetBmwCorrectedTime(timerValue) - triggerTime;
                        break;
                    }
                }
                times.Add(time);
                foreach (CASSYIO input in Items)
                {
                    foreach (CASSYQuantity quantity in input.SelectedQuantities)
                    {
                        if (quantity.IsSlowOscilloscopeChannel &&
                            !quantity.IsMcaOscilloscopeChannel)
                        {
                            if (!AddOwnSlowOscilloscopeTimeValues(quantity,
                                quantity.Value, triggerTime))
                            {
                                // Quantities that do not keep their own time list store their
                                // value, and CASSYTimerTime quantities store the shared sample
                                // time.
                                quantity.values.Add(quantity is CASSYTimerTime ?
                                    time : quantity.Value);
                            }
                            WELVAVEX.Api.IOs.CommIOs.IPolar polar =
                                quantity as WELVAVEX.Api.IOs.CommIOs.IPolar;
                            // Any IPolar quantity reporting Stopped ends the recording after this
                            // sample.
                            if (polar != null)
                                stopMeasurement |= polar.Stopped;
                        }
                    }
                }
            }
            if (stopMeasurement)
                StopSlowOscilloscope();
        }

        /// <summary>
        /// Handles CASSYTimerTime quantities that keep their own time list, and quantities whose x
        /// quantity is such a timer. Returns true when the value was handled, so the caller skips
        /// the normal add.
        /// </summary>
        private static bool AddOwnSlowOscilloscopeTimeValues(
            CASSYQuantity q, double value, double triggerTime)
        {
            CASSYTimerTime tt = q as CASSYTimerTime;
            if (tt != null && tt.CanOwnSlowOscilloscopeTime)
            {
                if (Double.IsNaN(value))
                    return true;
                // Times are stored relative to the trigger and an unchanged time is not stored
                // twice: 5.3 with a trigger at 2.0 adds 3.3 unless 3.3 is already last. NaN is
                // dropped but still counts as handled.
                if (q.values.Count == 0 ||
                    q.values[q.values.Count - 1] != value - triggerTime)
                    q.values.Add(value - triggerTime);
                return true;
            }
            tt = q.DefaultXQuantity as CASSYTimerTime;
            if (tt != null && tt.CanOwnSlowOscilloscopeTime)
            {
                // A quantity plotted against such a timer only adds values while it has fewer
                // values than the timer has times, keeping the two lists the same length.
                if (q.Values.Count < tt.values.Count)
                    q.values.Add(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Averages BmwTime over all selected quantities implementing IBmwTime: 1.2 and 1.4 give
        /// 1.3. With none it returns the timer time given.
        /// </summary>
        private double GetBmwCorrectedTime(double time)
        {
            double sum = 0;
            int count = 0;
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in input.SelectedQuantities)
                {
                    IBmwTime bmwTime = quantity as IBmwTime;
                    if (bmwTime != null)
                    {
                        sum += bmwTime.BmwTime;
                        count++;
                    }
                }
            }
            return count > 0 ? sum / count : time;
        }

        private void OnSlowOscilloscopeTick(SlowOscilloscopeTickEventArgs e)
        {
            if (SlowOscilloscopeTick != null)
                SlowOscilloscopeTick(this, e);
        }

        /// <summary>
        /// Stops MCA quantities and single-shot generators, disables the timer and signals the
        /// stopped event. StopOscilloscope waits on that event, and DoOscilloscope moves on from
        /// ThreadStopped.
        /// </summary>
        private void StopSlowOscilloscope()
        {
            foreach (CASSYIO input in Items)
            {
                foreach (CASSYQuantity quantity in input.SelectedQuantities)
                {
                    IMcaControl mcaControl = quantity as IMcaControl;
                    if (mcaControl != null)
                        mcaControl.Stop();
                    IWaveform w = quantity as IWaveform;
                    if (w != null && w.SingleShot)
                        quantity.StopFunctionGenerator(false);
                }
            }
            oscilloscopeTimer.Enabled = false;
            oscilloscopeStatus = OscilloscopeStates.ThreadStopped;
            oscilloscopeThreadStopped.Set();
        }

        /// <summary>
        /// Resets every active fast CASSY with interval, count, channels and trigger flags, starts
        /// their timers and oscilloscopes together, then polls them on a thread-pool thread until
        /// all fast channels stop or the mode is reset.
        /// </summary>
        private void StartFastOscilloscope()
        {
            ReadOnlyCollection<CASSY> cassys = ActiveFastOscilloscopeCASSYs;

            foreach (CASSY cassy in cassys)
            {
                try
                {
                    // Each device is sized for the samples after the pretrigger plus 4: 1000
                    // samples with 100 pretrigger give 904. The size is at least 1 and never above
                    // the device maximum, and unlimited recordings use the maximum.
                    int maxOscilloscopeCount =
                        OscilloscopeCount > 0 ? OscilloscopeCount - PretriggerCount + 4 :
                        cassy.MaxOscilloscopeCount;
                    if (maxOscilloscopeCount <= 0) maxOscilloscopeCount = 1;
                    if (maxOscilloscopeCount > cassy.MaxOscilloscopeCount)
                        maxOscilloscopeCount = cassy.MaxOscilloscopeCount;
                    IOscilloscope2 c2 = cassy as IOscilloscope2;
                    if (c2 != null)
                    {
                        // Extra pretrigger samples for synchronizing IOscilloscope2 devices:
                        // 0.0001 s gives 2, 0.001 s gives 0. One more is added when the leading
                        // CASSY is an IOscilloscope2.
                        int syncCount = (int)Math.Round(
                            0.0002 / OscilloscopeInterval);
                        // The leading CASSY is the trigger quantity's device when triggering,
                        // otherwise the first active fast CASSY.
                        CASSY firstCASSY = Trigger && TriggerQuantity != null ?
                            TriggerQuantity.Input.CASSY : cassys[0];
                        if (firstCASSY is IOscilloscope2)
                            syncCount++;
                        c2.ResetOscilloscope2(
                            OscilloscopeInterval,
                            OscilloscopeOversamplingCount,
                            PretriggerCount + syncCount,
                            maxOscilloscopeCount,
                            GetFastAnalogOscilloscopeChannels(cassy),
                            GetTriggerBits(cassys[0], cassy),
                            GetTriggerInt(TriggerValue));
                    }
                    else
                    {
                        IOscilloscope c = cassy as IOscilloscope;
                        if (c != null)
                            c.ResetOscilloscope(
                                OscilloscopeInterval,
                                maxOscilloscopeCount,
                                GetTriggerBits(cassys[0], cassy),
                                GetTriggerInt(TriggerValue));
                    }
                }
                catch (CASSYException) { }
            }

            try
            {
                // Timers and oscilloscopes are started as a group after all devices were reset.
                CASSYs.StartTimers(cassys);
                CASSYs.StartOscilloscopes(cassys);
            }
            catch (CASSYException) { }
            oscilloscopeWatch.Reset();
            // Without a trigger the recording runs from the start; otherwise the worker starts the
            // stopwatch when the trigger fires.
            if (!Trigger || TriggerQuantity == null)
                oscilloscopeWatch.Start();

            // The worker owns the polling loop; whatever ends it, its finally marks ThreadStopped
            // and signals the event.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    CASSY firstCASSY = Trigger && TriggerQuantity != null ?
                        TriggerQuantity.Input.CASSY : cassys[0];
                    IOscilloscope cassy = firstCASSY as IOscilloscope;
                    IOscilloscope2 cassy2 = firstCASSY as IOscilloscope2;
                    // Polls only the leading CASSY until it leaves the trigger-waiting state,
                    // letting fast channels update while waiting. StopOscilloscope ends the wait
                    // by resetting oscilloscopeMode.
                    while (oscilloscopeMode == MeasurementMode.FastOscilloscope)
                    {
                        if (cassy2 != null)
                            cassy2.SetOscilloscopeStatusAndTimes2();
                        else
                            cassy.SetOscilloscopeStatusAndTimes();
                        foreach (CASSYIO input in Items)
                        {
                            foreach (CASSYQuantity quantity in input.SelectedQuantities)
                            {
                                if (quantity.IsFastOscilloscopeChannel)
                                    quantity.WaitingForTrigger();
                            }
                        }
                        if (cassy.OscilloscopeStatus != OscilloscopeStates.TriggerWaiting)
                            break;
                    }
                    // After the trigger, and only if not stopped meanwhile, the trigger time is
                    // recorded and every other CASSY's status is refreshed once.
                    if (oscilloscopeMode == MeasurementMode.FastOscilloscope)
                    {
                        oscilloscopeTriggerTime = DateTime.Now;
                        oscilloscopeWatch.Start();
                        foreach (CASSY c in cassys)
                            if (c != firstCASSY)
                            {
                                IOscilloscope o = c as IOscilloscope;
                                IOscilloscope2 o2 = c as IOscilloscope2;
                                if (o2 != null)
                                    o2.SetOscilloscopeStatusAndTimes2();
                                else
                                    o.SetOscilloscopeStatusAndTimes();
                            }
                    }

                    // Each pass reads new values from every fast channel. The status becomes Run
                    // if any channel runs, TriggerWaiting if any waits and none runs, and the loop
                    // ends when all report something else.
                    while (oscilloscopeMode == MeasurementMode.FastOscilloscope)
                    {
                        OscilloscopeStates status = OscilloscopeStates.Stopped;
                        foreach (CASSYIO input in Items)
                        {
                            foreach (CASSYQuantity quantity in input.SelectedQuantities)
                            {
                                if (quantity.IsFastOscilloscopeChannel)
                                {
                                    // Once the elapsed time reaches the recording length minus the
                                    // pretrigger span, the device timers are stopped and the
                                    // stopwatch reset.
                                    if (OscilloscopeTime > 0 &&
                                        OscilloscopeElapsedTime >= OscilloscopeTime -
                                        PretriggerCount * OscilloscopeInterval)
                                    {
                                        CASSYs.StopTimers(cassys);
                                        oscilloscopeWatch.Reset();
                                    }
                                    switch (quantity.SetOscilloscopeValues(cassy))
                                    {
                                        case OscilloscopeStates.Run:
                                            status = OscilloscopeStates.Run;
                                            break;
                                        case OscilloscopeStates.TriggerWaiting:
                                            if (status != OscilloscopeStates.Run)
                                                status = OscilloscopeStates.TriggerWaiting;
                                            break;
                                    }
                                    // Times are appended up to the longest value list; pretrigger
                                    // samples get negative times: with 10 pretrigger samples at
                                    // 0.001 s, index 0 is -0.01 s.
                                    for (int i = times.Count;
                                        i < quantity.Values.Count; i++)
                                    {
                                        times.Add((i - PretriggerCount) *
                                            OscilloscopeInterval);
                                    }
                                }
                            }
                        }

                        // Stopping here leaves oscilloscopeStatus at its last running value until
                        // the finally block sets ThreadStopped.
                        if (status == OscilloscopeStates.Stopped)
                            break;

                        oscilloscopeStatus = status;
                    }
                }
                catch (ArgumentOutOfRangeException) { }
                catch (ObjectDisposedException) { }
                catch (NullReferenceException) { }
                catch (CASSYException) { }
                finally
                {
                    oscilloscopeStatus = OscilloscopeStates.ThreadStopped;
                    oscilloscopeThreadStopped.Set();
                }
            });
        }

        /// <summary>
        /// Smallest device maximum among active fast CASSYs, or int.MaxValue when none is active.
        /// </summary>
        private int GetMaxOscilloscopeCount()
        {
            int maxOscilloscopeCount = int.MaxValue;
            foreach (CASSY cassy in ActiveFastOscilloscopeCASSYs)
                maxOscilloscopeCount = Math.Min(maxOscilloscopeCount,
                    cassy.MaxOscilloscopeCount);
            return maxOscilloscopeCount;
        }

        /// <summary>
        /// Checks in order and returns the first problem found: invalid inputs or CASSYs,
        /// quantities unfit for the mode, CASSY combinations in fast mode, interval limits, then
        /// sample counts.
        /// </summary>
        private OscilloscopeError GetOscilloscopeError()
        {
            foreach (CASSYIO input in Items)
            {
                if (input.ShowInvalidMark || input.CASSY.ShowInvalidMark)
                    return OscilloscopeError.IncompatibleCASSYIO;
            }
            // && binds tighter than ||, so this is slow mode without slow support, or fast mode
            // without fast support.
            if (MeasurementMode == MeasurementMode.SlowOscilloscope &&
                !SlowOscilloscopeAllowed ||
                MeasurementMode == MeasurementMode.FastOscilloscope &&
                !FastOscilloscopeAllowed)
                return OscilloscopeError.IncompatibleQuantities;
            if (MeasurementMode == MeasurementMode.FastOscilloscope)
            {
                int needed = 0;
                int sens = 0;
                int other = 0;
                // Any number of cascadeable CASSYs count as 1, any number of Pockets as 1, each
                // other CASSY as 1. Two cascadeable devices pass; one cascadeable plus one Pocket,
                // or two other devices, give 2 and fail.
                foreach (CASSY c in ActiveFastOscilloscopeCASSYs)
                {
                    if (c.CASSYs != null && c.CASSYs.HasMultipleCascades)
                        return OscilloscopeError.IncompatibleCASSYs;
                    if (c.IsCascadeable)
                        needed = 1;
                    else if (c.CASSYClassType == CASSYTypes.Pocket)
                        sens = 1;
                    else
                        other++;
                }
                if (needed + sens + other > 1)
                    return OscilloscopeError.IncompatibleCASSYs;
            }
            if (MeasurementMode != MeasurementMode.SingleMeasurement)
            {
                foreach (CASSY cassy in ActiveFastOscilloscopeCASSYs)
                {
                    // A device that cannot sample as fast as the interval rejects it.
                    if (cassy.MinIntervalTime > OscilloscopeInterval)
                        return OscilloscopeError.IncompatibleOscilloscopeInterval;
                    switch (cassy.CASSYClassType)
                    {
                        case CASSYTypes.Sensor2:
                            // Below 0.000002 s a Sensor2 rejects active inputs with a SensorBox
                            // above 0.
                            if (OscilloscopeInterval < 0.000002)
                            {
                                CASSYIO inputA =
                                    this[cassy, 0, true];
                                CASSYIO inputB =
                                    this[cassy, 1, true];
                                if ((inputA != null && inputA.SensorBox > 0 &&
                                    inputA.SelectedQuantities.Count > 0) ||
                                    (inputB != null && inputB.SensorBox > 0 &&
                                    inputB.SelectedQuantities.Count > 0))
                                    return OscilloscopeError.IncompatibleOscilloscopeInterval;
                            }
                            break;
                        case CASSYTypes.Pocket2:
                            if (OscilloscopeInterval < 0.0005 &&
                                HasFastAnalogMultiplexInput(cassy))
                                return OscilloscopeError.IncompatibleOscilloscopeInterval;
                            break;
                    }
                }
            }
            if (MeasurementMode == MeasurementMode.FastOscilloscope)
            {
                if (OscilloscopeCount > MaxOscilloscopeCount)
                    return OscilloscopeError.TooManyValues;
                // Reads as (unlimited and below 0.01 s) or more than 500000 samples;
                // StartOscilloscope still runs with this result.
                if (OscilloscopeCount == 0 &&
                    OscilloscopeInterval < 0.01 || OscilloscopeCount > 500000)
                    return OscilloscopeError.ManyValues;
            }
            return OscilloscopeError.None;
        }

        /// <summary>
        /// Stops any recording, refuses single mode and blocking errors, then prepares quantities
        /// and inputs and starts the fast or slow loop. IncompatibleCASSYIO, ManyValues and
        /// TooManyValues do not prevent a start.
        /// </summary>
        public OscilloscopeError StartOscilloscope()
        {
            StopOscilloscope();
            if (MeasurementMode == MeasurementMode.SingleMeasurement)
                return OscilloscopeError.SingleMeasurement;

            switch (OscilloscopeError)
            {
                case OscilloscopeError.None:
                case OscilloscopeError.IncompatibleCASSYIO:
                case OscilloscopeError.ManyValues:
                case OscilloscopeError.TooManyValues:
                    break; //no error
                default:
                    return OscilloscopeError; //error
            }

            oscilloscopeStartTime = DateTime.Now;
            oscilloscopeTriggerTime = new DateTime();
            // Setting oscilloscopeMode is what keeps the slow tick and fast worker running, and it
            // must be set before they start.
            oscilloscopeMode = MeasurementMode;
            // Every quantity is told the mode, selected or not, and StopOscilloscope resets every
            // one of them again.
            foreach (CASSYIO input in Items)
                foreach (CASSYQuantity quantity in input)
                    quantity.OscilloscopeMode = MeasurementMode;
            pretriggerTimes.Clear();
            times.Clear();

            foreach (CASSYIO input in Items)
                input.InitOscilloscope(OscilloscopeInterval, PretriggerCount,
                    OscilloscopeCount);

            // Reset before the loop starts so StopOscilloscope waits for it; each loop sets the
            // event when it ends.
            oscilloscopeThreadStopped.Reset();
            oscilloscopeStatus = OscilloscopeStates.TriggerWaiting;
            if (MeasurementMode == MeasurementMode.FastOscilloscope)
                StartFastOscilloscope();
            else
                StartSlowOscilloscope();
            return OscilloscopeError.None;
        }

        /// <summary>
        /// One step of a polling state machine: Stopped starts a recording, Run and TriggerWaiting
        /// sleep 10 ms, ThreadStopped becomes Complete, and Complete stops and resets. Returns true
        /// once the status is Stopped after the step.
        /// </summary>
        public bool DoOscilloscope()
        {
            switch (OscilloscopeStatus)
            {
                case OscilloscopeStates.Stopped:
                    StartOscilloscope();
                    break;
                case OscilloscopeStates.Run:
                case OscilloscopeStates.TriggerWaiting:
                    Thread.Sleep(10);
                    break;
                case OscilloscopeStates.ThreadStopped:
                    oscilloscopeStatus = OscilloscopeStates.Complete;
                    break;
                case OscilloscopeStates.Complete:
                    StopOscilloscope();
                    break;
            }
            return OscilloscopeStatus == OscilloscopeStates.Stopped;
        }

        /// <summary>
        /// Does nothing if no recording runs. Otherwise resets oscilloscopeMode, waits until the
        /// running loop signals its end, then stops fast devices, re-initialises ranges and sensor
        /// boxes, and stops all inputs.
        /// </summary>
        public void StopOscilloscope()
        {
            if (oscilloscopeMode == MeasurementMode.SingleMeasurement)
                return;

            // Resetting the mode first makes the fast worker's loops and the slow tick's stop test
            // see the end, so the wait below can finish.
            oscilloscopeMode = MeasurementMode.SingleMeasurement;
            // Blocks the caller until the loop's thread has signalled, so no loop touches inputs
            // or times after this point.
            oscilloscopeThreadStopped.WaitOne();
            foreach (CASSYIO input in Items)
                foreach (CASSYQuantity quantity in input)
                    quantity.OscilloscopeMode = MeasurementMode.SingleMeasurement;
            // Checks the configured mode, not the recording's, to decide whether devices must be
            // stopped and ranges re-initialised.
            if (MeasurementMode == MeasurementMode.FastOscilloscope)
            {
                try
                {
                    CASSYs.StopOscilloscopes(ActiveFastOscilloscopeCASSYs);
                    CASSYs.StopTimers(ActiveFastOscilloscopeCASSYs);
                }
                catch (CASSYException) { }

                foreach (CASSYIO input in Items)
                    input.InitRanges();
            }
            // Sensor boxes of every input's CASSY are invalidated after each stop, whichever mode
            // ran.
            foreach (CASSYIO input in Items)
                input.CASSY.InvalidateSensorBoxes();
            oscilloscopeStatus = OscilloscopeStates.Stopped;
            oscilloscopeWatch.Reset();
            StopMeasurement();
        }
    }
}
