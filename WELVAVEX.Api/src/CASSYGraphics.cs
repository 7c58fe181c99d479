/*
 * Holds the layout rectangles for drawing a device and its inputs. Neither constructor stores its
 * arguments, and every Draw method has an empty body, so drawing calls have no visible effect.
 * MicroCASSY.DrawGraphic calls DrawMicroCASSY and then passes InputB to an IO so that the IO can
 * draw itself.
 */
using System.Drawing;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
	class BoxGraphics
	{
		/// <summary>
		/// Always Rectangle.Empty, whatever rectangle the constructor receives.
		/// </summary>
		public Rectangle SmallBox
		{
			get {return Rectangle.Empty;}
		}
	
		public BoxGraphics(CASSYGraphics g, Rectangle rect, CASSY cassy)
		{
		}
	}
	
	class CASSYGraphics
	{
		/// <summary>
		/// The public fields stay at the all-zero default, Rectangle.Empty, unless a caller assigns
		/// them.
		/// </summary>
		public Rectangle MobileInputA;
		public Rectangle MobileInputB;
	
		/// <summary>
		/// These auto-properties also start as Rectangle.Empty, because the constructor sets none
		/// of them.
		/// </summary>
		public Rectangle InputA 
		{
			get;
			set;
		}
		
		public Rectangle InputB
		{
			get;
			set;
		}
		
		public Rectangle InputA1
		{
			get;
			set;
		}
		
		public Rectangle InputB1
		{
			get;
			set;
		}
		
		public Rectangle InputA2
		{
			get;
			set;
		}
		
		public Rectangle InputB2
		{
			get;
			set;
		}
		
		public Rectangle PocketInput
		{
			get;
			set;
		}
		
		public Rectangle PowerOutput
		{
			get;
			set;
		}
		
		public Rectangle RelaySource
		{
			get;
			set;
		}
		
		public Rectangle FullRect
		{
			get;
			set;
		}
		
		public CASSYGraphics(Graphics graphics, Font font, Size size, CASSY cassy)
		{
		}

		public void  DrawBackground()
		{

		}

		public void  DrawBackgroundRectangle(Rectangle id)
		{
		}

		public void  DrawBaseLine(string catnum)
		{
			
		}

		public void  DrawInvalid(Rectangle id)
		{

		}

		public void  DrawBatteryStatus(int percent)
		{

		}

		public void  DrawPocketCASSY(bool isUsb, bool isValid)
		{
		}

		public void  DrawPowerSocketLed(bool led)
		{

		}

		public void  DrawMicroCASSY(Color color, bool isValid)
		{
		}

		public void  DrawMobileCASSY2(bool isValid)
		{
		}

		
		public void  DrawUnknownDevice(bool isBluetooth)
		{

		}
	}
}
