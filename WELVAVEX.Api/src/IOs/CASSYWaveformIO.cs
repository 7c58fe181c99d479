/*
 * Base for outputs that generate a waveform. It holds the waveform kind, a single-shot flag and
 * five parsers: waveform formula, frequency, amplitude, offset and ratio. All of them are
 * persisted as XML attributes. Each parser setter carries the old formula over to the new parser
 * and moves the FormulaParsed subscription. The four numeric parsers share Parser_FormulaParsed,
 * which raises ParameterChanged, the device config change and OnMeanTimeChanged. The waveform
 * parser instead raises WaveformFormulaChanged and the config change. Changing Waveform goes
 * through the same handler as a numeric parse.
 */
using System.Collections.ObjectModel;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
    public abstract class CASSYWaveformIO : CASSYIO
    {
        /// <summary>
        /// <see langword="true"/> if one-shot, otherwise periodical pulses
        /// </summary>
        private bool singleShot;

        /// <summary>
        /// Frequency of the waveform function in Hertz.
        /// A value of 0 Hertz represents a DC voltage.
        /// </summary>
        private IParser frequencyParser;

        /// <summary>
        /// Amplitude of the waveform function in Volts.
        /// </summary>
        private IParser amplitudeParser;

        /// <summary>
        /// Offset of the zero line in Volts.
        /// </summary>
        private IParser offsetParser;

        /// <summary>
        /// Ratio between positive time and total time for triangle, sawtooth and pulse.
        /// In percent.
        /// </summary>
        private IParser ratioParser;

        private Waveforms waveform;

        private IWaveformParser waveformParser;

        /// <summary>
        /// Raised only by the SingleShot setter on an actual change; ReadAttribute sets the field
        /// directly and raises nothing.
        /// </summary>
        internal event System.EventHandler SingleShotChanged;

        /// <summary>
        /// Raised after any of the frequency, amplitude, offset or ratio parsers finishes a parse,
        /// and after Waveform changes value.
        /// </summary>
        internal event System.EventHandler ParameterChanged;

        /// <summary>
        /// Raised after the waveform parser finishes a parse, before the device config change.
        /// </summary>
        internal event System.EventHandler WaveformFormulaChanged;

        /// <summary>
        /// Each output keeps its own value, as it is saved and loaded with that output.
        /// </summary>
        internal bool SingleShot
        {
            get {
                return singleShot;
            }
            set {
                SetSingleShot(value);
            }
        }

        internal Waveforms Waveform
        {
            get {
                return waveform;
            }
            set {
                SetWaveform(value);
            }
        }

        internal IWaveformParser WaveformParser
        {
            get {
                return waveformParser;
            }
            set {
                SetWaveformParser(value);
            }
        }

        internal IParser FrequencyParser
        {
            get {
                return frequencyParser;
            }
            set {
                SetFrequencyParser(value);
            }
        }

        internal IParser AmplitudeParser
        {
            get {
                return amplitudeParser;
            }
            set {
                SetAmplitudeParser(value);
            }
        }

        internal IParser OffsetParser
        {
            get {
                return offsetParser;
            }
            set {
                SetOffsetParser(value);
            }
        }

        internal IParser RatioParser
        {
            get {
                return ratioParser;
            }
            set {
                SetRatioParser(value);
            }
        }

        protected CASSYWaveformIO(CASSY cassy, int ab)
            : base(cassy, ab, 0)
        {
            // None of these setters finds an earlier parser, so every parser starts with formula
            // "0" and is already subscribed before the defaults below are applied.
            WaveformParser = new NullWaveformParser();
            FrequencyParser = new NullParser();
            AmplitudeParser = new NullParser();
            OffsetParser = new NullParser();
            RatioParser = new NullParser();

            // Frequency and ratio default to 50, set both as formula text and as Value, while
            // amplitude and offset keep formula "0".
            FrequencyParser.Formula = "50";
            FrequencyParser.Value = 50;

            RatioParser.Formula = "50";
            RatioParser.Value = 50;
        }

        /// <summary>
        /// Only formulas starting with '#' are rewritten, and every other formula is assigned back
        /// unchanged. The waveform formula is not touched here.
        /// </summary>
        public void FixupFormulas(ReadOnlyCollection<IQuantity> selectedQuantities)
        {
            FrequencyParser.Formula = Fixup(FrequencyParser.Formula, selectedQuantities);
            AmplitudeParser.Formula = Fixup(AmplitudeParser.Formula, selectedQuantities);
            OffsetParser.Formula = Fixup(OffsetParser.Formula, selectedQuantities);
            RatioParser.Formula = Fixup(RatioParser.Formula, selectedQuantities);
        }

        private static string Fixup(string formula, ReadOnlyCollection<IQuantity> selectedQuantities)
        {
            // Example: "#2" becomes the Symbol of selectedQuantities[2]. The text after '#' must
            // be a valid integer inside the collection's range, or XmlConvert or the indexer
            // throws.
            if (!string.IsNullOrEmpty(formula) && formula[0] == '#') {
                formula = selectedQuantities[XmlConvert.ToInt32(formula.Substring(1))].Symbol;
            }
            return formula;
        }

        internal void ReadAttribute(XmlReader xml)
        {
            // Unknown attribute names are ignored. singleshot and waveform go straight into the
            // fields, so no events fire. The formula attributes go through the currently installed
            // parsers.
            switch (xml.Name) {
                case "singleshot":
                    singleShot = xml.ReadContentAsBoolean();
                    break;
                case "waveform":
                    // The enum is stored as its integer value, the same form WriteAttributes uses.
                    waveform = (Waveforms)xml.ReadContentAsInt();
                    break;
                case "waveformformula":
                    WaveformParser.Formula = xml.ReadContentAsString();
                    break;
                case "frequencyformula":
                    FrequencyParser.Formula = xml.ReadContentAsString();
                    break;
                case "amplitudeformula":
                    AmplitudeParser.Formula = xml.ReadContentAsString();
                    break;
                case "offsetformula":
                    OffsetParser.Formula = xml.ReadContentAsString();
                    break;
                case "ratioformula":
                    RatioParser.Formula = xml.ReadContentAsString();
                    break;
            }
        }

        internal void WriteAttributes(XmlWriter xml)
        {
            // All seven attributes are always written, so reading back a saved output finds a full
            // set.
            xml.WriteAttributeString("singleshot", XmlConvert.ToString(singleShot));
            xml.WriteAttributeString("waveform", XmlConvert.ToString((int)waveform));
            xml.WriteAttributeString("waveformformula", WaveformParser.Formula);
            xml.WriteAttributeString("frequencyformula", FrequencyParser.Formula);
            xml.WriteAttributeString("amplitudeformula", AmplitudeParser.Formula);
            xml.WriteAttributeString("offsetformula", OffsetParser.Formula);
            xml.WriteAttributeString("ratioformula", RatioParser.Formula);
        }

        private void SetSingleShot(bool value)
        {
            if (singleShot != value) {
                singleShot = value;
                if (SingleShotChanged != null) {
                    SingleShotChanged(this, System.EventArgs.Empty);
                }
            }
        }

        private void SetWaveform(Waveforms value)
        {
            // Only an actual change goes on. It reuses the parameter handler, so listeners and the
            // device config treat a new waveform kind like a changed parameter.
            if (waveform != value) {
                waveform = value;
                Parser_FormulaParsed(this, System.EventArgs.Empty);
            }
        }

        private void SetWaveformParser(IWaveformParser value)
        {
            if (waveformParser != value) {
                // "0" is the formula given to a new parser when there was no old one, as happens
                // in the constructor.
                string f = "0";
                if (waveformParser != null) {
                    f = waveformParser.Formula;
                    waveformParser.FormulaParsed -= waveformParser_FormulaParsed;
                }
                waveformParser = value;
                // The formula is assigned before subscribing, so if that assignment raises
                // FormulaParsed, this handler does not see it yet.
                if (waveformParser != null) {
                    waveformParser.Formula = f;
                    waveformParser.FormulaParsed += waveformParser_FormulaParsed;
                }
            }
        }

        /// <summary>
        /// Same swap as SetWaveformParser. The four numeric setters differ only in the field they
        /// replace, and all of them use Parser_FormulaParsed.
        /// </summary>
        private void SetFrequencyParser(IParser value)
        {
            if (frequencyParser != value) {
                string f = "0";
                if (frequencyParser != null) {
                    f = frequencyParser.Formula;
                    frequencyParser.FormulaParsed -= Parser_FormulaParsed;
                }
                frequencyParser = value;
                if (frequencyParser != null) {
                    frequencyParser.Formula = f;
                    frequencyParser.FormulaParsed += Parser_FormulaParsed;
                }
            }
        }

        private void SetAmplitudeParser(IParser value)
        {
            if (amplitudeParser != value) {
                string f = "0";
                if (amplitudeParser != null) {
                    f = amplitudeParser.Formula;
                    amplitudeParser.FormulaParsed -= Parser_FormulaParsed;
                }
                amplitudeParser = value;
                if (amplitudeParser != null) {
                    amplitudeParser.Formula = f;
                    amplitudeParser.FormulaParsed += Parser_FormulaParsed;
                }
            }
        }

        private void SetOffsetParser(IParser value)
        {
            if (offsetParser != value) {
                string f = "0";
                if (offsetParser != null) {
                    f = offsetParser.Formula;
                    offsetParser.FormulaParsed -= Parser_FormulaParsed;
                }
                offsetParser = value;
                if (offsetParser != null) {
                    offsetParser.Formula = f;
                    offsetParser.FormulaParsed += Parser_FormulaParsed;
                }
            }
        }

        private void SetRatioParser(IParser value)
        {
            if (ratioParser != value) {
                string f = "0";
                if (ratioParser != null) {
                    f = ratioParser.Formula;
                    ratioParser.FormulaParsed -= Parser_FormulaParsed;
                }
                ratioParser = value;
                if (ratioParser != null) {
                    ratioParser.Formula = f;
                    ratioParser.FormulaParsed += Parser_FormulaParsed;
                }
            }
        }

        private void waveformParser_FormulaParsed(object sender, System.EventArgs e)
        {
            // Only waveform formula parses come here, so no ParameterChanged and no mean-time
            // change are raised for them.
            if (WaveformFormulaChanged != null) {
                WaveformFormulaChanged(this, System.EventArgs.Empty);
            }
            CASSY.OnConfigChanged();
        }

        /// <summary>
        /// SetWaveform also calls this directly with this object as sender. OnMeanTimeChanged runs
        /// only for these parameter changes, not for waveform formula parses.
        /// </summary>
        private void Parser_FormulaParsed(object sender, System.EventArgs e)
        {
            if (ParameterChanged != null) {
                ParameterChanged(this, System.EventArgs.Empty);
            }
            CASSY.OnConfigChanged();
            OnMeanTimeChanged();
        }
    }
}
