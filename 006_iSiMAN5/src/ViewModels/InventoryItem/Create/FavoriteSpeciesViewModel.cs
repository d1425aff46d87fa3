/*
 * Backs a dialog where the user marks which of a project's plant species are favourites. Init
 * loads the project's PlantSpecies into DTOs sorted by DisplayText. The user toggles IsFavorite on
 * single items or with CheckAll and UnCheckAll, can export the list to XML, and can import
 * favourite flags from such a file. Save copies the flags onto the project's lookup table data,
 * saves the repository and closes the dialog with Ok. Every Can property only checks that Species
 * is not null, and Species stays null until Init has loaded it.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.ViewModels.Base;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.Configuration;

namespace iSiMAN5.ViewModels.InventoryItem.Create
{
    internal class FavoriteSpeciesViewModel : DialogViewModelBase
    {
        /// <summary>
        /// The project whose species are shown; it filters the query in Init, wraps the export and
        /// supplies the data that Save updates.
        /// </summary>
        private readonly ProjectDto _project;

        private ObservableCollection<PlantSpeciesDto> _species;

        public FavoriteSpeciesViewModel(IDatabase database, ProjectDto project) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("FavoriteSpecies");

            _project = project;
        }

        public ObservableCollection<PlantSpeciesDto> Species
        {
            get => _species;
            set
            {
                if (Equals(Species, value))
                {
                    return;
                }

                _species = value;

                // Every Can property is derived from Species, so each one is raised together with
                // Species itself.
                OnPropertyChanged(nameof(CanCheckAll));
                OnPropertyChanged(nameof(CanUnCheckAll));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(Species));
            }
        }

        public void CheckAll()
        {
            if (CanCheckAll)
            {
                // Changes only the DTOs in memory; nothing reaches the database until Save.
                Species.ForEach(x =>
                {
                    x.IsFavorite = true;
                });
            }
        }

        public bool CanCheckAll => Species != null;

        public void UnCheckAll()
        {
            if (CanUnCheckAll)
            {
                Species.ForEach(x =>
                {
                    x.IsFavorite = false;
                });
            }
        }

        public bool CanUnCheckAll => Species != null;

        public async void Export()
        {
            try
            {
                if (CanExport)
                {
                    var dialog = new SaveFileDialog {Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml", FileName = "Lookuptables.xml"};

                    if (dialog.ShowDialog() == true)
                    {
                        // The progress dialog closes in the finally block even if writing fails,
                        // and the exception then goes to the outer catch. This means the
                        // file-saved message appears only when the write succeeded.
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));

                        try
                        {
                        await Task.Run(() =>
                        {
                            using (var sw = new StreamWriter(dialog.FileName))
                            {
                                // ReSharper disable once SuspiciousTypeConversion.Global
                                ConfigurationContainer container = new ConfigurationContainer(CustomSerializationExtensions.Default.ToArray());

                                // Leaves Project, ProjectGuid, Guid, LastChange, RecordState and
                                // ToDelete of LookuptableBase out of the XML, so the file carries
                                // no project ties or record state.
                                container
                                    .EnableAllConstructors()
                                    .EnableReferences()
                                    .Type<LookuptableBase>()
                                    .Member(x => x.Project).Ignore()
                                    .Member(x => x.ProjectGuid).Ignore()
                                    .Member(x => x.Guid).Ignore()
                                    .Member(x => x.LastChange).Ignore()
                                    .Member(x => x.RecordState).Ignore()
                                    .Member(x => x.ToDelete).Ignore();

                                // Calls MapToModelObject on every DTO on the background thread
                                // before they are wrapped; Save runs the same call before copying
                                // flags.
                                Species.ForEach(x =>
                                {
                                    x.MapToModelObject();
                                });

                                // Wraps the species in one lookup table for the project and writes
                                // it as a one-element list of ILookuptable, which is the shape
                                // Import reads back.
                                var export = new App.Model.Lookuptable<PlantSpeciesDto>(_project, Species);

                                sw.Write(Serialization.ExtendedXMLSerialize(new System.Collections.Generic.List<ILookuptable> { export }, container));
                            }
                        });
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }

                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanExport => Species != null;

        public async void Import()
        {
            try
            {
                if (CanImport)
                {
                    var dialog = new OpenFileDialog {Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml"};

                    if (dialog.ShowDialog() == true)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData"));

                        try
                        {
                        await Task.Run(() =>
                        {
                            // An empty file is skipped without error, so the import still reports
                            // success but changes nothing.
                            string content = null;

                            using (var streamReader = new StreamReader(dialog.FileName))
                            {
                                content = streamReader.ReadToEnd();
                            }

                            if (!string.IsNullOrEmpty(content))
                            {
                                // Unlike the export container, this one has no custom extensions
                                // and no ignored members.
                                ConfigurationContainer container = new ConfigurationContainer();

                                container
                                    .EnableAllConstructors()
                                    .EnableReferences();

                                foreach (var lookup in Serialization.ExtendedXMLDeserialize<System.Collections.Generic.List<ILookuptable>>(content, container))
                                {
                                    // Uses only plant species tables from the file and skips any
                                    // other lookup tables.
                                    if (lookup is App.Model.Lookuptable<PlantSpeciesDto> table)
                                    {
                                        foreach (var item in table.Data)
                                        {
                                            // Matches by BotanicalName because the export leaves
                                            // Guid out. A file entry with no matching name changes
                                            // nothing, and every local species with that name
                                            // takes the imported IsFavorite. Only that flag is
                                            // copied, and nothing is saved until Save.
                                            Species.Where(x => x.BotanicalName == item.BotanicalName).ForEach(x =>
                                            {
                                                x.IsFavorite = item.IsFavorite;
                                            });
                                        }
                                    }
                                }
                            }
                        });
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }

                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanImport => Species != null;

        public async void Init()
        {
            try
            {
                Loading = true;
                await Task.Delay(500);

                await Task.Run(async () =>
                {
                    // Loads only the species rows whose ProjectGuid belongs to this project.
                    var list = await Repository.GetQueryable<PlantSpecies>().Where(x => x.ProjectGuid == _project.Guid).ToListAsync();

                    // Assigned from the background task; the setter raises the change
                    // notifications for Species and all the Can properties.
                    Species = list.Select(x => new PlantSpeciesDto(x)).OrderBy(x => x.DisplayText).ToObservableCollection();
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        public async void Save()
        {
            try
            {
                Loading = true;

                await Task.Run(async () =>
                {
                    // For each DTO, finds the project's lookup table entry with the same Guid and
                    // copies IsFavorite onto it; DTOs with no matching Guid are skipped. SaveAsync
                    // runs afterwards.
                    var changed = _project.GetLookuptableData<PlantSpeciesDto>();

                    foreach (var item in Species)
                    {
                        item.MapToModelObject();

                        var origin = changed.FirstOrDefault(x => x.Guid == item.Guid);

                        if (origin != null)
                        {
                            origin.IsFavorite = item.IsFavorite;
                        }
                    }

                    await Repository.SaveAsync();
                });

                // Reached only if saving succeeded; on an error the dialog stays open, so
                // AddSingleViewModel reloads its species only after a successful save.
                Controller.CloseDialog(new DialogResult {Type = DialogResultType.Ok});
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Clears Loading whether the save succeeded or failed.
                Loading = false;
            }
        }
    }
}
