// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: binding a view model to its view (data context, x:Name conventions, IViewAware).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        public static readonly DependencyProperty ConventionsAppliedProperty =
            DependencyProperty.RegisterAttached("ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        public static bool ApplyConventionsByDefault = true;

        /// <summary>
        /// Sets the view model as the view's action target and data context, attaches the view to an
        /// IViewAware model and, once per view, binds x:Name'd elements: an element named like a
        /// method gets an action message for it, one named like a property (Foo_Bar for Foo.Bar)
        /// gets its control's conventional binding.
        /// </summary>
        public static Action<object, DependencyObject, object> Bind = (viewModel, view, context) =>
        {
            Action.SetTarget(view, viewModel);

            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);

            if ((bool)view.GetValue(ConventionsAppliedProperty))
                return;
            if (!(View.GetFirstNonGeneratedView(view) is FrameworkElement element))
                return;
            if (!ApplyConventionsByDefault)
                return;

            var viewModelType = viewModel.GetType();
            var namedElements = BindingScope.GetNamedElements(element);
            namedElements = BindActions(namedElements, viewModelType);
            BindProperties(namedElements, viewModelType);
            view.SetValue(ConventionsAppliedProperty, true);
        };

        /// <summary>Attaches an action message to each element named like a public method; returns the elements left.</summary>
        public static Func<IEnumerable<FrameworkElement>, Type, IEnumerable<FrameworkElement>> BindActions = (namedElements, viewModelType) =>
        {
            var unmatched = namedElements.ToList();
            var methods = viewModelType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && m.DeclaringType != typeof(object));
            foreach (var method in methods)
            {
                var found = unmatched.FirstOrDefault(e => e.Name == method.Name);
                if (found == null)
                    continue;
                unmatched.Remove(found);
                if (!string.IsNullOrEmpty(Message.GetAttach(found)))
                    continue;
                var message = method.Name;
                var parameters = method.GetParameters();
                if (parameters.Length > 0)
                {
                    message += "(" + string.Join(",", parameters.Select(p =>
                    {
                        var special = "$" + p.Name.ToLowerInvariant();
                        return MessageBinder.SpecialValues.ContainsKey(special) ? special : p.Name;
                    })) + ")";
                }
                Message.SetAttach(found, message);
            }
            return unmatched;
        };

        /// <summary>Applies each remaining element's convention to the property its name points at.</summary>
        public static Func<IEnumerable<FrameworkElement>, Type, IEnumerable<FrameworkElement>> BindProperties = (namedElements, viewModelType) =>
        {
            var unmatched = new List<FrameworkElement>();
            foreach (var element in namedElements)
            {
                var cleanName = element.Name.Trim('_');
                var parts = cleanName.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                var property = viewModelType.GetPropertyCaseInsensitive(parts[0]);
                var interpretedType = viewModelType;
                var path = property?.Name;
                for (var i = 1; i < parts.Length && property != null; i++)
                {
                    interpretedType = property.PropertyType;
                    property = interpretedType.GetPropertyCaseInsensitive(parts[i]);
                    path += "." + property?.Name;
                }
                if (property == null)
                {
                    unmatched.Add(element);
                    continue;
                }
                var convention = ConventionManager.GetElementConvention(element.GetType());
                if (convention == null || !convention.ApplyBinding(interpretedType, path, property, element, convention))
                    unmatched.Add(element);
            }
            return unmatched;
        };
    }

    /// <summary>Finds the named elements of a view, not looking into nested views.</summary>
    public static class BindingScope
    {
        public static Func<DependencyObject, IEnumerable<FrameworkElement>> GetNamedElements = root =>
        {
            var result = new List<FrameworkElement>();
            var seen = new HashSet<DependencyObject>();
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (!seen.Add(current))
                    continue;
                if (current is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name) && current != root)
                    result.Add(fe);
                // A nested user control or window is a view of its own.
                if (current != root && (current is UserControl || current is Window))
                    continue;
                foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                    queue.Enqueue(child);
                if (current is ContentControl cc && cc.Content is DependencyObject content)
                    queue.Enqueue(content);
            }
            return result;
        };
    }
}
