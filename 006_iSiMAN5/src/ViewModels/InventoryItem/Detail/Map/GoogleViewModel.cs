/*
 * Shows the loaded inventory items on a Google map control. Single items become pins at their GPS
 * coordinates, and groups become a polygon plus a pin at a label point. LoadInventoryItems turns
 * the DTOs into features, and LoadFeatures pushes those features into the pin and polygon layers
 * and records each feature's position in its layer; those positions link map clicks and highlight
 * changes back to items. The map is built lazily in Activate, but its layers exist only after the
 * map raises MapInitialized, so most methods check the layer fields for null first. Edits go
 * through GoogleEditManager, whose finish events write the new geometry into the DTOs, push
 * pre-edit copies onto an undo stack and persist the change through a repository on a worker
 * thread. Changes to settings, GPS and the list control restyle, reload or restart the affected
 * parts.
 */
using Caliburn.Micro;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Editing;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Controls.Map.Google;
using iSiMAN5.App.Enums;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.InventoryItem.Create;
using iSiMAN5.Views.InventoryItem.Detail.Map;
using MahApps.Metro.IconPacks;
using MaterialDesignThemes.Wpf;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    /// <summary>
    /// Implements IViewAware itself, so GetView returns whatever GoogleView was last attached.
    /// </summary>
    internal class GoogleViewModel : MapControlBase, IViewAware
	{
		/// <summary>
		/// Maps each loaded DTO to its feature. It is keyed by DTO reference, so lookups by Guid
		/// scan the keys. It holds only items that passed the filter check in LoadInventoryItems,
		/// including items that have no location.
		/// </summary>
		private readonly Dictionary<InventoryItemTableDto, InventoryItemFeature> _loadedInventoryItems = new Dictionary<InventoryItemTableDto, InventoryItemFeature>();
		/// <summary>
		/// Features that have a location, in the order they are added to the layers; that order
		/// decides the pin and polygon indices assigned in LoadFeatures.
		/// </summary>
		private readonly List<InventoryItemFeature> _loadedFeatures = new List<InventoryItemFeature>();
		/// <summary>
		/// Selected DTOs in the order they were selected; UpdateEditMode and
		/// EditManagerEditFinished use this order to order the items handed to the edit manager.
		/// </summary>
		private readonly List<InventoryItemTableDto> _selectedInventoryItems = new List<InventoryItemTableDto>();
		/// <summary>
		/// Features whose item was listed in filteredItems; in Normal display mode they get the
		/// filtered pin and polygon settings instead of the layer defaults.
		/// </summary>
		private readonly List<InventoryItemFeature> _filteredInventoryItems = new List<InventoryItemFeature>();

		private bool _initialized = false;
		/// <summary>
		/// Union of the bounding boxes of all placed features, rebuilt by LoadFeatures. It stays
		/// null when nothing has a location, and then NavigateTo ignores it.
		/// </summary>
		private Mapsui.Geometries.BoundingBox _loadedFeaturesBoundingBox = null;

		/// <summary>
		/// Each entry is a list of DTO clones taken before one edit, and popping an entry restores
		/// them. Its Count decides whether the undo button is shown.
		/// </summary>
		private readonly ObservableStack<List<InventoryItemTableDto>> _editHistory = new ObservableStack<List<InventoryItemTableDto>>() { MaxSize = 50 };
		/// <summary>
		/// The latest save of an edit pushed onto _editHistory; undo waits for it before it saves.
		/// </summary>
		private Task _editSave = Task.CompletedTask;

		private Button _undoEditButton;
        private Button _gpsLocationButton;

        private Pin2DisplaySettings _filteredPinSettings;
		private PolygonDisplaySettings _filteredPolygonSettings;

		private List<Guid> _loadedLevels;

		/// <summary>
		/// Set by a map click just before the list control is asked to select the clicked item, so
		/// the SetInventoryItemsSelection call that follows does not refit the map. It is reset
		/// after that one call.
		/// </summary>
		private bool _doNotNavigateAfterSelection = false;

		/// <summary>
		/// The layers are handed to the edit manager in MapInitialized; until then IsActive stays
		/// false and UpdateEditMode does nothing.
		/// </summary>
		private GoogleEditManager EditManager { get; } = new GoogleEditManager();

		#region Layers

		private Pin2Layer _inventoryItemLayer;
		private PolygonLayer _polygonLayer;
		private DotPinLayer _gpsLayer;

        /// <summary>
        /// These ids are compared with FeatureMouseClickRoutedEventArgs.LayerId to tell pin clicks
        /// from polygon clicks.
        /// </summary>
        private const string INVENTORY_ITEMS_LAYER_ID = "$InventoryItemsLayer$";
		private const string POLYGONS_LAYER_ID = "$PolygonsLayer$";
		private const string GPS_LAYER_ID = "$GpsLayer$";

		#endregion

		/// <summary>
		/// Every subscription made here is to be removed in Dispose, except the handlers on
		/// EditManager, on this object itself and on the undo stack.
		/// </summary>
		public GoogleViewModel(IDatabase database, MapViewModel parent) : base(database, parent)
		{
			Tools = new GoogleToolsViewModel(parent.Project, this);
			this.Localize("GoogleToolsSettings", nameof(ToolsTitle));

			EditManager.EditFinished += EditManagerEditFinished;
			EditManager.AddFinished += EditManagerAddFinished;
			EditManager.WaitingForLocationChanged += (o, e) =>
			{
				UpdateGpsLocationButtonVisibility();
			};

			// SelectedEditMode's setter raises a change for EditMode, so any mode selection, from
			// the UI or from SetEditMode, runs EditModeChanged.
			PropertyChanged += async (o, e) =>
			{
				if (e.PropertyName == nameof(EditMode))
				{
					await EditModeChanged();
				}
			};

			Tools.PropertyChanged += Tools_PropertyChanged;

			// The undo button is created later, on the UI thread, by InitToolbarItems, so a count
			// change before that point is skipped.
			_editHistory.PropertyChanged += (o, e) =>
			{
				if (e.PropertyName == nameof(ObservableStack<List<InventoryItemTableDto>>.Count))
				{
					if (_undoEditButton != null)
					{
						Execute.OnUIThread(() =>
						{
							_undoEditButton.Visibility = _editHistory.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
						});
					}
				}
			};

			Parent.Parent.Parent.InventoryItemListControl.PropertyChanged += InventoryItemListControlPropertyChanged;

			GpsManager.PropertyChanged += GpsManager_PropertyChanged;
			GpsManager.LocationChanged += GpsManager_LocationChanged;

			Parent.PropertyChanged += Parent_PropertyChanged;

			// Edit modes and toolbar items create WPF controls and read UI resources, so they are
			// built on the UI thread.
			Execute.OnUIThread(() =>
			{
				InitEditModes();
				InitToolbarItems();
			});
		}

		#region Map control

        private Calvobex.GoogleMap.Maps.Wpf.Map _map;

		/// <summary>
		/// Null when there was no internet connection at the last InitMap; in that case no layers
		/// are ever created.
		/// </summary>
		public Calvobex.GoogleMap.Maps.Wpf.Map Map
		{
			get => _map;
			private set
			{
				if (Equals(_map, value))
				{
					return;
				}

				_map = value;
				OnPropertyChanged();
			}
		}
		#endregion

		/// <summary>
		/// The value is stored in the base Tools property and cast back, so this returns null if
		/// the base property holds another type.
		/// </summary>
		public GoogleToolsViewModel Tools
		{
			get => base.Tools as GoogleToolsViewModel;
			internal set
			{
				if (Equals(Tools, value))
				{
					return;
				}

				base.Tools = value;
				OnPropertyChanged();
			}
		}

		public GpsManager GpsManager
		{
			get
			{
				return Parent.GpsManager;
			}
		}

		public WindowViewModelBase ParentWindow
		{
			get
			{
				return Parent.ParentWindow;
			}
		}

		#region Edit modes

		public MapEditMode EditMode
		{
			get
			{
				// Reads Off while no mode is selected, for example before InitEditModes has run.
				return SelectedEditMode != null ? SelectedEditMode.Mode : MapEditMode.Off;
			}
		}

		public bool IsEditModeActive
		{
			get
			{
				return EditMode != MapEditMode.Off;
			}
		}

		List<EditMode> _editModes;

		public List<EditMode> EditModes
		{
			get => _editModes;
			private set
			{
				if (Equals(_editModes, value))
				{
					return;
				}

				_editModes = value;
				OnPropertyChanged();
			}
		}

		EditMode _selectedEditMode;

		public EditMode SelectedEditMode
		{
			get => _selectedEditMode;
			set
			{
				if (Equals(_selectedEditMode, value))
				{
					return;
				}

				_selectedEditMode = value;
				OnPropertyChanged(nameof(EditMode));
				OnPropertyChanged(nameof(IsEditModeActive));
				OnPropertyChanged();
			}
		}

		InventoryItemAddViewModel _inventoryItemAddViewModel;

        /// <summary>
        /// Created on first use and then reused for every tree added by clicking, so its level,
        /// type and field values carry over between adds. SaveToDatabase is false because
        /// EditManagerAddFinished inserts the item through its repository itself.
        /// </summary>
        private InventoryItemAddViewModel InventoryItemAddViewModel
        {
            get
            {
                if (_inventoryItemAddViewModel == null)
				{
					_inventoryItemAddViewModel = new InventoryItemAddViewModel(Database, Parent.Project, null, true) { SaveToDatabase = false };
                }

                return _inventoryItemAddViewModel;
            }
        }

        #endregion

        #region IViewAware

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

		protected GoogleView _view;

        /// <summary>
        /// Only a GoogleView is kept. Any other view is ignored and ViewAttached is not raised for
        /// it.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
			if (view is GoogleView googleView)
            {
				_view = googleView;
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs { Context = context, View = view });
            }
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        #endregion

        /// <summary>
        /// Removing the settings handler is harmless even if Activate never added it, because
        /// removing a handler that is not subscribed has no effect in C#.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				Program.Settings.PropertyChanged -= Settings_PropertyChanged;

				Parent.Parent.Parent.InventoryItemListControl.PropertyChanged -= InventoryItemListControlPropertyChanged;

				Tools.PropertyChanged -= Tools_PropertyChanged;
				Tools.Dispose();
				Tools = null;

				GpsManager.PropertyChanged -= GpsManager_PropertyChanged;
				GpsManager.LocationChanged -= GpsManager_LocationChanged;

				Parent.PropertyChanged -= Parent_PropertyChanged;
				Parent = null;
			}
		}

		/// <summary>
		/// An item is kept if no filter list is given, if its Guid is in filteredItems, or if
		/// GMTreeMarkersFilterShowAll is on. For example, with items A, B and C and filteredItems
		/// [B]: with show-all off only B is loaded, drawn in the filtered style; with show-all on
		/// all three are loaded and only B uses the filtered style.
		/// </summary>
		public override void LoadInventoryItems(List<InventoryItemTableDto> inventoryItems, List<Guid> selectedItems, List<Guid> filteredItems, bool navigate = true)
		{
			// The old selection is copied before the fields are cleared so the UI-thread step can
			// compare it with the new one.
			var last_selected = _selectedInventoryItems.ToList();
			_loadedInventoryItems.Clear();
			_selectedInventoryItems.Clear();
			_filteredInventoryItems.Clear();
			_loadedFeatures.Clear();
			_loadedFeaturesBoundingBox = null;

			if (inventoryItems != null)
			{
				// Label columns are resolved once for the whole batch, and settings entries that
				// do not resolve to a data item are dropped.
				var label_items = Program.Settings.GMTreeMarkersLabelItems.Select(x => Parent.GetDataItem(x.Id)).Where(x => x != null).ToList();

				foreach (var item in inventoryItems)
				{
					if (selectedItems != null && selectedItems.Contains(item.Guid))
					{
						_selectedInventoryItems.Add(item);
					}

					bool filtered = false;
					if (filteredItems != null && filteredItems.Contains(item.Guid))
					{
						filtered = true;
					}

					if (filteredItems == null || filtered || Program.Settings.GMTreeMarkersFilterShowAll)
					{
						InventoryItemFeature feature = CreateInventoryItemFeature(item, label_items);
						_loadedInventoryItems[item] = feature;

						if (filtered)
						{
							_filteredInventoryItems.Add(feature);
						}

						// Items without coordinates still get a feature in _loadedInventoryItems,
						// which placing a location and NextNotInMap rely on, but they are not
						// drawn.
						if (feature.HasLocation)
						{
							_loadedFeatures.Add(feature);
						}
					}
				}
			}

			Execute.OnUIThread(() =>
			{
				LoadFeatures();

				// Navigation is needed when the sequence of selected Guids changed, or when it is
				// unchanged but a selected item moved. For example, if [A] at latitude 1 is
				// selected both before and after, but A now has latitude 3, the loop below finds
				// the difference and sets navigate_new.
				bool navigate_new = !last_selected.Select(x => x.Guid).ContentEquals(_selectedInventoryItems.Select(x => x.Guid));
				if (!navigate_new)
				{
					foreach (var item in _selectedInventoryItems)
					{
						var last = last_selected.FirstOrDefault(x => x.Guid == item.Guid);
						if (last == null || (last.GpsLatitude == item.GpsLatitude && last.GpsLongitude == item.GpsLongitude && last.GroupGeometry == item.GroupGeometry))
						{
							continue;
						}
						navigate_new = true;
						break;
					}
				}

				var current_level_guids = Parent.LevelsToDisplay.Select(y => y.Guid).ToList();
				// Switching the displayed levels while editing turns edit mode off. On the first
				// load _loadedLevels is null, so the levels are only recorded.
				if (IsEditModeActive && _loadedLevels != null && !_loadedLevels.ContentEquals(current_level_guids))
				{
					SetEditMode(MapEditMode.Off);
				}
				_loadedLevels = current_level_guids;

				// Skipped in AddTree mode so that placing new trees by clicking does not move the
				// map away from where the user is working.
				if (navigate && EditMode != MapEditMode.AddTree && navigate_new)
				{
					NavigateToInventoryItems();
				}

				// Restarts the edit manager with the new selection, whose feature objects were all
				// replaced above.
				UpdateEditMode();
			});

		}

		/// <summary>
		/// The base columns cover identity, level, type and both kinds of geometry; the configured
		/// label columns are appended, and Distinct drops repeated entries.
		/// </summary>
		public override IList<IDataItem> GetColumnsToLoad()
		{
			var columns = new List<IDataItem>()
			{
				Parent.GetDataItem(TableColumn.Tables.InventoryItem, "Guid"),
				Parent.GetDataItem(TableColumn.Tables.InventoryItem, "LevelGuid"),
				Parent.GetDataItem(TableColumn.Tables.InventoryItem, "Type"),
				Parent.GetDataItem(TableColumn.Tables.InventoryItem, nameof(Data.Models.Interfaces.IInventoryItemSingle.GpsLatitude)),
				Parent.GetDataItem(TableColumn.Tables.InventoryItem, nameof(Data.Models.Interfaces.IInventoryItemSingle.GpsLongitude)),
				Parent.GetDataItem(TableColumn.Tables.InventoryItem, nameof(Data.Models.Interfaces.IInventoryItemGroup.GroupGeometry))
			};

			if (Program.Settings.GMTreeMarkersLabelItems != null)
			{
				foreach (var item in Program.Settings.GMTreeMarkersLabelItems)
				{
					var data = GetLabelDataItem(item);
					if (data != null)
					{
						columns.Add(data);
					}
				}
			}

			return columns.Distinct().ToList();
		}

		/// <summary>
		/// First resets the previous selection's pins and polygons to Normal, then highlights the
		/// new selection. The stored indices come from the last LoadFeatures. Guids that are not
		/// loaded are skipped.
		/// </summary>
		public override void SetInventoryItemsSelection(List<Guid> selectedItems)
		{
      if (_inventoryItemLayer != null && _polygonLayer != null)
			{
				foreach (var item in _selectedInventoryItems)
				{
					_loadedInventoryItems.TryGetValue(item, out var feature);
					if (feature != null)
					{
            if (feature.PinIndex.HasValue)
            {
              _inventoryItemLayer.MarkerCollection.SetDisplayMode(feature.PinIndex.Value, DisplayModeOption.Normal);
            }
						if (feature.PolygonIndex.HasValue)
						{
              _polygonLayer.Collection.SetDisplayMode(feature.PolygonIndex.Value, DisplayModeOption.Normal);
						}
					}
				}
			}

			_selectedInventoryItems.Clear();

			if (selectedItems != null)
			{
				foreach (var item_guid in selectedItems)
				{
					// A linear scan by Guid, because the dictionary is keyed by DTO reference.
					var item = _loadedInventoryItems.Keys.Where(x => x.Guid == item_guid).FirstOrDefault();
					if (item != null)
					{
						_selectedInventoryItems.Add(item);
						var feature = _loadedInventoryItems[item];
						if (feature != null && _inventoryItemLayer != null && _polygonLayer != null)
						{
              if (feature.PinIndex.HasValue)
              {
                _inventoryItemLayer.MarkerCollection.SetDisplayMode(feature.PinIndex.Value, DisplayModeOption.Highlighted);
              }
              if (feature.PolygonIndex.HasValue)
							{
                _polygonLayer.Collection.SetDisplayMode(feature.PolygonIndex.Value, DisplayModeOption.Highlighted);
							}
						}
					}
				}
			}

			// After a map click the flag suppresses one navigation; it is cleared whether or not
			// it was used.
			if (!_doNotNavigateAfterSelection && EditMode != MapEditMode.AddTree)
			{
				NavigateToInventoryItems();
			}
			_doNotNavigateAfterSelection = false;

			UpdateEditMode();
		}

		/// <summary>
		/// On first activation it asks for an API key if none is stored, then starts listening to
		/// settings. The map is rebuilt on any activation where it is missing, which also covers a
		/// previous attempt made while offline.
		/// </summary>
		public override async Task Activate()
		{
			if (!_initialized)
			{	
				if (string.IsNullOrEmpty(Program.Settings.GMApiKey))
				{
					var vm = new TextDialogViewModel
					{
						Title = LocalizationHelper.GetLocalized("EnterGoogleKeyTitle"),
						InputHint = LocalizationHelper.GetLocalized("GoogleApiKey"),
						Message = LocalizationHelper.GetLocalized($"Messages.{"EnterGoogleApiKey"}")
					};
					var res = await ParentWindow.ShowDialog(vm);
					if (res.Type == DialogResultType.Ok)
					{
						Program.Settings.GMApiKeyOpen  = vm.Text;
					}
				}
				
				Program.Settings.PropertyChanged += Settings_PropertyChanged;
				_initialized = true;
			}

			if (Map == null)
			{
				InitMap();
			}

			SetGpsMarkerLocation();
		}

		/// <summary>
		/// Drops the old layer references and deactivates the edit manager; the new layers arrive
		/// only through MapInitialized. Handlers are detached from the old map so it can no longer
		/// drive this view model.
		/// </summary>
		private void InitMap()
		{
      _inventoryItemLayer = null;
			_polygonLayer = null;
													 
			EditManager.Deactivate();
			if (Map != null)
			{
				Map.MapInitialized -= MapInitialized;
				Map.MapZoomChanged -= MapZoomChanged;
        Map.FeatureLayerCollection.Pin2MouseClick -= MapMarkerMouseClick;
        Map.FeatureLayerCollection.PolygonMouseClick -= MapMarkerMouseClick;
			}

      var map = new Calvobex.GoogleMap.Maps.Wpf.Map
			{
				CalvobexGoogleMapLicenseKey = "CALVOBEX_GOOGLEMAP_LICENSE_KEY",
				GoogleApiKey = Program.Settings.GMApiKeyOpen,
				MapFullScreenControlEnable = false,
				MapTypeControlEnable = false,
				MapLanguage = GetMapLanguage(),
				MapTypeId = GetMapType(),
        MapCenter = new Calvobex.GoogleMap.GeoData.LatLng(50, 10),
        MapZoom = 5
      };

			// When offline, Map becomes null and no handlers are attached, so layers, editing and
			// navigation stay inactive until the next InitMap.
			if (map.IsConnectedToInternet)
			{
        map.MapInitialized += MapInitialized;
				map.MapZoomChanged += MapZoomChanged;
        map.FeatureLayerCollection.Pin2MouseClick += MapMarkerMouseClick;
        map.FeatureLayerCollection.PolygonMouseClick += MapMarkerMouseClick;
				Map = map;
			}
			else
			{
				Map = null;
			}
		}

		/// <summary>
		/// Only exact two-letter matches are mapped. A culture name such as "de-ch", once
		/// lowercased, matches none of the cases and falls back to English.
		/// </summary>
		private Calvobex.GoogleMap.Languages.ELanguage GetMapLanguage()
		{
			switch (Program.Settings.CultureName.ToLower())
			{
				case "de": return Calvobex.GoogleMap.Languages.ELanguage.EL_German;
				case "fr": return Calvobex.GoogleMap.Languages.ELanguage.EL_French;
				case "it": return Calvobex.GoogleMap.Languages.ELanguage.EL_Italian;
				default: return Calvobex.GoogleMap.Languages.ELanguage.EL_English;
			}
		}

		/// <summary>
		/// GMMapType is stored as an int: 1 is satellite, 2 is hybrid, 3 is terrain, and any other
		/// value is road.
		/// </summary>
		private Calvobex.GoogleMap.Maps.MapTypeIdOption GetMapType()
		{
			switch (Program.Settings.GMMapType)
			{
        case 1: return Calvobex.GoogleMap.Maps.MapTypeIdOption.Satellite;
				case 2: return Calvobex.GoogleMap.Maps.MapTypeIdOption.Hybrid;
				case 3: return Calvobex.GoogleMap.Maps.MapTypeIdOption.Terrain;
				default: return Calvobex.GoogleMap.Maps.MapTypeIdOption.Road;
			}
		}

		/// <summary>
		/// A single item needs both coordinates. A group needs a geometry that parses from WKB hex
		/// to a Polygon. Anything else gives a feature with neither pin nor polygon, so HasLocation
		/// is expected to be false for it.
		/// </summary>
		private InventoryItemFeature CreateInventoryItemFeature(InventoryItemTableDto inventoryItem, List<DataItem> labelItems)
		{
			string label = GetFeatureLabel(labelItems, inventoryItem);

			if (inventoryItem.IsSingle)
			{
				if (inventoryItem.GpsLongitude.HasValue && inventoryItem.GpsLatitude.HasValue)
				{
          // Pin2 takes latitude first, while the DTO stores longitude and latitude separately, so
          // the order here matters.
          Calvobex.GoogleMap.Features.Markers.Pins.Pin2 pin = new Calvobex.GoogleMap.Features.Markers.Pins.Pin2((double)inventoryItem.GpsLatitude.Value, (double)inventoryItem.GpsLongitude.Value, label, label);
          return new InventoryItemFeature(inventoryItem, label, pin, null);
				}
			}
			if (inventoryItem.IsGroup && !string.IsNullOrEmpty(inventoryItem.GroupGeometry))
			{
				// WKB stores X as longitude and Y as latitude, so every coordinate is swapped to
				// (Y, X) when building LatLngs.
				if (Mapsui.Geometries.Geometry.GeomFromWKB(inventoryItem.GroupGeometry.ToByteArray()) is Mapsui.Geometries.Polygon polygon)
				{
					// The group's pin goes at the point GetPolyLabelPoint returns, so a group can
					// be clicked through its pin as well as its polygon.
					var label_center = polygon.GetPolyLabelPoint(1);
          Calvobex.GoogleMap.Features.Markers.Pins.Pin2 pin = new Calvobex.GoogleMap.Features.Markers.Pins.Pin2(label_center.Y, label_center.X, label, label);
          // Only the exterior ring is converted, so interior rings are not drawn.
          Calvobex.GoogleMap.Features.Polygon polyline = new Calvobex.GoogleMap.Features.Polygon(new List<Calvobex.GoogleMap.GeoData.Path> { new Calvobex.GoogleMap.GeoData.Path(polygon.ExteriorRing.Vertices.Select(x => new Calvobex.GoogleMap.GeoData.LatLng(x.Y, x.X)).ToList()) });


          return new InventoryItemFeature(inventoryItem, label, pin, polyline);
				}
			}


			return new InventoryItemFeature(inventoryItem, label, null, null);
		}

		/// <summary>
		/// Joins the non-empty display values with newlines, in settings order. For example, values
		/// "12", "" and "Oak" give "12" and "Oak" on two lines. The result is an empty string when
		/// no value is present.
		/// </summary>
		private string GetFeatureLabel(List<DataItem> labelItems, InventoryItemTableDto inventoryItem)
		{
			string label = "";

			foreach (var item in labelItems)
			{
				var display_value = DataExport.GetDisplayValue(item, inventoryItem, true);
				if (!string.IsNullOrEmpty(display_value))
				{
					if (label.Length > 0)
					{
						label += Environment.NewLine;
					}

					label += display_value;
				}
			}

			return label;
		}

		/// <summary>
		/// For dropdown columns this picks which lookup text is shown: the code, the description,
		/// or the display text for any other format. It changes the DataItem that Parent returns.
		/// </summary>
		private DataItem GetLabelDataItem(MarkerLabelItem item)
		{
			var data_item = Parent.GetDataItem(item.Id);
			if (data_item != null)
			{
				if (data_item.ColumnType == TableColumn.ColumnTypes.DropDown)
				{
					data_item.DropDownDisplayMemberPath = item.LookuptableFormat == LookuptableFormat.Code ? "CodeText" : item.LookuptableFormat == LookuptableFormat.Description ? "DescriptionText" : "DisplayText";
				}
				return data_item;
			}

			return null;
		}

		/// <summary>
		/// Clears both layers and refills them from _loadedFeatures; it does nothing before
		/// MapInitialized. Indices are positions in the layer collections and are reassigned on
		/// every run. Every located feature gets a pin, and groups also get a polygon, so polygon
		/// indices run behind pin indices. For example, [single S, group G, single T] gives S pin
		/// 0, G pin 1 and polygon 0, and T pin 2.
		/// </summary>
		private void LoadFeatures()
		{
			if (_inventoryItemLayer != null && _polygonLayer != null)
			{
        _inventoryItemLayer.MarkerCollection.RemoveAll();
        _polygonLayer.Collection.RemoveAll();

        _loadedFeaturesBoundingBox = null;

				int pin_idx = 0;
				int pol_idx = 0;

				foreach (var item in _loadedFeatures)
				{
					item.PinIndex = null;
					item.PolygonIndex = null;

					var display_mode = _selectedInventoryItems.Contains(item.InventoryItem) ? Calvobex.GoogleMap.DisplaySettings.DisplayModeOption.Highlighted : Calvobex.GoogleMap.DisplaySettings.DisplayModeOption.Normal;
					var filtered = _filteredInventoryItems.Contains(item);

					_inventoryItemLayer.MarkerCollection.Add(item.Pin);
					_inventoryItemLayer.MarkerCollection.SetDisplayMode(pin_idx, display_mode);
					if (filtered)
					{
            // The filtered override applies only to Normal mode, so a selected filtered item still
            // shows the highlight style.
            _inventoryItemLayer.MarkerCollection.SetDisplaySettings(pin_idx, DisplayModeOption.Normal, _filteredPinSettings);
					}
					item.PinIndex = pin_idx;
					// Hiding labels only changes the text shown on the map; Pin.Description keeps
					// the label, so turning labels on again needs only another LoadFeatures.
					var text = Program.Settings.GMTreeMarkersLabelVisible ? item.Pin.Description : " ";
          _inventoryItemLayer.MarkerCollection.SetText(pin_idx, text);

					pin_idx++;

					if (item.IsGroup)
					{
						_polygonLayer.Collection.Add(item.Polygon);
					  _polygonLayer.Collection.SetDisplayMode(pol_idx, display_mode);
						if (filtered)
						{
              _polygonLayer.Collection.SetDisplaySettings(pol_idx, DisplayModeOption.Normal, _filteredPolygonSettings);
						}
						item.PolygonIndex = pol_idx;
						pol_idx++;
					}

					// Each located feature's box is merged into the running union that zoom-all
					// uses.
					var bbox = item.GetBoundingBox();
					if (bbox != null)
					{
						if (_loadedFeaturesBoundingBox == null)
						{
							_loadedFeaturesBoundingBox = bbox;
						}
						else
						{
							_loadedFeaturesBoundingBox = _loadedFeaturesBoundingBox.Join(bbox);
						}
					}
				}
			}
		}

		/// <summary>
		/// Polygons show only above zoom 14, so distant views show pins only; MapZoomChanged calls
		/// this again on every zoom change.
		/// </summary>
		private void SetLayersVisibility()
		{
			if (_inventoryItemLayer != null)
			{
				_inventoryItemLayer.Visible = Tools.TreeMarkersVisible;
			}

			if (_polygonLayer != null)
			{
				_polygonLayer.Visible = Tools.TreeMarkersVisible && Map != null && Map.MapZoom > 14;
			}
		}

		/// <summary>
		/// Rebuilds the normal, highlight and filtered styles from settings. GMGroupOpacity is a
		/// percentage: fill is value/100, and stroke is min(100, 1.2 × value)/100. For example, 50
		/// gives fill 0.5 and stroke 0.6, and 90 gives fill 0.9 and stroke 1.0.
		/// </summary>
		private void SetLayersStyle()
		{
			if (_inventoryItemLayer != null)
			{
        _inventoryItemLayer.MarkerDisplaySettings = new Pin2DisplaySettings()
        {
          BorderColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersColor),
          FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersColor),
          TextColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersLabelColor),
          TextPosition = Program.Settings.GMTreeMarkersLabelPosition == MarkerLabelPosition.Top ? Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerTextPosition.Top : Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerTextPosition.Bottom,
          Size = GetMarkerSize()
        };		
				_inventoryItemLayer.MarkerHighlightDisplaySettings = new Pin2DisplaySettings
				{
					BorderColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersSelectedColor),
					FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersSelectedColor),
					TextColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersLabelColor),
          TextPosition = Program.Settings.GMTreeMarkersLabelPosition == MarkerLabelPosition.Top ? Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerTextPosition.Top : Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerTextPosition.Bottom,
          Size = GetMarkerSize()
				};
			}

			if (_polygonLayer != null)
			{
				_polygonLayer.DisplaySettings = new PolygonDisplaySettings()
				{
					StrokeColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersGroupColor),
					FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersGroupColor),

					FillOpacity = Program.Settings.GMGroupOpacity / 100d,
					StrokeOpacity = Math.Min(100, (1.2 * Program.Settings.GMGroupOpacity)) / 100d
				};
				_polygonLayer.HighlightDisplaySettings = new PolygonDisplaySettings()
				{
					StrokeColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersSelectedColor),
					FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersSelectedColor),

					FillOpacity = (Program.Settings.GMGroupOpacity / 100d),
					StrokeOpacity = (Math.Min(100, 1.2 * Program.Settings.GMGroupOpacity)) / 100d
				};
			}

			if (_inventoryItemLayer != null && _polygonLayer != null)
			{
				//Filter
				_filteredPinSettings = new Pin2DisplaySettings
				{
					BorderColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersFilteredColor),
					FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersFilteredColor),
					TextColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersLabelColor),
					TextPosition = Program.Settings.GMTreeMarkersLabelPosition == MarkerLabelPosition.Top ? Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerTextPosition.Top : Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerTextPosition.Bottom,
					Size = GetMarkerSize()
				};
				_filteredPolygonSettings = new PolygonDisplaySettings()
				{
					StrokeColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersFilteredColor),
					FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersFilteredColor),

					FillOpacity = Program.Settings.GMGroupOpacity / 100d,
					StrokeOpacity = Math.Min(100, (1.2 * Program.Settings.GMGroupOpacity)) / 100d,
				};
				// The filtered per-feature overrides hold the old settings objects, so they are
				// reapplied with the new ones.
				foreach (var item in _filteredInventoryItems)
				{
					if (item.PinIndex.HasValue)
					{
            _inventoryItemLayer.MarkerCollection.SetDisplaySettings(item.PinIndex.Value, DisplayModeOption.Normal, _filteredPinSettings);
					}
					if (item.PolygonIndex.HasValue)
					{
            _polygonLayer.Collection.SetDisplaySettings(item.PolygonIndex.Value, DisplayModeOption.Normal, _filteredPolygonSettings);
					}
				}
			}
		}

    /// <summary>
    /// GMTreeMarkersSize is stored as an int: 1 is small, 2 is medium, 3 is large, and any other
    /// value is normal.
    /// </summary>
    private Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerSize GetMarkerSize()
    {
      switch (Program.Settings.GMTreeMarkersSize)
      {
        case 1: return Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerSize.Small;
        case 2: return Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerSize.Medium;
        case 3: return Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerSize.Large;
        default: return Calvobex.GoogleMap.DisplaySettings.Markers.EMarkerSize.Normal;
      }
    }

		private void InitToolbarItems()
		{
			var mode_selector = new PopupBox
			{
				Style = (Style)Application.Current.Resources["MapEditModeSelector"],
				DataContext = this
			};
			mode_selector.Localize("EditMode", nameof(Control.ToolTip));
			// While a mode is active, a press on the selector's toggle or icon turns editing off
			// and is marked handled, so the popup does not open.
			mode_selector.PreviewMouseDown += (o, e) =>
			{
				if (IsEditModeActive)
				{
					if (e.Source is ToggleButton || e.Source is ISiIcon)
					{
						SetEditMode(MapEditMode.Off);
						e.Handled = true;
					}
				}
			};
			ToolbarItems.Add(mode_selector);

			// Hidden at first; UpdateGpsLocationButtonVisibility shows it only while the editor
			// waits for a location and GPS is on.
			_gpsLocationButton = new Button
			{
				Content = new MahApps.Metro.IconPacks.PackIconMaterial { Kind = PackIconMaterialKind.Crosshairs },
				Foreground = new SolidColorBrush(Colors.Green),
				Visibility = Visibility.Collapsed
			};
			_gpsLocationButton.Localize("GpsLocation", nameof(Control.ToolTip));
			_gpsLocationButton.Click += GpsLocationButtonClick;
			ToolbarItems.Add(_gpsLocationButton);

			_undoEditButton = new Button
			{
				Content = new ISiIcon { Kind = ISiIconKind.PencilBack, Width = 22 },
				Foreground = (Brush)Application.Current.Resources["HighlightItemBrush"],
				Visibility = System.Windows.Visibility.Collapsed
			};
			_undoEditButton.Localize("UndoEditStep", nameof(Control.ToolTip));
			_undoEditButton.Click += UndoEditButtonClick;
			ToolbarItems.Add(_undoEditButton);

			var zoom_all_button = new Button
			{
				Content = new MahApps.Metro.IconPacks.PackIconMaterial { Kind = PackIconMaterialKind.Magnify }
			};
			zoom_all_button.Localize("ZoomAllInventoryItems", nameof(Control.ToolTip));
			zoom_all_button.Click += ZoomAllButtonClick;
			ToolbarItems.Add(zoom_all_button);

			var gps_toggle_button = new ToggleButton
			{
				Style = (Style)Application.Current.Resources["GpsSwitchStyle"],
				DataContext = this
			};
			gps_toggle_button.Localize("GpsSwitch", nameof(Control.ToolTip));
			ToolbarItems.Add(gps_toggle_button);
		}

		/// <summary>
		/// Does nothing when the map is missing, the layers are not yet created, or pins are
		/// hidden. Without showAll it fits the selected located features. It fits everything only
		/// when nothing is selected and no edit mode is active. If the selection consists only of
		/// items without a location, the map does not move.
		/// </summary>
		private void NavigateToInventoryItems(bool showAll = false)
		{
			if (Map != null && _inventoryItemLayer != null && _inventoryItemLayer.Visible)
			{
				if (showAll)
				{
					NavigateTo(_loadedFeaturesBoundingBox);
				}
				else
				{
					var features = _selectedInventoryItems.Where(x => _loadedInventoryItems.ContainsKey(x)).Select(x => _loadedInventoryItems[x]).Where(x => x != null).ToList();
					if (features.Count > 0)
					{
						var bboxes = features.Where(x => x.HasLocation).Select(x => x.GetBoundingBox()).ToList();
						if (bboxes.Count > 0)
						{
							// Builds one box that covers all the selected features' boxes.
							var unifiedBBox = new Mapsui.Geometries.BoundingBox(bboxes);

							NavigateTo(unifiedBBox);
						}
					}
					else if (!IsEditModeActive && _selectedInventoryItems.Count == 0)
					{
						NavigateTo(_loadedFeaturesBoundingBox);
					}
				}
			}
		}

    private void NavigateTo(Mapsui.Geometries.BoundingBox boundingBox)
    {
      if (Map != null && boundingBox != null)
      {
        Map.FitBounds(boundingBox.ToLatLngBounds());
      }
    }

    /// <summary>
    /// Moves only the center and keeps the current zoom. Map must not be null.
    /// </summary>
    public void NavigateTo(double latitude, double longitude)
		{
			Map.MapCenter = new Calvobex.GoogleMap.GeoData.LatLng(latitude, longitude);
		}

		/// <summary>
		/// AddTree is enabled only when the list can create items, and Remove only when something
		/// is selected; both flags are kept current by InventoryItemListControlPropertyChanged.
		/// </summary>
		private void InitEditModes()
		{
			EditModes = new List<EditMode>()
			{
				new EditMode(MapEditMode.Off, "EditModeOff", ISiIconKind.PencilOff),
				new EditMode(MapEditMode.AddTree, "EditModeAddTree", ISiIconKind.TreeAdd) { IsEnabled = Parent.Parent.Parent.InventoryItemListControl.CanNew },
				new EditMode(MapEditMode.Add, "EditModeAdd", ISiIconKind.MarkerAdd),
				new EditMode(MapEditMode.Edit, "EditModeEdit", ISiIconKind.MarkerMove),
				new EditMode(MapEditMode.Remove, "EditModeRemove", ISiIconKind.MarkerRemove) { IsEnabled = Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount > 0 }
			};

			SelectedEditMode = EditModes.First();
		}

		/// <summary>
		/// Remove acts as a one-shot command: it runs the removal and then returns to Off. Every
		/// other mode change clears the undo history, so undo covers only the steps of one mode
		/// session.
		/// </summary>
		private async Task EditModeChanged()
		{
			if (EditMode == MapEditMode.Remove)
			{
				await RemoveGeometries();
				SetEditMode(MapEditMode.Off);
			}
			else
			{
				_editHistory.Clear();
				UpdateEditMode();
			}
		}

		/// <summary>
		/// First throws if the mode is missing from EditModes; every mode passed here is in the
		/// list built by InitEditModes.
		/// </summary>
		private void SetEditMode(MapEditMode mode)
		{
			SelectedEditMode = EditModes.Where(x => x.Mode == mode).First();
		}

		/// <summary>
		/// AddTree creates a new item at the clicked point (manager Add). Add places a location for
		/// the selected items (manager Set). Edit moves existing geometry.
		/// </summary>
		private GoogleEditManager.EditModes GetManagerEditMode(MapEditMode mode)
		{
			switch (mode)
			{
				case MapEditMode.AddTree:
					return GoogleEditManager.EditModes.Add;

				case MapEditMode.Edit:
					return GoogleEditManager.EditModes.Edit;

				case MapEditMode.Add:
					return GoogleEditManager.EditModes.Set;

				default:
					return GoogleEditManager.EditModes.Off;
			}
		}

		/// <summary>
		/// Acts only while the edit manager is active, that is, after MapInitialized and before the
		/// next InitMap. Off stops editing and, when leaving tree adding, resets the add dialog's
		/// level, type and last-created values. The other modes force pins visible and restart the
		/// editor with the selected features in selection order; AddTree gets no items.
		/// </summary>
		private void UpdateEditMode()
		{
			if (EditManager.IsActive)
			{
				switch (EditMode)
				{
					case MapEditMode.Off:
						if (EditManager.EditMode == GoogleEditManager.EditModes.Add)
						{
							//Clear temporary object for new tree
							InventoryItemAddViewModel.SetLevel(null);
							InventoryItemAddViewModel.SelectedType = InventoryItemAddViewModel?.Types?.First();
							Parent.Parent.Parent.LastCreatedNumber = null;
							Parent.Parent.Parent.LastCreatedTag = null;
						}
						EditManager.StopEdit();
						break;

					case MapEditMode.Add:
					case MapEditMode.AddTree:
					case MapEditMode.Edit:
						if (!Tools.TreeMarkersVisible)
						{
							Tools.TreeMarkersVisible = true;
						}

						GoogleEditManager.EditModes mode = GetManagerEditMode(EditMode);
						List<InventoryItemFeature> editItems = null;
						if (mode == GoogleEditManager.EditModes.Edit || mode == GoogleEditManager.EditModes.Set)
						{
							editItems = _loadedInventoryItems.Where(x => _selectedInventoryItems.Contains(x.Key)).OrderBy(x => _selectedInventoryItems.IndexOf(x.Key)).Select(x => x.Value).ToList();
						}

						EditManager.StartEdit(mode, editItems);
						break;
				}
			}
		}

		/// <summary>
		/// Works on the list control's selection. After confirmation it clears coordinates or group
		/// geometry in the database and on the matching loaded DTOs, then saves once. Items that
		/// already have no location are skipped. Errors are logged and shown. The loading indicator
		/// is stopped in every case, including cancel and empty selection.
		/// </summary>
		private async Task RemoveGeometries()
		{
			try
			{
				var inventoryItemGuids = Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Cast<InventoryItemDto>().Select(x => x.Guid).ToList();
				if (inventoryItemGuids.Count > 0)
				{
					var res = await ParentWindow.ShowConfirmDialog(LocalizationHelper.GetLocalized($"Messages.{"RemoveGeometriesTitle"}"), $"{LocalizationHelper.GetLocalized($"Messages.{"RemoveGeometries"}", inventoryItemGuids.Count.ToString())}");
					if (res.Type == DialogResultType.Yes)
					{
						Parent.StartLoading();

						await Task.Run(async () =>
						{
							using (IRepository repo = Database.GetRepository())
							{
								var inventoryItems = await repo.GetQueryable<Data.Models.InventoryItem>().Where(x => inventoryItemGuids.Contains(x.Guid)).ToListAsync();
								foreach (var inventoryItem in inventoryItems)
								{
									InventoryItemTableDto inventoryItemDto = null;
									Execute.OnUIThread(() => inventoryItemDto = _loadedInventoryItems.Where(x => x.Key.Guid == inventoryItem.Guid).Select(x => x.Key).FirstOrDefault());

									// Single items lose both coordinates, and groups lose their
									// geometry; the DTO and its feature are updated only when the
									// item is loaded in this view.
									if (inventoryItem is IInventoryItemSingle single)
									{
										if (single.GpsLongitude == null && single.GpsLatitude == null)
										{
											continue;
										}

										single.GpsLongitude = null;
										single.GpsLatitude = null;

										if (inventoryItemDto != null)
										{
											Execute.OnUIThread(() =>
											{
												inventoryItemDto.GpsLongitude = single.GpsLongitude;
												inventoryItemDto.GpsLatitude = single.GpsLatitude;

												Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(inventoryItem);
												UpdateInventoryItemFeature(inventoryItemDto);
											});
										}
									}
									else if (inventoryItem is IInventoryItemGroup group)
									{
										if (group.GroupGeometry == null)
										{
											continue;
										}

										group.GroupGeometry = null;
										if (inventoryItemDto != null)
										{
											Execute.OnUIThread(() =>
											{
												inventoryItemDto.GroupGeometry = group.GroupGeometry;
												Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(inventoryItem);
												UpdateInventoryItemFeature(inventoryItemDto);
											});
										}
									}
								}

								await repo.SaveAsync();
							}
						});

						// Runs after the worker task, so the layers are rebuilt with the cleared
						// items left out.
						LoadFeatures();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				await ParentWindow.ShowErrorDialog(ex.Message);
			}
			finally
			{
				Parent.StopLoading();
			}
		}

		/// <summary>
		/// Replaces a loaded DTO's feature with one built from its current geometry and adds it to
		/// _loadedFeatures only if it has a location. It does not touch the layers, so callers must
		/// run LoadFeatures afterwards. DTOs that are not loaded are ignored.
		/// </summary>
		private void UpdateInventoryItemFeature(InventoryItemTableDto inventoryItem)
		{
			if (_loadedInventoryItems.ContainsKey(inventoryItem))
			{
				var feature = _loadedInventoryItems[inventoryItem];
				if (feature != null && _loadedFeatures.Contains(feature))
				{
					_loadedFeatures.Remove(feature);
				}

				var labelItems = Program.Settings.GMTreeMarkersLabelItems.Select(x => Parent.GetDataItem(x.Id)).Where(x => x != null).ToList();
				feature = CreateInventoryItemFeature(inventoryItem, labelItems);
				if (feature.HasLocation)
				{
					_loadedFeatures.Add(feature);
				}

				_loadedInventoryItems[inventoryItem] = feature;
			}
		}

		/// <summary>
		/// Copies edit results into the DTOs: a single item takes NewLocation, and a group's
		/// NewPath becomes a polygon stored as WKB hex, with longitude as X and latitude as Y to
		/// match CreateInventoryItemFeature. It returns how many DTOs were written; features marked
		/// as changed but lacking matching data are not counted.
		/// </summary>
		private int UpdateDtoGeometry(List<InventoryItemFeature> editedItems)
		{
			int res = 0;

			foreach (var feature in editedItems.Where(x => x.HasNewLocation))
			{
        if (feature.InventoryItem.IsSingle && feature.NewLocation != null)
				{
          feature.InventoryItem.GpsLongitude = (decimal?)feature.NewLocation.Lng;
          feature.InventoryItem.GpsLatitude = (decimal?)feature.NewLocation.Lat;
          res++;
				}
        else if (feature.InventoryItem.IsGroup && feature.NewPath != null)
				{
          var polygon = new Mapsui.Geometries.Polygon(new Mapsui.Geometries.LinearRing(feature.NewPath.LatLngs.Select(x => new double[] { x.Lng, x.Lat })));
					feature.InventoryItem.GroupGeometry = ((Mapsui.Geometries.Geometry)polygon).AsBinary().ToHexString();
					res++;
				}
			}

			return res;
		}

		/// <summary>
		/// Scans the list forward from the current index for the next item that is loaded here but
		/// has no location, and makes it the only selection. Items not loaded in this view are
		/// skipped. If none is found, the selection stays as it is.
		/// </summary>
		private void NextNotInMap()
		{
			for (int i = Parent.Parent.Parent.InventoryItemListControl.SelectedIndex + 1; i < Parent.Parent.Parent.InventoryItemListControl.InventoryItemsCount; i++)
			{
				var item = Parent.Parent.Parent.InventoryItemListControl.GetItemAt(i);
				if (item != null)
				{
					var dtoItem = _loadedInventoryItems.Where(x => x.Key.Guid == item.Guid).Select(x => x.Key).FirstOrDefault();
					if (dtoItem != null && !dtoItem.HasLocation)
					{
						if (Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
						{
							Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
						}

						Parent.Parent.Parent.SelectedInventoryItems = new List<Guid> { dtoItem.Guid };
						Parent.Parent.Parent.InventoryItemListControl.SelectedIndex = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Writes the DTO geometry, which UpdateDtoGeometry has already set, to the matching
		/// database entities of the changed features, refreshes their list rows and saves once.
		/// Nothing is queried when no feature changed.
		/// </summary>
		private async Task SaveEditedLocation(List<InventoryItemFeature> items)
		{
			try
			{
				Parent.StartLoading();

				await Task.Run(async () =>
				{
					var editedItems = items.Where(x => x.HasNewLocation).ToList();
					var guids = editedItems.Select(x => x.InventoryItem.Guid).ToList();
					if (guids.Count > 0)
					{
						using (IRepository repo = Database.GetRepository())
						{
							var inventoryItems = await repo.GetQueryable<Data.Models.InventoryItem>().Where(x => guids.Contains(x.Guid)).ToListAsync();

							foreach (var item in editedItems)
							{
								var inventoryItem = inventoryItems.Where(x => x.Guid == item.InventoryItem.Guid).FirstOrDefault();
								if (inventoryItem != null)
								{
									if (inventoryItem is IInventoryItemSingle single)
									{
										single.GpsLongitude = item.InventoryItem.GpsLongitude;
										single.GpsLatitude = item.InventoryItem.GpsLatitude;
									}
									else if (inventoryItem is IInventoryItemGroup group)
									{
										group.GroupGeometry = item.InventoryItem.GroupGeometry;
									}

									Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(inventoryItem);
								}
							}

							await repo.SaveAsync();
						}
					}
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				await ParentWindow.ShowErrorDialog(ex.Message);
			}
			finally
			{
				Parent.StopLoading();
			}
		}

		/// <summary>
		/// Used by undo. It writes whatever the DTOs hold, including null coordinates or geometry,
		/// so restoring an unplaced state clears the location again.
		/// </summary>
		private async Task SaveEditedLocation(List<InventoryItemTableDto> inventoryItems)
		{
			try
			{
				Parent.StartLoading();

				await Task.Run(async () =>
				{
					using (IRepository repo = Database.GetRepository())
					{
						var inventoryItemGuids = inventoryItems.Select(x => x.Guid).ToList();
						var dbInventoryItems = await repo.GetQueryable<Data.Models.InventoryItem>().Where(x => inventoryItemGuids.Contains(x.Guid)).ToListAsync();

						foreach (var inventoryItem in dbInventoryItems)
						{
							var dtoItem = inventoryItems.Where(x => x.Guid == inventoryItem.Guid).FirstOrDefault();
							if (dtoItem != null)
							{
								if (inventoryItem is IInventoryItemSingle single)
								{
									single.GpsLongitude = dtoItem.GpsLongitude;
									single.GpsLatitude = dtoItem.GpsLatitude;
								}
								else if (inventoryItem is IInventoryItemGroup group)
								{
									group.GroupGeometry = dtoItem.GroupGeometry;
								}

								Parent.Parent.Parent.InventoryItemListControl.UpdateLocationData(inventoryItem);
							}
						}

						await repo.SaveAsync();
					}
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				await ParentWindow.ShowErrorDialog(ex.Message);
			}
			finally
			{
				Parent.StopLoading();
			}
		}

		/// <summary>
		/// Marshalled to the UI thread because it is called from GPS and edit manager events.
		/// </summary>
		private void UpdateGpsLocationButtonVisibility()
		{
			Execute.OnUIThread(() =>
			{
				if (GpsManager.Status == GpsStatus.On && EditManager != null && EditManager.IsWaitingForLocation)
				{
					_gpsLocationButton.Visibility = Visibility.Visible;
				}
				else
				{
					_gpsLocationButton.Visibility = Visibility.Collapsed;
				}
			});
		}

		/// <summary>
		/// Does nothing unless the Google map is active and the GPS layer exists. The single marker
		/// at index 0 is created on the first fix and moved afterwards. The map recentres while GPS
		/// is still Initializing, or on every fix when MapGpsCenter is set.
		/// </summary>
		private void SetGpsMarkerLocation()
		{
			if (Parent.GoogleActive && _gpsLayer != null)
			{
				Execute.OnUIThread(() =>
				{
					if (GpsManager.HasLocation)
					{
						if (_gpsLayer.MarkerCollection.Count == 0)
						{
              _gpsLayer.MarkerCollection.Add(new Calvobex.GoogleMap.Features.Markers.Legacy.DotPin(GpsManager.Latitude.Value, GpsManager.Longitude.Value, LocalizationHelper.GetLocalized("CurrentGpsLocation")));
						}
						else
						{
							_gpsLayer.MarkerCollection.SetLocation(0, GpsManager.Latitude.Value, GpsManager.Longitude.Value);
						}

						if (GpsManager.Status == GpsStatus.Initializing || Program.Settings.MapGpsCenter)
						{
							NavigateTo(GpsManager.Latitude.Value, GpsManager.Longitude.Value);
						}
					}
				});
			}
		}

		private void SetGpsLayerStyles()
		{
			if (_gpsLayer != null)
			{
				_gpsLayer.MarkerDisplaySettings = new Calvobex.GoogleMap.DisplaySettings.Markers.Legacy.DotPinDisplaySettings()
				{
					FillColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.MapGpsMarkerColor)
				};
			}
		}

		/// <summary>
		/// Moving is allowed when multi-move is on or at most one item is selected; for example,
		/// with MapMultiMove off and 3 items selected, Edit is disabled. If Edit is the current
		/// mode when it becomes disabled, the mode switches to Off.
		/// </summary>
		private void SetEditModeVisibility()
    {
      var mode_edit = EditModes?.Where(x => x.Mode == MapEditMode.Edit).FirstOrDefault();
			if (mode_edit != null)
			{
				mode_edit.IsEnabled = Program.Settings.MapMultiMove || Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount <= 1;
        if (SelectedEditMode == mode_edit && !mode_edit.IsEnabled)
        {
          Execute.OnUIThread(() =>
          {
            SetEditMode(MapEditMode.Off);
          });
        }
      }
    }

    #region Events

    /// <summary>
    /// Culture or API key changes rebuild the map, but only if one exists. Map type is applied in
    /// place. Style settings restyle the layers. Label visibility needs LoadFeatures because the
    /// text is set per pin. GPS settings enable or restart the GPS manager.
    /// </summary>
    private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Program.Settings.Culture)
					|| e.PropertyName == nameof(Program.Settings.GMApiKey))
			{
				if (Map != null)
				{
					InitMap();
				}
			}
			else if (e.PropertyName == nameof(Program.Settings.GMMapType))
			{
				if (Map != null)
				{
					Map.MapTypeId = GetMapType();
				}
			}
			else if (e.PropertyName == nameof(Program.Settings.GMTreeMarkersColor)
					|| e.PropertyName == nameof(Program.Settings.GMTreeMarkersGroupColor)
					|| e.PropertyName == nameof(Program.Settings.GMTreeMarkersSelectedColor)
					|| e.PropertyName == nameof(Program.Settings.GMTreeMarkersLabelColor)
					|| e.PropertyName == nameof(Program.Settings.GMTreeMarkersLabelPosition)
					|| e.PropertyName == nameof(Program.Settings.GMTreeMarkersSize)
					|| e.PropertyName == nameof(Program.Settings.GMGroupOpacity)
					|| e.PropertyName == nameof(Program.Settings.GMTreeMarkersFilteredColor))
			{
				SetLayersStyle();
			}
			else if (e.PropertyName == nameof(Program.Settings.GMTreeMarkersLabelVisible))
			{
				LoadFeatures();
			}
			else if (e.PropertyName == nameof(Program.Settings.MapGpsEnabled))
			{
				if (Program.Settings.MapGpsEnabled)
				{
					Tools.LoadComPorts();
				}

				GpsManager.IsEnabled = Program.Settings.MapGpsEnabled;
				if (_gpsLayer != null)
				{
					_gpsLayer.Visible = Program.Settings.MapGpsEnabled;
				}
			}
			else if (e.PropertyName == nameof(Program.Settings.MapGpsExternal)
					|| e.PropertyName == nameof(Program.Settings.MapGpsExternalPort)
					|| e.PropertyName == nameof(Program.Settings.MapGpsExternalBaudRate))
			{
				if (e.PropertyName == nameof(Program.Settings.MapGpsExternal) && Program.Settings.MapGpsExternal)
				{
					Tools.LoadComPorts();
				}

				GpsManager.Restart();
			}
			else if (e.PropertyName == nameof(Program.Settings.MapGpsMarkerColor))
			{
				SetGpsLayerStyles();
			}

			else if (e.PropertyName == nameof(Program.Settings.MapMultiMove))
			{
				SetEditModeVisibility();
			}
		}

		/// <summary>
		/// Creates the pin, polygon and GPS layers and hands the first two to the edit manager.
		/// Styles are built before LoadFeatures so that the filtered settings objects exist when
		/// features are added.
		/// </summary>
		private void MapInitialized(object sender, RoutedEventArgs e)
		{
			if (Map != null)
      {
        _inventoryItemLayer = Map.FeatureLayerCollection.AddPin2Layer(INVENTORY_ITEMS_LAYER_ID);
        _polygonLayer = Map.FeatureLayerCollection.AddPolygonLayer(POLYGONS_LAYER_ID);

        _gpsLayer = Map.FeatureLayerCollection.AddDotPinLayer(GPS_LAYER_ID);
				_gpsLayer.Visible = Program.Settings.MapGpsEnabled;
				_gpsLayer.MarkerClickable = false;
				_gpsLayer.MarkerInspectable = false;

				EditManager.Activate(Map, _inventoryItemLayer, _polygonLayer);

				SetLayersVisibility();
				SetLayersStyle();
				SetGpsLayerStyles();

				LoadFeatures();
				NavigateToInventoryItems();
			}
		}

		private void MapZoomChanged(object sender, RoutedEventArgs e)
		{
			if (_polygonLayer != null)
			{
				SetLayersVisibility();
			}
		}

    /// <summary>
    /// The clicked feature is found by layer id and index. Clicking the only selected item without
    /// Shift does nothing. With Shift, the click is passed on as an additive selection.
    /// </summary>
    private void MapMarkerMouseClick(object sender, RoutedEventArgs e)
    {
			if (e is Calvobex.GoogleMap.FeatureLayers.Events.Wpf.FeatureMouseClickRoutedEventArgs evt)
			{
        InventoryItemFeature feature = null;
        if (evt.LayerId == INVENTORY_ITEMS_LAYER_ID)
        {
          feature = _loadedFeatures.FirstOrDefault(x => x.PinIndex == evt.FeatureIndex);
        }
        else if (evt.LayerId == POLYGONS_LAYER_ID)
        {
          feature = _loadedFeatures.FirstOrDefault(x => x.PolygonIndex == evt.FeatureIndex);
        }

        if (feature != null)
        {
          if (_selectedInventoryItems.Count == 1 && _selectedInventoryItems.First().Guid == feature.InventoryItem.Guid && Keyboard.Modifiers != ModifierKeys.Shift)
          {
            return;
          }

          _doNotNavigateAfterSelection = true;

          Parent.ProjectDetail.InventoryItemListControl.SelectInventoryItem(feature.InventoryItem.Guid, Keyboard.Modifiers == ModifierKeys.Shift);
        }
      }
    }

    #endregion

    #region Edit tools

    private void ZoomAllButtonClick(object sender, RoutedEventArgs e)
		{
			NavigateToInventoryItems(showAll: true);
		}

		/// <summary>
		/// Pops the latest snapshot, copies its geometry back onto loaded DTOs matched by Guid,
		/// rebuilds their features and persists them. It then reselects the restored items, reloads
		/// the layers and restarts the editor. Items that are no longer loaded are skipped, but the
		/// snapshot is consumed anyway.
		/// </summary>
		private async void UndoEditButtonClick(object sender, RoutedEventArgs e)
		{
			if (_editHistory.Count > 0)
			{
				var items = _editHistory.Pop();
				var inventoryItems = new List<InventoryItemTableDto>();
				await _editSave;

				foreach (var item in items)
				{
					if (item != null)
					{
						var inventoryItem = _loadedInventoryItems.Where(x => x.Key.Guid == item.Guid).Select(x => x.Key).FirstOrDefault();
						if (inventoryItem != null)
						{
							if (inventoryItem.IsSingle)
							{
								inventoryItem.GpsLatitude = item.GpsLatitude;
								inventoryItem.GpsLongitude = item.GpsLongitude;
							}
							else if (inventoryItem.IsGroup)
							{
								inventoryItem.GroupGeometry = item.GroupGeometry;
							}

							UpdateInventoryItemFeature(inventoryItem);
							inventoryItems.Add(inventoryItem);
						}
					}
				}

				await SaveEditedLocation(inventoryItems);

				var guids = inventoryItems.Select(x => x.Guid).ToList();
				Parent.ProjectDetail.InventoryItemListControl.SelectInventoryItems(guids.Distinct().ToList());
				LoadFeatures();
				UpdateEditMode();
			}
		}

		/// <summary>
		/// Keeps the enabled state of AddTree, Remove and Edit in line with the list control.
		/// Disabling the active AddTree mode switches it to Off.
		/// </summary>
		private void InventoryItemListControlPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Parent.Parent.Parent.InventoryItemListControl.CanNew))
			{
				var mode = EditModes?.Where(x => x.Mode == MapEditMode.AddTree).FirstOrDefault();
				if (mode != null)
				{
					mode.IsEnabled = Parent.Parent.Parent.InventoryItemListControl.CanNew;
					if (SelectedEditMode == mode && !mode.IsEnabled)
					{
						Execute.OnUIThread(() =>
						{
							SetEditMode(MapEditMode.Off);
						});
					}
				}
			}
			else if (e.PropertyName == nameof(Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount))
			{
				var mode = EditModes?.Where(x => x.Mode == MapEditMode.Remove).FirstOrDefault();
				if (mode != null)
				{
					mode.IsEnabled = Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount > 0;
				}

				SetEditModeVisibility();
			}
		}
		#endregion

		/// <summary>
		/// Only pin visibility is tracked; polygon visibility is derived from it in
		/// SetLayersVisibility.
		/// </summary>
		private void Tools_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Tools.TreeMarkersVisible))
			{
				SetLayersVisibility();
			}
		}

		/// <summary>
		/// Forwards ParentWindow changes because this property only relays the parent's value.
		/// </summary>
		private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Parent.ParentWindow))
			{
				OnPropertyChanged(nameof(ParentWindow));
			}
		}

		private void GpsManager_LocationChanged(object sender, EventArgs e)
		{
			SetGpsMarkerLocation();
		}

		private void GpsManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Ignored while the Google map is not the active one.
			if (e.PropertyName == nameof(GpsManager.Status) && Parent.GoogleActive)
			{
				UpdateGpsLocationButtonVisibility();
			}
		}
    
		/// <summary>
		/// In Add mode it accepts exactly one placed feature and writes its location. It then
		/// selects the next unplaced item, so locations can be placed one after another. The Edit
		/// branch covers moves of one or more items.
		/// </summary>
		private async void EditManagerEditFinished(List<InventoryItemFeature> editingItems)
		{
			if (editingItems == null || editingItems.Count == 0)
			{
				return;
			}

			if (EditMode == MapEditMode.Add)
			{
				if (editingItems.Count == 1 && editingItems.First().HasNewLocation)
				{
					// The clone is taken before UpdateDtoGeometry overwrites the DTO, so the
					// history keeps the pre-edit location.
					var dtoItems = editingItems.Select(x => x.InventoryItem.Clone()).ToList();

					if (UpdateDtoGeometry(editingItems) == 1)
					{
						_editHistory.Push(dtoItems);
						_editSave = SaveEditedLocation(editingItems);
						await _editSave;

						foreach (var item in editingItems)
						{
							// If the loaded feature still has no location, meaning the item was
							// just placed, it is rebuilt so it gets drawn and is passed to the
							// editor.
							if (_loadedInventoryItems.ContainsKey(item.InventoryItem) && !_loadedInventoryItems[item.InventoryItem].HasLocation)
							{
								UpdateInventoryItemFeature(item.InventoryItem);
								EditManager.UpdateEditingItems(new List<InventoryItemFeature> { item });
							}
						}

						NextNotInMap();

						// With a no-location filter active the whole list is reloaded; otherwise
						// only the layers are rebuilt.
						if (Parent.Parent.Parent.FilterSetup.NoLocationFilter)
						{
							Parent.Parent.Parent.ReloadInventoryItems();
						}
						else
						{
							LoadFeatures();
						}
					}
				}
			}

			else if ((EditMode == MapEditMode.Edit || EditManager.EditMode == GoogleEditManager.EditModes.Edit || EditManager.EditMode == GoogleEditManager.EditModes.Set))
			{
				// This branch can also run when the manager is still in Edit or Set while the
				// view's mode is already Off. In that case no history is pushed and the editor is
				// not refreshed.
				var itemsOriginal = editingItems.Where(x => x.HasNewLocation).Select(x => x.InventoryItem).ToList();
				// The clones keep the pre-edit geometry, because UpdateDtoGeometry next overwrites
				// the originals.
				var itemsToSave = itemsOriginal.Select(x => x.Clone()).ToList();

				if (UpdateDtoGeometry(editingItems) > 0)
				{
					if (EditMode != MapEditMode.Off)
					{
						_editHistory.Push(itemsToSave);
					}

					_editSave = SaveEditedLocation(itemsOriginal);
					await _editSave;

					foreach (var item in editingItems)
					{
						if (item.HasNewLocation)
						{
							UpdateInventoryItemFeature(item.InventoryItem);
						}
					}

					LoadFeatures();

					if (EditMode != MapEditMode.Off)
					{
						// UpdateInventoryItemFeature replaced the feature objects, so the editor
						// is given the new ones in selection order.
						editingItems = _loadedInventoryItems.Where(x => _selectedInventoryItems.Contains(x.Key)).OrderBy(x => _selectedInventoryItems.IndexOf(x.Key)).Select(x => x.Value).ToList();
						EditManager.UpdateEditingItems(editingItems);
					}
				}
			}
		}

		/// <summary>
		/// Acts only in AddTree mode with exactly one level displayed. The tag falls back to the
		/// next number when no tag is returned. The add dialog opens on a right click, on a level
		/// change, or when validation fails; otherwise the previous values are reused silently.
		/// Cancelling clears the level. A single item gets the clicked point, and a group gets
		/// CreateSquare's square around it, stored as WKB hex.
		/// </summary>
		private async void EditManagerAddFinished(Mapsui.Geometries.Point lonLat, bool rightClick)
		{
			try
			{
				if (EditMode == MapEditMode.AddTree && Parent.Parent.Parent.LevelsToDisplay.Count == 1)
				{
					var level = Parent.Parent.Parent.LevelsToDisplay.FirstOrDefault();
					if (level != null)
					{
						int nextNumber = await Parent.Parent.Parent.GetNextNumber(level);
						string tag = await Parent.Parent.Parent.GetNextTag(level, true) ?? nextNumber.ToString();

						InventoryItemAddViewModel.ResetRepository();
						InventoryItemAddViewModel.Number = nextNumber;
						InventoryItemAddViewModel.TagString = tag;

						if (rightClick || InventoryItemAddViewModel.Level != level || !InventoryItemAddViewModel.Validate())
						{
							InventoryItemAddViewModel.SetLevel(level);
							InventoryItemAddViewModel.SetProject(Parent.Project);

							var res = await ParentWindow.ShowDialog(InventoryItemAddViewModel);
							if (res.Type != DialogResultType.Ok)
							{
								InventoryItemAddViewModel.SetLevel(null);
								return;
							}
						}

						var inventoryItem = await InventoryItemAddViewModel.CreateInventoryItem();
						if (inventoryItem is IInventoryItemSingle single)
						{
							single.GpsLongitude = (decimal)lonLat.X;
							single.GpsLatitude = (decimal)lonLat.Y;
						}
						else if (inventoryItem is IInventoryItemGroup group)
						{
							var created = lonLat.CreateSquare(5, 4326);
							group.GroupGeometry = ((Mapsui.Geometries.Geometry)created).AsBinary().ToHexString();
						}

						Parent.StartLoading();

						// The insert uses the add view model's repository, on a worker thread.
						await Task.Run(async () =>
						{
							InventoryItemAddViewModel.Repository.Insert(inventoryItem);
							await InventoryItemAddViewModel.Repository.SaveAsync();
						});

						// Recorded so the next add and the edit-mode reset in UpdateEditMode can
						// use or clear these values; the new item is then selected and the list
						// refreshed.
						Parent.Parent.Parent.LastCreatedNumber = inventoryItem.Number;
						Parent.Parent.Parent.LastCreatedTag = inventoryItem.Tag;
						Parent.Parent.Parent.UpdateProjectInventoryItemCount();
						Parent.Parent.Parent.SelectedInventoryItems = new List<Guid> { inventoryItem.Guid };
						await Parent.Parent.Parent.InventoryItemListControl.Refresh();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				await ParentWindow.ShowErrorDialog(ex.Message);
			}
			finally
			{
				Parent.StopLoading();
			}
		}
    
		/// <summary>
		/// Hands the current GPS fix to the editor as if the map had been clicked there, with
		/// longitude as X and latitude as Y.
		/// </summary>
		private void GpsLocationButtonClick(object sender, RoutedEventArgs e)
		{
			if (EditManager != null && GpsManager.Status == GpsStatus.On && GpsManager.HasLocation)
			{
				var lon = GpsManager.Longitude.Value;
				var lat = GpsManager.Latitude.Value;
				var lonLat = new System.Windows.Point(lon, lat);
				EditManager.SetLocation(lonLat);
			}
		}

		/// <summary>
		/// Opens the tools panel with only the GPS section expanded.
		/// </summary>
		public void GpsMouseRightButtonDown()
		{
			Parent.ToolsOpened = true;
			Tools.GoogleMapSettingsExpanded = false;
			Tools.GoogleMapToolsExpanded = false;
			Tools.GpsExpanded = true;
		}
	}
}
