/*
 * Lets the user choose a colour either directly or by typing a hex code, and keeps the two in step
 * through a handler on the view model's own PropertyChanged. On OK it returns the chosen Color as
 * the dialog's data. A flag stops the hex-to-colour conversion from writing the colour back into
 * the text the user is typing.
 */
using System;
using System.Windows.Media;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class ColorDialogViewModel : DialogViewModelBase
    {
        private Color color = Colors.White;
        private string colorHex;
        /// <summary>
        /// True only while typed hex text is being parsed. The Color change this causes then does
        /// not overwrite ColorHex with ToHex output in the middle of an edit.
        /// </summary>
        private bool _colorChanging;

        public ColorDialogViewModel()
        {
            this.Title = LocalizationHelper.GetLocalized("ChooseColor");
            this.PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == "Color" && !_colorChanging)
                    {
                        this.ColorHex = this.Color.ToHex();
                    }
                    else if (args.PropertyName == "ColorHex")
                    {
                        // Null or unparseable text throws here. The catch ignores it, so Color
                        // keeps its last valid value and the text is left as typed.
                        try
                        {
                            _colorChanging = true;
                            var hexValue = this.ColorHex;
                            // A missing leading hash is added, so "FF0000" and "#FF0000" parse
                            // alike.
                            if (!hexValue.StartsWith("#"))
                            {
                                hexValue = "#" + this.ColorHex;
                            }

                            this.Color = (Color)ColorConverter.ConvertFromString(hexValue);
                        }
                        catch
                        {
                            // eater
                        }
                        finally
                        {
                            // Resetting the flag in finally means a failed parse cannot leave the
                            // Color-to-hex sync switched off.
                            _colorChanging = false;
                        }
                    }
                };

            // Runs after the handler is attached, so ColorHex starts as the hex form of the
            // initial white.
            this.ColorHex = this.Color.ToHex();
        }
            
        public Color Color
        {
            get { return this.color; }
            set
            {
                if (Color.Equals(this.color, value))
                {
                    return;
                }

                this.color = value;
                this.OnPropertyChanged("Color");
            }
        }

        public string ColorHex
        {
            get { return this.colorHex; }
            set
            {
                if (string.Equals(this.colorHex, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.colorHex = value;
                this.OnPropertyChanged("ColorHex");
            }
        }

        public void Ok()
        {
            // Returns the last colour that parsed, even if ColorHex now holds invalid text.
            this.Controller.CloseDialog(new DialogResult
            {
                Type = DialogResultType.Ok,
                Data = this.Color
            });
        }
    }
}
