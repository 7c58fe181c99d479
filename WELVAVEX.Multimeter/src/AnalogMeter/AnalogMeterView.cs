using System;
using System.Threading;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Multimeter.AnalogMeter
{
	/// <summary>
	/// Values of AnalogMeterView.Mode: which of the meter's ranges are listed.
	/// </summary>
	public static class Mode
	{
		public const int Voltmeter = 0;
		public const int Amperemeter = 1;
	}

	/// <summary>
	/// Zeigerinstrument mit mehreren umschaltbaren Messbereichen
	/// </summary>
	public class AnalogMeterView : View
	{
		private float vip;
		private float angle;
		private float radius;
		private float needleDeflection;
		private float targetValue;
		private bool isError;

		private CASSYRangeUI[][] ranges;
		private int mode;
		private float[] rangeIndexes;
		private bool overRange;

		private int screenWidth;
		private int screenHeight;
		private Paint pBackground;
		private Paint pText;
		private Paint pThinLine;
		private Paint pThickLine;
		private Paint pDivider;
		private Paint pNeedle;
		private Paint pLedOff;
		private Paint pLedOn;
		private Path needle;
		private Rect sourceBounds;
		private Rect targetBounds;
		private Bitmap[] rangeBitmaps;

		private Thread bitmapRenderer;
		private bool renderBitmaps;
		private NeedleAnimator needleAnimator;
		private RangeAnimator rangeAnimator;
		private RenderThread renderThread;

		private OnGestureListener gestureListener;
		private GestureDetector gestureDetector;

		/// <summary>
		/// Wert, zu zu dem der Zeiger hinlaufen soll
		/// </summary>
		public float TargetValue
		{
			get { return targetValue; }
			set
			{
				targetValue = value;
				if (measurement == Measurement.Manual || origin == Origin.Left)
					needleAnimator.Target = CASSYRangeUI.ClipToRange(2 * value / CurrentRange.ScaledMaximum - 1, 1f, 200f);
				else if (origin == Origin.Right)
					needleAnimator.Target = CASSYRangeUI.ClipToRange(2 * value / CurrentRange.ScaledMaximum + 1, 1f, 200f);
				else
					needleAnimator.Target = CASSYRangeUI.ClipToRange(value / CurrentRange.ScaledMaximum, 1f, 200f);

				renderThread.Resume();
			}
		}

		/// <summary>
		/// Wird das Instrument im Fehlermodus betrieben?
		/// Im Fehlermodus werden die LEDs an den beiden Bereichsenden eingeschaltet und die Nadel versteckt
		/// </summary>
		public bool IsError
		{
			get { return isError; }
			set
			{
				isError = value;
				renderThread.Resume();
			}
		}

		/// <summary>
		/// Messbereiche des Zeigerinstruments
		/// Diese Messbereiche werden in unterschiedlichen Modi angezeigt, je nachdem, welcher Modus eingestellt ist
		/// </summary>
		public CASSYRangeUI[][] Ranges
		{
			get { return ranges; }
			set
			{
				ranges = value;
				// Each mode keeps its own wheel position, so switching modes returns to that
				// mode's last range.
				rangeIndexes = new float[value.Length];

				mode = 0;
				UpdateRadius();
				UpdateScreenSize();
				UpdateNeedle();
				SetMode(Mode);
			}
		}

		/// <summary>
		/// Legt fest, ob eine Nutzereingabe im Messbereichsauswahlrad möglich ist
		/// </summary>
		public bool InputEnabled
		{
			get { return ranges.Length > 1; }
		}

		/// <summary>
		/// Aufzulistender Messbereich im Messbereichswahlrad
		/// Je nach Modus wird ein anderer Bereich aufgelistet
		/// </summary>
		public int Mode
		{
			get { return mode; }
			set { SetMode(value); }
		}

		/// <summary>
		/// Index des gerade eingestellten Messbereichs
		/// </summary>
		public int RangeIndex
		{
			// rangeIndexes holds a fractional, unwrapped wheel position. Floor and modulo give the
			// lower range, so -0.3 on 4 ranges gives index 3.
			get { return Utilities.Modulo((int)Math.Floor(rangeIndexes[Mode]), Ranges[Mode].Length); }
			set { TurnToRange(Utilities.Modulo(value, Ranges[Mode].Length)); }
		}

		/// <summary>
		/// Offset des gerade eingestellten Messbereichs vom jeweils tiefern Messbereich
		/// Dieser Wert wird immer im Bereich zwischen [0,1) erwartet
		/// </summary>
		public float RangeOffset
		{
			// The fraction of the way toward the next range. Zero means the scale is at rest.
			get { return (float)Utilities.Modulo((double)(rangeIndexes[Mode] - RangeIndex), Ranges[Mode].Length); }
			set { TurnToRange((float)Utilities.Modulo((double)(RangeIndex + value), Ranges[Mode].Length)); }
		}

		/// <summary>
		/// gerundeter Index des gerade eingestellten Messbereichs
		/// </summary>
		public int RoundedRangeIndex
		{
			// Rounding picks the range closest to the wheel position. This is the one the needle
			// scales against, and it may differ from RangeIndex mid-swipe.
			get { return Utilities.Modulo((int)Math.Round(rangeIndexes[Mode]), Ranges[Mode].Length); }
			set
			{
				RangeIndex = value;
				gestureListener.Reset();
			}
		}


		/// <summary>
		/// Der aktuelle Messbereich des Zeigerinstruments
		/// </summary>
		public CASSYRangeUI CurrentRange
		{
			get { return Ranges[Mode][RoundedRangeIndex]; }
		}

		private Measurement measurement = Measurement.Mean;
		/// <summary>
		/// Aktuelle Messungsauswahl
		/// </summary>
		public Measurement Measurement
		{
			get { return measurement; }
			set
			{
				measurement = value;
				SetMode(Mode);
			}
		}

		private Origin origin = Origin.Center;
		/// <summary>
		/// Aktuelle Ursprungsauswahl
		/// </summary>
		public Origin Origin
		{
			get { return origin; }
			set
			{
				origin = value;
				SetMode(Mode);
			}
		}

		/// <summary>
		/// Der Messbereich des Instruments wurde verlassen
		/// </summary>
		public bool OverRange
		{
			get { return overRange; }
			set
			{
				overRange = value;
				renderThread.Resume();
			}
		}


		/// <summary>
		/// Erstellt einen neuen analogen Zeiger.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="angle">Zeigerausschlag links/rechts des Zeigers in Grad</param>
		public AnalogMeterView(Context context, CASSYRangeUI[][] ranges, float angle = 72)
			: base(context)
		{
			this.angle = angle;
			this.ranges = ranges;
			rangeIndexes = new float[ranges.Length];
			// Bitmaps are sized for mode 0 here. UpdateBitmaps resizes the array when the mode's
			// range count changes.
			rangeBitmaps = new Bitmap[ranges[Mode].Length];

			pBackground = new Paint();
			pText = new Paint();
			pThinLine = new Paint();
			pThickLine = new Paint();
			pDivider = new Paint();
			pNeedle = new Paint();
			pLedOff = new Paint();
			pLedOn = new Paint();
			needle = new Path();
			sourceBounds = new Rect();
			targetBounds = new Rect();

			needleAnimator = new NeedleAnimator(1000.0 / 10.0, 35.0, 5.0, 0.1);
			rangeAnimator = new RangeAnimator(1000.0 / 50.0, 15.0, ranges[Mode].Length);

			renderThread = new RenderThread(this);
			gestureListener = new OnGestureListener(this);
			gestureDetector = new GestureDetector(gestureListener);

			// The render thread starts immediately. Suspend must be called when the view is no
			// longer shown, or the thread keeps running.
			Resume();
		}

		/// <summary>
		/// muss aufgerufen werden, wenn Anzeige nicht mehr bentuzt wird
		/// </summary>
		public void Suspend()
		{
			renderThread.Stop();
		}

		/// <summary>
		/// muss aufgerufen werden, wenn Anzeige wieder benutzt wird
		/// </summary>
		public void Resume()
		{
			renderThread.Start();
		}

		private void UpdateEverything()
		{
			StopBitmapRenderer();
			UpdateVIP();
			UpdatePaints();
			UpdateRadius();
			UpdateScreenSize();
			UpdateBitmaps();
			UpdateNeedle();
		}

		private void UpdateVIP()
		{
			// vip is the scale unit. The layout is designed for a width of 400, so at 800 px every
			// size doubles.
			vip = Width / 400F;
		}

		private void UpdatePaints()
		{
			pBackground.Color = Color.Black;
			pBackground.StrokeWidth = 0f;

			pText.AntiAlias = true;
			pText.Color = Color.Black;
			pText.FakeBoldText = true;
			pText.TextSize = (16f * vip - 1.4075f) / 0.75f;

			pThinLine.AntiAlias = true;
			pThinLine.Color = Color.Black;
			pThinLine.StrokeWidth = 2f * vip;

			pThickLine.AntiAlias = true;
			pThickLine.Color = Color.Black;
			pThickLine.StrokeWidth = 4f * vip;

			pDivider.AntiAlias = true;
			pDivider.Color = Color.Gray;
			pDivider.StrokeWidth = 2f * vip;

			pNeedle.AntiAlias = true;
			pNeedle.Color = new Color(228, 0, 58);			// WELVAVEX Rot
			pNeedle.StrokeWidth = 0f;
			pNeedle.SetStyle(Paint.Style.Fill);
			pNeedle.SetShadowLayer(1f * vip, vip / 2, vip / 2, Color.Black);

			pLedOff.AntiAlias = true;
			pLedOff.Color = Color.Gray;
			pLedOff.StrokeWidth = 0f;
			pLedOff.SetStyle(Paint.Style.Fill);

			pLedOn.AntiAlias = true;
			pLedOn.Color = new Color(228, 0, 58);			// WELVAVEX Rot
			pLedOn.StrokeWidth = 0f;
			pLedOn.SetStyle(Paint.Style.Fill);
			pLedOn.SetShadowLayer(3f * vip, 0f, 0f, Color.Red);
		}

		private void UpdateRadius()
		{
			// ermittelt breitester String
			float maxStringSize = 0;
			float maximumSize = Width - PaddingLeft - PaddingRight;
			Rect stringBounds = new Rect();
			for (int i = 0; i < Ranges[Mode].Length; i++)
			{
				string text = (-Ranges[Mode][i].Maximum).ToString(Ranges[Mode][i].StringFormat);
				pText.GetTextBounds(text, 0, text.Length, stringBounds);

				float stringSize = (float)Math.Sqrt(stringBounds.Width()*stringBounds.Width() + stringBounds.Height()*stringBounds.Height());
				if (stringSize > maxStringSize)
					maxStringSize = stringSize;
			}

			// The radius is chosen so the widest label, taken as the diagonal of its bounds, still
			// fits beside the arc ends within the padded width. The term 0.1875 × width leaves
			// room for the label ring outside the arc.
			radius = 0.5f*(maximumSize - maxStringSize)/(float)Math.Sin(Math.PI*angle/360.0) - 0.1875f*maximumSize;
		}

		private void UpdateScreenSize()
		{
			screenWidth = Width - PaddingLeft - PaddingRight;
			// The height covers the arc sagitta plus a quarter of the width for labels and the
			// unit, with 8 vip of margin.
			screenHeight = (int)((1-(float)Math.Cos(Math.PI*angle/360.0))*radius + 0.25*screenWidth + 8*vip);
		}

		private void UpdateBitmaps()
		{
			// Before the first layout, Width is 0 and no bitmaps can be created, so this waits for
			// OnSizeChanged.
			if (screenWidth <= 0 || screenHeight <= 0)
				return;

			// The background renderer is joined before the bitmap array is swapped, so it never
			// draws into recycled bitmaps.
			StopBitmapRenderer();
			Bitmap[] newBitmaps = new Bitmap[Ranges[Mode].Length];
			for (int i = 0; i < newBitmaps.Length; i++)
			{
				// Bitmaps that still match the screen size are reused, and only mismatched ones
				// are recycled and recreated.
				if (i < rangeBitmaps.Length && rangeBitmaps[i] != null &&
					rangeBitmaps[i].Width == screenWidth && rangeBitmaps[i].Height == screenHeight)
					newBitmaps[i] = rangeBitmaps[i];
				else
				{
					if (i < rangeBitmaps.Length && rangeBitmaps[i] != null)
					{
						rangeBitmaps[i].Recycle();
						rangeBitmaps[i].Dispose();
					}

					newBitmaps[i] = Bitmap.CreateBitmap(screenWidth, screenHeight, Bitmap.Config.Rgb565);
				}
			}
			rangeBitmaps = newBitmaps;

			// The visible range is drawn synchronously first. The others are rendered in the
			// background, alternating outward from it (+1, -1, +2, -2, ...), so that neighbours
			// reached by a swipe are ready earliest.
			int startingIndex = RangeIndex;
			DrawRange(rangeBitmaps[startingIndex], Ranges[Mode][startingIndex]);
			renderBitmaps = true;
			// The renderer keeps the ranges and bitmaps of this mode, even if the mode changes
			// before it is stopped.
			CASSYRangeUI[] modeRanges = Ranges[Mode];
			Bitmap[] bitmaps = rangeBitmaps;
			bitmapRenderer = new Thread(() => {
				for (int i = 1; i < modeRanges.Length; i++)
				{
					if (!renderBitmaps) break;

					int currentIndex = Utilities.Modulo(startingIndex + (i % 2 == 0 ? i / 2 : -(i / 2) - 1), modeRanges.Length);
					DrawRange(bitmaps[currentIndex], modeRanges[currentIndex]);
				}
				renderBitmaps = false;
			});
			bitmapRenderer.Start();
		}

		private void UpdateNeedle()
		{
			float x = 0.5f*Width;
			float y = radius + 0.25f*screenWidth + PaddingTop;

			float NEEDLE_THICKNESS = vip*2;
			float NEEDLE_LENGTH = 0.25f*Width;

			needle.Reset();
			needle.SetLastPoint(x, y);
			needle.LineTo(x + 3*NEEDLE_THICKNESS, y);
			// The needle is wide at its base and tapers to a thin tip that reaches a quarter of
			// NEEDLE_LENGTH past the arc.
			needle.LineTo(x + 3*NEEDLE_THICKNESS, y - radius + (float)Math.Sqrt(27)*NEEDLE_THICKNESS);
			needle.LineTo(x + NEEDLE_THICKNESS / 2, y - radius + (float)Math.Sqrt(3) / 2 * NEEDLE_THICKNESS);
			needle.LineTo(x + NEEDLE_THICKNESS / 2, y - radius - NEEDLE_LENGTH / 4);
			needle.LineTo(x - NEEDLE_THICKNESS / 2, y - radius - NEEDLE_LENGTH / 4);
			needle.LineTo(x - NEEDLE_THICKNESS / 2, y - radius + (float)Math.Sqrt(3) / 2 * NEEDLE_THICKNESS);
			needle.LineTo(x - 3*NEEDLE_THICKNESS, y - radius + (float)Math.Sqrt(27)*NEEDLE_THICKNESS);
			needle.LineTo(x - 3*NEEDLE_THICKNESS, y);
			needle.Close();
		}

		private void StopBitmapRenderer()
		{
			renderBitmaps = false;
			if (bitmapRenderer != null)
				bitmapRenderer.Join();
		}

		private void TurnToRange(int index)
		{
			// The render thread takes the wheel's position from the range animator.
			rangeAnimator.Reset(index, 0);
			rangeIndexes[Mode] = index;
			// Reassigning TargetValue recomputes the needle target against the new CurrentRange,
			// so the same reading moves the needle when the scale changes.
			TargetValue = TargetValue;
			renderThread.Resume();
		}

		private void TurnToRange(float index)
		{
			rangeIndexes[Mode] = index;
			TargetValue = TargetValue;
			renderThread.Resume();
		}

		private void SetMode(int value)
		{
			bool modeChanged = mode != value;
			mode = value;
			rangeAnimator.Reset(rangeIndexes[value], 0);

			rangeAnimator.Ranges = Ranges[value].Length;

			// A new mode may use a different unit, so the old reading is dropped rather than shown
			// on the new scale.
			if (modeChanged)
				TargetValue = 0;
			TurnToRange(RangeIndex);

			UpdateBitmaps();
		}

		private void DrawRange(Bitmap target, CASSYRangeUI range)
		{
			Canvas c = new Canvas();
			Rect stringBounds = new Rect();
			c.SetBitmap(target);
			c.DrawColor(new Color(245, 245, 245));

			float targetSize = target.Width;
			float padding = 0.25f * targetSize;
			float x = 0.5f * targetSize;
			float y = radius + 0.25f * targetSize;
			// The total minor-tick count for one side of the scale. For example, Maximum 10,
			// NumberDistance 2, SmallDivs 5 and LargeDivs 2 give 50 ticks.
			int divs = (int)(range.Maximum / range.NumberDistance * range.SmallDivs * range.LargeDivs);
			// Left and Manual draw 0 through divs across the whole arc. Right draws -divs
			// through 0. Center draws both sides of a centred zero.
			for (int i = (measurement == Measurement.Manual || origin == Origin.Left) ? 0 : -divs;
				 i <= ((!(measurement == Measurement.Manual || origin == Origin.Left)) && origin == Origin.Right ? 0 : divs);
				 i++)
			{
				float angleRatio;

				if ((measurement == Measurement.Manual || origin == Origin.Left)) angleRatio = 2 * i / (float)divs - 1;
				else if (origin == Origin.Right) angleRatio = 2 * i / (float)divs + 1;
				else angleRatio = i * 1f / divs;

				// berechnet Sinus und Cosinus des Winkels
				float s = (float)Math.Sin(angleRatio * Math.PI * angle / 360);
				float co = (float)Math.Cos(angleRatio * Math.PI * angle / 360);

				// Every SmallDivs × LargeDivs ticks falls on a numbered value and gets a label and
				// a major mark.
				if (i % (range.SmallDivs * range.LargeDivs) == 0)
				{
					if (range.StringFormat != "")
					{
						// zeichnet den String
						string text = (range.NumberDistance * (i / (range.SmallDivs * range.LargeDivs))).ToString(range.StringFormat);
						pText.GetTextBounds(text, 0, text.Length, stringBounds);
						// The label is centred on a point 0.75 padding outside the arc, shifted by
						// half its size along the tangent, then rotated to the tick angle.
						float textX = x + (radius + 0.75f * padding - 0.5f * stringBounds.Height()) * s - 0.5f * stringBounds.Width() * co;
						float textY = y - (radius + 0.75f * padding - 0.5f * stringBounds.Height()) * co - 0.5f * stringBounds.Width() * s;
						c.Save();
						c.Rotate(angleRatio * angle / 2, textX, textY);
						c.DrawText(text, textX, textY, pText);
						c.Restore();
					}

					// zeichnet Hauptmarkierung
					c.DrawLine(x + (radius + 0.3f * padding) * s,
								y - (radius + 0.3f * padding) * co,
								x + (radius + 0.5f * padding) * s,
								y - (radius + 0.5f * padding) * co,
								pThickLine);
				}
				if (i % range.SmallDivs == 0)
					c.DrawLine(x + radius * s,
								y - radius * co,
								x + (radius + 0.3f * padding) * s,
								y - (radius + 0.3f * padding) * co,
								pThinLine);
				else if (i % range.LargeDivs == 0)
					c.DrawLine(x + radius * s,
								y - radius * co,
								x + (radius + 0.18f * padding) * s,
								y - (radius + 0.18f * padding) * co,
								pThinLine);
			}

			// zeichnet die Maßeinheit
			pText.GetTextBounds(range.Unit, 0, range.Unit.Length, stringBounds);
			// The unit is centred horizontally, midway between the padding and the bitmap bottom.
			c.DrawText(range.Unit, 0.5f * (targetSize - stringBounds.Width()), 0.5f * (padding + target.Height + stringBounds.Height()), pText);
		}

		protected override void OnSizeChanged(int width, int height, int owidth, int oheight)
		{
			base.OnSizeChanged(width, height, owidth, oheight);
			UpdateEverything();
		}

		protected override void OnDraw(Canvas canvas)
		{
			canvas.DrawColor(new Color(240, 240, 240));

			// zeichnet den Hintergrund, falls ein Bereichswechsel im Gange ist
			if (RangeOffset > 0)
			{
				// eine nächsthöhere Messbereichsskala kommt von unten ins Bild
				sourceBounds.Set(0, (int)(screenHeight * (1 - RangeOffset)), screenWidth, screenHeight);
				targetBounds.Set(PaddingLeft, PaddingTop, PaddingLeft + screenWidth, PaddingTop + (int)(RangeOffset * screenHeight));
				canvas.DrawBitmap(rangeBitmaps[Utilities.Modulo(RangeIndex + 1, rangeBitmaps.Length)], sourceBounds, targetBounds, pBackground);

				sourceBounds.Set(0, 0, screenWidth, (int)((1 - RangeOffset) * screenHeight));
				targetBounds.Set(PaddingLeft, PaddingTop + (int)(screenHeight * RangeOffset), PaddingLeft + screenWidth, PaddingTop + screenHeight);
				canvas.DrawBitmap(rangeBitmaps[RangeIndex], sourceBounds, targetBounds, pBackground);
				canvas.DrawLine(PaddingLeft, PaddingTop + screenHeight * RangeOffset, PaddingLeft + screenWidth, PaddingTop + screenHeight * RangeOffset, pDivider);
			}
			else if (RangeOffset < 0)
			{
				// eine nächstniedrigere Messbereichsskala kommt von oben ins Bild
				sourceBounds.Set(0, 0, screenWidth, -(int)(RangeOffset * screenHeight));
				targetBounds.Set(PaddingLeft, PaddingTop + (int)(screenHeight * (1 + RangeOffset)), PaddingLeft + screenWidth, PaddingTop + screenHeight);
				canvas.DrawBitmap(rangeBitmaps[Utilities.Modulo(RangeIndex - 1, rangeBitmaps.Length)], sourceBounds, targetBounds, pBackground);

				sourceBounds.Set(0, -(int)(screenHeight * RangeOffset), screenWidth, screenHeight);
				targetBounds.Set(PaddingLeft, PaddingTop, PaddingLeft + screenWidth, PaddingTop + (int)((1 + RangeOffset) * screenHeight));
				canvas.DrawBitmap(rangeBitmaps[RangeIndex], sourceBounds, targetBounds, pBackground);
				canvas.DrawLine(PaddingLeft, PaddingTop + screenHeight * (1 + RangeOffset), PaddingLeft + screenWidth, PaddingTop + screenHeight * (1 + RangeOffset), pDivider);
			}
			else
				canvas.DrawBitmap(rangeBitmaps[RangeIndex], PaddingLeft, PaddingTop, pBackground);


			// zeichnet die LEDs
			float ledDistance = 0.5f * radius * (float)Math.Sin(Math.PI * angle / 360) + 0.25f * screenWidth;
			// The left LED lights on error, on over-range with a negative value, or when the
			// animated needle overshoots 2.5% past the left end. The right LED does the same for
			// the positive side.
			if (isError || (overRange && TargetValue < 0) || needleDeflection <= -1.025)
				canvas.DrawCircle(0.5f * Width - ledDistance, PaddingTop + screenHeight + 16 * vip, 8 * vip, pLedOn);
			else
				canvas.DrawCircle(0.5f * Width - ledDistance, PaddingTop + screenHeight + 16 * vip, 8 * vip, pLedOff);
			if (isError || (overRange && TargetValue > 0) || needleDeflection >= 1.025)
				canvas.DrawCircle(0.5f * Width + ledDistance, PaddingTop + screenHeight + 16 * vip, 8 * vip, pLedOn);
			else
				canvas.DrawCircle(0.5f * Width + ledDistance, PaddingTop + screenHeight + 16 * vip, 8 * vip, pLedOff);

			// In error mode the needle is hidden and only both LEDs show.
			if (!isError)
			{
				// zeichnet den Zeiger
				canvas.Save();
				// The needle path points straight up, and rotating by deflection × angle/2 places
				// it. A deflection of ±1 reaches the arc ends at ±angle/2 degrees.
				canvas.Rotate(needleDeflection * angle / 2, 0.5f * Width, radius + 0.25f * screenWidth + PaddingTop);
				canvas.DrawPath(needle, pNeedle);
				canvas.Restore();
			}
		}

		public override bool OnTouchEvent(MotionEvent touchEvent)
		{
			if (gestureDetector.OnTouchEvent(touchEvent))
				return true;
			else if (touchEvent.Action == MotionEventActions.Up)
			{
				gestureListener.Reset();
				return true;
			}

			return false;
		}

		private class OnGestureListener : GestureDetector.SimpleOnGestureListener
		{
			// legt die Mindestentfernung des bewegten Fingers vom Startpunkt fest, erst dann wird das Scrolling aktiviert
			private const float MINIMUM_DISTANCE = 16f;
			// legt die Mindestgeschwindigkeit der Fingerbewegung fest, erst dann wird das Flingen aktiviert
			private const float MINIMUM_VELOCITY = 100f;

			private AnalogMeterView master;
			/// <summary>
			/// Legt fest, ob die Berührungsinteraktion stattfindet
			/// </summary>
			public bool IsActive { get; private set; }
			public bool IsScrolling { get; private set; }
			private float initialY;

			public OnGestureListener(AnalogMeterView master)
			{
				this.master = master;
			}

			public void Reset()
			{
				IsActive = false;
				IsScrolling = false;
				// On release, the animator restarts from the current position at rest and lets it
				// snap to a whole range.
				master.rangeAnimator.Reset(master.RangeIndex + master.RangeOffset, 0);
				master.renderThread.Resume();
			}

			public override bool OnDown(MotionEvent e)
			{
				initialY = e.GetY();
				IsActive = true;
				return true;
			}

			public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
			{
				// Scrolling starts only after 16 px of vertical travel, with vertical motion more
				// than twice the horizontal, so a horizontal fling is not taken as a range change.
				if (!IsScrolling && Math.Abs(e2.GetY() - initialY) > MINIMUM_DISTANCE && Math.Abs(distanceY) > 2 * Math.Abs(distanceX))
					IsScrolling = true;

				if (IsScrolling)
				{
					// Dragging by one screen height moves exactly one range.
					master.RangeOffset -= distanceY / master.screenHeight;
					master.renderThread.Resume();
					return true;
				}
				else
					return false;
			}

			public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
			{
				// A horizontal fling steps the origin Left ↔ Center ↔ Right. It goes no
				// further at either end.
				if (Math.Abs(velocityX) > 2 * Math.Abs(velocityY))
				{
					if (IsScrolling)
						return false;

					if (velocityX < -MINIMUM_VELOCITY)
					{
						switch (master.Origin)
						{
							case Origin.Left: return false;
							case Origin.Center: master.Origin = Origin.Left; break;
							case Origin.Right: master.Origin = Origin.Center; break;
						}
					}
					else if (velocityX > MINIMUM_VELOCITY)
					{
						switch (master.Origin)
						{
							case Origin.Left: master.Origin = Origin.Center; break;
							case Origin.Center: master.Origin = Origin.Right; break;
							case Origin.Right: return false;
						}
					}
					else
						return false;
				}
				else if (Math.Abs(velocityY) > 2 * Math.Abs(velocityX) && Math.Abs(velocityY) > MINIMUM_VELOCITY)
				{
					IsScrolling = false;
					IsActive = false;
					// A vertical fling hands the current fractional position and the speed, in
					// ranges per second, to the range animator, which then carries the wheel and
					// settles it.
					master.rangeAnimator.Reset(master.rangeIndexes[master.Mode], velocityY / master.screenHeight);
					master.renderThread.Resume();
				}
				else
					return false;

				return true;
			}
		}

		private class RenderThread
		{
			/// <summary>
			/// Aktuatalisierungs-FPS des Thread
			/// </summary>
			public const int FPS = 60;

			private AnalogMeterView master;
			private ManualResetEventSlim running;
			private bool stopping;
			private Thread thread;

			public RenderThread(AnalogMeterView master)
			{
				this.master = master;
				running = new ManualResetEventSlim(false);
				thread = new Thread(Run);
			}

			/// <summary>
			/// Startet den Thread neu, sofern er gestoppt wurde
			/// </summary>
			public void Start()
			{
				// A Thread object cannot be restarted, so a stopped one is replaced. A thread that
				// is already running is left alone, which makes repeated Start calls harmless.
				if (thread.ThreadState == System.Threading.ThreadState.Stopped)
					thread = new Thread(Run);

				if (thread.ThreadState == System.Threading.ThreadState.Unstarted)
				{
					stopping = false;
					thread.IsBackground = true;
					thread.Start();
				}
			}

			/// <summary>
			/// Hält den Thread an.
			/// </summary>
			public void Suspend()
			{
				running.Reset();
			}

			/// <summary>
			/// Lässt den Thread weiterlaufen, sofern er durch Suspend() angehalten wurde.
			/// </summary>
			public void Resume()
			{
				running.Set();
			}

			/// <summary>
			/// Stopp den Thread ganz.
			/// </summary>
			public void Stop()
			{
				stopping = true;
				Resume();
				thread.Join();
			}

			private void Run()
			{
				long lastTime = 0;
				while (true)
				{
					// Stop sets stopping before Resume, so a thread blocked here wakes and then
					// exits at the next check.
					running.Wait();
					if (stopping) return;

					long currentTime = Java.Lang.JavaSystem.NanoTime();

					// Frames are capped at FPS: the loop only recomputes once more than 1000/60 ms
					// (about 16.7 ms, compared in nanoseconds) have passed since the last frame,
					// and otherwise yields.
					if (currentTime - lastTime > 1000.0 / FPS * 1000 * 1000)
					{
						// wird der Thread nicht angehalten, sollte der neue Wert für die Zeigerposition neuberechnet werden
						// der verwendete Wert für die vergangene Zeit darf jedoch nicht zu hoch sein, falls das Gerät angehalten und bewegt wurde
						long time = currentTime - lastTime <= 25.0 * 1000 * 1000 ? currentTime - lastTime : (long)(1000.0 / FPS * 1000 * 1000);
						master.needleDeflection = (float)master.needleAnimator.CalculateDeflection(time);

						// While a finger is on the scale, the gesture code owns
						// rangeIndexes[Mode], and the range animator must not overwrite it.
						if (!master.gestureListener.IsActive)
							master.rangeIndexes[master.Mode] = (float)master.rangeAnimator.CalculateRange(time);

						master.PostInvalidate();

						lastTime = currentTime;

						// Once both animators are settled, the loop blocks in running.Wait() until
						// a property setter calls Resume again, so an idle gauge uses no CPU.
						if (master.rangeAnimator.IsSettled && master.needleAnimator.IsSettled)
						{
							Suspend();
							// A value set just before the suspend resumes it again.
							if (!master.rangeAnimator.IsSettled || !master.needleAnimator.IsSettled)
								Resume();
						}
					}
					else
						Thread.Yield();
				}
			}
		}
	}
}
