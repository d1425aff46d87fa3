// Stand-in for the package MahApps.Metro.IconPacks, which is not served here: the icon kinds the
// app names.
namespace MahApps.Metro.IconPacks
{
    /// <summary>
    /// Lists only the kinds the app names. The library's enum has far more members, so the numeric
    /// values here do not match its values.
    /// </summary>
    public enum PackIconMaterialKind
    {
        None, AccountCogOutline, Alert, AlignVerticalBottom, AlignVerticalCenter, AlignVerticalTop, ArrowLeft, ArrowRight,
        Camera, ChartSankeyVariant, Circle, CircleOutline, CloseOctagon, CompassRose, Crosshairs, CrosshairsGps,
        DatabaseCog, DatabaseEdit, DatabaseExport, DatabaseSearch, Export, FileQuestion, FormatAlignBottom,
        FormatAlignCenter, FormatAlignLeft, FormatAlignMiddle, FormatAlignRight, FormatAlignTop, FormatBold,
        FormatItalic, FormatUnderline, Fullscreen, Help, Home, Import, InformationOutline, InformationVariant, Leaf,
        Magnify, MapMarker, Numeric, PlusCircleOutline, Printer, Square, SquareOutline, Target, Translate
    }

    public enum PackIconFontAwesomeKind { None, BullseyeSolid, CheckSolid, MapSolid }

    public enum PackIconModernKind { None, LocationCircle, MapMarker, MapMarkerPartial, MessageBubble }

    public enum PackIconOcticonsKind { None, Gear, Image, Settings, Target, Trashcan }

    public enum PackIconUniconsKind { None, AttachmentAlt }

    public enum PackIconBoxIconsKind { None, RegularRuler }

    public enum PackIconCodiconsKind { None, Clippy }
}
