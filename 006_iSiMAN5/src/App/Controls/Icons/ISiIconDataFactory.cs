/*
 * Path data (24 x 24 box) of the application's own icons, one entry per ISiIconKind. The glyphs
 * are drawn from a few plain shapes: a tree, a marker, a circle, a decagram, a pencil, a globe and
 * a compass arrow, with a plus, minus, cross or dot added where the kind names one.
 */
using System.Collections.Generic;

namespace iSiMAN5.App.Controls.Icons
{
    /// <summary>
    /// Builds the icon table by joining WPF path-markup pieces. Each base shape is a complete set
    /// of figures starting with M, and each overlay starts with a space and its own M. Joining a
    /// base and an overlay therefore just appends closed subpaths to the base. Create makes a new
    /// dictionary keyed by icon kind on every call, and pieces used by only one kind are written
    /// inline.
    /// </summary>
    internal static class ISiIconDataFactory
    {
        private const string Tree = "M12,2 L19,12 H15 L20,18 H13 V22 H11 V18 H4 L9,12 H5 Z";
        private const string Marker = "M12,2 C8.1,2 5,5.1 5,9 C5,14.2 12,22 12,22 C12,22 19,14.2 19,9 C19,5.1 15.9,2 12,2 Z";
        /// <summary>
        /// Each ring is two arcs whose end lies 0.01 off their start, since an arc that ends on its
        /// own start point draws nothing. The inner arc runs the opposite way, so the inner disc
        /// stays unfilled under either fill rule and leaves a ring 2 units wide.
        /// </summary>
        private const string Circle = "M12,2 A10,10 0 1 1 11.99,2 Z M12,4 A8,8 0 1 0 12.01,4 Z";
        /// <summary>
        /// The same ring with an inner radius of 9 instead of 8, so the band is 1 unit wide.
        /// </summary>
        private const string CircleThin = "M12,2 A10,10 0 1 1 11.99,2 Z M12,3 A9,9 0 1 0 12.01,3 Z";
        /// <summary>
        /// Runs the same way round as the outer ring arc and lies inside the ring's hole, so it
        /// fills as a centre dot.
        /// </summary>
        private const string Dot = " M12,9.5 A2.5,2.5 0 1 1 11.99,9.5 Z";
        private const string Decagram = "M12,1 L14.3,4.9 L18.5,3.6 L18.6,8 L22.7,9.5 L20,13 L22.7,16.5 L18.6,18 L18.5,22.4 L14.3,21.1 L12,25 L9.7,21.1 L5.5,22.4 L5.4,18 L1.3,16.5 L4,13 L1.3,9.5 L5.4,8 L5.5,3.6 L9.7,4.9 Z";
        private const string Pencil = "M3,17.25 V21 H6.75 L17.8,9.94 L14.06,6.19 Z M20.71,7.04 C21.1,6.65 21.1,6 20.71,5.63 L18.37,3.29 C18,2.9 17.35,2.9 16.96,3.29 L15.13,5.12 L18.88,8.87 Z";
        /// <summary>
        /// The corner overlays (Plus, Minus, Cross, Arrow, Lock, Check) lie mostly within x and y
        /// 14 to 22, over the lower right of the base shape.
        /// </summary>
        private const string Plus = " M17,15 H19 V17 H21 V19 H19 V21 H17 V19 H15 V17 H17 Z";
        private const string Minus = " M15,17 H21 V19 H15 Z";
        private const string Cross = " M15.5,14 L18,16.5 L20.5,14 L22,15.5 L19.5,18 L22,20.5 L20.5,22 L18,19.5 L15.5,22 L14,20.5 L16.5,18 L14,15.5 Z";
        /// <summary>
        /// The outer square runs clockwise and the inner one counter-clockwise, so the middle stays
        /// open and the box is a frame 2 units thick.
        /// </summary>
        private const string Box = "M4,4 H14 V14 H4 Z M6,6 V12 H12 V6 Z";
        private const string Arrow = " M14,17 H19 V15 L22,18 L19,21 V19 H14 Z";
        private const string Globe = "M12,2 A10,10 0 1 1 11.99,2 Z M4.1,11 H8 C8.1,8.2 8.8,5.7 9.9,4.3 C6.8,5.1 4.5,7.7 4.1,11 Z M10,11 H14 C13.9,8 13.1,5.4 12,4.2 C10.9,5.4 10.1,8 10,11 Z M16,11 H19.9 C19.5,7.7 17.2,5.1 14.1,4.3 C15.2,5.7 15.9,8.2 16,11 Z M4.1,13 C4.5,16.3 6.8,18.9 9.9,19.7 C8.8,18.3 8.1,15.8 8,13 Z M10,13 C10.1,16 10.9,18.6 12,19.8 C13.1,18.6 13.9,16 14,13 Z M16,13 C15.9,15.8 15.2,18.3 14.1,19.7 C17.2,18.9 19.5,16.3 19.9,13 Z";
        private const string Lock = " M15,14 V12.5 A3,3 0 0 1 21,12.5 V14 H22 V22 H14 V14 Z M16.5,14 H19.5 V12.5 A1.5,1.5 0 0 0 16.5,12.5 Z";
        /// <summary>
        /// The inner rectangle runs against the outline and leaves the board open; the two bars
        /// inside run with the outline, so they are filled.
        /// </summary>
        private const string Clipboard = "M9,2 H15 V4 H19 V22 H5 V4 H9 Z M7,6 V20 H17 V6 Z M9,9 H15 V11 H9 Z M9,13 H15 V15 H9 Z";
        private const string CompassArrow = "M12,2 L18,21 L12,17 L6,21 Z";
        private const string CompassN = " M10,8 V14 H11 V10 L13,14 H14 V8 H13 V12 L11,8 Z";
        private const string Check = " M14,18 L16,16 L18,18 L22,14 L23.5,15.5 L18,21 Z";

