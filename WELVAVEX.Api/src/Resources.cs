using System.Globalization;

namespace WELVAVEX.Api
{
	public class Properties
	{
		#region Ctor

		public Properties()
		{				
		}
		
		#endregion	
		
		/// <summary>
		/// Error entries hold their own key name as text, so messages show the key, not a
		/// translation.
		/// </summary>
		public static class Resources
		{
			/// <summary>
			/// Stored but never consulted; GetString ignores culture.
			/// </summary>
			public static CultureInfo Culture
			{
				get;
				set;
			}
			
			/// <summary>
			/// Returns a new manager on every access; it keeps no state, so that is harmless.
			/// </summary>
			public static ResourceManager ResourceManager
			{
				get
				{
					return new ResourceManager();
				}
			}
	
			public static string DeviceAlreadyOpened  = "Properties.Resources.DeviceAlreadyOpened";
			
			public static string DeviceUnknown  = "Properties.Resources.DeviceUnknown";
			
			public static string ErrorErasingUserData  = "Properties.Resources.ErrorErasingUserData";
			
			public static string ErrorFlashingUserData  = "Properties.Resources.ErrorFlashingUserData";
		
			public static string ErrorReadingUserData  = "Properties.Resources.ErrorReadingUserData";

			public static string ErrorWritingSerialNumber  = "Properties.Resources.ErrorWritingSerialNumber";
	
			public static string ErrorReadingSerialNumber  = "Properties.Resources.ErrorReadingSerialNumber";
		
			public static string ErrorReadingROMVersion  = "Properties.Resources.ErrorReadingROMVersion";
	
			public static string ErrorReadingHSTG  = "Properties.Resources.ErrorReadingHSTG";

			public static string ErrorWritingHSTG  = "Properties.Resources.ErrorWritingHSTG";
			
			public static string ErrorReadingBluetoothName  = "Properties.Resources.ErrorReadingBluetoothName";
			
			public static string ErrorWritingBluetoothName  = "Properties.Resources.ErrorWritingBluetoothName";

			public static string DemoCounterError = "Properties.Resources.DemoCounterError";

			public static string InvalidInput = "Properties.Resources.InvalidInput";
			
			public static string InvalidOutput = "Properties.Resources.InvalidOutput";

			/// <summary>
			/// Sucht eine lokalisierte Zeichenfolge, die Properties.Resources.InvalidRelay ähnelt.
			/// </summary>
			public static string InvalidRelay = "Properties.Resources.InvalidRelay";   
			
			public static string InvalidSource = "Properties.Resources.InvalidSource";
			
			public static string InvalidLeds = "Properties.Resources.InvalidLeds";

			public static string InputNotReady  = "Properties.Resources.InputNotReady";

			public static string InputsNotReady  = "Properties.Resources.InputsNotReady";
			
			public static string InvalidLogOff = "Properties.Resources.InvalidLogOff";

			public static string OscilloscopeError  = "Properties.Resources.OscilloscopeError";

			public static string FunctionGeneratorError = "Properties.Resources.FunctionGeneratorError";
			
			public static string TransmissionError = "Properties.Resources.TransmissionError";
			
			public static string TimerError = "Properties.Resources.TimerError";

			public static string MCAError = "Properties.Resources.MCAError";

			public static string CANBusError = "Properties.Resources.CANBusError";

			public static string InvalidTouch = "Properties.Resources.InvalidTouch";
			
			public static string InvalidLcd = "Properties.Resources.InvalidLcd";

			public static string InvalidExpertMode = "Properties.Resources.InvalidExpertMode";
			
			public static string InvalidWiFiMode = "Properties.Resources.InvalidWiFiMode";

			public static string ErrorReadingValue = "Properties.Resources.ErrorReadingValue";
			
			public static string ErrorReadingCalibrationFrequency  = "Properties.Resources.ErrorReadingCalibrationFrequency";

			public static string ErrorWritingCalibrationFrequency  = "Properties.Resources.ErrorWritingCalibrationFrequency";

			public static string ErrorReadingTime  = "Properties.Resources.ErrorReadingTime";

			public static string ErrorSettingTime  = "Properties.Resources.ErrorSettingTime";

			public static string DisplayNotReady = "Properties.Resources.DisplayNotReady";

        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Micro-CASSY Voltage ähnelt.
        	/// </summary>
        	public static string DeviceMicroVoltage = "Micro-CASSY Voltage";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Micro-CASSY Current ähnelt.
        	/// </summary>
        	public static string DeviceMicroCurrent = "Micro-CASSY Current";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Micro-CASSY Temperature ähnelt.
        	/// </summary>
        	public static string DeviceMicroTemperature = "Micro-CASSY Temperature";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Micro-CASSY pH ähnelt.
        	/// </summary>
        	public static string DeviceMicroPH = "Micro-CASSY pH";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Pocket-CASSY ähnelt.
        	/// </summary>
        	public static string DevicePocketCASSY = "Pocket-CASSY";
        	
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Pocket-CASSY 2 ähnelt.
        	/// </summary>
        	public static string DevicePocketCASSY2 = "Pocket-CASSY 2";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Sensor-CASSY ähnelt.
        	/// </summary>
        	public static string DeviceSensorCASSY = "Sensor-CASSY";
        	
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Sensor-CASSY 2 ähnelt.
        	/// </summary>
        	public static string DeviceSensorCASSY2 = "Sensor-CASSY 2";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Power-CASSY ähnelt.
        	/// </summary>
        	public static string DevicePowerCASSY = "Power-CASSY";
        
        	/// <summary>
        	/// Sucht eine lokalisierte Zeichenfolge, die Mobile-CASSY 2 ähnelt.
        	/// </summary>
        	public static string DeviceMobileCASSY2  = "Mobile-CASSY 2";

			// Box

			/// <summary>
			/// Sucht eine lokalisierte Zeichenfolge, die Left ähnelt.
			/// </summary>
			public static string BoxLeft = "left";

			/// <summary>
			/// Sucht eine lokalisierte Zeichenfolge, die without sensor box ähnelt.
			/// </summary>
			public static string BoxWithout = "without sensor box";
			
			// Quantity
			
			/// <summary>
			/// Sucht eine lokalisierte Zeichenfolge, die Time ähnelt.
			/// </summary>
			public static string QuantityTime = "Time";

			/// <summary>
			/// Sucht eine lokalisierte Zeichenfolge, die Acceleration ähnelt.
			/// </summary>
			public static string QuantityAcceleration = "Acceleration";

		}
		
		/// <summary>
		/// GetString echoes its key, so a lookup returns the key itself.
		/// </summary>
		public class ResourceManager
		{			
			public string GetString(string s, CultureInfo culture)
			{
				return s;
			}
		}
	}	
}
