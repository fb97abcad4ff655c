// Stand-in for the Solribex.Maquina domain messages: vehicles, their position sensor and the
// identities of devices and controllers.
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    public sealed record IdentidadeDispositivo(Guid Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    public sealed record IdentidadeDispositivoControlando(Guid Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados
{
    public sealed record IdentidadeSensor(string Nome);

    /// <summary>One sensor's reading (or, in summaries, its mean over a section).</summary>
    public sealed record LeituraSensor(IdentidadeSensor IdentidadeSensor, double Valor);

    /// <summary>Speed in km/h, position and heading from the GPS.</summary>
    public sealed record StatusSensorPosicao(KilometrePerHour Velocidade, Position2D Posicao, ArcDegree Heading);
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando
{
    public sealed record StatusDispositivoTrabalhando(StatusSensorPosicao StatusSensorPosicao);

    public sealed class DispositivoTrabalhando(IdentidadeDispositivo identidade) : Notificavel
    {
        private StatusDispositivoTrabalhando? status;

        public IdentidadeDispositivo Identidade { get; } = identidade;

        /// <summary>Replaced as a whole on each new reading.</summary>
        public StatusDispositivoTrabalhando? Status { get => status; set => Set(ref status, value); }
    }
}
