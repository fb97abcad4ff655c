using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class Mapa3DComponent
{
    /// <summary>The first position converted becomes the origin of every later conversion.</summary>
    void UpdateReferencePositionIfNull(Position2D position)
    {
        currentReferencePosition ??= new UtmZoneRelative(position);
    }
}
