// Stand-in for the Solribex.Mathematics library (Model.Dimensions): plane angles and speeds.
namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle
{
    public readonly record struct Radian(double Value);

    public readonly record struct ArcDegree(double Value)
    {
        public Radian ToRadian() => new(Value * Math.PI / 180);
    }
}

namespace Solribex.Mathematics.Model.Dimensions.Speed
{
    public readonly record struct KilometrePerHour(float Value);

    public readonly record struct MetrePerSecond(float Value);

    public static class Conversion
    {
        public static MetrePerSecond ToMetrePerSecond(KilometrePerHour speed) => new(speed.Value / 3.6f);
    }
}
