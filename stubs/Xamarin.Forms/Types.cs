// Stand-in for Xamarin.Forms: colours, image sources and geometry.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms colours, image sources and geometry.
    /// </summary>
    public struct Color
    {
        readonly uint argb;

        Color(uint argb) => this.argb = argb;

        public static readonly Color White = FromHex("FFFFFF");
        public static readonly Color Transparent = FromHex("00FFFFFF");

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            // Only six or eight hex digits are read as a colour; shorter forms, which
            // Xamarin.Forms expands, are parsed here as raw numbers.
            return new Color(uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber));
        }

        // A colour as XAML writes it: a name or a hex value.
        internal static Color Parse(string value) => (Color?)typeof(Color).GetField(value)?.GetValue(null) ?? FromHex(value);

        public override string ToString() => "#" + argb.ToString("X8");
    }

    public class ImageSource
    {
        public static implicit operator ImageSource(string file) => new FileImageSource { File = file };
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public bool CachingEnabled { get; set; }
        public TimeSpan CacheValidity { get; set; }

        public override string ToString() => Uri.ToString();
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Size = new Size(width, height);
        }

        public double X { get; }
        public double Y { get; }
        public Size Size { get; }
    }
}
