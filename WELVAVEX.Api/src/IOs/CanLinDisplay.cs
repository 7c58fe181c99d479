/*
 * Selects how CAN and LIN bus data are shown: Raw, Bin or Hex.
 */
namespace WELVAVEX.Api.IOs
{
  public enum CanLinDisplay { Raw, Bin, Hex }
}
