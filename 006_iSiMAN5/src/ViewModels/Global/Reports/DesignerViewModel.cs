/*
 * Hosts a FastReport designer for a report passed in by the caller, but only sets it up once a
 * view is attached. The constructor stores the report and subscribes to ViewAttached. The handler
 * then takes the DesignerControl from the view, hides the designer's own file, language and help
 * menu items, loads the report and clears the modified flag. Modified reads that flag back, and
 * Dispose tears down the hosted Windows Forms control and its host.
 */
using iSiMAN5.Views.Global.Reports;
using FastReport;
using FastReport.Design;
using FastReport.Design.StandardDesigner;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using Caliburn.Micro;

namespace iSiMAN5.ViewModels.Global.Reports
{
    public class DesignerViewModel : WindowViewModelBase
    {
        private readonly Report _report;
        private DesignerControl _designerControl;
        private DesignerView _view;
    
        public DesignerViewModel(Report report)
        {
            _report = report;
            ViewAttached += ViewAttachedHandler;
            Title = LocalizationHelper.GetLocalized("ReportDesigner", firstCharUpper: true);
        }

        /// <summary>
        /// False until a view has been attached, because _designerControl is set only in
        /// ShowDesigner.
        /// </summary>
        public bool Modified => _designerControl?.Modified ?? false;

        private void ViewAttachedHandler(object sender, ViewAttachedEventArgs e)
        {
            if (e.View is DesignerView view)
            {
                _view = view;
                var control = view.DesignerControl;
                ShowDesigner(control);
            }
        }

        private void ShowDesigner(DesignerControl control)
        {
            _designerControl = control;
            control.AskSave = false;
            control.MainMenu.miFileSelectLanguage.Visible = false;
            control.MainMenu.miFileNew.Visible = false;
            control.MainMenu.miFileOpen.Visible = false;
            control.MainMenu.miFileSave.Visible = false;
            control.MainMenu.miFileSaveAll.Visible = false;
            control.MainMenu.miFileSaveAs.Visible = false;
            control.MainMenu.miFileExit.Visible = false;
            control.MainMenu.miHelp.Visible = false;
            control.Report = _report;
            control.RefreshLayout();
            // Reset after loading and layout, so that loading the report itself does not count as
            // an edit.
            control.Modified = false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_view != null)
                {
                    // The container is emptied before the control and its host are disposed.
                    _view.Container.Children.Clear();

                    if (_view.DesignerControl != null)
                    {
                        _view.DesignerControl.Dispose();
                    }

                    _view.WindowsFormsHost.Dispose();
                }
            }
        }
    }
}
