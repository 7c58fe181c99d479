using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using WELVAVEX.Components;
using System.Drawing;

namespace WELVAVEX.Api.IOs {
    /// <summary>
    /// Base class for all CASSY inputs and outputs.
    /// </summary>
    public abstract class CASSYIO : ReadOnlyCollection<CASSYQuantity>, IShowInvalidMark {

        // Properties

        CASSY cassy;
        /// <summary>
        /// Gets the CASSY device associated to this instance.
        /// </summary>
        public CASSY CASSY {
            get { return cassy; }
        }

        ITimer timerCASSY;
        internal ITimer TimerCASSY {
            get { return timerCASSY; }
        }

        ITimer2 timerCASSY2;
        internal ITimer2 TimerCASSY2 {
            get { return timerCASSY2; }
        }

        IOscilloscope oscilloscopeCASSY;
        internal IOscilloscope OscilloscopeCASSY {
            get { return oscilloscopeCASSY; }
        }

        IOscilloscope2 oscilloscopeCASSY2;
        internal IOscilloscope2 OscilloscopeCASSY2 {
            get { return oscilloscopeCASSY2; }
        }

        int ab;
        /// <summary>
        /// Gets the index of the IO device.
        /// </summary>
        public int AB {
            get { return ab; }
        }

        /// <summary>
        /// Gets a collection of <see cref="CASSYTypes"/> containing all
        /// Interfaces, Experiment Boxes and Control Modules that this IO
        /// composition can be connected to.
        /// </summary>
        public abstract ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
            get;
        }

        int sensorBox;
        /// <summary>
        /// Gets the identifier of the sensors connected to this IO device.
        /// </summary>
        public int SensorBox {
            get { return sensorBox; }
        }

        int scannedSensorBox;
        internal int ScannedSensorBox {
            get { return scannedSensorBox; }
        }

        bool sensorBoxValid;
        /// <summary>
        /// Gets a value indicating whether the sensors that are connected to
        /// this IO device are matching the selected quantities.
        /// </summary>
        public bool SensorBoxValid {
            get { return sensorBoxValid; }
            protected set { sensorBoxValid = value; }
        }

        bool visible;
        internal bool Visible {
            get { return visible; }
            set { visible = value; }
        }

        FirmwareStates firmwareStatus;
        /// <summary>
        /// Gets a value indicating whether the firmware version of this IO is outdated.
        /// </summary>
        public virtual FirmwareStates FirmwareStatus {
            get { return firmwareStatus; }
            set { firmwareStatus = value; }
        }

        /// <summary>
        /// Gets the name of the sensors connected to this IO device.
        /// </summary>
        public virtual String SensorBoxName {
            get { return GetSensorBoxName(); }
        }

        /// <summary>
        /// Gets the serial number from the sensor board of this IO device.
        /// </summary>
        public int SensorMSerialNumber {
            get { return CASSY.GetI2CData(AB, 1025); }
        }

        /// <summary>
        /// Gets a value indicating wether an invalid mark should be shown next to the IO device name.
        /// </summary>
        public bool ShowInvalidMark {
            get { return CASSY.Valid && (!SensorBoxValid || FirmwareStatus != FirmwareStates.Ok); }
        }

        /// <summary>
        /// Gets the name of the socket that this IO device is connected to.
        /// </summary>
        public virtual String SocketName {
            get { return GetSocketName(); }
        }

        Origin origin;
        /// <summary>
        /// Gets or sets the origin of the measurement range of the inputs.
        /// </summary>
        public Origin Origin {
            get { return origin; }
            set { SetOrigin(value); }
        }

        Measurement measurement;
        /// <summary>
        /// Gets or sets how the inputs of the IO device measure.
        /// </summary>
        public Measurement Measurement {
            get { return measurement; }
            set { SetMeasurement(value); }
        }

        internal virtual Measurement DefaultMeasurement {
            get { return CASSY is Umi ? Measurement.Mean : Measurement.Normal; }
        }

        /// <summary>
        /// Gets a value indicating whether this device is able to take measurement means with a variable amount of data points and a variable time span.
        /// </summary>
        public bool VariableMeanTime {
            get {
                if (CASSY == null)
                    return false;
                return CASSY.VariableMeanTime;
            }
        }

        /// <summary>
        /// Gets or sets the time span used for measurement means.
        /// </summary>
        public double MeanTime {
            get { return GetMeanTime(); }
            set { SetMeanTime(value); }
        }

        // Protected Members

        /// <summary>
        /// Creates a read-only list containing <see cref="CASSYTypes"/> values.
        /// </summary>
        /// <param name="types"><see cref="CASSYTypes"/> values to include in the list.</param>
        /// <returns>A read-only list containing the specified <see cref="CASSYTypes"/> items.</returns>
        protected static ReadOnlyCollection<CASSYTypes> GetCASSYTypesCollection(params CASSYTypes[] types) {
            return new ReadOnlyCollection<CASSYTypes>(types);
        }

        /// <summary>
        /// Creates a read-only list containing <see cref="CASSYTypes"/> values.
        /// </summary>
        /// <param name="list">Previous types to include in the new list.</param>
        /// <param name="types"><see cref="CASSYTypes"/> values to include in the list.</param>
        /// <returns>A read-only list containing the specified <see cref="CASSYTypes"/> items.</returns>
        protected static ReadOnlyCollection<CASSYTypes> GetCASSYTypesCollection(IEnumerable<CASSYTypes> list, params CASSYTypes[] types) {
            var newList = new List<CASSYTypes>(list);
            newList.AddRange(types);
            return new ReadOnlyCollection<CASSYTypes>(newList);
        }

        static ReadOnlyCollection<CASSYTypes> sensorsCollection = GetCASSYTypesCollection(
            CASSYTypes.Sensor, CASSYTypes.Sensor2);

        /// <summary>
        /// Read-only two element collection of <see cref="CASSYTypes"/>.
        /// </summary>
        protected static ReadOnlyCollection<CASSYTypes> SensorsCollection {
            get { return sensorsCollection; }
        }

        static ReadOnlyCollection<CASSYTypes> sensorsPocketCollection = GetCASSYTypesCollection(
            SensorsCollection, CASSYTypes.Pocket, CASSYTypes.Pocket2, CASSYTypes.Mobile2);

        /// <summary>
        /// Read-only five element collection of <see cref="CASSYTypes"/>,
        /// containing <see cref="CASSYTypes.Sensor"/>,
        /// <see cref="CASSYTypes.Sensor2"/>, <see cref="CASSYTypes.Pocket"/>,
        /// <see cref="CASSYTypes.Pocket2"/>, <see cref="CASSYTypes.Mobile2"/>.
        /// </summary>
        protected static ReadOnlyCollection<CASSYTypes> SensorsPocketCollection {
            get { return sensorsPocketCollection; }
        }

        static ReadOnlyCollection<CASSYTypes> sensorsPocketMobileCollection = GetCASSYTypesCollection(
            SensorsPocketCollection, CASSYTypes.Mobile);

