/*
 * Picks the controller class matching a dialog view model.
 */
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;

namespace iSiMAN5.App.Controls.Dialogs;

internal static class DialogControllerFactory
{
    public static DialogController GetController(DialogViewModelBase viewModel)
    {
        // The types must match exactly, so a subclass of ProgressDialogViewModel gets the general
        // DialogController.
        if (viewModel.GetType() == typeof(ProgressDialogViewModel))
            return new ProgressDialogController(viewModel as ProgressDialogViewModel);
            
        return new DialogController(viewModel);
    }
}
