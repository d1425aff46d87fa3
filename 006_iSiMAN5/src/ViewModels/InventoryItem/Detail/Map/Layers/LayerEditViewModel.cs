/*
 * Edits one map layer in a dialog. This class holds the settings common to every layer (name,
 * enabled, opacity), and each tab holds one source type. Choosing a tab calls its Init with the
 * current layer. Save asks the active tab to build its layer, then copies the common settings onto
 * it. Presets are kept sorted in Program.Settings.MapLayerPresets; selecting one loads a clone of
 * it. Any later edit clears the selection, so a selected preset always matches what is shown.
 * CanSave requires both this model and the active tab to be valid.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.ViewModels.Base;

using MahApps.Metro.IconPacks;

using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
    public class LayerEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// The layer being edited, or the clone of a selected preset. It is null for a new layer,
        /// and each tab's Init receives it.
        /// </summary>
        private BaseLayer _layer;
        /// <summary>
        /// Set during AddPreset, so selecting the newly added preset does not load it back into the
        /// editor.
        /// </summary>
        private bool _addingPreset;
        /// <summary>
        /// Set while LoadLayer maps a layer into the properties, so those changes do not clear the
        /// selected preset.
        /// </summary>
        private bool _loadingLayer;
        /// <summary>
        /// True while Name holds a value chosen by code and not typed by the user. Only then may a
        /// tab change or SetDefaultName replace it.
        /// </summary>
        private bool _defaultNameSet = true;

        public LayerEditViewModel()
        {
            Title = "NewLayer".GetLocalized();

            Tabs = new List<ILayerEditTab>()
            {
                new PredefinedEditViewModel(this),
                new WmsEditViewModel(this),
                new WmtsEditViewModel(this),
                new XyzEditViewModel(this),
                new VectorEditViewModel(this),
                new RasterEditViewModel(this)
            };

            // Tabs report IsValid and edits through Tab_PropertyChanged, which ignores every tab
            // except the active one.
            foreach (var tab in Tabs)
                tab.PropertyChanged += Tab_PropertyChanged;

            // Sorts presets by name in natural order, so "Layer 2" comes before "Layer 10".
            LayerPresets = new SortedObservableCollection<BaseLayer>(Program.Settings.MapLayerPresets, new NaturalComparer<BaseLayer>(x => x.Name));

            PropertyChanged += async (o, e) =>
            {
                // This check stands apart from the else-if chain below, so a Name change both
                // clears the preset and reaches the Name branch.
                if (e.PropertyName == nameof(Name) || e.PropertyName == nameof(Opacity) || e.PropertyName == nameof(IsEnabled))
                {
                    ResetSelectedPreset();
                }
                if (e.PropertyName == nameof(ActiveTab) && ActiveTab != null)
                {
                    if (_defaultNameSet)
                    {
                        // For a new layer `_layer` is null, so the name is cleared. Setting Name
                        // runs the Name branch and clears the flag, so the next line sets it
                        // again.
                        Name = _layer?.Name;
                        _defaultNameSet = true;
                    }
                    // The handler is async void, so Init may still be loading, such as fetching
                    // WMS capabilities, when this event returns.
                    await ActiveTab.Init(_layer);
                    Revalidate();
                }
                else if (e.PropertyName == nameof(IsValid))
                {
                    Revalidate();
                }
                else if (e.PropertyName == nameof(Name))
                {
                    _defaultNameSet = false;
                }
                else if (e.PropertyName == nameof(SelectedLayerPreset) && SelectedLayerPreset != null && !_addingPreset)
                {
                    // Loads a clone, so edits and Save never change the stored preset itself.
                    LoadLayer(SelectedLayerPreset, true);
                }
            };

            Validate();
        }

        /// <summary>
        /// Loads the given layer without cloning, so the active tab's Save(false) writes the
        /// changes into this same instance.
        /// </summary>
        public LayerEditViewModel(BaseLayer layer) : this()
        {
            Title = "EditLayer".GetLocalized();

            LoadLayer(layer, false);
        }       

        #region Properties

        List<ILayerEditTab> _tabs;
        public List<ILayerEditTab> Tabs { get { return _tabs; } private set { if (Equals(Tabs, value)) return; _tabs = value; OnPropertyChanged(); } }

        ILayerEditTab _activeTab;
        public ILayerEditTab ActiveTab { get { return _activeTab; } set { if (Equals(_activeTab, value)) return; _activeTab = value; OnPropertyChanged(); } }

        string _name;
        [RequiredLocalized]
        public string Name { get { return _name; } set { if (string.Equals(_name, value, StringComparison.Ordinal)) return; _name = value; OnPropertyChanged(); } }

        bool _isEnabled = true;
        public bool IsEnabled { get { return _isEnabled; } set { if (_isEnabled == value) return; _isEnabled = value; OnPropertyChanged(); } }

        int _opacity = 100;
        public int Opacity { get { return _opacity; } set { if (_opacity == value) return; _opacity = value; OnPropertyChanged(); } }

        SortedObservableCollection<BaseLayer> _layerPresets;
        public SortedObservableCollection<BaseLayer> LayerPresets { get { return _layerPresets; } set { if (Equals(LayerPresets, value)) return; _layerPresets = value; OnPropertyChanged(); } }

        BaseLayer _selectedLayerPreset;
        public BaseLayer SelectedLayerPreset { get { return _selectedLayerPreset; } set { if (Equals(_selectedLayerPreset, value)) return; _selectedLayerPreset = value; OnPropertyChanged(nameof(CanRemovePreset)); OnPropertyChanged(); } }

        bool _canSave;
        public bool CanSave { get { return _canSave; } private set { if (_canSave == value) return; _canSave = value; OnPropertyChanged(nameof(CanAddPreset)); OnPropertyChanged(); } }

        #endregion Properties

        #region Commands

        /// <summary>
        /// The active tab builds the source-specific layer, this.MapTo copies the common settings
        /// onto it, and the dialog closes with the layer as its result. A null result from the tab,
        /// meaning invalid input, leaves the dialog open.
        /// </summary>
        public async void Save()
        {
            if (CanSave == true)
            {
                try
                {
                    var layer = ActiveTab.Save(false);
                    if (layer != null)
                    {
                        this.MapTo(layer);
                        layer.ResetMapsuiLayer();
                        Controller.CloseDialog(new DialogResult { Data = layer });
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Applies the common settings to several layers at once. A non-empty Name becomes a
        /// prefix; for example, Name "Base" and layer "Roads" give "Base Roads". An empty Name
        /// leaves each layer's name unchanged.
        /// </summary>
        public async void Save(List<BaseLayer> layers)
        {
            try
            {
                foreach (var layer in layers)
                {
                    layer.IsEnabled = IsEnabled;
                    layer.Opacity = Opacity;
                    if (!string.IsNullOrEmpty(Name))
                        layer.Name = Name + " " + layer.Name;
                    layer.ResetMapsuiLayer();
                }
                Controller.CloseDialog(new DialogResult { Data = layers });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Save(true) gives a fresh copy, so the new preset is separate from the layer being
        /// edited. The whole sorted list is then written back to the settings.
        /// </summary>
        public async void AddPreset()
        {
            if (CanAddPreset == true)
            {
                try
                {
                    _addingPreset = true;
                    var layer = ActiveTab.Save(true);
                    if (layer != null)
                    {
                        this.MapTo(layer);
                        LayerPresets.Add(layer);
                        SelectedLayerPreset = layer;
                        Program.Settings.MapLayerPresets = LayerPresets.ToList();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
                finally
                {
                    _addingPreset = false;
                }
            }
        }

        public bool CanAddPreset { get { return CanSave; } }

        /// <summary>
        /// Removes the preset only after the user confirms it with Yes, then writes the shorter
        /// list back to the settings.
        /// </summary>
        public async void RemovePreset()
        {
            if (CanRemovePreset == true)
            {
                try
                {
                    if (LayerPresets.Contains(SelectedLayerPreset) == true)
                    {
                        var res = await ShowDeleteDialog("SelectedPreset".GetLocalized());
                        if (res.Type == DialogResultType.Yes)
                        {
                            LayerPresets.Remove(SelectedLayerPreset);
                            SelectedLayerPreset = null;
                            Program.Settings.MapLayerPresets = LayerPresets.ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanRemovePreset { get { return SelectedLayerPreset != null; } }

        #endregion Commands

        /// <summary>
        /// Replaces Name only while it has not been typed by the user, unless force is set. Setting
        /// the flag again undoes the clearing done by the Name change handler.
        /// </summary>
        public void SetDefaultName(string name, bool force = false)
        {
            if (_defaultNameSet || force)
            {
                Name = name;
                _defaultNameSet = true;
            }
        }

        private void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ActiveTab == sender && e.PropertyName == nameof(IsValid))
            {
                Revalidate();
            }

            // Changes before Loaded come from the tab's own Init. Only later changes are edits
            // that stop the form from matching the selected preset.
            if (ActiveTab == sender && e.PropertyName != nameof(IsValid) && ActiveTab.Loaded)
            {
                ResetSelectedPreset();
            }
        }

        private void Revalidate()
        {
            // Both levels must be valid, and no active tab counts as not valid. The explicit
            // notification below fires even when the value is unchanged.
            CanSave = IsValid && ActiveTab?.IsValid == true;
            OnPropertyChanged(nameof(CanSave));
        }

        private void LoadLayer(BaseLayer layer, bool clone = false)
        {
            _loadingLayer = true;

            if (clone)
                _layer = layer.Clone();
            else
                _layer = layer;

            _layer.MapTo(this);

            // Chooses the tab whose SourceType matches the layer; if no tab matches, ActiveTab
            // becomes null and no Init runs.
            var tab = Tabs.Where(x => x.SourceType == _layer.SourceType).FirstOrDefault();
            // Clearing ActiveTab first makes the assignment below raise a change even for the same
            // tab, so that tab's Init runs again with the new layer.
            if (tab == ActiveTab)
                ActiveTab = null;
            ActiveTab = tab;

            _loadingLayer = false;
        }

        private void ResetSelectedPreset()
        {
            if (!_loadingLayer && SelectedLayerPreset != null)
                SelectedLayerPreset = null;
        }
    }
}
