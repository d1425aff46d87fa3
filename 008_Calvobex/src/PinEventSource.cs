/*
 * Raises the selection, hover, move and drag notifications of a map pin and declares the setup,
 * permission, owner, anchor and enabled members each concrete pin supplies. Each Raise method
 * builds a fresh argument object from its parameters, takes a snapshot of its event's delegate and
 * calls it with this instance as sender, doing nothing when no listener is attached. A static
 * constructor sets the process-wide security protocol for web requests once, before the type is
 * first used.
 */
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections;
using Newtonsoft.Json;
using System;
using System.Net;

/// <summary>
/// Provides the events of a pin and the members that a concrete pin implements.
/// </summary>
abstract class PinEventSource
{
    /// <summary>
    /// Runs once per application domain, before any pin is created or any static member is touched,
    /// so every later web request in the process uses this protocol, not only requests made by
    /// pins.
    /// </summary>
    static PinEventSource()
    {
        // The protocol comes from ResourceTable and is cast straight to the enum, with no check
        // that it is a defined combination of flags.
        ServicePointManager.SecurityProtocol = (SecurityProtocolType)ResourceTable.GetInt(284);
    }

    /// <summary>
    /// Being internal, only types in this assembly can derive from the class.
    /// </summary>
    internal PinEventSource() { }

    // ==========================================================
    // ==========================================================    
    #region > public events <

    internal event EventHandler<PinEventArgs> Selected;

    /// <summary>
    /// Unlike Dragged, Moved also carries a name alongside the state and offset.
    /// </summary>
    internal event EventHandler<FeatureEventArgs> Moved;

    internal event EventHandler<PinEventArgs> Hovered;

    internal event EventHandler<PinDraggedEventArgs> Dragged;
    #endregion
    // ==========================================================
    // ==========================================================    
    #region > fire events <


    /// <summary>
    /// invokes <see cref="Selected"/> event handler.
    /// </summary>
    protected internal void RaiseSelected()
    {
        var args = new PinEventArgs();
        // Copying the delegate to a local before the null check means a listener that unsubscribes
        // on another thread between check and call cannot cause a null invocation.
        var handler = this.Selected;
        if (handler == null) return;
        handler(this, args);
    }

    /// <summary>
    /// invokes <see cref="Moved"/> event handler.
    /// </summary>
    protected internal void RaiseMoved(CacheStatus state, int offset, string name)
    {
        // The argument object is filled before the handler check, so it is built even when nobody
        // listens.
        var args = new FeatureEventArgs();
        args.State = state;
        args.Offset = offset;
        args.Name = name;

        var handler = this.Moved;
        if (handler == null) return;
        handler(this, args);
    }

    /// <summary>
    /// invokes <see cref="Hovered"/> event handler.
    /// </summary>
    protected internal void RaiseHovered()
    {
        var args = new PinEventArgs();
        var handler = this.Hovered;
        if (handler == null) return;
        handler(this, args);
    }

    /// <summary>
    /// invokes <see cref="Dragged"/> event handler.
    /// </summary>
    protected internal void RaiseDragged(CacheStatus state, int offset)
    {
        // Dragged gets only a state and an offset; no name is passed, unlike RaiseMoved.
        var args = new PinDraggedEventArgs();
        args.State = state;
        args.Offset = offset;

        var handler = this.Dragged;
        if (handler == null) return;
        handler(this, args);
    }
    #endregion
    // ==========================================================
    // ==========================================================    
    #region > internal abstract members < 

    /// <summary>
    /// Initializes the pin
    /// </summary>
    internal abstract void Initialize();

    /// <summary>
    /// Indicates whether the pin can be moved
    /// </summary>
    internal abstract bool CanMove();

    /// <summary>
    /// Indicates whether the pin can be dragged
    /// </summary>
    internal abstract bool CanDrag();

    /// <summary>
    /// Tells the pin that its overlay was hidden
    /// </summary>
    internal abstract void NotifyOverlayHidden();

    /// <summary>
    /// Releases the pin
    /// </summary>
    internal abstract void Release();
    #endregion
    // ==========================================================
    // ==========================================================    
    #region > internal abstract members properties < 

    /// <summary>
    /// Gets the owner of the pin
    /// </summary>
    internal abstract CacheStatus Owner { get; }

    /// <summary>
    /// Gets the anchor of the pin
    /// </summary>
    internal abstract CacheStatus Anchor { get; }

    /// <summary>
    /// Indicates whether the pin is enabled
    /// </summary>
    internal abstract bool IsEnabled { get; }
    #endregion
    // ==========================================================
    // ==========================================================    
}
