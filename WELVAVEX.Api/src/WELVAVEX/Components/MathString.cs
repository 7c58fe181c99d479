/*
 * Returns the input string unchanged as tooltip text, including null.
 */
namespace WELVAVEX.Components
{
	public static class MathString
	{
		public static string ConvertToToolTipText(string s)
		{
			return s;
		}
	}
}
