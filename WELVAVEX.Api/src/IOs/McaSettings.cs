/*
 * The merge method of McaSettings and the reader constructor of AnsiMcaSettings ignore their
 * arguments, so no settings are read or merged.
 */
namespace WELVAVEX.Api.IOs
{
	public class McaSettings
	{
		#region Ctor

		public void AddLoadedMcaSettings(McaSettings settings)
		{
		}
		

		#endregion
	}
	
	public class AnsiMcaSettings : McaSettings
	{
		#region Ctor

		public AnsiMcaSettings(AnsiStreamReader reader, int ab, int runIndex)
		{
		}
		
		#endregion
	}
}
