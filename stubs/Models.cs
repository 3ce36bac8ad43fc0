// A stand-in for the platform's script API: colours and the series an indicator writes by bar index.
using System.Collections.Generic;

namespace Tickblaze.Scripts.Api.Models
{
    public readonly record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color Yellow => new(255, 255, 255, 0);

        public static Color TealGreen => new(255, 0, 128, 128);

        public static Color Red => new(255, 255, 0, 0);

        public static Color Purple => new(255, 128, 0, 128);

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);
    }

    /// <summary>
    /// A plot line's values by bar index, drawn in its colour; a bar never written reads NaN.
    /// </summary>
    public class PlotSeries(Color color)
    {
        private readonly Dictionary<int, double> _values = [];

        public Color Color { get; } = color;

        public double this[int index]
        {
            get => _values.GetValueOrDefault(index, double.NaN);
            set => _values[index] = value;
        }
    }

    /// <summary>
    /// A colour by bar index; a bar never written reads null, which leaves the chart's own background.
    /// </summary>
    public class ColorSeries
    {
        private readonly Dictionary<int, Color?> _colors = [];

        public Color? this[int index]
        {
            get => _colors.GetValueOrDefault(index);
            set => _colors[index] = value;
        }
    }
}
