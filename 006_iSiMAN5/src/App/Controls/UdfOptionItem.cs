/*
 * One option of a user-defined field as offered in a grid drop-down: the option text and whether
 * it was only added for the current value (temporary) rather than loaded from the field's options.
 */
namespace iSiMAN5.App.Controls
{
    public class UdfOptionItem
    {
        public string Value { get; set; }

        public bool IsTemp { get; set; }
    }
}
