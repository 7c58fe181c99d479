/*
 * Shared base for the single-input Micro devices. It passes the pid to OscTimerCASSY, registers
 * exactly one IO, at index 0, and draws the device body in the colour a subclass supplies. That IO
 * then draws itself into the InputB rectangle. Subclasses override Color and the device-specific
 * limits.
 */
using System.ComponentModel;
using System.Drawing;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
	public abstract class MicroCASSY : OscTimerCASSY, IOscilloscope2, IOscilloscope, IDemoCounter, ISerialNumber, IFirmware
	{
		#region Read-only Properties

		protected override int TxdDelay
		{
			get {return base.TxdDelay;}
			// Whatever value is assigned, the base delay is set to 0, so the delay cannot be
			// changed through this setter.
			set {base.TxdDelay = 0;}
		}

		[Browsable(false)]
		protected virtual Color Color
		{
			get {return Color.White;}
		}

		[Browsable(false)]
		public override bool VariableMeanTime
		{
			get {return true;}
		}

		[Browsable(false)]
		protected override int ReservedUserDataStart
		{
			get {return 0;}
		}

		#endregion

		#region Ctor

		internal MicroCASSY(IContainer container, Pids pid) : base(container, pid, null, 1)
		{
		}
		
		#endregion

		#region Device Methods

		internal override void  InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
		{
			cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
		}

		internal override void  DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
		{
			g.DrawMicroCASSY(Color, Valid);

			// Eingänge

			CASSYIO c = cassyios[this, 0];
			// The lookup can return null when no IO is registered at index 0; the body is still
			// drawn, but the input is skipped.
			if (c != null)
			{
				c.DrawGraphic(g, g.InputB);
			}
		}
		
		#endregion
	}
}
