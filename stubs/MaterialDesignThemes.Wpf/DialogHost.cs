// Stand-in for the package MaterialDesignThemes, which is not served here (a UI suite): the dialog
// host that shows a view over its content and completes when the dialog session is closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogOpenedEventArgs : RoutedEventArgs
    {
        public DialogOpenedEventArgs(DialogSession session) { Session = session; }
        public DialogSession Session { get; }
    }

    public class DialogClosingEventArgs : RoutedEventArgs
    {
        public DialogClosingEventArgs(DialogSession session) { Session = session; }
        public DialogSession Session { get; }
    }

    /// <summary>One showing of a dialog: its content can be replaced, and closing it ends the Show task.</summary>
    public class DialogSession
    {
        private readonly DialogHost _owner;

        internal DialogSession(DialogHost owner) { _owner = owner; }

        public bool IsEnded { get; internal set; }

        public void UpdateContent(object content) => _owner.DialogContent = content;

        public void Close() => _owner.CloseSession(null);

        public void Close(object parameter) => _owner.CloseSession(parameter);
    }

    /// <summary>Shows its content, and over it the dialog content while a dialog is open.</summary>
    public class DialogHost : ContentControl
    {
        private static readonly HashSet<DialogHost> LoadedInstances = new HashSet<DialogHost>();

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private DialogSession _session;
        private TaskCompletionSource<object> _completion;
        private DialogClosingEventHandler _closingHandler;

        static DialogHost()
        {
            TemplateProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        public DialogHost()
        {
            Loaded += (s, e) => LoadedInstances.Add(this);
            Unloaded += (s, e) => LoadedInstances.Remove(this);
        }

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>Opens the content in the loaded host with that identifier; completes with the close parameter.</summary>
        public static Task<object> Show(object content, object dialogIdentifier, DialogOpenedEventHandler openedEventHandler, DialogClosingEventHandler closingEventHandler)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));
            var targets = LoadedInstances.Where(h => dialogIdentifier == null || Equals(dialogIdentifier, h.Identifier)).ToList();
            if (targets.Count == 0)
                throw new InvalidOperationException("No loaded DialogHost instances" + (dialogIdentifier == null ? "." : " have the identifier " + dialogIdentifier + "."));
            if (targets.Count > 1)
                throw new InvalidOperationException("Multiple loaded DialogHost instances match the identifier.");
            return targets[0].ShowInternal(content, openedEventHandler, closingEventHandler);
        }

        private Task<object> ShowInternal(object content, DialogOpenedEventHandler openedEventHandler, DialogClosingEventHandler closingEventHandler)
        {
            if (IsOpen)
                throw new InvalidOperationException("DialogHost is already open.");
            _completion = new TaskCompletionSource<object>();
            _session = new DialogSession(this);
            _closingHandler = closingEventHandler;
            DialogContent = content;
            // Show is the only path to a session in this stub; setting IsOpen directly only makes
            // the overlay visible, whereas in the library it opens a dialog session and raises its
            // events.
            IsOpen = true;
            openedEventHandler?.Invoke(this, new DialogOpenedEventArgs(_session));
            return _completion.Task;
        }

        internal void CloseSession(object parameter)
        {
            if (_session == null || _session.IsEnded)
                return;
            // The closing handler here cannot cancel the close and is not given the close
            // parameter, unlike the library, whose DialogClosingEventArgs carries Parameter and a
            // Cancel method.
            _closingHandler?.Invoke(this, new DialogClosingEventArgs(_session));
            _session.IsEnded = true;
            var completion = _completion;
            _session = null;
            _completion = null;
            _closingHandler = null;
            IsOpen = false;
            DialogContent = null;
            completion.TrySetResult(parameter);
        }

        /// <summary>
        /// This template is only a grid with a half-transparent overlay and the dialog centred on
        /// it, with no transitions and no close on click-away, unlike the library's styled
        /// template.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            root.AppendChild(content);
            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dialog.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent)) { RelativeSource = RelativeSource.TemplatedParent });
            overlay.AppendChild(dialog);
            root.AppendChild(overlay);
            var template = new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
            template.Seal();
            return template;
        }
    }
}
