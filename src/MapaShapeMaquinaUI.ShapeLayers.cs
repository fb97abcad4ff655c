/*
 * Turns shape records of points, lines and polygons into map layers, and keeps map drawings in
 * step with two observable collections. For each shape kind, it takes the geometry and five column
 * values from every feature and maps the selected column to a zero-based index. That data goes to
 * MapaComponent as either a KdTree layer or a mutable layer. Alarm flag groups have their
 * alarm-list and property events re-subscribed when added, and their flags redrawn from the
 * remaining groups when removed. Telemetry collections are subscribed and drawn when added, and
 * their point layers are cleared by identity when removed.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Presentation.View.Components.Maquina.MapaShape;
using Solribex.Presentation.View.Components.Relatorio;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// Builds a point layer. existingIndex defaults to -1 and is passed to MapaComponent unchanged,
    /// along with the legend and visibility taken from the record.
    /// </summary>
    private void CriarInformacaoShapePonto(InformacaoShapePonto informacaoShapePonto, int existingIndex = -1)
    {
        // Both projections are lazy and are enumerated over the same Pontos sequence when spread
        // into arrays below, so geometry i and column set i describe the same feature.
        var ponto = informacaoShapePonto.Pontos.Select(x => x.Ponto);
        // Each feature's values are packed in the fixed order Coluna1 to Coluna5, so their
        // positions are 0 to 4 and line up with the index computed next.
        var columns = informacaoShapePonto.Pontos.Select(x => new Relatorio.Sensors([x.Coluna1, x.Coluna2,  x.Coluna3, x.Coluna4, x.Coluna5]));
        // Maps the selected column to its position in each Sensors array. For example, Coluna3
        // gives 2, which picks the third packed value. Coluna1 and any unlisted value fall to 0.
        var valor = informacaoShapePonto.Coluna switch
        {
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna2 => 1,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna3 => 2,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna4 => 3,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna5 => 4,
            _ => 0
        };

        // The ponto and columns arrays have equal length, one entry per element of Pontos.
        MapaComponent.CriarLayerShapePontosKdTree([.. ponto], [.. columns], informacaoShapePonto.Legenda, valor, false, existingIndex, informacaoShapePonto.Visivel);
    }

    /// <summary>
    /// Same derivation as the point version, applied to each element of Linhas and sent to the
    /// KdTree polyline layer.
    /// </summary>
    private void CriarInformacaoShapeLinha(InformacaoShapeLinha informacaoShapeLinha, int existingIndex = -1)
    {
        var linha = informacaoShapeLinha.Linhas.Select(x => x.Linha);
        var columns = informacaoShapeLinha.Linhas.Select(x => new Relatorio.Sensors([x.Coluna1, x.Coluna2,  x.Coluna3, x.Coluna4, x.Coluna5]));
        var valor = informacaoShapeLinha.Coluna switch
        {
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna2 => 1,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna3 => 2,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna4 => 3,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna5 => 4,
            _ => 0
        };
        // The literal false and existingIndex pass through unchanged, as in the point and polygon
        // versions.
        MapaComponent.CriarLayerShapePolyLineKdTree([.. linha], [.. columns], informacaoShapeLinha.Legenda, valor, false, existingIndex, informacaoShapeLinha.Visivel);
    }

    /// <summary>
    /// Same derivation again, taken from Poligonos and sent to the KdTree polygon layer.
    /// </summary>
    private void CriarInformacaoShapePoligono(InformacaoShapePoligono informacaoShapePoligono, int existingIndex = -1)
    {
        var poligono = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);
        var columns = informacaoShapePoligono.Poligonos.Select(x => new Relatorio.Sensors([x.Coluna1, x.Coluna2,  x.Coluna3, x.Coluna4, x.Coluna5]));
        var valor = informacaoShapePoligono.Coluna switch
        {
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna2 => 1,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna3 => 2,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna4 => 3,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna5 => 4,
            _ => 0
        };

        MapaComponent.CriarLayerShapePolygonosKdTree([.. poligono], [.. columns], informacaoShapePoligono.Legenda, valor, false, existingIndex, informacaoShapePoligono.Visivel);
    }
    /// <summary>
    /// Repeats the point derivation exactly, but hands the arrays to the mutable point layer
    /// instead of the KdTree one. A change to the column mapping has to be repeated in all six
    /// builders.
    /// </summary>
    private void CriarInformacaoPontoMutable(InformacaoShapePonto informacaoShapePonto, int existingIndex = -1)
    {
        var ponto = informacaoShapePonto.Pontos.Select(x => x.Ponto);
        var columns = informacaoShapePonto.Pontos.Select(x => new Relatorio.Sensors([x.Coluna1, x.Coluna2,  x.Coluna3, x.Coluna4, x.Coluna5]));
        var valor = informacaoShapePonto.Coluna switch
        {
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna2 => 1,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna3 => 2,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna4 => 3,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna5 => 4,
            _ => 0
        };

        MapaComponent.CriarLayerPontosMutable([.. ponto], [.. columns], informacaoShapePonto.Legenda, valor, false, existingIndex, informacaoShapePonto.Visivel);
    }

    /// <summary>
    /// Mutable counterpart of the line builder, with the same array pairing and column index.
    /// </summary>
    private void CriarInformacaoLinhaMutable(InformacaoShapeLinha informacaoShapeLinha, int existingIndex = -1)
    {
        var linha = informacaoShapeLinha.Linhas.Select(x => x.Linha);
        var columns = informacaoShapeLinha.Linhas.Select(x => new Relatorio.Sensors([x.Coluna1, x.Coluna2,  x.Coluna3, x.Coluna4, x.Coluna5]));
        var valor = informacaoShapeLinha.Coluna switch
        {
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna2 => 1,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna3 => 2,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna4 => 3,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna5 => 4,
            _ => 0
        };
        MapaComponent.CriarLayerPolyLineMutable([.. linha], [.. columns], informacaoShapeLinha.Legenda, valor, false, existingIndex, informacaoShapeLinha.Visivel);
    }

    /// <summary>
    /// Mutable counterpart of the polygon builder, with the same array pairing and column index.
    /// </summary>
    private void CriarInformacaoPoligonoMutable(InformacaoShapePoligono informacaoShapePoligono, int existingIndex = -1)
    {
        var poligono = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);
        var columns = informacaoShapePoligono.Poligonos.Select(x => new Relatorio.Sensors([x.Coluna1, x.Coluna2,  x.Coluna3, x.Coluna4, x.Coluna5]));
        var valor = informacaoShapePoligono.Coluna switch
        {
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna2 => 1,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna3 => 2,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna4 => 3,
            Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada.Coluna5 => 4,
            _ => 0
        };

        MapaComponent.CriarLayerPolygonosMutable([.. poligono], [.. columns], informacaoShapePoligono.Legenda, valor, false, existingIndex, informacaoShapePoligono.Visivel);
    }

    /// <summary>
    /// This and the next two helpers only forward to MapaComponent, passing invalidateDraw through
    /// as given.
    /// </summary>
    private void ClearPontosPrimitivesMutable(bool invalidateDraw)
    {
        MapaComponent.ClearPontosPrimitivesMutable(invalidateDraw);
    }

    private void ClearPolyLinePrimitivesMutable(bool invalidateDraw)
    {
        MapaComponent.ClearPolyLinePrimitivesMutable(invalidateDraw);
    }

    private void ClearPolygonoPrimitivesMutable(bool invalidateDraw)
    {
        MapaComponent.ClearPolygonoPrimitivesMutable(invalidateDraw);
    }

    /// <summary>
    /// Keeps flag images in sync with Bandeiras. Only Add, Remove and Reset change anything;
    /// Replace and Move reach the default branch and are ignored.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void Bandeiras_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // An Add event without NewItems is ignored rather than failing in the loop.
                if (e.NewItems is not {} newItems)
                {
                    break;
                }

                foreach (ColecaoApontamentoAlarmeResumido bandeira in newItems)
                {
                    // Detaching before attaching means a group that is added again gets only one
                    // subscription of each handler. Removing a handler that was never attached
                    // does nothing.
                    bandeira.Alarmes.CollectionChanged -= BandeirasAlarmes_CollectionChanged;
                    bandeira.PropertyChanged -= Bandeiras_PropertyChanged;

                    bandeira.Alarmes.CollectionChanged += BandeirasAlarmes_CollectionChanged;
                    bandeira.PropertyChanged += Bandeiras_PropertyChanged;

                    // Alarms already inside a newly added group are drawn here. Alarms added to
                    // that group later reach BandeirasAlarmes_CollectionChanged through the
                    // subscription above.
                    foreach (ApontamentoAlarmeResumido alarme in bandeira.Alarmes)
                    {
                        AddBandeira(alarme);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // The removed bandeiras are detached, and only the flags of those left are drawn.
                foreach (ColecaoApontamentoAlarmeResumido bandeira in e.OldItems!)
                {
                    bandeira.Alarmes.CollectionChanged -= BandeirasAlarmes_CollectionChanged;
                    bandeira.PropertyChanged -= Bandeiras_PropertyChanged;
                }
                // Redrawing from Bandeiras relies on the collection already lacking the removed
                // groups when this event is raised, as ObservableCollection does.
                ClearAllImages();
                foreach (ApontamentoAlarmeResumido alarme in Bandeiras.SelectMany(x => x.Alarmes))
                {
                    AddBandeira(alarme);
                }
                break;
            // Reset clears the images and draws nothing back.
            case NotifyCollectionChangedAction.Reset:
                ClearAllImages();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Keeps telemetry point layers in sync with the observed collection. Replace and Move are
    /// deliberately left as no-ops.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void ColecaoTelemetriaPontualResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // As with flags, an Add event without NewItems is skipped.
                if (e.NewItems is not { } newItems)
                {
                    break;
                }

                foreach (ColecaoTelemetriaPontualResumida item in newItems)
                {
                    // Detaching first keeps one TelemetriaPontualResumida_PropertyChanged
                    // subscription per item, even if the item is added more than once.
                    item.PropertyChanged -= TelemetriaPontualResumida_PropertyChanged;
                    item.PropertyChanged += TelemetriaPontualResumida_PropertyChanged;

                    // Each added collection is drawn immediately, so its layer exists before any
                    // later removal looks up its index.
                    CriarTelemetriaPontualResumida(item);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                // NewItems and OldItems are copied into typed collections so they can be compared.
                // For a plain Remove, NewItems is normally null, so every old item is cleared.
                var newItemsColection = new Collection<ColecaoTelemetriaPontualResumida>();
                if (e.NewItems is not null)
                {
                    foreach (ColecaoTelemetriaPontualResumida item in e.NewItems)
                    {
                        newItemsColection.Add(item);
                    }
                }

                var oldItems = new Collection<ColecaoTelemetriaPontualResumida>();
                if (e.OldItems is not null)
                {
                    foreach (ColecaoTelemetriaPontualResumida item in e.OldItems)
                    {
                        oldItems.Add(item);
                    }
                }

                // Except yields distinct items, using the items' default equality. An item that
                // also appears among the new items keeps its layer.
                foreach (ColecaoTelemetriaPontualResumida item in oldItems.Except(newItemsColection))
                {
                    // The dictionary indexer throws KeyNotFoundException if an item's Identidade
                    // was never registered with a layer index.
                    ClearSpecificLayerPontosArray(MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary[item.Identidade]);
                }

                break;
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset drops every point array primitive and passes true for the redraw flag,
                // instead of clearing layers one identity at a time.
                ClearPontosArrayPrimitives(true);
                break;
            default:
                break;
        }
    }

}
