/*
 * Keeps whatever sensorBox code it is given but adds no quantities. Its compatible types come from
 * GetCASSYTypesCollection called with no arguments.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBoxUnknown : CASSYIO
  {
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(); }
    }

    public MBoxUnknown(CASSY cassy, int ab, int sensorBox)
      : base(cassy, ab, sensorBox)
    {
    }
  }
}
