/*
 * Relay and source IO built on BoxDummy. The CASSY argument is ignored, and QuantityR and
 * QuantityS both return null.
 */
namespace WELVAVEX.Api.IOs
{
	public class RelaySource : BoxDummy
	{
		public RelaySource(CASSY cassy)
			: base()
		{
		}

		#region Quantity Methods

		public CASSYQuantity QuantityR
		{
			get
			{
				return null;
			}
		}

		public CASSYQuantity QuantityS
		{
			get
			{
				return null;
			}
		}

		#endregion
	}
}
