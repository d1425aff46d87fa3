/*
 * Base for map controls hosted by a map view. It holds the parent map view, toolbar elements and
 * an optional tools view model with its title and enabled flag. Derived controls load inventory
 * items onto the map with optional selection and filter id lists, report which data columns they
 * need, update the selection from a list of ids, and activate asynchronously.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map;

namespace iSiMAN5.ViewModels.Base
{
    abstract class MapControlBase
        : ViewModelBase, Interfaces.IChild<MapViewModel>
    {
        #region Private Memebers
        /// <summary>
        /// Declared non-nullable and always assigned by the constructor.
        /// </summary>
        private MapViewModel _parent;
        private bool _toolsEnabled = true;
        private string? _toolsTitle;
        private ViewModelBase? _tools;
        #endregion

        #region Constructors
        public MapControlBase(IDatabase database, MapViewModel parent)
            : base(database)
        {
            Parent = parent;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Created once and getter-only, so every binding sees the same instance and its contents
        /// change in place.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FrameworkElement> ToolbarItems { get; } = new ObservableCollection<FrameworkElement>();

        public MapViewModel Parent
        {
            get => _parent;
            // Because the setter is private protected, only derived classes in this assembly can
            // replace the parent.
            private protected set
            {
                if (Equals(_parent, value))
                    return;

                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        public bool ToolsEnabled
        {
            get => _toolsEnabled;
            // Starts true; only this assembly can change it.
            internal set
            {
                if (_toolsEnabled == value)
                    return;

                _toolsEnabled = value;
                OnPropertyChanged(nameof(ToolsEnabled));
            }
        }

        public string? ToolsTitle
        {
            get => _toolsTitle;
            set
            {
                if (string.Equals(_toolsTitle, value, StringComparison.Ordinal))
                    return;

                _toolsTitle = value;
                OnPropertyChanged(nameof(ToolsTitle));
            }
        }

        public ViewModelBase? Tools
        {
            get => _tools;
            internal set
            {
                if (Equals(_tools, value))
                    return;

                _tools = value;
                OnPropertyChanged(nameof(Tools));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// All arguments are optional, with navigate defaulting to true; each implementation
        /// decides how null lists are handled.
        /// </summary>
        public abstract void LoadInventoryItems(List<InventoryItemTableDto>? inventoryItems = null, List<Guid>? selectedItems = null, List<Guid>? filteredItems = null, bool navigate = true);

        public abstract IList<IDataItem> GetColumnsToLoad();

        public abstract void SetInventoryItemsSelection(List<Guid> selectedItems);

        /// <summary>
        /// Returns a Task so callers can await activation.
        /// </summary>
        public abstract Task Activate();
        #endregion
    }
}
