/*
 * Sensor box type that adds nothing to the behaviour of BoxDummy.
 */
namespace WELVAVEX.Api.IOs
{
	public class Box5240671 : BoxDummy
	{
	}
}
