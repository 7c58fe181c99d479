/*
 * Stands for an input with no box attached: it uses box code 0, adds no quantities and calls
 * GetCASSYTypesCollection without arguments for its compatible types.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBoxNone : CASSYIO
  {
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(); }
    }

    public MBoxNone(CASSY cassy, int ab) : base(cassy, ab, 0)
    {
    }
  }
}
