// Stand-in for the Solribex.Mathematics library (Model.Geometry): plane points in metres, in
// double and single precision.
namespace Solribex.Mathematics.Model.Geometry
{
    public readonly record struct Point2D(double X, double Y)
    {
        public SinglePrecision.Point2D ToSinglePrecision() => new((float)X, (float)Y);
    }
}

namespace Solribex.Mathematics.Model.Geometry.SinglePrecision
{
    public readonly record struct Point2D(float X, float Y);
}

namespace Solribex.Mathematics.Precisao
{
    /// <summary>Only named by an alias in the controls; nothing of it is used.</summary>
    public static class Mathematics
    {
    }
}
