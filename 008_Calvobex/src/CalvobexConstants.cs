/// <summary>
/// Names of the map page's script functions called through BridgeBase.InvokeMember. The page is
/// one of the library's hidden resources; each name is the function name the page is called with.
/// </summary>
internal static class CalvobexConstants
{
    /// <summary>
    /// nameof makes each value equal to its own field name, so renaming a field changes the script
    /// function that is called. Any rename must be matched by the page.
    /// </summary>
    internal const string method_add_clusterable_pin_char = nameof(method_add_clusterable_pin_char);
    internal const string method_add_pin_char = nameof(method_add_pin_char);
    /// <summary>
    /// Sent by RemoveClusterablePinById, while RemovePin and RemoveClusterablePin send
    /// method_char_marker_hop.
    /// </summary>
    internal const string method_bounce_char_marker = nameof(method_bounce_char_marker);
    internal const string method_char_marker_hop = nameof(method_char_marker_hop);
    internal const string method_clear_char_markers = nameof(method_clear_char_markers);
    internal const string method_enable_char_marker = nameof(method_enable_char_marker);
    /// <summary>
    /// Sent by SetPinState and SetClusterablePinState; method_enable_char_marker is sent by
    /// SetPinEnabled.
    /// </summary>
    internal const string method_enable_char_marker_cinfow = nameof(method_enable_char_marker_cinfow);
    internal const string method_enable_clusterable_char_marker = nameof(method_enable_clusterable_char_marker);
    /// <summary>
    /// Sent by UpdateClusterablePin, while UpdateCharPin uses method_insert_pin_char.
    /// </summary>
    internal const string method_insert_clusterable_pin_char = nameof(method_insert_clusterable_pin_char);
    internal const string method_insert_pin_char = nameof(method_insert_pin_char);
    internal const string method_make_draggable_char = nameof(method_make_draggable_char);
    /// <summary>
    /// Sent by the SetPinSelected methods; method_make_float_char_marker is sent by the
    /// SetPinClickable methods.
    /// </summary>
    internal const string method_make_flat_char_marker = nameof(method_make_flat_char_marker);
    internal const string method_make_float_char_marker = nameof(method_make_float_char_marker);
    internal const string method_position_set_char_marker = nameof(method_position_set_char_marker);
    internal const string method_show_char_marker = nameof(method_show_char_marker);
    internal const string method_show_clusterable_char_markers = nameof(method_show_clusterable_char_markers);
    internal const string method_zindex_char_marker = nameof(method_zindex_char_marker);
}
