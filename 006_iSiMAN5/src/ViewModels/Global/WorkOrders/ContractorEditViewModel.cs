/*
 * Lets the user create or edit one contractor in a dialog. An existing ContractorDto is edited in
 * place, and a new one starts as an empty ContractorDto. Init sets the localized title, subscribes
 * to the contractor's changes and runs its validation. Ok returns the contractor as the dialog
 * data, but only while it is valid. Init must run before the dialog is used, because nothing else
 * subscribes or validates.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.ViewModels.Base;
using System.ComponentModel;

namespace iSiMAN5.ViewModels.Global.WorkOrders
{
    internal class ContractorEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// True only for the parameterless constructor; it only decides which title Init shows.
        /// </summary>
        private readonly bool _new;
        private ContractorDto _contractor;

        public ContractorEditViewModel()
        {
            _new = true;
            Contractor = new ContractorDto(null);
        }

        public ContractorEditViewModel(ContractorDto contractor)
        {
            Contractor = contractor;
        }

        public ContractorDto Contractor
        {
            get { return this._contractor; }
            private set
            {
                if (object.Equals(this._contractor, value))
                    return;

                this._contractor = value;

                OnPropertyChanged("CanOk");
                OnPropertyChanged("Contractor");
            }
        }

        public void Ok()
        {
            if (CanOk)
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = Contractor });
        }

        public bool CanOk => Contractor.IsValid;

        public void Init()
        {
            if (_new)
                LocalizationHelper.Localize(this, "NewContractorTitle", "Title");
            else
                LocalizationHelper.Localize(this, "EditContractorTitle", "Title", Contractor.DisplayText);

            // The weak event manager does not let the contractor keep this view model alive. An
            // empty property name delivers every change, which the handler then filters.
            PropertyChangedEventManager.AddHandler(Contractor, Contractor_PropertyChanged, string.Empty);

            // Validating now makes IsValid, and through it CanOk, reflect the initial values.
            Contractor.Validate();
        }

        private void Contractor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
                OnPropertyChanged("CanOk");
        }
    }
}
