/*
 * Sensor box type with BoxDummy behaviour that only declares codes for its measuring ranges and
 * data rates. Range codes start at 1, rate codes at 0.
 */
namespace WELVAVEX.Api.IOs
{
	public class Box5240424 : BoxDummy
	{
		#region DataRange enum

		public enum DataRange
		{
			Range2g = 1,

			Range4g = 2,

			Range8g = 3
		}

		#endregion

		#region DataRate enum

		public enum DataRate
		{
			Rate5Hz = 0,

			Rate10HzFastRead = 1,

			Rate10Hz = 2,

			Rate50Hz = 3,

			Rate100Hz = 4,

			Rate200Hz = 5,

			Rate400Hz = 6,

			Rate800Hz = 7
		}

		#endregion

	}
}
