/*
 * A freezable collection of DataPipe items that adds nothing to its base.
 */
using System.Windows;

namespace CalroNia.Wpf.Controls.DataPipe
{
    public class DataPipeCollection : FreezableCollection<DataPipe>
    {
        public DataPipeCollection() : base() { }
    }
}