        /// <summary>
        /// Read-only six element collection of <see cref="CASSYTypes"/>, containing
        /// <see cref="CASSYTypes.Sensor"/>, <see cref="CASSYTypes.Sensor2"/>,
        /// <see cref="CASSYTypes.Pocket"/>, <see cref="CASSYTypes.Pocket2"/>,
        /// <see cref="CASSYTypes.Mobile"/> and <see cref="CASSYTypes.Mobile2"/>.
        /// </summary>
        protected static ReadOnlyCollection<CASSYTypes> SensorsPocketMobileCollection {
            get { return sensorsPocketMobileCollection; }
        }

        static ReadOnlyCollection<CASSYTypes> sensorsPocketMobileUmisCollection = GetCASSYTypesCollection(
            SensorsPocketMobileCollection, CASSYTypes.UmiP, CASSYTypes.UmiC, CASSYTypes.UmiB);

        /// <summary>
        /// Read-only nine element collection of <see cref="CASSYTypes"/>, containing
        /// <see cref="CASSYTypes.Sensor"/>, <see cref="CASSYTypes.Sensor2"/>,
        /// <see cref="CASSYTypes.Pocket"/>, <see cref="CASSYTypes.Pocket2"/>,
        /// <see cref="CASSYTypes.Mobile"/>, <see cref="CASSYTypes.Mobile2"/>,
        /// <see cref="CASSYTypes.UmiB"/>, <see cref="CASSYTypes.UmiC"/> and
        /// <see cref="CASSYTypes.UmiP"/>.
        /// </summary>
        protected static ReadOnlyCollection<CASSYTypes> SensorsPocketMobileUmisCollection {
            get { return sensorsPocketMobileUmisCollection; }
        }

        /// <summary>
        /// Returns a value that indicates if this input is compatible to the specified CASSY.
        /// </summary>
        /// <param name="compCASSY"><see cref="CASSY"/> device to test if this input can be connected to.</param>
        /// <returns>true, if this input is compatible to the <paramref name="compCASSY"/> device; false, if not.</returns>
        internal virtual Boolean IsCompatibleTo(CASSY compCASSY) {
            return CompatibleCASSYs.Contains(compCASSY.CASSYClassType);
        }

        Configuration selectedQuantities;
        /// <summary>
        /// Gets the currently selected quantities of this input.
        /// </summary>
        public Configuration SelectedQuantities {
            get { return selectedQuantities; }
            private set { SetSelectedQuantities(value); }
        }

        internal void AddQuantity(CASSYQuantity quantity) {
            Items.Add(quantity);
        }

        CASSYQuantity pendingQuantity;
        internal CASSYQuantity PendingQuantity {
            get { return pendingQuantity; }
            set { pendingQuantity = value; }
        }

        // Public Members

        /// <summary>
        /// Gets a read-only list containing the measuring quantities of the connected sensors.
        /// </summary>
        public virtual ReadOnlyCollection<CASSYQuantity> SensorQuantities {
            get { return null; }
        }

        /// <summary>
        /// Gets a read-only list containing supplementary measuring quantities of the connected sensors.
        /// </summary>
        public virtual ReadOnlyCollection<CASSYQuantity> SensorQuantities2 {
            get { return null; }
        }

        internal virtual Double DefaultOscilloscopeInterval {
            get { return 0.1; }
        }

        internal virtual Double DefaultOscilloscopeTime {
            // An interval below 0.01 gives a default time of 500 intervals, e.g. 0.001 gives 0.5.
            // Otherwise the default time is 0.
            get { return DefaultOscilloscopeInterval < 0.01 ? 500.0 * DefaultOscilloscopeInterval : 0.0; }
        }

        internal virtual CASSYQuantity DefaultTriggerQuantity {
            get { return null; }
        }

        /// <summary>
        /// Gets the default measurement condition key to use for this input and the quantities of the selected configurations.
        /// </summary>
        public virtual String DefaultMeasurementCondition {
            get { return null; }
        }

        /// <summary>
        /// Gets the diagram configuration presented by default for the selected quantities.
        /// </summary>
        public DefaultAxes DefaultAxes {
            get { return defaultAxes; }
        }

        internal virtual void OnAddedToCASSYIOs(bool translating) {
        }

        internal virtual void OnRemovedFromCASSYIOs(bool translating) {
        }

        internal virtual void OnTranslateComplete() {
        }

        /// <summary>
        /// Occurs when the CASSY device associated to this IO device changed.
        /// </summary>
        internal event EventHandler CASSYChanged;
        /// <summary>
        /// Occurs when the selected configurations are about to change.
        /// </summary>
        public event EventHandler<SelectedQuantitiesChangingEventArgs> SelectedQuantitiesChanging;
        /// <summary>
        /// Occurs when the selelected configurations have changed.
        /// </summary>
        public event EventHandler SelectedQuantitiesChanged;
        /// <summary>
        /// Occurs when one quantity of this IO is selected or unselected by clicking in CASSY Lab.
        /// </summary>
        public event EventHandler QuantitySelected;
        /// <summary>
        /// Occurs when one quantity of this IO is selected after it was converted from another device.
        /// </summary>
        public event EventHandler<SelectedQuantityConvertedEventArgs> SelectedQuantityConverted;
        /// <summary>
        /// Occurs when the measurement type of this IO has been changed.
        /// </summary>
        public event EventHandler MeasurementChanged;
        /// <summary>
        /// Occurs when the <see cref="MeanTime"/> of this IO has been changed.
        /// </summary>
        public event EventHandler MeanTimeChanged;

        // Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CASSYIO"/> class.
        /// </summary>
        /// <param name="cassy">The <see cref="CASSY"/> device that is associated to this new instance.</param>
        /// <param name="ab">Index of the IO device in connection with other devices.</param>
        /// <param name="sensorBox">Type of sensor box plugged in.</param>
        protected CASSYIO(CASSY cassy, Int32 ab, Int32 sensorBox)
            : base(new List<CASSYQuantity>()) {
                SetCASSY(cassy, ab);
                this.sensorBox = sensorBox;
                this.measurement = Measurement.Normal;
                this.origin = Origin.Center;
                this.configurations = new List<Configuration>();
                this.defaultAxesList = new List<DefaultAxes>();
                // Index 0 is always the empty configuration. Reset, EndConvertToLabX and Select
                // rely on this.
                AddConfiguration(new CASSYQuantity[0]);
                this.SelectedQuantities = configurations[0];
                this.sensorBoxValid = true;
                this.firmwareStatus = FirmwareStates.Ok;
                this.visible = true;
        }

