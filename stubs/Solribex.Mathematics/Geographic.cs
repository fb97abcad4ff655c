// Stand-in for the Solribex.Mathematics library (Model.Geographic): geographic positions, lines
// and polygons on WGS84, and their conversion to metres on a UTM plane around a reference.
using Solribex.Mathematics.Model.Geometry;

namespace Solribex.Mathematics.Model.Geographic;

/// <summary>A WGS84 position in degrees.</summary>
public readonly record struct Position2D(double Latitude, double Longitude);

public readonly struct GeoPolyLine2D
{
    private readonly Position2D[] positions;

    public GeoPolyLine2D(params Position2D[] positions) => this.positions = positions;

    public int Length => positions?.Length ?? 0;

    public Position2D this[int index] => positions[index];
}

public struct GeoPolygon2D
{
    /// <summary>The outline; the last position joins back to the first.</summary>
    public GeoPolyLine2D GeoPolyLine2D;

    public GeoPolygon2D(ref GeoPolyLine2D outline) => GeoPolyLine2D = outline;

    public int Length => GeoPolyLine2D.Length;

    public Position2D this[int index] => GeoPolyLine2D[index];
}

/// <summary>UTM coordinates relative to a reference, in metres east and north.</summary>
public readonly record struct PositionUtm2D(double East, double North)
{
    public Point2D ToMetrePoint() => new(East, North);
}

/// <summary>
/// Converts positions to the UTM zone of a reference position (transverse Mercator on WGS84)
/// and gives them as metres east (X) and north (Y) of that reference.
/// </summary>
public sealed class UtmZoneRelative
{
    private const double A = 6378137.0;
    private const double F = 1 / 298.257223563;
    private const double K0 = 0.9996;
    private static readonly double E2 = F * (2 - F);
    private static readonly double Ep2 = E2 / (1 - E2);

    private readonly double centralMeridian;
    private readonly (double East, double North) origin;

    public UtmZoneRelative(Position2D reference)
    {
        int zone = (int)Math.Floor((reference.Longitude + 180) / 6) + 1;
        centralMeridian = DegreesToRadians((zone - 1) * 6 - 180 + 3);
        origin = Project(reference);
    }

    public PositionUtm2D ConvertGeoToUtm(Position2D position)
    {
        var (east, north) = Project(position);
        return new PositionUtm2D(east - origin.East, north - origin.North);
    }

    private (double East, double North) Project(Position2D position)
    {
        double phi = DegreesToRadians(position.Latitude);
        double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
        double n = A / Math.Sqrt(1 - E2 * sin * sin);
        double t = tan * tan;
        double c = Ep2 * cos * cos;
        double a = cos * (DegreesToRadians(position.Longitude) - centralMeridian);
        double m = A * ((1 - E2 / 4 - 3 * E2 * E2 / 64 - 5 * E2 * E2 * E2 / 256) * phi
            - (3 * E2 / 8 + 3 * E2 * E2 / 32 + 45 * E2 * E2 * E2 / 1024) * Math.Sin(2 * phi)
            + (15 * E2 * E2 / 256 + 45 * E2 * E2 * E2 / 1024) * Math.Sin(4 * phi)
            - 35 * E2 * E2 * E2 / 3072 * Math.Sin(6 * phi));
        double east = K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6
            + (5 - 18 * t + t * t + 72 * c - 58 * Ep2) * Math.Pow(a, 5) / 120);
        double north = K0 * (m + n * tan * (a * a / 2 + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
            + (61 - 58 * t + t * t + 600 * c - 330 * Ep2) * Math.Pow(a, 6) / 720));
        return (east, north);
    }

    private static double DegreesToRadians(double degrees) => degrees * Math.PI / 180;
}
