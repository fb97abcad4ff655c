/*
 * Registers the Avalonia styled properties of the map control MapaShapeMaquinaUI, so that a
 * selected vehicle, alarm and telemetry collections, vehicle and controller lists, point, line and
 * polygon shape collections, a distance value and a ManobraInfo value can be set from XAML, styles
 * or bindings. Each StyledProperty is a static field owned by MapaShapeMaquinaUI and registered
 * under the nameof of its CLR accessor, so renaming an accessor also renames the registered
 * property. Every collection property starts as null, so code reading them must handle the unset
 * case. Only the distance and ManobraInfo properties have non-null defaults.
 */
using Avalonia;

using System.Collections.ObjectModel;

using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Presentation.View.Components;
using Solribex.Presentation.View.Components.Avalonia;


namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{


    /// <summary>
    /// Starts as null and stays null until a value is set or bound. The property is not constrained
    /// by the registration to be a member of the Veiculos collection, even though both use the
    /// DispositivoTrabalhando type.
    /// </summary>
    public static readonly StyledProperty<DispositivoTrabalhando?> SelectedVehicleProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, DispositivoTrabalhando?>(
            nameof(SelectedVehicle), defaultValue: null);


    /// <summary>
    /// Like every collection property in this class, this one raises a property change only when a
    /// different collection instance is assigned. Adding or removing items in the same
    /// ObservableCollection reaches listeners only through that collection's own CollectionChanged
    /// event, not through this property.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoApontamentoAlarme>?> ColecaoDeColecaoApontamentoAlarmeProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoApontamentoAlarme>?>(
            nameof(ColecaoDeColecaoApontamentoAlarme),
            defaultValue: null);

    /// <summary>
    /// The pontual, intermitente and continua telemetry collections each have a Relatorio
    /// counterpart with the same element type. The two sets are separate property values, so
    /// filling one leaves the other null or unchanged.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaPontual>?> ColecaoDeColecaoTelemetriaPontualProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaPontual>?>(
            nameof(ColecaoDeColecaoTelemetriaPontual),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaIntermitente>?> ColecaoDeColecaoTelemetriaIntermitenteProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaIntermitente>?>(
            nameof(ColecaoDeColecaoTelemetriaIntermitente),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaContinua>?> ColecaoDeColecaoTelemetriaContinuaProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaContinua>?>(
            nameof(ColecaoDeColecaoTelemetriaContinua),
            defaultValue: null);

    /// <summary>
    /// This Relatorio counterpart has the same element type as ColecaoDeColecaoTelemetriaPontual
    /// but stores its own collection reference. The two properties can point at the same instance
    /// only if a caller assigns the same instance to both.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaPontual>?> ColecaoDeColecaoTelemetriaPontualRelatorioProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaPontual>?>(
            nameof(ColecaoDeColecaoTelemetriaPontualRelatorio),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaIntermitente>?> ColecaoDeColecaoTelemetriaIntermitenteRelatorioProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaIntermitente>?>(
            nameof(ColecaoDeColecaoTelemetriaIntermitenteRelatorio),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaContinua>?> ColecaoDeColecaoTelemetriaContinuaRelatorioProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaContinua>?>(
            nameof(ColecaoDeColecaoTelemetriaContinuaRelatorio),
            defaultValue: null);

    /// <summary>
    /// Holds the summarised alarm type, ColecaoApontamentoAlarmeResumido, rather than the
    /// ColecaoApontamentoAlarme items held by ColecaoDeColecaoApontamentoAlarme.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoApontamentoAlarmeResumido>?> ColecaoDeColecaoApontamentoAlarmeResumidoProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoApontamentoAlarmeResumido>?>(
            nameof(ColecaoDeColecaoApontamentoAlarmeResumido),
            defaultValue: null);

    /// <summary>
    /// Bandeiras is registered with exactly the same element type as
    /// ColecaoDeColecaoApontamentoAlarmeResumido, yet it is an independent property. Setting either
    /// one does not affect the other.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoApontamentoAlarmeResumido>?> BandeirasProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoApontamentoAlarmeResumido>?>(
            nameof(Bandeiras),
            defaultValue: null);

    /// <summary>
    /// The Resumida telemetry properties mirror the full pontual, intermitente and continua ones,
    /// but with the summarised element types.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaPontualResumida>?> ColecaoDeColecaoTelemetriaPontualResumidaProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaPontualResumida>?>(
            nameof(ColecaoDeColecaoTelemetriaPontualResumida),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?> ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?>(
            nameof(ColecaoDeColecaoTelemetriaIntermitenteResumida),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaContinuaResumida>?> ColecaoDeColecaoTelemetriaContinuaResumidaProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaContinuaResumida>?>(
            nameof(ColecaoDeColecaoTelemetriaContinuaResumida),
            defaultValue: null);

    /// <summary>
    /// These three Relatorio properties follow the same pairing as the full telemetry ones. Each
    /// Resumida type appears twice, once here and once above, and each occurrence holds its own
    /// value.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaPontualResumida>?> ColecaoDeColecaoTelemetriaPontualResumidaRelatorioProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaPontualResumida>?>(
            nameof(ColecaoDeColecaoTelemetriaPontualResumidaRelatorio),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?> ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorioProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?>(
            nameof(ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorio),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<ColecaoTelemetriaContinuaResumida>?> ColecaoDeColecaoTelemetriaContinuaResumidaRelatorioProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<ColecaoTelemetriaContinuaResumida>?>(
            nameof(ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio),
            defaultValue: null);

    /// <summary>
    /// Holds DispositivoTrabalhando items, which is the same type as SelectedVehicle. A change here
    /// is signalled only when the collection instance is replaced, not when an item inside it
    /// changes.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<DispositivoTrabalhando>?> VeiculosProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<DispositivoTrabalhando>?>(
            nameof(Veiculos),
            defaultValue: null);

    /// <summary>
    /// Takes Controlador items, which are a different type from the DispositivoTrabalhando items
    /// held in Veiculos.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<Controlador>?> ImplementsProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<Controlador>?>(
            nameof(Implements),
            defaultValue: null);

    /// <summary>
    /// The point, line and polygon shape collections are registered as three separate properties.
    /// Each uses its own element type, so one geometry kind can be supplied without the others.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<InformacaoShapePonto>?> ColecaoDeInformacaoShapePontoProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<InformacaoShapePonto>?>(
            nameof(ColecaoDeInformacaoShapePonto),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<InformacaoShapeLinha>?> ColecaoDeInformacaoShapeLinhaProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<InformacaoShapeLinha>?>(
            nameof(ColecaoDeInformacaoShapeLinha),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<InformacaoShapePoligono>?> ColecaoDeInformacaoShapePoligonoProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<InformacaoShapePoligono>?>(
            nameof(ColecaoDeInformacaoShapePoligono),
            defaultValue: null);

    /// <summary>
    /// The Mutable variants reuse the element types of the three shape properties above but are
    /// distinct properties. Assigning a collection to ColecaoDeInformacaoShapePontoMutable, for
    /// example, leaves ColecaoDeInformacaoShapePonto untouched.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<InformacaoShapePonto>?> ColecaoDeInformacaoShapePontoMutableProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<InformacaoShapePonto>?>(
            nameof(ColecaoDeInformacaoShapePontoMutable),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<InformacaoShapeLinha>?> ColecaoDeInformacaoShapeLinhaMutableProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<InformacaoShapeLinha>?>(
            nameof(ColecaoDeInformacaoShapeLinhaMutable),
            defaultValue: null);

    public static readonly StyledProperty<ObservableCollection<InformacaoShapePoligono>?> ColecaoDeInformacaoShapePoligonoMutableProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, ObservableCollection<InformacaoShapePoligono>?>(
            nameof(ColecaoDeInformacaoShapePoligonoMutable),
            defaultValue: null);

    /// <summary>
    /// The default of 2000 applies only while no value has been set. Because the type is double?,
    /// setting it to null stores null instead of restoring 2000. Clearing the value is what brings
    /// the property back to 2000.
    /// </summary>
    public static readonly StyledProperty<double?> DistanciaMinimaKdTreeEnMetrosProperty =
        AvaloniaProperty.Register<MapaShapeMaquinaUI, double?>(
            nameof(DistanciaMinimaKdTreeEnMetros),
            defaultValue: 2000d);

    /// <summary>
    /// The default is a single ManobraInfo instance created once at registration time. Every
    /// control that has not set this property reads that same object, so changing its members
    /// through one control is visible through all of them.
    /// </summary>
    public static readonly StyledProperty<ManobraInfo> ManobraInfoProperty =
          AvaloniaProperty.Register<MapaShapeMaquinaUI, ManobraInfo>(
              nameof(ManobraInfo),
              defaultValue: new ManobraInfo());


}
