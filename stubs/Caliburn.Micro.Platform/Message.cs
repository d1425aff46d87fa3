// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: Message.Attach, the parser of its text, and the Action target properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;
using TriggerAction = Microsoft.Xaml.Behaviors.TriggerAction;
using EventTrigger = Microsoft.Xaml.Behaviors.EventTrigger;

namespace Caliburn.Micro
{
    /// <summary>Attached property taking "[Event X] = [Action M(a, b)]; ..." or the short "M(a, b)".</summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly DependencyProperty MessageTriggersProperty =
            DependencyProperty.RegisterAttached("MessageTriggers", typeof(TriggerBase[]), typeof(Message), new PropertyMetadata(null));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string attachText) => d.SetValue(AttachProperty, attachText);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;
            var triggers = Interaction.GetTriggers(d);
            if (d.GetValue(MessageTriggersProperty) is TriggerBase[] old)
                foreach (var trigger in old)
                    triggers.Remove(trigger);
            var created = Parser.Parse(d, e.NewValue as string).ToArray();
            foreach (var trigger in created)
                triggers.Add(trigger);
            d.SetValue(MessageTriggersProperty, created);
        }
    }

    /// <summary>Turns Message.Attach text into triggers carrying action messages.</summary>
    public static class Parser
    {
        private static readonly Regex LongFormatRegex = new Regex(@"^[\s]*\[[^\]]*\][\s]*=[\s]*\[[^\]]*\][\s]*$");

        /// <summary>
        /// Makes the trigger for the text before '=' ("[Event Click]"), or for null (the short
        /// form) the default trigger of the element's convention.
        /// </summary>
        public static Func<DependencyObject, string, TriggerBase> CreateTrigger = (target, triggerText) =>
        {
            if (triggerText == null)
            {
                var convention = ConventionManager.GetElementConvention(target.GetType());
                return convention.CreateTrigger();
            }
            var triggerDetail = triggerText.Replace("[", string.Empty).Replace("]", string.Empty).Replace("Event", string.Empty).Trim();
            return new EventTrigger { EventName = triggerDetail };
        };

        /// <summary>Makes the action for "[Action M(a, b)]" or "M(a, b)".</summary>
        public static Func<DependencyObject, string, TriggerAction> InterpretMessageText = (target, text) =>
            new ActionMessage { MethodName = Regex.Replace(text, @"^Action\s+", string.Empty).Trim() };

        /// <summary>Makes a parameter: a literal, a $special value, an element's property or a data context path.</summary>
        public static Func<DependencyObject, string, Parameter> CreateParameter = (target, parameterText) =>
        {
            var actualParameter = new Parameter();
            if (parameterText.StartsWith("'", StringComparison.Ordinal) && parameterText.EndsWith("'", StringComparison.Ordinal) && parameterText.Length >= 2)
            {
                actualParameter.Value = parameterText.Substring(1, parameterText.Length - 2);
            }
            else if (MessageBinder.SpecialValues.ContainsKey(parameterText.ToLowerInvariant().Split('.')[0]) || decimal.TryParse(parameterText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _))
            {
                actualParameter.Value = parameterText;
            }
            else if (target is FrameworkElement fe)
            {
                var nameAndBindingMode = parameterText.Split(':').Select(x => x.Trim()).ToArray();
                var index = nameAndBindingMode[0].IndexOf('.');
                View.ExecuteOnLoad(fe, (s, e) => BindParameter(fe, actualParameter,
                    index == -1 ? nameAndBindingMode[0] : nameAndBindingMode[0].Substring(0, index),
                    index == -1 ? null : nameAndBindingMode[0].Substring(index + 1),
                    nameAndBindingMode.Length == 2 ? (BindingMode)Enum.Parse(typeof(BindingMode), nameAndBindingMode[1], true) : BindingMode.OneWay));
            }
            return actualParameter;
        };

        /// <summary>Parses the whole text into triggers, one per ';'-separated message.</summary>
        public static IEnumerable<TriggerBase> Parse(DependencyObject target, string text)
        {
            if (string.IsNullOrEmpty(text))
                return new TriggerBase[0];
            var triggers = new List<TriggerBase>();
            foreach (var messageText in Split(text, ';'))
            {
                if (string.IsNullOrWhiteSpace(messageText))
                    continue;
                var isLong = LongFormatRegex.IsMatch(messageText);
                var parts = isLong ? Split(messageText, '=').ToArray() : new[] { null, messageText };
                var trigger = CreateTrigger(target, isLong ? parts[0].Trim() : null);
                var messageDetail = parts[1].Replace("[", string.Empty).Replace("]", string.Empty).Trim();
                var message = CreateMessage(target, messageDetail);
                trigger.Actions.Add(message);
                triggers.Add(trigger);
            }
            return triggers;
        }

        private static TriggerAction CreateMessage(DependencyObject target, string messageText)
        {
            var openingParenthesisIndex = messageText.IndexOf('(');
            if (openingParenthesisIndex < 0)
                openingParenthesisIndex = messageText.Length;
            var closingParenthesisIndex = messageText.LastIndexOf(')');
            if (closingParenthesisIndex < 0)
                closingParenthesisIndex = messageText.Length;
            var core = messageText.Substring(0, openingParenthesisIndex).Trim();
            var message = InterpretMessageText(target, core);
            if (message is ActionMessage actionMessage && closingParenthesisIndex - openingParenthesisIndex > 1)
            {
                var paramString = messageText.Substring(openingParenthesisIndex + 1, closingParenthesisIndex - openingParenthesisIndex - 1);
                foreach (var parameter in Split(paramString, ','))
                    actionMessage.Parameters.Add(CreateParameter(target, parameter.Trim()));
            }
            return message;
        }

        /// <summary>Binds a parameter to a named element's property (or its convention's parameter property), else to a data context path.</summary>
        public static void BindParameter(FrameworkElement target, Parameter parameter, string elementName, string path, BindingMode bindingMode)
        {
            // Names are found here through FindName on the target and then its logical or
            // templated parents, while Caliburn.Micro searches the named elements of the target's
            // binding scope.
            var element = elementName == "$this" ? target : FindByName(target, elementName);
            if (element == null)
            {
                // When no element has the name, this stub binds the parameter to the name (plus
                // any path) on the target's data context as it is at load time, while
                // Caliburn.Micro returns without binding the parameter.
                BindingOperations.SetBinding(parameter, Parameter.ValueProperty,
                    new Binding(path == null ? elementName : elementName + "." + path) { Source = target.DataContext, Mode = bindingMode });
                return;
            }
            if (string.IsNullOrEmpty(path))
                path = ConventionManager.GetElementConvention(element.GetType())?.ParameterProperty;
            var binding = new Binding(path) { Source = element, Mode = bindingMode };
            BindingOperations.SetBinding(parameter, Parameter.ValueProperty, binding);
        }

        private static FrameworkElement FindByName(FrameworkElement start, string name)
        {
            for (DependencyObject current = start; current != null; current = LogicalTreeHelper.GetParent(current) ?? (current is FrameworkElement fe ? fe.TemplatedParent : null))
            {
                if (current is FrameworkElement element && element.FindName(name) is FrameworkElement found)
                    return found;
            }
            return null;
        }

        /// <summary>Splits on the separator outside brackets, parentheses and quotes.</summary>
        private static IEnumerable<string> Split(string message, char separator)
        {
            var parts = new List<string>();
            var depth = 0;
            var inQuotes = false;
            var start = 0;
            for (var i = 0; i < message.Length; i++)
            {
                var c = message[i];
                if (c == '\'')
                    inQuotes = !inQuotes;
                else if (!inQuotes && (c == '[' || c == '('))
                    depth++;
                else if (!inQuotes && (c == ']' || c == ')'))
                    depth--;
                else if (!inQuotes && depth == 0 && c == separator)
                {
                    parts.Add(message.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(message.Substring(start));
            return parts;
        }
    }

    /// <summary>The object whose methods an element's actions call (inherited down the tree).</summary>
    public static class Action
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(object), typeof(Action),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnTargetChanged));

        public static object GetTarget(DependencyObject d) => d.GetValue(TargetProperty);

        /// <summary>Sets the action target and the data context.</summary>
        public static void SetTarget(DependencyObject d, object target) => d.SetValue(TargetProperty, target);

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A string target is used as it stands here, as action target and data context, while
            // Caliburn.Micro resolves a string through IoC as a container key and in design mode
            // skips only string targets.
            if (e.OldValue == e.NewValue || View.InDesignMode)
                return;
            // Only where it is set, not where it is inherited.
            if (d is FrameworkElement fe && d.ReadLocalValue(TargetProperty) != DependencyProperty.UnsetValue)
                fe.DataContext = e.NewValue;
        }
    }
}
