// Stand-in for Xamarin's Android.Graphics: no pixels. Paints, paths and bitmaps keep their values;
// a canvas draws nothing.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Gray { get { return new Color(136, 136, 136); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }
        public bool FakeBoldText { get; set; }
        public float TextSize { get; set; }

        public void SetStyle(Style style) { }
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { }

        /// <summary>A box of 0.6 text size per character by one text size.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Set(0, -(int)TextSize, (int)(0.6f * TextSize * (end - start)), 0);
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
        }
    }

    public class Path : Java.Lang.Object
    {
        public void Reset() { }
        public void SetLastPoint(float dx, float dy) { }
        public void LineTo(float x, float y) { }
        public void Close() { }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public int Width() { return Right - Left; }
        public int Height() { return Bottom - Top; }
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) { return new Bitmap { Width = width, Height = height }; }

        public void Recycle() { }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Rgb565 = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public void SetBitmap(Bitmap bitmap) { }
        public void DrawColor(Color color) { }
        public int Save() { return 1; }
        public void Restore() { }
        public void Rotate(float degrees, float px, float py) { }
        public void DrawText(string text, float x, float y, Paint paint) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
        public void DrawPath(Path path, Paint paint) { }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }
}
