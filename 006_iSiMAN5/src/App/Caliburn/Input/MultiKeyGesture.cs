/*
 * A key gesture made of one or more chords ("Ctrl+K, Ctrl+C"), each a set of modifier keys and
 * one or more keys.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace iSiMAN5.App.Caliburn.Input
{
    [TypeConverter(typeof(MultiKeyGestureConverter))]
    public class MultiKeyGesture
    {
        public MultiKeyGesture(IEnumerable<KeySequence> keySequences)
        {
            KeySequences = new List<KeySequence>(keySequences);
        }

        public IList<KeySequence> KeySequences { get; }
    }

    public class KeySequence
    {
        public KeySequence(ModifierKeys modifiers, params Key[] keys)
        {
            Modifiers = modifiers;
            Keys = keys;
        }

        public ModifierKeys Modifiers { get; }

        public IList<Key> Keys { get; }
    }
}
