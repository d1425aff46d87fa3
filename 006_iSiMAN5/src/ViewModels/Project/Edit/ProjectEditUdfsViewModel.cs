/*
 * Wraps the project's udf settings in DTOs for the udf list editor and, on save, writes the edited
 * DTOs back into the project model and removes flagged settings and options from the database. The
 * constructor builds one ProjectUdfSettingsDto per udf setting already on the parent's project,
 * and the list view model edits through those DTOs. Save maps each DTO back, merges the result
 * into the project's list through the parent's repository, and then deletes by Guid every setting
 * and option whose ToDelete flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Udf;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Project.Edit
{
    /// <summary>
    /// Defines various udfs, which are used by the project.
    /// </summary>
    internal class ProjectEditUdfsViewModel : ViewModelBase, IChild<ProjectEditViewModel>
    {
        #region Private fields

        private ProjectEditViewModel _Parent;
        private UdfSettingsListViewModel<ProjectUdfSettingsDto, ProjectUdfSettings> _UdfSettingsListVM;

        #endregion

        #region Constructor

        public ProjectEditUdfsViewModel(ProjectEditViewModel parent, IDatabase database) : base(database)
        {
            Parent = parent;

            // This reads through Parent, so it must come after the assignment above.
            UdfSettingsListVM = new UdfSettingsListViewModel<ProjectUdfSettingsDto, ProjectUdfSettings>(Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings
                .Select(x => new ProjectUdfSettingsDto(x)).ToList(), Database);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets project edit view model, which is the parent of this view model.
        /// </summary>
        public ProjectEditViewModel Parent
        {
            get { return _Parent; }
            private set
            {
                if (Equals(_Parent, value))
                    return;

                _Parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Gets view model for udf tab user control.
        /// </summary>
        public UdfSettingsListViewModel<ProjectUdfSettingsDto, ProjectUdfSettings> UdfSettingsListVM
        {
            get { return _UdfSettingsListVM; }
            set
            {
                if (Equals(UdfSettingsListVM, value))
                    return;

                _UdfSettingsListVM = value;
                OnPropertyChanged(nameof(UdfSettingsListVM));
            }
        }

        #endregion

        #region Public methods

        public void Save()
        {
            // Each DTO pushes its edited values into its ModelObject before the model objects are
            // collected, so the merge receives the current edits.
            UdfSettingsListVM.UdfSettings.ForEach(x => x.MapToModelObject());
            List<ProjectUdfSettings> inProject = UdfSettingsListVM.UdfSettings.Select(x => x.ModelObject).ToList();
            // The deletion queries below read the project's list after this merge, so the order of
            // these steps matters.
            Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings.Merge(inProject, Parent.Repository);

            // Delete from db
            List<Guid> deleteGuids = Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings
                .Where(x => x.ToDelete)
                .Select(x => x.Guid)
                .ToList();
            // Only Guids go to the query, and the list may be empty when nothing is flagged.
            Parent.Repository.Database.Queries.DeleteUdfSettings(deleteGuids);

            // Options are gathered from every setting, including settings that are themselves
            // flagged, so flagged options of a deleted setting are also passed by Guid.
            List<Guid> deleteOptions = Parent.ProjectDto.ModelObject.ProjectSettings.UdfSettings
                .SelectMany(x => x.UdfOptions)
                .Where(x => x.ToDelete)
                .Select(x => x.Guid)
                .ToList();
            Parent.Repository.Database.Queries.DeleteUdfOptions(deleteOptions);
        }

        #endregion
    }
}
