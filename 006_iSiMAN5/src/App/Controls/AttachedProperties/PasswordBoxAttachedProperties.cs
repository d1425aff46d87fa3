/*
 * Lets a PasswordBox take part in data binding. BoundPassword carries the password to and from the
 * bound source, and BindPassword switches the link on. ProtectPassword is true by default: the
 * bound value is then the output of DataProtection.Protect with CurrentUser scope and is
 * unprotected again when written into the box. When ProtectPassword is false, plain text is passed
 * instead. UpdatingPassword marks writes that come from the box itself, so they are not pushed
 * back into Password.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using CalroNia.Wpf.Security;

namespace iSiMAN5.App.Controls.AttachedProperties
{
    public static class PasswordBoxAttachedProperties
    {
        public static readonly DependencyProperty BoundPassword =
           DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAttachedProperties),
             new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword =
           DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(false));

        public static readonly DependencyProperty ProtectPassword =
            DependencyProperty.RegisterAttached("ProtectPassword", typeof(bool), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(true, OnProtectPasswordChanged));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            // Ignores elements with BindPassword false, so a value bound before BindPassword is
            // set is not copied into the box.
            if (d == null || !GetBindPassword(d))
                return;

            // Удаление обработчика для предотвращения зацикливания
            box.PasswordChanged -= HandlePasswordChanged;
            // With protection on, the bound string must be Protect output for the same user; with
            // protection off, the value is used as it is.
            string newPassword = GetProtectPassword(box)
                ? DataProtection.Unprotect((string)e.NewValue, null, DataProtectionScope.CurrentUser)
                : (string)e.NewValue;

            // When the change came from HandlePasswordChanged, the box already holds this
            // password, so writing it again is skipped.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var box = dp as PasswordBox;

            if (box == null)
                return;

            // Both values are bools with a default of false, so the handler is removed only if it
            // was attached and added only when binding is requested.
            var wasBound = (bool)(e.OldValue);
            var needToBind = (bool)(e.NewValue);

            if (wasBound)
                box.PasswordChanged -= HandlePasswordChanged;

            if (needToBind)
                box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnProtectPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var box = dp as PasswordBox;

            if (box == null)
                return;

            // Sends the current password through HandlePasswordChanged again, so the bound value
            // switches between protected and plain form at once.
            HandlePasswordChanged(box, null);
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // The flag is set around the write, so OnBoundPasswordChanged sees that the change
            // came from the box and does not assign Password again.
            SetUpdatingPassword(box, true);

            // An empty box produces null rather than an empty string or a protected one.
            if (string.IsNullOrEmpty(box.Password))
            {
                SetBoundPassword(box, null);
            }
            else
            {
                SetBoundPassword(box, GetProtectPassword(box)
                    ? DataProtection.Protect(box.Password, null, DataProtectionScope.CurrentUser)
                    : box.Password);
            }
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }

        public static bool GetProtectPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(ProtectPassword);
        }

        public static void SetProtectPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(ProtectPassword, value);
        }
    }
}
