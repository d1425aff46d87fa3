// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: showing a view model's view as a window or a modal dialog.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>Locates the view for a model, binds the two, activates the model and shows the window.</summary>
    public class WindowManager
    {
        /// <summary>Shows the model's window modally; completes when it is closed, with the window's DialogResult.</summary>
        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        /// <summary>Shows the model's window without waiting for it.</summary>
        public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, false, context, settings);
            window.Show();
        }

        protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = EnsureWindow(rootModel, ViewLocator.LocateForModel(rootModel, null, context), isDialog);
            ViewModelBinder.Bind(rootModel, view, context);
            // This stub binds the title whenever the model has a display name and Title is not
            // already data-bound. Caliburn.Micro also requires the window's Title to be empty, so
            // here a plain Title set in XAML is replaced by the binding.
            if (rootModel is IHaveDisplayName && !BindingOperations.IsDataBound(view, Window.TitleProperty))
                view.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.TwoWay });
            ApplySettings(view, settings);
            var conductor = new WindowConductor(rootModel, view);
            await conductor.InitialiseAsync();
            return view;
        }

        /// <summary>Uses the view when it is a window, else wraps it in one; a dialog gets the active window as owner.</summary>
        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            if (view is Window window)
            {
                var owner = InferOwnerOf(window);
                if (owner != null && isDialog)
                    window.Owner = owner;
                return window;
            }
            window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            window.SetValue(View.IsGeneratedProperty, true);
            var inferredOwner = InferOwnerOf(window);
            if (inferredOwner != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = inferredOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return window;
        }

        protected virtual Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null)
                return null;
            var active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            var main = application.MainWindow;
            active = active ?? (main != null && PresentationSource.FromVisual(main) != null ? main : null);
            return active == window ? null : active;
        }

        /// <summary>Sets each setting on the window's property of that name.</summary>
        private static void ApplySettings(object target, IEnumerable<KeyValuePair<string, object>> settings)
        {
            if (settings == null)
                return;
            var type = target.GetType();
            foreach (var pair in settings)
                type.GetProperty(pair.Key)?.SetValue(target, pair.Value, null);
        }

        /// <summary>Keeps the window and its model in step: activation, close guard and deactivation.</summary>
        private class WindowConductor
        {
            private readonly object _model;
            private readonly Window _view;
            private bool _deactivatingFromView;
            private bool _deactivateFromViewModel;
            private bool _actuallyClosing;

            public WindowConductor(object model, Window view)
            {
                _model = model;
                _view = view;
            }

            public async Task InitialiseAsync()
            {
                await ScreenExtensions.TryActivateAsync(_model, CancellationToken.None);
                if (_model is IDeactivate deactivatable)
                {
                    _view.Closed += Closed;
                    deactivatable.Deactivated += Deactivated;
                }
                if (_model is IGuardClose)
                    _view.Closing += Closing;
            }

            private async void Closed(object sender, EventArgs e)
            {
                _view.Closed -= Closed;
                _view.Closing -= Closing;
                if (_deactivateFromViewModel)
                    return;
                var deactivatable = (IDeactivate)_model;
                _deactivatingFromView = true;
                await deactivatable.DeactivateAsync(true, CancellationToken.None);
                _deactivatingFromView = false;
            }

            private Task Deactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed)
                    return Task.FromResult(false);
                ((IDeactivate)_model).Deactivated -= Deactivated;
                if (_deactivatingFromView)
                    return Task.FromResult(true);
                _deactivateFromViewModel = true;
                _actuallyClosing = true;
                _view.Close();
                _actuallyClosing = false;
                _deactivateFromViewModel = false;
                return Task.FromResult(true);
            }

            private async void Closing(object sender, CancelEventArgs e)
            {
                if (e.Cancel)
                    return;
                if (_actuallyClosing)
                {
                    _actuallyClosing = false;
                    return;
                }
                var guard = (IGuardClose)_model;
                e.Cancel = true;
                var canClose = await guard.CanCloseAsync(CancellationToken.None);
                if (!canClose)
                    return;
                _actuallyClosing = true;
                // Once the guard allows the close, this stub just calls Close. Caliburn.Micro
                // instead remembers the window's DialogResult from when closing began and sets it
                // again, so a dialog's result survives the first, cancelled close.
                _view.Close();
            }
        }
    }
}
