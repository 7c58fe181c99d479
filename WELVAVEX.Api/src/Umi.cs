/*
 * Umi device type that only forwards its pid to the CASSY constructor.
 */
using System.IO.Ports;

namespace WELVAVEX.Api
{
	public class Umi : CASSY
	{
		#region Ctor

		public Umi(Pids pid) : base(pid)
		{				
		}

		#endregion
	}
}
