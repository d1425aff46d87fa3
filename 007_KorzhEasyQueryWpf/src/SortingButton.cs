/*
 * Button element of a sorting row whose click opens a menu for setting the direction, moving the
 * column within the parent query's sorted columns, and dropping it from sorting. The menu is built
 * once the template supplies PART_Button; without that part nothing is attached. Direction and
 * move items raise ValueChanged so the enclosing row can refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EasyData;

namespace Korzh.EasyQuery.Wpf
{
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class SortingButton : XElement
    {

        private Button button;

        /// <summary>
        /// Column the menu acts on; set at construction and never replaced.
        /// </summary>
        private QueryColumn column;

        
        static SortingButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SortingButton), new FrameworkPropertyMetadata(typeof(SortingButton)));
        }

        public SortingButton(QueryColumn column)
        {
            this.column = column;
        }

        /// <summary>
        /// Template parts exist only after the template is applied, so wiring happens here.
        /// </summary>
        public override void OnApplyTemplate()
        { 
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        void AttachToVisualTree()
        {
            this.button = this.GetTemplateChild("PART_Button") as Button;

            if (this.button != null)
            {
                AddContextMenuItems();
                button.Click += OnButtonClick;
            }
        }

        private void AddContextMenuItems()
        {
            button.ContextMenu = new ContextMenu();

            var item = new MenuItem() { Header = QueryPanel.Texts.Get("CmdAscending") };
            item.Click += (o, e) => {
                column.Sorting = SortDirection.Ascending;
                RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
            };
            button.ContextMenu.Items.Add(item);

            item = new MenuItem() { Header = QueryPanel.Texts.Get("CmdDescending") };
            item.Click += (o, e) => {
                column.Sorting = SortDirection.Descending;
                RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
            };
            button.ContextMenu.Items.Add(item);

            item = new MenuItem() { Header = QueryPanel.Texts.Get("CmdMoveUp") };
            item.Click += (o, e) => {
                // Shifts the column one place toward the start of SortedColumns, then announces
                // the change.
                var index = column.ParentQuery.SortedColumns.IndexOf(column);
                column.ParentQuery.SortedColumns.Move(index, index - 1);
                RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
            };
            button.ContextMenu.Items.Add(item);

            item = new MenuItem() { Header = QueryPanel.Texts.Get("CmdMoveDown") };
            item.Click += (o, e) => {
                // Shifts the column one place toward the end of SortedColumns, then announces the
                // change.
                var index = column.ParentQuery.SortedColumns.IndexOf(column);
                column.ParentQuery.SortedColumns.Move(index, index + 1);
                RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
            };
            button.ContextMenu.Items.Add(item);


            // Columns that exist only for sorting are removed from their parent entirely; other
            // columns keep their place in the query and just get SortDirection.None.
            if (column.IsJustSorting)
            {
                item = new MenuItem() { Header = QueryPanel.Texts.Get("CmdDeleteColumn") };
                item.Click += (o, e) =>
                {
                    column.Parent.Remove(column);
                };
                button.ContextMenu.Items.Add(item);
            }
            else
            {
                item = new MenuItem() { Header = QueryPanel.Texts.Get("CmdNotSorted") };
                item.Click += (o, e) =>
                {
                    column.Sorting = SortDirection.None;
                };
                button.ContextMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// The menu opens on a left click, placed below the button.
        /// </summary>
        void OnButtonClick(object sender, RoutedEventArgs e)
        {
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.OpenWithCaution();
        }
    }
}
