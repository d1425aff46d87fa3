/*
 * Links a dialog view model to its open session so callers can close the dialog and await its
 * outcome. The Result setter stores the outcome, falling back to a Cancel result for anything that
 * is not a DialogResult, then releases a semaphore that WaitForResult is awaiting.
 */
using MaterialDesignThemes.Wpf;
using System.Threading;
using System.Threading.Tasks;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.App.Controls.Dialogs;

public class DialogController
{
    private readonly DialogViewModelBase _viewModel;
    private DialogSession? _session;
    private DialogResult? _result;
    /// <summary>
    /// Starts at zero with a maximum of one, so WaitForResult waits until Result is set; setting
    /// Result twice with no wait in between throws SemaphoreFullException.
    /// </summary>
    private readonly SemaphoreSlim _resultSignal = new SemaphoreSlim(0, 1);

    public DialogController(DialogViewModelBase viewModel)
    {
        _viewModel = viewModel;
    }

    public DialogSession? Session { set => _session = value; }

    public object? Result
    {
        set
        {
            _result = value as DialogResult;
            if (_result == null)
            {
                _result = new DialogResult
                {
                    Type = DialogResultType.Cancel
                };
            }

            _resultSignal.Release();
        }
    }

    public double Width
    {
        get => _viewModel.Width;
        set => _viewModel.Width = value;
    }

    public double Height
    {
        get => _viewModel.Height;
        set => _viewModel.Height = value;
    }

    public void CloseDialog(DialogResult? result = null)
    {
        // Closing is skipped when no session is attached, the session has already ended, or the
        // view model reports DialogOpened.
        if (_session != null && !_session.IsEnded && !_viewModel.DialogOpened)
        {
            if (result == null)
                _session.Close();
            else
                _session.Close(result);
        }
    }

    public async Task<DialogResult?> WaitForResult()
    {
        await _resultSignal.WaitAsync();

        return _result;
    }
}
