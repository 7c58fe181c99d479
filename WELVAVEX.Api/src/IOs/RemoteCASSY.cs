/*
 * Holds a network endpoint and a device type. EndPoint starts as null and CASSYType starts at its
 * default value.
 */
using System.Net;

namespace WELVAVEX.Api.IOs
{
	public class RemoteCASSY
	{
		public IPEndPoint EndPoint;
		
		public CASSYTypes CASSYType
		{
			get;
			set;
		}
	}
}
