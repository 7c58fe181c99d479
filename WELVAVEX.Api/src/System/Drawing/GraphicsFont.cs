/*
 * Declares minimal Graphics and Font classes in System.Drawing with empty constructors.
 */
namespace System.Drawing
{
	public class Graphics
	{
		public Graphics()
		{			
		}
	}
	
	public class Font
	{
		public Font()
		{			
		}
	}
}
