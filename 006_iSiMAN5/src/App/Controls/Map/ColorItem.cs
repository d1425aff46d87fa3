/*
 * Bindable legend entry that pairs a display text with an optional colour and an optional key.
 * Missing and Transparent colours are both stored as null, and DisplayColor maps null back to
 * Transparent for drawing.
 */
using System;
using System.Windows.Media;
using iSiMAN5.App.Model.Base;

namespace iSiMAN5.App.Controls.Map
{
    public class ColorItem : NotifyPropertyChangedBase
    {
        private readonly string _keyValue;
        private string _text;
        private Color? _color;

        public ColorItem(string text, string keyValue = null, Color? color = null)
        {
            Text = text;
            _keyValue = keyValue;
            SetColor(color: color);
        }

        /// <summary>
        /// The cast to Color? routes this call to the other constructor instead of back to itself.
        /// </summary>
        public ColorItem(string text, Color color) : this(text: text, color: color as Color?)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(a: _text, b: value, comparisonType: StringComparison.Ordinal))
                {
                    return;
                }

                _text = value;
                // KeyValue falls back to Text when no key was given, so every Text change also
                // notifies KeyValue.
                OnPropertyChanged(propertyName: nameof(KeyValue));
                OnPropertyChanged(propertyName: nameof(Text));
            }
        }

        public string KeyValue => _keyValue ?? Text;

        public Color? Color
        {
            get => _color;
            // Private, so every change passes through SetColor and its Transparent check.
            private set
            {
                if (Equals(objA: Color, objB: value))
                {
                    return;
                }

                _color = value;
                OnPropertyChanged(propertyName: nameof(DisplayColor));
                OnPropertyChanged(propertyName: nameof(Color));
            }
        }

        public Color DisplayColor => Color ?? System.Windows.Media.Colors.Transparent;

        public void SetColor(Color? color)
        {
            // For example, SetColor(Transparent) leaves Color null while DisplayColor still
            // returns Transparent.
            Color = color is null || color == System.Windows.Media.Colors.Transparent ? null : color;
        }
    }
}
