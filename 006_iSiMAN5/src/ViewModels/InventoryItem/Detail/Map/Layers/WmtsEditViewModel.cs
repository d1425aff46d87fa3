/*
 * Edits a WMTS layer by loading a service's capabilities document from a URL and letting the user
 * pick one of its EPSG:3857 tile sources. After Init, setting Url reloads the capabilities.
 * WmtsSource holds the chosen BruTile source, and Layers turns it into a text key and back. Init
 * loads the stored URL's sources before mapping the layer in, and Save writes the values back.
 */
namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Net.Http;
	using System.Threading.Tasks;

	using BruTile.Web;
	using BruTile.Wmts;

	using iSiMAN5.App.Attributes;
	using iSiMAN5.App.Localization;
	using iSiMAN5.App.Model.Interfaces;
	using iSiMAN5.App.Model.Settings.Map;
	using iSiMAN5.ViewModels.Base;
	using iSiMAN5.ViewModels.Interfaces;

	using CalroNia.Wpf.Extensions;

	using LayerSource = iSiMAN5.App.Model.Settings.Map.LayerSource;

	/// <summary>
	/// The WMTS edit viewmodel.
	/// </summary>
	public class WmtsEditViewModel : ViewModelBase, ILayerEditTab, INotifyPropertyChanged, IChild<LayerEditViewModel>
	{
		private WmtsLayer _layer;
		private LayerEditViewModel parent;
		private string title;
		private string url;
		private List<HttpTileSource> wmtsSources;
		private HttpTileSource wmtsSource;
		private string error;
		private int loadVersion;

		/// <summary>
		/// Initializes a new instance of the <see cref="WmtsEditViewModel"/> class.
		/// </summary>
		/// <param name="parent">The parent viewmodel.</param>
		public WmtsEditViewModel(LayerEditViewModel parent)
		{
			this.Parent = parent;
			this.Title = LocalizationHelper.GetLocalized("Wmts", true);

			// The _layer check stops a load while Init maps a stored URL, which Init has already
			// loaded; later URL edits reload. Load failures are caught inside the load and shown
			// through Error.
			this.PropertyChanged += async (o, e) =>
			{
				if (this._layer != null && e.PropertyName == nameof(this.Url))
				{
					await this.LoadWMTSCapabilities(this.Url);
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
		public LayerSource SourceType => LayerSource.WMTS;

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
		/// Gets or sets the WMTS sources.
		/// </summary>
		/// <value>
		/// The WMTS sources.
		/// </value>
		public List<HttpTileSource> WmtsSources
		{
			get => this.wmtsSources;
			set
			{
				if (Equals(this.WmtsSources, value))
				{
					return;
				}

				this.wmtsSources = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the WMTS source.
		/// </summary>
		/// <value>
		/// The WMTS source.
		/// </value>
		[RequiredLocalized]
		public HttpTileSource WmtsSource
		{
			get => this.wmtsSource;
			set
			{
				if (Equals(this.wmtsSource, value))
				{
					return;
				}

				this.wmtsSource = value;
				// Layers is derived from the selected source, so its binding is refreshed too.
				this.OnPropertyChanged(nameof(this.Layers));
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the layers.
		/// </summary>
		/// <value>
		/// The layers.
		/// </value>
		public string Layers
		{
			get
			{
				string id = null;
				switch (this.WmtsSource)
				{
					case null:
						break;

					case HttpTileSource httpTileSource:
						if (httpTileSource.Schema is WmtsTileSchema wmtsTileSchema)
						{
							// The key joins identifier, SRS and format with no separator, so
							// "topo", "EPSG:3857" and "image/png" give "topoEPSG:3857image/png". A
							// source without a WmtsTileSchema gives null.
							id = wmtsTileSchema.Identifier + wmtsTileSchema.Srs + wmtsTileSchema.Format;
						}

						break;
				}

				return id;
			}
			set
			{
				if (this.Layers == value)
				{
					return;
				}

				// The selection is cleared first. A key that matches nothing, or a missing source
				// list, therefore leaves no source selected; otherwise the first source with the
				// same key is chosen.
				this.WmtsSource = null;
				if (this.WmtsSources != null)
				{
					this.WmtsSource = this.WmtsSources.Where(x => x.Schema is WmtsTileSchema wmtsTileSchema ? (wmtsTileSchema.Identifier + wmtsTileSchema.Srs + wmtsTileSchema.Format) == value : false).FirstOrDefault();
				}

				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the error.
		/// </summary>
		/// <value>
		/// The error.
		/// </value>
		public string Error
		{
			get => this.error;
			set
			{
				if (this.error == value)
				{
					return;
				}

				this.error = value;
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
			if (this.IsValid)
			{
				var layer = this._layer;
				if (clone)
				{
					// With clone, a fresh WmtsLayer gets the values; otherwise the layer from Init
					// is updated in place and returned.
					layer = new WmtsLayer();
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
		public async Task Init(BaseLayer layer)
		{
			this._layer = null;
			var wmtsLayer = layer as WmtsLayer;
			if (wmtsLayer != null)
			{
				// Sources are loaded before mapping so that a stored layer key can be matched
				// against them. A new layer starts with no URL and loads nothing.
				await this.LoadWMTSCapabilities(wmtsLayer.Url);
			}
			else
			{
				wmtsLayer = new WmtsLayer();
			}

			wmtsLayer.MapTo(this);

			// _layer is set last, so the URL handler ignores the mapping above.
			this._layer = wmtsLayer;
			this.Validate();
		}

		private async Task LoadWMTSCapabilities(string url)
		{
			var version = ++this.loadVersion;
			this.Loading = true;
			// Each load starts by clearing the old sources and error, so a failed load or an empty
			// URL leaves WmtsSources null.
			this.WmtsSources = null;
			this.Error = null;

			try
			{
				if (!string.IsNullOrEmpty(url))
				{
					using (var client = new HttpClient())
					{
						using (var stream = await client.GetStreamAsync(url))
						{
							if (version != this.loadVersion)
							{
								return;
							}

							var sources = WmtsParser.Parse(stream, BoundingBoxAxisOrderInterpretation.Natural);

							// Keeps only sources whose SRS authority is EPSG, compared in upper
							// case, with identifier 3857, and sorts them by schema title.
							this.WmtsSources = sources.Where(x => x.Schema is WmtsTileSchema wmtsSchema && wmtsSchema.SupportedSRS.Authority.ToUpper() == "EPSG" ? wmtsSchema.SupportedSRS.Identifier == "3857" : false).OrderBy(x => ((WmtsTileSchema)x.Schema).Title).ToList();

							if (this.WmtsSources.Count > 0)
							{
								// The first listed source is selected at once; when none match,
								// the current selection is left as it was.
								this.WmtsSource = this.WmtsSources.First();
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// A failure in fetching or parsing ends the load with its message in Error and
				// WmtsSources still null.
				if (version == this.loadVersion)
				{
					this.Error = e.Message;
				}
			}
			finally
			{
				// Loading is reset by the latest load whether it succeeds or fails.
				if (version == this.loadVersion)
				{
					this.Loading = false;
				}
			}
		}
	}
}
