/*
 * Edits an XYZ tile layer: a URL template with optional server nodes, an attribution, a tile size
 * and zoom limits. Each numeric value is held as text, which the view binds and validates. Each
 * also has an int? twin that parses the text on every read and writes back as text, so both forms
 * share one field. Init copies a given or new XyzLayer into the viewmodel, and Save maps the
 * values back onto that layer or onto a fresh one.
 */
namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;

	using iSiMAN5.App.Attributes;
	using iSiMAN5.App.Localization;
	using iSiMAN5.App.Model.Interfaces;
	using iSiMAN5.App.Model.Settings.Map;
	using iSiMAN5.ViewModels.Base;
	using iSiMAN5.ViewModels.Interfaces;

	using CalroNia.Wpf.Extensions;

	using LayerSource = iSiMAN5.App.Model.Settings.Map.LayerSource;

	/// <summary>
	/// The XYZ edit viewmodel.
	/// </summary>
	public class XyzEditViewModel : ViewModelBase, ILayerEditTab, INotifyPropertyChanged, IChild<LayerEditViewModel>
	{
		/// <summary>
		/// The layer received by Init; it stays null until Init finishes, and Loaded reports
		/// exactly that.
		/// </summary>
		private XyzLayer _layer;
		private LayerEditViewModel parent;
		private string title;
		private string url;
		private string attribution;
		/// <summary>
		/// Comma-separated text behind ServerNodes; the list itself is never stored.
		/// </summary>
		private string serverNodesString;
		/// <summary>
		/// Text behind TileSize; minZoom and maxZoom hold MinZoom and MaxZoom in the same way.
		/// </summary>
		private string tileSize;
		private string minZoom;
		private string maxZoom;

		/// <summary>
		/// Initializes a new instance of the <see cref="XyzEditViewModel"/> class.
		/// </summary>
		/// <param name="parent">The parent viewmodel.</param>
		public XyzEditViewModel(LayerEditViewModel parent)
		{
			this.Parent = parent;
			this.Title = LocalizationHelper.GetLocalized("Xyz", true);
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
		public LayerSource SourceType => LayerSource.XYZ;

		/// <summary>
		/// Gets a value indicating whether [loaded].
		/// </summary>
		/// <value>
		///   <c>true</c> if [loaded]; otherwise, <c>false</c>.
		/// </value>
		public bool Loaded => this._layer != null;

		/// <summary>
		/// Gets or sets the URL.
		/// </summary>
		/// <value>
		/// The URL.
		/// </value>
		[RequiredLocalized]
		public string Url
		{
			get => this.url;
			set
			{
				if (this.url == value)
				{
					return;
				}

				this.url = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the attribution.
		/// </summary>
		/// <value>
		/// The attribution.
		/// </value>
		public string Attribution
		{
			get => this.attribution;
			set
			{
				if (this.attribution == value)
				{
					return;
				}

				this.attribution = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the server nodes string.
		/// </summary>
		/// <value>
		/// The server nodes string.
		/// </value>
		public string ServerNodesString
		{
			get => this.serverNodesString;
			set
			{
				if (this.serverNodesString == value)
				{
					return;
				}

				this.serverNodesString = value;
				// ServerNodes is derived from this text, so bindings to both names are told of the
				// change.
				this.OnPropertyChanged(nameof(this.ServerNodes));
				this.OnPropertyChanged(nameof(this.ServerNodesString));
			}
		}

		/// <summary>
		/// Gets or sets the server nodes.
		/// </summary>
		/// <value>
		/// The server nodes.
		/// </value>
		public List<string> ServerNodes
		{
			// Null or empty text gives null. Otherwise the text is split on commas, empty pieces
			// are dropped and each piece is trimmed, so "a, b,,c" becomes a, b and c. A new list
			// is built on every read.
			get => string.IsNullOrEmpty(this.ServerNodesString) ? null : this.ServerNodesString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
			set
			{
				// Because every read builds a new list, this check returns early only when both
				// sides are null.
				if (Equals(this.ServerNodes, value))
				{
					return;
				}

				// Nodes are joined with bare commas, so a and b become "a,b"; null clears the
				// text.
				this.ServerNodesString = value != null ? string.Join(",", value) : null;

				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the size of the tile string.
		/// </summary>
		/// <value>
		/// The size of the tile string.
		/// </value>
		[RequiredLocalized]
		[Int]
		public string TileSizeString
		{
			get => this.tileSize;
			set
			{
				if (this.tileSize == value)
				{
					return;
				}

				this.tileSize = value;
				// TileSize is parsed from this text, so both names are raised.
				this.OnPropertyChanged(nameof(this.TileSize));
				this.OnPropertyChanged(nameof(this.TileSizeString));
			}
		}

		/// <summary>
		/// Gets or sets the size of the tile.
		/// </summary>
		/// <value>
		/// The size of the tile.
		/// </value>
		public int? TileSize
		{
			// Parsed from the text through TryConvert on every read; no number is stored.
			get => this.TileSizeString.TryConvert<int?>();
			set
			{
				if (this.TileSize == value)
				{
					return;
				}

				// Writing goes through TileSizeString, which stores the text and raises both
				// change notifications.
				this.TileSizeString = value.HasValue ? value.ToString() : null;

				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the minimum zoom string.
		/// </summary>
		/// <value>
		/// The minimum zoom string.
		/// </value>
		[RequiredLocalized]
		[Int]
		public string MinZoomString
		{
			get => this.minZoom;
			set
			{
				if (this.minZoom == value)
				{
					return;
				}

				this.minZoom = value;
				// As with tile size, MinZoom is recomputed from this text, so both names are
				// raised.
				this.OnPropertyChanged(nameof(this.MinZoom));
				this.OnPropertyChanged(nameof(this.MinZoomString));
			}
		}

		/// <summary>
		/// Gets or sets the minimum zoom.
		/// </summary>
		/// <value>
		/// The minimum zoom.
		/// </value>
		public int? MinZoom
		{
			get => this.MinZoomString.TryConvert<int?>();
			set
			{
				if (this.MinZoom == value)
				{
					return;
				}

				this.MinZoomString = value.HasValue ? value.ToString() : null;

				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the maximum zoom string.
		/// </summary>
		/// <value>
		/// The maximum zoom string.
		/// </value>
		[RequiredLocalized]
		[Int]
		public string MaxZoomString
		{
			get => this.maxZoom;
			set
			{
				if (this.maxZoom == value)
				{
					return;
				}

				this.maxZoom = value;
				// The same pairing holds for the maximum zoom.
				this.OnPropertyChanged(nameof(this.MaxZoom));
				this.OnPropertyChanged(nameof(this.MaxZoomString));
			}
		}

		/// <summary>
		/// Gets or sets the maximum zoom.
		/// </summary>
		/// <value>
		/// The maximum zoom.
		/// </value>
		public int? MaxZoom
		{
			get => this.MaxZoomString.TryConvert<int?>();
			set
			{
				if (this.MaxZoom == value)
				{
					return;
				}

				this.MaxZoomString = value.HasValue ? value.ToString() : null;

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
				if (clone)
				{
					// With clone, a fresh XyzLayer gets the values and the layer from Init stays
					// untouched; otherwise that layer is updated in place and returned.
					layer = new XyzLayer();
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
			this._layer = null;
			var xyzLayer = layer as XyzLayer;
			if (xyzLayer == null)
			{
				// When there is no XyzLayer to edit, a blank layer with zoom limits 0 to 22 is the
				// starting point.
				xyzLayer = new XyzLayer
				{
					MinZoom = 0,
					MaxZoom = 22,
				};
			}

			xyzLayer.MapTo(this);

			// _layer is set only after mapping, so Loaded stays false while the values are copied
			// in.
			this._layer = xyzLayer;
			// Validation runs once the loaded values are in place, so the form shows their state
			// at once.
			this.Validate();
			return Task.CompletedTask;
		}
	}
}
