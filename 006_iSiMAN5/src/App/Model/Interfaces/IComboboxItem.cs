/*
 * Three texts an item supplies for combo box display: display, code and description.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    interface IComboboxItem
    {
        string DisplayText { get; }
        string CodeText { get;  }
        string DescriptionText { get;  }
    }
}
