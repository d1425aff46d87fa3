/*
 * Shown in the home view while no database is open, it hands its only action, choosing a database,
 * to the parent's DatabaseSetup.
 */
using System.Threading.Tasks;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.Interfaces;

namespace iSiMAN5.ViewModels.Project
{
    internal class NoDatabaseViewModel : ViewModelBase, IChild<HomeViewModel>
    {
        private HomeViewModel _parent;

        public NoDatabaseViewModel(HomeViewModel parent)
        {
            Parent = parent;
        }

        public HomeViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Awaits the parent, so the returned task completes only after the setup has finished.
        /// </summary>
        public async Task OpenDatabaseAsync()
        {
            await Parent.DatabaseSetup();
        }
    }
}
