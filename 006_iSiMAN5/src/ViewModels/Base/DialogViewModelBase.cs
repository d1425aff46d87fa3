/*
 * Base for view models shown as dialogs. Each gets a dialog controller from
 * DialogControllerFactory at construction and exposes a title, close-button and Escape options,
 * and a size for the dialog. The overload that takes a database chains to the parameterless
 * constructor, so the controller exists before Database is assigned.
 */
#nullable enable
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;

using iSiMAN5.App;
using CalroNia.Wpf.Extensions;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using iSiMAN5.App.Controls.Dialogs;
using MahApps.Metro.Controls;
using iSiMAN5.ViewModels.Interfaces;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using static iSiMAN5.App.Localization.LocalizationHelper;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Base
{
    public abstract class DialogViewModelBase
        : ViewModelBase
    {
        #region Private Members
        private string? _title;
        private DialogController? _controller;
        /// <summary>
        /// The close button and closing on Escape are both enabled by default.
        /// </summary>
        private bool _closeButtonVisible = true;
        private bool _closeOnEscape = true;
        /// <summary>
        /// Width and Height start as NaN, which WPF treats as automatic sizing when bound to a
        /// FrameworkElement size.
        /// </summary>
        private double _width = double.NaN;
        private double _height = double.NaN;
        #endregion

        #region Constructors

        public DialogViewModelBase()
            : base()
        {
            // Every constructor path reaches this line, and Controller has a private setter, so
            // this is the only place it is assigned.
            Controller = DialogControllerFactory.GetController(this);
        }

        public DialogViewModelBase(IDatabase database)
            : this()
        {
            // Database is an inherited property; it is set after the controller is created.
            Database = database;
        }
        #endregion

        #region Public Properties
        public string? Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool CloseButtonVisible
        {
            get => _closeButtonVisible;
            set
            {
                if (_closeButtonVisible == value)
                    return;

                _closeButtonVisible = value;

                OnPropertyChanged(nameof(CloseButtonVisible));
            }
        }

        public bool CloseOnEscape
        {
            get => _closeOnEscape;
            set
            {
                if (_closeOnEscape == value)
                    return;

                _closeOnEscape = value;

                OnPropertyChanged(nameof(CloseOnEscape));
            }
        }

        public DialogController? Controller
        {
            get => _controller;
            private set
            {
                if (Equals(_controller, value))
                    return;

                _controller = value;

                OnPropertyChanged(nameof(Controller));
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                // The == comparison never matches NaN, so assigning NaN again still raises a
                // change notification.
                if (_width == value)
                    return;

                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                if (_height == value)
                    return;

                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }
        #endregion

    }
}
