/*
 * Camera window. The capture preview is a Windows Runtime CaptureElement, which the view model
 * reads from CaptureElement and gives the MediaCapture as its source.
 */
using MahApps.Metro.Controls;
using Windows.UI.Xaml.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia
{
    public partial class CameraManagerView : MetroWindow
    {
        public CameraManagerView()
        {
            InitializeComponent();
        }

        public CaptureElement CaptureElement { get; } = new CaptureElement();
    }
}
