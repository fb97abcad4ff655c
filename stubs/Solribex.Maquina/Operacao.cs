// Stand-in for the Solribex.Maquina domain messages: telemetry and alarm records and the
// collections of them that the maps draw, each with its legend and the sensor that colours it.
using System.Collections.ObjectModel;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    public sealed record ApontamentoAlarme(Position2D Posicao, IReadOnlyList<LeituraSensor> Sensores);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    public sealed record IdentidadeApontamentoAlarme(IdentidadeAlarme IdentidadeAlarme);

    public sealed record ApontamentoAlarmeResumido(IdentidadeApontamentoAlarme Identidade, Position2D Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados
{
    public sealed record TelemetriaPontual(Position2D Posicao, IReadOnlyList<LeituraSensor> Sensores);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados
{
    public sealed record TelemetriaIntermitente(GeoPolyLine2D Linha, IReadOnlyList<LeituraSensor> Sensores);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados
{
    /// <summary>The area one section covered, with that section's readings.</summary>
    public sealed record TelemetriaContinuaSecao(GeoPolygon2D Geometria, IReadOnlyList<LeituraSensor> Sensores);

    public sealed record TelemetriaContinuaGeometria(GeoPolygon2D Geometria, IReadOnlyList<LeituraSensor> Sensores, IReadOnlyList<TelemetriaContinuaSecao> Secoes);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados
{
    public sealed record TelemetriaPontualResumida(Position2D Posicao, IReadOnlyList<LeituraSensor> Sensores);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados
{
    public sealed record TelemetriaIntermitenteResumida(GeoPolyLine2D Linha, IReadOnlyList<LeituraSensor> Sensores);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados
{
    public sealed record TelemetriaContinuaResumidaGeometria(GeoPolygon2D Geometria, IReadOnlyList<LeituraSensor> MediaSensoresSecao);
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens
{
    /// <summary>A set of records drawn as one layer: its identity, legend and visibility.</summary>
    public abstract class Colecao(LegendWithPaint legenda) : Notificavel
    {
        private LegendWithPaint legenda = legenda;
        private bool visivel = true;

        public Guid Identidade { get; init; } = Guid.NewGuid();
        public LegendWithPaint Legenda { get => legenda; set => Set(ref legenda, value); }
        public bool Visivel { get => visivel; set => Set(ref visivel, value); }
    }

    /// <summary>A collection whose records are coloured by the reading of one sensor.</summary>
    public abstract class ColecaoSensor(LegendWithPaint legenda, IdentidadeSensor identidadeSensor) : Colecao(legenda)
    {
        private IdentidadeSensor identidadeSensor = identidadeSensor;

        public IdentidadeSensor IdentidadeSensor { get => identidadeSensor; set => Set(ref identidadeSensor, value); }
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme
{
    public sealed class ColecaoApontamentoAlarme(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        public ObservableCollection<ApontamentoAlarme> Alarmes { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido
{
    public sealed class ColecaoApontamentoAlarmeResumido(LegendWithPaint legenda) : Colecao(legenda)
    {
        public ObservableCollection<ApontamentoAlarmeResumido> Alarmes { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual
{
    public sealed class ColecaoTelemetriaPontual(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        public ObservableCollection<TelemetriaPontual> Telemetrias { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente
{
    public sealed class ColecaoTelemetriaIntermitente(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        public ObservableCollection<TelemetriaIntermitente> Telemetrias { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua
{
    public sealed class ColecaoTelemetriaContinua(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        private bool legendaSecao;

        /// <summary>True when the records are drawn per section.</summary>
        public bool LegendaSecao { get => legendaSecao; set => Set(ref legendaSecao, value); }
        public ObservableCollection<TelemetriaContinuaGeometria> Telemetrias { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida
{
    public sealed class ColecaoTelemetriaPontualResumida(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        public ObservableCollection<TelemetriaPontualResumida> Telemetrias { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida
{
    public sealed class ColecaoTelemetriaIntermitenteResumida(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        public ObservableCollection<TelemetriaIntermitenteResumida> Telemetrias { get; } = new();
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida
{
    public sealed class ColecaoTelemetriaContinuaResumida(LegendWithPaint legenda, IdentidadeSensor sensor) : ColecaoSensor(legenda, sensor)
    {
        public ObservableCollection<TelemetriaContinuaResumidaGeometria> Telemetrias { get; } = new();
    }
}
