/*
 * Builds entity and attribute context menus in two passes. FillEntityTree walks the model from a
 * root entity and produces a ValueItemList tree, filtered and sorted by an
 * EntityMenuFillerSettings object. ValueItemsToContextMenuItems then turns that tree into nested
 * MenuItems. The settings carry the entity filter, the attribute filter, the sort order and the
 * click handler for leaf items. The two presets select items usable in results or in conditions,
 * and the Use methods return the same instance so callers can chain changes before passing it in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf {
    /// <summary>
    /// <para>Class <b>EntityMenuFillerSettings</b> define params of filling context menu items</para>
    /// </summary>
    public class EntityMenuFillerSettings {

        /// <summary>
        /// Gets or sets a sorting rule when filling context menu items
        /// </summary>
        public XSortOrder Sorting { get; set; }

        /// <summary>
        /// Gets or sets entity filter
        /// </summary>
        public Func<Entity, bool> EntityFilter { get; set; }

        /// <summary>
        /// Gets or sets attribute filter
        /// </summary>
        public Func<EntityAttr, bool> AttributeFilter { get; set; }

        /// <summary>
        /// Use sorting
        /// </summary>
        /// <param name="sorting">Sort order</param>
        /// <returns>Instance itself</returns>
        public EntityMenuFillerSettings UseSorting(XSortOrder sorting) {
            this.Sorting = sorting;
            return this;
        }

        /// <summary>
        /// On menu item click method
        /// </summary>
        public RoutedEventHandler OnMenuItemClickHandler { get; set; }

        /// <summary>
        /// Sets the handler that is attached to leaf (attribute) items only, and returns this
        /// instance for chaining.
        /// </summary>
        public EntityMenuFillerSettings UseMenuItemClickHandler(RoutedEventHandler handler) {
            this.OnMenuItemClickHandler = handler;
            return this;
        }

        /// <summary>
        /// Gets result attribute only
        /// </summary>
        /// <returns>The instance of <b>EntityMenuFillerSettings</b></returns>
        /// <remarks>
        /// <para>
        /// <b>EntityFilter</b> when <seealso cref="Korzh.EasyQuery.Entity.UseInResult"/> is <b>true</b>
        /// </para>
        /// <para>
        /// <b>AttributeFilter</b> when <seealso cref="Korzh.EasyQuery.Entity.UseInResult"/> is <b>true</b>
        /// </para>
        /// </remarks>
        public static EntityMenuFillerSettings GetResultAttributesOnly() {
            // Both presets sort ascending. Callers can override Sorting or the filters afterwards,
            // as SubQueryXElement does with AttributeFilter.
            return new EntityMenuFillerSettings {
                Sorting = XSortOrder.Ascending,
                EntityFilter = (Entity entity) => {
                    return entity.UseInResult;
                },
                AttributeFilter = (EntityAttr attr) => {
                    return attr.UseInResult;
                }
            };
        }

        /// <summary>
        /// Gets conditional attributes
        /// </summary>
        /// <returns>The instance of <b>EntityMenuFillerSettings</b></returns>
        public static EntityMenuFillerSettings GetConditionAttributesOnly() {
            return new EntityMenuFillerSettings {
                Sorting = XSortOrder.Ascending,
                EntityFilter = (Entity entity) => {
                    return entity.UseInConditions;
                },
                AttributeFilter = (EntityAttr attr) => {
                    return attr.UseInConditions;
                }
            };
        }
        
    }

    public static class WpfUtils {
        public static void FillEntityContextMenuItems(Entity parentEntity, ItemCollection menuItems, EntityMenuFillerSettings settings) {
            var items = new ValueItemList();
            FillEntityTree(parentEntity, items, settings);
            ValueItemsToContextMenuItems(items, menuItems, settings.OnMenuItemClickHandler);
        }

        private static void ValueItemsToContextMenuItems(ValueItemList items, ItemCollection menuItems, RoutedEventHandler onMenuItemClickHandler) {
            foreach (var item in items) {
                var newItem = new MenuItem();
                newItem.Tag = item.Value;
                newItem.Header = item.Text;
                menuItems.Add(newItem);
                // Entity items always carry a Children list, possibly empty, so they become
                // submenus without a click handler. Only attribute items, whose Children is null,
                // get the handler.
                if (item.Children != null) {
                    ValueItemsToContextMenuItems(item.Children, newItem.Items, onMenuItemClickHandler);
                } else {
                    newItem.Click += onMenuItemClickHandler;
                }
            }
        }

        public static void FillEntityTree(Entity parentEntity, ValueItemList items, EntityMenuFillerSettings settings) {
            // At every level, sub-entities come before attributes, and each group is sorted on its
            // own: entities by Name, attributes by Caption. Any Sorting other than Ascending or
            // Descending keeps the model order.
            IEnumerable<Entity> subEntities = parentEntity.SubEntities.Where(settings.EntityFilter);

            if (settings.Sorting == XSortOrder.Ascending) {
                subEntities = subEntities.OrderBy(e => e.Name);
            } else if (settings.Sorting == XSortOrder.Descending) {
                subEntities = subEntities.OrderByDescending(e => e.Name);
            }

            foreach (var subEntity in subEntities) {
                // An entity uses its Name as both value and text. It still gets an empty submenu
                // when none of its attributes or sub-entities pass the filters.
                var newItem = new ValueItem(subEntity.Name, subEntity.Name);
                items.Add(newItem);
                newItem.Children = new ValueItemList();
                FillEntityTree(subEntity, newItem.Children, settings);
            }

            IEnumerable<EntityAttr> attrs = parentEntity.Attributes.Where(settings.AttributeFilter);

            if (settings.Sorting == XSortOrder.Ascending) {
                attrs = attrs.OrderBy(e => e.Caption); 
            } else if (settings.Sorting == XSortOrder.Descending) {
                attrs = attrs.OrderByDescending(e => e.Caption);
            }

            foreach (var attr in attrs) {
                // The leaf value is the attribute Id, which menu click handlers read back from
                // MenuItem.Tag.
                var newItem = new ValueItem(attr.Id, attr.Caption);
                items.Add(newItem);
            }
        }
    }
}
