// Stand-in for Android: bitmaps and matrices, handed on to SkiaSharp, so that real pixels are
// decoded, scaled, turned and encoded.
using SkiaSharp;

namespace Android.Graphics;

public enum Format
{
    Rgba8888 = 1
}

public enum ImageFormatType
{
    Jpeg = 256
}

public class Point
{
    public int X;

    public int Y;
}

public class Matrix
{
    internal SKMatrix Value = SKMatrix.Identity;

    public bool PostRotate(float degrees)
    {
        Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
        return true;
    }
}

public static class BitmapFactory
{
    public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
    {
        // Data that cannot be decoded gives a Bitmap around null here, whose Width then throws,
        // unlike Android, which returns null.
        return new Bitmap(SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length)));
    }
}

public class Bitmap : System.IDisposable
{
    public enum CompressFormat
    {
        Jpeg
    }

    private readonly SKBitmap pixels;

    internal Bitmap(SKBitmap pixels)
    {
        this.pixels = pixels;
    }

    public int Width => pixels.Width;

    public int Height => pixels.Height;

    public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
    {
        return new Bitmap(src.pixels.Resize(new SKImageInfo(dstWidth, dstHeight), Sampling(filter)));
    }

    public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
    {
        // As on Android, the new bitmap is as large as the bounds that the matrix maps the area to.
        SKRect bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
        SKBitmap result = new SKBitmap((int)System.Math.Round(bounds.Width), (int)System.Math.Round(bounds.Height));
        using (SKCanvas canvas = new SKCanvas(result))
        using (SKImage image = SKImage.FromBitmap(source.pixels))
        {
            canvas.Translate(-bounds.Left, -bounds.Top);
            canvas.Concat(m.Value);
            canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), Sampling(filter));
        }
        return new Bitmap(result);
    }

    private static SKSamplingOptions Sampling(bool filter)
    {
        return new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);
    }

    public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
    {
        // The format argument is ignored and JPEG is always written, whereas Android encodes in
        // the format asked for.
        return pixels.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
    }

    public void Recycle()
    {
        pixels.Dispose();
    }

    public void Dispose()
    {
        pixels.Dispose();
    }
}
