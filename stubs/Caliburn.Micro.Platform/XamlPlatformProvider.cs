// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here; it runs over the served Caliburn.Micro.Core. This file: the WPF dispatcher provider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

[assembly: System.Windows.Markup.XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    /// <summary>Runs UI work on the WPF dispatcher and ties view life time to the view model.</summary>
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;

        public XamlPlatformProvider()
        {
            _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public virtual bool InDesignMode => View.InDesignMode;

        public virtual bool PropertyChangeNotificationsOnUIThread => true;

        private bool CheckAccess() => _dispatcher == null || _dispatcher.CheckAccess();

        public virtual void BeginOnUIThread(System.Action action) => _dispatcher.BeginInvoke(action);

        public virtual Task OnUIThreadAsync(Func<Task> action)
        {
            if (CheckAccess())
                return action();
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public virtual void OnUIThread(System.Action action)
        {
            if (CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        public virtual void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is FrameworkElement element)
                View.ExecuteOnLoad(element, (s, e) => handler(s));
        }

        public virtual void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is FrameworkElement element)
            {
                EventHandler onUpdated = null;
                onUpdated = (s, e) =>
                {
                    element.LayoutUpdated -= onUpdated;
                    handler(element);
                };
                element.LayoutUpdated += onUpdated;
            }
        }

        public virtual object GetFirstNonGeneratedView(object view) => View.GetFirstNonGeneratedView(view);

        public virtual Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            var child = viewModel as IChild;
            if (child?.Parent is IConductor conductor)
                return ct => conductor.CloseItemAsync(viewModel, ct);

            foreach (var contextualView in views)
            {
                var viewType = contextualView.GetType();
                var closeMethod = viewType.GetMethod("Close", Type.EmptyTypes);
                if (closeMethod != null)
                {
                    return ct =>
                    {
                        var isClosed = false;
                        if (dialogResult != null)
                        {
                            var resultProperty = contextualView.GetType().GetProperty("DialogResult");
                            if (resultProperty != null)
                            {
                                resultProperty.SetValue(contextualView, dialogResult, null);
                                isClosed = true;
                            }
                        }
                        if (!isClosed)
                            closeMethod.Invoke(contextualView, null);
                        return Task.FromResult(true);
                    };
                }
                var isOpenProperty = viewType.GetProperty("IsOpen");
                if (isOpenProperty != null)
                    return ct =>
                    {
                        isOpenProperty.SetValue(contextualView, false, null);
                        return Task.FromResult(true);
                    };
            }
            // When nothing can close the view, this stub's action does nothing. Caliburn.Micro's
            // action also logs an info message saying that TryClose needs a parent conductor, or a
            // view with a Close method or an IsOpen property.
            return ct => Task.FromResult(true);
        }
    }
}
