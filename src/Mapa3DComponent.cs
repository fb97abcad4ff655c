/*
 * Draws a 3D map inside an Avalonia GPU control: a grid, filled polygons and polylines built from
 * shape and summarised telemetry collections, the vehicle as one of three models, two A/B markers
 * and a flag. Each styled property has a class handler that detaches from the old collection and
 * its items and attaches to the new ones. It then rebuilds the matching CPU-side lists: lines,
 * polygons with their parallel colors, and polygonsImutables, all of which OnRender walks every
 * frame. Each geographic point is converted through currentReferencePosition to UTM metres and
 * placed at (-north, -east) times dataScale on the ground plane. Public methods that touch scene
 * entities return early until OnInit has built the scene and set componentInitialized, after which
 * Map3DInitialized is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Numerics;
using Arch.Core.Extensions;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Geometry;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Presentation.View.Components.Relatorio;
using Color = Solribex.Mathematics.Model.Drawing.Color;
using Point2DSinglePrecision = Solribex.Mathematics.Model.Geometry.SinglePrecision.Point2D;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class Mapa3DComponent : SolribexEngine.Renderer.GPUAcceleratedComponent
{
    #region Constructor

    /// <summary>
    /// Builds no scene; the scene, shaders and models are created later in OnInit, so the entity
    /// fields hold default values until then.
    /// </summary>
    public Mapa3DComponent()
    {
        // The loader receives this component's assembly here, before OnInit makes any LoadText,
        // LoadImage or LoadModel call.
        SolribexEngine.ResourceLoader.Init(typeof(Mapa3DComponent).Assembly);

        // An empty handler is always subscribed, so the plain Invoke at the end of OnInit never
        // meets a null delegate when no one else listens.
        Map3DInitialized += (_, _) => { };
    }

    // Class handlers are registered once for the class, not once per control.
    static Mapa3DComponent()
    {
        // Each lambda forwards to a static method that receives the control and the change args,
        // so one handler body serves every instance of the control.
        SelectedVehicleProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => SelectedVehiclePropertyChanged(sender, e));
        PontoAProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => PontoAPropertyChanged(sender, e));
        PontoBProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => PontoBPropertyChanged(sender, e));
        BandeirasProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => BandeirasPropertyChanged(sender, e));
        PerspectiveModeProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => PerspectiveModePropertyChanged(sender, e));
        ColecaoDeInformacaoShapeLinhaMutableProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(sender, e));
        ColecaoDeInformacaoShapePoligonoMutableProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(sender, e));
        ColecaoDeColecaoTelemetriaContinuaResumidaProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ColecaoDeColecaoTelemetriaContinuaResumidaPropertyChanged(sender, e));
        SecoesProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => SecoesPropertyChanged(sender, e));
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised at the end of OnInit, after componentInitialized is true, so subscribers can already
    /// call the Set, Clear, Zoom and ChangeView methods with effect.
    /// </summary>
    public event EventHandler Map3DInitialized;

    #endregion

    #region Attributes

    /// <summary>
    /// The arrow, tractor and sprayer are the three cursor models that ChangeCursor switches
    /// between; position and heading updates move all three together, so the hidden ones stay in
    /// step.
    /// </summary>
    Arch.Core.Entity arrow;
    Arch.Core.Entity genericTractor;
    Arch.Core.Entity sprayer;
    /// <summary>
    /// Cycles 0, 1, 2 in ChangeCursor and picks the model shown on the next call.
    /// </summary>
    int currentCursor;
    /// <summary>
    /// markA, markB and flag are separate entities that start hidden and are shown by
    /// SetPointAPosition, SetPointBPosition and SetFlagPosition.
    /// </summary>
    Arch.Core.Entity markA;
    Arch.Core.Entity markB;
    Arch.Core.Entity flag;
    SolribexEngine.Scene scene;
    /// <summary>
    /// Holds the PerspectiveCamera and the CameraController script; OnResize swaps the camera
    /// component but keeps the entity and its script.
    /// </summary>
    Arch.Core.Entity camera;
    SolribexEngine.Renderer.Shader gridShader;
    SolribexEngine.Renderer.Shader particleShader;
    SolribexEngine.Renderer.Shader particleRenderShader;
    /// <summary>
    /// False until the end of OnInit; every public method that touches scene entities checks it, so
    /// calls made before the scene exists are dropped, not queued.
    /// </summary>
    bool componentInitialized;
    SolribexEngine.Renderer.Emitter emitter;
    SolribexEngine.Renderer.Texture particleTexture;
    /// <summary>
    /// Origin for every geographic-to-UTM conversion. While it is null,
    /// UpdateReferencePositionIfNull is called first; if it is still null afterwards, conversions
    /// return empty geometry and entity placements return early.
    /// </summary>
    UtmZoneRelative? currentReferencePosition;

    /// <summary>
    /// One inner list per InformacaoShapeLinha, at the same index the shape has in
    /// ColecaoDeInformacaoShapeLinhaMutable; the index-based Set, Change and Remove calls rely on
    /// that alignment.
    /// </summary>
    List<List<SolribexEngine.Geometry.Polyline3D>> lines = new();
    /// <summary>
    /// polygons and colors run in parallel: colors[i] is the legend used for polygons[i], and
    /// AddPolygon, SetPolygon, RemovePolygon and ClearPolygons change both together.
    /// </summary>
    List<List<SolribexEngine.Geometry.Polygon3D>> polygons = new();
    List<LegendWithPaint> colors = new();
    /// <summary>
    /// Flat list of polygons from the summarised continuous telemetry, drawn white at half opacity;
    /// it is only appended to, cleared or rebuilt, never updated by index.
    /// </summary>
    List<SolribexEngine.Geometry.Polygon3D> polygonsImutables = new();
    /// <summary>
    /// Receives each unscaled vehicle position in SetVehiclePosition; four of its samples give the
    /// turn angle applied to the tractor and sprayer.
    /// </summary>
    CircularArray circularArray = new CircularArray();

    /// <summary>
    /// World units per UTM metre, applied alike to geometry, line thickness, model positions and
    /// vehicle velocity. For example, 100 m becomes 30 units.
    /// </summary>
    float dataScale = 0.3f;

    /// <summary>
    /// Speed threshold, in the unit of the sensor's Velocidade value, above which the reported
    /// heading is applied to the models.
    /// </summary>
    float velocidadeMinima = 1f;

    #endregion

    #region Static Attributes

    /// <summary>
    /// Setting a vehicle subscribes to its PropertyChanged, through which its Status drives model
    /// position, heading and velocity.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<DispositivoTrabalhando> SelectedVehicleProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, DispositivoTrabalhando>(nameof(SelectedVehicle));

    /// <summary>
    /// A null value hides marker A; a position places and shows it. PontoB works the same way for
    /// marker B.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<Position2D?> PontoAProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, Position2D?>(nameof(PontoA));

    public static readonly global::Avalonia.StyledProperty<Position2D?> PontoBProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, Position2D?>(nameof(PontoB));

    /// <summary>
    /// Groups of summarised alarm records; only alarms whose identity is the flag alarm move the
    /// single flag entity.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<ObservableCollection<ColecaoApontamentoAlarmeResumido>?> BandeirasProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, ObservableCollection<ColecaoApontamentoAlarmeResumido>?>(nameof(Bandeiras));

    /// <summary>
    /// Defaults to false; the handler never reads the value, each change only calls ChangeView.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<bool?> PerspectiveModeProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, bool?>(nameof(PerspectiveMode), false);

    /// <summary>
    /// Each InformacaoShapeLinha becomes one entry of lines, coloured by its legend and selected
    /// column.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<ObservableCollection<InformacaoShapeLinha>?> ColecaoDeInformacaoShapeLinhaMutableProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, ObservableCollection<InformacaoShapeLinha>?>(nameof(ColecaoDeInformacaoShapeLinhaMutable));

    /// <summary>
    /// Each InformacaoShapePoligono becomes one entry of polygons plus its legend in colors.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<ObservableCollection<InformacaoShapePoligono>?> ColecaoDeInformacaoShapePoligonoMutableProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, ObservableCollection<InformacaoShapePoligono>?>(nameof(ColecaoDeInformacaoShapePoligonoMutable));

    /// <summary>
    /// Each collection's telemetry geometries are appended to polygonsImutables.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<ObservableCollection<ColecaoTelemetriaContinuaResumida>?> ColecaoDeColecaoTelemetriaContinuaResumidaProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, ObservableCollection<ColecaoTelemetriaContinuaResumida>?>(nameof(ColecaoDeColecaoTelemetriaContinuaResumida));

    /// <summary>
    /// Only Replace notifications whose Status differs reach the sprayer, as a section switched on
    /// or off.
    /// </summary>
    public static readonly global::Avalonia.StyledProperty<ReadOnlyObservableCollection<ControladorSecao>?> SecoesProperty = global::Avalonia.AvaloniaProperty.Register<Mapa3DComponent, ReadOnlyObservableCollection<ControladorSecao>?>(nameof(Secoes));

    #endregion

    #region Properties

    public DispositivoTrabalhando? SelectedVehicle { get => GetValue(SelectedVehicleProperty); set => SetValue(SelectedVehicleProperty, value); }

    public Position2D? PontoA { get => GetValue(PontoAProperty); set => SetValue(PontoAProperty, value); }

    public Position2D? PontoB { get => GetValue(PontoBProperty); set => SetValue(PontoBProperty, value); }

    public ObservableCollection<ColecaoApontamentoAlarmeResumido>? Bandeiras { get => GetValue(BandeirasProperty); set => SetValue(BandeirasProperty, value); }

    public bool? PerspectiveMode { get => GetValue(PerspectiveModeProperty); set => SetValue(PerspectiveModeProperty, value); }
    
    public ObservableCollection<InformacaoShapeLinha>? ColecaoDeInformacaoShapeLinhaMutable { get => GetValue(ColecaoDeInformacaoShapeLinhaMutableProperty); set => SetValue(ColecaoDeInformacaoShapeLinhaMutableProperty, value); }

    public ObservableCollection<InformacaoShapePoligono>? ColecaoDeInformacaoShapePoligonoMutable { get => GetValue(ColecaoDeInformacaoShapePoligonoMutableProperty); set => SetValue(ColecaoDeInformacaoShapePoligonoMutableProperty, value); }

    public ObservableCollection<ColecaoTelemetriaContinuaResumida>? ColecaoDeColecaoTelemetriaContinuaResumida { get => GetValue(ColecaoDeColecaoTelemetriaContinuaResumidaProperty); set => SetValue(ColecaoDeColecaoTelemetriaContinuaResumidaProperty, value); }

    public ReadOnlyObservableCollection<ControladorSecao>? Secoes { get => GetValue(SecoesProperty); set => SetValue(SecoesProperty, value); }

    #endregion

    #region Property Changes

    /// <summary>
    /// Runs on every SelectedVehicle change; a null new vehicle leaves nothing subscribed, so the
    /// models stay where they were last placed.
    /// </summary>
    private static void SelectedVehiclePropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        // The previously selected vehicle is detached, so only the new one moves the model.
        if (e.OldValue is DispositivoTrabalhando oldVehicle) oldVehicle.PropertyChanged -= map3d.VeiculoSelecionadoPropertyChanged;
        if (map3d.SelectedVehicle == null) return;

        // Removing before adding keeps exactly one subscription even if this vehicle already had
        // the handler attached.
        map3d.SelectedVehicle.PropertyChanged -= map3d.VeiculoSelecionadoPropertyChanged;
        map3d.SelectedVehicle.PropertyChanged += map3d.VeiculoSelecionadoPropertyChanged;
    }


    /// <summary>
    /// A null point hides the marker and a value places it; both calls return without effect before
    /// OnInit.
    /// </summary>
    private static void PontoAPropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (map3d.PontoA == null)
        {
            map3d.ClearPointA();
        }
        else
            map3d.SetPointAPosition(map3d.PontoA.Value);
    }

    private static void PontoBPropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (map3d.PontoB == null)
        {
            map3d.ClearPointB();
        }
        else
            map3d.SetPointBPosition(map3d.PontoB.Value);
    }

    /// <summary>
    /// The collection itself is watched for added or removed groups, and each group's Alarmes list
    /// for added alarms.
    /// </summary>
    private static void BandeirasPropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var newItems = (ObservableCollection<ColecaoApontamentoAlarmeResumido>?)e.NewValue;
        var oldItems = (ObservableCollection<ColecaoApontamentoAlarmeResumido>?)e.OldValue;

        var oldCollection = oldItems as INotifyCollectionChanged;
        if (oldCollection != null)
        {
            oldCollection.CollectionChanged -= map3d.Bandeiras_CollectionChanged;
        }

        var newCollection = newItems as INotifyCollectionChanged;
        if (newCollection != null)
        {
            newCollection.CollectionChanged += map3d.Bandeiras_CollectionChanged;
        }

        // The old groups' alarm lists are detached, so alarms added to a group that is no longer
        // bound can't move the flag.
        if (oldItems != null)
        {
            foreach (var x in oldItems)
            {
                ((INotifyCollectionChanged)x.Alarmes).CollectionChanged -= map3d.BandeirasAlarmes_CollectionChanged;
            }
        }

        if (newItems != null)
        {
            foreach (var x in newItems)
            {
                ((INotifyCollectionChanged)x.Alarmes).CollectionChanged += map3d.BandeirasAlarmes_CollectionChanged;
            }
        }

        // The flag is placed from the new collection's flag alarms, and hidden when there are none.
        map3d.PlaceFlag();
    }

    /// <summary>
    /// Runs whenever PerspectiveMode changes; before OnInit the call does nothing.
    /// </summary>
    private static void PerspectiveModePropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        map3d.ChangeView();
    }

    /// <summary>
    /// Rebinds the line shapes in three layers: the outer collection, each shape's Linhas list and
    /// each shape's own properties, then rebuilds lines from scratch.
    /// </summary>
    private static void ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(Mapa3DComponent map3D, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var newItems = (ObservableCollection<InformacaoShapeLinha>?)e.NewValue;
        var oldItems = (ObservableCollection<InformacaoShapeLinha>?)e.OldValue;

        var oldCollection = oldItems as INotifyCollectionChanged;
        if (oldCollection != null)
        {
            oldCollection.CollectionChanged -= map3D.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
        }

        var newCollection = newItems as INotifyCollectionChanged;
        if (newCollection != null)
        {
            newCollection.CollectionChanged += map3D.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
        }

        // Both the Linhas handler and the property handler are removed from every old shape, so
        // edits to shapes that are no longer bound don't index into lines.
        if (oldItems != null)
        {
            for (int i = 0; i < oldItems.Count; i++)
            {
                var x = oldItems[i];
                ((INotifyCollectionChanged)x.Linhas).CollectionChanged -= map3D.InformacaoShapeLinhaMutable_CollectionChanged;
                x.PropertyChanged -= map3D.InformacaoShapeLinhaMutable_PropertyChanged;
            }
        }

        if (newItems != null)
        {
            for (int i = 0; i < newItems.Count; i++)
            {
                var x = newItems[i];
                ((INotifyCollectionChanged)x.Linhas).CollectionChanged += map3D.InformacaoShapeLinhaMutable_CollectionChanged;
                x.PropertyChanged += map3D.InformacaoShapeLinhaMutable_PropertyChanged;
            }
        }

        // Both branches clear lines, and a non-null collection is then replayed through AddLine,
        // so lines ends with one entry per shape in collection order. For three shapes,
        // lines.Count is 3 and lines[1] belongs to the second shape.
        if (map3D.ColecaoDeInformacaoShapeLinhaMutable == null) map3D.ClearLines();
        else
        {
            map3D.ClearLines();
            foreach (var x in map3D.ColecaoDeInformacaoShapeLinhaMutable)
            {
                map3D.AddLine(x);
            }
        }
    }

    /// <summary>
    /// Same three-layer rebinding as for lines, with ClearPolygons and AddPolygon keeping polygons
    /// and colors aligned with the shapes.
    /// </summary>
    private static void ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(Mapa3DComponent map3D, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var newItems = (ObservableCollection<InformacaoShapePoligono>?)e.NewValue;
        var oldItems = (ObservableCollection<InformacaoShapePoligono>?)e.OldValue;

        var oldCollection = oldItems as INotifyCollectionChanged;
        if (oldCollection != null)
        {
            oldCollection.CollectionChanged -= map3D.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
        }

        var newCollection = newItems as INotifyCollectionChanged;
        if (newCollection != null)
        {
            newCollection.CollectionChanged += map3D.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
        }

        if (oldItems != null)
        {
            for (int i = 0; i < oldItems.Count; i++)
            {
                var x = oldItems[i];
                ((INotifyCollectionChanged)x.Poligonos).CollectionChanged -= map3D.InformacaoShapePoligonoMutable_CollectionChanged;
                x.PropertyChanged -= map3D.InformacaoShapePoligonoMutable_PropertyChanged;
            }
        }

        if (newItems != null)
        {
            for (int i = 0; i < newItems.Count; i++)
            {
                var x = newItems[i];
                ((INotifyCollectionChanged)x.Poligonos).CollectionChanged += map3D.InformacaoShapePoligonoMutable_CollectionChanged;
                x.PropertyChanged += map3D.InformacaoShapePoligonoMutable_PropertyChanged;
            }
        }

        if (map3D.ColecaoDeInformacaoShapePoligonoMutable == null) map3D.ClearPolygons();
        else
        {
            map3D.ClearPolygons();
            foreach (var x in map3D.ColecaoDeInformacaoShapePoligonoMutable)
            {
                map3D.AddPolygon(x);
            }
        }
    }

    /// <summary>
    /// Rebinds the summarised telemetry: the outer collection, each item's Telemetrias list and
    /// each item's properties, then refills polygonsImutables.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaContinuaResumidaPropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var newItems = (ObservableCollection<ColecaoTelemetriaContinuaResumida>?)e.NewValue;
        var oldItems = (ObservableCollection<ColecaoTelemetriaContinuaResumida>?)e.OldValue;

        var oldCollection = oldItems as INotifyCollectionChanged;
        if (oldCollection != null)
        {
            oldCollection.CollectionChanged -= map3d.ColecaoTelemetriaContinuaResumida_CollectionChanged;
        }

        var newCollection = newItems as INotifyCollectionChanged;
        if (newCollection != null)
        {
            newCollection.CollectionChanged += map3d.ColecaoTelemetriaContinuaResumida_CollectionChanged;
        }

        if (oldItems != null)
        {
            foreach (var telemetria in oldItems)
            {
                ((INotifyCollectionChanged)telemetria.Telemetrias).CollectionChanged -= map3d.TelemetriaContinuaResumida_CollectionChanged;
                telemetria.PropertyChanged -= map3d.TelemetriaContinuaResumida_PropertyChanged;
            }
        }

        if (newItems != null)
        {
            foreach (var telemetria in newItems)
            {
                ((INotifyCollectionChanged)telemetria.Telemetrias).CollectionChanged += map3d.TelemetriaContinuaResumida_CollectionChanged;
                telemetria.PropertyChanged += map3d.TelemetriaContinuaResumida_PropertyChanged;
            }
        }


        // The old collection's immutable polygons are cleared before the new ones are added.
        if (map3d.ColecaoDeColecaoTelemetriaContinuaResumida == null) map3d.ClearPolygonsImutables();
        else
        {
            map3d.ClearPolygonsImutables();
            // Every collection is added here whatever its Visivel value; RebuildPolygonsImutables
            // is the path that filters on Visivel.
            foreach (var x in map3d.ColecaoDeColecaoTelemetriaContinuaResumida)
            {
                map3d.AddPolygonImutable(x);
            }
        }
    }

    /// <summary>
    /// Binding only subscribes to the list; no SetSection call is made for the sections it already
    /// holds.
    /// </summary>
    private static void SecoesPropertyChanged(Mapa3DComponent map3d, global::Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var newItems = map3d.Secoes;

        // The previous vehicle's sections no longer switch the sprayer.
        if (e.OldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= map3d.OnSecoesCollectionChanged;
        // A null list ends here with nothing attached.
        if (newItems == null) return;

        ((INotifyCollectionChanged)newItems).CollectionChanged -= map3d.OnSecoesCollectionChanged;
        ((INotifyCollectionChanged)newItems).CollectionChanged += map3d.OnSecoesCollectionChanged;
    }

    #endregion

    #region Default methods

    /// <summary>
    /// Handles items added to or removed from the outer telemetry collection.
    /// </summary>
    void ColecaoTelemetriaContinuaResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    // Each added item has its handlers removed and then added, so an item added
                    // twice still holds one subscription; its geometries are then appended to
                    // polygonsImutables.
                    foreach (ColecaoTelemetriaContinuaResumida x in e.NewItems)
                    {
                        ((INotifyCollectionChanged)x.Telemetrias).CollectionChanged -= TelemetriaContinuaResumida_CollectionChanged;
                        x.PropertyChanged -= TelemetriaContinuaResumida_PropertyChanged;
                        ((INotifyCollectionChanged)x.Telemetrias).CollectionChanged += TelemetriaContinuaResumida_CollectionChanged;
                        x.PropertyChanged += TelemetriaContinuaResumida_PropertyChanged;

                        AddPolygonImutable(x);
                    }
                }
                break;

            // polygonsImutables keeps no link from a polygon back to its collection, so a removal
            // rebuilds the list from the visible collections still bound.
            case NotifyCollectionChangedAction.Remove:
                Collection<ColecaoTelemetriaContinuaResumida> itemsNewItems = new();
                if (e.NewItems != null)
                {
                    foreach (ColecaoTelemetriaContinuaResumida x in e.NewItems)
                    {
                        itemsNewItems.Add(x);
                    }
                }
                Collection<ColecaoTelemetriaContinuaResumida> itemsOldItems = new();
                if (e.OldItems != null)
                {
                    foreach (ColecaoTelemetriaContinuaResumida x in e.OldItems)
                    {
                        itemsOldItems.Add(x);
                    }
                }
                foreach (var item in itemsOldItems.Except(itemsNewItems))
                {
                }
                RebuildPolygonsImutables();
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }
    
    /// <summary>
    /// Handles an item's Telemetrias list: with no collection bound it clears polygonsImutables,
    /// otherwise only Add changes the map.
    /// </summary>
    void TelemetriaContinuaResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaContinuaResumida == null) ClearPolygonsImutables();
        else
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var newItems = e.NewItems;
                    if (newItems != null && newItems.Count > 0)
                    {
                        // The batch is used only when its first element's exact runtime type is
                        // TelemetriaContinuaResumidaGeometria, so a derived type fails this check;
                        // the Cast then expects every element to be of that type.
                        if (e.NewItems?[0]?.GetType() == typeof(TelemetriaContinuaResumidaGeometria))
                        {
                            var items =
                                e.NewItems.Cast<TelemetriaContinuaResumidaGeometria>().ToArray();

                            for (int i = 0; i < items.Length; i++)
                            {
                                // New geometries are appended without checking the owning
                                // collection's Visivel.
                                AddPolygonImutable(items[i]);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }
    }

    /// <summary>
    /// Only Visivel changes the map; Legenda and IdentidadeSensor are accepted without effect,
    /// since these polygons are drawn white regardless.
    /// </summary>
    void TelemetriaContinuaResumida_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        ColecaoTelemetriaContinuaResumida obj = (ColecaoTelemetriaContinuaResumida)sender;

        switch (e.PropertyName)
        {
            case nameof(obj.Visivel):
                // Hiding or showing one collection rebuilds the whole flat list from the visible
                // ones.
                RebuildPolygonsImutables();
                break;

            case nameof(obj.Legenda):
                break;
            
            case nameof(obj.IdentidadeSensor):
                break;
        }
    }

    /// <summary>
    /// Handles adds, removals, replacements and resets of whole polygon shapes in
    /// ColecaoDeInformacaoShapePoligonoMutable.
    /// </summary>
    private void ColecaoInformacaoShapePoligonoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    // Each new shape gets the remove-then-add guard on its handlers, and its
                    // polygons are appended at the end of polygons and colors.
                    foreach (InformacaoShapePoligono x in e.NewItems)
                    {
                        ((INotifyCollectionChanged)x.Poligonos).CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged;
                        x.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;
                        ((INotifyCollectionChanged)x.Poligonos).CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged;
                        x.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged;
                        AddPolygon(x);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (InformacaoShapePoligono x in e.OldItems!)
                {
                    ((INotifyCollectionChanged)x.Poligonos).CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged;
                    x.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;
                }
                // ObservableCollection reports one item per Remove, so removing the entry at
                // OldStartingIndex from polygons and colors keeps the later shapes aligned. For
                // example, removing shape 1 of 3 moves shape 2 to index 1 in both lists.
                RemovePolygon(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Replace:
                foreach (InformacaoShapePoligono x in e.OldItems!)
                {
                    ((INotifyCollectionChanged)x.Poligonos).CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged;
                    x.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;
                }
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapePoligono x in e.NewItems)
                    {
                        ((INotifyCollectionChanged)x.Poligonos).CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged;
                        x.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;
                        ((INotifyCollectionChanged)x.Poligonos).CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged;
                        x.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged;
                        // The replaced shape is rebuilt in place at NewStartingIndex, so the other
                        // entries keep their indices.
                        SetPolygon(x, e.NewStartingIndex);
                    }
                }
                break;

            case NotifyCollectionChangedAction.Move:

                break;

            case NotifyCollectionChangedAction.Reset:
                // Reset empties polygons and colors.
                ClearPolygons();
                break;
        }
    }

    // The shape's index is looked up when the event arrives, so it follows the removal of earlier
    // shapes; a shape no longer in the collection is ignored.
    void InformacaoShapePoligonoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        // The sender is a Poligonos list, not the shape, so the owning shape is found by reference
        // equality on that list; FirstOrDefault(-1) gives -1 when IndexesOf yields nothing.
        int index = ColecaoDeInformacaoShapePoligonoMutable?.IndexesOf(x => ReferenceEquals(x.Poligonos, sender)).FirstOrDefault(-1) ?? -1;
        if (sender != null && index >= 0) { InformacaoShapePoligonoMutableCollectionChanged(sender, args, index); }
    }

    /// <summary>
    /// index is the owning shape's position in both the collection and polygons.
    /// </summary>
    void InformacaoShapePoligonoMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapePoligonoMutable == null) ClearPolygons();
        else
        {
            switch (e.Action)
            {
                // Adding or removing polygons rebuilds this shape's entry from its list, so the
                // other polygons stay and the other shapes keep their indices.
                case NotifyCollectionChangedAction.Add:
                    SetPolygon(ColecaoDeInformacaoShapePoligonoMutable[index], index);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    SetPolygon(ColecaoDeInformacaoShapePoligonoMutable[index], index);
                    break;
                // Replacements swap single polygons in place: item i of the batch replaces polygon
                // NewStartingIndex + i of this shape and keeps that polygon's colour. For a batch
                // of two at index 3, polygons 3 and 4 change.
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var x = (ShapePoligono)e.NewItems[i];

                            if (x != null) ChangePolygon(index, x.Poligono, e.NewStartingIndex + i);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset rebuilds the whole entry from the shape's current list; after a Clear
                    // this gives an empty entry at the same index.
                    SetPolygon(ColecaoDeInformacaoShapePoligonoMutable[index], index);
                    break;
            }
        }
    }

    void InformacaoShapePoligonoMutable_PropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // The sender is the shape itself, found by IndexOf; a shape no longer in the collection
        // gives -1 and is ignored.
        int index = ColecaoDeInformacaoShapePoligonoMutable?.IndexOf((InformacaoShapePoligono)sender!) ?? -1;
        if (sender != null && index >= 0) { InformacaoShapePoligonoMutable_PropertyChanged(sender, args, index); }
    }

    void InformacaoShapePoligonoMutable_PropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapePoligono obj = (InformacaoShapePoligono)sender;

        switch (e.PropertyName)
        {
            // Hiding leaves an empty list at this index instead of removing it, so later shapes
            // keep their positions; colors[index] is left as it was.
            case nameof(obj.Visivel):
                if (obj.Visivel) SetPolygon(obj, index);
                else polygons[index] = new();
                break;

            // A new legend or selected column recolours every polygon of the shape by rebuilding
            // its entry.
            case nameof(obj.Legenda):
                SetPolygon(obj, index);
                break;

            case nameof(obj.Coluna):
                SetPolygon(obj, index);
                break;
        }
    }

    /// <summary>
    /// Line counterpart of the polygon handler above; lines is the only list that has to stay
    /// aligned.
    /// </summary>
    private void ColecaoInformacaoShapeLinhaMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapeLinha x in e.NewItems)
                    {
                        ((INotifyCollectionChanged)x.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                        x.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;
                        ((INotifyCollectionChanged)x.Linhas).CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged;
                        x.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged;
                        AddLine(x);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (InformacaoShapeLinha x in e.OldItems!)
                {
                    ((INotifyCollectionChanged)x.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                    x.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;
                }
                // Removes only the entry at OldStartingIndex, which matches ObservableCollection's
                // one-item Remove.
                RemoveLine(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Replace:
                foreach (InformacaoShapeLinha x in e.OldItems!)
                {
                    ((INotifyCollectionChanged)x.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                    x.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;
                }
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapeLinha x in e.NewItems)
                    {
                        ((INotifyCollectionChanged)x.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                        x.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;
                        ((INotifyCollectionChanged)x.Linhas).CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged;
                        x.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged;
                        // Rebuilt in place, so the other shapes keep their indices.
                        SetLine(x, e.NewStartingIndex);
                    }
                }
                break;

            case NotifyCollectionChangedAction.Move:

                break;

            case NotifyCollectionChangedAction.Reset:
                ClearLines();
                break;
        }
    }

    // As for polygons, the shape's index is looked up when the event arrives.
    void InformacaoShapeLinhaMutable_PropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // A shape no longer in the collection gives -1 and is ignored.
        int index = ColecaoDeInformacaoShapeLinhaMutable?.IndexOf((InformacaoShapeLinha)sender!) ?? -1;
        if (sender != null && index >= 0) { InformacaoShapeLinhaMutablePropertyChanged(sender, args, index); }
    }

    void InformacaoShapeLinhaMutablePropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapeLinha obj = (InformacaoShapeLinha)sender;

        switch (e.PropertyName)
        {
            // An empty list stays at this index while the shape is hidden, and showing it again
            // rebuilds the entry through SetLine.
            case nameof(obj.Visivel):
                if (obj.Visivel) SetLine(obj, index);
                else lines[index] = new();
                break;

            case nameof(obj.Legenda):
                SetLine(obj, index);
                break;

            case nameof(obj.Coluna):
                SetLine(obj, index);
                break;
        }
    }

    void InformacaoShapeLinhaMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        // The sender is the shape's Linhas list, matched by reference to find the owning shape's
        // index.
        int index = ColecaoDeInformacaoShapeLinhaMutable?.IndexesOf(x => ReferenceEquals(x.Linhas, sender)).FirstOrDefault(-1) ?? -1;
        if (sender != null && index >= 0) { InformacaoShapeLinhaMutableCollectionChanged(sender, args, index); }
    }
    void InformacaoShapeLinhaMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapeLinhaMutable == null) ClearLines();
        else
        {
            switch (e.Action)
            {
                // As for polygons, the shape's entry is rebuilt from its list.
                case NotifyCollectionChangedAction.Add:
                    SetLine(ColecaoDeInformacaoShapeLinhaMutable[index], index);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    SetLine(ColecaoDeInformacaoShapeLinhaMutable[index], index);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var x = (ShapeLinha)e.NewItems[i];

                            // Each replaced ShapeLinha swaps one polyline of this shape, at
                            // NewStartingIndex + i, and keeps that polyline's colour and
                            // thickness.
                            if (x != null) ChangeLine(index, x.Linha, e.NewStartingIndex + i);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:

                    break;

                case NotifyCollectionChangedAction.Reset:
                    SetLine(ColecaoDeInformacaoShapeLinhaMutable[index], index);
                    break;
            }
        }
    }

    /// <summary>
    /// Reacts only to Status changes on the selected vehicle.
    /// </summary>
    void VeiculoSelecionadoPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (SelectedVehicle == null) return;

        switch (e.PropertyName)
        {
            case nameof(SelectedVehicle.Status):
                // Heading is applied only above velocidadeMinima; at lower speed the position
                // still moves, but the models keep their last rotation. With the threshold at 1, a
                // value of 0.5 moves the models without turning them.
                if (SelectedVehicle.Status.StatusSensorPosicao.Velocidade.Value > velocidadeMinima)
                {
                    SetVehiclePosition(SelectedVehicle.Status.StatusSensorPosicao.Posicao);
                    SetVehicleHeading(SelectedVehicle.Status.StatusSensorPosicao.Heading);
                }
                else
                {
                    SetVehiclePosition(SelectedVehicle.Status.StatusSensorPosicao.Posicao);
                }
                // The speed is converted to m/s and doubled. SetVelocity then also multiplies it
                // by dataScale.
                SetVelocity(Solribex.Mathematics.Model.Dimensions.Speed.Conversion.ToMetrePerSecond(SelectedVehicle.Status.StatusSensorPosicao.Velocidade).Value * 2f);
                break;
        }
    }

    /// <summary>
    /// Handles alarm groups added to, removed from or reset in Bandeiras.
    /// </summary>
    void Bandeiras_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (ColecaoApontamentoAlarmeResumido x in e.NewItems)
                    {
                        ((INotifyCollectionChanged)x.Alarmes).CollectionChanged -= BandeirasAlarmes_CollectionChanged;
                        x.PropertyChanged -= Bandeiras_PropertyChanged;
                        ((INotifyCollectionChanged)x.Alarmes).CollectionChanged += BandeirasAlarmes_CollectionChanged;
                        x.PropertyChanged += Bandeiras_PropertyChanged;
                        // Every flag alarm in the group moves the same flag, so the last one
                        // listed decides where it ends up.
                        foreach (ApontamentoAlarmeResumido y in x.Alarmes)
                        {
                            if (y.Identidade.IdentidadeAlarme != FabricaIdentidadeAlarmeVeiculo.Bandeira) continue;
                            SetFlagPosition(y.Geometria);
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // The removed groups are detached, and the flag is placed from those left.
                foreach (ColecaoApontamentoAlarmeResumido x in e.OldItems!)
                {
                    ((INotifyCollectionChanged)x.Alarmes).CollectionChanged -= BandeirasAlarmes_CollectionChanged;
                    x.PropertyChanged -= Bandeiras_PropertyChanged;
                }
                PlaceFlag();
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset hides the flag.
                ClearFlag();
                break;
        }
    }

    /// <summary>
    /// Hides the flag, then places it at each flag alarm of Bandeiras in turn, so the last one
    /// wins.
    /// </summary>
    void PlaceFlag()
    {
        ClearFlag();
        // A null Bandeiras enumerates nothing, so the flag just stays hidden.
        foreach (var y in Bandeiras?.SelectMany(x => x.Alarmes) ?? [])
        {
            if (y.Identidade.IdentidadeAlarme == FabricaIdentidadeAlarmeVeiculo.Bandeira) SetFlagPosition(y.Geometria);
        }
    }

    /// <summary>
    /// Handles a group's Alarmes list: added flag alarms move the flag, and Reset hides it.
    /// </summary>
    void BandeirasAlarmes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // With Bandeiras unbound, any alarm change hides the flag.
        if (Bandeiras == null) ClearFlag();
        else
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Non-flag alarms are skipped; each flag alarm moves the flag, and the
                        // last one wins.
                        foreach (ApontamentoAlarmeResumido x in e.NewItems)
                        {
                            if (x.Identidade.IdentidadeAlarme != FabricaIdentidadeAlarmeVeiculo.Bandeira) continue;
                            SetFlagPosition(x.Geometria);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ClearFlag();
                    break;
            }
        }
    }

    /// <summary>
    /// Handles property changes of one alarm group.
    /// </summary>
    void Bandeiras_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        ColecaoApontamentoAlarmeResumido obj = (ColecaoApontamentoAlarmeResumido)sender;

        switch (e.PropertyName)
        {
            case nameof(obj.Visivel):
                // Visivel shows or hides the single flag entity shared by every group, so the
                // group that changed last decides.
                SetFlagVisible(obj.Visivel);
                break;

            case nameof(obj.Legenda):
                break;
        }
    }

    /// <summary>
    /// Evento chamado quando uma mudança é detectada na coleção de seções suportadas pelo veículo.
    /// Atualiza a exibição das seções no veículo no componente de mapa 3D.
    /// </summary>
    /// <param name="sender">O remetente do evento.</param>
    /// <param name="e">Os dados do evento contendo informações sobre as alterações na coleção.</param>
    private void OnSecoesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only a Replace that carries both lists counts; adds, removals, moves and resets of
        // sections don't reach the sprayer.
        if (e == null || e.OldItems == null || e.NewItems == null || e.Action != NotifyCollectionChangedAction.Replace) return;

        // Only the first ControladorSecao of each list, as returned by FirstOfType, is compared.
        var newItems = e.NewItems.FirstOfType<ControladorSecao>();
        var oldItems = e.OldItems.FirstOfType<ControladorSecao>();
        // Verifica se o status está mudando
        if (newItems.Status == oldItems.Status) return;

        // The sprayer's controller decides whether Secoes.Count fits its model; before OnInit this
        // returns false and the change is dropped.
        if (ValidateNumberOfSections(Secoes.Count))
        {
            // The section number is the replaced item's position in Secoes. For example, replacing
            // item 2 with one whose Status went from false to true calls SetSection(2, true).
            var index = e.NewStartingIndex;
            var newStatus = newItems.Status;

            SetSection(index, newStatus);
        }
    }
    #endregion

    #region Change Functions
    /// <summary>
    /// Adiciona uma linha ao mapa ou atualiza uma existente com base nas informações fornecidas.
    /// </summary>
    /// <param name="informacaoShapeLinha">As informações da linha a serem adicionadas ou atualizadas.</param>
    public void AddLine(InformacaoShapeLinha informacaoShapeLinha)
    {
        // Appends one entry to lines, so its index matches the shape's position only when shapes
        // are added in collection order.
        if (informacaoShapeLinha == null) return;

        // Extrai os pontos da linha de cada ShapeLinha em informacaoShapeLinha
        IEnumerable<GeoPolyLine2D> geoPolylines = informacaoShapeLinha.Linhas.Select(x => x.Linha);
        // Each ShapeLinha's five column values are wrapped so that the selected column can be read
        // by index.
        IEnumerable<Sensors> sensors = informacaoShapeLinha.Linhas.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        // Maps the selected column to a zero-based index; Coluna1 and any other value fall to 0.
        // For example, Coluna4 reads SensorsValue[3].
        int index = informacaoShapeLinha.Coluna switch
        {
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        // Converte a lista de GeoPolyLine2D em um array para facilitar o acesso
        GeoPolyLine2D[] polylineArray = geoPolylines.ToArray();

        // Lista para armazenar as polilinhas 3D convertidas
        List<SolribexEngine.Geometry.Polyline3D> converted = new();

        // Converte o array de Sensors para um array
        Sensors[] sensorArray = sensors.ToArray();

        for (int i = 0; i < polylineArray.Length; i++)
        {
            // The legend turns the selected column's value for this polyline into a Paint, so each
            // polyline of a shape can have its own colour and width.
            var paint = informacaoShapeLinha.Legenda.GetPaint(sensorArray[i].SensorsValue[index]);
            converted.Add(GeoPolyLineToPolyline3D(in polylineArray[i], paint));
        }

        // Adiciona as polilinhas convertidas à lista de linhas mapeadas
        lines.Add(converted);
    }

    /// <summary>
    /// Rebuilds the entry at index from the shape; index must already exist in lines, or the List
    /// indexer throws.
    /// </summary>
    public void SetLine(InformacaoShapeLinha informacaoShapeLinha, int index)
    {
        if (informacaoShapeLinha == null) return;

        // Extrai os pontos da linha de cada ShapeLinha em informacaoShapeLinha
        IEnumerable<GeoPolyLine2D> geoPolylines = informacaoShapeLinha.Linhas.Select(x => x.Linha);
        IEnumerable<Sensors> sensors = informacaoShapeLinha.Linhas.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        int indexColumn = informacaoShapeLinha.Coluna switch
        {
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        // Converte a lista de GeoPolyLine2D em um array para facilitar o acesso
        GeoPolyLine2D[] polylineArray = geoPolylines.ToArray();

        // Converte o array de Sensors para um array
        Sensors[] sensorArray = sensors.ToArray();

        // Lista para armazenar as polilinhas 3D convertidas
        List<SolribexEngine.Geometry.Polyline3D> converted = new();

        for (int i = 0; i < polylineArray.Length; i++)
        {
            var paint = informacaoShapeLinha.Legenda.GetPaint(sensorArray[i].SensorsValue[indexColumn]);
            converted.Add(GeoPolyLineToPolyline3D(in polylineArray[i], paint));
        }

        // Adiciona as polilinhas convertidas à lista de linhas mapeadas
        lines[index] = converted;
    }

    /// <summary>
    /// Substitui uma coleção de linhas no mapa.
    /// </summary>
    /// <param name="polylines">A coleção de linhas a serem adicionadas ao mapa.</param>
    /// <param name="index">O índice em que as linhas serão substituídas.</param>
    public void ChangeLine(Collection<GeoPolyLine2D> polylines, int index)
    {
        // Converte a coleção de GeoPolyLine2D em um array para facilitar o acesso
        GeoPolyLine2D[] polylineArray = polylines.ToArray();

        // Lista para armazenar as polilinhas 3D convertidas
        List<SolribexEngine.Geometry.Polyline3D> converted = new();

        // Each new polyline i reuses the thickness and colour of old polyline i, so the new
        // collection may not be longer than the existing entry.
        for (int i = 0; i < polylineArray.Length; i++)
        {
            // The stored colour holds 0–1 floats; multiplying by 255.999 and truncating maps 1.0
            // to 255 and 0.5 to 127, and a colour first stored as 128/255 comes back as 128.
            var paint = new Paint(lines[index][i].Thickness, new Color((int)(255.999 * lines[index][i].Color.X), (int)(255.999 * lines[index][i].Color.Y), (int)(255.999 * lines[index][i].Color.Z), (int)(255.999 * lines[index][i].Color.W)));
            converted.Add(GeoPolyLineToPolyline3D(in polylineArray[i], paint));
        }

        // Substitui as polilinhas existentes na lista, no índice especificado
        lines[index] = converted;
    }

    /// <summary>
    /// Substitui uma linha específica no mapa.
    /// </summary>
    /// <param name="index">O índice da linha a ser substituída.</param>
    /// <param name="polyline">A nova linha a ser adicionada ao mapa.</param>
    /// <param name="lineIdex">O índice da linha dentro da linha existente que será substituída.</param>
    public void ChangeLine(int index, GeoPolyLine2D polyline, int lineIdex)
    {
        // Components are passed in X, Y, Z, W (red, green, blue, alpha) order, as in the overload
        // above.
        var paint = new Paint(lines[index][lineIdex].Thickness, new Color((int)(255.999 * lines[index][lineIdex].Color.X), (int)(255.999 * lines[index][lineIdex].Color.Y), (int)(255.999 * lines[index][lineIdex].Color.Z), (int)(255.999 * lines[index][lineIdex].Color.W)));
        // Converte GeoPolyLine2D para Polyline3D
        lines[index][lineIdex] = GeoPolyLineToPolyline3D(polyline, paint);
    }

    /// <summary>
    /// Remove uma linha do mapa.
    /// </summary>
    /// <param name="index">O índice da linha a ser removida.</param>
    public void RemoveLine(int index) => lines.RemoveAt(index);

    /// <summary>
    /// Limpa as linhas do mapa, removendo todas as polilinhas existentes.
    /// </summary>
    public void ClearLines() => lines.Clear();

    /// <summary>
    /// Appends one entry to polygons and one legend to colors, keeping the two lists the same
    /// length.
    /// </summary>
    public void AddPolygon(InformacaoShapePoligono informacaoShapePoligono)
    {
        if (informacaoShapePoligono == null) return;

        // Extrai os pontos da linha de cada ShapeLinha em informacaoShapeLinha
        IEnumerable<GeoPolygon2D> geoPolygons = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);
        IEnumerable<Sensors> sensors = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        int index = informacaoShapePoligono.Coluna switch
        {
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        // Converte a lista de GeoPolyLine2D em um array para facilitar o acesso
        GeoPolygon2D[] polygonArray = geoPolygons.ToArray();

        // Lista para armazenar os poligonos 3D convertidas
        var converted = new List<SolribexEngine.Geometry.Polygon3D>();

        // Converte o array de Sensors para um array
        Sensors[] sensorArray = sensors.ToArray();

        for (int i = 0; i < polygonArray.Length; i++)
        {
            // As for lines, the legend colours each polygon from the value of its selected column.
            var paint = informacaoShapePoligono.Legenda.GetPaint(sensorArray[i].SensorsValue[index]);
            converted.Add(GeoPolygonToPolygon3D(in polygonArray[i], paint));
        }

        // Adiciona as polilinhas convertidas à lista de linhas mapeadas
        polygons.Add(converted);
        colors.Add(informacaoShapePoligono.Legenda);
    }

    /// <summary>
    /// Replaces the entry and legend at index in place; both lists must already hold that index.
    /// </summary>
    public void SetPolygon(InformacaoShapePoligono informacaoShapePoligono, int index)
    {
        if (informacaoShapePoligono == null) return;

        // Extrai os pontos da linha de cada ShapeLinha em informacaoShapeLinha
        IEnumerable<GeoPolygon2D> geoPolygons = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);
        IEnumerable<Sensors> sensors = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        int indexColumn = informacaoShapePoligono.Coluna switch
        {
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        // Converte a lista de GeoPolyLine2D em um array para facilitar o acesso
        GeoPolygon2D[] polygonArray = geoPolygons.ToArray();

        // Converte o array de Sensors para um array
        Sensors[] sensorArray = sensors.ToArray();

        // Lista para armazenar as polilinhas 3D convertidas
        List<SolribexEngine.Geometry.Polygon3D> converted = new();

        for (int i = 0; i < polygonArray.Length; i++)
        {
            var paint = informacaoShapePoligono.Legenda.GetPaint(sensorArray[i].SensorsValue[indexColumn]);
            converted.Add(GeoPolygonToPolygon3D(in polygonArray[i], paint));
        }

        // Adiciona as polilinhas convertidas à lista de linhas mapeadas
        polygons[index] = converted;
        colors[index] = informacaoShapePoligono.Legenda;
    }

    /// <summary>
    /// Rebuilds a shape's polygons from a bare geometry list and colours all of them with the
    /// legend's paint for value 0; the parameter hides the field, so the field is reached through
    /// this.
    /// </summary>
    public void ChangePolygon(Collection<GeoPolygon2D> polygons, int index)
    {
        // Converte a coleção de GeoPolyLine2D em um array para facilitar o acesso
        GeoPolygon2D[] polygonsArray = polygons.ToArray();

        // Lista para armazenar as polilinhas 3D convertidas
        var converted = new List<SolribexEngine.Geometry.Polygon3D>();

        for (int i = 0; i < polygonsArray.Length; i++)
        {
            var paint = colors[index].GetPaint(0);
            converted.Add(GeoPolygonToPolygon3D(in polygonsArray[i], paint));
        }

        // Substitui as polilinhas existentes na lista, no índice especificado
        this.polygons[index] = converted;
    }

    /// <summary>
    /// Swaps one polygon in place and keeps its colour; GeoPolygonToPolygon3D ignores the paint
    /// size and resets alpha to 0.5.
    /// </summary>
    public void ChangePolygon(int index, GeoPolygon2D polygon, int lineIdex)
    {
        var paint = new Paint(0, new Color((int)(255.999 * polygons[index][lineIdex].Color.X), (int)(255.999 * polygons[index][lineIdex].Color.Y), (int)(255.999 * polygons[index][lineIdex].Color.Z), (int)(255.999 * polygons[index][lineIdex].Color.W)));
        // Converte GeoPolyLine2D para Polyline3D
        polygons[index][lineIdex] = GeoPolygonToPolygon3D(polygon, paint);
    }

    /// <summary>
    /// Removes the entry and its legend together so indices stay aligned; index must be valid for
    /// both lists.
    /// </summary>
    public void RemovePolygon(int index)
    {
        polygons.RemoveAt(index);
        colors.RemoveAt(index);

    }

    /// <summary>
    /// Empties both parallel lists, leaving them the same length.
    /// </summary>
    public void ClearPolygons()
    {
        polygons.Clear();
        colors.Clear();
    }

    /// <summary>
    /// Appends one polygon per telemetry geometry of the collection, whether or not the collection
    /// is visible.
    /// </summary>
    public void AddPolygonImutable(ColecaoTelemetriaContinuaResumida colecaoTelemetriaContinuaResumida)
    {
        if (colecaoTelemetriaContinuaResumida == null) return;

        for (int i = 0; i < colecaoTelemetriaContinuaResumida.Telemetrias.Count; i++)
        {
            TelemetriaContinuaResumidaGeometria telemetria = colecaoTelemetriaContinuaResumida.Telemetrias[i];
            Sensors sensors = new Sensors(telemetria.MediaSensoresSecao.Select(y => y.Valor));
            // White with alpha 255 here, but the converter fixes alpha at 0.5, so these polygons
            // are half-transparent white.
            var paint = new Paint(0, new Color(255, 255, 255, 255));

            GeoPolygon2D geometria = telemetria.Geometria;
            // A new GeoPolygon2D is built from the geometry's polyline and handed to the
            // converter.
            GeoPolygon2D polygon = new GeoPolygon2D(ref geometria.GeoPolyLine2D);
            polygonsImutables.Add(GeoPolygonToPolygon3D(in polygon, paint));
        }
    }

    /// <summary>
    /// Single-geometry form used when a Telemetrias list grows; it appends without looking at the
    /// parent's Visivel.
    /// </summary>
    public void AddPolygonImutable(TelemetriaContinuaResumidaGeometria telemetriaContinuaResumidaGeometria)
    {
        if (telemetriaContinuaResumidaGeometria == null) return;

        var paint = new Paint(0, new Color(255, 255, 255, 255));

        GeoPolygon2D geometria = telemetriaContinuaResumidaGeometria.Geometria;
        GeoPolygon2D polygon = new GeoPolygon2D(ref geometria.GeoPolyLine2D);
        polygonsImutables.Add(GeoPolygonToPolygon3D(in polygon, paint));
    }

    /// <summary>
    /// Empties the flat list; the next rebuild or add refills it.
    /// </summary>
    public void ClearPolygonsImutables() => polygonsImutables.Clear();

    /// <summary>
    /// Rebuilds the immutable polygons from the summarised continuous collections that remain and
    /// are visible.
    /// </summary>
    void RebuildPolygonsImutables()
    {
        ClearPolygonsImutables();
        // A null collection yields nothing and leaves the list empty; only collections with
        // Visivel true are added.
        foreach (var x in ColecaoDeColecaoTelemetriaContinuaResumida?.Where(c => c.Visivel) ?? [])
        {
            AddPolygonImutable(x);
        }
    }

    /// <summary>
    /// Changes only the flag's visibility; its position is kept.
    /// </summary>
    public void SetFlagVisible(bool visible)
    {
        if (!componentInitialized) return;

        scene.SetVisible(flag, visible);
    }

    /// <summary>
    /// Aplica o zoom in na camera.
    /// </summary>
    public void ZoomIn()
    {
        // The camera's script is read as the CameraController that OnInit attached.
        if (!componentInitialized) return;

        (camera.Get<SolribexEngine.Components.ScriptComponet>().behaviour as CameraController).ZoomIn();
    }

    /// <summary>
    /// Aplica o zoom out na camera.
    /// </summary>
    public void ZoomOut()
    {
        if (!componentInitialized) return;

        (camera.Get<SolribexEngine.Components.ScriptComponet>().behaviour as CameraController).ZoomOut();
    }

    /// <summary>
    /// Troca o modo de visão da câmera.
    /// </summary>
    public void ChangeView()
    {
        if (!componentInitialized) return;

        (camera.Get<SolribexEngine.Components.ScriptComponet>().behaviour as CameraController).ChangeView();
    }

    /// <summary>
    /// Seta a velocidade do trator.
    /// </summary>
    /// <param name="velocity">A velocidade a ser aplicada.</param>
    public void SetVelocity(float velocity)
    {
        // Both movable models get the same speed, scaled like geometry. From a status of 5 m/s the
        // caller passes 10, and the controllers receive 3.
        if (!componentInitialized) return;

        (genericTractor.Get<SolribexEngine.Components.ScriptComponet>().behaviour as TractorController).SetVelocity(velocity * dataScale);
        (sprayer.Get<SolribexEngine.Components.ScriptComponet>().behaviour as TractorController).SetVelocity(velocity * dataScale);
    }

    /// <summary>
    /// Seta o angulo a ser rotacionado no eixo Y.
    /// </summary>
    /// <param name="angle">O angulo em radianos.</param>
    public void SetAngleAxis(float angle)
    {
        // The angle from SetVehiclePosition goes to the tractor and sprayer only, not to the
        // arrow.
        if (!componentInitialized) return;

        (genericTractor.Get<SolribexEngine.Components.ScriptComponet>().behaviour as TractorController).SetAngleAxis(angle);
        (sprayer.Get<SolribexEngine.Components.ScriptComponet>().behaviour as TractorController).SetAngleAxis(angle);
    }

    public bool ValidateNumberOfSections(int sectionCount)
    {
        if (!componentInitialized) return false;

        // Only the sprayer is asked; its Point children received emitters in OnInit.
        return (sprayer.Get<SolribexEngine.Components.ScriptComponet>().behaviour as TractorController).ValidateNumberOfSections(sectionCount);
    }

    /// <summary>
    /// number is passed unchanged to the sprayer's controller.
    /// </summary>
    public void SetSection(int number, bool enable)
    {
        if (!componentInitialized) return;

        (sprayer.Get<SolribexEngine.Components.ScriptComponet>().behaviour as TractorController).SetSection(number, enable);
    }

    /// <summary>
    /// Muda o elemento 3D que representa o cursor do veículo.
    /// </summary>
    public void ChangeCursor()
    {
        if (!componentInitialized) return;

        // Exactly one branch runs per call: 0 shows the tractor, 1 the sprayer and 2 the arrow.
        // The arrow is the model visible after OnInit, so successive calls go tractor, sprayer,
        // arrow, tractor.
        if (currentCursor == 0)
        {
            scene.SetVisible(arrow, false);
            scene.SetVisible(genericTractor, true);
            scene.SetVisible(sprayer, false);
        }

        if (currentCursor == 1)
        {
            scene.SetVisible(arrow, false);
            scene.SetVisible(genericTractor, false);
            scene.SetVisible(sprayer, true);
        }

        if (currentCursor == 2)
        {
            scene.SetVisible(arrow, true);
            scene.SetVisible(genericTractor, false);
            scene.SetVisible(sprayer, false);
        }

        // Wraps back to 0 after 2.
        currentCursor = ((currentCursor + 1) % 3);
    }

    /// <summary>
    /// Converte uma linha geográfica (GeoPolyLine2D) para uma polilinha 3D (Polyline3D), aplicando um estilo de pintura (Paint).
    /// </summary>
    /// <param name="geoPolyLine">A linha geográfica a ser convertida.</param>
    /// <param name="paint">O estilo de pintura a ser aplicado.</param>
    /// <returns>Uma polilinha 3D convertida.</returns>
    SolribexEngine.Geometry.Polyline3D GeoPolyLineToPolyline3D(in GeoPolyLine2D geoPolyLine, Paint paint)
    {
        // One point per geographic vertex; a polyline with no vertices gives an empty array.
        Vector2[] points = new Vector2[geoPolyLine.Length];

        for (int i = 0; i < geoPolyLine.Length; i++)
        {
            // Each vertex gives UpdateReferencePositionIfNull a chance to supply the origin while
            // it is still null.
            UpdateReferencePositionIfNull(geoPolyLine[i]);

            // Without an origin the whole polyline is dropped as an empty Polyline3D, which
            // OnRender skips.
            if (currentReferencePosition == null) return new SolribexEngine.Geometry.Polyline3D();

            PositionUtm2D positionUtm2D = currentReferencePosition.ConvertGeoToUtm(geoPolyLine[i]);
            Point2DSinglePrecision point = positionUtm2D.ToMetrePoint().ToSinglePrecision();
            // Ground-plane coordinates: the first component is -north and the second -east, both
            // scaled. A vertex 10 m east and 20 m north of the origin becomes (-6, -3).
            points[i] = new Vector2(-point.Y, -point.X) * dataScale;
        }

        // Paint colour bytes become 0–1 floats: 255 gives 1.0 and 51 gives 0.2.
        Vector4 newColor = new Vector4((float)paint.Color.Red / 255, (float)paint.Color.Green / 255, (float)paint.Color.Blue / 255, (float)paint.Color.Alpha / 255);
        float thickness = paint.Size;

        // The paint size is scaled by the same factor as the geometry, so line width follows the
        // map scale.
        return new SolribexEngine.Geometry.Polyline3D(points, newColor, thickness * dataScale);
    }

    /// <summary>
    /// Converte um polígono geográfico (GeoPolygon2D) para um polígono 3D (Polygon3D), aplicando um estilo de pintura (Paint).
    /// </summary>
    /// <param name="geoPolygon">O polígono geográfico a ser convertido.</param>
    /// <param name="paint">O estilo de pintura a ser aplicado.</param>
    /// <returns>Um polígono 3D convertido.</returns>
    SolribexEngine.Geometry.Polygon3D GeoPolygonToPolygon3D(in GeoPolygon2D geoPolygon, Paint paint)
    {
        // Interleaved array with two doubles per vertex, so a triangle of 3 vertices fills 6
        // slots.
        double[] points = new double[geoPolygon.Length * 2];

        for (int i = 0; i < geoPolygon.Length; i++)
        {
            UpdateReferencePositionIfNull(geoPolygon[i]);

            // Without an origin the polygon is dropped as an empty Polygon3D.
            if (currentReferencePosition == null) return new SolribexEngine.Geometry.Polygon3D();

            PositionUtm2D positionUtm2D = currentReferencePosition.ConvertGeoToUtm(geoPolygon[i]);
            Point2DSinglePrecision point = positionUtm2D.ToMetrePoint().ToSinglePrecision();
            // Same axis swap and sign as for lines: -north first, -east second, both scaled.
            points[2 * i] = -(double)point.Y * dataScale;
            points[2 * i + 1] = -(double)point.X * dataScale;
        }

        // Alpha is fixed at 0.5 whatever the paint holds, so every polygon is half-transparent.
        Vector4 newColor = new Vector4((float)paint.Color.Red / 255, (float)paint.Color.Green / 255, (float)paint.Color.Blue / 255, 0.5f);

        return new SolribexEngine.Geometry.Polygon3D(points, newColor);
    }

    /// <summary>
    /// Inicializa a cena 3D, carregando shaders, texturas, modelos e a câmera.
    /// </summary>
    protected override void OnInit()
    {
        // Carrega os shaders e a textura das partículas
        gridShader = new SolribexEngine.Renderer.Shader(SolribexEngine.ResourceLoader.LoadText("Assets/Grid.vs"), SolribexEngine.ResourceLoader.LoadText("Assets/Grid.fs"));
        particleRenderShader = new SolribexEngine.Renderer.Shader(SolribexEngine.ResourceLoader.LoadText("Assets/ParticleRender.vs"), SolribexEngine.ResourceLoader.LoadText("Assets/ParticleRender.fs"));
        // Alongside its sources, the particle shader gets nine output names, one per particle
        // attribute it writes.
        particleShader = new SolribexEngine.Renderer.Shader(SolribexEngine.ResourceLoader.LoadText("Assets/Particle.vs"), SolribexEngine.ResourceLoader.LoadText("Assets/Particle.fs"), new List<string> { "outType", "outPosition", "outVelocity", "outLifetime", "outSize", "outLife", "outColor", "outAngularVelocity", "outRotation" });
        // One smoke texture with smooth sampling is shared by every emitter.
        particleTexture = new SolribexEngine.Renderer.Texture(SolribexEngine.ResourceLoader.LoadImage("Assets/smoke.png"), SolribexEngine.Renderer.TextureSampling.Smooth());

        scene = new SolribexEngine.Scene();
        // Bound right after creation, before any CreateEntity or Append call below.
        scene.Bind();

        // Cria a câmera com seu controlador
        camera = scene.CreateEntity("Camera");
        // The aspect is the ratio of the rounded pixel sizes; for an 800×600 control at density
        // 1.5, 1200/900 gives 1.333. OnResize later replaces this camera with one whose far plane
        // is 1000000.
        SolribexEngine.Renderer.Camera perspectiveCamera = new SolribexEngine.Renderer.PerspectiveCamera(MathF.PI / 4, (float)(Math.Round(Bounds.Width * SolribexEngine.ScreenMetrics.PixelDensity) / Math.Round(Bounds.Height * SolribexEngine.ScreenMetrics.PixelDensity)), 0.1f, 1000f);
        camera.Add(perspectiveCamera);
        // The script component is added with default values, then filled through a ref so the
        // change lands in the stored component.
        camera.Add(default(SolribexEngine.Components.ScriptComponet));
        ref var cameraScript = ref camera.Get<SolribexEngine.Components.ScriptComponet>();
        cameraScript.behaviour = new CameraController();
        cameraScript.behaviour.SetEntity(camera);
        // SetEntity comes before OnCreate, so the controller has its entity when it starts.
        cameraScript.behaviour.OnCreate();
        // OnRender reads this camera's component and transform every frame.
        scene.MainCamera = camera;

        // Carrega a seta e a vincula à câmera
        var arrowModel = SolribexEngine.ResourceLoader.LoadModel("Assets/Arrow.gltf");
        arrow = scene.Append(arrowModel);
        scene.MakeParent(arrow, camera);

        // Carrega o trator
        var tractorModel = SolribexEngine.ResourceLoader.LoadModel("Assets/Tractor.gltf");
        // Tractor and sprayer each get their own TractorController, so SetVelocity and
        // SetAngleAxis make the same call on both to keep them matching.
        genericTractor = scene.Append(tractorModel);
        genericTractor.Add(default(SolribexEngine.Components.ScriptComponet));
        ref var tractorScript = ref genericTractor.Get<SolribexEngine.Components.ScriptComponet>();
        tractorScript.behaviour = new TractorController();
        tractorScript.behaviour.SetEntity(genericTractor);
        tractorScript.behaviour.OnCreate();

        // Carrega o pulverizador
        var sprayerModel = SolribexEngine.ResourceLoader.LoadModel("Assets/Spider3000.gltf");
        sprayer = scene.Append(sprayerModel);
        sprayer.Add(default(SolribexEngine.Components.ScriptComponet));
        ref var sprayerScript = ref sprayer.Get<SolribexEngine.Components.ScriptComponet>();
        sprayerScript.behaviour = new TractorController();
        sprayerScript.behaviour.SetEntity(sprayer);
        sprayerScript.behaviour.OnCreate();

        // Adiciona os emissores de partículas nos bicos do pulverizador
        List<Arch.Core.Entity> points = scene.FindEntitiesStartsWith(sprayer, "Point");
        for (int i = 0; i < points.Count; i++)
        {
            var point = points[i];
            point.Add(default(SolribexEngine.Components.EmitterComponent));

            ref var emitterComponent = ref point.Get<SolribexEngine.Components.EmitterComponent>();
            // Each emitter is built with 50 and uses the shared texture, a white colour and a zero
            // position offset and range.
            emitterComponent.Emitter = new SolribexEngine.Renderer.Emitter(50);
            emitterComponent.Texture = particleTexture;
            emitterComponent.Color = new Vector4(1);
            emitterComponent.MinPosition = new Vector3(0);
            emitterComponent.PositionRange = new Vector3(0);
            emitterComponent.MinLife = 2f;
            emitterComponent.LifeRange = 1f;
            emitterComponent.MinVelocity = new Vector3(-0.2f, 1f, -0.2f);
            emitterComponent.VelocityRange = new Vector3(0.8f, 0.2f, 0.4f);
            emitterComponent.MinSize = 0.1f;
            emitterComponent.SizeRange = 0.03f;
            // Emitters start stopped and hidden.
            emitterComponent.Running = false;
            emitterComponent.Visible = false;

            ref var pointTransform = ref point.Get<SolribexEngine.Components.TransformComponent>();
            // A pitch of π turns each nozzle point half a turn about its X axis, so its positive-Y
            // velocity range points the other way.
            pointTransform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(0, MathF.PI, 0);
        }

        // Only tractor and sprayer are hidden, so the arrow is the initial cursor.
        scene.SetVisible(genericTractor, false);
        scene.SetVisible(sprayer, false);

        // Carrega as marcas A e B e a bandeira
        var markModel = SolribexEngine.ResourceLoader.LoadModel("Assets/Mark.gltf");
        // The same model is appended twice, giving two independent marker entities.
        markA = scene.Append(markModel);
        markB = scene.Append(markModel);
        var flagModel = SolribexEngine.ResourceLoader.LoadModel("Assets/Flag.gltf");
        flag = scene.Append(flagModel);

        scene.SetVisible(markA, false);
        scene.SetVisible(markB, false);
        scene.SetVisible(flag, false);

        // Set before the event below, so handlers of Map3DInitialized find the component ready.
        componentInitialized = true;

        emitter = new SolribexEngine.Renderer.Emitter(50);

        // The empty subscriber added in the constructor keeps this Invoke from failing when no one
        // else listens.
        Map3DInitialized.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Renderiza a cena 3D.
    /// </summary>
    protected override void OnRender()
    {
        // clear the depth and color buffer with RGBA value
        SolribexEngine.Renderer.RendererCommand.ClearBuffers(22, 22, 22, 255);

        // Desabilita o teste de profundidade antes de desenhar o grid
        SolribexEngine.Renderer.GPUContext.GL.Disable(Silk.NET.OpenGLES.EnableCap.DepthTest);

        // Desenha o grid em 3D
        // Ativa o shader do grid
        gridShader.Bind();
        // Fetched by ref once and reused for the grid uniforms and for Renderer2D.Begin.
        ref var cameraComponent = ref camera.Get<SolribexEngine.Renderer.Camera>();
        ref var cameraTransform = ref camera.Get<SolribexEngine.Components.TransformComponent>();
        // Passa as matrizes e dados necessários
        gridShader.SetMatrix4f("projectionView", cameraComponent.GetProjectionViewMatrix(cameraTransform.worldTransform));
        gridShader.SetVector4f("cameraPos", new Vector4(cameraTransform.worldTransform.Position, 1));
        // The grid is two triangles; its look comes from the shader, fed projectionView and
        // cameraPos.
        SolribexEngine.Renderer.RendererCommand.DispatchTriangles(2);
        // Desativa o shader
        gridShader.Unbind();

        // Inicializa o renderer 2D passando a câmera e a matriz de transformação de origem global
        SolribexEngine.Renderer.Renderer2D.Begin(cameraComponent, cameraTransform.worldTransform);

        // desenhar poligonos
        for (int i = 0; i < polygons.Count; i++)
        {
            for (int j = 0; j < polygons[i].Count; j++)
            {
                // Geometry dropped for lack of an origin has no vertices and is skipped; hidden
                // shapes are empty lists and never reach this check.
                if (polygons[i][j].Vertices == null) continue;
                if (polygons[i][j].Vertices.Length == 0) continue;

                SolribexEngine.Renderer.Renderer2D.DrawTriangles(polygons[i][j].Vertices);
            }
        }

        // desenhar poligonos imutaveis
        for (int i = 0; i < polygonsImutables.Count; i++)
        {
            // Telemetry polygons are drawn after the shape polygons and before lines; with depth
            // testing off, later draws cover earlier ones.
            SolribexEngine.Renderer.Renderer2D.DrawTriangles(polygonsImutables[i].Vertices);
        }

        // desenhar linhas
        for (int i = 0; i < lines.Count; i++)
        {
            // Lines come last, so they appear over both kinds of polygons.
            for (int j = 0; j < lines[i].Count; j++)
            {
                if (lines[i][j].Vertices == null) continue;
                if (lines[i][j].Vertices.Length == 0) continue;

                SolribexEngine.Renderer.Renderer2D.DrawTriangles(lines[i][j].Vertices);
            }
        }

        // Finaliza o renderer 2D
        SolribexEngine.Renderer.Renderer2D.Draw();
        // Draw flushes the batched triangles and End closes the batch before depth testing is
        // turned back on for the models.
        SolribexEngine.Renderer.Renderer2D.End();

        // Reabilita o teste de profundidade
        SolribexEngine.Renderer.GPUContext.GL.Enable(Silk.NET.OpenGLES.EnableCap.DepthTest);

        // update transform and scripts
        SolribexEngine.Systems.ScriptSystem.Update();

        // update objects to draw
        SolribexEngine.Systems.RenderSystem.Update();
    }

    /// <summary>
    /// Método chamado quando a janela é redimensionada. Recria a camera para que mantenha a proporção.
    /// </summary>
    protected override void OnResize(float width, float height)
    {
        // Rebuilt on every resize with the same 45° field of view as OnInit and a far plane of
        // 1000000; width and height are rounded after applying pixel density.
        SolribexEngine.Renderer.Camera resizedCamera = new SolribexEngine.Renderer.PerspectiveCamera(SolribexEngine.Renderer.Camera.DegreesToRadians(45), MathF.Round(width * SolribexEngine.ScreenMetrics.PixelDensity) / MathF.Round(height * SolribexEngine.ScreenMetrics.PixelDensity), 0.1f, 1000000);
        // Set replaces the camera component on the existing entity, so the CameraController script
        // stays attached.
        camera.Set(ref resizedCamera);
    }

    /// <summary>
    /// Método chamado quando o veículo se move. Atualiza a posição da seta (veículo).
    /// </summary>
    public void SetVehiclePosition(Position2D position)
    {
        // Moves the arrow, tractor and sprayer to the same spot and may update the turn angle.
        if (!componentInitialized) return;

        UpdateReferencePositionIfNull(position);

        // Without an origin the call ends before any model moves.
        if (currentReferencePosition == null) return;

        Point2DSinglePrecision point = currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

        // Calcula a posição do veículo no plano x-z
        ref var transform = ref arrow.Get<SolribexEngine.Components.TransformComponent>();
        // World position is (-north, 0, -east) in UTM metres relative to the first reference
        // point, times dataScale. For example, 10 m east and 20 m north of the reference gives
        // (-6, 0, -3) with a scale of 0.3.
        transform.localTransform.Position = new Vector3(-point.Y, 0, -point.X) * dataScale;
        // Seta a posição do trator
        transform = ref genericTractor.Get<SolribexEngine.Components.TransformComponent>();
        transform.localTransform.Position = new Vector3(-point.Y, 0, -point.X) * dataScale;
        // Seta a posição do pulverizador
        transform = ref sprayer.Get<SolribexEngine.Components.TransformComponent>();
        transform.localTransform.Position = new Vector3(-point.Y, 0, -point.X) * dataScale;

        // Stored unscaled, so the turn angle doesn't depend on dataScale.
        circularArray.Add(new Vector2(-point.Y, -point.X));

        // The angle is computed only when Enable returns true, since the first four slots of Get
        // are read below.
        if (circularArray.Enable())
        {
            var positions = circularArray.Get();
            
            // ab spans samples 0 to 1 and bc spans 2 to 3, and the angle is the turn from ab to
            // bc. For ab = (1, 0) and bc = (0, 1), AngleBetweenVectors gives π/2, so -π/2 is
            // applied.
            var ab = positions[1] - positions[0];      
            var bc = positions[3] - positions[2];

            // A repeated position gives a zero-length vector, so the cosine divides by zero and
            // the NaN check below skips the update.
            float angle = -AngleBetweenVectors(ab, bc);

            // Verifica se o ângulo não é NaN
            if (!float.IsNaN(angle)) SetAngleAxis(angle);
        }
    }

    /// <summary>
    /// Método chamado quando o veículo altera seu heading. Atualiza a orientação do veículo.
    /// </summary>
    public void SetVehicleHeading(ArcDegree heading)
    {
        if (!componentInitialized) return;

        // Rotaciona o veículo no heading atual
        ref var transform = ref arrow.Get<SolribexEngine.Components.TransformComponent>();
        // A heading in degrees becomes a yaw of π/2 minus the heading in radians: 90° gives 0, 0°
        // gives π/2 and 180° gives -π/2.
        transform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(-((float)heading.ToRadian().Value - MathF.PI / 2), 0, 0);

        transform = ref genericTractor.Get<SolribexEngine.Components.TransformComponent>();
        // All three models receive the same rotation, so whichever cursor is shown faces the same
        // way.
        transform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(-((float)heading.ToRadian().Value - MathF.PI / 2), 0, 0);

        transform = ref sprayer.Get<SolribexEngine.Components.TransformComponent>();
        transform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(-((float)heading.ToRadian().Value - MathF.PI / 2), 0, 0);
    }

    /// <summary>
    /// Seta a posição do ponto A.
    /// </summary>
    public void SetPointAPosition(Position2D position)
    {
        if (!componentInitialized) return;

        UpdateReferencePositionIfNull(position);

        if (currentReferencePosition == null) return;

        Point2DSinglePrecision point = currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

        // Seta a posição da marca
        ref var transform = ref markA.Get<SolribexEngine.Components.TransformComponent>();
        // Placed like the vehicle, at (-north, 0, -east) scaled.
        transform.localTransform.Position = new Vector3(-point.Y, 0, -point.X) * dataScale;
        // Copies the arrow's current rotation, so the marker faces the heading the vehicle had
        // when the point was set.
        transform.localTransform.Rotation = arrow.Get<SolribexEngine.Components.TransformComponent>().localTransform.Rotation;

        // Shown only after it has been placed, so the marker never appears at an old spot.
        scene.SetVisible(markA, true);
    }

    /// <summary>
    /// Seta a posição do ponto B.
    /// </summary>
    public void SetPointBPosition(Position2D position)
    {
        // Same steps as SetPointAPosition, applied to markB.
        if (!componentInitialized) return;

        UpdateReferencePositionIfNull(position);

        if (currentReferencePosition == null) return;

        Point2DSinglePrecision point = currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

        // Seta a posição da marca
        ref var transform = ref markB.Get<SolribexEngine.Components.TransformComponent>();
        transform.localTransform.Position = new Vector3(-point.Y, 0, -point.X) * dataScale;
        transform.localTransform.Rotation = arrow.Get<SolribexEngine.Components.TransformComponent>().localTransform.Rotation;

        scene.SetVisible(markB, true);
    }

    /// <summary>
    /// Seta a posição da bandeira.
    /// </summary>
    public void SetFlagPosition(Position2D position)
    {
        // There is one flag entity, so each call moves it and the last call wins.
        if (!componentInitialized) return;

        UpdateReferencePositionIfNull(position);

        if (currentReferencePosition == null) return;

        Point2DSinglePrecision point = currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

        // Seta a posição da marca
        ref var transform = ref flag.Get<SolribexEngine.Components.TransformComponent>();
        transform.localTransform.Position = new Vector3(-point.Y, 0, -point.X) * dataScale;
        transform.localTransform.Rotation = arrow.Get<SolribexEngine.Components.TransformComponent>().localTransform.Rotation;

        // Shown here whatever the owning group's Visivel value is.
        scene.SetVisible(flag, true);
    }

    /// <summary>
    /// Oculta a marca do ponto A.
    /// </summary>
    public void ClearPointA()
    {
        // Hides marker A without moving it; the next SetPointAPosition places and shows it again.
        if (!componentInitialized) return;

        scene.SetVisible(markA, false);
    }

    /// <summary>
    /// Oculta a marca do ponto B.
    /// </summary>
    public void ClearPointB()
    {
        // Hides marker B without moving it; the next SetPointBPosition places and shows it again.
        if (!componentInitialized) return;

        scene.SetVisible(markB, false);
    }

    /// <summary>
    /// Oculta a bandeira.
    /// </summary>
    public void ClearFlag()
    {
        // Hides the flag without moving it; the next SetFlagPosition places and shows it again.
        if (!componentInitialized) return;

        scene.SetVisible(flag, false);
    }

    #region Math

    /// <summary>
    /// Calcula o ângulo entre dois vetores bidimensionais (Vector2).
    /// </summary>
    /// <param name="vector1">O primeiro vetor.</param>
    /// <param name="vector2">O segundo vetor.</param>
    /// <returns>O ângulo entre os dois vetores em radianos.</returns>
    float AngleBetweenVectors(Vector2 vector1, Vector2 vector2)
    {
        // Calcula o produto escalar entre os dois vetores
        float dotProduct = Vector2.Dot(vector1, vector2);
        // Calcula o produto dos comprimentos dos dois vetores
        float lengthsProduct = vector1.Length() * vector2.Length();
        // Calcula o cosseno do ângulo entre os dois vetores
        float cosineAngle = dotProduct / lengthsProduct;
        // Calcula o ângulo entre os dois vetores usando a função inversa do cosseno (arccos)
        float angle = (float)Math.Acos(cosineAngle);

        // Acos returns a value in 0..π only, so the sign of the turn is taken from the cross
        // product: negative when vector2 turns clockwise from vector1. If rounding pushes the
        // cosine outside [-1, 1], the result is NaN.
        return vector1.X * vector2.Y - vector1.Y * vector2.X < 0 ? -angle : angle;
    }
    #endregion

    #endregion
}
