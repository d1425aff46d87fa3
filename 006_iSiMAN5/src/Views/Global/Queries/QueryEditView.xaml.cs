/*
 * Query editor window: name, category and description, the query builder's panels (entities,
 * conditions, columns, sorting) and the SQL text. The code-behind passes the value editors' list
 * requests on to the view model.
 */
using Korzh.EasyQuery.Wpf;
using MahApps.Metro.Controls;
using iSiMAN5.ViewModels.Global.Queries;

namespace iSiMAN5.Views.Global.Queries
{
    public partial class QueryEditView : MetroWindow
    {
        public QueryEditView()
        {
            InitializeComponent();
            AddHandler(ListXElement.ListRequestEvent, new ListXElement.ListRequestEventHandler(async (o, e) =>
            {
                if (DataContext is QueryEditViewModel vm)
                    await vm.ListRequest(e);
            }));
        }
    }
}
