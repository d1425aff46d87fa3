/*
 * Drives the dialog that creates or edits one level definition and its custom field settings. One
 * constructor starts from a fresh LevelSettings model and marks the dialog as new. The other keeps
 * an existing DTO. Init must run before Ok: it sets the title, copies the DTO's values into this
 * view model and builds the nested UDF settings list. Ok writes the values back, pushes each UDF
 * DTO into its model object, merges them into the DTO's UdfSettings and closes the dialog,
 * returning the same DTO instance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Project.Edit;
using iSiMAN5.ViewModels.Udf;
using CalroNia.Wpf.Extensions;
// ReSharper disable UnusedMember.Local

namespace iSiMAN5.ViewModels.Level
{
    internal class LevelSettingsEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// True only when the database-only constructor built this dialog; Init uses it to choose
        /// the new or edit title.
        /// </summary>
        private readonly bool _new;
        /// <summary>
        /// Stays null until Init creates it, and Ok dereferences it, so Init must run before Ok.
        /// </summary>
        private UdfSettingsListViewModel<LevelUdfSettingsDto, LevelUdfSettings> _udfSettingsListVM;
        private LevelSettingsDto _levelSettings;
        private string _name;

        public LevelSettingsEditViewModel(IDatabase database) : base(database)
        {
            _new = true;
            LevelSettings = new LevelSettingsDto(new LevelSettings());
        }

        public LevelSettingsEditViewModel(IDatabase database, LevelSettingsDto levelSettings) : base(database)
        {
            // The caller's DTO is kept by reference, but it is written to only in Ok, so
            // cancelling leaves it unchanged.
            LevelSettings = levelSettings;
        }

        // properties
        public UdfSettingsListViewModel<LevelUdfSettingsDto, LevelUdfSettings> UdfSettingsListVM
        {
            get { return _udfSettingsListVM; }
            set
            {
                if (Equals(UdfSettingsListVM, value)) { return; }
                _udfSettingsListVM = value;
                OnPropertyChanged(nameof(UdfSettingsListVM));
            }
        }
        public LevelSettingsDto LevelSettings
        {
            get { return _levelSettings; }
            private set
            {
                if (Equals(_levelSettings, value)) { return; }
                _levelSettings = value;
                OnPropertyChanged(nameof(LevelSettings));
            }
        }


        [RequiredLocalized]
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) { return; }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        // events
        public void Ok()
        {
            // Repeats the CanOk check so an invalid state never reaches the DTO, even when Ok is
            // called directly.
            if (!CanOk) { return; }

            // save data
            this.MapTo(LevelSettings);

            // Each UDF DTO must copy its edits into its model object before the models are
            // collected on the next line; otherwise the merge would get stale values.
            UdfSettingsListVM.UdfSettings.ForEach(x => x.MapToModelObject());

            var modelUdfSettings = UdfSettingsListVM.UdfSettings.Select(x => x.ModelObject).ToList();
            // The merged list holds only what the nested list shows, which Init built from entries
            // whose ToDelete flag was false.
            LevelSettings.UdfSettings.Merge(modelUdfSettings);

            // Data is the same LevelSettings instance this dialog was given or created, which
            // LevelSettingsViewModel.New then adds to its list.
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = LevelSettings });
        }


        // can execute
        public bool CanOk => IsValid;

        // methods
        public void Init()
        {
            if (_new)
            {
                LocalizationHelper.Localize(this, "NewLevelSettingsTitle", nameof(Title));
            }
            else
            {
                LocalizationHelper.Localize(this, "EditLevelSettingsTitle", nameof(Title), LevelSettings.Name);
            }

            // Changes to IsValid are relayed as changes to CanOk so the bound command re-queries
            // its state.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
            };

            // load data
            LevelSettings.MapTo(this);
            // Entries already flagged ToDelete are left out so they are neither shown nor edited.
            // DialogHost points the nested list at this dialog.
            UdfSettingsListVM = new UdfSettingsListViewModel<LevelUdfSettingsDto, LevelUdfSettings>(LevelSettings.UdfSettings.Where(x => !x.ToDelete).Select(x => new LevelUdfSettingsDto(x)).ToList(), Database)
            {
                DialogHost = this
            };
        }
    }
}
