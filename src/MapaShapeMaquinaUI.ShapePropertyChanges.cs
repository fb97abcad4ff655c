/*
 * Property-changed callbacks for the machine map control react when one of its bound collections
 * or settings is replaced as a whole. Each collection callback moves its collection-level
 * CollectionChanged handler from the old collection to the new one. It then detaches per-item
 * handlers from the old items and attaches them to the new items. Finally it clears what the map
 * drew and draws every item of the new collection again. Per-item shape handlers come from
 * factories that take the item's position or identity, so a later removal succeeds only if the
 * factory hands back a delegate equal to the one that was added.
 */
using System.Collections.ObjectModel;
using Avalonia;
using System.Collections.Specialized;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Presentation.View.Components.Avalonia;
using Solribex.Presentation.View.Components.Maquina.MapaShape;


namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
	/// <summary>
	/// Empties the layer of each group of a replaced collection, found by the group's identity.
	/// </summary>
	private void ClearLayers(IEnumerable<Colecao>? colecoes, Dictionary<Guid, int> indexes, Action<int> clearSpecificLayer)
	{
		// A null collection counts as empty, and a group whose Identidade has no entry in indexes
		// is skipped, so no layer is cleared for it.
		foreach (var colecao in colecoes ?? [])
			if (indexes.TryGetValue(colecao.Identidade, out int index)) clearSpecificLayer(index);
	}

	/// <summary>
	/// Rebinds the telemetry report when the whole outer collection is replaced. Each item needs
	/// two subscriptions, one to its Telemetrias list and one to the item itself, and both are
	/// taken off the old items before the new items are subscribed.
	/// </summary>
	private static void ColecaoDeColecaoTelemetriaContinuaResumidaRelatorioPropertyChanged(
		MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newTelemetriasContinua = (ObservableCollection<ColecaoTelemetriaContinuaResumida>?)e.NewValue;
		var oldTelemetriasContinua = (ObservableCollection<ColecaoTelemetriaContinuaResumida>?)e.OldValue;

		// An ObservableCollection always implements INotifyCollectionChanged, so this pattern
		// match only filters out null.
		if (oldTelemetriasContinua is INotifyCollectionChanged onotifyOld)
		{
			onotifyOld.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaContinuaResumidaRelatorio_CollectionChanged;
		}

		if (newTelemetriasContinua is INotifyCollectionChanged onotifyNew)
		{
			onotifyNew.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaContinuaResumidaRelatorio_CollectionChanged;
		}

		// Telemetrias is cast directly, so an item whose list does not implement
		// INotifyCollectionChanged throws InvalidCastException here.
		if (oldTelemetriasContinua != null)
		{
			foreach (var telemetriaContinuaResumida in oldTelemetriasContinua)
			{
				((INotifyCollectionChanged)telemetriaContinuaResumida.Telemetrias).CollectionChanged -= mapaShapeMaquinaUi.TelemetriaContinuaResumidaRelatorio_CollectionChanged;
				telemetriaContinuaResumida.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaContinuaResumidaRelatorio_PropertyChanged;
			}
		}

		// Without these per-item subscriptions, changes inside an item after the swap would not
		// reach the map.
		if (newTelemetriasContinua != null)
		{
			foreach (var telemetriaContinuaResumida in newTelemetriasContinua)
			{
				((INotifyCollectionChanged)telemetriaContinuaResumida.Telemetrias).CollectionChanged += mapaShapeMaquinaUi.TelemetriaContinuaResumidaRelatorio_CollectionChanged;
				telemetriaContinuaResumida.PropertyChanged += mapaShapeMaquinaUi.TelemetriaContinuaResumidaRelatorio_PropertyChanged;
			}
		}

		// The old collection's layers are emptied before the new one is drawn.
		mapaShapeMaquinaUi.ClearLayers(oldTelemetriasContinua, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolygonResumido);

		// This reads the report property rather than e.NewValue; both hold the same value once the
		// change is raised. Tracks are created for each item.
		if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio == null)
			mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolygonArrayPrimitives(true);
		else
			foreach (var telemetriaContinuaResumida in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio)
				mapaShapeMaquinaUi.CriarTelemetriaContinuaResumida(telemetriaContinuaResumida);
	}
	/// <summary>
	/// Rebuilds the vehicle markers when the Veiculos collection is replaced, and keeps
	/// SelectedVehicle consistent with the new collection.
	/// </summary>
	private static void VeiculosPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newVeiculos = (ObservableCollection<DispositivoTrabalhando>?)e.NewValue;
		var oldVeiculos = (ObservableCollection<DispositivoTrabalhando>?)e.OldValue;

		if (oldVeiculos is INotifyCollectionChanged onotifyOld)
		{
			onotifyOld.CollectionChanged -= mapaShapeMaquinaUi.Veiculos_CollectionChanged;
		}

		if (newVeiculos is INotifyCollectionChanged onotifyNew)
		{
			onotifyNew.CollectionChanged += mapaShapeMaquinaUi.Veiculos_CollectionChanged;
		}

		// The old collection's vehicles are cleared before the new ones are added.
		mapaShapeMaquinaUi.ClearAllVehicles();
		// A null collection leaves no markers, so the selection is cleared as well.
		if (mapaShapeMaquinaUi.Veiculos == null)
		{
			mapaShapeMaquinaUi.SelectedVehicle = null;
		}
		else
		{
			// A selection that is not in the new collection is dropped.
			if (mapaShapeMaquinaUi.SelectedVehicle != null && !mapaShapeMaquinaUi.Veiculos.Contains(mapaShapeMaquinaUi.SelectedVehicle))
				mapaShapeMaquinaUi.SelectedVehicle = null;
			// Example: if the selection is S and the new list is [A, S, B], S is kept and stays
			// selected through the loop. If the new list is [A, B], S was cleared above, so A
			// becomes selected on the first pass and stays selected after that. If the new list is
			// empty, the loop does not run and SelectedVehicle stays null.
			foreach (var veiculo in mapaShapeMaquinaUi.Veiculos)
			{
				// Each vehicle is added in collection order, so the markers follow the order of
				// the new collection.
				mapaShapeMaquinaUi.AddVehicle(veiculo);
				// Only the first vehicle is selected, and only when nothing was selected before.
				mapaShapeMaquinaUi.SelectedVehicle = mapaShapeMaquinaUi.SelectedVehicle ?? veiculo;
			}
			// A kept selection is selected again on the rebuilt map.
			mapaShapeMaquinaUi.SetSelectedVehicle();
		}
	}

	/// <summary>
	/// Rebuilds the implements when the Implements collection is replaced. It keeps one
	/// collection-level handler plus one Secoes handler for each implement, keyed by that
	/// implement's Identidade.
	/// </summary>
	private static void ImplementsPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newImplements = (ObservableCollection<Controlador>?)e.NewValue;
		var oldImplements = (ObservableCollection<Controlador>?)e.OldValue;

		// The Secoes handlers of the old implements are detached inside this block, so they are
		// detached whenever the old collection is non-null.
		if (oldImplements is INotifyCollectionChanged onotifyOld)
		{
			onotifyOld.CollectionChanged -= mapaShapeMaquinaUi.Implements_CollectionChanged;
			foreach (var implemento in oldImplements)
				((INotifyCollectionChanged)implemento.Secoes).CollectionChanged -= mapaShapeMaquinaUi.OnSecoesControlador_CollectionChanged(implemento.Identidade);
		}

		if (newImplements is INotifyCollectionChanged onotifyNew)
		{
			onotifyNew.CollectionChanged += mapaShapeMaquinaUi.Implements_CollectionChanged;
		}

		// Clearing drops the drawn implements, their index map and the current index, so
		// AddImplement below starts from an empty state.
		mapaShapeMaquinaUi.ClearAllImplements();
		
		// When the new collection is null, the map is left empty after the clear and no implement
		// handlers remain attached.
		if (mapaShapeMaquinaUi.Implements == null)
		{
		}
		else
		{
			foreach (var implemento in mapaShapeMaquinaUi.Implements)
			{
				// Each implement's Secoes handler comes from a factory keyed by Identidade, which
				// returns the same delegate for the same Identidade, so "-=" before "+=" prevents a
				// double subscription.
				mapaShapeMaquinaUi.AddImplement(implemento);
				((INotifyCollectionChanged)implemento.Secoes).CollectionChanged -= mapaShapeMaquinaUi.OnSecoesControlador_CollectionChanged(implemento.Identidade);
				((INotifyCollectionChanged)implemento.Secoes).CollectionChanged += mapaShapeMaquinaUi.OnSecoesControlador_CollectionChanged(implemento.Identidade);
			}
		}
	}

	/// <summary>
	/// Rebinds the point shapes when their collection is replaced. Each item gets a Pontos handler
	/// and a PropertyChanged handler, both built from the item's position in the collection.
	/// </summary>
	private static void ColecaoDeInformacaoShapePontoPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newColecaoPonto = (ObservableCollection<InformacaoShapePonto>?)e.NewValue;
		var oldColecaoPonto = (ObservableCollection<InformacaoShapePonto>?)e.OldValue;

		if (oldColecaoPonto != null)
		{
			((INotifyCollectionChanged)oldColecaoPonto).CollectionChanged -= mapaShapeMaquinaUi.ColecaoInformacaoShapePonto_CollectionChanged;
		}

		if (newColecaoPonto != null)
		{
			((INotifyCollectionChanged)newColecaoPonto).CollectionChanged += mapaShapeMaquinaUi.ColecaoInformacaoShapePonto_CollectionChanged;
		}

		if (oldColecaoPonto != null)
		{
			// The old handlers are looked up by the same positions they were added with. For
			// example, the item at index 2 is detached with the delegates the factories return for
			// 2. If the old collection was reordered after subscribing, the delegate for an item's
			// new position may not be the one it was given, and the removal would find nothing.
			for (var index = 0; index < oldColecaoPonto.Count; index++)
			{
				var informacaoShapePonto = oldColecaoPonto[index];
				((INotifyCollectionChanged)informacaoShapePonto.Pontos).CollectionChanged -= mapaShapeMaquinaUi.InformacaoShapePonto_CollectionChanged(index);
				informacaoShapePonto.PropertyChanged -= mapaShapeMaquinaUi.InformacaoShapePonto_PropertyChanged(index);
			}
		}

		if (newColecaoPonto != null)
		{
			// Positions are taken at swap time. A handler built for index i stays attached to that
			// item even if the item later moves to another position.
			for (var index = 0; index < newColecaoPonto.Count; index++)
			{
				var informacaoShapePonto = newColecaoPonto[index];
				((INotifyCollectionChanged)informacaoShapePonto.Pontos).CollectionChanged += mapaShapeMaquinaUi.InformacaoShapePonto_CollectionChanged(index);
				informacaoShapePonto.PropertyChanged += mapaShapeMaquinaUi.InformacaoShapePonto_PropertyChanged(index);
			}			
		}

		// A null collection clears the point primitives. A non-null collection is drawn item by
		// item, and no clear is called first on this path.
		if (mapaShapeMaquinaUi.ColecaoDeInformacaoShapePonto == null)
			mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosPrimitives(false);
		else
			foreach (var informacaoShapePonto in mapaShapeMaquinaUi.ColecaoDeInformacaoShapePonto)
				mapaShapeMaquinaUi.CriarInformacaoShapePonto(informacaoShapePonto, -1);
	}

	/// <summary>
	/// Works the same way as the point callback, but for line shapes: it uses each item's Linhas
	/// list and the line handlers keyed by position.
	/// </summary>
	private static void ColecaoDeInformacaoShapeLinhaPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newColecaoLinha = (ObservableCollection<InformacaoShapeLinha>?)e.NewValue;
		var oldColecaoLinha = (ObservableCollection<InformacaoShapeLinha>?)e.OldValue;

		if (oldColecaoLinha != null)
		{
			((INotifyCollectionChanged)oldColecaoLinha).CollectionChanged -= mapaShapeMaquinaUi.ColecaoInformacaoShapeLinha_CollectionChanged;
		}

		if (newColecaoLinha != null)
		{
			((INotifyCollectionChanged)newColecaoLinha).CollectionChanged += mapaShapeMaquinaUi.ColecaoInformacaoShapeLinha_CollectionChanged;
		}

		if (oldColecaoLinha != null)
		{
			// Detaches using the index-keyed factories for the old positions, mirroring the attach
			// loop below.
			for (var index = 0; index < oldColecaoLinha.Count; index++)
			{
				var oldInformacaoShapeLinha = oldColecaoLinha[index];
				((INotifyCollectionChanged)oldInformacaoShapeLinha.Linhas).CollectionChanged -= mapaShapeMaquinaUi.InformacaoShapeLinha_CollectionChanged(index);
				oldInformacaoShapeLinha.PropertyChanged -= mapaShapeMaquinaUi.InformacaoShapeLinha_PropertyChanged(index);
			}
		}

		if (newColecaoLinha != null)
		{
			for (var index = 0; index < newColecaoLinha.Count; index++)
			{
				var newInformacaoShapeLinha = newColecaoLinha[index];
				((INotifyCollectionChanged)newInformacaoShapeLinha.Linhas).CollectionChanged += mapaShapeMaquinaUi.InformacaoShapeLinha_CollectionChanged(index);
				newInformacaoShapeLinha.PropertyChanged += mapaShapeMaquinaUi.InformacaoShapeLinha_PropertyChanged(index);
			}
		}

		// A null collection clears the polyline primitives with false. Otherwise each line item is
		// drawn in collection order.
		if (mapaShapeMaquinaUi.ColecaoDeInformacaoShapeLinha == null)
			mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolyLinePrimitives(false);
		else
			foreach (var informacaoShapeLinha in mapaShapeMaquinaUi.ColecaoDeInformacaoShapeLinha)
				mapaShapeMaquinaUi.CriarInformacaoShapeLinha(informacaoShapeLinha, -1);
	}

	/// <summary>
	/// Works the same way as the point and line callbacks, but for polygon shapes, using each
	/// item's Poligonos list.
	/// </summary>
	private static void ColecaoDeInformacaoShapePoligonoPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newColecaoPoligono = (ObservableCollection<InformacaoShapePoligono>?)e.NewValue;
		var oldColecaoPoligono = (ObservableCollection<InformacaoShapePoligono>?)e.OldValue;

		if (oldColecaoPoligono != null)
		{
			((INotifyCollectionChanged)oldColecaoPoligono).CollectionChanged -= mapaShapeMaquinaUi.ColecaoInformacaoShapePoligono_CollectionChanged;
		}

		if (newColecaoPoligono != null)
		{
			((INotifyCollectionChanged)newColecaoPoligono).CollectionChanged += mapaShapeMaquinaUi.ColecaoInformacaoShapePoligono_CollectionChanged;
		}

		if (oldColecaoPoligono != null)
		{
			for (var index = 0; index < oldColecaoPoligono.Count; index++)
			{
				var informacaoShapePoligono = oldColecaoPoligono[index];
				((INotifyCollectionChanged)informacaoShapePoligono.Poligonos).CollectionChanged -= mapaShapeMaquinaUi.InformacaoShapePoligono_CollectionChanged(index);
				informacaoShapePoligono.PropertyChanged -= mapaShapeMaquinaUi.InformacaoShapePoligono_PropertyChanged(index);
			}
		}

		if (newColecaoPoligono != null)
		{
			for (var index = 0; index < newColecaoPoligono.Count; index++)
			{
				var informacaoShapePoligono = newColecaoPoligono[index];
				((INotifyCollectionChanged)informacaoShapePoligono.Poligonos).CollectionChanged += mapaShapeMaquinaUi.InformacaoShapePoligono_CollectionChanged(index);
				informacaoShapePoligono.PropertyChanged += mapaShapeMaquinaUi.InformacaoShapePoligono_PropertyChanged(index);
			}
		}

		// A null collection clears the polygon primitives with false. Otherwise each polygon item
		// is drawn in collection order.
		if (mapaShapeMaquinaUi.ColecaoDeInformacaoShapePoligono == null)
			mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolygonoPrimitives(false);
		else
			foreach (var informacaoShapePoligono in mapaShapeMaquinaUi.ColecaoDeInformacaoShapePoligono)
				mapaShapeMaquinaUi.CriarInformacaoShapePoligono(informacaoShapePoligono, -1);
	}

	/// <summary>
	/// The mutable variant of the point callback. It has its own collection-level handler and its
	/// own index-keyed item handlers, separate from the non-mutable points, so the two sets never
	/// detach each other.
	/// </summary>
	private static void ColecaoDeInformacaoPontoMutablePropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newColecaoPonto = (ObservableCollection<InformacaoShapePonto>?)e.NewValue;
		var oldColecaoPonto = (ObservableCollection<InformacaoShapePonto>?)e.OldValue;

		if (oldColecaoPonto != null)
		{
			((INotifyCollectionChanged)oldColecaoPonto).CollectionChanged -= mapaShapeMaquinaUi.ColecaoInformacaoShapePontoMutable_CollectionChanged;
		}

		if (newColecaoPonto != null)
		{
			((INotifyCollectionChanged)newColecaoPonto).CollectionChanged += mapaShapeMaquinaUi.ColecaoInformacaoShapePontoMutable_CollectionChanged;
		}

		if (oldColecaoPonto != null)
		{
			for (var index = 0; index < oldColecaoPonto.Count; index++)
			{
				var informacaoShapePonto = oldColecaoPonto[index];
				((INotifyCollectionChanged)informacaoShapePonto.Pontos).CollectionChanged -= mapaShapeMaquinaUi.InformacaoShapePontoMutable_CollectionChanged(index);
				informacaoShapePonto.PropertyChanged -= mapaShapeMaquinaUi.InformacaoShapePontoMutable_PropertyChanged(index);
			}
		}

		if (newColecaoPonto != null)
		{
			for (var index = 0; index < newColecaoPonto.Count; index++)
			{
				var informacaoShapePonto = newColecaoPonto[index];
				((INotifyCollectionChanged)informacaoShapePonto.Pontos).CollectionChanged += mapaShapeMaquinaUi.InformacaoShapePontoMutable_CollectionChanged(index);
				informacaoShapePonto.PropertyChanged += mapaShapeMaquinaUi.InformacaoShapePontoMutable_PropertyChanged(index);
			}
		}

		// Unlike the non-mutable callbacks, this one always clears before drawing. It passes true
		// when the collection becomes null and false when it is about to be redrawn.
		if (mapaShapeMaquinaUi.ColecaoDeInformacaoShapePontoMutable == null)
			mapaShapeMaquinaUi.ClearPontosPrimitivesMutable(true);
		else
		{
			mapaShapeMaquinaUi.ClearPontosPrimitivesMutable(false);

			foreach (var informacaoShapePonto in mapaShapeMaquinaUi.ColecaoDeInformacaoShapePontoMutable)
			{
				mapaShapeMaquinaUi.CriarInformacaoPontoMutable(informacaoShapePonto, -1);
			}
		}
	}

	/// <summary>
	/// The mutable variant of the line callback, with its own handlers keyed by each item's
	/// position in the new collection.
	/// </summary>
	private static void ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newColecaoLinha = (ObservableCollection<InformacaoShapeLinha>?)e.NewValue;
		var oldColecaoLinha = (ObservableCollection<InformacaoShapeLinha>?)e.OldValue;

		if (oldColecaoLinha != null)
		{
			((INotifyCollectionChanged)oldColecaoLinha).CollectionChanged -= mapaShapeMaquinaUi.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
		}

		if (newColecaoLinha != null)
		{
			((INotifyCollectionChanged)newColecaoLinha).CollectionChanged += mapaShapeMaquinaUi.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
		}

		if (oldColecaoLinha != null)
		{
			for (var index = 0; index < oldColecaoLinha.Count; index++)
			{
				var oldInformacaoShapeLinha = oldColecaoLinha[index];
				((INotifyCollectionChanged)oldInformacaoShapeLinha.Linhas).CollectionChanged -= mapaShapeMaquinaUi.InformacaoShapeLinhaMutable_CollectionChanged(index);
				oldInformacaoShapeLinha.PropertyChanged -= mapaShapeMaquinaUi.InformacaoShapeLinhaMutable_PropertyChanged(index);
			}
		}

		if (newColecaoLinha != null)
		{
			for (var index = 0; index < newColecaoLinha.Count; index++)
			{
				var newInformacaoShapeLinha = newColecaoLinha[index];
				((INotifyCollectionChanged)newInformacaoShapeLinha.Linhas).CollectionChanged += mapaShapeMaquinaUi.InformacaoShapeLinhaMutable_CollectionChanged(index);
				newInformacaoShapeLinha.PropertyChanged += mapaShapeMaquinaUi.InformacaoShapeLinhaMutable_PropertyChanged(index);
			}
		}

		// Clears with true when the collection is gone. Otherwise it clears with false and then
		// redraws every mutable line.
		if (mapaShapeMaquinaUi.ColecaoDeInformacaoShapeLinhaMutable == null)
			mapaShapeMaquinaUi.ClearPolyLinePrimitivesMutable(true);
		else
		{
			mapaShapeMaquinaUi.ClearPolyLinePrimitivesMutable(false);

			foreach (var informacaoShapeLinha in mapaShapeMaquinaUi.ColecaoDeInformacaoShapeLinhaMutable)
			{
				mapaShapeMaquinaUi.CriarInformacaoLinhaMutable(informacaoShapeLinha, -1);
			}
		}
	}

	/// <summary>
	/// The mutable variant of the polygon callback, with the same subscribe, clear and redraw order
	/// as the mutable points and lines.
	/// </summary>
	private static void ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var newColecaoPoligono = (ObservableCollection<InformacaoShapePoligono>?)e.NewValue;
		var oldColecaoPoligono = (ObservableCollection<InformacaoShapePoligono>?)e.OldValue;

		if (oldColecaoPoligono != null)
		{
			((INotifyCollectionChanged)oldColecaoPoligono).CollectionChanged -= mapaShapeMaquinaUi.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
		}

		if (newColecaoPoligono != null)
		{
			((INotifyCollectionChanged)newColecaoPoligono).CollectionChanged += mapaShapeMaquinaUi.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
		}

		if (oldColecaoPoligono != null)
		{
			for (var index = 0; index < oldColecaoPoligono.Count; index++)
			{
				var oldInformacaoShapePoligono = oldColecaoPoligono[index];
				((INotifyCollectionChanged)oldInformacaoShapePoligono.Poligonos).CollectionChanged -= mapaShapeMaquinaUi.InformacaoShapePoligonoMutable_CollectionChanged(index);
				oldInformacaoShapePoligono.PropertyChanged -= mapaShapeMaquinaUi.InformacaoShapePoligonoMutable_PropertyChanged(index);
			}
		}

		if (newColecaoPoligono != null)
		{
			for (var index = 0; index < newColecaoPoligono.Count; index++)
			{
				var newInformacaoShapePoligono = newColecaoPoligono[index];
				((INotifyCollectionChanged)newInformacaoShapePoligono.Poligonos).CollectionChanged += mapaShapeMaquinaUi.InformacaoShapePoligonoMutable_CollectionChanged(index);
				newInformacaoShapePoligono.PropertyChanged += mapaShapeMaquinaUi.InformacaoShapePoligonoMutable_PropertyChanged(index);
			}
		}

		// Clears with true when the collection is gone. Otherwise it clears with false and then
		// redraws every mutable polygon.
		if (mapaShapeMaquinaUi.ColecaoDeInformacaoShapePoligonoMutable == null)
			mapaShapeMaquinaUi.ClearPolygonoPrimitivesMutable(true);
		else
		{
			mapaShapeMaquinaUi.ClearPolygonoPrimitivesMutable(false);

			foreach (var informacaoShapePoligono in mapaShapeMaquinaUi.ColecaoDeInformacaoShapePoligonoMutable)
			{
				mapaShapeMaquinaUi.CriarInformacaoPoligonoMutable(informacaoShapePoligono, -1);
			}
		}
	}

	/// <summary>
	/// Copies the new distance into the map component. A null new value is ignored, so the distance
	/// set earlier stays in effect.
	/// </summary>
	private static void DistanciaMinimaKdTreeEnMetrosPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var dExPercent = (double?)e.NewValue;

		if (!dExPercent.HasValue)
			return;
		
		mapaShapeMaquinaUi.MapaComponent.DistanciaMinimaKdTree = dExPercent.Value;
	}

	/// <summary>
	/// Sends the new maneuver's size, paint, position, angle and side flag to the map component in
	/// a single call.
	/// </summary>
	private static void ManobraInfoPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
	{
		var manobraInfo = (ManobraInfo?)e.NewValue;

		// A null value returns early and nothing is sent, so the maneuver last passed to
		// SetManobra is not reset.
		if (manobraInfo == null)
			return;

		mapaShapeMaquinaUi.MapaComponent.SetManobra(manobraInfo.Size, manobraInfo.Paint, manobraInfo.Position, manobraInfo.Angle, manobraInfo.Direita);
	}

	/// <summary>
	/// Clears the drawn implements together with the identity-to-index map and the current index.
	/// The three are reset together so that indexes from the removed implements cannot be looked up
	/// afterwards.
	/// </summary>
	private void ClearAllImplements()
	{
		MapaComponentMaquina.ClearAllImplements();
		MapaComponentMaquina.ImplementIndexDictionary.Clear();
		// -1 marks that there is no current implement until one is added again.
		CurrentImplementIndex = -1;
	}
}
