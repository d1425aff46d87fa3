/*
 * Hosts an inventory item view model in its own window and can bring that window back to the front
 * after a delay. Each call restarts a one-shot timer, so calls made in quick succession collapse
 * into one. When the timer fires, the work is moved onto the UI thread, where the window is made
 * visible, restored from minimised, then activated and focused.
 */
using System.Timers;
using Caliburn.Micro;
using iSiMAN5.ViewModels.Base;
using Action = System.Action;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    public class DetachedViewModel : WindowViewModelBase
    {
        private readonly Timer _foregroundTimer = new Timer();

        public DetachedViewModel(InventoryItemViewBase viewModel)
        {
            ViewModel = viewModel;
            _foregroundTimer.AutoReset = false;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the window is only
            // touched after Execute.OnUIThread.
            _foregroundTimer.Elapsed += (o, e) =>
                {
                    if (_window != null)
                    {
                        Execute.OnUIThread((Action)(() => { BringToForeground(); }));
                    }
                };
        }

        public InventoryItemViewBase ViewModel { get; }

        /// <summary>
        /// The delay is in milliseconds. Stopping first makes a new call replace any pending one
        /// instead of adding a second activation.
        /// </summary>
        public void BringToForeground(int delay = 2000)
        {
            _foregroundTimer.Stop();
            _foregroundTimer.Interval = delay;
            _foregroundTimer.Start();
        }

        private void BringToForeground()
        {
            if (_window != null)
            {
                // A hidden or minimised window cannot come to the front, so visibility and state
                // are restored before Activate and Focus.
                if (_window.Visibility != System.Windows.Visibility.Visible)
                {
                    _window.Visibility = System.Windows.Visibility.Visible;
                }

                if (_window.WindowState == System.Windows.WindowState.Minimized)
                {
                    _window.WindowState = System.Windows.WindowState.Normal;
                }

                _window.Activate();
                _window.Focus();
            }
        }
    }
}
