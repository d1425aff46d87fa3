/*
 * Edits the project's table comments as a DataTable: the user adds columns, and the rows hold the
 * comment text. TableComments is the serialized string form of Data. The constructor fills this
 * object from the parent's ProjectDto through MapTo, and Save maps it back the same way. Reading
 * TableComments always serializes the current Data, and writing it replaces Data with a freshly
 * deserialized table.
 */
using System;
using System.Data;
using log4net;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;

namespace iSiMAN5.ViewModels.Project.Edit
{
    internal class ProjectEditTableCommentsViewModel : ViewModelBase, IChild<ProjectEditViewModel>
    {
        private ProjectEditViewModel _parent;

        public ProjectEditTableCommentsViewModel(ProjectEditViewModel parent, IDatabase database)
            :base(database)
        {
            Parent = parent;
            Parent.ProjectDto.MapTo<ProjectDto, ProjectEditTableCommentsViewModel>(this);
        }

        #region Fields

        /// <summary>
        /// Starts as an empty, named table, so Data is never null before the DTO is mapped in.
        /// </summary>
        private DataTable _data = new DataTable("TableComments");

        private string _newColumnName;

        #endregion

        #region Properties

        public ProjectEditViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public DataTable Data
        {
            get { return _data; }
            private set
            {
                if (Equals(_data, value)) return;
                _data = value;
                // TableComments is derived from Data, so both names are raised on every
                // replacement.
                OnPropertyChanged("TableComments");
                OnPropertyChanged("Data");
            }
        }

        public string TableComments
        {
            get
            {
                if (Data != null && Data.Columns.Count > 0)
                {
                    // Make sure the there will be a table name
                    Data.TableName = "TableComments";
                    // A table with no columns yields null rather than a serialized empty table.
                    return Serialization.SerializeDataTable(Data);
                }
                return null;
            }
            set
            {
                // Compares against a fresh serialization of the current Data, so assigning the
                // same content again does nothing.
                if (string.Equals(TableComments, value)) return;

                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        Data = Serialization.DeserializeDataTable(value);

                        // Guarantees at least one row, so a stored table that has columns but no
                        // rows still gets a row to fill in.
                        if (Data.Rows.Count == 0)
                        {
                            Data.Rows.Add(Data.NewRow());
                        }
                    }
                    catch (Exception ex)
                    {
                        // A malformed string is logged and replaced by an empty table instead of
                        // being rethrown.
                        Log.Error("Deserialization of table comments failed.", ex);
                        Data = new DataTable("TableComments");
                    }
                }
                else
                {
                    Data = new DataTable("TableComments");
                }

                OnPropertyChanged("Data");
                OnPropertyChanged("TableComments");
            }
        }

        public string NewColumnName
        {
            get { return _newColumnName; }
            set
            {
                if (string.Equals(_newColumnName, value)) return;
                _newColumnName = value;
                OnPropertyChanged("NewColumnName");
            }
        }

        #endregion

        #region Methods

        public void AddColumn()
        {
            if (!string.IsNullOrEmpty(NewColumnName))
            {
                // DataColumnCollection.Contains ignores case, so a name that differs only in case
                // from an existing column is dropped silently.
                if (!Data.Columns.Contains(NewColumnName))
                {
                    Data.Columns.Add(NewColumnName);
                    if (Data.Rows.Count == 0)
                    {
                        Data.Rows.Add(Data.NewRow());
                    }

                    // Force refresh
                    DataTable d = Data;
                    // Setting null and then the same table makes the Data setter's Equals check
                    // fail twice, so notifications fire although the instance is unchanged.
                    Data = null;
                    Data = d;
                }
            }

            // Cleared in every case, including when the name was empty or already present.
            NewColumnName = null;
        }

        public void Save()
        {
            this.MapTo<ProjectEditTableCommentsViewModel, ProjectDto>(Parent.ProjectDto);
        }
        #endregion
    }
}
