/*
 * Base of designer canvas items: position, size and how the item may be moved, each raising a
 * property change when set to a different value. Bounds is the rectangle the position and size
 * span.
 */
using System.ComponentModel;
using System.Windows;
using CalroNia.Wpf.Designer.Enums;

namespace CalroNia.Wpf.Designer.Items
{
    /// <summary>
    /// Keeps position, size and move mode in plain fields and raises PropertyChanged only when a
    /// setter gets a different value. The four geometry setters share Set, which also announces
    /// Bounds, so a listener that watches Bounds alone still hears of every move and resize.
    /// </summary>
    public abstract class CanvasItem : ICanvasItem, INotifyPropertyChanged
    {
        private double _left;
        private double _top;
        private double _width;
        private double _height;
        private MovableModes _movableMode;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Left
        {
            get => _left;
            set => Set(ref _left, value, nameof(Left));
        }

        public double Top
        {
            get => _top;
            set => Set(ref _top, value, nameof(Top));
        }

        public double Width
        {
            get => _width;
            set => Set(ref _width, value, nameof(Width));
        }

        public double Height
        {
            get => _height;
            set => Set(ref _height, value, nameof(Height));
        }

        public MovableModes MovableMode
        {
            get => _movableMode;
            set
            {
                // MovableMode has no part in Bounds, so unlike Set this raises only its own name.
                if (_movableMode == value) return;
                _movableMode = value;
                OnPropertyChanged(nameof(MovableMode));
            }
        }

        /// <summary>
        /// Built anew on each read; WPF's Rect constructor throws for a negative width or height,
        /// so reading Bounds then throws too.
        /// </summary>
        public Rect Bounds => new Rect(Left, Top, Width, Height);

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set(ref double field, double value, string propertyName)
        {
            // double.Equals counts NaN as equal to NaN, unlike ==, so setting NaN a second time
            // raises nothing.
            if (field.Equals(value)) return;
            field = value;
            OnPropertyChanged(propertyName);
            // Raised after the named property, so a handler that reads Bounds already gets the new
            // value.
            OnPropertyChanged(nameof(Bounds));
        }
    }
}
