/*
 * Base for the sensor box types. It passes null and zeros to CASSYIO and reports
 * CASSYIO.SensorsCollection as its compatible devices.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public class BoxDummy : CASSYIO
	{
		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return CASSYIO.SensorsCollection;
			}
		}
		
		public BoxDummy() : base(null, 0, 0)
		{
			
		}
	}
}
