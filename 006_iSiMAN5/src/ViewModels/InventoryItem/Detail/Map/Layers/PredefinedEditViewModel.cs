/*
 * Edits a layer that uses one of the built-in maps from the PredefinedLayers enum. The constructor
 * fills LayerTypes. Init copies a given or new layer into the viewmodel and keeps it in _layer.
 * Save writes the selection back. Once Init has finished, each change of LayerType asks the parent
 * LayerEditViewModel to take that map's default name.
 */
namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading.Tasks;

	using iSiMAN5.App.Attributes;
	using iSiMAN5.App.Comparers;
	using iSiMAN5.App.Controls;
	using iSiMAN5.App.Localization;
	using iSiMAN5.App.Model.Interfaces;
	using iSiMAN5.App.Model.Settings.Map;
	using iSiMAN5.ViewModels.Base;
	using iSiMAN5.ViewModels.Interfaces;

	using CalroNia.Wpf.Extensions;

	using LayerSource = iSiMAN5.App.Model.Settings.Map.LayerSource;

	/// <summary>
	/// The predefined edit viewmodel.
	/// </summary>
	public class PredefinedEditViewModel : ViewModelBase, ILayerEditTab, INotifyPropertyChanged, IChild<LayerEditViewModel>
	{
		/// <summary>
		/// Orders the choices by their display text, not by their enum value.
		/// </summary>
		private static readonly IComparer<ListBoxTextItem<PredefinedLayers>> _predefinedTypesComparer = new NaturalComparer<ListBoxTextItem<PredefinedLayers>>(x => x.Text);
		private PredefinedLayer _layer;
		private LayerEditViewModel parent;
		private string title;
		private List<ListBoxTextItem<PredefinedLayers>> layerTypes;
		private PredefinedLayers? layerType;

		/// <summary>
		/// Initializes a new instance of the <see cref="PredefinedEditViewModel"/> class.
		/// </summary>
		/// <param name="parent">The parent viewmodel.</param>
		public PredefinedEditViewModel(LayerEditViewModel parent)
		{
			this.Parent = parent;
			this.Title = LocalizationHelper.GetLocalized("Predefined", true);

			this.InitTypes();

			// The _layer check keeps this handler quiet while Init maps values in, because Init
			// stores _layer only after mapping and then sets the default name itself.
			this.PropertyChanged += (o, e) =>
			{
				if (this._layer != null && e.PropertyName == nameof(this.LayerType))
				{
					this.Parent.SetDefaultName(PredefinedLayer.GetDefaultName(this.LayerType), false);
				}
			};
		}

		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		/// <value>
		/// The parent.
		/// </value>
		public LayerEditViewModel Parent
		{
			get => this.parent;

			private set
			{
				if (Equals(this.parent, value))
				{
					return;
				}

				this.parent = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		public string Title
		{
			get => this.title;
			private set
			{
				if (this.title == value)
				{
					return;
				}

				this.title = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets the type of the source.
		/// </summary>
		/// <value>
		/// The type of the source.
		/// </value>
		public LayerSource SourceType => LayerSource.Predefined;

		/// <summary>
		/// Gets a value indicating whether [loaded].
		/// </summary>
		/// <value>
		///   <c>true</c> if [loaded]; otherwise, <c>false</c>.
		/// </value>
		public bool Loaded => this._layer != null;

		/// <summary>
		/// Gets or sets the layer types.
		/// </summary>
		/// <value>
		/// The layer types.
		/// </value>
		public List<ListBoxTextItem<PredefinedLayers>> LayerTypes
		{
			get => this.layerTypes;
			set
			{
				if (Equals(this.LayerTypes, value))
				{
					return;
				}

				this.layerTypes = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the type of the layer.
		/// </summary>
		/// <value>
		/// The type of the layer.
		/// </value>
		[RequiredLocalized]
		public PredefinedLayers? LayerType
		{
			get => this.layerType;

			set
			{
				if (this.LayerType == value)
				{
					return;
				}

				this.layerType = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Saves the specified value.
		/// </summary>
		/// <param name="clone">if set to <c>true</c> [clone].</param>
		/// <returns><c>null</c> if error or new instance of <see cref="BaseLayer"/>.</returns>
		public BaseLayer Save(bool clone = false)
		{
			// Save returns null while IsValid is false, so callers must check the result.
			if (this.IsValid)
			{
				var layer = this._layer;
				// Without clone, the layer instance given to Init is updated in place and
				// returned; with clone, a fresh PredefinedLayer gets the values and the original
				// stays unchanged.
				if (clone)
				{
					layer = new PredefinedLayer();
				}

				this.MapTo(layer);

				return layer;
			}

			return null;
		}

		/// <summary>
		/// Inits the edit component.
		/// </summary>
		/// <param name="layer">The item to init.</param>
		/// <returns>Task.</returns>
		public Task Init(BaseLayer layer)
		{
			// Clearing _layer first makes Loaded false and mutes the LayerType handler while the
			// new values are mapped.
			this._layer = null;
			var predefinedLayer = layer as PredefinedLayer;
			if (predefinedLayer != null)
			{
				// A stored layer whose name still equals its type's default name is reported to
				// the parent with the flag set to true.
				if (predefinedLayer.Name == PredefinedLayer.GetDefaultName(predefinedLayer.LayerType))
				{
					this.Parent.SetDefaultName(predefinedLayer.Name, true);
				}
			}
			else
			{
				// When there is no PredefinedLayer to edit, OpenStreetMap is the starting choice.
				predefinedLayer = new PredefinedLayer(PredefinedLayers.OpenStreetMap);
				this.Parent.SetDefaultName(predefinedLayer.Name, false);
			}

			predefinedLayer.MapTo(this);

			this._layer = predefinedLayer;
			// Runs after _layer is set, so the parent always ends up with the default name of the
			// type now selected.
			this.Parent.SetDefaultName(PredefinedLayer.GetDefaultName(this.LayerType), false);
			return Task.CompletedTask;
		}

		private void InitTypes()
		{
			var types = new List<ListBoxTextItem<PredefinedLayers>>();
			foreach (PredefinedLayers item in System.Enum.GetValues(typeof(PredefinedLayers)))
			{
				// Each enum value becomes an item whose text is that value's default name, with
				// the last argument false.
				types.Add(new ListBoxTextItem<PredefinedLayers>(PredefinedLayer.GetDefaultName(item), item, false));
			}

			types.Sort(_predefinedTypesComparer);

			this.LayerTypes = types;
		}
	}
}
