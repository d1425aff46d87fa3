/*
 * Makes a stored entity collection match an edited one. New entities are added, and entities
 * absent from the edit are flagged ToDelete rather than removed.
 */
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
namespace iSiMAN5.App.Extensions
{
    internal static class DataExtensions
    {
        internal static void Merge<T>(this ICollection<T> destination, ICollection<T> source, IRepository repo) where T : BaseEntity
        {
            // Except compares entities with T's equality. ToList takes a snapshot first, so the
            // collection can change inside the loop.
            foreach (T item in source.Except(destination).ToList())
            {
                repo.Insert(item);
                destination.Add(item);
            }
            foreach (T item2 in destination.Except(source).ToList())
            {
                item2.ToDelete = true;
                TrackedEntity trackedEntity = item2 as TrackedEntity;
                // An entity the repository still reports as new is dropped outright, on top of
                // being flagged.
                if (trackedEntity != null && repo.IsNew(trackedEntity))
                {
                    destination.Remove(item2);
                }
            }
        }

        /// <summary>
        /// Without a repository, new entities are only added and missing ones only flagged. Nothing
        /// is inserted or removed.
        /// </summary>
        internal static void Merge<T>(this ICollection<T> destination, ICollection<T> source) where T : BaseEntity
        {
            foreach (T item in source.Except(destination).ToList())
            {
                destination.Add(item);
            }
            foreach (T item2 in destination.Except(source).ToList())
            {
                item2.ToDelete = true;
            }
        }
    }
}
