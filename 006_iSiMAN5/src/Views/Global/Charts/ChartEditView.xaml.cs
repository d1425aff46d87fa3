/*
 * Loads a window with name fields, save and chart toolbars, and overlaid 2D and 3D charts inside a
 * scroller, and supplies an EmptyWindowAutomationPeer for UI automation.
 */
using MahApps.Metro.Controls;
using System.Windows.Automation.Peers;
using CalroNia.Wpf.Controls;
using System.Windows;

namespace iSiMAN5.Views.Global.Charts
{
  /// <summary>
  /// Interaction logic for ChartEditView
  /// </summary>
  public partial class ChartEditView : MetroWindow
  {
    public ChartEditView()
    {
      InitializeComponent();
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return new EmptyWindowAutomationPeer(this);
    }
  }
}
