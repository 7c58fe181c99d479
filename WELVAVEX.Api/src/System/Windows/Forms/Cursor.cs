/*
 * Static Cursor class whose only member is a settable Current property of type Cursors.
 */
namespace System.Windows.Forms
{
	public static class Cursor
	{
		public static Cursors Current
		{
			get;
			set;
		}
	}
}
