// Stand-in for the Solribex.Maquina domain messages: imported shape layers (points, lines,
// polygons with five value columns) and the manoeuvre hint.
using System.Collections.ObjectModel;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados
{
    public enum ColunaSelecionada
    {
        Coluna1 = 1,
        Coluna2,
        Coluna3,
        Coluna4,
        Coluna5,
    }

    public abstract class ShapeColunas
    {
        public double Coluna1 { get; init; }
        public double Coluna2 { get; init; }
        public double Coluna3 { get; init; }
        public double Coluna4 { get; init; }
        public double Coluna5 { get; init; }
    }

    public sealed class ShapePonto : ShapeColunas
    {
        public Position2D Ponto { get; init; }
    }

    public sealed class ShapeLinha : ShapeColunas
    {
        public GeoPolyLine2D Linha { get; init; }
    }

    public sealed class ShapePoligono : ShapeColunas
    {
        public GeoPolygon2D Poligono { get; init; }
    }

    public abstract class InformacaoShape(LegendWithPaint legenda) : Notificavel
    {
        private LegendWithPaint legenda = legenda;
        private ColunaSelecionada coluna = ColunaSelecionada.Coluna1;
        private bool visivel = true;

        public LegendWithPaint Legenda { get => legenda; set => Set(ref legenda, value); }
        public ColunaSelecionada Coluna { get => coluna; set => Set(ref coluna, value); }
        public bool Visivel { get => visivel; set => Set(ref visivel, value); }
    }

    public sealed class InformacaoShapePonto(LegendWithPaint legenda) : InformacaoShape(legenda)
    {
        public ObservableCollection<ShapePonto> Pontos { get; } = new();
    }

    public sealed class InformacaoShapeLinha(LegendWithPaint legenda) : InformacaoShape(legenda)
    {
        public ObservableCollection<ShapeLinha> Linhas { get; } = new();
    }

    public sealed class InformacaoShapePoligono(LegendWithPaint legenda) : InformacaoShape(legenda)
    {
        public ObservableCollection<ShapePoligono> Poligonos { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados
{
    /// <summary>A manoeuvre arrow: size in metres, paint, place, angle in degrees clockwise from north, turning right or left.</summary>
    public sealed class ManobraInfo
    {
        public float Size { get; init; }
        public Paint Paint { get; init; } = new(3, new Color(255, 255, 0, 255));
        public Position2D Position { get; init; }
        public double Angle { get; init; }
        public bool Direita { get; init; }
    }
}
