namespace WELVAVEX.Api
{
	/// <summary>
	/// Always reports true, so version-dependent paths take the newer branch.
	/// </summary>
	public class NativeMethods
	{
		public static bool IsXPOrHigher
		{
			get {return true;}
		}

		/// <summary>
		/// Keeping the system awake is not needed on this platform.
		/// </summary>
		public static void ThreadPreventStandBy(bool preventStandBy)
		{
		}
	}
}
