// Stand-in for the package gong-wpf-dragdrop, which is not served here (a UI drag-and-drop suite):
// the drop-handler contract and the default handler the app's handler builds on. The default
// handler moves or copies the dragged item into the target list at the insert position.
using System.Collections;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Where a drag started.</summary>
    public interface IDragInfo
    {
        IEnumerable SourceCollection { get; }
        UIElement VisualSource { get; }
    }

    /// <summary>What is being dropped and where.</summary>
    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        UIElement VisualTarget { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>Allows the drop (move within one list, copy between lists) when the target is a list that takes the data.</summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (CanAcceptData(dropInfo))
                dropInfo.Effects = ReferenceEquals(dropInfo.DragInfo?.SourceCollection, dropInfo.TargetCollection) ? DragDropEffects.Move : DragDropEffects.Copy;
            else
                dropInfo.Effects = DragDropEffects.None;
        }

        /// <summary>Inserts the data into the target list at the insert index, taking it out of the source list on a move.</summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
                return;
            var target = (IList)dropInfo.TargetCollection;
            var insertIndex = dropInfo.InsertIndex < 0 || dropInfo.InsertIndex > target.Count ? target.Count : dropInfo.InsertIndex;
            if (dropInfo.DragInfo?.SourceCollection is IList source && !source.IsReadOnly && !source.IsFixedSize
                && (ReferenceEquals(source, target) || dropInfo.Effects == DragDropEffects.Move))
            {
                var index = source.IndexOf(dropInfo.Data);
                if (index >= 0)
                {
                    source.RemoveAt(index);
                    if (ReferenceEquals(source, target) && index < insertIndex)
                        insertIndex--;
                }
            }
            target.Insert(insertIndex, dropInfo.Data);
        }

        public static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo?.Data == null || !(dropInfo.TargetCollection is IList list) || list.IsReadOnly || list.IsFixedSize)
                return false;
            var itemType = GetItemType(list);
            return itemType == null || itemType.IsInstanceOfType(dropInfo.Data);
        }

        private static System.Type GetItemType(IList list)
        {
            foreach (var i in list.GetType().GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
                    return i.GetGenericArguments()[0];
            return null;
        }
    }
}
