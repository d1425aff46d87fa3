/*
 * Detail view of type Fll, hosted by an InventoryItemDetailViewModel and reached through its
 * Parent chain.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
#endregion

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
  class FllViewModel : InventoryItemViewBase
  {
    public FllViewModel(IDatabase database, InventoryItemDetailViewModel parent) : base(database, parent)
    {
    }

    public override InventoryItemViewType ViewType
    {
      get => InventoryItemViewType.Fll;
    }

    /// <summary>
    /// Returns at once when the grandparent has loading suspended; otherwise it completes after a
    /// 10 ms delay without using any of its arguments.
    /// </summary>
    public override async Task LoadInventoryItem(InventoryItemDto firstSelectedInventoryItem, List<InventoryItemDto> allSelectedInventoryItems, int index, int count)
    {
      if (Parent.Parent.InventoryItemLoadingSuspended) return;
      await Task.Delay(10);
    }
  }
}
