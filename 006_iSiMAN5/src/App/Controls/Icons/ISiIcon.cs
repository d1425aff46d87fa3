/*
 * Displays a vector icon by looking up the selected Kind in a path-data table and assigning the
 * result to Data. The static constructor registers Kind so that every change calls UpdateData. The
 * first instance created sets up the lazily built table, which all instances then share.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Windows;

namespace iSiMAN5.App.Controls.Icons
{  
    /// <summary>
    ///  Kaynak: https://github.com/MahApps/MahApps.Metro.IconPacks
    ///  pozri: src/Helpers/MahApps.Metro.IconPacks/Pack.Core/PackIconBase.cs,  PackIconControlBase.cs
    /// </summary>
    public class ISiIcon : PackIconControlBase
    {
        static ISiIcon()
        {
            KindProperty = DependencyProperty.Register(
                "Kind", typeof(ISiIconKind), typeof(ISiIcon),
                new PropertyMetadata(ISiIconKind.NewTree, KindPropertyChangedCallback));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ISiIcon), new FrameworkPropertyMetadata(typeof(ISiIcon)));
        }

        public static readonly DependencyProperty KindProperty;
        private static Lazy<IDictionary<ISiIconKind, string>> _dataIndex;

        public ISiIcon()
        {
            // Only the first instance creates the Lazy. Later instances reuse it, so the factory
            // runs once, on the first lookup.
            if (_dataIndex == null)
            {
                _dataIndex = new Lazy<IDictionary<ISiIconKind, string>>(
                    ISiIconDataFactory.Create);
            }
        }

        private static void KindPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((ISiIcon)dependencyObject).UpdateData();
        }

        public ISiIconKind Kind
        {
            get { return (ISiIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }


        protected override void SetKind<TKind>(TKind iconKind)
        {
            // SetCurrentValue keeps any binding or style already set on Kind, which SetValue would
            // replace.
            SetCurrentValue(KindProperty, iconKind);
        }

        protected override void UpdateData()
        {
            string value = null;
            // For a Kind missing from the table, value stays null and Data is cleared. If the
            // factory returns null, the lookup is skipped.
            _dataIndex.Value?.TryGetValue(Kind, out value);
            Data = value;
        }
    }
}
