// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: the View attached properties (Model, Context) that host a view model's view.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Caliburn.Micro
{
    public static class View
    {
        private static bool? _inDesignMode;

        public static readonly object DefaultContext = new object();

        public static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static bool InDesignMode
        {
            get
            {
                if (_inDesignMode == null)
                {
                    var descriptor = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));
                    _inDesignMode = (bool)descriptor.Metadata.DefaultValue;
                }
                return _inDesignMode.Value;
            }
        }

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);
        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        /// <summary>Runs the handler once the element is loaded (at once when it already is).</summary>
        public static bool ExecuteOnLoad(FrameworkElement element, RoutedEventHandler handler)
        {
            if (element.IsLoaded)
            {
                handler(element, new RoutedEventArgs());
                return true;
            }
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(s, e);
            };
            element.Loaded += loaded;
            return false;
        }

        /// <summary>For a window the framework made around a view, the view itself.</summary>
        public static object GetFirstNonGeneratedView(object view)
        {
            if (view is DependencyObject d && (bool)d.GetValue(IsGeneratedProperty))
            {
                if (d is ContentControl cc)
                    return cc.Content;
                var contentProperty = d.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true)
                    .OfType<ContentPropertyAttribute>().FirstOrDefault();
                if (contentProperty != null)
                    return d.GetType().GetProperty(contentProperty.Name)?.GetValue(d, null);
            }
            return view;
        }

        private static void OnModelChanged(DependencyObject targetLocation, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue)
                return;
            if (args.NewValue != null)
            {
                // The view is always located and bound with a null context in this stub, while
                // Caliburn.Micro passes the host's View.Context value to both calls.
                var view = ViewLocator.LocateForModel(args.NewValue, targetLocation, null);
                SetContentProperty(targetLocation, view);
                ViewModelBinder.Bind(args.NewValue, view, null);
            }
            else
            {
                SetContentProperty(targetLocation, args.NewValue);
            }
        }

        /// <summary>Puts the view into the host's content, taking it from a former host first.</summary>
        private static void SetContentProperty(object targetLocation, object view)
        {
            if (view is FrameworkElement fe && fe.Parent != null && fe.Parent != targetLocation)
                SetContentPropertyCore(fe.Parent, null);
            SetContentPropertyCore(targetLocation, view);
        }

        private static void SetContentPropertyCore(object targetLocation, object view)
        {
            if (targetLocation is ContentControl cc)
            {
                cc.Content = view;
                return;
            }
            if (targetLocation is Decorator decorator)
            {
                decorator.Child = view as UIElement;
                return;
            }
            var type = targetLocation.GetType();
            var contentProperty = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true)
                .OfType<ContentPropertyAttribute>().FirstOrDefault();
            var property = contentProperty == null ? null : type.GetProperty(contentProperty.Name);
            // A host without a writable content property throws here, while Caliburn.Micro falls
            // back to a property named Content and logs a failure instead of throwing.
            if (property == null || !property.CanWrite)
                throw new InvalidOperationException(type.Name + " has no content property the view can be set to.");
            property.SetValue(targetLocation, view, null);
        }
    }
}
