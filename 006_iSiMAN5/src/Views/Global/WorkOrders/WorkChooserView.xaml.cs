/*
 * Shows a Syncfusion grid of works to pick from, with Ok and Close buttons. The constructor
 * replaces some of the grid's filter-row renderers.
 */
using iSiMAN5.Data;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static iSiMAN5.App.Localization.LocalizationHelper;
using static iSiMAN5.App.Settings;
using iSiMAN5.App.Controls.Syncfusion;
using Syncfusion.UI.Xaml.Grid.Cells;
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.Views.Global.WorkOrders
{
    public partial class WorkChooserView : UserControl
    {
        public WorkChooserView()
        {
            InitializeComponent();
            // The view model filters and sorts the works through the grid's view.
            WorkGrid.ItemsSourceChanged += (s, e) => { if (DataContext is iSiMAN5.ViewModels.Global.WorkOrders.WorkChooserViewModel vm) vm.WorkView = WorkGrid.View; };

            // Adds a "MultiSelectExcept" renderer that takes "111" as its all-items identifier and
            // shows the localized CheckAllExceptTechnical text.
            WorkGrid.FilterRowCellRenderers.Add("MultiSelectExcept", new GridFilterRowMultiSelectExceptRenderer(exceptStartsWith: "111", itemLabel: "CheckAllExceptTechnical".GetLocalized()));
            // Removing the existing entry first lets the sorted renderer take over the same key,
            // so filter cells using MultiSelectComboBox get it instead.
            WorkGrid.FilterRowCellRenderers.Remove("MultiSelectComboBox");
            WorkGrid.FilterRowCellRenderers.Add("MultiSelectComboBox", new GridFilterRowMultiSelectSortedRenderer());
        }

    }
}
