/*
 * Holds the state of a wait dialog: a description, either an indeterminate or a numeric progress,
 * an optional cancel button and a spin flag. Pressing cancel only raises CancelClicked, so the
 * code that opened the dialog must react and close it.
 */
using System;
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class ProgressDialogViewModel : DialogViewModelBase
    {
        public ProgressDialogViewModel()
        {
            // Sets a localized title and a fixed width of 300 on the base dialog.
            Title = LocalizationHelper.GetLocalized("Messages.PleaseWait", true);
            Width = 300;
        }

        string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true, so the dialog shows no numeric progress until a caller clears this flag.
        /// </summary>
        bool _indeterminate = true;
        public bool Indeterminate
        {
            get => _indeterminate;
            set
            {
                if (_indeterminate == value)
                    return;
                _indeterminate = value;
                OnPropertyChanged();
            }
        }

        decimal _progressValue;
        public decimal ProgressValue
        {
            get => _progressValue;
            set
            {
                if (Equals(_progressValue, value))
                    return;
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        bool _cancelVisible;
        public bool CancelVisible
        {
            get => _cancelVisible;
            set
            {
                if (_cancelVisible == value)
                    return;
                _cancelVisible = value;
                OnPropertyChanged();
            }
        }

        bool _spin;
        /// <summary>
        /// The setter is private and only Init sets it, so the spin starts once and is never turned
        /// off here.
        /// </summary>
        public bool Spin
        {
            get => _spin;
            private set
            {
                if (_spin == value)
                    return;
                _spin = value;
                OnPropertyChanged();
            }
        }

        bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public void Cancel()
        {
            OnCancelClicked();
        }

        /// <summary>
        /// Being async void, Init returns to the caller at once; Spin becomes true about 300 ms
        /// later, and any error after the await cannot be observed by the caller.
        /// </summary>
        public async void Init()
        {
            await Task.Delay(300);
            Spin = true;
        }

        public event EventHandler CancelClicked;
        internal void OnCancelClicked()
        {
            // Handlers get a null sender, so they must not rely on it to find the dialog.
            CancelClicked?.Invoke(null, new EventArgs());
        }
    }
}
