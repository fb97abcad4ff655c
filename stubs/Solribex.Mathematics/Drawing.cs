// Stand-in for the Solribex.Mathematics library (Model.Drawing): colours, paints and legends that
// give a paint to a value.
namespace Solribex.Mathematics.Model.Drawing;

public readonly record struct Color(byte Red, byte Green, byte Blue, byte Alpha)
{
    public Color(int red, int green, int blue, int alpha)
        : this((byte)red, (byte)green, (byte)blue, (byte)alpha)
    {
    }
}

/// <summary>A colour with a size: a line's thickness or a dot's diameter.</summary>
public sealed record Paint(float Size, Color Color);

/// <summary>A range of values, from Minimum (included) to Maximum (excluded), drawn with a paint.</summary>
public sealed record LegendRange(double Minimum, double Maximum, Paint Paint);

public sealed class LegendWithPaint(IReadOnlyList<LegendRange> ranges, Paint outside)
{
    /// <summary>The paint of the first range holding the value; values outside every range get the outside paint.</summary>
    public Paint GetPaint(double value) =>
        ranges.FirstOrDefault(r => value >= r.Minimum && value < r.Maximum)?.Paint ?? outside;
}
