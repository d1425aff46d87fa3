// Stand-in for FastReport's Windows Forms preview and designer (package not served: a commercial
// report engine). Plain stand-ins: empty controls with the members the app sets.
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace FastReport.Preview
{
    [Flags]
    public enum PreviewButtons
    {
        None = 0, Print = 1, Open = 2, Save = 4, Email = 8, Find = 16, Zoom = 32, Outline = 64, PageSetup = 128,
        Edit = 256, Watermark = 512, Navigator = 1024, Close = 2048, All = 4095
    }

    public class PreviewControl : UserControl
    {
        readonly Label _label = new Label { Dock = DockStyle.Fill };

        public PreviewControl() => Controls.Add(_label);

        /// <summary>
        /// The value is only stored here: no toolbar is shown, so the flags hide nothing.
        /// FastReport's preview uses them to choose which toolbar buttons appear.
        /// </summary>
        public PreviewButtons Buttons { get; set; } = PreviewButtons.All;

        internal void ShowReport(Report report)
        {
            var tables = report.RegisteredData.SelectMany(d => d.Tables.Cast<DataTable>()).Select(t => t.TableName + " (" + t.Rows.Count + ")");
            _label.Text = (report.FileName ?? "") + Environment.NewLine + string.Join(Environment.NewLine, tables);
        }
    }
}

namespace FastReport.Design
{
    /// <summary>Holds the report being designed and whether it was changed.</summary>
    public class Designer : UserControl
    {
        public Report Report { get; set; }
        public bool Modified { get; set; }
        public bool AskSave { get; set; } = true;
        public void RefreshLayout() => PerformLayout();
    }
}

namespace FastReport.Design.StandardDesigner
{
    public class DesignerMenu
    {
        public ToolStripMenuItem miFileNew { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miFileOpen { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miFileSave { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miFileSaveAs { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miFileSaveAll { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miFileSelectLanguage { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miFileExit { get; } = new ToolStripMenuItem();
        public ToolStripMenuItem miHelp { get; } = new ToolStripMenuItem();
    }

    public class DesignerControl : FastReport.Design.Designer
    {
        public DesignerMenu MainMenu { get; } = new DesignerMenu();
    }
}
