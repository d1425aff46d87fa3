/*
 * Shows a report's prepared pages in an embedded FastReport preview control once the view is
 * attached. The handler takes the PreviewControl from the view, limits its toolbar to a fixed set
 * of buttons, points the report's Preview at it, and then prepares and shows the report. Dispose
 * empties the container and disposes the control and its Windows Forms host.
 */
using iSiMAN5.Views.Global.Reports;
using FastReport;
using FastReport.Preview;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.Global.Reports
{
    public class PreviewViewModel : WindowViewModelBase
    {
        private readonly Report _report;
        private PreviewView _view;
    
        public PreviewViewModel(Report report)
        {
            _report = report;
            ViewAttached += ViewAttachedHandler;
            Title = LocalizationHelper.GetLocalized("ReportPreview", firstCharUpper: true);
        }

        private void ViewAttachedHandler(object sender, ViewAttachedEventArgs e)
        {
            if (e.View is PreviewView view)
            {
                _view = view;
                var control = view.PreviewControl;
                ShowPreview(control);
            }
        }

        private void ShowPreview(PreviewControl control)
        {
            // Buttons left out of this flag set are not shown on the preview toolbar.
            control.Buttons = PreviewButtons.Print | PreviewButtons.Save | PreviewButtons.Find | PreviewButtons.Zoom |
                  PreviewButtons.PageSetup | PreviewButtons.Watermark | PreviewButtons.Navigator;
            // Preview is assigned before Prepare and ShowPrepared so that the prepared pages are
            // shown in this embedded control.
            _report.Preview = control;
            _report.Prepare();
            _report.ShowPrepared();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_view != null)
                {
                    _view.Container.Children.Clear();

                    if (_view.PreviewControl != null)
                    {
                        _view.PreviewControl.Dispose();
                    }
                    _view.WindowsFormsHost.Dispose();
                }
            }
        }
    }
}
