// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: the per-control conventions that bind x:Name'd elements to view model members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;
using TriggerAction = Microsoft.Xaml.Behaviors.TriggerAction;
using EventTrigger = Microsoft.Xaml.Behaviors.EventTrigger;

namespace Caliburn.Micro
{
    /// <summary>How an element type binds by name: its bound property, action parameter property and default event.</summary>
    public class ElementConvention
    {
        public Type ElementType;
        public Func<DependencyObject, DependencyProperty> GetBindableProperty;
        public string ParameterProperty;
        public Func<TriggerBase> CreateTrigger;
        public Func<Type, string, PropertyInfo, FrameworkElement, ElementConvention, bool> ApplyBinding = ConventionManager.SetBinding;
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new Dictionary<Type, ElementConvention>();

        public static IValueConverter BooleanToVisibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>Template of items without a template of their own: a host that shows each item's view.</summary>
        public static DataTemplate DefaultItemTemplate = CreateDefaultItemTemplate();

        public static bool OverwriteContent = false;

        static ConventionManager()
        {
            AddElementConvention<FrameworkElement>(UIElement.VisibilityProperty, "DataContext", "Loaded");
            AddElementConvention<UIElement>(UIElement.VisibilityProperty, "DataContext", "MouseLeftButtonUp");
            AddElementConvention<Shape>(UIElement.VisibilityProperty, "DataContext", "MouseLeftButtonUp");
            AddElementConvention<UserControl>(UIElement.VisibilityProperty, "DataContext", "Loaded");
            AddElementConvention<Window>(FrameworkElement.DataContextProperty, "DataContext", "Loaded");
            AddElementConvention<Image>(Image.SourceProperty, "Source", "Loaded");
            AddElementConvention<ToggleButton>(ToggleButton.IsCheckedProperty, "IsChecked", "Click");
            AddElementConvention<ButtonBase>(ContentControl.ContentProperty, "DataContext", "Click");
            AddElementConvention<TextBox>(TextBox.TextProperty, "Text", "TextChanged");
            AddElementConvention<TextBlock>(TextBlock.TextProperty, "Text", "DataContextChanged");
            AddElementConvention<PasswordBox>(null, "Password", "PasswordChanged");
            AddElementConvention<RichTextBox>(FrameworkElement.DataContextProperty, "DataContext", "TextChanged");
            AddElementConvention<Label>(ContentControl.ContentProperty, "Content", "DataContextChanged");
            AddElementConvention<Slider>(RangeBase.ValueProperty, "Value", "ValueChanged");
            AddElementConvention<ProgressBar>(RangeBase.ValueProperty, "Value", "ValueChanged");
            AddElementConvention<Expander>(Expander.IsExpandedProperty, "IsExpanded", "Expanded");
            AddElementConvention<DatePicker>(DatePicker.SelectedDateProperty, "SelectedDate", "SelectedDateChanged");
            AddElementConvention<StatusBar>(ItemsControl.ItemsSourceProperty, "DataContext", "Loaded");
            AddElementConvention<ToolBar>(ItemsControl.ItemsSourceProperty, "DataContext", "Loaded");
            AddElementConvention<Menu>(ItemsControl.ItemsSourceProperty, "DataContext", "Click");
            AddElementConvention<MenuItem>(ItemsControl.ItemsSourceProperty, "DataContext", "Click");
            AddElementConvention<TabItem>(ContentControl.ContentProperty, "DataContext", "DataContextChanged");
            AddElementConvention<TreeView>(ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectedItemChanged");
            AddElementConvention<ItemsControl>(ItemsControl.ItemsSourceProperty, "DataContext", "Loaded")
                .ApplyBinding = (vmType, path, property, element, convention) =>
                {
                    if (!SetBinding(vmType, path, property, element, convention))
                        return false;
                    ApplyItemTemplate((ItemsControl)element, property);
                    return true;
                };
            AddElementConvention<Selector>(ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged")
                .ApplyBinding = (vmType, path, property, element, convention) =>
                {
                    if (!SetBinding(vmType, path, property, element, convention))
                        return false;
                    ConfigureSelectedItem((Selector)element, Selector.SelectedItemProperty, vmType, path);
                    ApplyItemTemplate((ItemsControl)element, property);
                    return true;
                };
            AddElementConvention<ContentControl>(ContentControl.ContentProperty, "DataContext", "Loaded").GetBindableProperty =
                foundControl =>
                {
                    var element = (ContentControl)foundControl;
                    if (element.Content is DependencyObject && !OverwriteContent)
                        return null;
                    var useViewModel = element.ContentTemplate == null && element.ContentTemplateSelector == null;
                    return useViewModel ? View.ModelProperty : ContentControl.ContentProperty;
                };
        }

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            return AddElementConvention(new ElementConvention
            {
                ElementType = typeof(T),
                GetBindableProperty = element => bindableProperty,
                ParameterProperty = parameterProperty,
                CreateTrigger = () => new EventTrigger { EventName = eventName }
            });
        }

        public static ElementConvention AddElementConvention(ElementConvention convention)
        {
            return ElementConventions[convention.ElementType] = convention;
        }

        /// <summary>The convention of the element type or of its nearest base type that has one.</summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
                if (ElementConventions.TryGetValue(type, out var convention))
                    return convention;
            return null;
        }

