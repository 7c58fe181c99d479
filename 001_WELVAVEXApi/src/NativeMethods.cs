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
	}
}
