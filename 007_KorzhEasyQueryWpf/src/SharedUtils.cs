/*
 * Turns a data model's entity tree into nested ValueItemList menus for result columns, conditions
 * or sorting, chosen by the UseInResult, UseInConditions or UseInSorting flag. Each Create method
 * starts at EntityRoot and recurses. Attributes become leaf items keyed by Id and showing Caption;
 * sub-entities become branch items holding their children. The class also filters such lists by
 * text, builds EntityTreeNode trees over every attribute, and fills placeholders in attribute
 * captions.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using EasyData;
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf
{
    internal static class SharedUtils
    {
        public static ValueItemList CreateQCValueItemsFromDataModel(DataModel model)
        {
            ValueItemList items = new ValueItemList();
            FillQCValueItemList(model.EntityRoot, items);
            return items;
        }

        /// <summary>
        /// Attributes are listed before sub-entities. A flagged sub-entity is still dropped when no
        /// attribute at any depth below it qualifies. Example: a sub-entity with UseInResult true
        /// whose attributes all have it false yields no branch item.
        /// </summary>
        private static void FillQCValueItemList(Entity entity, ValueItemList items)
        {
            foreach (var attr in entity.Attributes.Where(a => a.UseInResult))
            {
                ValueItem itm = new ValueItem(attr.Id, attr.Caption);
                items.Add(itm);
            }

            foreach (var subEntity in entity.SubEntities.Where(e => e.UseInResult && !e.IsEmpty))
            {
                // The branch is built from the entity name alone, so it carries no attribute id.
                ValueItem itm = new ValueItem(subEntity.Name);
                itm.Children = new ValueItemList();
                FillQCValueItemList(subEntity, itm.Children);
                if (itm.Children.Count > 0)
                {
                    items.Add(itm);
                }
            }
        }


        public static ValueItemList CreateQPValueItemsFromDataModel(DataModel model)
        {
            ValueItemList items = new ValueItemList();
            FillQPValueItemList(model.EntityRoot, items);
            return items;
        }

        /// <summary>
        /// Same walk as FillQCValueItemList, but gated on UseInConditions for both attributes and
        /// sub-entities.
        /// </summary>
        private static void FillQPValueItemList(Entity entity, ValueItemList items)
        {
            foreach (var attr in entity.Attributes.Where(a => a.UseInConditions))
            {
                ValueItem itm = new ValueItem(attr.Id, attr.Caption);
                items.Add(itm);
            }

            foreach (var subEntity in entity.SubEntities.Where(e => e.UseInConditions && !e.IsEmpty))
            {
                ValueItem itm = new ValueItem(subEntity.Name);
                itm.Children = new ValueItemList();
                FillQPValueItemList(subEntity, itm.Children);
                if (itm.Children.Count > 0)
                {
                    items.Add(itm);
                }
            }
        }


        public static ValueItemList CreateQSValueItemsFromDataModel(DataModel model)
        {
            ValueItemList items = new ValueItemList();
            FillQSValueItemList(model.EntityRoot, items);
            return items;
        }

        /// <summary>
        /// Same walk, gated on UseInSorting.
        /// </summary>
        private static void FillQSValueItemList(Entity entity, ValueItemList items)
        {
            foreach (var attr in entity.Attributes.Where(a => a.UseInSorting))
            {
                ValueItem itm = new ValueItem(attr.Id, attr.Caption);
                items.Add(itm);
            }

            foreach (var subEntity in entity.SubEntities.Where(e => e.UseInSorting && !e.IsEmpty))
            {
                ValueItem itm = new ValueItem(subEntity.Name);
                itm.Children = new ValueItemList();
                FillQSValueItemList(subEntity, itm.Children);
                if (itm.Children.Count > 0)
                {
                    items.Add(itm);
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match. A matching item is kept as the same object with its
        /// whole subtree. A non-matching one is copied with only its matching descendants, and kept
        /// only if any remain. Example: "ord" over Customer{Name, Orders{Date}} returns a Customer
        /// copy holding the original Orders item. An empty s matches everything, because IndexOf
        /// returns 0.
        /// </summary>
        public static ValueItemList Filter(string s, ValueItemList inList)
        {
            ValueItemList result = new ValueItemList();
            foreach (ValueItem item in inList)
            {
                if (item.Text.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Add(item);
                }
                else
                {
                    ValueItem NewItem = new ValueItem(item.Value, item.Text);
                    NewItem.Children = Filter(s, item.Children);
                    if (NewItem.Children.Count > 0)
                    {
                        result.Add(NewItem);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends to checkedEntities without clearing it first.
        /// </summary>
        public static void FillCheckedEntities(IList<EntityTreeNode> checkedEntities, DataModel model)
        {
            AddEntities(model.EntityRoot, null, checkedEntities);
        }


        /// <summary>
        /// Unlike the Fill methods, this lists sub-entities before attributes and takes every
        /// attribute whatever its flags. Only empty sub-entities are skipped. Top-level nodes get a
        /// null parent.
        /// </summary>
        private static void AddEntities(Entity parent, EntityTreeNode ce, IList<EntityTreeNode> list)
        {
            foreach (Entity entity in parent.SubEntities.Where(e => !e.IsEmpty))
            {
                EntityTreeNode node = new EntityTreeNode(ce, entity);
                list.Add(node);
                AddEntities(entity, node, node.Children);
            }
            foreach (EntityAttr attr in parent.Attributes)
            {
                list.Add(new EntityTreeNode(ce, attr));
            }
        }

        /// <summary>
        /// Example: attribute City in an entity whose full name is Customer.Address gives
        /// "Customer.Address City" with the default format. {entityName} uses only the entity's own
        /// name.
        /// </summary>
        public static string GetFormattedAttributeCaption(EntityAttr attr, string format = "{entity} {attr}")
        {
            return format
              .Replace("{attr}", attr.Caption)
              .Replace("{entityName}", attr.Entity.Name)
              .Replace("{entityPath}", attr.Entity.GetFullName("."))
              .Replace("{entity}", attr.Entity.GetFullName("."));
        }
    }
}
