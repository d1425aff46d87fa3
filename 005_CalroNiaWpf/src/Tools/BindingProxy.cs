/*
 * Holds any object in the Data dependency property. Because it is a Freezable, it can sit in
 * resources and still receive bindings, so elements outside the visual tree can reach that value.
 */
using System.Windows;

namespace CalroNia.Wpf.Tools {
    public class BindingProxy : Freezable {
        protected override Freezable CreateInstanceCore() {
            return new BindingProxy();
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data",
            typeof(object),
            typeof(BindingProxy),
            new UIPropertyMetadata(null));

        public object Data {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
