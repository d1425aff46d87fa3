/*
 * Base for printable items placed on a designer canvas: it holds a name, description, removable
 * flag, background and border colors, border size and padding, and raises a property change only
 * when a setter receives a different value. Subclasses supply the editors and the drawing; Draw
 * holds a lock on the item around DrawImpl, so two draws of the same instance never overlap. Clone
 * builds a fresh instance of the runtime type and copies this item's state into it with MapTo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
using iSiMAN5.ViewModels.Base;
using Mapsui.Rendering.Skia;
using SkiaSharp;
using CalroNia.Wpf.Designer.Items;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Controls.Map.PrintItems
{
    internal abstract class PrintItemBase : CanvasItem
    {
        #region Attributs

        private string _name;
        private string _description;
        private bool _removable = true;
        /// <summary>
        /// Both colors default to transparent and the border size to zero, so a new MapItem draws
        /// neither border nor background.
        /// </summary>
        private Color _backgroundColor = Colors.Transparent;
        private int _borderSize;
        private Color _borderColor = Colors.Transparent;
        private int _padding;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur.
        /// </summary>
        protected PrintItemBase()
        { }

        #endregion

        #region Proprietes

        /// <summary>
        /// Name, Description and Removable are left out of XML serialization; the colors, border
        /// size and padding are not.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get => _name;
            protected set
            {
                // Ordinal comparison; assigning the same text, or null over null, raises nothing.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [XmlIgnore]
        public virtual string Description
        {
            get => _description;
            protected set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                OnPropertyChanged("Description");
            }
        }

        [XmlIgnore]
        public bool Removable
        {
            get => _removable;
            protected set
            {
                if (_removable == value)
                {
                    return;
                }

                _removable = value;
                OnPropertyChanged("Removable");
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (Color.Equals(_backgroundColor, value))
                {
                    return;
                }

                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// No range check is made here; the MapItem sliders limit border size and padding to at
        /// most 30.
        /// </summary>
        public int BorderSize
        {
            get => _borderSize;
            set
            {
                if (_borderSize == value)
                {
                    return;
                }
                _borderSize = value;
                OnPropertyChanged("BorderSize");
            }
        }

        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                if (Color.Equals(_borderColor, value))
                {
                    return;
                }

                _borderColor = value;
                OnPropertyChanged("BorderColor");
            }
        }

        public int Padding
        {
            get => _padding;
            set
            {
                if (_padding == value)
                {
                    return;
                }

                _padding = value;
                OnPropertyChanged("Padding");
            }
        }

        /// <summary>
        /// Each read calls GetEditors, so in MapItem every access reloads the editors from the
        /// item.
        /// </summary>
        [XmlIgnore]
        public List<EditorBase> Editors => GetEditors();

        #endregion

        #region Methodes

        protected abstract List<EditorBase> GetEditors();

        internal void Draw(SKCanvas canvas, SKRect rect)
        {
            lock (this)
            {
                DrawImpl(canvas, rect);
            }
        }

        protected abstract void DrawImpl(SKCanvas canvas, SKRect rect);

        internal virtual PrintItemBase Clone()
        {
            var type = GetType();
            // Needs a public parameterless constructor on the runtime type; a subclass with only
            // parameterized constructors cannot be cloned.
            var item = (PrintItemBase)Activator.CreateInstance(type);
            this.MapTo(type, item, type);
            return item;
        }

        #endregion
    }
}