        public static bool HasBinding(FrameworkElement element, DependencyProperty property)
            => BindingOperations.GetBindingBase(element, property) != null;

        /// <summary>Binds the convention's property to the path unless it is bound already.</summary>
        public static bool SetBinding(Type viewModelType, string path, PropertyInfo property, FrameworkElement element, ElementConvention convention)
        {
            var bindableProperty = convention.GetBindableProperty(element);
            if (bindableProperty == null || HasBinding(element, bindableProperty))
                return false;
            var binding = new Binding(path);
            ApplyBindingMode(binding, property);
            ApplyValueConverter(binding, bindableProperty, property);
            ApplyValidation(binding, viewModelType, property);
            ApplyUpdateSourceTrigger(bindableProperty, element, binding);
            BindingOperations.SetBinding(element, bindableProperty, binding);
            return true;
        }

        public static void ApplyBindingMode(Binding binding, PropertyInfo property)
        {
            var setMethod = property.GetSetMethod();
            binding.Mode = property.CanWrite && setMethod != null && setMethod.IsPublic ? BindingMode.TwoWay : BindingMode.OneWay;
        }

        public static void ApplyValueConverter(Binding binding, DependencyProperty bindableProperty, PropertyInfo property)
        {
            if (bindableProperty == UIElement.VisibilityProperty && typeof(bool).IsAssignableFrom(property.PropertyType))
                binding.Converter = BooleanToVisibilityConverter;
        }

        public static void ApplyValidation(Binding binding, Type viewModelType, PropertyInfo property)
        {
            if (typeof(IDataErrorInfo).IsAssignableFrom(viewModelType))
                binding.ValidatesOnDataErrors = true;
            if (typeof(INotifyDataErrorInfo).IsAssignableFrom(viewModelType))
                binding.ValidatesOnNotifyDataErrors = true;
            binding.ValidatesOnExceptions = true;
        }

        public static void ApplyUpdateSourceTrigger(DependencyProperty bindableProperty, DependencyObject element, Binding binding)
        {
            if (element is TextBox)
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        }

        /// <summary>Gives an items control the default item template when it has no way of showing items of its own.</summary>
        public static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
        {
            if (!string.IsNullOrEmpty(itemsControl.DisplayMemberPath)
                || HasBinding(itemsControl, ItemsControl.DisplayMemberPathProperty)
                || itemsControl.ItemTemplate != null
                || itemsControl.ItemTemplateSelector != null
                || HasBinding(itemsControl, ItemsControl.ItemTemplateProperty))
                return;
            var itemType = GetItemType(property.PropertyType);
            if (itemType == null || itemType.IsValueType || typeof(string).IsAssignableFrom(itemType))
                return;
            itemsControl.ItemTemplate = DefaultItemTemplate;
        }

        /// <summary>Binds SelectedItem to ActiveX, SelectedX or CurrentX for a collection property named Xs.</summary>
        public static void ConfigureSelectedItem(Selector selector, DependencyProperty selectedItemProperty, Type viewModelType, string path)
        {
            if (HasBinding(selector, selectedItemProperty))
                return;
            var index = path.LastIndexOf('.');
            index = index == -1 ? 0 : index + 1;
            var baseName = path.Substring(index);
            foreach (var potentialName in DerivePotentialSelectionNames(baseName))
            {
                if (viewModelType.GetPropertyCaseInsensitive(potentialName) != null)
                {
                    var selectionPath = path.Replace(baseName, potentialName);
                    var binding = new Binding(selectionPath) { Mode = BindingMode.TwoWay };
                    BindingOperations.SetBinding(selector, selectedItemProperty, binding);
                    return;
                }
            }
        }

        public static IEnumerable<string> DerivePotentialSelectionNames(string name)
        {
            var singular = Singularize(name);
            return new[] { "Active" + singular, "Selected" + singular, "Current" + singular };
        }

        public static string Singularize(string word)
        {
            // Unlike Caliburn.Micro, which trims every trailing s after the ies case, this stub
            // keeps a word ending in ss whole, so Class stays Class here but gives Cla there;
            // Bosses gives Bosse in both.
            if (word.EndsWith("ies", StringComparison.Ordinal))
                return word.Substring(0, word.Length - 3) + "y";
            if (word.EndsWith("s", StringComparison.Ordinal) && !word.EndsWith("ss", StringComparison.Ordinal))
                return word.Substring(0, word.Length - 1);
            return word;
        }

        private static Type GetItemType(Type collectionType)
        {
            if (collectionType.IsArray)
                return collectionType.GetElementType();
            var enumerable = collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? collectionType
                : collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }

        private static DataTemplate CreateDefaultItemTemplate()
        {
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.SetBinding(View.ModelProperty, new Binding());
            host.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
            host.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            host.SetValue(Control.IsTabStopProperty, false);
            var template = new DataTemplate { VisualTree = host };
            template.Seal();
            return template;
        }

        /// <summary>
        /// For an interface type this stub searches only that interface's own properties;
        /// Caliburn.Micro also looks through the interfaces it extends, so a property declared on a
        /// base interface is found there but not here.
        /// </summary>
        internal static PropertyInfo GetPropertyCaseInsensitive(this Type type, string propertyName)
        {
            var properties = type.GetProperties();
            return properties.FirstOrDefault(p => p.Name == propertyName)
                ?? properties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
