/*
 * Reads a MultiKeyGesture from text: chords separated by commas, the parts of a chord by '+',
 * modifier names (Ctrl, Alt, Shift, Windows) first, then the keys, e.g. "Ctrl+S" or "Ctrl+K, Ctrl+C".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace iSiMAN5.App.Caliburn.Input
{
    /// <summary>
    /// Turns gesture text into a MultiKeyGesture. The text is split into chords and each chord into
    /// trimmed parts, and leading modifier names are folded into one ModifierKeys value. The
    /// remaining parts are parsed as keys with the shared WPF converters, and input that is not a
    /// string goes to the base converter.
    /// </summary>
    public class MultiKeyGestureConverter : TypeConverter
    {
        private static readonly KeyConverter _keyConverter = new KeyConverter();
        private static readonly ModifierKeysConverter _modifiersConverter = new ModifierKeysConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text))
                return base.ConvertFrom(context, culture, value);

            var sequences = new List<KeySequence>();
            // Empty chords are dropped, so "Ctrl+K,,Ctrl+C" gives two sequences and empty text
            // gives a gesture with none; a literal ',' always separates chords.
            foreach (string chord in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ModifierKeys modifiers = ModifierKeys.None;
                var keys = new List<Key>();
                foreach (string part in chord.Split('+').Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    // A part counts as a modifier only before the first key, so "Ctrl+Shift+K"
                    // gives Control|Shift with K; every later part goes to the key converter,
                    // which throws on a name it does not know.
                    if (keys.Count == 0 && _modifiersConverter.IsValid(part))
                        modifiers |= (ModifierKeys)_modifiersConverter.ConvertFromInvariantString(part);
                    else
                        keys.Add((Key)_keyConverter.ConvertFromInvariantString(part));
                }
                // A chord of only modifiers or only blanks is rejected, so "Ctrl" throws, and so
                // does the " " left by a trailing comma in "Ctrl+K, ".
                if (keys.Count == 0)
                    throw new FormatException($"The gesture \"{chord.Trim()}\" has no key.");
                sequences.Add(new KeySequence(modifiers, keys.ToArray()));
            }
            return new MultiKeyGesture(sequences);
        }
    }
}
