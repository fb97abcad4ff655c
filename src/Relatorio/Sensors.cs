namespace Solribex.Presentation.View.Components.Relatorio;

/// <summary>The values of one shape's columns, in column order.</summary>
public sealed class Sensors(IEnumerable<double> values)
{
    public double[] SensorsValue { get; } = values.ToArray();
}
