/*
 * Declares a Cursors enum under System.Windows.Forms with only Default (0) and WaitCursor (1).
 */
namespace System.Windows.Forms
{
  public enum Cursors
  {
    Default = 0,
    WaitCursor = 1,
  }
}
