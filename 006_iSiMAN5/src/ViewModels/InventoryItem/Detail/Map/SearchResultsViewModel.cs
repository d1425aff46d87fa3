/*
 * Holds the Nominatim geocode results for a dialog and tracks the one the user selects. Ok, or a
 * double-click on an item, closes the dialog and returns the selected response as the result data.
 * While nothing is selected, Ok does nothing.
 */
using iSiMAN5.ViewModels.Base;
using System;
using System.Collections.Generic;
using Nominatim.API.Models;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    class SearchResultsViewModel : DialogViewModelBase
    {
        private List<Nominatim.API.Models.GeocodeResponse> _responses;
        private Nominatim.API.Models.GeocodeResponse _selectedResponse;

        public SearchResultsViewModel(List<Nominatim.API.Models.GeocodeResponse> responses)
        {
            Title = LocalizationHelper.GetLocalized("SearchResults");
            Responses = responses;
        }

        #region Properties

        public List<Nominatim.API.Models.GeocodeResponse> Responses
        {
            get => _responses;
            set
            {
                if (Equals(Responses, value)) return;
                _responses = value;
                OnPropertyChanged();
            }
        }

        public Nominatim.API.Models.GeocodeResponse SelectedResponse
        {
            get => _selectedResponse;
            set
            {
                if (Equals(_selectedResponse, value)) return;
                _selectedResponse = value;
                // CanOk depends on the selection, so its change is raised too; Caliburn.Micro uses
                // CanOk as the guard of the Ok action.
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        public void Ok()
        {
            if (CanOk)
            {
                // The caller reads the chosen GeocodeResponse from Data when Type is Ok.
                Controller.CloseDialog(new DialogResult()
                {
                    Type = DialogResultType.Ok,
                    Data = SelectedResponse
                });
            }
        }

        #endregion

        #region Helpers

        public bool CanOk => SelectedResponse != null;

        /// <summary>
        /// A double-click goes through Ok and its guard, so it closes nothing while no result is
        /// selected.
        /// </summary>
        public void ItemDoubleClick()
        {
            Ok();
        }

        #endregion
    }
}
