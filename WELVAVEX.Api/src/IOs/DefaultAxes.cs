/*
 * Holds a fixed list of default axis pairs for measured quantities, plus an optional coordinate
 * system. The list can only be built through internal constructors. Each DefaultAxis pairs a Y
 * quantity with either an X quantity or an X mode, and IsActive scans those pairs to decide
 * whether a quantity belongs to them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
	/// <summary>
	/// Represents one or more pairs of default axes for measured values (quantities).
	/// </summary>
	public class DefaultAxes : ReadOnlyCollection<DefaultAxis> {

		/// <summary>
		/// Set only by the three-argument constructor; every other constructor leaves it at its
		/// default value.
		/// </summary>
		CoordinateSystem coordinateSystem;
		public CoordinateSystem CoordinateSystem {
			get { return coordinateSystem; }
		}

		internal DefaultAxes(IQuantity xQuantity, IQuantity yQuantity, CoordinateSystem coordinateSystem)
			: this(xQuantity, yQuantity) {
			this.coordinateSystem = coordinateSystem;
		}
		internal DefaultAxes(IQuantity xQuantity, IQuantity yQuantity)
			: this(new DefaultAxis[] { new DefaultAxis(xQuantity, yQuantity) }) { }
		internal DefaultAxes(DefaultAxisMode xMode, IQuantity yQuantity)
			: this(new DefaultAxis[] { new DefaultAxis(xMode, yQuantity) }) { }
		internal DefaultAxes(IList<DefaultAxis> axes)
			: base(axes) { }
		internal DefaultAxes()
			: base(new List<DefaultAxis>()) { }

		/// <summary>
		/// Returns false unless the quantity is DefaultOpen, and also returns false when the
		/// collection is empty. A quantity matches as X (in Quantity mode) or as Y. Any pair whose
		/// X quantity reports IsMcaX also makes every DefaultOpen quantity active.
		/// </summary>
		public bool IsActive(CASSYQuantity quantity) {
			if(quantity.DefaultOpen) {
				foreach(DefaultAxis axis in Items) {
					if(axis.XMode == DefaultAxisMode.Quantity && axis.XQuantity == quantity) return true;
					if(axis.YQuantity == quantity) return true;
					if(axis.XQuantity != null && axis.XQuantity.IsMcaX) return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// One pair of default axes for measured values (quantities).
	/// </summary>
	public class DefaultAxis {

		DefaultAxisMode xMode;
		public DefaultAxisMode XMode {
			get { return xMode; }
		}
		IQuantity xQuantity;
		public IQuantity XQuantity {
			get { return xQuantity; }
		}
		IQuantity yQuantity;
		public IQuantity YQuantity {
			get { return yQuantity; }
		}

		/// <summary>
		/// Leaves XQuantity null, which is why IsActive checks XMode and null before it reads
		/// XQuantity.
		/// </summary>
		internal DefaultAxis(DefaultAxisMode xMode, IQuantity yQuantity) {
			this.xMode = xMode;
			this.yQuantity = yQuantity;
		}
		internal DefaultAxis(IQuantity xQuantity, IQuantity yQuantity) {
			this.xMode = DefaultAxisMode.Quantity;
			this.xQuantity = xQuantity;
			this.yQuantity = yQuantity;
		}
	}
}
