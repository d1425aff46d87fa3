/*
 * Lets the user create or edit a project's work order. Init loads the project's contractors into a
 * naturally sorted collection. For an existing order, Init also reloads the stored record and
 * copies its fields into this view model's flat properties. Save copies them back onto the
 * WorkOrderDto, adjusts the created date, resolves the contractor and writes everything through
 * one repository on a background task. Contractors can be created or edited through
 * ContractorEditViewModel dialogs, and those changes reach the database only through Save. Init
 * must run before Save.
 */
using AutoMapper;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using static iSiMAN5.App.Program;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using NaturalSort.Extension;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Global.WorkOrders
{
    internal class WorkOrderEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Natural, culture-aware ordering, so "Firma 2" sorts before "Firma 10" instead of after
        /// it.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();
        /// <summary>
        /// True only for the constructor without a WorkOrderDto. It selects the title, how the
        /// created date is adjusted, and whether Save inserts a new model or loads the stored one.
        /// </summary>
        private readonly bool _new;
        private readonly ProjectDto _project;
        private WorkOrderDto _workOrder;
        private string _number;
        /// <summary>
        /// Defaults for a new order; for an existing one, Init overwrites them with the stored
        /// values.
        /// </summary>
        private string _author = Settings.Inspector;
        private DateTime _createdDate = DateTime.Now;
        private DateTime? _tenderDate;
        private DateTime? _doneDate;
        private string _account;
        private decimal? _costNetto;
        /// <summary>
        /// Gross and VAT costs are stored as the typed text, and their decimal properties derive
        /// from it.
        /// </summary>
        private string _costBruttoString;
        private string _costVatString;
        private string _invoiceNumber;
        private DateTime? _invoiceDate;
        private SortedObservableCollection<ContractorDto> _contractors;
        private ContractorDto _selectedContractor;

        public WorkOrderEditViewModel(IDatabase database, ProjectDto project) : base(database)
        {
            WorkOrder = new WorkOrderDto(null, null);
            _new = true;
            _project = project;
        }

        public WorkOrderEditViewModel(IDatabase database, WorkOrderDto workOrder, ProjectDto project) : base(database)
        {
            WorkOrder = workOrder;
            _project = project;
        }

        public WorkOrderDto WorkOrder
        {
            get { return this._workOrder; }
            private set
            {
                if (object.Equals(this._workOrder, value))
                    return;

                this._workOrder = value;

                // ContractorChangesEnabled depends on the work order's Locked flag, so it is
                // raised whenever the order is replaced.
                OnPropertyChanged("ContractorChangesEnabled");
                OnPropertyChanged("WorkOrder");
            }
        }

        [RequiredLocalized]
        public string Number
        {
            get { return _number; }
            set
            {
                if (string.Equals(_number, value, StringComparison.Ordinal))
                    return;

                _number = value;
                OnPropertyChanged("Number");
            }
        }

        public string Author
        {
            get { return this._author; }
            set
            {
                if (string.Equals(this._author, value, StringComparison.Ordinal))
                    return;

                this._author = value;
                OnPropertyChanged("Author");
            }
        }

        [RequiredLocalized]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set
            {
                if (DateTime.Equals(_createdDate, value))
                    return;

                _createdDate = value;
                OnPropertyChanged("CreatedDate");
            }
        }

        public DateTime? TenderDate
        {
            get { return _tenderDate; }
            set
            {
                if (Nullable.Equals(TenderDate, value))
                    return;

                _tenderDate = value;
                OnPropertyChanged("TenderDate");
            }
        }

        public DateTime? DoneDate
        {
            get { return _doneDate; }
            set
            {
                if (Nullable.Equals(DoneDate, value))
                    return;

                this._doneDate = value;
                OnPropertyChanged("DoneDate");
            }
        }

        public string Account
        {
            get { return this._account; }
            set
            {
                if (string.Equals(_account, value, StringComparison.Ordinal))
                    return;

                _account = value;
                OnPropertyChanged("Account");
            }
        }

        public decimal? CostNetto
        {
            get { return this._costNetto; }
            set
            {
                if (Nullable.Equals(CostNetto, value))
                    return;

                this._costNetto = value;
                OnPropertyChanged("CostNetto");
            }
        }

        [MinLocalized(0)]
        public string CostBruttoString
        {
            get { return this._costBruttoString; }
            set
            {
                if (string.Equals(this._costBruttoString, value, StringComparison.Ordinal))
                    return;

                this._costBruttoString = value;
                // Raises both names so that bindings to the text and to the decimal view both
                // refresh.
                OnPropertyChanged("CostBrutto");
                OnPropertyChanged("CostBruttoString");
            }
        }

        [MinLocalized(0)]
        public decimal? CostBrutto
        {
            // No decimal field exists; every read converts the current text, so the text stays the
            // single stored value.
            get { return CostBruttoString.TryConvert<decimal?>(); }
            set
            {
                if (Nullable.Equals(CostBrutto, value))
                    return;

                // Writes the decimal back as text in current-culture formatting, for example
                // 119.50m becomes "119.50" (or "119,50"); null clears the text.
                CostBruttoString = value?.ToString();
                OnPropertyChanged("CostBrutto");
            }
        }

        [MinLocalized(0)]
        public string CostVatString
        {
            get { return this._costVatString; }
            set
            {
                if (string.Equals(_costVatString, value, StringComparison.Ordinal))
                    return;

                _costVatString = value;
                OnPropertyChanged("CostVat");
                OnPropertyChanged("CostVatString");
            }
        }

        [MinLocalized(0)]
        public decimal? CostVat
        {
            get { return CostVatString.TryConvert<decimal?>(); }
            set
            {
                if (Nullable.Equals(CostVat, value))
                    return;

                // Same round trip as CostBrutto: the decimal setter only rewrites the text it
                // derives from.
                CostVatString = value?.ToString();
                OnPropertyChanged("CostVat");
            }
        }

        public string InvoiceNumber
        {
            get { return this._invoiceNumber; }
            set
            {
                if (string.Equals(_invoiceNumber, value, StringComparison.Ordinal))
                    return;

                _invoiceNumber = value;
                OnPropertyChanged("InvoiceNumber");
            }
        }

        public DateTime? InvoiceDate
        {
            get { return this._invoiceDate; }
            set
            {
                if (Nullable.Equals(InvoiceDate, value))
                    return;

                this._invoiceDate = value;
                OnPropertyChanged("InvoiceDate");
            }
        }

        public SortedObservableCollection<ContractorDto> Contractors
        {
            get { return this._contractors; }
            set
            {
                if (object.Equals(Contractors, value))
                    return;

                this._contractors = value;
                OnPropertyChanged("Contractors");
            }
        }

        [RequiredLocalized(LocalizationKey = "Messages.SelectContractor")]
        public ContractorDto SelectedContractor
        {
            get { return this._selectedContractor; }
            set
            {
                if (object.Equals(this._selectedContractor, value))
                    return;

                this._selectedContractor = value;

                // Both CanSave and CanEditContractor depend on whether a contractor is selected.
                OnPropertyChanged("CanSave");
                OnPropertyChanged("CanEditContractor");
                OnPropertyChanged("SelectedContractor");
            }
        }

        /// <summary>
        /// A locked work order keeps its stored contractor, because Save then skips assigning
        /// SelectedContractor.
        /// </summary>
        public bool ContractorChangesEnabled => !WorkOrder.Locked;

        /// <summary>
        /// Runs as async void, so every failure is caught here, logged and shown instead of
        /// escaping. Does nothing while CanSave is false.
        /// </summary>
        public async void Save()
        {
            if (CanSave)
            {
                Action closeProgress = null;
                try
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData", true));
                    closeProgress = () => pd.CloseDialog(null);

                    // Copies the edited values onto WorkOrder, so the date and contractor
                    // adjustments below work on the DTO.
                    this.MapTo(WorkOrder);

                    if (_new)
                    {
                        // A new order dated today gets the current time of day. For example,
                        // picking today at 14:32 stores today 14:32, while picking yesterday keeps
                        // yesterday's value unchanged.
                        if (WorkOrder.CreatedDate.Date == DateTime.Now.Date)
                            WorkOrder.CreatedDate = DateTime.Now;
                    }

                    if (!_new)
                    {
                        // If an existing order's day is unchanged, the stored timestamp is
                        // restored, so editing does not lose its original time of day.
                        if (WorkOrder.CreatedDate.Date == WorkOrder.ModelObject.CreatedDate.Date)
                            WorkOrder.CreatedDate = WorkOrder.ModelObject.CreatedDate;
                    }

                    if (ContractorChangesEnabled)
                        WorkOrder.ContractorDto = SelectedContractor;

                    using (var repo = Database.GetRepository())
                    {
                        // Database work runs off the UI thread. The repository is disposed only
                        // after the awaited task finishes.
                        await Task.Run(async () =>
                        {
                            Data.Models.WorkOrder model;

                            if (_new)
                            {
                                // The new model gets only the project link before insertion; its
                                // other values are mapped onto it before SaveAsync.
                                model = new Data.Models.WorkOrder { ProjectGuid = _project.Guid };
                                repo.Insert(model);
                            }
                            else
                            {
                                model = await repo.GetAsync<Data.Models.WorkOrder>(WorkOrder.Guid);
                            }

                            // Must run before mapping, because SetContractor may replace
                            // WorkOrder.ContractorDto with the project's shared lookup instance.
                            await SetContractor(repo, WorkOrder);

                            WorkOrder.MapToModelObject(model);

                            // One SaveAsync persists the contractor changes and the work order
                            // together.
                            await repo.SaveAsync();
                        });
                    }

                    closeProgress = null;
                    pd.CloseDialog(null);
                    // Hands the updated WorkOrder to the caller as the dialog's data.
                    Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = WorkOrder });
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    closeProgress?.Invoke();
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        /// <summary>
        /// Validation alone is not enough; a contractor must also be selected.
        /// </summary>
        public bool CanSave => IsValid && SelectedContractor != null;

        public async void Init()
        {
            try
            {
                // The base class reports validation through IsValid, so CanSave is re-raised
                // whenever that changes.
                PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == "IsValid")
                        OnPropertyChanged("CanSave");
                };

                var cs = _project.GetLookuptable<ContractorDto>().GetData();

                // Sorts the project's contractors by DisplayText using the natural comparer.
                Contractors = new SortedObservableCollection<ContractorDto>(
                    cs,
                    Comparer<ContractorDto>.Create((x, y) => _comparer.Compare(x.DisplayText, y.DisplayText)));

                if (_new)
                    LocalizationHelper.Localize(this, "NewWorkOrderTitle", "Title");
                else
                {
                    using (var repo = Database.GetRepository())
                    {
                        // Reloads the stored record, refreshes the DTO from it, and copies the DTO
                        // into this view model's properties.
                        var wo = await repo.GetAsync<Data.Models.WorkOrder>(WorkOrder.Guid);
                        WorkOrder.UpdateModel(wo);
                        WorkOrder.MapTo(this);
                        // Selects the list's own instance with the same Guid, so the selection
                        // matches an item in Contractors. If there is no match, SelectedContractor
                        // stays null and CanSave stays false.
                        SelectedContractor = Contractors.Where(x => x.Guid == WorkOrder.ContractorDto.Guid).FirstOrDefault();
                    }

                    LocalizationHelper.Localize(this, "EditWorkOrderTitle", "Title", WorkOrder.Number);
                }

                // Runs after the fields are filled, so validation errors reflect the loaded or
                // default values.
                Validate();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// The new contractor is only added to the list and selected when the dialog ends with Ok.
        /// It has no stored record until Save passes it to SetContractor.
        /// </summary>
        public async Task NewContractor()
        {
            try
            {
                var vm = new ContractorEditViewModel();
                var dr = await ShowDialog(vm);

                if (dr.Type == DialogResultType.Ok)
                {
                    Contractors.Add(vm.Contractor);
                    SelectedContractor = vm.Contractor;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Edits the selected contractor object in place. The edits reach the database only when
        /// Save stores the work order.
        /// </summary>
        public async Task EditContractor()
        {
            if (CanEditContractor)
            {
                try
                {
                    var vm = new ContractorEditViewModel(SelectedContractor);
                    await ShowDialog(vm);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        public bool CanEditContractor => SelectedContractor != null;

        /// <summary>
        /// Double-click handler that forwards to EditContractor; as async void, it relies on
        /// EditContractor's own error handling.
        /// </summary>
        public async void DoubleClickItem() => await EditContractor();

        /// <summary>
        /// Two cases, depending on whether the DTO has a model object. Without one, the contractor
        /// is created with the project link, added to the project's lookup data so later lists show
        /// it, and inserted. With one, the stored record is loaded and receives the edited values,
        /// and the project's cached DTO is refreshed from it. The work order then points at that
        /// shared cached DTO rather than its own copy.
        /// </summary>
        private async Task SetContractor(IRepository repo, WorkOrderDto workOrderDto)
        {
            if (workOrderDto.ContractorDto.ModelObject == null)
            {
                var contractor = new Data.Models.Lookuptables.Contractor { ProjectGuid = _project.Guid };
                workOrderDto.ContractorDto.MapToModelObject(contractor);
                _project.GetLookuptableData<ContractorDto>().Add(workOrderDto.ContractorDto);
                repo.Insert(contractor);
            }
            else
            {
                var contractor = await repo.GetAsync<Data.Models.Lookuptables.Contractor>(workOrderDto.ContractorDto.Guid);
                var dto = _project.GetLookuptableValue<ContractorDto>(workOrderDto.ContractorDto.Guid);

                workOrderDto.ContractorDto.MapToModelObject(contractor);
                dto.UpdateModel(contractor);
                workOrderDto.ContractorDto = dto;
            }
        }
    }
}
