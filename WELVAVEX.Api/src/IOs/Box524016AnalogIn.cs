/*
 * Sensor box type that inherits all its behaviour from BoxDummy unchanged.
 */
namespace WELVAVEX.Api.IOs
{
	public class Box524016AnalogIn : BoxDummy
	{
		public Box524016AnalogIn(): base()
		{
		}
	}
}
