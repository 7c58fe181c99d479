/*
 * Carries the pair of quantities involved when one selected quantity is converted into another;
 * both are set in the constructor and exposed read-only.
 */
using System;

namespace WELVAVEX.Api.IOs
{
    public class SelectedQuantityConvertedEventArgs : EventArgs
    {
        #region Properties

        private CASSYQuantity oldQuantity, newQuantity;

        public CASSYQuantity OldQuantity { get { return oldQuantity; } }
        public CASSYQuantity NewQuantity { get { return newQuantity; } }

        #endregion Properties

        public SelectedQuantityConvertedEventArgs(CASSYQuantity oldItem, CASSYQuantity newItem)
        {
            oldQuantity = oldItem;
            newQuantity = newItem;
        }
    }
}
