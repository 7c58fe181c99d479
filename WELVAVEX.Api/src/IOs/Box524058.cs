/*
 * BoxDummy sensor box whose QuantityN property always returns null.
 */
namespace WELVAVEX.Api.IOs
{
	public class Box524058 : BoxDummy
	{
		#region Quantity Methods

		public CASSYQuantity QuantityN
		{
			get
			{
				return null;
			}
		}

		#endregion
	}
}
