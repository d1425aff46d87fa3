/*
 * Presents one level's general fields to a parent level editor that owns this view model. The
 * constructor fills Name and Comments from the parent's level. It then builds one UDF row per UDF
 * setting, sorted by name, and loads each row's value from that same level. Save writes these
 * fields and every row's value back into the level, while Enter passes control to the parent.
 */
using System.Collections.ObjectModel;
using System.Linq;
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Level
{
    internal class LevelEditGeneralViewModel: ViewModelBase, IChild<LevelEditViewModel>
    {
        #region Private fields

        private LevelEditViewModel _parent;

        #region Name

        private string _name;

        #endregion

        #region Comments

        private string _comments;

        #endregion

        #region Udfs

        private ObservableCollection<LevelUdfViewModel> _udfs = new ObservableCollection<LevelUdfViewModel>();

        #endregion

        #endregion
        
        #region Constructors

        public LevelEditGeneralViewModel(LevelEditViewModel parent, IDatabase database) : base(database)
        {
            // Parent is set first because the mapping and the UDF loop both read Parent.Level.
            Parent = parent;
            Parent.Level.MapTo(this);

            // Sorting by Name fixes the row order. With no UDF settings, Udfs stays empty.
            foreach (var udfSetting in Parent.Level.LevelSettings.UdfSettings.OrderBy(x => x.Name))
            {
                var udfViewModel = new LevelUdfViewModel(this, udfSetting);
                Udfs.Add(udfViewModel);
                udfViewModel.Load(Parent.Level);
            }

            // This call comes only after mapping and UDF loading, so the check sees the loaded
            // values. Its result is not awaited here.
            ValidateAsync();
        }

        #endregion

        #region Properties

        #region Parent
        
        public LevelEditViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Udfs

        public ObservableCollection<LevelUdfViewModel> Udfs
        {
            get { return _udfs; }
            set
            {
                if (Equals(Udfs, value)) return;
                _udfs = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Name

        [RequiredLocalized]
        public string Name
        {
            get { return _name; }
            set
            {
                // The comparison is ordinal, so setting the same text, or null over null, raises
                // no change notification.
                if (string.Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Comments

        public string Comments
        {
            get { return _comments; }
            set
            {
                if (string.Equals(_comments, value)) return;
                _comments = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #endregion

        public void Save()
        {
            this.MapTo(Parent.Level);

            // Each row writes its own value into the level after the general fields are mapped.
            Udfs.ForEach(x => x.Update(Parent.Level));
        }

        public void EnterPressed()
        {
            Parent.Save();
        }
    }
}