        internal void SetCASSY(CASSY value, int input) {
            if (cassy != value || ab != input) {

                cassy = value;
                timerCASSY = value as ITimer;
                timerCASSY2 = value as ITimer2;
                oscilloscopeCASSY = value as IOscilloscope;
                oscilloscopeCASSY2 = value as IOscilloscope2;
                ab = input;

                // reset Pocket-CASSY timer IO devices
                if (cassy != null && timerCASSY != null && cassy.CASSYClassType == CASSYTypes.Pocket) {
                    timerCASSY.ResetTimer(input, TimerModes.Off, false, 0.0, 0, TimerEdges.Off, TimerEdges.Off);
                }

                // Symbols can depend on the device and socket, so the quantities are told to
                // refresh.
                foreach (var q in this)
                    q.OnSymbolChanged();

                EventHandler handler = CASSYChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the name of the currently connected sensor.
        /// </summary>
        /// <returns>The name of the currently connected sensor.</returns>
        private String GetSensorBoxName() {
            switch (SensorBox) {
                case 0:
                    return Properties.Resources.BoxWithout;
                case -1:
                    return Properties.Resources.BoxLeft;
                default: {
                        // The resource "Box" followed by the id gives the name. Without such a
                        // resource, only the id is shown.
                        String name = Properties.Resources.ResourceManager.GetString(String.Format(CultureInfo.InvariantCulture, "Box{0}", SensorBox), Properties.Resources.Culture);
                        String id = SensorBox.ToString(CultureInfo.CurrentCulture);
                        return name == null ? id : name + ", " + id;
                    }
            }
        }

        Rectangle fullRect;
        Rectangle drawingRect;

        internal Rectangle DrawGraphic(CASSYGraphics g, Rectangle rect) {
            if (Visible)
                return drawingRect = DrawGraphic(new BoxGraphics(g, fullRect = rect, CASSY));
            return drawingRect;
        }

        internal virtual Rectangle DrawGraphic(BoxGraphics g) {
            return g.SmallBox;
        }

        private void SetOrigin(Origin value) {
            if (origin != value) {
                origin = value;
                foreach (CASSYQuantity q in this)
                    if (q.MeasurementOriginOfInput)
                        q.Origin = value;
            }
        }

        private void SetMeasurement(Measurement value) {
            if (measurement != value) {
                measurement = value;
                foreach (CASSYQuantity q in this)
                    if (q.MeasurementOriginOfInput)
                        q.Measurement = value;

                OnMeasurementChanged();
            }
        }

        /// <summary>
        /// Raises the <see cref="CASSYIO.MeasurementChanged"/> event.
        /// </summary>
        protected virtual void OnMeasurementChanged() {
            EventHandler handler = MeasurementChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private Double GetMeanTime() {
            if (CASSY == null)
                return Double.NaN;
            return CASSY.MeanTime;
        }

        private void SetMeanTime(Double value) {
            if (CASSY != null && !Double.IsNaN(value)) {
                CASSY.MeanTime = value;
                OnMeanTimeChanged();
                // refresh axes
                foreach (CASSYQuantity q in SelectedQuantities)
                    q.OnMeanTimeChanged();
            }
        }

        /// <summary>
        /// Raises the <see cref="CASSYIO.MeanTimeChanged"/> event.
        /// </summary>
        protected void OnMeanTimeChanged() {
            EventHandler handler = MeanTimeChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="CASSYIO.QuantitySelected"/> event.
        /// </summary>
        /// <param name="quantity">Quantity that has been selected or unselected.</param>
        protected virtual void OnQuantitySelected(CASSYQuantity quantity) {
            EventHandler handler = QuantitySelected;
            if (handler != null)
                handler(quantity, EventArgs.Empty);
        }

        internal Boolean Select(Point pos, Boolean set) {
            if (Visible && drawingRect.Contains(pos)) {
                Select(new BoxGraphics(null, fullRect, CASSY), pos, set);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Configuration 0 is the empty one. Selecting while nothing is selected moves to
        /// configuration 1. Otherwise the current selection is kept and only the first visible
        /// quantity is reported.
        /// </summary>
        internal virtual void Select(BoxGraphics g, Point pos, Boolean set) {
            if (configurations.Count > 1 && Count > 0) {
                if (set && SelectedQuantities == configurations[0])
                    SelectFirstVisibleQuantity(configurations[1]);
                else
                    SelectFirstVisibleQuantity(SelectedQuantities);
            }
        }

        private void SelectFirstVisibleQuantity(Configuration configuration) {
            CASSYQuantity q = null;
            foreach (CASSYQuantity item in configuration) {
                if (item.Visible) {
                    q = item;
                    break;
                }
            }
            SelectedQuantities = configuration;
            OnQuantitySelected(q);
        }

        internal CASSYQuantity Select(CASSYQuantity quantity, Boolean set) {
            return Select(quantity, set, false);
        }

        /// <summary>
        /// ansiStreamRead also allows configurations that are not selectable, so old settings files
        /// can restore any combination.
        /// </summary>
        private CASSYQuantity Select(CASSYQuantity quantity, Boolean set, Boolean ansiStreamRead) {
            var compatibleCombinations = new List<Configuration>();

            foreach (var item in configurations) {
                if ((ansiStreamRead || item.Selectable) && item.Contains(quantity))
                    compatibleCombinations.Add(item);
            }
            
            if (compatibleCombinations.Count > 0) {
                if (set)
                    SetBestConfiguration(compatibleCombinations);

                OnQuantitySelected(quantity);
                return quantity;
            } else {
                OnQuantitySelected(null);
                return null;
            }
        }

        /// <summary>
        /// Only configurations without the quantity are considered. If there is none, the selection
        /// stays unchanged.
        /// </summary>
        internal void Unselect(CASSYQuantity quantity) {
            if (quantity != null && quantity.Selected) {
                var compatibleConfigurations = new List<Configuration>();

                foreach (Configuration item in configurations) {
                    if (item.Selectable && !item.Contains(quantity))
                        compatibleConfigurations.Add(item);
                }

                if (compatibleConfigurations.Count > 0) {
                    SetBestConfiguration(compatibleConfigurations);
                    OnQuantitySelected(null);
                }
            }
            
        }

        /// <summary>
        /// Picks the configuration that keeps the most of the quantities that are visible and
        /// already selected. On a tie the one with fewer quantities wins. Starting from -1 makes
        /// sure the first candidate is always taken.
        /// </summary>
        private void SetBestConfiguration(List<Configuration> compatibleConfigurations) {
            int maxCount = -1;
            Configuration bestConfiguration = compatibleConfigurations[0];
            foreach (Configuration configuration in compatibleConfigurations) {
                int count = 0;
                foreach (CASSYQuantity q in configuration) {
                    if (q.Visible && q.Selected)
                        count++;
                }

                if (count > maxCount) {
                    maxCount = count;
                    bestConfiguration = configuration;
                }
                else if (count == maxCount && bestConfiguration.Count > configuration.Count)
                    bestConfiguration = configuration;
            }
            SelectedQuantities = bestConfiguration;
        }

        /// <summary>
        /// True only if the quantity is not selected yet and some configuration holds it together
        /// with every quantity selected now.
        /// </summary>
        internal Boolean SelectableInAddition(CASSYQuantity quantity) {
            if (!quantity.Selected) {
                foreach (var configuration in configurations) {
                    if (configuration.Contains(quantity) && 
                        CanUseConfiguration(configuration)) {
                            return true;
                    }
                }
            }
            return false;
        }

        bool CanUseConfiguration(Configuration configuration) {
            foreach (var q in SelectedQuantities) {
                if (!configuration.Contains(q))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the box id reported by the device. A CASSYException counts the box as valid and
        /// returns the stored id.
        /// </summary>
        internal virtual Int32 SetSensorBoxValid() {
            try {
                // some sensor boxes are now active! they are able to switch off the leds
                ILeds leds = CASSY as ILeds;
                // Devices with LEDs receive the expected id, or -1 when nothing is selected.
                int box = leds != null 
                    ? leds.GetSensorBox(AB, SelectedQuantities.Count > 0 ? SensorBox : -1)
                    : CASSY.GetSensorBox(AB);

                // OnConfigChanged is raised only when validity actually flips.
                if (sensorBoxValid != (box == SensorBox)) {
                    sensorBoxValid = !sensorBoxValid;
                    CASSY.OnConfigChanged();
                }
                return box;
            } catch (CASSYException) {
                sensorBoxValid = true;
                return SensorBox;
            }
        }

        /// <summary>
        /// Returns a replacement input when the scanned box differs. ConvertPossible replaces it
        /// only if nothing was selected or every selected quantity could be carried over, otherwise
        /// this input is kept.
        /// </summary>
        internal CASSYIO Scan(ScanMode scanMode, ConversionList list) {
            scannedSensorBox = SetSensorBoxValid();
            switch (scanMode) {
                case ScanMode.ConvertPossible:
                    if (!SensorBoxValid) {
                        CASSYIO newInput = Create(CASSY, AB, scannedSensorBox);
                        if (SelectedQuantities.Count == 0)
                            return newInput;
                        list.Convert(this, newInput);
                        if (list.IsComplete)
                            return newInput;
                    }
                    break;
                case ScanMode.ConvertAll:
                    if (!SensorBoxValid)
                        return Create(CASSY, AB, scannedSensorBox);
                    break;
            }
            return this;
        }

        internal virtual void ConvertFrom(CASSYIO invalidInput, ConversionList list) {
        }

        /// <summary>
        /// Converts quantities by position up to the shorter of the two lists, so both inputs must
        /// list matching quantities in the same order.
        /// </summary>
        internal void ConvertAllQuantitiesFrom(CASSYIO invalidInput, ConversionList list) {
            if (invalidInput != null) {
                int minCount = Math.Min(Count, invalidInput.Count);
                for (int i = 0; i < minCount; i++)
                    list.Convert(invalidInput[i], Items[i]);
            }
        }

        /// <summary>
        /// Converts measured data to data measured by LabCASSYs or LabCASSYms.
        /// </summary>
        public void ConvertToLabX() {
            BeginConvertToLabX();
            EndConvertToLabX();
        }

        /// <summary>
        /// Begins the convertion of measured data to data measured by LabCASSYs or LabCASSYms.
        /// </summary>
        protected virtual void BeginConvertToLabX() {
        }

        /// <summary>
        /// Removes the specified quantity from the quantities of this IO device and all corresponding configurations.
        /// </summary>
        /// <param name="quantity">Measurement quantity to remove.</param>
        protected void RemoveQuantity(CASSYQuantity quantity) {
            // Every configuration containing the quantity is removed, together with its default
            // axes at the same index.
            if (quantity != null) {
                Items.Remove(quantity);
                // remove configurations that only can be measured with the specified quantity
                var list = new List<Configuration>();
                foreach (Configuration item in configurations) {
                    if (item.Contains(quantity))
                        list.Add(item);
                }
                foreach (Configuration item in list)
                    RemoveConfiguration(configurations.IndexOf(item));
            }
        }

        /// <summary>
        /// Removes the configuration from the configuration list at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the configuration to remove.
        /// If index equals -1, <see cref="CASSYIO.RemoveConfiguration"/> returns without removing any items.</param>
        protected void RemoveConfiguration(int index) {
            // RemoveAt on both lists keeps configurations and defaultAxesList aligned by index.
            if (index >= 0) {
                configurations.RemoveAt(index);
                defaultAxesList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Ends the convertion of measured data to data measured by LabCASSYs or LabCASSYms.
        /// </summary>
        protected virtual void EndConvertToLabX() {
            // Selects the configuration of the first selected quantity. If none is selected, it
            // falls back to the empty configuration.
            foreach (CASSYQuantity q in this) {
                if (q.Selected) {
                    Select(q, true);
                    return;
                }
            }
            SelectedQuantities = configurations[0];
        }

        /// <summary>
        /// Unselects all quantities.
        /// </summary>
        public void Reset() {
            SelectedQuantities = configurations[0];
            OnQuantitySelected(null);
        }

        /// <summary>
        /// Makes all possible combinations and adds them to the configurations list.
        /// </summary>
        /// <param name="allQuantities">A list of quantities of an input device.</param>
        protected void AddAllConfigurations(IList<CASSYQuantity> allQuantities) {
            // Each bit pattern from 1 to 2^n - 1 is one non-empty subset, e.g. 3 quantities give 7
            // configurations. This adds to the existing empty one at index 0. Shifting by 31 bits
            // or more overflows, so n must stay small.
            for (int flag = 1; flag < (1 << allQuantities.Count); flag++) {
                List<CASSYQuantity> newQuantities = new List<CASSYQuantity>();
                for (int i = 0; i < allQuantities.Count; i++) {
                    if ((flag & (1 << i)) != 0)
                        newQuantities.Add(allQuantities[i]);
                }
                AddConfiguration(newQuantities.ToArray());
            }
        }

        /// <summary>
        /// Adds a configuration to the configurations list.
        /// </summary>
        /// <param name="newQuantities">New quantities configuration to add to the list.</param>
        protected void AddConfiguration(params CASSYQuantity[] newQuantities) {
            AddConfiguration(newQuantities, true);
        }

        /// <summary>
        /// Adds a configuration to the configurations list.
        /// </summary>
        /// <param name="newQuantities">New quantities configuration to add to the list.</param>
        /// <param name="selectable">Determines whether the new configuration is selectable in user mode.</param>
        protected void AddConfiguration(CASSYQuantity[] newQuantities, Boolean selectable) {
            var defaultAxes = new List<DefaultAxis>();
            foreach (CASSYQuantity q in newQuantities) {
                // A quantity gets a default axis if it opens by default, if it is alone, or if it
                // has an x quantity. Without an x quantity it is plotted against time.
                if (q.DefaultOpen || newQuantities.Length == 1 || q.DefaultXQuantity != null) {
                    if (q.DefaultXQuantity != null)
                        defaultAxes.Add(new DefaultAxis(q.DefaultXQuantity, q));
                    else
                        defaultAxes.Add(new DefaultAxis(DefaultAxisMode.Time, q));
                }
            }
            AddConfiguration(newQuantities, selectable, new DefaultAxes(defaultAxes));
        }

        /// <summary>
        /// Adds a configuration to the configurations list.
        /// </summary>
        /// <param name="newQuantities">New quantities configuration to add to the list.</param>
        /// <param name="newDefaultAxes">Configuration of the diagram presented by default.</param>
        protected void AddConfiguration(CASSYQuantity[] newQuantities, DefaultAxes newDefaultAxes) {
            AddConfiguration(newQuantities, true, newDefaultAxes);
        }

        /// <summary>
        /// Adds a configuration to the configurations list.
        /// </summary>
        /// <param name="newQuantities">New quantities configuration to add to the list.</param>
        /// <param name="selectable">Determines whether the new configuration is selectable in user mode.</param>
        /// <param name="newDefaultAxes">Configuration of the diagram presented by default.</param>
        protected void AddConfiguration(CASSYQuantity[] newQuantities, Boolean selectable, DefaultAxes newDefaultAxes) {
            // The configuration and its axes are added at the same index, and the constructor
            // relies on the empty configuration being index 0.
            configurations.Add(new Configuration(newQuantities, selectable));
            defaultAxesList.Add(newDefaultAxes);
        }

        /// <summary>
        /// Creates an input of the parameter's type on the parameter's CASSY device.
        /// </summary>
        /// <param name="cassyio">Input to create on the same hardware device.</param>
        /// <returns>Created input of <paramref name="cassyio"/>'s type.</returns>
        internal static CASSYIO Create(CASSYIO cassyio) {
            return Create(cassyio.CASSY, cassyio.AB, cassyio.SensorBox);
        }

        /// <summary>
        /// Creates an input of the parameter's type on the parameter's CASSY device.
        /// </summary>
        /// <param name="cassyio">Input to create on the same hardware device.</param>
        /// <param name="ab">Creation index of the new input.</param>
        /// <returns>Created input of <paramref name="cassyio"/>'s type.</returns>
        internal static CASSYIO Create(CASSYIO cassyio, Int32 ab) {
            return Create(cassyio.CASSY, ab, cassyio.SensorBox);
        }

        /// <summary>
        /// Creates the specified input on the specified CASSY device.
        /// </summary>
        /// <param name="cassy">CASSY device to connect the new input to.</param>
        /// <param name="ab">Creation index of the new input.</param>
        /// <returns>Created input for the specified device.</returns>
        internal static CASSYIO Create(CASSY cassy, Int32 ab) {
            return Create(cassy, ab, true);
        }

        /// <summary>
        /// Creates the specified input and assigns it to the specified CASSY device.
        /// </summary>
        /// <param name="cassy">CASSY device to connect the new input to.</param>
        /// <param name="ab">Creation index of the new input.</param>
        /// <param name="sensorBox">Sensor type of the new input.</param>
        /// <returns>Created input for the specified device.</returns>
        internal static CASSYIO Create(CASSY cassy, Int32 ab, Int32 sensorBox) {
            return Create(cassy, ab, sensorBox, false);
        }

        /// <summary>
        /// Creates the specified input on the specified CASSY device.
        /// </summary>
        /// <param name="cassy">CASSY device to connect the new input to.</param>
        /// <param name="ab">Creation index of the new input.</param>
        /// <param name="box">Determines whether sensors are connected.</param>
        /// <returns>Created input for the specified device.</returns>
        internal static CASSYIO Create(CASSY cassy, Int32 ab, bool box) {
            // A box value of false passes -1, which GetSensorBoxName shows as the left sensor
            // shell.
            return Create(cassy, ab, box ? cassy.GetSensorBox(ab) : -1, false);
        }

        /// <summary>
        /// Creates the input matching the specified sensor type on the specified CASSY device.
        /// </summary>
        /// <param name="cassy">CASSY device to connect the new input to.</param>
        /// <param name="ab">Creation index of the new input.</param>
        /// <param name="sensorBox">Sensor type of the new input.</param>
        /// <param name="labm">true, if CassyLab has written the settings.</param>
        /// <param name="combineInputs">Determines whether the inputs of the device are combined.</param>
        /// <returns>Created input for the specified device.</returns>
        public static CASSYIO Create(CASSY cassy, Int32 ab, Int32 sensorBox, bool labm, bool combineInputs = false) {
            // Box 0 means no sensor box, and the class then depends on the device type. Unknown
            // ids get MBoxUnknown, which keeps the id.
            switch (sensorBox) {
                case 0:
                    switch (cassy.CASSYClassType) {
                        case CASSYTypes.Sensor:
                            return new MBox524010(cassy, ab);
                        case CASSYTypes.Sensor2:
                            return new MBox524013(cassy, ab);
                        case CASSYTypes.Mobile2:
                            return new MBox524005(cassy, ab, combineInputs);
                        default:
                            return new MBoxNone(cassy, ab);
                    }
                case 52811:
                    return new MBox52811(cassy);
                case 52812:
                    return new MBox52812(cassy);
                case 524040:
                    return new MBox524040(cassy, ab);
                case 524042:
                    return new MBox524042(cassy, ab);
                case 524043:
                    return new MBox524043(cassy, ab);
                case 524054:
                    return new MBox524054(cassy, ab);
                case 524060:
                    return new MBox524060(cassy, ab);
                case 524434:
                    return new MBox524434(cassy, ab);
                case 524436:
                    return new MBox524436(cassy, ab);
                case 524438:
                    return new MBox524438(cassy, ab);
                case 5240381:
                    return new MBox5240381(cassy, ab);
                case 5240382:
                    return new MBox5240382(cassy, ab);
                case 5240383:
                    return new MBox5240383(cassy, ab);
                case 5240431:
                    return new MBox5240431(cassy, ab);
                case 5240621:
                    return new MBox5240621(cassy, ab);
                default:
                    return new MBoxUnknown(cassy, ab, sensorBox);
            }
        }

        /// <summary>
        /// Gets the quantity corresponding to the specified index values.
        /// </summary>
        /// <param name="inputIndex">The index of the input in the old list.</param>
        /// <param name="channelIndex">The channel index of the quantity.</param>
        /// <param name="quantityIndex">The index of the quantity in the old list.</param>
        /// <param name="rangeIndex">The index of the range in the old list.</param>
        /// <returns>The quantities corresponding to the specified index values.</returns>
        protected virtual CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex) {
            return Items[quantityIndex];
        }

        /// <summary>
        /// Reads the setting of the specified measuring quantity from the specified stream-reader.
        /// </summary>
        /// <param name="reader">Stream reader to read from.</param>
        /// <param name="factor">Factor of the new quantity.</param>
        /// <param name="offset">Offset of the new quantity.</param>
        /// <param name="writer">Stream writer to protocol write commands to.</param>
        /// <returns>The setting that is read from the stream.</returns>
        public CASSYQuantity Read(AnsiStreamReader reader, Double factor, Double offset, TextWriter writer) {
            // Parameters are peeked, not consumed, so quantity.Read still sees the whole line.
            var inputIndex = reader.PeekParameterAsInt(1);
            var channelIndex = reader.PeekParameterAsInt(2);
            var currentGainIndex = reader.PeekParameterAsInt(5);
            var rangeIndex = reader.PeekParameterAsInt(6);
            var quantity = GetCASSYQuantityFromOldIndexes(inputIndex, channelIndex, currentGainIndex, rangeIndex);
            quantity.Factor = factor;
            quantity.Offset = offset;
            quantity.Read(reader, writer);
            Select(quantity, true, true);
            return quantity;
        }

        /// <summary>
        /// Reads a MCA setting of the specified measuring quantity from the specified stream-reader.
        /// </summary>
        /// <param name="reader">Stream reader to read from.</param>
        /// <param name="writer">Stream writer to protocol write commands to.</param>
        /// <param name="runIndex">Number of the run.</param>
        /// <returns>The MCA setting that is read from the stream.</returns>
        public AnsiMcaSettings Read(AnsiStreamReader reader, TextWriter writer, Int32 runIndex) {
            var settings = new AnsiMcaSettings(reader, AB, runIndex);
            var box524058 = this as Box524058;
            var quantity = box524058.QuantityN;
            if (quantity.Selected) {
                // An already selected quantity has its settings read once. Later runs skip the
                // five lines of its setting.
                for (int i = 0; i < 5; i++) {
                    reader.ReadLine();
                }
            } else {
                quantity.Read(reader, writer);
                Select(quantity, true, true);
            }
            var loadedSettings = quantity as ILoadedMcaSettings;
            loadedSettings.AddLoadedSettings(settings);
            return settings;
        }

        /// <summary>
        /// Reads the setting of the specified quantity formula from the specified stream-reader.
        /// </summary>
        /// <param name="reader">Stream reader to read from.</param>
        /// <param name="toggle">Toggles units or values on or off.</param>
        /// <param name="formula">Mathematical formula that is used to calculate measured values.</param>
        /// <param name="writer">Stream writer to protocol write commands to.</param>
        public void Read(AnsiStreamReader reader, Boolean toggle, String formula, TextWriter writer) {
            var quantity = Read(reader, 1.0, 0.0, writer) as CASSYFormulaQuantity;
            if (quantity != null) {
                quantity.Toggle = toggle;
                quantity.Parser.Formula = formula;
            }
        }

        /// <summary>
        /// Reads a <see cref="CASSYIO"/> from the specified <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="xml"><see cref="XmlReader"/> to read from.</param>
        /// <param name="cassys">Collection of <see cref="CASSY"/> objects that should be connected to the newly created <see cref="CASSYIO"/>.</param>
        /// <param name="createSensorIO">Function that accepts five parameters and returns a <see cref="CASSYIO"/>. 
        /// The first parameter is a <see cref="CASSY"/> or null.
        /// The second parameter is the index of the IO device on the CASSY that is to be created.
        /// The third parameter is the sensor type of the sensor that is connected to this IO device. 
        /// '-1' indicates the left sensor shell and '0' indicates that no sensor is connected.
        /// The fourth parameter is a value that indicates whether CassyLab has written the Xml file.
        /// The fifth parameter determines whether the inputs of the device are combined.</param>
        /// <param name="labm">is true, if CassyLab has written the Xml file.</param>
        /// <returns><see cref="CASSYIO"/> created from <paramref name="xml"/>.</returns>
        public static CASSYIO Create(XmlReader xml, CASSYs cassys, CreateSensorIO createSensorIO, bool labm) {
            if (xml.Name != "io")
                xml.ReadToNextSibling("io");

            var cassy = -1;
            var index = 0;
            var sensorBox = 0;
            var configuration = 0;
            var version = 0;
            var measurement = Measurement.Normal;
            var meanTime = 0.1;
            var origin = Origin.Center;
            // Missing attributes keep these defaults. They must match the values Write leaves out:
            // index 0, sensorbox 0, Normal, 0.1, Center and configuration 0.
            for (int i = 0; i < xml.AttributeCount; i++) {
                xml.MoveToAttribute(i);
                switch (xml.Name) {
                    case "cassy":
                        cassy = xml.ReadContentAsInt();
                        break;
                    case "index":
                        index = xml.ReadContentAsInt();
                        break;
                    case "sensorbox":
                        sensorBox = xml.ReadContentAsInt();
                        break;
                    case "measurement":
                        measurement = (Measurement)xml.ReadContentAsInt();
                        break;
                    case "meantime":
                        meanTime = xml.ReadContentAsDouble();
                        break;
                    case "origin":
                        origin = (Origin)xml.ReadContentAsInt();
                        break;
                    case "configuration":
                        configuration = xml.ReadContentAsInt();
                        break;
                    case "version":
                        version = xml.ReadContentAsInt();
                        break;
                }
            }
            // When CassyLab wrote the file the first device is always used. Otherwise the stored
            // index picks the device, and -1 or a missing collection leaves no device.
            var c = labm ? cassys[0] : cassys != null && cassy >= 0 ? cassys[cassy] : null;

            // These fixes adjust files without a version attribute, that is version 0, so they
            // match the current configuration and quantity layout. Write always stores version 1
            // for these boxes so the fixes are not applied twice.
            switch (sensorBox) {
                case 524034:
                case 524074:
                    // Old CassyLab files lack one configuration at index 15, so indexes from 15 on
                    // are shifted up by one.
                    if (labm && version == 0 && configuration >= 15)
                        configuration++;
                    break;
                case 5240491:
                    // Version 0 files store this box under a shorter id, which is mapped to the
                    // current id here.
                    if (version == 0)
                        sensorBox = 52404910;
                    break;
                case 0:
                    if (c != null && c.CASSYClassType == CASSYTypes.Mobile2) {
                        if (labm && version == 0) {
                            // For old files, configurations 2 and 3 are swapped, since 5 - 2 = 3
                            // and 5 - 3 = 2.
                            if (configuration == 2 || configuration == 3)
                                configuration = 5 - configuration;
                        }
                    }
                    break;
            }

            // The attributes must be read before this call, because ReadStartElement moves past
            // the io element's attributes.
            xml.ReadStartElement();
            var result = createSensorIO(c, index, sensorBox, labm, false);
            if (result != null) {
                // These setters go to the new input. MeanTime is ignored when the input has no
                // CASSY.
                result.Measurement = measurement;
                result.MeanTime = meanTime;
                result.Origin = origin;

                if (xml.Name != "quantities")
                    xml.ReadToNextSibling("quantities");

                if (xml.IsEmptyElement)
                    xml.Skip();
                else {
                    int count = XmlConvert.ToInt32(xml.GetAttribute("count"));
                    xml.ReadStartElement();
                    // k can run ahead of i when old files skip quantities. The file's count
                    // decides how many entries are read, not the quantity count of the new input.
                    for (int i = 0, k = 0; i < count; i++, k++) {
                        var q = result[k];
                        switch (sensorBox) {
                            // Files from CassyLab with version 0 on a Mobile2 without a sensor box
                            // have the "c" and "P" quantities swapped, so each entry is read into
                            // its neighbour.
                            case 0:
                                if (c != null && c.CASSYClassType == CASSYTypes.Mobile2) {
                                    if (labm && version == 0) {
                                        if (q.Symbol.StartsWith("c"))
                                            q = result[k + 1];
                                        else if (q.Symbol.StartsWith("P"))
                                            q = result[k - 1];
                                    }
                                }
                                break;
                            case 524034:
                            case 524074:
                                // Old CassyLab files for these boxes lack the acceleration timer
                                // quantity, so it is skipped and the entry goes to the next
                                // quantity.
                                if (labm && version == 0) {
                                    if (q is CASSYAccelerationTimerQuantity)
                                        q = result[++k];
                                }
                                break;
                            case 524431:
                                // For version 0 files, a spoked wheel quantity with spoke distance
                                // 10 skips ahead two quantities before reading.
                                if (version == 0) {
                                    if (q is CASSYSpokedWheelTimerQuantity && (q as CASSYSpokedWheelTimerQuantity).SpokeDistance == 10.0)
                                        q = result[k += 2];
                                }
                                break;
                        }
                        q.Read(xml);
                    }
                    xml.ReadEndElement();

                }
                // The configuration index must be in range for the new input's configuration list,
                // or the indexer throws.
                result.SelectedQuantities = result.configurations[configuration];
            }
            xml.ReadEndElement();

            return result;
        }

        /// <summary>
        /// Writes this <see cref="CASSYIO"/> in the specified <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="xml"><see cref="XmlWriter"/> to write this instance in.</param>
        /// <param name="cassys">The collection of already known <see cref="CASSY"/> objects. 
        /// This will be needed, if <see cref="CASSYIO.CASSY"/> has not been written to <paramref name="xml"/>, yet.</param>
        public void Write(XmlWriter xml, CASSYs cassys) {
            // Attributes equal to the defaults Create assumes are left out, so both sides must
            // keep the same defaults.
            xml.WriteStartElement("io");
            if (cassys != null)
                xml.WriteAttributeString("cassy", XmlConvert.ToString(cassys.IndexOf(CASSY)));
            if (AB != 0)
                xml.WriteAttributeString("index", XmlConvert.ToString(AB));
            if (sensorBox != 0)
                xml.WriteAttributeString("sensorbox", XmlConvert.ToString(sensorBox));
            if (measurement != Measurement.Normal)
                xml.WriteAttributeString("measurement", XmlConvert.ToString((int)measurement));
            // An exact comparison works here because 0.1 is also the literal default used when
            // reading.
            if (MeanTime != 0.1)
                xml.WriteAttributeString("meantime", XmlConvert.ToString(MeanTime));
            if (origin != Origin.Center)
                xml.WriteAttributeString("origin", XmlConvert.ToString((int)origin));
            // The empty configuration at index 0 is never written, and neither is an index of -1.
            if (configurations.IndexOf(selectedQuantities) > 0)
                xml.WriteAttributeString("configuration", XmlConvert.ToString(configurations.IndexOf(selectedQuantities)));
            switch (sensorBox) {
                case 524034:
                case 524074:
                    xml.WriteAttributeString("version", "1");
                    break;
                case 0:
                    xml.WriteAttributeString("version", "1");
                    break;
                case 524431:
                    xml.WriteAttributeString("version", "1");
                    break;
                case 5240491:
                    xml.WriteAttributeString("version", "1");
                    break;
            }
            xml.WriteStartElement("quantities");
            // Every quantity is written, selected or not, so the reader can map entries back by
            // position.
            xml.WriteAttributeString("count", XmlConvert.ToString(Items.Count));
            foreach (CASSYQuantity q in this)
                q.Write(xml);

            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        private String GetSocketName() {
            switch (CASSY.CASSYClassType) {
                case CASSYTypes.Jwm:
                case CASSYTypes.UmiP:
                case CASSYTypes.UmiC:
                case CASSYTypes.UmiB:
                    // The first device of these types gets no suffix.
                    return CASSY.Index == 1 ? "" : String.Format(CultureInfo.InvariantCulture, "_{0}", CASSY.Index);
                case CASSYTypes.Power:
                case CASSYTypes.Profi:
                case CASSYTypes.Mobile:
                case CASSYTypes.Pocket:
                case CASSYTypes.Pocket2:
                    return String.Format(CultureInfo.InvariantCulture, "_{0}", CASSY.Index);
                case CASSYTypes.MicroVoltage:
                case CASSYTypes.MicroCurrent:
                case CASSYTypes.MicroTemperature:
                case CASSYTypes.MicroPH:
                case CASSYTypes.PocketBattery:
                    return "";
                default:
                    // The socket letter comes from AB, so AB 0 gives A and AB 1 gives B, followed
                    // by the device index.
                    return String.Format(CultureInfo.InvariantCulture, "_{0}{1}", (Char)('A' + AB), CASSY.Index);
            }
        }

        List<Configuration> configurations;
        DefaultAxes defaultAxes;
        List<DefaultAxes> defaultAxesList;

        /// <summary>
        /// Values not in the configuration list are ignored, and so is setting the same
        /// configuration again. A handler can cancel the change through the event args.
        /// </summary>
        private void SetSelectedQuantities(Configuration value) {
            int index = configurations.IndexOf(value);
            if (selectedQuantities != value && index >= 0) {
                EventHandler<SelectedQuantitiesChangingEventArgs> handler = SelectedQuantitiesChanging;
                var e = new SelectedQuantitiesChangingEventArgs(selectedQuantities, value);
                if (handler != null)
                    handler(this, e);

                if (e.Cancel)
                    return;

                // The old ranges are left and their values cleared before the new ranges start, so
                // stale values and over-range flags do not stay on quantities that are no longer
                // measured.
                foreach (CASSYQuantity item in e.OldQuantities) {
                    item.ExitRange();
                    item.MeasuredValue = Double.NaN;
                    item.OverRange = false;
                }

                selectedQuantities = value;
                // defaultAxesList runs in parallel to configurations, so the same index selects
                // the matching axes.
                defaultAxes = defaultAxesList[index];
                pendingQuantity = null;

                foreach (CASSYQuantity item in e.NewQuantities)
                    item.InitRange();

                EventHandler handler2 = SelectedQuantitiesChanged;
                if (handler2 != null)
                    handler2(this, EventArgs.Empty);

                // The selection changes of single quantities are raised only after
                // SelectedQuantitiesChanged, once the new selection is complete.
                foreach (CASSYQuantity item in e.OldQuantities)
                    item.OnSelectedChanged();

                foreach (CASSYQuantity item in e.NewQuantities)
                    item.OnSelectedChanged();
            }
        }

        /// <summary>
        /// Deletes the sensor instructions of the sensor board.
        /// </summary>
        public void DeleteSensorMCalibration() {
            WriteSensorMCalibration(SensorMCalibrationLocation.FirstHeaderWP, 0);
        }

        /// <summary>
        /// Writes the sensor instructions to the sensor board.
        /// </summary>
        /// <param name="location">The address of the first header.</param>
        /// <param name="version">The version of the instructions.</param>
        /// <param name="values">The instructions that are written to the instructions to the sensor board.</param>
        public void WriteSensorMCalibration(SensorMCalibrationLocation location, int version, params IEnumerable<CalibrationValue>[] values) {
            var valueCount = -1;
            if (values.Length > 0) {
                // Location value 0 puts the headers at 1056, any other location at 1027. The
                // header word packs header address, version and set count, e.g. address 1027,
                // version 2 and 3 sets give (1027 << 16) | (2 << 8) | 3. A count word of -1 is
                // written when no sets are passed, so DeleteSensorMCalibration clears the table
                // that way.
                var headerAddress = (int)location == 0 ? 1056 : 1027;
                valueCount = (headerAddress << 16) | (version << 8) | values.Length;
                // QuantityHeadersWP starts the values at 1056. Other locations place them directly
                // after the per-set header words, e.g. headers at 1027 with 3 sets start the
                // values at 1030.
                var address = location == SensorMCalibrationLocation.QuantityHeadersWP ? 1056 : headerAddress + values.Length;
                for (int i = 0; i < values.Length; i++)
                    address = WriteSensorMCalibration(headerAddress++, address, values[i]);
            }
            // The count word is written only after all sets are in place. The quantities then
            // reread their calibration so they see the new or cleared table.
            CASSY.SetI2CData(AB, 1026, valueCount);
            foreach (var q in this)
                q.ReadCalibration();
        }

        /// <summary>
        /// Writes all values of one set first and then their headers, continuing from the address
        /// the values ended at. Returns the next free address so the following set can follow on.
        /// </summary>
        private int WriteSensorMCalibration(int headerAddress, int address, IEnumerable<CalibrationValue> values) {
            foreach(var value in values)
                address = value.WriteValue(this, address);

            // The upper 16 bits hold the address where this set's headers start. The lower bits
            // count the headers, one per value, e.g. headers at 1100 for 4 values give (1100 <<
            // 16) + 4.
            var headerCount = address << 16;
            // The values are enumerated twice, so the sequence must yield the same items in the
            // same order both times.
            foreach (var value in values) {
                address = value.WriteHeader(this, address);
                headerCount++;
            }

            CASSY.SetI2CData(AB, headerAddress, headerCount);
            return address;
        }

        internal virtual void InitRanges() {
            PendingQuantity = null;

            foreach (CASSYQuantity q in SelectedQuantities)
                q.InitRange();
        }

        internal virtual void ExitRanges() {
            foreach (CASSYQuantity q in SelectedQuantities) {
                q.ExitRange();
                q.MeasuredValue = Double.NaN;
                q.OverRange = false;
            }
        }

        internal void InitOscilloscope(double timeInterval, int pretriggerCount, int oscilloscopeCount) {
            var qCount = 0;
            // The fast oscilloscope channels are counted first, because the read used below
            // depends on how many there are.
            foreach (var q in SelectedQuantities) {
                if (q.OscilloscopeMode == MeasurementMode.FastOscilloscope &&
                    q.IsFastOscilloscopeChannel &&
                    q.IsAnalogTriggerChannel) {
                        qCount++;
                }
            }
            foreach (var q in SelectedQuantities) {
                if (q.OscilloscopeMode == MeasurementMode.FastOscilloscope &&
                    q.IsFastOscilloscopeChannel &&
                    q.IsAnalogTriggerChannel) {
                    try {
                        // With two or more such channels on a Pocket device, every channel gets a
                        // min/max/mean read. Otherwise a single GetInput on the first channel is
                        // enough. Device errors are ignored here.
                        if (qCount >= 2 &&
                            (CASSY.CASSYClassType == CASSYTypes.Pocket ||
                            CASSY.CASSYClassType == CASSYTypes.Pocket2)) {
                            CASSY.GetMinMaxMeanInput(q.AB, q.Range.Range1);
                        }
                        else {
                            CASSY.GetInput(q.AB, q.Range.Range1);
                            break;
                        }
                    }
                    catch (CASSYException) {
                    }
                }
            }
            // A count of 0 means no limit.
            if (oscilloscopeCount == 0)
                oscilloscopeCount = int.MaxValue;
            foreach (var q in SelectedQuantities)
                q.InitOscilloscope(timeInterval, pretriggerCount, oscilloscopeCount);
        }

        internal void StopMeasurement() {
            foreach (var q in SelectedQuantities) {
                q.StopMeasurement();
            }
        }

        internal class ConversionList {

            List<SelectedQuantityConvertedEventArgs> list = new List<SelectedQuantityConvertedEventArgs>();
            List<CASSYIO> oldInputs = new List<CASSYIO>();
            List<CASSYIO> newInputs = new List<CASSYIO>();

            public bool IsComplete {
                get { return GetIsComplete(); }
            }

            public void Convert(CASSYIO oldInput, CASSYIO newInput) {
                if (oldInput != null && newInput != null) {
                    if (!oldInputs.Contains(oldInput))
                        oldInputs.Add(oldInput);
                    if (!newInputs.Contains(newInput))
                        newInputs.Add(newInput);
                    newInput.ConvertFrom(oldInput, this);
                }
            }

            /// <summary>
            /// Copies settings by writing the old quantity to XML in memory and reading it into the
            /// new one. This only happens when both have the same visibility.
            /// </summary>
            public void Convert(CASSYQuantity oldQuantity, CASSYQuantity newQuantity) {
                if (oldQuantity != null && newQuantity != null && oldQuantity.Visible == newQuantity.Visible) {
                    byte[] data;
                    using (var stream = new MemoryStream()) {
                        using (var writer = new XmlTextWriter(stream, Encoding.UTF8)) {
                            writer.WriteStartDocument();
                            writer.WriteStartElement("converter");
                            oldQuantity.Write(writer);
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            writer.Flush();
                            data = stream.ToArray();
                        }
                    }
                    using (var stream = new MemoryStream(data)) {
                        using (var reader = new XmlTextReader(stream)) {
                            reader.ReadStartElement("converter");
                            newQuantity.Read(reader);
                            reader.ReadEndElement();
                        }
                    }
                    newQuantity.Selected = oldQuantity.Selected;
                    list.Add(new SelectedQuantityConvertedEventArgs(oldQuantity, newQuantity));
                }
            }

            private bool GetIsComplete() {
                int oldCount = 0;
                int newCount = 0;
                foreach (CASSYIO input in oldInputs)
                    oldCount += input.SelectedQuantities.Count;
                foreach (CASSYIO input in newInputs)
                    newCount += input.SelectedQuantities.Count;
                // Conversion is complete when the selected counts of the old and new inputs are
                // the same and not zero.
                return newCount > 0 && oldCount == newCount;
            }

            public void OnQuantitiesConverted() {
                foreach (SelectedQuantityConvertedEventArgs e in list) {
                    // Each event is raised on the input that owns the new quantity.
                    EventHandler<SelectedQuantityConvertedEventArgs> handler = e.NewQuantity.Input.SelectedQuantityConverted;
                    if (handler != null)
                        handler(this, e);
                }
            }

            public CASSYQuantity GetConvertedQuantity(CASSYQuantity quantity) {
                foreach (SelectedQuantityConvertedEventArgs e in list) {
                    if (e.OldQuantity == quantity)
                        return e.NewQuantity;
                }
                return null;
            }
        }
    }
}
