/*
 * Exposes marker interaction and clustering notifications, for each marker style, as ordinary C#
 * events on the layer collection, without storing any subscription itself. Every event has custom
 * add and remove accessors. They hand the caller's RoutedEventHandler straight to the map field's
 * AddHandler or RemoveHandler, together with the routed event identifier that matches that event.
 * The map therefore holds every registration, and whatever raises those routed events reaches the
 * subscriber. Each accessor reads map at the moment it runs, so map must already be assigned
 * before any += or -=, and each add and remove pair must name the same identifier.
 */
using System.Windows;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
	public sealed partial class FeatureLayerCollection : LayerCollection
	{
		// Routed Events

		public event RoutedEventHandler CharPinMouseClick
		{
			// Runs on every += against CharPinMouseClick. The delegate is not kept in any field of
			// this collection, so there is no invocation list here to inspect or clear. Because
			// the event has explicit accessors, C# also forbids invoking CharPinMouseClick
			// directly from inside the class; the only record of the subscription is the one made
			// on map.
			add
			{
				// The map field is dereferenced without a check, so subscribing while it is null
				// throws a NullReferenceException before anything is registered. Example:
				// layers.CharPinMouseClick += OnClick turns into exactly one call,
				// map.AddHandler(CharPinMouseClickEvent, OnClick).
				map.AddHandler(CharPinMouseClickEvent, value);
			}
			// Runs on every -=. It undoes the matching add only because it passes the same
			// CharPinMouseClickEvent identifier and the caller's delegate. Pairing it with any
			// other identifier would target a different registration and leave the original
			// handler attached.
			remove
			{
				// Reads map again at removal time rather than reusing the instance used by add. If
				// map is reassigned between += and -=, RemoveHandler goes to the new map, and the
				// handler stays registered on the old one.
				map.RemoveHandler(CharPinMouseClickEvent, value);
			}
		}

		/// <summary>
		/// Double-click forwards to its own identifier, distinct from the click identifier. A
		/// handler attached through CharPinMouseClick is therefore not registered here, and code
		/// that wants both must subscribe to both events.
		/// </summary>
		public event RoutedEventHandler CharPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(CharPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(CharPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// Each of the three drag events forwards to a separate identifier. A subscriber that
		/// follows a drag through start, movement and end has to attach three handlers. Removing
		/// one of them leaves the other two registered on the map.
		/// </summary>
		public event RoutedEventHandler CharPinDragStart
		{
			add
			{
				map.AddHandler(CharPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(CharPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler CharPinDrag
		{
			add
			{
				map.AddHandler(CharPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(CharPinDragEvent, value);
			}
		}

		/// <summary>
		/// The drag-end accessors use their own identifier just as start and movement do. Detaching
		/// only the start and movement handlers still leaves this one attached to map.
		/// </summary>
		public event RoutedEventHandler CharPinDragEnd
		{
			add
			{
				map.AddHandler(CharPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(CharPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// Clustering begin and end for ClusterableCharPin forward to identifiers separate from
		/// every CharPin identifier above. A handler attached to a CharPin event is not registered
		/// for any ClusterableCharPin event, and the reverse is also true.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinClusteringBegin
		{
			add
			{
				map.AddHandler(ClusterableCharPinClusteringBeginEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinClusteringBeginEvent, value);
			}
		}

		/// <summary>
		/// Begin and end are independent registrations. Code that keeps state between them, such as
		/// a flag set on begin and cleared on end, must subscribe to both. Nothing in this class
		/// ties one to the other or orders them.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinClusteringEnd
		{
			add
			{
				map.AddHandler(ClusterableCharPinClusteringEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinClusteringEndEvent, value);
			}
		}

		/// <summary>
		/// The Cluster-prefixed mouse events use identifiers distinct from the member-level
		/// ClusterableCharPinMouse events further down. Attaching to one never registers for the
		/// other, so each needs its own subscription.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinClusterMouseClick
		{
			add
			{
				map.AddHandler(ClusterableCharPinClusterMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinClusterMouseClickEvent, value);
			}
		}

		/// <summary>
		/// Cluster hover and cluster leave are two separate identifiers. A subscriber that tracks
		/// hover state for clusters must attach to both events and detach from both.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinClusterMouseOver
		{
			add
			{
				map.AddHandler(ClusterableCharPinClusterMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinClusterMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableCharPinClusterMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableCharPinClusterMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinClusterMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// From here, the over, leave, click, double-click and drag set repeats for individual
		/// ClusterableCharPin markers. The wiring is identical to the CharPin accessors, and each
		/// event differs only in the identifier it passes to map.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinMouseOver
		{
			add
			{
				map.AddHandler(ClusterableCharPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinMouseOverEvent, value);
			}
		}

		/// <summary>
		/// The identifier here must differ from the one for ClusterableCharPinMouseOver. If two
		/// events shared an identifier, a handler added through one could be removed through the
		/// other.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableCharPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinMouseLeaveEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableCharPinMouseClick
		{
			add
			{
				map.AddHandler(ClusterableCharPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableCharPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(ClusterableCharPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// As with CharPin, the three ClusterableCharPin drag events need three handlers for a full
		/// drag. Each handler is removed only by -= on the same event with the same delegate.
		/// </summary>
		public event RoutedEventHandler ClusterableCharPinDragStart
		{
			add
			{
				map.AddHandler(ClusterableCharPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableCharPinDrag
		{
			add
			{
				map.AddHandler(ClusterableCharPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinDragEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableCharPinDragEnd
		{
			add
			{
				map.AddHandler(ClusterableCharPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableCharPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// DotPin starts another style with the same one-identifier-per-event pattern. When a new
		/// event is added for any style, both of its accessors must be edited together, because the
		/// compiler does not catch an add and a remove that name different identifiers.
		/// </summary>
		public event RoutedEventHandler DotPinMouseOver
		{
			add
			{
				// Example: layers.DotPinMouseOver += OnOver becomes
				// map.AddHandler(DotPinMouseOverEvent, OnOver), and a later layers.DotPinMouseOver
				// -= OnOver becomes map.RemoveHandler(DotPinMouseOverEvent, OnOver). No other
				// state in the collection changes.
				map.AddHandler(DotPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinMouseOverEvent, value);
			}
		}

		/// <summary>
		/// Mouse-over and mouse-leave are independent subscriptions. Hover-tracking code needs
		/// both, since this class does nothing to link the two.
		/// </summary>
		public event RoutedEventHandler DotPinMouseLeave
		{
			add
			{
				map.AddHandler(DotPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// DotPin click and double-click identifiers are distinct. Subscribing only to click does
		/// not register anything for double-click.
		/// </summary>
		public event RoutedEventHandler DotPinMouseClick
		{
			add
			{
				map.AddHandler(DotPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler DotPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(DotPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// The DotPin drag start, movement and end events each map to their own identifier, in the
		/// same way as the CharPin and ClusterableCharPin drag events.
		/// </summary>
		public event RoutedEventHandler DotPinDragStart
		{
			add
			{
				map.AddHandler(DotPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler DotPinDrag
		{
			add
			{
				map.AddHandler(DotPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinDragEvent, value);
			}
		}

		public event RoutedEventHandler DotPinDragEnd
		{
			add
			{
				map.AddHandler(DotPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(DotPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// ClusterableDotPin clustering notifications are registered on the same map object as
		/// every other style. One map instance therefore holds handlers for all styles at once, and
		/// they are told apart only by their identifiers.
		/// </summary>
		public event RoutedEventHandler ClusterableDotPinClusteringBegin
		{
			add
			{
				map.AddHandler(ClusterableDotPinClusteringBeginEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinClusteringBeginEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinClusteringEnd
		{
			add
			{
				map.AddHandler(ClusterableDotPinClusteringEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinClusteringEndEvent, value);
			}
		}

		/// <summary>
		/// Cluster-level mouse events for ClusterableDotPin are kept separate from the member-level
		/// ones that follow. Attaching to one never registers for the other.
		/// </summary>
		public event RoutedEventHandler ClusterableDotPinClusterMouseClick
		{
			add
			{
				map.AddHandler(ClusterableDotPinClusterMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinClusterMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinClusterMouseOver
		{
			add
			{
				map.AddHandler(ClusterableDotPinClusterMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinClusterMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinClusterMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableDotPinClusterMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinClusterMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// The member-level ClusterableDotPin events that begin here repeat the DotPin set with
		/// their own identifiers. Handlers on DotPin events are not registered for them.
		/// </summary>
		public event RoutedEventHandler ClusterableDotPinMouseOver
		{
			add
			{
				map.AddHandler(ClusterableDotPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableDotPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinMouseLeaveEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinMouseClick
		{
			add
			{
				map.AddHandler(ClusterableDotPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(ClusterableDotPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// The ClusterableDotPin drag trio needs three separate subscriptions, and each is detached
		/// only through its own event.
		/// </summary>
		public event RoutedEventHandler ClusterableDotPinDragStart
		{
			add
			{
				map.AddHandler(ClusterableDotPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinDrag
		{
			add
			{
				map.AddHandler(ClusterableDotPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinDragEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableDotPinDragEnd
		{
			add
			{
				map.AddHandler(ClusterableDotPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableDotPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// IconPin repeats the DotPin layout: over, leave, click, double-click and a drag trio.
		/// Each event forwards unchanged to map with its own identifier.
		/// </summary>
		public event RoutedEventHandler IconPinMouseOver
		{
			add
			{
				// No filtering, wrapping or copying of the delegate happens before it reaches map.
				// The handler map receives is the exact instance the caller passed to +=, which is
				// what lets RemoveHandler find it later.
				map.AddHandler(IconPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler IconPinMouseLeave
		{
			add
			{
				map.AddHandler(IconPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinMouseLeaveEvent, value);
			}
		}

		public event RoutedEventHandler IconPinMouseClick
		{
			add
			{
				map.AddHandler(IconPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler IconPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(IconPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// Separate identifiers for IconPin drag start, movement and end mean a handler attached to
		/// one drag event is never registered for another.
		/// </summary>
		public event RoutedEventHandler IconPinDragStart
		{
			add
			{
				map.AddHandler(IconPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler IconPinDrag
		{
			add
			{
				map.AddHandler(IconPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinDragEvent, value);
			}
		}

		public event RoutedEventHandler IconPinDragEnd
		{
			add
			{
				map.AddHandler(IconPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(IconPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// ClusterableIconPin clustering begin and end forward to their own identifiers. Code that
		/// reacts to clustering for several styles must subscribe to the Clustering events of each
		/// style separately.
		/// </summary>
		public event RoutedEventHandler ClusterableIconPinClusteringBegin
		{
			add
			{
				map.AddHandler(ClusterableIconPinClusteringBeginEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinClusteringBeginEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinClusteringEnd
		{
			add
			{
				map.AddHandler(ClusterableIconPinClusteringEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinClusteringEndEvent, value);
			}
		}

		/// <summary>
		/// The Cluster-prefixed ClusterableIconPin mouse events are separate from the member-level
		/// ClusterableIconPinMouse events below.
		/// </summary>
		public event RoutedEventHandler ClusterableIconPinClusterMouseClick
		{
			add
			{
				map.AddHandler(ClusterableIconPinClusterMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinClusterMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinClusterMouseOver
		{
			add
			{
				map.AddHandler(ClusterableIconPinClusterMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinClusterMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinClusterMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableIconPinClusterMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinClusterMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// Member-level events for individual ClusterableIconPin markers start here, wired exactly
		/// like the IconPin set but with their own identifiers.
		/// </summary>
		public event RoutedEventHandler ClusterableIconPinMouseOver
		{
			add
			{
				map.AddHandler(ClusterableIconPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableIconPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinMouseLeaveEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinMouseClick
		{
			add
			{
				map.AddHandler(ClusterableIconPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(ClusterableIconPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// The ClusterableIconPin drag events each require their own subscription and their own -=
		/// to detach.
		/// </summary>
		public event RoutedEventHandler ClusterableIconPinDragStart
		{
			add
			{
				map.AddHandler(ClusterableIconPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinDrag
		{
			add
			{
				map.AddHandler(ClusterableIconPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinDragEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableIconPinDragEnd
		{
			add
			{
				map.AddHandler(ClusterableIconPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableIconPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// TextPin follows the same pattern as the other styles: every accessor is a single call on
		/// map with a TextPin-specific identifier.
		/// </summary>
		public event RoutedEventHandler TextPinMouseOver
		{
			add
			{
				map.AddHandler(TextPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler TextPinMouseLeave
		{
			add
			{
				map.AddHandler(TextPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// Click for TextPin is its own identifier. A handler here is not registered for
		/// TextPinMouseDoubleClick, which follows.
		/// </summary>
		public event RoutedEventHandler TextPinMouseClick
		{
			add
			{
				map.AddHandler(TextPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler TextPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(TextPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// The TextPin drag trio, like the others, needs three handlers for a full drag.
		/// </summary>
		public event RoutedEventHandler TextPinDragStart
		{
			add
			{
				map.AddHandler(TextPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler TextPinDrag
		{
			add
			{
				map.AddHandler(TextPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinDragEvent, value);
			}
		}

		public event RoutedEventHandler TextPinDragEnd
		{
			add
			{
				map.AddHandler(TextPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(TextPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// ClusterableTextPin clustering begin and end forward to their own identifiers and share
		/// nothing with the TextPin registrations.
		/// </summary>
		public event RoutedEventHandler ClusterableTextPinClusteringBegin
		{
			add
			{
				map.AddHandler(ClusterableTextPinClusteringBeginEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinClusteringBeginEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinClusteringEnd
		{
			add
			{
				map.AddHandler(ClusterableTextPinClusteringEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinClusteringEndEvent, value);
			}
		}

		/// <summary>
		/// The Cluster-prefixed ClusterableTextPin mouse events stay separate from the member-level
		/// ClusterableTextPinMouse events that follow.
		/// </summary>
		public event RoutedEventHandler ClusterableTextPinClusterMouseClick
		{
			add
			{
				map.AddHandler(ClusterableTextPinClusterMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinClusterMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinClusterMouseOver
		{
			add
			{
				map.AddHandler(ClusterableTextPinClusterMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinClusterMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinClusterMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableTextPinClusterMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinClusterMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// Member-level ClusterableTextPin events start here. Each is forwarded to map with its own
		/// identifier, and none shares a registration with the TextPin events above.
		/// </summary>
		public event RoutedEventHandler ClusterableTextPinMouseOver
		{
			add
			{
				map.AddHandler(ClusterableTextPinMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinMouseLeave
		{
			add
			{
				map.AddHandler(ClusterableTextPinMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinMouseLeaveEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinMouseClick
		{
			add
			{
				map.AddHandler(ClusterableTextPinMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinMouseDoubleClick
		{
			add
			{
				map.AddHandler(ClusterableTextPinMouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinMouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// Each ClusterableTextPin drag event is registered and removed on its own identifier.
		/// </summary>
		public event RoutedEventHandler ClusterableTextPinDragStart
		{
			add
			{
				map.AddHandler(ClusterableTextPinDragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinDragStartEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinDrag
		{
			add
			{
				map.AddHandler(ClusterableTextPinDragEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinDragEvent, value);
			}
		}

		public event RoutedEventHandler ClusterableTextPinDragEnd
		{
			add
			{
				map.AddHandler(ClusterableTextPinDragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterableTextPinDragEndEvent, value);
			}
		}

		/// <summary>
		/// Pin1 repeats the over, leave, click, double-click and drag layout. Its identifiers are
		/// as distinct from the other styles as theirs are from each other.
		/// </summary>
		public event RoutedEventHandler Pin1MouseOver
		{
			add
			{
				map.AddHandler(Pin1MouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1MouseOverEvent, value);
			}
		}

		public event RoutedEventHandler Pin1MouseLeave
		{
			add
			{
				map.AddHandler(Pin1MouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1MouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// Example: Pin1MouseClick += h followed by Pin1MouseDoubleClick += h makes two separate
		/// registrations of the same delegate on map. Detaching h from one event leaves it attached
		/// to the other.
		/// </summary>
		public event RoutedEventHandler Pin1MouseClick
		{
			add
			{
				map.AddHandler(Pin1MouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1MouseClickEvent, value);
			}
		}

		public event RoutedEventHandler Pin1MouseDoubleClick
		{
			add
			{
				map.AddHandler(Pin1MouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1MouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// The Pin1 drag start, movement and end events need three subscriptions to follow a whole
		/// drag.
		/// </summary>
		public event RoutedEventHandler Pin1DragStart
		{
			add
			{
				map.AddHandler(Pin1DragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1DragStartEvent, value);
			}
		}

		public event RoutedEventHandler Pin1Drag
		{
			add
			{
				map.AddHandler(Pin1DragEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1DragEvent, value);
			}
		}

		public event RoutedEventHandler Pin1DragEnd
		{
			add
			{
				map.AddHandler(Pin1DragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin1DragEndEvent, value);
			}
		}

		/// <summary>
		/// ClusterablePin1 clustering begin and end are registered on map under identifiers
		/// separate from every Pin1 event.
		/// </summary>
		public event RoutedEventHandler ClusterablePin1ClusteringBegin
		{
			add
			{
				map.AddHandler(ClusterablePin1ClusteringBeginEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1ClusteringBeginEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1ClusteringEnd
		{
			add
			{
				map.AddHandler(ClusterablePin1ClusteringEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1ClusteringEndEvent, value);
			}
		}

		/// <summary>
		/// The Cluster-prefixed ClusterablePin1 mouse events are distinct from the member-level
		/// ClusterablePin1Mouse events below. Each needs its own subscription.
		/// </summary>
		public event RoutedEventHandler ClusterablePin1ClusterMouseClick
		{
			add
			{
				map.AddHandler(ClusterablePin1ClusterMouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1ClusterMouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1ClusterMouseOver
		{
			add
			{
				map.AddHandler(ClusterablePin1ClusterMouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1ClusterMouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1ClusterMouseLeave
		{
			add
			{
				map.AddHandler(ClusterablePin1ClusterMouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1ClusterMouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// Member-level ClusterablePin1 events start here, wired like the Pin1 set with their own
		/// identifiers.
		/// </summary>
		public event RoutedEventHandler ClusterablePin1MouseOver
		{
			add
			{
				map.AddHandler(ClusterablePin1MouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1MouseOverEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1MouseLeave
		{
			add
			{
				map.AddHandler(ClusterablePin1MouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1MouseLeaveEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1MouseClick
		{
			add
			{
				map.AddHandler(ClusterablePin1MouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1MouseClickEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1MouseDoubleClick
		{
			add
			{
				map.AddHandler(ClusterablePin1MouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1MouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// Each ClusterablePin1 drag event is subscribed and detached independently through its own
		/// identifier.
		/// </summary>
		public event RoutedEventHandler ClusterablePin1DragStart
		{
			add
			{
				map.AddHandler(ClusterablePin1DragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1DragStartEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1Drag
		{
			add
			{
				map.AddHandler(ClusterablePin1DragEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1DragEvent, value);
			}
		}

		public event RoutedEventHandler ClusterablePin1DragEnd
		{
			add
			{
				map.AddHandler(ClusterablePin1DragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(ClusterablePin1DragEndEvent, value);
			}
		}

		/// <summary>
		/// Pin2 follows the same layout as Pin1, with separate identifiers. A handler attached
		/// through a Pin1 event is not registered for the matching Pin2 event.
		/// </summary>
		public event RoutedEventHandler Pin2MouseOver
		{
			add
			{
				map.AddHandler(Pin2MouseOverEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2MouseOverEvent, value);
			}
		}

		public event RoutedEventHandler Pin2MouseLeave
		{
			add
			{
				map.AddHandler(Pin2MouseLeaveEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2MouseLeaveEvent, value);
			}
		}

		/// <summary>
		/// Pin2 click and double-click are two registrations, so subscribing to one does not
		/// register for the other.
		/// </summary>
		public event RoutedEventHandler Pin2MouseClick
		{
			add
			{
				map.AddHandler(Pin2MouseClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2MouseClickEvent, value);
			}
		}

		public event RoutedEventHandler Pin2MouseDoubleClick
		{
			add
			{
				map.AddHandler(Pin2MouseDoubleClickEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2MouseDoubleClickEvent, value);
			}
		}

		/// <summary>
		/// The Pin2 drag trio uses three identifiers, one for each of start, movement and end.
		/// </summary>
		public event RoutedEventHandler Pin2DragStart
		{
			add
			{
				map.AddHandler(Pin2DragStartEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2DragStartEvent, value);
			}
		}

		public event RoutedEventHandler Pin2Drag
		{
			add
			{
				map.AddHandler(Pin2DragEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2DragEvent, value);
			}
		}

		public event RoutedEventHandler Pin2DragEnd
		{
			add
			{
				map.AddHandler(Pin2DragEndEvent, value);
			}
			remove
			{
				map.RemoveHandler(Pin2DragEndEvent, value);
			}
		}

		/// <summary>
		/// Clustering begin for ClusterablePin2 forwards to its own identifier, separate from every
		/// Pin2 event.
		/// </summary>
		public event RoutedEventHandler ClusterablePin2ClusteringBegin
		{
			add
			{
				// Like every add accessor here, this throws a NullReferenceException if map is
				// null when += runs.
				map.AddHandler(ClusterablePin2ClusteringBeginEvent, value);
			}
			remove
			{
				// This removal passes the same identifier as the add above, so a -= with the
				// delegate used for += detaches that exact registration from whichever map the
				// field holds at that moment.
				map.RemoveHandler(ClusterablePin2ClusteringBeginEvent, value);
			}
		}
	}
}
