/*
 * Dialog model for choosing the direction of a circumference and diameter conversion. It holds
 * only that flag, and its Ok result carries no data, so the direction is read from
 * CircumferenceToDiameter.
 */
using iSiMAN5.App.Localization;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.InventoryItem
{
    /// <summary>
    /// View model for correcting diameter.
    /// </summary>
    public class DiameterCorrectionViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Models constructor.
        /// </summary>
        public DiameterCorrectionViewModel()
        {
            LocalizationHelper.Localize(this, "DiameterCorrectTitle", nameof(Title));
        }

        /// <summary>
        /// Defaults to converting circumference into diameter.
        /// </summary>
        private bool _circumferenceToDiameter = true;

        /// <summary>
        /// Gets or sets value indicating conversion direction.
        /// </summary>
        public bool CircumferenceToDiameter
        {
            get => _circumferenceToDiameter;
            set
            {
                if (_circumferenceToDiameter == value)
                {
                    return;
                }

                _circumferenceToDiameter = value;
                OnPropertyChanged(nameof(CircumferenceToDiameter));
            }
        }

        /// <summary>
        /// Ok command implementation.
        /// </summary>
        public void Ok()
        {
            if (CanOk)
            {
                // Closes only while valid, with an Ok result and no data.
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
            }
        }

        /// <summary>
        /// Gets value indicating whether it is possible to execute <see cref="Ok"/> command.
        /// </summary>
        public bool CanOk => IsValid;
    }
}
