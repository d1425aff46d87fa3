/*
 * Dialog for a legend item's text and colour, editing one item or several at once and showing the
 * first one's values. Color and ColorHex are kept in step by a single PropertyChanged handler: a
 * colour change writes its hex code, and a typed hex code is parsed back into a colour. The
 * _colorChanging flag stops that parse from rewriting the hex code. Nothing validates until Init
 * is called, and the caller reads the result from Text and Color after Ok.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    public class ColorEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// True only while a hex code is being parsed, so the resulting Color change does not
        /// overwrite the text the user typed.
        /// </summary>
        private bool _colorChanging;

        private string _text;
        private bool _fixedText;
        private bool _multipleEdit;
        private bool _required = true;
        private Color _color = Colors.Transparent;
        private string _colorHex;

        /// <summary>
        /// Constructor
        /// </summary>
        public ColorEditViewModel()
        {
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
                else if (args.PropertyName == nameof(Color) && !_colorChanging)
                {
                    // Transparent stands for no colour, so its hex box is shown empty.
                    ColorHex = Color == Colors.Transparent ? null : Color.ToHex();
                }
                else if (args.PropertyName == nameof(ColorHex))
                {
                    try
                    {
                        _colorChanging = true;
                        if (!string.IsNullOrWhiteSpace(ColorHex))
                        {
                            var hex = ColorHex;
                            // A missing leading hash is added, so ff0000 and #ff0000 both give
                            // opaque red.
                            if (!hex.StartsWith("#"))
                            {
                                hex = "#" + ColorHex;
                            }
                            // An unparsable code such as zz throws here. The catch keeps the
                            // previous colour and leaves the typed text as it is.
                            Color = (Color)ColorConverter.ConvertFromString(hex);
                        }
                        else
                        {
                            // An empty or blank code sets the colour to Transparent.
                            Color = Colors.Transparent;
                        }
                    }
                    catch
                    {
                        // Leave as is
                    }
                    finally
                    {
                        _colorChanging = false;
                    }
                }
            };
            // Starts the hex box from the initial Transparent colour, and the handler then parses
            // that text back into Color.
            ColorHex = Color.ToHex();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ColorEditViewModel(List<ColorItem> colorItems, bool fixedText) : this()
        {
            // At least one item is needed, because the first item supplies the text and colour
            // shown.
            if (colorItems.Count == 0)
            {
                throw new InvalidOperationException("Cannot edit empty list of items.");
            }
            Text = colorItems.First().Text;
            // Setting Color here goes through the handler, so ColorHex follows the first item's
            // colour.
            Color = colorItems.First().DisplayColor;
            FixedText = fixedText;
            // MultipleEdit is true only for two or more items.
            MultipleEdit = colorItems.Count > 1;
        }

        /// <summary>
        /// Text
        /// </summary>
        [CustomValidation(typeof(ColorEditViewModel), nameof(ValidateText))]
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal)) return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Text is fixed, can't be edited
        /// </summary>
        public bool FixedText
        {
            get => _fixedText;
            private set
            {
                if (_fixedText == value) return;
                _fixedText = value;
                OnPropertyChanged(nameof(FixedText));
            }
        }

        /// <summary>
        /// Is multiple edit
        /// </summary>
        public bool MultipleEdit
        {
            get => _multipleEdit;
            private set
            {
                if (_multipleEdit == value) return;
                _multipleEdit = value;
                OnPropertyChanged(nameof(MultipleEdit));
            }
        }

        /// <summary>
        /// Text is required will be validated
        /// </summary>
        public bool TextRequired
        {
            get => _required;
            set
            {
                if (_required == value) return; 
                _required = value;
                OnPropertyChanged(nameof(TextRequired));
            }
        }

        /// <summary>
        /// Selected color
        /// </summary>
        public Color Color
        {
            get => _color;
            set
            {
                if (Color.Equals(_color, value)) return;
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Color hex code
        /// </summary>
        public string ColorHex
        {
            get => _colorHex;
            set
            {
                if (string.Equals(_colorHex, value, StringComparison.Ordinal)) return;
                _colorHex = value;
                OnPropertyChanged(nameof(ColorHex));
            }
        }

        /// <summary>
        /// Confirms entered data
        /// </summary>
        public void Ok()
        {
            if (CanOk)
            {
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
            }
        }

        /// <summary>
        /// Ok button is visible and enabled
        /// </summary>
        public bool CanOk => IsValid;

        /// <summary>
        /// Init
        /// </summary>
        public void Init()
        {
            // The constructors never validate, so callers set TextRequired and then call Init
            // before relying on IsValid or CanOk.
            Validate();
        }

        #region Validators

        /// <summary>
        /// Is text entered when it is required
        /// </summary>
        /// <param name="value"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static ValidationResult ValidateText(object value, ValidationContext context)
        {
            // The method is static because CustomValidation requires it. The instance comes from
            // the context, because the rule depends on TextRequired as well as on the text.
            var vm = context.ObjectInstance as ColorEditViewModel;
            if (vm != null)
            {
                // Only null or empty text fails; text made of spaces passes.
                if (vm.TextRequired && string.IsNullOrEmpty(vm.Text))
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { nameof(Text) });
                }
                // Errors for Text are removed here explicitly whenever the rule passes, including
                // when TextRequired is false.
                vm.RemoveErrors(new[] { nameof(Text) });
            }
            return ValidationResult.Success;
        }

        #endregion
    }
}
