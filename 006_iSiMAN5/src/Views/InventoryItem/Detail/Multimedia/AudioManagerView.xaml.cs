/*
 * Audio recording dialog: microphone choice, start/stop and the recording time.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia
{
    public partial class AudioManagerView : UserControl
    {
        public AudioManagerView()
        {
            InitializeComponent();
        }
    }
}
