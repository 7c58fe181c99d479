/*
 * Holds one calibration entry that lives in a CASSYIO's I2C memory as two words: a header and the
 * value. The reading constructor fetches the header at the given address and unpacks range mask
 * (bits 0–7), value type (bits 8–15) and value address (bits 16–31). It then reads the word at
 * that address and reinterprets its bits as a float. WriteValue and WriteHeader store the same two
 * words, and Rewrite updates the value at the remembered address.
 */
using System;
using System.Text;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents a single calibration value for a quantity.
    /// </summary>
    public class CalibrationValue
    {
        #region Private variables
        private CASSYIO input;
        private int version;
        private int rangeMask;
        private CalibrationValueType valueType;
        private double val;
        private int valueAddress;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the version.
        /// </summary>
        public int Version { get { return this.version; } }
        /// <summary>
        /// Gets the mask that defines the valid range(s) of the calibration value.
        /// </summary>
        public int RangeMask { get { return this.rangeMask; } }
        /// <summary>
        /// Gets the type of the calibration value.
        /// </summary>
        public CalibrationValueType ValueType { get { return this.valueType; } }
        /// <summary>
        /// Gets the value.
        /// </summary>
        public double Value { get { return this.val; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the CalibrationValue class. The value is read from the hardware.
        /// </summary>
        /// <param name="input">The CASSYIO, which contains the given calibration value</param>
        /// <param name="address"> The I2C address of the calibration value</param>
        /// <param name="version">The version / the major revision number of the calibration</param>
        public CalibrationValue(CASSYIO input, int address, int version)
        {
            this.input = input;
            this.version = version;
            // Defaults kept when a CASSYException interrupts reading: range mask 0, type None and
            // NaN as the value.
            this.rangeMask = 0;
            this.valueType = CalibrationValueType.None;
            this.val = double.NaN;
            try
            {
                // Example: header 0x00200305 gives range mask 0x05, value type 3 and value address
                // 0x0020.
                int header = input.CASSY.GetI2CData(input.AB, address);

                this.rangeMask = (header >> 0) & 0xFF;
                this.valueType = (CalibrationValueType)((header >> 8) & 0xFF);
                this.valueAddress = (header >> 16) & 0xFFFF;
                // GetI2CData returns an int; BitConverter carries its four bytes into a float bit
                // for bit, without numeric conversion.
                byte[] f = BitConverter.GetBytes(input.CASSY.GetI2CData(input.AB, valueAddress));
                this.val = BitConverter.ToSingle(f, 0);
            }
            catch (CASSYException) { /* ignore */ }
        }

        /// <summary>
        /// Creates a new instance of the CalibrationValue class. The instance of CalibrationValue is not initialized.
        /// </summary>
        public CalibrationValue(int rangeMask, CalibrationValueType type, double value)
        {
            // Version -1 marks an entry built in memory. Input stays unset, so a CASSYIO must be
            // passed to WriteValue and WriteHeader.
            this.version = -1;
            this.rangeMask = rangeMask;
            this.valueType = type;
            this.val = value;
        }
        #endregion

        #region Write-functions
        /// <summary>
        /// Writes the 'content' of the CalibrationValue class to the given CASSYIO
        /// </summary>
        /// <param name="input">The CASSYIO, to which the calibration value should be written</param>
        /// <param name="address">The I2C address, to which the calibration value should be written</param>
        /// <returns>The next free I2C address</returns>
        public int WriteValue(CASSYIO input, int address)
        {
            // Records the target address before writing, so WriteHeader must follow WriteValue for
            // the header to point at the stored value. The double is narrowed to float, and each
            // value takes one I2C word, hence address + 1.
            this.valueAddress = address;
            byte[] f = BitConverter.GetBytes((float)this.val);
            input.CASSY.SetI2CData(input.AB, this.valueAddress, BitConverter.ToInt32(f, 0));
            return address + 1;
        }

        /// <summary>
        /// Writes the 'header' of the CalibrationValue class to the given CASSYIO
        /// </summary>
        /// <param name="input">The CASSYIO, to which the calibration value should be written</param>
        /// <param name="address">The target I2C address</param>
        /// <returns>The next free I2C address</returns>
        public int WriteHeader(CASSYIO input, int address)
        {
            // Packs the fields back into the layout the reading constructor unpacks. rangeMask and
            // valueType must fit in 8 bits and valueAddress in 16 for the header to read back
            // unchanged.
            int header = (this.rangeMask << 0) | ((int)this.valueType << 8) | (this.valueAddress << 16);
            input.CASSY.SetI2CData(input.AB, address, header);
            return address + 1;
        }

        /// <summary>
        /// Rewrites the value of 'this' and the CASSYIO given in the constructor
        /// </summary>
        /// <param name="value">The new value</param>
        public void Rewrite(double value)
        {
            // Writes to the address taken from the header or set by the last WriteValue, using the
            // CASSYIO given to the reading constructor.
            this.val = value;
            this.WriteValue(this.input, this.valueAddress);
        }
        #endregion
    }
}
