/*
 * Declares Parity and StopBits under System.IO.Ports, each with only a zero-valued member.
 */
namespace System.IO.Ports
{
  public enum Parity
  {
    None = 0,
  }

  public enum StopBits
  {
    One = 0,
  }
}
