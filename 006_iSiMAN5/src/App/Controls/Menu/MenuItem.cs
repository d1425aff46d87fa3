/*
 * Describes one menu entry with icon, title, action, colours and enabled and hidden state, and
 * each property notifies only on a real change. The constructor also watches the item's own Icon
 * changes to clear the icon control's fixed size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using iSiMAN5.App.Model.Base;

namespace iSiMAN5.App.Controls.Menu
{
    public class MenuItem : NotifyPropertyChangedBase
    {
        private Control icon;
        private string title;
        private Action action;
        private Brush foreground;
        private bool accentForeground;
        /// <summary>
        /// New entries start enabled and not hidden.
        /// </summary>
        private bool isEnabled = true;
        private bool isHidden;
        private Brush background;

        public MenuItem()
        {
            // Setting Width and Height to NaN makes the icon control size automatically, so a size
            // set where the icon was created doesn't carry into the menu. Setting Icon to null
            // skips this.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Icon) && Icon != null)
                {
                    Icon.Width = Double.NaN;
                    Icon.Height = Double.NaN;
                }
            };
        }

        public Control Icon
        {
            get => this.icon;
            set
            {
                // Assigning the same control instance again does nothing, so the size reset runs
                // only when a different control is set.
                if (Equals(this.icon, value)) return;
                this.icon = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => this.title;
            set
            {
                if (string.Equals(this.title, value)) return;
                this.title = value;
                OnPropertyChanged();
            }
        }

        public Action Action
        {
            get => this.action;
            set
            {
                if (Equals(this.action, value)) return;
                this.action = value;
                OnPropertyChanged();
            }
        }

        public Brush Foreground
        {
            get => this.foreground;
            set
            {
                // Brushes are dependency objects, whose Equals is reference equality, so a new
                // brush of the same colour still raises a change.
                if (Equals(this.foreground, value)) return;
                this.foreground = value;
                OnPropertyChanged();
            }
        }

        public bool AccentForeground
        {
            get => this.accentForeground;
            set
            {
                if (this.accentForeground == value) return;
                this.accentForeground = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled == value) return;
                this.isEnabled = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsHidden
        {
            get => this.isHidden;
            set
            {
                if (this.isHidden == value) return;
                this.isHidden = value;
                OnPropertyChanged();
            }
        }

        public Brush Background
        {
            get => this.background;
            set
            {
                if (Equals(this.background, value)) return;
                this.background = value;
                OnPropertyChanged();
            }
        }
    }
}
