/*
 * One pipe of a DataPipeCollection: whatever value reaches Source is handed on to Target, so a
 * value that can only be read from an element (a read-only dependency property) can be pushed into
 * a binding on Target.
 */
using System.Windows;

namespace CalroNia.Wpf.Controls.DataPipe
{
    public class DataPipe : Freezable
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(object), typeof(DataPipe),
                new FrameworkPropertyMetadata(null, (d, e) => ((DataPipe)d).Target = e.NewValue));

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(object), typeof(DataPipe),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public object Target
        {
            get => GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new DataPipe();
    }
}
