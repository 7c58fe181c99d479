namespace WELVAVEX.Api.Ports
{
	/// <summary>
	/// Empty; holds no native imports.
	/// </summary>
	public static class NativeMethods
	{
	}
}
