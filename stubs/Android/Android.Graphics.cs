// Stand-in for the Android platform: Android.Graphics and Android.Graphics.Drawables (bitmaps, canvas, colours,
// typefaces, drawables). A Bitmap holds ARGB pixels; BitmapFactory reads the size of PNG and JPEG images (and the
// pixels of PNG images); Compress writes PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha << 24) | (red << 16) | (green << 8) | blue);

        public static Color Black => Argb(255, 0, 0, 0);
        public static Color White => Argb(255, 255, 255, 255);
        public static Color Red => Argb(255, 255, 0, 0);
        public static Color Transparent => Argb(0, 0, 0, 0);

        public override string ToString() => "#" + ToArgb().ToString("X8");
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4,
        UnderlineText = 8,
        StrikeThruText = 16,
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Clear,
            Src,
            SrcOver,
            SrcIn,
            SrcAtop,
            Multiply,
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(string family) { Family = family; }

        public string Family { get; }

        public static Typeface Default { get; } = new Typeface("sans-serif");
    }

    /// <summary>An image in memory: width, height and ARGB pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        int[] _pixels;

        Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            _pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        public bool IsRecycled => _pixels == null;

        public sealed class Config : Java.Lang.Object
        {
            Config() { }

            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat() { }

            public static readonly CompressFormat Png = new CompressFormat();
            public static readonly CompressFormat Jpeg = new CompressFormat();
        }

        /// <summary>A transparent bitmap; width and height must be above zero.</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(width, height, new int[width * height]);
        }

        internal static Bitmap FromPixels(int width, int height, int[] pixels) => new Bitmap(width, height, pixels);

        internal int[] Pixels
        {
            get
            {
                if (_pixels == null)
                    throw new Java.Lang.IllegalStateException("Can't call on a recycled bitmap");
                return _pixels;
            }
        }

        /// <summary>
        /// Coordinates are not checked here: an x past the width reads a pixel of the next row, and
        /// only an index outside the array throws, while Android throws IllegalArgumentException
        /// for any x or y outside the bitmap.
        /// </summary>
        public int GetPixel(int x, int y) => Pixels[y * Width + x];

        /// <summary>
        /// Every bitmap accepts writes here, including decoded ones; on Android a bitmap from
        /// BitmapFactory is immutable by default and SetPixel throws IllegalStateException.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { Pixels[y * Width + x] = color.ToArgb(); }

        /// <summary>Writes the bitmap to the stream; PNG is written whole (lossless, quality ignored), JPEG is not supported here.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format != CompressFormat.Png)
                return false;
            PngCodec.Write(Width, Height, Pixels, stream);
            return true;
        }

        public void Recycle()
        {
            _pixels = null;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads a PNG (size and pixels) or JPEG (size; its pixels are not decoded here); null when the stream holds neither.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var data = memory.ToArray();
            if (PngCodec.IsPng(data))
                return PngCodec.Read(data);
            int width, height;
            if (TryReadJpegSize(data, out width, out height))
                return Bitmap.FromPixels(width, height, new int[width * height]);
            // Formats that Android also decodes, such as GIF, WebP and BMP, give null here.
            return null;
        }

        static bool TryReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                return false;
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                    return false;
                byte marker = data[i + 1];
                if (marker == 0xFF) { i++; continue; }
                int length = (data[i + 2] << 8) | data[i + 3];
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    /// <summary>Draws into a bitmap.</summary>
    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Any bitmap is accepted here, whereas Android throws IllegalStateException for an
        /// immutable bitmap, as decoded ones are by default.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public int Width => Bitmap.Width;

        public int Height => Bitmap.Height;

        int _dx;
        int _dy;
        readonly System.Collections.Generic.Stack<int[]> _saved = new System.Collections.Generic.Stack<int[]>();

        public int Save()
        {
            _saved.Push(new[] { _dx, _dy });
            return _saved.Count;
        }

        public void Restore()
        {
            // Calling Restore more times than Save throws InvalidOperationException from the stack
            // here; Android throws IllegalStateException.
            var state = _saved.Pop();
            _dx = state[0];
            _dy = state[1];
        }

        /// <summary>
        /// Only a whole-pixel offset is kept, with fractions truncated, and Save and Restore cover
        /// just this offset; Android keeps a full float matrix and a clip.
        /// </summary>
        public void Translate(float dx, float dy)
        {
            _dx += (int)dx;
            _dy += (int)dy;
        }

        public void DrawColor(Color color)
        {
            // Pixels are overwritten with the colour as it is, alpha included, whereas Android's
            // DrawColor blends with SrcOver, so a translucent colour lets what lies below show
            // through.
            FillRect(-_dx, -_dy, Width - _dx, Height - _dy, color);
        }

        internal void FillRect(int left, int top, int right, int bottom, Color color)
        {
            left += _dx;
            right += _dx;
            top += _dy;
            bottom += _dy;
            var pixels = Bitmap.Pixels;
            int argb = color.ToArgb();
            for (int y = Math.Max(0, top); y < Math.Min(Height, bottom); y++)
                for (int x = Math.Max(0, left); x < Math.Min(Width, right); x++)
                    pixels[y * Width + x] = argb;
        }

        /// <summary>Copies the bitmap's src (all of it when null) scaled into dst, pixel by nearest pixel.</summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            src = src ?? new Rect(0, 0, bitmap.Width, bitmap.Height);
            var target = Bitmap.Pixels;
            var source = bitmap.Pixels;
            for (int y = Math.Max(dst.Top, -_dy); y < Math.Min(dst.Bottom, Height - _dy); y++)
            {
                int sy = src.Top + (y - dst.Top) * src.Height() / dst.Height();
                for (int x = Math.Max(dst.Left, -_dx); x < Math.Min(dst.Right, Width - _dx); x++)
                {
                    int argb = source[sy * bitmap.Width + src.Left + (x - dst.Left) * src.Width() / dst.Width()];
                    // Fully transparent source pixels are skipped and all others are copied as
                    // they are, with no partial blending or filtering, and the paint is ignored;
                    // Android composites them with SrcOver.
                    if ((argb >> 24) != 0)
                        target[(y + _dy) * Width + x + _dx] = argb;
                }
            }
        }

        /// <summary>A line of the paint's width and colour: a square of that width at each step from start to stop.</summary>
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            int half = (int)Math.Max(0, paint.StrokeWidth / 2);
            int steps = (int)Math.Max(1, Math.Ceiling(Math.Max(Math.Abs(stopX - startX), Math.Abs(stopY - startY))));
            for (int i = 0; i <= steps; i++)
            {
                int x = (int)Math.Round(startX + (stopX - startX) * i / steps);
                int y = (int)Math.Round(startY + (stopY - startY) * i / steps);
                FillRect(x - half, y - half, x + half + 1, y + half + 1, paint.Color);
            }
        }

        /// <summary>Copies a bitmap with its top-left corner at (left, top).</summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            DrawBitmap(bitmap, null, new Rect((int)left, (int)top, (int)left + bitmap.Width, (int)top + bitmap.Height), paint);
        }
    }

    /// <summary>A rectangle in pixels: left and top inside, right and bottom outside.</summary>
    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;

        /// <summary>
        /// Android's Paint starts with a stroke width of 0 (a hairline), not 1; DrawLine here draws
        /// one-pixel squares for both.
        /// </summary>
        public float StrokeWidth { get; set; } = 1;
    }

    /// <summary>PNG reading (8-bit, not interlaced) and writing (8-bit RGBA).</summary>
    static class PngCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool IsPng(byte[] data)
        {
            if (data.Length < 24)
                return false;
            for (int i = 0; i < 8; i++)
                if (data[i] != Signature[i])
                    return false;
            return true;
        }

        static int BigEndian(byte[] data, int offset) => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];

        public static Bitmap Read(byte[] data)
        {
            int width = BigEndian(data, 16), height = BigEndian(data, 20);
            int bitDepth = data[24], colorType = data[25], interlace = data[28];
            var pixels = new int[width * height];
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : 4;
            // PNGs of other bit depths, or with interlacing, come back at the right size but fully
            // transparent, whereas Android decodes their pixels.
            if (bitDepth != 8 || interlace != 0)
                return Bitmap.FromPixels(width, height, pixels);

            var idat = new MemoryStream();
            int[] palette = null;
            byte[] alphas = null;
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = BigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IDAT")
                    idat.Write(data, pos + 8, length);
                else if (type == "PLTE")
                {
                    palette = new int[length / 3];
                    for (int i = 0; i < palette.Length; i++)
                        palette[i] = (data[pos + 8 + i * 3] << 16) | (data[pos + 9 + i * 3] << 8) | data[pos + 10 + i * 3];
                }
                else if (type == "tRNS")
                {
                    alphas = new byte[length];
                    Array.Copy(data, pos + 8, alphas, 0, length);
                }
                else if (type == "IEND")
                    break;
                pos += 12 + length;
            }

            idat.Position = 2; // zlib header
            var raw = new MemoryStream();
            using (var inflate = new DeflateStream(idat, CompressionMode.Decompress))
                inflate.CopyTo(raw);
            var bytes = raw.ToArray();

            int stride = width * channels;
            var previous = new byte[stride];
            var line = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * (stride + 1);
                if (rowStart + stride >= bytes.Length + 1)
                    break;
                int filter = bytes[rowStart];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? line[x - channels] : 0;
                    int b = previous[x];
                    int c = x >= channels ? previous[x - channels] : 0;
                    int value = bytes[rowStart + 1 + x];
                    switch (filter)
                    {
                        case 1: value += a; break;
                        case 2: value += b; break;
                        case 3: value += (a + b) / 2; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            value += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                    }
                    line[x] = (byte)value;
                }
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels, argb;
                    switch (colorType)
                    {
                        case 0: argb = (255 << 24) | (line[o] << 16) | (line[o] << 8) | line[o]; break;
                        case 2: argb = (255 << 24) | (line[o] << 16) | (line[o + 1] << 8) | line[o + 2]; break;
                        case 3:
                            int index = line[o];
                            int alpha = alphas != null && index < alphas.Length ? alphas[index] : 255;
                            argb = (alpha << 24) | (palette != null && index < palette.Length ? palette[index] : 0);
                            break;
                        case 4: argb = (line[o + 1] << 24) | (line[o] << 16) | (line[o] << 8) | line[o]; break;
                        default: argb = (line[o + 3] << 24) | (line[o] << 16) | (line[o + 1] << 8) | line[o + 2]; break;
                    }
                    pixels[y * width + x] = argb;
                }
                var swap = previous; previous = line; line = swap;
            }
            return Bitmap.FromPixels(width, height, pixels);
        }

        public static void Write(int width, int height, int[] pixels, Stream stream)
        {
            stream.Write(Signature, 0, 8);
            var header = new byte[13];
            PutBigEndian(header, 0, width);
            PutBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(stream, "IHDR", header);

            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    int argb = pixels[y * width + x];
                    raw.WriteByte((byte)(argb >> 16));
                    raw.WriteByte((byte)(argb >> 8));
                    raw.WriteByte((byte)argb);
                    raw.WriteByte((byte)(argb >> 24));
                }
            }
            var rawBytes = raw.ToArray();
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
                deflate.Write(rawBytes, 0, rawBytes.Length);
            var adler = Adler32(rawBytes);
            zlib.WriteByte((byte)(adler >> 24));
            zlib.WriteByte((byte)(adler >> 16));
            zlib.WriteByte((byte)(adler >> 8));
            zlib.WriteByte((byte)adler);
            WriteChunk(stream, "IDAT", zlib.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
        }

        static void PutBigEndian(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream stream, string type, byte[] body)
        {
            var length = new byte[4];
            PutBigEndian(length, 0, body.Length);
            stream.Write(length, 0, 4);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(body, 0, body.Length);
            uint crc = Crc(Crc(0xFFFFFFFF, typeBytes), body) ^ 0xFFFFFFFF;
            var crcBytes = new byte[4];
            PutBigEndian(crcBytes, 0, (int)crc);
            stream.Write(crcBytes, 0, 4);
        }

        static uint[] _crcTable;

        static uint Crc(uint crc, byte[] data)
        {
            if (_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                _crcTable = table;
            }
            foreach (var b in data)
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn on a canvas, with an optional colour filter.</summary>
    public abstract class Drawable : Java.Lang.Object
    {
        public Android.Graphics.Color? ColorFilter { get; private set; }

        public Android.Graphics.PorterDuff.Mode? ColorFilterMode { get; private set; }

        /// <summary>Where it is drawn (the view sets its own size).</summary>
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public abstract void Draw(Android.Graphics.Canvas canvas);

        /// <summary>
        /// The filter is only stored, and neither ColorDrawable nor BitmapDrawable applies it when
        /// drawing, whereas Android tints the drawn pixels with it.
        /// </summary>
        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode)
        {
            ColorFilter = color;
            ColorFilterMode = mode;
        }
    }

    /// <summary>Fills its bounds with one colour.</summary>
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color)
        {
            Color = color;
        }

        public Android.Graphics.Color Color { get; set; }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            canvas.FillRect(Left, Top, Right, Bottom, Color);
        }
    }

    /// <summary>Draws a bitmap at the top-left corner of its bounds.</summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Graphics.Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Android.Graphics.Bitmap Bitmap { get; }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            // Android's BitmapDrawable stretches the bitmap to fill its bounds by default; here it
            // is drawn at its own size.
            canvas.DrawBitmap(Bitmap, Left, Top, null);
        }
    }
}
