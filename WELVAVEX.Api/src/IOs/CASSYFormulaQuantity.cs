/*
 * An output quantity whose value comes from a formula parser. Text appends the parser's formula,
 * and ShowInvalidMark follows the parser's error position. The formula and a display toggle are
 * read and written as XML attributes. Setting Parser moves the current formula text to the new
 * parser and moves the FormulaParsed subscription with it, so a finished parse raises the device's
 * config change and then this quantity's text change. The constructor installs a NullParser, which
 * SetParser seeds with formula "0" because there is no earlier parser to copy from.
 */
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
    internal class CASSYFormulaQuantity : CASSYEmptyFastOscilloscopeQuantity, IShowInvalidMark, IOutputFormula, IPersistent
    {
        /// <summary>
        /// Toggles between display and non display of the parser.Value.
        /// Is used for the outputs and for quantities.
        /// </summary>
        private bool toggle;

        private IParser parser;

        public bool ShowInvalidMark
        {
            get {
                // A negative error position means no parse error, so the mark shows only for
                // positions 0 and above.
                return parser.ErrorPosition >= 0;
            }
        }

        public override string Text
        {
            get {
                // A null or empty formula leaves the plain base text, with no " = " suffix.
                if (!string.IsNullOrEmpty(parser.MathFormula)) {
                    return base.Text + " = " + parser.MathFormula;
                } else {
                    return base.Text;
                }
            }
        }

        public bool Toggle
        {
            get {
                return toggle;
            }
            set {
                toggle = value;
            }
        }

        public virtual IOs.ValueDisplay ValueDisplay
        {
            get {
                return IOs.ValueDisplay.None;
            }
        }

        public IParser Parser
        {
            get {
                return parser;
            }
            set {
                SetParser(value);
            }
        }

        public override IOs.QuantityType QuantityType
        {
            get {
                return IOs.QuantityType.Output;
            }
        }

        public CASSYFormulaQuantity(CASSYIO output, string name, string symbol)
            : base(output, name, symbol)
        {
            Parser = new NullParser();
        }

        public void ReadAttributes(AnsiStreamReader reader, bool addedLine)
        {
        }

        public void ReadAttribute(XmlReader xml)
        {
            switch (xml.Name) {
                case "formula":
                    // The formula goes into whichever parser is installed at the time this
                    // attribute is read.
                    Parser.Formula = xml.ReadContentAsString();
                    break;
                case "toggle":
                    toggle = xml.ReadContentAsBoolean();
                    break;
            }
        }

        public void WriteAttributes(XmlWriter xml)
        {
            xml.WriteAttributeString("formula", Parser.Formula);
            // toggle is written only when true. ReadAttribute leaves the field alone when the
            // attribute is absent, so a new instance keeps false.
            if (toggle) {
                xml.WriteAttributeString("toggle", XmlConvert.ToString(toggle));
            }
        }

        private void SetParser(IParser value)
        {
            // The old parser is unsubscribed before it is replaced, so its later parses no longer
            // reach this quantity; assigning the same parser again does nothing.
            if (parser != value) {
                string f = "0";
                if (parser != null) {
                    f = parser.Formula;
                    parser.FormulaParsed -= parser_FormulaParsed;
                }
                parser = value;
                if (parser != null) {
                    // The formula is carried over before subscribing, so if this assignment raises
                    // FormulaParsed, this handler does not see it yet.
                    parser.Formula = f;
                    parser.FormulaParsed += parser_FormulaParsed;
                }
            }
        }

        private void parser_FormulaParsed(object sender, System.EventArgs e)
        {
            CASSY.OnConfigChanged();
            OnTextChanged();
        }

        internal override void SetMeasuredValue()
        {
            // Reserved for Parser.Value
        }
    }
}
