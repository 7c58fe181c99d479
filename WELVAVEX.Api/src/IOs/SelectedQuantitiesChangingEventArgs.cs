/*
 * Event data for a pending change of the selected quantities: it keeps the old and new
 * configurations and works out their differences each time a property is read. OldQuantities
 * yields the items found in the old configuration but not in the new one, and NewQuantities yields
 * the reverse. Each read builds a fresh list. A handler may set Cancel, while Translating can only
 * be set from inside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class SelectedQuantitiesChangingEventArgs : EventArgs
    {
        #region Properties

        private bool cancel;
        private bool translating;
        private Configuration oldConfiguration;
        private Configuration newConfiguration;

        public bool Cancel { get { return cancel; } set { cancel = value; } }
        public bool Translating { get { return translating; } internal set { translating = value; } }
        public ReadOnlyCollection<CASSYQuantity> OldQuantities { get { return GetOldQuantities(); } }
        public ReadOnlyCollection<CASSYQuantity> NewQuantities { get { return GetNewQuantities(); } }

        #endregion Properties

        #region Con- & Destructors

        public SelectedQuantitiesChangingEventArgs(Configuration oldConfiguration, Configuration newConfiguration)
        {
            this.oldConfiguration = oldConfiguration;
            this.newConfiguration = newConfiguration;
        }

        #endregion Con- & Destructors

        #region Methods

        private ReadOnlyCollection<CASSYQuantity> GetOldQuantities()
        {
            List<CASSYQuantity> list = new List<CASSYQuantity>();
            // A null old configuration gives an empty result. Membership goes through Contains, so
            // equality is whatever CASSYQuantity defines. Example: old {U, I} and new {I, P} give
            // {U}.
            if (oldConfiguration != null)
            {
                foreach (CASSYQuantity item in oldConfiguration)
                {
                    if (!newConfiguration.Contains(item)) list.Add(item);
                }
            }

            return new ReadOnlyCollection<CASSYQuantity>(list);
        }

        private ReadOnlyCollection<CASSYQuantity> GetNewQuantities()
        {
            List<CASSYQuantity> list = new List<CASSYQuantity>();
            // Mirror of GetOldQuantities. With the same example, old {U, I} and new {I, P} give
            // {P}.
            if (newConfiguration != null)
            {
                foreach (CASSYQuantity item in newConfiguration)
                {
                    if (!oldConfiguration.Contains(item)) list.Add(item);
                }
            }

            return new ReadOnlyCollection<CASSYQuantity>(list);
        }

        #endregion Methods
    }
}
