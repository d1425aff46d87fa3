/*
 * Shows the release notes dialog; its title is localized in the constructor and its text is loaded
 * by Init. Init fetches the content from Updater on a worker thread and sets Loading around the
 * fetch. Because the task is not awaited, Init returns before the text arrives.
 */
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.App.Localization;
using static iSiMAN5.App.Program;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Global
{
    internal class WhatsNewViewModel : DialogViewModelBase
    {
        private string _whatsNewText;

        public WhatsNewViewModel()
        {
            LocalizationHelper.Localize(this, "WhatsNew", nameof(Title));
        }

        // properties
        public string WhatsNewText
        {
            get { return _whatsNewText; }
            set
            {
                if (string.Equals(_whatsNewText, value, System.StringComparison.Ordinal)) { return; }
                _whatsNewText = value;
                OnPropertyChanged(nameof(WhatsNewText));
            }
        }

        // events
        public void Init()
        {
            Task.Run(() =>
            {
                Loading = true;
                WhatsNewText = Updater.GetWhatsNewContent();
                Loading = false;
            });
        }
    }
}
