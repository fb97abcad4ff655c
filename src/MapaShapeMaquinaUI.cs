/*
 * Extends a map shape control for machine data: the instance constructor gives the base control a
 * machine map component that renders through SkiaSharp screen and image factories, and keeps a
 * typed reference to that component. The static constructor hooks one class handler per styled
 * property, so any change to a bound property is routed to a matching static method that receives
 * the control and the change arguments. The CLR properties at the end are thin wrappers over
 * GetValue and SetValue, so assigning them from code or a binding goes through the same change
 * path.
 */
using System.Collections.ObjectModel;
using Solribex.Drawing.Application;
using Solribex.Drawing.Application.Screens.SinglePrecision;
using Solribex.Drawing.Engine.SkiaSharp;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Presentation.View.Components.Maquina.MapaShape;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{
    public partial class MapaShapeMaquinaUI : MapaShapeUI
    {
        private float velocidadeMinima = 1;
        /// <summary>
        /// The component is created inline with a new SkiaSinglePrecisionScreenFactory and
        /// SkiaImageFactory, so each control instance owns its own component and factories rather
        /// than sharing them with other maps.
        /// </summary>
        public MapaShapeMaquinaUI() : base(new MapaComponentMaquina(new SkiaSinglePrecisionScreenFactory(), new SkiaImageFactory()))
        {
            // The cast relies on base.MapaComponent returning the MapaComponentMaquina passed to
            // the base constructor above; if it returned any other type, construction would throw
            // InvalidCastException.
            this.MapaComponentMaquina = (MapaComponentMaquina)base.MapaComponent;
        }

        /// <summary>
        /// Class handlers are registered once, in the static constructor, so each handler runs once
        /// per property change, for the control whose property changed.
        /// </summary>
        static MapaShapeMaquinaUI()
        {
            // Each lambda forwards the typed sender and the AvaloniaPropertyChangedEventArgs to a
            // static handler, so the handlers receive the control instance and do not need to cast
            // it themselves.
            SelectedVehicleProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => SelectedVehiclePropertyChanged(sender, e));
            ColecaoDeColecaoApontamentoAlarmeProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoApontamentoAlarmePropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaPontualProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaPontualPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaIntermitenteProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaIntermitentePropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaContinuaProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaContinuaPropertyChanged(sender, e));
            // The Relatorio properties registered from here reuse the element types of the live
            // collections above but have their own properties and handlers, so each pair of
            // collections can change independently.
            ColecaoDeColecaoTelemetriaPontualRelatorioProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaPontualRelatorioPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaIntermitenteRelatorioProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaIntermitenteRelatorioPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaContinuaRelatorioProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaContinuaRelatorioPropertyChanged(sender, e));
            ColecaoDeColecaoApontamentoAlarmeResumidoProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoApontamentoAlarmeResumidoPropertyChanged(sender, e));
            // Bandeiras has the same element type as the summarized alarm collection on the line
            // above, yet it gets its own handler, so assigning one never runs the other's handler.
            BandeirasProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => BandeirasPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaPontualResumidaProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaPontualResumidaPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaIntermitenteResumidaPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaContinuaResumidaProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaContinuaResumidaPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaPontualResumidaRelatorioProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaPontualResumidaRelatorioPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorioProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorioPropertyChanged(sender, e));
            ColecaoDeColecaoTelemetriaContinuaResumidaRelatorioProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeColecaoTelemetriaContinuaResumidaRelatorioPropertyChanged(sender, e));
            VeiculosProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => VeiculosPropertyChanged(sender, e));
            ImplementsProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ImplementsPropertyChanged(sender, e));
            ColecaoDeInformacaoShapePontoProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeInformacaoShapePontoPropertyChanged(sender, e));
            ColecaoDeInformacaoShapeLinhaProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeInformacaoShapeLinhaPropertyChanged(sender, e));
            ColecaoDeInformacaoShapePoligonoProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeInformacaoShapePoligonoPropertyChanged(sender, e));
            // The handler here is named ColecaoDeInformacaoPontoMutablePropertyChanged, without
            // the Shape found in its neighbours' names, so use this exact name when searching for
            // it or renaming it.
            ColecaoDeInformacaoShapePontoMutableProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeInformacaoPontoMutablePropertyChanged(sender, e));
            ColecaoDeInformacaoShapeLinhaMutableProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(sender, e));
            ColecaoDeInformacaoShapePoligonoMutableProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(sender, e));
            DistanciaMinimaKdTreeEnMetrosProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => DistanciaMinimaKdTreeEnMetrosPropertyChanged(sender, e));
            ManobraInfoProperty.Changed.AddClassHandler<MapaShapeMaquinaUI>((sender, e) => ManobraInfoPropertyChanged(sender, e));
        }

        /// <summary>
        /// Set only in the constructor and never reassigned. It refers to the same object as
        /// base.MapaComponent, typed so that machine-specific members can be used without casting
        /// each time.
        /// </summary>
        public Solribex.Presentation.View.Components.Maquina.MapaShape.MapaComponentMaquina MapaComponentMaquina { get; }

        /// <summary>
        /// Assigning a new value runs SelectedVehiclePropertyChanged through the class handler
        /// registered in the static constructor. Assigning the value the property already holds
        /// raises no change, so the handler does not run.
        /// </summary>
        public DispositivoTrabalhando SelectedVehicle
        {
            get => GetValue(SelectedVehicleProperty);
            set => SetValue(SelectedVehicleProperty, value);
        }

        /// <summary>
        /// The property value is the collection instance. Adding items to or removing items from an
        /// ObservableCollection that is already assigned does not change the property, so the
        /// Changed class handler runs only when a different collection instance is assigned or the
        /// value is cleared.
        /// </summary>
        public ObservableCollection<ColecaoApontamentoAlarme> ColecaoDeColecaoApontamentoAlarme
        {
            get => GetValue(ColecaoDeColecaoApontamentoAlarmeProperty);
            set => SetValue(ColecaoDeColecaoApontamentoAlarmeProperty, value);
        }

        public ObservableCollection<ColecaoTelemetriaPontual> ColecaoDeColecaoTelemetriaPontual
        {
            get => GetValue(ColecaoDeColecaoTelemetriaPontualProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaPontualProperty, value);
        }

        public ObservableCollection<ColecaoTelemetriaIntermitente> ColecaoDeColecaoTelemetriaIntermitente
        {
            get => GetValue(ColecaoDeColecaoTelemetriaIntermitenteProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaIntermitenteProperty, value);
        }

        public ObservableCollection<ColecaoTelemetriaContinua> ColecaoDeColecaoTelemetriaContinua
        {
            get => GetValue(ColecaoDeColecaoTelemetriaContinuaProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaContinuaProperty, value);
        }

        /// <summary>
        /// Same element type as ColecaoDeColecaoTelemetriaPontual but backed by its own styled
        /// property, so a binding to one does not affect the other.
        /// </summary>
        public ObservableCollection<ColecaoTelemetriaPontual> ColecaoDeColecaoTelemetriaPontualRelatorio
        {
            get => GetValue(ColecaoDeColecaoTelemetriaPontualRelatorioProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaPontualRelatorioProperty, value);
        }

        public ObservableCollection<ColecaoTelemetriaIntermitente> ColecaoDeColecaoTelemetriaIntermitenteRelatorio
        {
            get => GetValue(ColecaoDeColecaoTelemetriaIntermitenteRelatorioProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaIntermitenteRelatorioProperty, value);
        }

        public ObservableCollection<ColecaoTelemetriaContinua> ColecaoDeColecaoTelemetriaContinuaRelatorio
        {
            get => GetValue(ColecaoDeColecaoTelemetriaContinuaRelatorioProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaContinuaRelatorioProperty, value);
        }

        public ObservableCollection<ColecaoApontamentoAlarmeResumido> ColecaoDeColecaoApontamentoAlarmeResumido
        {
            get => GetValue(ColecaoDeColecaoApontamentoAlarmeResumidoProperty);
            set => SetValue(ColecaoDeColecaoApontamentoAlarmeResumidoProperty, value);
        }

        /// <summary>
        /// Holds ColecaoApontamentoAlarmeResumido items, the same type as the property above, but
        /// setting it runs BandeirasPropertyChanged rather than the summarized alarm handler.
        /// </summary>
        public ObservableCollection<ColecaoApontamentoAlarmeResumido> Bandeiras
        {
            get => GetValue(BandeirasProperty);
            set => SetValue(BandeirasProperty, value);
        }

        /// <summary>
        /// Like the other collection wrappers, setting this reaches
        /// ColecaoDeColecaoTelemetriaPontualResumidaPropertyChanged only through the class handler
        /// registered in the static constructor, and only when the assigned instance differs from
        /// the current one.
        /// </summary>
        public ObservableCollection<ColecaoTelemetriaPontualResumida> ColecaoDeColecaoTelemetriaPontualResumida
        {
            get => GetValue(ColecaoDeColecaoTelemetriaPontualResumidaProperty);
            set => SetValue(ColecaoDeColecaoTelemetriaPontualResumidaProperty, value);
        }
    }
}
