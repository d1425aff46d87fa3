/*
 * Tab contract for exporting: Init prepares the tab, CanExport guards Export, which returns a
 * bool.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    using System.ComponentModel;
    using System.Threading.Tasks;

    public interface IExportTab : INotifyPropertyChanged
    {
        string Title { get; }

        bool CanExport { get; }

        Task<bool> Export();

        Task Init();
    }
}
