/*
 * Shows a message dialog with a text, an icon, a choice of standard buttons and an optional extra
 * button. Each standard button closes the dialog through Controller with a result type that
 * matches the button. The extra button only invokes the supplied callback with this instance, so
 * the callback decides whether and how the dialog closes. Icon and IconControl are kept
 * consistent: choosing a standard icon builds its control, and supplying a control marks the icon
 * as Custom.
 */
using System;
using System.Windows.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;
using MahApps.Metro.IconPacks;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class MessageDialogViewModel : DialogViewModelBase
    {
        string _message;
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                OnPropertyChanged();
            }
        }

        Control _iconControl;
        /// <summary>
        /// Assigning a control writes _icon directly, not through the Icon setter, so the supplied
        /// control is not replaced by a built one.
        /// </summary>
        public Control IconControl
        {
            get => _iconControl;
            set
            {
                if (Equals(_iconControl, value))
                    return;
                _iconControl = value;
                OnPropertyChanged();
                // No change notification is raised for Icon here, only for IconControl.
                _icon = MessageDialogIcons.Custom;
            }
        }

        MessageDialogIcons _icon;
        /// <summary>
        /// The new control is written to the field directly, bypassing the IconControl setter,
        /// which would otherwise set the icon back to Custom.
        /// </summary>
        public MessageDialogIcons Icon
        {
            get => _icon;
            set
            {
                if (_icon == value)
                    return;
                _icon = value;
                OnPropertyChanged();
                _iconControl = GetIconControl(_icon);
            }
        }

        MessageDialogButtons _buttons;
        public MessageDialogButtons Buttons
        {
            get => _buttons;
            set
            {
                if (_buttons == value)
                    return;
                _buttons = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored and announced here; the extra button's content, tooltip and action are
        /// separate properties.
        /// </summary>
        bool _showCustomButton;
        public bool ShowCustomButton
        {
            get => _showCustomButton;
            set
            {
                if (_showCustomButton == value)
                    return;
                _showCustomButton = value;
                OnPropertyChanged();
            }
        }

        string _customButtonTooltip;
        public string CustomButtonTooltip
        {
            get => _customButtonTooltip;
            set
            {
                if (string.Equals(_customButtonTooltip, value, StringComparison.Ordinal))
                    return;
                _customButtonTooltip = value;
                OnPropertyChanged();
            }
        }

        object _customButtonContent;
        public object CustomButtonContent
        {
            get => _customButtonContent;
            set
            {
                if (Equals(_customButtonContent, value))
                    return;
                _customButtonContent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the dialog itself, so the callback can read its properties or close it through
        /// the dialog's own methods.
        /// </summary>
        Action<MessageDialogViewModel> _customButtonAction;
        public Action<MessageDialogViewModel> CustomButtonAction
        {
            get => _customButtonAction;
            set
            {
                if (Equals(CustomButtonAction, value))
                    return;
                _customButtonAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the control for the enum's default Icon value, because the Icon setter never runs
        /// for a value it already holds.
        /// </summary>
        public MessageDialogViewModel()
        {
            _iconControl = GetIconControl(_icon);
            CloseButtonVisible = false;
        }

        public void Ok()
        {
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
        }

        public void Cancel()
        {
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Cancel });
        }

        public void Yes()
        {
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Yes });
        }

        public void No()
        {
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.No });
        }

        /// <summary>
        /// Does nothing when no action is set, and never closes the dialog on its own.
        /// </summary>
        public void Custom()
        {
            CustomButtonAction?.Invoke(this);
        }

        /// <summary>
        /// Only Info, Warning, Error and Question produce a control; any other value, Custom
        /// included, gives null and so no icon.
        /// </summary>
        Control GetIconControl(MessageDialogIcons icon)
        {
            switch (icon)
            {
                case MessageDialogIcons.Info:
                    // A NaN Width and Height mean Auto in WPF, so the icon takes its size from the
                    // layout around it.
                    return new PackIconMaterial { Kind = PackIconMaterialKind.InformationOutline, Width = double.NaN, Height = double.NaN };
                case MessageDialogIcons.Warning:
                    return new PackIconMaterial { Kind = PackIconMaterialKind.Alert, Width = double.NaN, Height = double.NaN };
                case MessageDialogIcons.Error:
                    return new PackIconMaterial { Kind = PackIconMaterialKind.CloseOctagon, Width = double.NaN, Height = double.NaN };
                case MessageDialogIcons.Question:
                    return new PackIconMaterial { Kind = PackIconMaterialKind.Help, Width = double.NaN, Height = double.NaN };
                default:
                    return null;
            }
        }
    }
}
