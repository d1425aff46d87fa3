/*
 * Lays item containers out on a Canvas panel. Each visible container with a size goes, in item
 * order, into the highest free spot wide enough for it, and is positioned through its Margin. Free
 * space is kept as a skyline: a list of {x1, x2, y} segments, each meaning the column range x1..x2
 * is filled down to depth y. Each placement picks a segment, then removes, trims and merges the
 * segments under the new item's footprint. Item, size, visibility and generator-status changes all
 * lead to DoUpdate, either directly or through a 50 ms one-shot timer that exists only between
 * Loaded and Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CalroNia.Wpf.Controls
{
    public class MasonryItemsControl : ItemsControl
    {
        /// <summary>
        /// Added to each item's width and height before packing, so it shows as a gap to the right
        /// of and below every item, including the last column and row.
        /// </summary>
        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register("Spacing", typeof(int), typeof(MasonryItemsControl));
        /// <summary>
        /// A change copies the value into Width (see DesiredWidthPropertyChanged); nothing copies
        /// Width back into this property.
        /// </summary>
        public static readonly DependencyProperty DesiredWidthProperty =
            DependencyProperty.Register("DesiredWidth", typeof(double), typeof(MasonryItemsControl), new FrameworkPropertyMetadata(DesiredWidthPropertyChanged));

        public MasonryItemsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));          // seems to work without all the margin stuff..
            // While the control is hidden, every container reports IsVisible false and is skipped
            // by the packing pass, so the pass runs again once the control becomes visible.
            IsVisibleChanged += (o, e) => { if (IsVisible) DoUpdate(); };
            // Once the generator has produced containers, each one is hooked for size changes, or
            // first for its Loaded event; this is what starts layout for generated items.
            ItemContainerGenerator.StatusChanged += (o, e) =>
            {
                if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    foreach (var item in Items)
                    {
                        HandleUpdate(ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement);
                    }
                }
            };
            Unloaded += MasonryItemsControl_Unloaded;
            Loaded += MasonryItemsControl_Loaded;
        }

        public int Spacing { get => (int)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
        public double DesiredWidth { get => (double)GetValue(DesiredWidthProperty); set => SetValue(DesiredWidthProperty, value); }

        /// <summary>
        /// Queues one packing pass on the application dispatcher instead of running it at once, so
        /// it also works when called from the timer's thread. Containers are visited in Items
        /// order, so item order, not size, decides placement.
        /// </summary>
        void DoUpdate()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var drawArea = new List<int[]>();                                                               // x1, x2, y (the smaller x1, the smaller y..)

                // Starts with one segment spanning the full width at depth 0. If ActualWidth is
                // still 0, the first item removes this segment, and every later item falls back to
                // x=0 under the previous one, giving a single column.
                drawArea.Add(new int[] { 0, (int)ActualWidth, 0 });
                int width = 0, height = 0;

                foreach (var item in Items)
                {
                    var e = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

                    if (e == null || !e.IsVisible || e.ActualWidth == 0 || e.ActualHeight == 0)                                                       // any items unable to be laid out are discarded
                    {
                        continue;
                    }

                    // Sizes round up, so an item 99.7 pixels wide counts as 100 plus Spacing.
                    var size = new int[] { (int)Math.Ceiling(e.ActualWidth) + Spacing, (int)Math.Ceiling(e.ActualHeight) + Spacing };      // because max width already = constraint width

                    // Ends as the widest padded item and becomes MinWidth, so the control can't
                    // get narrower than one item.
                    if (width < size[0])
                    {
                        width = size[0];
                    }

                    // Worked example with ActualWidth 300 and Spacing 10: a 100x50 item becomes
                    // 110x60 and lands at (0,0), leaving {0,110,60} and {110,300,0}. A 100x30 item
                    // (110x40) then lands at (110,0). A third 100x20 item (110x30) skips the
                    // 80-wide {220,300,0} and lands at (110,40).
                    var point = GetAttachPoint(drawArea, size[0]);
                    drawArea = UpdateAttachArea(drawArea, point, size);

                    height = Math.Max(height, point[1] + size[1]);

                    // The margin is written only when it is off by more than one pixel, so passes
                    // that land on the same spot don't reassign Margin and start layout again.
                    if (Math.Abs(e.Margin.Left - point[0]) > 1 || Math.Abs(e.Margin.Top - point[1]) > 1)           // don't force if size changed or it doesnt matter
                    {
                        SetPosition(e, point[1], point[0]);
                    }
                }

                // Height is set explicitly because a Canvas panel measures to zero size and would
                // otherwise give the control no vertical space for the positioned items.
                MinWidth = width;
                Height = height;

            }), Array.Empty<object>());
        }

        /// <summary>
        /// Forces a relayout.
        /// </summary>
        internal void Update()
        {
            // Restarting the one-shot timer merges a burst of calls into a single DoUpdate 50 ms
            // after the last call. Before Loaded and after Unloaded there is no timer, and the
            // call does nothing.
            if (_updateTimer != null)
            {
                _updateTimer.Stop();
                _updateTimer.Start();
            }
        }

        /// <summary>
        /// Requires a child declared as content to be a FrameworkElement, otherwise it throws.
        /// Such a child is its own container, so the value itself goes to the base.
        /// </summary>
        protected override void AddChild(object value)
        {
            if (!(value is FrameworkElement))
            {
                throw new InvalidDataException("Child has to derive from FrameworkElement.");
            }

            base.AddChild(value);
        }

        protected virtual void HandleChildDesiredSizeChanged(UIElement child)
        {
            HandleUpdate(child as FrameworkElement);
        }

        protected virtual void HandleRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            Update();
        }

        /// <summary>
        /// Null is ignored, which covers items whose container is not generated yet. An unloaded
        /// container is hooked on Loaded; removing the handler before adding it keeps a single
        /// Loaded handler however often this is called.
        /// </summary>
        protected void HandleUpdate(FrameworkElement element)
        {
            if (element != null)
            {
                if (element.IsLoaded)
                {
                    UpdateElement(element);
                }
                else
                {
                    element.Loaded -= Element_Loaded;
                    element.Loaded += Element_Loaded;
                }
            }
        }

        /// <summary>
        /// The handler unsubscribes itself first, so it runs once per container.
        /// </summary>
        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                element.Loaded -= Element_Loaded;
                UpdateElement(element);
            }
        }

        /// <summary>
        /// With the weak event manager, the element's SizeChanged doesn't keep a strong reference
        /// to this control. Removing first leaves a single subscription when an element is handled
        /// again. Ends with a debounced pass so the newly hooked element gets placed.
        /// </summary>
        private void UpdateElement(FrameworkElement element)
        {
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(element, "SizeChanged", ElementSizeChanged);
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(element, "SizeChanged", ElementSizeChanged);
            Update();
        }

        /// <summary>
        /// Size changes skip the timer and queue a pass at once.
        /// </summary>
        private void ElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoUpdate();
        }

        protected override void OnChildDesiredSizeChanged(UIElement child)
        {
            base.OnChildDesiredSizeChanged(child);
            HandleChildDesiredSizeChanged(child);
        }

        /// <summary>
        /// Queues a pass for the existing containers, then hooks each again. New items whose
        /// containers aren't generated yet give null here and are picked up by the generator
        /// StatusChanged handler.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            DoUpdate();

            foreach (var item in Items)
            {
                HandleUpdate(ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            HandleRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Zeroes the right and bottom margins, replacing any margin already on the container.
        /// Inside the Canvas panel, the left and top margins offset the element from the panel's
        /// origin.
        /// </summary>
        protected virtual void SetPosition(FrameworkElement element, int newTop, int newLeft)
        {
            if (element != null)
            {
                element.Margin = new Thickness(newLeft, newTop, 0, 0);
            }
        }

        /// <summary>
        /// Returns {x, y} for the item's top-left corner: the first segment, shallowest then
        /// leftmost, that is at least width wide. Segments at the deepest level are never tried, so
        /// an item that fits nowhere shallower goes to x=0 at the deepest depth. Sorts the list it
        /// is given in place.
        /// </summary>
        private int[] GetAttachPoint(List<int[]> mtx, int width)
        {
            mtx.Sort(MatrixSortDepth);                          // ensure sorted by depth

            var maxHeight = mtx[mtx.Count - 1][2];              // worst case, place at end

            for (int i = 0, l = mtx.Count; i < l; i++)
            {
                if (mtx[i][2] >= maxHeight)                     // cant possibly be better than the worst case
                {
                    break;
                }

                var areaWidth = mtx[i][1] - mtx[i][0];          // if area can fit

                if (areaWidth >= width)
                {
                    return new int[] { mtx[i][0], mtx[i][2] };  // new point
                }
            }

            return new int[] { 0, maxHeight };                  // failure default.
        }

        /// <summary>
        /// Appends the cell, orders by x1, and merges neighbours whose edges touch and whose depths
        /// match; {0,110,60} and {110,220,60} become {0,220,60}. Merging widens the kept array in
        /// place, so arrays from mtx are shared with the result.
        /// </summary>
        private List<int[]> MatrixJoin(List<int[]> mtx, int[] cell)                             // joins any x areas with the same depth                 
        {
            mtx.Add(cell);
            mtx.Sort(MatrixSortX);                                                              // ensure sorted low to high on x axis

            var result = new List<int[]>();

            for (int i = 0, l = mtx.Count; i < l; i++)
            {
                if (result.Count > 0 && result[result.Count - 1][1] == mtx[i][0] && result[result.Count - 1][2] == mtx[i][2])
                {
                    result[result.Count - 1][1] = mtx[i][1];
                }
                else
                {
                    result.Add(mtx[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Orders by depth, then by x1 on ties, so index 0 is the shallowest, leftmost segment and
        /// the last entry is the deepest.
        /// </summary>
        private int MatrixSortDepth(int[] a, int[] b)
        {
            return a[2] != b[2] ? a[2] < b[2] ? -1 : 1 : a[0].CompareTo(b[0]);                 // lowest depth, then leftmost x
        }

        private int MatrixSortX(int[] a, int[] b)
        {
            return a[0].CompareTo(b[0]);                                                        // sort lowest x first
        }

        /// <summary>
        /// If a's left edge lies inside b, it moves to b's right edge; otherwise, if a's right edge
        /// lies inside b, it moves to b's left edge. Only one side is cut. For example, a
        /// {110,300,0} with b {110,220,40} becomes {220,300,0}. The array a is changed in place and
        /// returned.
        /// </summary>
        private int[] MatrixTrimWidth(int[] a, int[] b)
        {
            if ((a[0] >= b[0] && a[0] < b[1]) || (a[1] >= b[0] && a[1] < b[1]))               // overlapping
            {
                if (a[0] >= b[0] && a[0] < b[1])
                {
                    a[0] = b[1];                                                                // move x1 to the right
                }
                else
                {
                    a[1] = b[0];                                                                // trim to left
                }
            }

            return a;
        }

        /// <summary>
        /// Records the placed item's footprint as a new segment at its bottom edge (point y plus
        /// padded height). It then drops the segments whose x range lies inside that footprint,
        /// trims the rest and merges.
        /// </summary>
        private List<int[]> UpdateAttachArea(List<int[]> mtx, int[] point, int[] size)
        {
            mtx.Sort(MatrixSortDepth);

            var attachment = new int[] { point[0], point[0] + size[0], point[1] + size[1] };

            // l is fixed before any removal, so the guard below skips indices past the shrunken
            // list. The i-- makes the loop look again at the slot a removal shifted into.
            for (int i = 0, l = mtx.Count; i < l; i++)
            {
                if (mtx.Count - 1 >= i)
                {
                    if (attachment[0] <= mtx[i][0] && mtx[i][1] <= attachment[1])              // remove any areas contained by attachment
                    {
                        mtx.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        mtx[i] = MatrixTrimWidth(mtx[i], attachment);                           // trim overlaps with the new attachment
                    }
                }
            }

            return MatrixJoin(mtx, attachment);                                                 // join areas and return
        }

        public static void DesiredWidthPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var s = sender as MasonryItemsControl;
            if (s != null)
            {
                s.Width = s.DesiredWidth;                                                       // so can be bound two ways
            }
        }

        /// <summary>
        /// One-shot 50 ms timer used by Update. It raises Elapsed on a thread-pool thread, which is
        /// why DoUpdate marshals its work to the dispatcher. Null outside the span from Loaded to
        /// Unloaded.
        /// </summary>
        private System.Timers.Timer _updateTimer;

        /// <summary>
        /// Disposing and nulling the timer turns later Update calls into no-ops until the control
        /// is loaded again.
        /// </summary>
        private void MasonryItemsControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_updateTimer != null)
            {
                _updateTimer.Elapsed -= UpdateTimer_Elapsed;
                _updateTimer.Dispose();
                _updateTimer = null;
            }
        }

        /// <summary>
        /// Replaces any timer left from an earlier Loaded, so a repeated Loaded doesn't leave two
        /// timers firing. AutoReset false makes each Start fire exactly once.
        /// </summary>
        private void MasonryItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_updateTimer != null)
            {
                _updateTimer.Elapsed -= UpdateTimer_Elapsed;
                _updateTimer.Dispose();
                _updateTimer = null;
            }

            _updateTimer = new System.Timers.Timer(50) { AutoReset = false };
            _updateTimer.Elapsed += UpdateTimer_Elapsed;
        }

        private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DoUpdate();
        }
    }
}
