using System.Threading;

namespace WELVAVEX.Api.Ports
{
	/// <summary>
	/// Waits without native imports.
	/// </summary>
	public static class NativeMethods
	{
		/// <summary>
		/// Waits until the handle is set or the time is up.
		/// </summary>
		public static void WaitForEvent(WaitHandle handle, int milliseconds)
		{
			handle.WaitOne(milliseconds);
		}
	}
}
