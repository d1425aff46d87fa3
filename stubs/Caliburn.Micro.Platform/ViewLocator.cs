// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: finding and creating the view for a view model by naming convention.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>
        /// Candidate view type names for a view model type: "N.ViewModels.X.YViewModel" gives
        /// "N.Views.X.YView" first and then "N.ViewModels.X.YView"; with a context the view is
        /// "N.Views.X.Y.Context" (then in the view model's namespace).
        /// </summary>
        public static Func<Type, object, IEnumerable<string>> TransformName = (modelType, context) =>
        {
            var fullName = modelType.FullName;
            var genericMark = fullName.IndexOf('`');
            if (genericMark >= 0)
                fullName = fullName.Substring(0, genericMark);
            var dot = fullName.LastIndexOf('.');
            var ns = dot < 0 ? string.Empty : fullName.Substring(0, dot);
            var name = fullName.Substring(dot + 1);

            string viewName;
            if (context == null)
                viewName = name.EndsWith("Model", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Model".Length) : name;
            else
            {
                var baseName = name.EndsWith("ViewModel", StringComparison.Ordinal) ? name.Substring(0, name.Length - "ViewModel".Length) : name;
                viewName = baseName + "." + context;
            }
            if (viewName == name)
                return Enumerable.Empty<string>();

            var candidates = new List<string>();
            var viewNs = ReplaceSegment(ns, "ViewModels", "Views");
            if (viewNs != ns)
                candidates.Add(Join(viewNs, viewName));
            candidates.Add(Join(ns, viewName));
            return candidates;
        };

        /// <summary>Finds the view type for the model type; null when none exists.</summary>
        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var extra = new[] { modelType.Assembly };
            foreach (var candidate in TransformName(modelType, context))
            {
                var viewType = AssemblySource.FindTypeByName(candidate, extra);
                if (viewType != null && typeof(UIElement).IsAssignableFrom(viewType) && !viewType.IsAbstract)
                    return viewType;
            }
            return null;
        };

        /// <summary>Creates the view for the model type, or a text telling that none was found.</summary>
        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            if (viewType == null)
                return new TextBlock { Text = string.Format("Cannot find view for {0}.", modelType) };
            var view = (UIElement)Activator.CreateInstance(viewType);
            InitializeComponent(view);
            return view;
        };

        /// <summary>Returns the view the model already holds (not a window, which can't be shown twice), else a new one.</summary>
        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
        {
            if (model is IViewAware viewAware)
            {
                if (viewAware.GetView(context) is UIElement view && !(view is Window))
                    return view;
            }
            return LocateForModelType(model.GetType(), displayLocation, context);
        };

        /// <summary>Runs the generated InitializeComponent (it does nothing when the constructor already ran it).</summary>
        public static void InitializeComponent(object element)
        {
            var method = element.GetType().GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            method?.Invoke(element, null);
        }

        private static string ReplaceSegment(string ns, string from, string to)
        {
            var parts = ns.Split('.');
            for (var i = 0; i < parts.Length; i++)
                if (parts[i] == from)
                    parts[i] = to;
            return string.Join(".", parts);
        }

        private static string Join(string ns, string name) => string.IsNullOrEmpty(ns) ? name : ns + "." + name;
    }
}
