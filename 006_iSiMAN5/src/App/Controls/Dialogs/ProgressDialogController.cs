/*
 * Adds progress display and cancellation to the dialog controller for a ProgressDialogViewModel.
 * Work code reports through ProgressReporter, whose Progress<T> callback writes the value and
 * description to the view model. The view model's cancel click is passed on as the Canceled event,
 * and the other setters write straight through to the view model.
 */
using iSiMAN5.ViewModels.Global.Dialogs;
using System;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.App.Controls.Dialogs
{
    public class ProgressDialogController : DialogController
    {
        private readonly ProgressDialogViewModel _viewModel;

        public ProgressDialogController(ProgressDialogViewModel viewModel) : base(viewModel)
        {
            _viewModel = viewModel;

            _viewModel.CancelClicked += (o, e) =>
            {
                OnCanceled();
            };
        }

        private IProgress<ProgressState>? _progressReporter;
        public IProgress<ProgressState> ProgressReporter
        {
            get
            {
                if (_progressReporter == null)
                {
                    // Captured by the callback so the value never moves backwards: starting from
                    // -1, a report of 30 followed by a report of 20 leaves the bar at 30.
                    decimal lastReportedValue = -1;
                    // Created lazily on first read; Progress<T> posts its callback to the
                    // synchronization context current at that moment, so updates run on the thread
                    // that first read this property.
                    _progressReporter = new Progress<ProgressState>(state =>
                    {
                        if (state.ProgressValue.HasValue && lastReportedValue < state.ProgressValue)
                        {
                            ProgressValue = state.ProgressValue.Value;
                            lastReportedValue = state.ProgressValue.Value;
                        }

                        if (state.ProgressDescription != null)
                        {
                            string description = state.ProgressDescription;

                            // With a format such as "Loading {0}", the reported description
                            // "items" is shown as "Loading items".
                            if (!string.IsNullOrEmpty(ReporterDescriptionStringFormat))
                            {
                                description = string.Format(ReporterDescriptionStringFormat, state.ProgressDescription);
                            }

                            Description = description;
                        }
                    });
                }
                return _progressReporter;
            }
        }

        public string? ReporterDescriptionStringFormat { get; set; }

        public string Title
        {
            set => _viewModel.Title = value;
        }

        public string Description
        {
            set => _viewModel.Description = value;
        }

        public bool Indeterminate
        {
            set => _viewModel.Indeterminate = value;
        }

        public decimal ProgressValue
        {
            set
            {
                // Setting a concrete value always takes the bar out of indeterminate mode.
                _viewModel.Indeterminate = false;
                _viewModel.ProgressValue = value;
            }
        }

        public bool SupportsCancelation
        {
            get => _viewModel.CancelVisible;
            set => _viewModel.CancelVisible = value;
        }

        public event EventHandler? Canceled;
        internal void OnCanceled()
        {
            // Raised with a null sender.
            Canceled?.Invoke(null, new EventArgs());
        }
    }
}
