// Stand-in for the Solribex.Maquina domain messages: implement controllers and their sections,
// and the vehicle alarm identities.
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores
{
    /// <summary>A class, not a record: sections are told apart by reference, not by status.</summary>
    public sealed class ControladorSecao(bool status)
    {
        public bool Status { get; } = status;
    }

    /// <summary>A section's status change arrives as a Replace of that section in the collection given here.</summary>
    public sealed class Controlador(IdentidadeDispositivoControlando identidade, ObservableCollection<ControladorSecao> secoes)
    {
        public IdentidadeDispositivoControlando Identidade { get; } = identidade;

        public ReadOnlyObservableCollection<ControladorSecao> Secoes { get; } = new(secoes);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes
{
    public sealed record IdentidadeAlarme(string Nome);

    public static class FabricaIdentidadeAlarmeVeiculo
    {
        public static IdentidadeAlarme Bandeira { get; } = new("Bandeira");
    }
}
