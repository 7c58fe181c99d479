/*
 * Data logger type with only an empty parameterless constructor.
 */
namespace WELVAVEX.Api
{
	public class DataLogger
	{
		#region Ctor

		public DataLogger()
		{
		}

		#endregion
	}
}
