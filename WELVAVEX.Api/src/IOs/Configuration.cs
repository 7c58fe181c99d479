/*
 * Holds a fixed, read-only list of quantities copied from the given array at construction, plus a
 * flag, set once, telling whether the configuration is selectable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Configuration : ReadOnlyCollection<CASSYQuantity>
    {
        #region Properties

        private bool selectable;

        public bool Selectable { get { return selectable; } }

        #endregion Properties

        public Configuration(CASSYQuantity[] quantities, bool selectable)
            : base(new List<CASSYQuantity>(quantities))
        {
            this.selectable = selectable;
        }
    }
}
