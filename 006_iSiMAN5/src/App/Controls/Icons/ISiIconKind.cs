/*
 * Names the application's own icons for trees, markers, work items, editing and compass glyphs.
 * Members are numbered from zero in declaration order, so inserting one renumbers every member
 * after it.
 */
using System.Windows;
using System.Windows.Markup;
using MahApps.Metro.IconPacks;

namespace iSiMAN5.App.Controls.Icons
{
    public enum ISiIconKind
    {
        NewTree,
        DeleteTree,
        ArchiveTree,
        CircleWithDot,
        CircleWithDotThin,
        DecagramWithDot,
        DecagramWithDotThin,
        MarkerWithDot,
        MarkerWithDecagram,
        GlobeWithMarkers,
        PencilOff,
        MarkerRemove,
        MarkerAdd,
        MarkerEdit,
        MarkerMove,
        MarkerMultiEdit,
        TreeAdd,
        PencilBack,
        WorkAdd,
        WorkEdit,
        WorkRemove,
        AngleLock,
        WorkerClipboard,
        CircleCorrect,
        CompassArrow,
        CompassArrowN
    }
}
