using System;

/// <summary>Arguments of PinEventSource.Selected and Hovered.</summary>
internal class PinEventArgs : EventArgs
{
}

/// <summary>Arguments of PinEventSource.Moved: the licence status, an index and a key text.</summary>
internal class FeatureEventArgs : EventArgs
{
    internal CacheStatus State { get; set; }

    internal int Offset { get; set; }

    internal string Name { get; set; }
}

/// <summary>Arguments of PinEventSource.Dragged: the licence status and an index.</summary>
internal class PinDraggedEventArgs : EventArgs
{
    internal CacheStatus State { get; set; }

    internal int Offset { get; set; }
}
