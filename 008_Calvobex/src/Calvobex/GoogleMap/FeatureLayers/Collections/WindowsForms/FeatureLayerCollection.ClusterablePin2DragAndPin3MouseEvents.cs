/*
 * Exposes the collection's public pin events: dragging and drag end for a clusterable pin, and the
 * pointer moving over, leaving or clicking pin3. Each event's add and remove accessors only
 * forward subscriptions to a matching handler member, so whatever raises these events reads those
 * members.
 */
#region Directives

using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Linq;
using System.Windows.Forms;

#endregion Directives

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// Represents a collection of feature layers.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Public Events

        /// <summary>
        /// Occurs when a clusterable pin is being dragged.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs>
            ClusterablePin2Drag
        {
            // Delegate addition appends the handler, so subscribing the same method twice makes it
            // run twice per drag, while adding null leaves the handler unchanged.
            add { PinDragHandler += value; }
            remove { PinDragHandler -= value; }
        }

        /// <summary>
        /// Occurs when the dragging of a clusterable pin has ended.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs>
            ClusterablePin2DragEnd
        {
            add { PinDragEndHandler += value; }
            // Subtraction removes only the last matching occurrence, and removing a handler that
            // was never added changes nothing.
            remove { PinDragEndHandler -= value; }
        }

        /// <summary>
        /// Occurs when the mouse pointer moves over pin3.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs>
            Pin3MouseOver
        {
            add { Pin3MouseOverHandler += value; }
            remove { Pin3MouseOverHandler -= value; }
        }

        /// <summary>
        /// Occurs when the mouse pointer moves away from pin3.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs>
            Pin3MouseLeave
        {
            add { Pin3MouseLeaveHandler += value; }
            remove { Pin3MouseLeaveHandler -= value; }
        }

        /// <summary>
        /// Occurs when the user clicks the mouse while it is over pin3.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs>
            Pin3MouseClick
        {
            // Clicks use their own handler and event args, apart from mouse-over and leave, so
            // subscribers here receive only clicks.
            add { Pin3MouseClickHandler += value; }
            remove { Pin3MouseClickHandler -= value; }
        }

        #endregion Public Events
    }
}
