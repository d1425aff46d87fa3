/*
 * Collects one maintenance work record through a list of editor objects and returns that record
 * when the dialog closes with OK. Without a record passed in, the constructor creates a new one
 * with defaults; otherwise it edits the one it was given. It then builds the editors from GetItems
 * and applies the saved layout to them. It wires validity and layout events and loads the record
 * into each editor. Editors are cross-wired: the chosen technology fills a long description and a
 * default priority, and the priority with the order date drives the planned date. Ok writes the
 * editable editors back into the record, and any layout change is stored in the application
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;
using PropertyChanged;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    [AddINotifyPropertyChangedInterface]
    internal class WorkEditViewModel : DialogViewModelBase
    {
        private readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();
        private readonly ProjectDto _project;
        private readonly InventoryItemTypes? _inventoryItemType;
        /// <summary>
        /// True only when an existing record was passed in. It decides the technology list, whether
        /// TechnologyUsed is called and whether the technology editor takes focus.
        /// </summary>
        private readonly bool _edit;
        private bool _loading;


        public WorkEditViewModel(ProjectDto project, InventoryItemTypes? inventoryItemType = null, WorkDto work = null)
        {
            var quantity = 1;

            // A null work means add mode. Any record passed in is the same object that is handed
            // back as the dialog result.
            if (work == null)
            {
                // A new record starts with today's date (time part cut off), a quantity of 1 and
                // the inspector from the settings as author.
                Work = new WorkDto(null, project)
                {
                    CreatedDate = DateTime.Now.Date,
                    Quantity = quantity,
                    Author = iSiMAN5.App.Program.Settings.Inspector
                };
                this.Localize("AddWorkTitle");
            }
            else
            {
                Work = work;
                this.Localize("EditWorkTitle");
                this._edit = true;
            }

            // These fields and _edit must be set before InitEditors, because GetItems reads all of
            // them while building the editors.
            _project = project;
            _inventoryItemType = inventoryItemType;

            // CanOk only mirrors IsValid, so its change is raised by hand whenever IsValid
            // changes, and bindings to CanOk update.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                    OnPropertyChanged(nameof(CanOk));
            };
            InitEditors();
        }

        public WorkDto Work { get; private set; }

        public ObservableCollection<EditorBase<WorkDto>> Items { get; set; }

        public void Ok()
        {
            if (CanOk)
            {
                // Read-only editors are skipped; the author, acceptance and long-description
                // editors are built without a setter.
                Items.Where(x => !x.IsReadOnly).ForEach(x => x.Update());

                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = Work
                });
            }
        }

        public bool CanOk
        {
            get { return IsValid; }
        }

        /// <summary>
        /// Enter confirms the dialog unless it came from a multiline text box, which keeps Enter
        /// for new lines. A null argument still falls through to Ok.
        /// </summary>
        public void EnterPressed(KeyEventArgs e)
        {
            if (e?.OriginalSource is TextBox)
            {
                TextBox textBox = e.OriginalSource as TextBox;
                if (textBox.AcceptsReturn)
                    return;
            }

            Ok();
        }

        /// <summary>
        /// Builds a fresh default editor set only to read its order and enabled flags. It keeps the
        /// existing editor instances, so loaded values and event wiring survive. Editors whose Id
        /// is not in the defaults are dropped.
        /// </summary>
        public void RestoreDefault()
        {
            var defs = GetItems();
            var itmes = new List<EditorBase<WorkDto>>();
            foreach (var defItem in defs)
            {
                var item = Items.FirstOrDefault(x => x.Id == defItem.Id);
                if (item != null)
                {
                    item.IsEnabled = defItem.IsEnabled;
                    itmes.Add(item);
                }
            }

            // Assigning a new collection raises no CollectionChanged, so this method itself does
            // not call SaveSetup; the handler is attached to the new collection for later changes.
            Items = itmes.ToObservableCollection();
            Items.CollectionChanged += (o, e) => SaveSetup();
        }

        private void InitEditors()
        {
            var items = GetItems();
            // The saved layout is applied to the fresh editors before they are wrapped, so the
            // collection starts in the user's order.
            EditorBase<WorkDto>.LoadSettings(items, iSiMAN5.App.Program.Settings.TreeWorkEditorsSettings);

            Items = items.ToObservableCollection();
            _loading = true;
            Items.ForEach(x =>
            {
                x.PropertyChanged += (o, e) =>
                {
                    // The dialog is valid only while every editor reports IsValid, and the whole
                    // list is checked again on each change.
                    if (e.PropertyName == nameof(IsValid))
                        IsValid = Items.All(y => y.IsValid);
                };
                x.SetupChanged += (o, e) => SaveSetup();
                // Load runs after the handlers are attached, so validity and the cross-wired
                // handlers in GetItems already react to the loaded values. The planned date is
                // not recomputed while loading, so the stored value is kept.
                x.Load(Work);
            });
            _loading = false;

            Items.CollectionChanged += (o, e) => SaveSetup();
        }

        /// <summary>
        /// When editing, the list holds every technology flagged for the item type; when adding, it
        /// holds only the project's favourites. A null item type takes the default branch with no
        /// type filter. A null list gives a null result.
        /// </summary>
        private ObservableCollection<TechnologyDto> GetTechnologies()
        {
            IEnumerable<TechnologyDto> list = null;

            switch (_inventoryItemType)
            {
                case InventoryItemTypes.Tree:
                    list = _edit ? _project.GetLookuptableData<TechnologyDto>().Where(x => x.ForTree) : _project.GetFavoriteTechnologies(x => x.ForTree);
                    break;

                case InventoryItemTypes.TreeGroup:
                    list = _edit ? _project.GetLookuptableData<TechnologyDto>().Where(x => x.ForTreeGroup) : _project.GetFavoriteTechnologies(x => x.ForTreeGroup);
                    break;

                case InventoryItemTypes.Shrub:
                    list = _edit ? _project.GetLookuptableData<TechnologyDto>().Where(x => x.ForShrub) : _project.GetFavoriteTechnologies(x => x.ForShrub);
                    break;

                case InventoryItemTypes.ShrubGroup:
                    list = _edit ? _project.GetLookuptableData<TechnologyDto>().Where(x => x.ForShrubGroup) : _project.GetFavoriteTechnologies(x => x.ForShrubGroup);
                    break;

                default:
                    list = _edit ? _project.GetLookuptableData<TechnologyDto>().AsEnumerable() : _project.GetFavoriteTechnologies();
                    break;
            }

            return list?.ToObservableCollection();
        }

        /// <summary>
        /// The whole part of Months is added as months and the fraction as days of 30, rounded up.
        /// For example, 2.5 becomes 2 months and then ceil(0.5 * 30) = 15 days after the order
        /// date. With no priority or no order date, the planned date is left as it is, not cleared.
        /// A planned date the user typed in is overwritten.
        /// </summary>
        private void SetPlannedDate(PriorityDto priority, DateTime? createdDate, DateTimeEditorViewModel<WorkDto> plannedDateEditor)
        {
            if (!_loading && priority != null && createdDate != null)
            {
                var m = (int)Math.Floor(priority.Months);
                var d = (int)Math.Ceiling((priority.Months - m) * 30);
                plannedDateEditor.Value = createdDate.Value.AddMonths(m).AddDays(d).Date;
            }
        }

        /// <summary>
        /// The list order here is the default layout. Each call creates new editor instances with
        /// their own wiring, which RestoreDefault relies on only for Ids and flags.
        /// </summary>
        private List<EditorBase<WorkDto>> GetItems()
        {
            var items = new List<EditorBase<WorkDto>>();

            #region editor

            var technology = new ComboboxEditorViewModel<WorkDto, TechnologyDto>("Technology", GetTechnologies(), x => x.TechnologyDto, (ii, val) =>
            {
                ii.TechnologyDto = val;
                // Technology usage is recorded only when adding a work, and only when the value is
                // written back on OK.
                if (!_edit)
                {
                    _project.TechnologyUsed(val);
                }
            }, false, null, false)
            { IsEnabled = true, IsRequired = true, FullWidth = true, IsFocused = !_edit };
            technology.Localize("TechnologyEditor");
            items.Add(technology);

            // Has no getter or setter, so its text comes only from the technology handler below.
            var technologyLong = new TextEditorViewModel<WorkDto>("TechnologyLongDescription", null)
            {
                IsEnabled = true,
                DisplayOnly = true,
                IsReadOnly = true,
                AllowMultiline = true,
                FullWidth = true,
                Height = Double.NaN,
                MaxHeight = 120
            };
            items.Add(technologyLong);

            var priority = new ComboboxEditorViewModel<WorkDto, PriorityDto>("Priority", _project.GetLookuptableData<PriorityDto>(), x => x.PriorityDto, (ii, val) =>
            {
                ii.PriorityDto = val;
            }, false, null, false)
            { IsEnabled = true, IsRequired = true };
            priority.Localize("PriorityEditor");
            items.Add(priority);

            technology.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(technology.SelectedItem))
                {
                    if (technology.SelectedItem != null)
                    {
                        technologyLong.Text = technology.SelectedItem.LongDescription;
                        // A default priority is set only when none is chosen and the priority
                        // editor already has a loaded object. In that case it picks the item whose
                        // Code is "4", or stays null if there is none.
                        if (priority.SelectedItem == null && priority.LoadedObject != null)
                        {
                            priority.SelectedItem = priority.Items.FirstOrDefault(x => x.Code == "4");
                        }
                    }
                    else
                    {
                        // Clearing the technology clears its description but leaves the priority.
                        technologyLong.Text = null;
                    }
                }
            };

            var quantity = new DecimalEditorViewModel<WorkDto>("Quantity", x => x.Quantity, (ii, val) =>
            {
                ii.Quantity = val;
            }, true)
            { IsEnabled = true, IsRequired = true, Min = 1 };
            items.Add(quantity);

            var timeReq = new DecimalEditorViewModel<WorkDto>("TimeRequirements", x => x.TimeRequirements, (ii, val) =>
            {
                ii.TimeRequirements = val;
            }, true) { Min = 0 };
            items.Add(timeReq);

            var createdDate = new DateTimeEditorViewModel<WorkDto>("CreatedDate", x => x.CreatedDate, (ii, val) =>
            {
                ii.CreatedDate = val.Value;
            }, false)
            { IsEnabled = true, IsRequired = true };
            createdDate.Localize("OrderedDate");
            items.Add(createdDate);

            var doneDate = new DateTimeEditorViewModel<WorkDto>("DoneDate", x => x.DoneDate, (ii, val) =>
            {
                ii.DoneDate = val;
            }, true)
            { IsEnabled = true };
            items.Add(doneDate);

            var plannedDate = new DateTimeEditorViewModel<WorkDto>("PlannedDate", x => x.PlannedDate, (ii, val) =>
            {
                ii.PlannedDate = val;
            }, true)
            { IsEnabled = true };
            items.Add(plannedDate);

            // A change of priority or of order date both recompute the planned date. The planned
            // date editor stays editable in between.
            priority.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(priority.SelectedItem))
                {
                    SetPlannedDate(priority.SelectedItem, createdDate.Value, plannedDate);
                }
            };

            createdDate.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(createdDate.Value))
                {
                    SetPlannedDate(priority.SelectedItem, createdDate.Value, plannedDate);
                }
            };

            var author = new TextEditorViewModel<WorkDto>("Author", x => x.Author)
            { IsEnabled = true, IsReadOnly = true };
            items.Add(author);

            // The acceptance date is shown as text in the current culture's short date format and
            // is never written back.
            var acceptanceDate = new TextEditorViewModel<WorkDto>("AcceptanceDate", x => x.AcceptanceDate?.ToString("d"))
            { IsEnabled = true, IsReadOnly = true };
            items.Add(acceptanceDate);

            var acceptor = new TextEditorViewModel<WorkDto>("Acceptor", x => x.Acceptor)
            { IsEnabled = true, IsReadOnly = true };
            items.Add(acceptor);

            var execution = new ComboboxEditorViewModel<WorkDto, ExecutionDto>("Execution", _project.GetLookuptableData<ExecutionDto>(), x => x.ExecutionDto, (ii, val) =>
            {
                ii.ExecutionDto = val;
            }, false, null, true);
            items.Add(execution);

            var toolAdvice = new ComboboxEditorViewModel<WorkDto, ToolAdviceDto>("ToolAdvice", _project.GetLookuptableData<ToolAdviceDto>(), x => x.ToolAdviceDto, (ii, val) =>
            {
                ii.ToolAdviceDto = val;
            }, false, null, true);
            items.Add(toolAdvice);

            var access = new ComboboxEditorViewModel<WorkDto, AccessDto>("Access", _project.GetLookuptableData<AccessDto>(), x => x.AccessDto, (ii, val) =>
            {
                ii.AccessDto = val;
            }, false, null, true)
            { IsEnabled = true };
            items.Add(access);

            var limitations = new ComboboxEditorViewModel<WorkDto, WorkLimitationsDto>("WorkLimitations", _project.GetLookuptableData<WorkLimitationsDto>(), x => x.WorkLimitationsDto, (ii, val) =>
            {
                ii.WorkLimitationsDto = val;
            }, false, null, true);
            items.Add(limitations);

            var workers = _project.GetLookuptableData<WorkerDto>();
            // Suggestions are the distinct worker names from the project lookup. Any other name
            // can also be typed in.
            var worker = new ComboboxWhispererViewModel<WorkDto>("Worker", workers.Select(x => x.Name).Distinct().ToObservableCollection(), x => x.Worker, (o, val) =>
            {
                o.Worker = val;
                // A non-empty name that exactly matches no existing worker (case-sensitive) is
                // added to the list returned by the project lookup. This happens only when the
                // value is written back on OK.
                if (!string.IsNullOrEmpty(val) && !workers.Any(x => x.Name == val))
                {
                    workers.Add(new WorkerDto(null)
                    {
                        Name = val
                    });
                }
            })
            { IsEnabled = true };
            items.Add(worker);

            var cost = new DecimalEditorViewModel<WorkDto>("Cost", x => x.Cost, (ii, val) =>
            {
                ii.Cost = val;
            }, true)
            { IsEnabled = true, Min = 0 };
            items.Add(cost);

            var account = new TextEditorViewModel<WorkDto>("Account", x => x.Account, (ii, val) =>
            {
                ii.Account = val;
            });
            items.Add(account);

            var repetition = new IntegerEditorViewModel<WorkDto>("Repetition", x => x.Repetition, (ii, val) =>
            {
                ii.Repetition = val;
            })
            { IsEnabled = true };
            items.Add(repetition);

            var comments = new TextEditorViewModel<WorkDto>("Comments", x => x.Comments, (ii, val) =>
            {
                ii.Comments = val;
            })
            { IsEnabled = true, AllowMultiline = true, FullWidth = true, Height = Double.NaN, MaxHeight = 120 };
            items.Add(comments);
            #endregion
            return items;
        }

        private void SaveSetup()
        {
            // Stores the current order and state of all editors each time the list or an editor's
            // setup changes. The settings apply to every work edited through this dialog.
            iSiMAN5.App.Program.Settings.TreeWorkEditorsSettings = EditorBase<WorkDto>.GetSettings(Items);
        }
    }
}
