using System;


namespace WELVAVEX.Api
{
	/// <summary>
	/// Provides data for a waiting operation that can be aborted.
	/// </summary>
	public class WaitEventArgs : EventArgs
	{
		/// <summary>
		/// Set by the handler to stop the wait; it is false until then.
		/// </summary>
		bool abort;

		/// <summary>
		/// Determines whether the waiting operation will return immediately.
		/// </summary>
		public bool Abort
		{
			get
			{
				return abort;
			}
			set
			{
				abort = value;
			}
		}
	}
}
