// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: the action message that calls a view model method, with its CanX guard.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Xaml.Behaviors;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;
using TriggerAction = Microsoft.Xaml.Behaviors.TriggerAction;

namespace Caliburn.Micro
{
    /// <summary>A parameter of an action message; its Value may be bound.</summary>
    public class Parameter : Freezable
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(Parameter), new PropertyMetadata(null, OnValueChanged));

        internal ActionMessage Owner;

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new Parameter();

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Parameter)d).Owner?.UpdateAvailability();
    }

    /// <summary>What an action call works on.</summary>
    public class ActionExecutionContext
    {
        public ActionMessage Message { get; set; }
        public FrameworkElement Source { get; set; }
        public object EventArgs { get; set; }
        public object Target { get; set; }
        public DependencyObject View { get; set; }
        public MethodInfo Method { get; set; }
        public Func<bool> CanExecute { get; set; }
    }

    /// <summary>Calls the method named MethodName on the nearest target that has it.</summary>
    [ContentProperty("Parameters")]
    public class ActionMessage : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty MethodNameProperty =
            DependencyProperty.Register("MethodName", typeof(string), typeof(ActionMessage), new PropertyMetadata(null));

        public static bool EnforceGuardsByDefault = true;

        private readonly ParameterCollection _parameters;

        private INotifyPropertyChanged _guardSource;
        private string _guardName;

        public string MethodName
        {
            get => (string)GetValue(MethodNameProperty);
            set => SetValue(MethodNameProperty, value);
        }

        public ActionMessage()
        {
            _parameters = new ParameterCollection(this);
        }

        public ParameterCollection Parameters => _parameters;

        /// <summary>The message's parameters; each one knows its message, so a change of value updates the guard.</summary>
        public sealed class ParameterCollection : FreezableCollection<Parameter>
        {
            private readonly ActionMessage _owner;

            internal ParameterCollection(ActionMessage owner)
            {
                _owner = owner;
                ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
                {
                    foreach (var parameter in this)
                        parameter.Owner = _owner;
                };
            }

            protected override Freezable CreateInstanceCore() => new ParameterCollection(null);
        }

        protected override void OnAttached()
        {
            if (View.InDesignMode)
                return;
            AssociatedObject.Loaded += OnElementChanged;
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            if (AssociatedObject.IsLoaded)
                UpdateAvailability();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnElementChanged;
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            UnhookGuard();
        }

        private void OnElementChanged(object sender, EventArgs e) => UpdateAvailability();

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => UpdateAvailability();

        protected override void Invoke(object eventArgs)
        {
            var context = CreateContext(eventArgs);
            if (context.Method == null)
                throw new Exception(string.Format("No target found for method {0}.", MethodName));
            if (EnforceGuardsByDefault && context.CanExecute != null && !context.CanExecute())
                return;
            InvokeAction(context);
        }

        /// <summary>Calls the method with the coerced parameters; a Task or IResult it returns is run on.</summary>
        public static Action<ActionExecutionContext> InvokeAction = context =>
        {
            var values = MessageBinder.DetermineParameters(context, context.Method.GetParameters());
            var returnValue = context.Method.Invoke(context.Target, values);
            if (returnValue is Task task)
                returnValue = task.AsResult();
            if (returnValue is IResult result)
                returnValue = new[] { result };
            // A method that returns an IEnumerator<IResult> is not run as a coroutine in this
            // stub, because only a Task, a single IResult or an IEnumerable<IResult> gets that
            // far; Caliburn.Micro also takes a returned enumerator and runs it as a coroutine.
            if (returnValue is IEnumerable<IResult> results)
                Coroutine.BeginExecute(results.GetEnumerator(), new CoroutineExecutionContext { Source = context.Source, View = context.View, Target = context.Target }, null);
        };

        /// <summary>Enables or disables the element from the CanX guard, when there is one.</summary>
        public void UpdateAvailability()
        {
            if (AssociatedObject == null)
                return;
            var context = CreateContext(null);
            HookGuard(context);
            // This stub sets IsEnabled from the guard even when IsEnabled carries a binding;
            // Caliburn.Micro leaves an element whose IsEnabled is bound as it is.
            if (context.CanExecute != null && EnforceGuardsByDefault)
                AssociatedObject.IsEnabled = context.CanExecute();
        }

        private ActionExecutionContext CreateContext(object eventArgs)
        {
            var context = new ActionExecutionContext { Message = this, Source = AssociatedObject, EventArgs = eventArgs };
            SetMethodBinding(context);
            PrepareContext(context);
            return context;
        }

        /// <summary>Walks up from the element to the first Action.Target or data context that has the method.</summary>
        private void SetMethodBinding(ActionExecutionContext context)
        {
            DependencyObject current = AssociatedObject;
            while (current != null)
            {
                var target = current.ReadLocalValue(Action.TargetProperty) != DependencyProperty.UnsetValue
                    ? Action.GetTarget(current)
                    : (current as FrameworkElement)?.DataContext;
                if (target != null)
                {
                    var method = FindMethod(target.GetType());
                    if (method != null)
                    {
                        context.Target = target;
                        context.Method = method;
                        context.View = current;
                        return;
                    }
                }
                current = GetParent(current);
            }
        }

        private MethodInfo FindMethod(Type targetType)
        {
            var count = _parameters.Count;
            return targetType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == MethodName)
                .FirstOrDefault(m => m.GetParameters().Length == count
                    || (m.GetParameters().Length > count && m.GetParameters().Skip(count).All(p => p.IsOptional)));
        }

        private static DependencyObject GetParent(DependencyObject current)
        {
            if (current is FrameworkElement fe && fe.Parent != null)
                return fe.Parent;
            var visual = current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(current)
                : null;
            return visual ?? LogicalTreeHelper.GetParent(current) ?? (current as FrameworkElement)?.TemplatedParent;
        }

        /// <summary>Finds the guard: a CanX property, or a CanX method taking the same parameters.</summary>
        private void PrepareContext(ActionExecutionContext context)
        {
            if (context.Target == null || context.Method == null)
                return;
            var guardName = "Can" + context.Method.Name;
            var targetType = context.Target.GetType();
            var guardProperty = targetType.GetProperties().FirstOrDefault(p => p.Name == guardName && p.PropertyType == typeof(bool));
            if (guardProperty != null)
            {
                context.CanExecute = () => (bool)guardProperty.GetValue(context.Target, null);
                return;
            }
            var guardMethod = targetType.GetMethods().FirstOrDefault(m => m.Name == guardName && m.ReturnType == typeof(bool)
                && m.GetParameters().Length == context.Method.GetParameters().Length);
            if (guardMethod != null)
                context.CanExecute = () => (bool)guardMethod.Invoke(context.Target, MessageBinder.DetermineParameters(context, guardMethod.GetParameters()));
        }

        private void HookGuard(ActionExecutionContext context)
        {
            var source = context.CanExecute == null ? null : context.Target as INotifyPropertyChanged;
            if (ReferenceEquals(source, _guardSource))
                return;
            UnhookGuard();
            if (source == null)
                return;
            _guardSource = source;
            _guardName = "Can" + context.Method.Name;
            _guardSource.PropertyChanged += OnGuardChanged;
        }

        private void UnhookGuard()
        {
            if (_guardSource != null)
                _guardSource.PropertyChanged -= OnGuardChanged;
            _guardSource = null;
        }

        private void OnGuardChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _guardName)
                Execute.OnUIThread(UpdateAvailability);
        }

        protected override Freezable CreateInstanceCore() => new ActionMessage();

        public override string ToString()
            => "Action: " + MethodName + "(" + string.Join(", ", _parameters.Select(p => Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + ")";
    }

    /// <summary>Fills in action parameters: special $ values and conversion to the parameter types.</summary>
    public static class MessageBinder
    {
        public static readonly Dictionary<string, Func<ActionExecutionContext, object>> SpecialValues =
            new Dictionary<string, Func<ActionExecutionContext, object>>
            {
                { "$eventargs", c => c.EventArgs },
                { "$datacontext", c => c.Source?.DataContext },
                { "$source", c => c.Source },
                { "$executioncontext", c => c },
                { "$view", c => c.View },
                { "$this", c => c.Source }
            };

        public static object[] DetermineParameters(ActionExecutionContext context, ParameterInfo[] requiredParameters)
        {
            var providedValues = context.Message.Parameters.Select(p => p.Value).ToArray();
            var finalValues = new object[requiredParameters.Length];
            for (var i = 0; i < requiredParameters.Length; i++)
            {
                if (i >= providedValues.Length)
                {
                    finalValues[i] = requiredParameters[i].DefaultValue;
                    continue;
                }
                var parameterValue = providedValues[i];
                if (parameterValue is string text && text.StartsWith("$", StringComparison.Ordinal))
                {
                    var key = text.ToLowerInvariant();
                    if (SpecialValues.TryGetValue(key, out var special))
                        parameterValue = special(context);
                }
                finalValues[i] = CoerceValue(requiredParameters[i].ParameterType, parameterValue);
            }
            return finalValues;
        }

        /// <summary>Converts a value to the destination type (enum names, strings through type converters, IConvertible).</summary>
        public static object CoerceValue(Type destinationType, object providedValue)
        {
            if (providedValue == null)
                return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
            var providedType = providedValue.GetType();
            if (destinationType.IsAssignableFrom(providedType))
                return providedValue;
            // This stub has no table of custom converters consulted ahead of these steps, unlike
            // Caliburn.Micro's MessageBinder, which checks its CustomConverters for the
            // destination type first.
            var underlying = Nullable.GetUnderlyingType(destinationType) ?? destinationType;
            try
            {
                if (underlying.IsEnum)
                    return providedValue is string s ? Enum.Parse(underlying, s, true) : Enum.ToObject(underlying, providedValue);
                var converter = TypeDescriptor.GetConverter(underlying);
                if (converter.CanConvertFrom(providedType))
                    return converter.ConvertFrom(null, CultureInfo.InvariantCulture, providedValue);
                if (typeof(IConvertible).IsAssignableFrom(underlying) && providedValue is IConvertible)
                    return Convert.ChangeType(providedValue, underlying, CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
        }
    }
}
