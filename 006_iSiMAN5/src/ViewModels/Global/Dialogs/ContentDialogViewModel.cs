/*
 * Holds the view model that a dialog shows as its content and tells bindings when a different one
 * is assigned.
 */
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class ContentDialogViewModel : DialogViewModelBase
    {
        private ViewModelBase content;

        public ViewModelBase Content
        {
            get { return this.content; }
            set
            {
                // Assigning the same or an equal value raises no notification.
                if (Equals(this.content, value))
                {
                    return;
                }

                this.content = value;
                this.OnPropertyChanged("Content");
            }
        }
    }
}