        public static IDictionary<ISiIconKind, string> Create()
        {
            // With indexer initializers a repeated key replaces the earlier entry instead of
            // throwing; NewTree and TreeAdd hold identical data.
            return new Dictionary<ISiIconKind, string>
            {
                [ISiIconKind.NewTree] = Tree + Plus,
                [ISiIconKind.DeleteTree] = Tree + Cross,
                [ISiIconKind.ArchiveTree] = Tree + " M14,14 H22 V22 H14 Z M16,16 V17 H20 V16 Z",
                [ISiIconKind.CircleWithDot] = Circle + Dot,
                [ISiIconKind.CircleWithDotThin] = CircleThin + Dot,
                [ISiIconKind.DecagramWithDot] = Decagram + Dot,
                [ISiIconKind.DecagramWithDotThin] = Decagram + " M12,5 A7,7 0 1 0 12.01,5 Z" + Dot,
                [ISiIconKind.MarkerWithDot] = Marker + " M12,6.5 A2.5,2.5 0 1 0 12.01,6.5 Z",
                [ISiIconKind.MarkerWithDecagram] = Marker + " M12,5 L13,7 L15,7 L13.5,8.5 L14,10.5 L12,9.5 L10,10.5 L10.5,8.5 L9,7 L11,7 Z",
                [ISiIconKind.GlobeWithMarkers] = Globe + " M18,13 C16.3,13 15,14.3 15,16 C15,18.3 18,22 18,22 C18,22 21,18.3 21,16 C21,14.3 19.7,13 18,13 Z",
                [ISiIconKind.PencilOff] = Pencil + " M2,3.3 L3.3,2 L22,20.7 L20.7,22 Z",
                [ISiIconKind.MarkerRemove] = Marker + Cross,
                [ISiIconKind.MarkerAdd] = Marker + Plus,
                [ISiIconKind.MarkerEdit] = Marker + " M14,20 V22 H16 L21,17 L19,15 Z",
                [ISiIconKind.MarkerMove] = Marker + Arrow,
                [ISiIconKind.MarkerMultiEdit] = Marker + " M15,15 H22 V16 H15 Z M15,18 H22 V19 H15 Z M15,21 H22 V22 H15 Z",
                [ISiIconKind.TreeAdd] = Tree + Plus,
                [ISiIconKind.PencilBack] = Pencil + " M14,18 L17,15 V17 H22 V19 H17 V21 Z",
                [ISiIconKind.WorkAdd] = Box + Plus,
                [ISiIconKind.WorkEdit] = Box + " M14,20 V22 H16 L21,17 L19,15 Z",
                [ISiIconKind.WorkRemove] = Box + Minus,
                [ISiIconKind.AngleLock] = "M3,21 L13,3 L14.7,4 L5.5,19 H13 V21 Z" + Lock,
                [ISiIconKind.WorkerClipboard] = Clipboard,
                [ISiIconKind.CircleCorrect] = Circle + Check,
                [ISiIconKind.CompassArrow] = CompassArrow,
                [ISiIconKind.CompassArrowN] = CompassArrow + CompassN,
            };
        }
    }
}
