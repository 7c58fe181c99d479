/*
 * Exposes one settable Stopped flag for IOs implementing IPolar.
 */
namespace WELVAVEX.Api.IOs.CommIOs
{
  public interface IPolar
  {
    bool Stopped { get; set; }
  }
}
