// Stand-in for the package MahApps.Metro.IconPacks, which is not served here (a UI suite): the
// icon controls and the markup-extension base the app builds its own icon pack on. The pack's
// own drawings are not part of it: every kind draws the same placeholder ring.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    /// <summary>An icon drawn from path data (SVG path syntax) held in Data.</summary>
    public abstract class PackIconBase : Control
    {
        private static readonly DependencyPropertyKey DataPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Data), typeof(string), typeof(PackIconBase), new PropertyMetadata(null, OnDataChanged));

        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        private readonly Path _path = new Path { Stretch = Stretch.Uniform };

        protected PackIconBase()
        {
            _path.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { Source = this });
            AddVisualChild(_path);
        }

        public string Data
        {
            get => (string)GetValue(DataProperty);
            protected set => SetValue(DataPropertyKey, value);
        }

        protected abstract void UpdateData();

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _path;

        protected override Size MeasureOverride(Size constraint)
        {
            _path.Measure(constraint);
            return _path.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _path.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (PackIconBase)d;
            icon._path.Data = string.IsNullOrEmpty((string)e.NewValue) ? null : Geometry.Parse((string)e.NewValue);
        }
    }

    /// <summary>Base of the icon controls; SetKind lets the markup extension helper set any pack's kind.</summary>
    public abstract class PackIconControlBase : PackIconBase
    {
        protected internal abstract void SetKind<TKind>(TKind iconKind);
    }

    /// <summary>An icon of one pack, chosen by its Kind.</summary>
    public abstract class PackIconKindControl<TKind> : PackIconControlBase where TKind : struct
    {
        /// <summary>The ring every kind draws in this stand-in.</summary>
        internal const string PlaceholderData = "M12,2A10,10 0 1,1 12,22A10,10 0 1,1 12,2ZM12,5A7,7 0 1,0 12,19A7,7 0 1,0 12,5Z";

        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(TKind), typeof(PackIconKindControl<TKind>),
                new PropertyMetadata(default(TKind), (d, e) => ((PackIconKindControl<TKind>)d).UpdateData()));

        protected PackIconKindControl()
        {
            Width = 16;
            Height = 16;
            UpdateData();
        }

        public TKind Kind
        {
            get => (TKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected internal override void SetKind<T>(T iconKind) => SetCurrentValue(KindProperty, iconKind);

        protected override void UpdateData() => Data = PlaceholderData;
    }

    public class PackIconMaterial : PackIconKindControl<PackIconMaterialKind> { }
    public class PackIconFontAwesome : PackIconKindControl<PackIconFontAwesomeKind> { }
    public class PackIconModern : PackIconKindControl<PackIconModernKind> { }
    public class PackIconOcticons : PackIconKindControl<PackIconOcticonsKind> { }
    public class PackIconUnicons : PackIconKindControl<PackIconUniconsKind> { }
    public class PackIconBoxIcons : PackIconKindControl<PackIconBoxIconsKind> { }
    public class PackIconCodicons : PackIconKindControl<PackIconCodiconsKind> { }

    /// <summary>Base of markup extensions that make an icon; the size and brush go onto the icon.</summary>
    public abstract class BasePackIconExtension : MarkupExtension
    {
        public double Width { get; set; } = 16d;
        public double Height { get; set; } = 16d;
        public Brush Brush { get; set; }
    }

    public static class PackIconExtensionHelper
    {
        /// <summary>Creates the icon of the pack with the kind and the extension's size and brush.</summary>
        public static PackIconControlBase GetPackIcon<TPack, TKind>(BasePackIconExtension packIconExtension, TKind kind)
            where TPack : PackIconControlBase, new()
        {
            var packIcon = new TPack();
            packIcon.SetKind(kind);
            packIcon.Width = packIconExtension.Width;
            packIcon.Height = packIconExtension.Height;
            if (packIconExtension.Brush != null)
                packIcon.Foreground = packIconExtension.Brush;
            return packIcon;
        }
    }
}
