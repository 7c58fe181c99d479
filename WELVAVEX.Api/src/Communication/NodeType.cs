/*
 * Classifies a connected node as None, SubIO or CASSY.
 */
namespace WELVAVEX.Api.Communication
{
  public enum NodeType
  {
    None  = 0,
    SubIO = 1,
    CASSY = 2,
  }
}
