/*
 * Collects values for a query's parameters, listed in natural order of their titles, and allows
 * confirming only when every parameter editor reports itself valid. The constructor subscribes to
 * each editor's property changes through the weak PropertyChangedEventManager, so IsValid changes
 * re-raise CanOk. Ok tells every editor to Update before closing with Ok.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NaturalSort.Extension;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using Caliburn.Micro;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Global.Queries
{
    class QueryParametersViewModel : DialogViewModelBase
    {
        public QueryParametersViewModel(List<QueryParameter> parameters)
        {
            LocalizationHelper.Localize<QueryParametersViewModel>(this, "QueryParameters", nameof(Title));

            // Titles are compared with current culture and natural sort, so "Param 2" sorts before
            // "Param 10".
            Parameters = new SortedObservableCollection<QueryParameter>(parameters, Comparer<QueryParameter>.Create((x, y) => _comparer.Compare(x.Title, y.Title)));
            // An empty property name registers for every property change; ParameterPropertyChanged
            // then filters for IsValid.
            Parameters.ForEach(x => { PropertyChangedEventManager.AddHandler(x.Editor, ParameterPropertyChanged, string.Empty); });

            OnPropertyChanged(nameof(CanOk));
        }

        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        private SortedObservableCollection<QueryParameter> _parameters;
        public SortedObservableCollection<QueryParameter> Parameters
        {
            get => _parameters;
            set
            {
                if (Equals(Parameters, value))
                    return;
                _parameters = value;

                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(Parameters));
            }
        }

        public void Ok()
        {
            if (CanOk)
            {
                Parameters.ForEach(x => { x.Editor.Update(); });
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
            }
        }

        /// <summary>
        /// With no parameters, All returns true, so Ok is allowed at once.
        /// </summary>
        public bool CanOk => Parameters.All(x => x.Editor.IsValid);

        private void ParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EditorBase.IsValid))
            {
                OnPropertyChanged(nameof(CanOk));
            }
        }
    }
}
