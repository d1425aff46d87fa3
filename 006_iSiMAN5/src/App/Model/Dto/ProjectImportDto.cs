/*
 * Holds how one project is to be imported: a mode index that selects copy, overwrite or
 * synchronize, flags that say which modes are allowed, and tables that map integer IDs and GUIDs
 * to objects. Every setter returns early on an unchanged value and otherwise raises a change
 * notification, so bound views refresh only on real edits. ImportedGuid is derived from the mode
 * and from SynchronizationGuid, so the setters of both announce it as changed too. The mapping
 * tables are created with the object and cannot be replaced, so references taken to them stay
 * valid for its whole life.
 */
using System;
using System.Collections.Generic;
using iSiMAN5.App.Model.Base;
using iSiMAN5.Data.Models;

namespace iSiMAN5.App.Model.Dto
{
   public class ProjectImportDto : NotifyPropertyChangedBase
   {
      #region Primitive Properties

      private int mestoId;

      public int MestoId
      {
         get { return mestoId; }
         set
         {
            if (mestoId == value)
               return;

            mestoId = value;
            OnPropertyChanged("MestoId");
         }
      }

      private string originalName;

      public string OriginalName
      {
         get { return originalName; }
         set
         {
            // Ordinal comparison treats strings that differ only in case as different, so such an
            // edit still raises a notification; two nulls count as equal and raise nothing.
            if (string.Equals(originalName, value, StringComparison.Ordinal))
               return;

            originalName = value;
            OnPropertyChanged("OriginalName");
         }
      }

      private string importedName;

      public string ImportedName
      {
         get { return importedName; }
         set
         {
            if (string.Equals(importedName, value, StringComparison.Ordinal))
               return;

            importedName = value;
            OnPropertyChanged("ImportedName");
         }
      }

      private string synchronizingTargetName;

      public string SynchronizingTargetName
      {
         get { return synchronizingTargetName; }
         set
         {
            if (string.Equals(synchronizingTargetName, value, StringComparison.Ordinal))
               return;

            synchronizingTargetName = value;
            OnPropertyChanged("SynchronizingTargetName");
         }
      }

      private bool isChecked;

      public bool IsChecked
      {
         get { return isChecked; }
         set
         {
            if (isChecked == value)
               return;

            isChecked = value;
            OnPropertyChanged("IsChecked");
         }
      }

      private bool isDeleted;

      public bool IsDeleted
      {
         get { return isDeleted; }
         set
         {
            if (isDeleted == value)
               return;

            isDeleted = value;
            OnPropertyChanged("IsDeleted");
         }
      }

      private DateTime? createdDate;

      public DateTime? CreatedDate
      {
         get { return createdDate; }
         set
         {
            // Lifted nullable comparison: null to null counts as unchanged, while null to a date,
            // or a date to null, counts as a change.
            if (CreatedDate == value)
               return;

            createdDate = value;
            OnPropertyChanged("CreatedDate");
         }
      }

      private string description;

      public string Description
      {
         get { return description; }
         set
         {
            if (string.Equals(description, value, StringComparison.Ordinal))
               return;

            description = value;
            OnPropertyChanged("Description");
         }
      }

      private int? elevation;

      public int? Elevation
      {
         get { return elevation; }
         set
         {
            if (Elevation == value)
               return;

            elevation = value;
            OnPropertyChanged("Elevation");
         }
      }

      private string comments;

      public string Comments
      {
         get { return comments; }
         set
         {
            if (string.Equals(comments, value, StringComparison.Ordinal))
               return;

            comments = value;
            OnPropertyChanged("Comments");
         }
      }

      private string county;

      public string County
      {
         get { return county; }
         set
         {
            if (string.Equals(county, value, StringComparison.Ordinal))
               return;

            county = value;
            OnPropertyChanged("County");
         }
      }

      private int? brinonorId;

      public int? BrinonorId
      {
         get { return brinonorId; }
         set
         {
            if (BrinonorId == value)
               return;

            brinonorId = value;
            OnPropertyChanged("BrinonorId");
         }
      }

      private Guid? synchronizationGuid;

      public Guid? SynchronizationGuid
      {
         get { return synchronizationGuid; }
         set
         {
            // ImportedGuid returns this value in overwrite and synchronize modes and uses it as
            // the lookup key in every other mode, so both names are announced when it changes.
            if (SynchronizationGuid == value)
               return;

            synchronizationGuid = value;
            OnPropertyChanged("ImportedGuid");
            OnPropertyChanged("SynchronizationGuid");
         }
      }

      /// <summary>
      /// The mode flags below are computed from ModeSelectedIndex alone; neither CanSynchronize nor
      /// CanOverwrite is read by them or by ImportedGuid.
      /// </summary>
      private bool canSynchronize;

      public bool CanSynchronize
      {
         get { return canSynchronize; }
         set
         {
            if (canSynchronize == value)
               return;

            canSynchronize = value;
            OnPropertyChanged("CanSynchronize");
         }
      }

      private bool canOverwrite;

      public bool CanOverwrite
      {
         get { return canOverwrite; }
         set
         {
            if (canOverwrite == value)
               return;

            canOverwrite = value;
            OnPropertyChanged("CanOverwrite");
         }
      }

      /// <summary>
      /// Overwrite (index 1) and synchronize (index 2) return SynchronizationGuid itself. Any other
      /// index looks it up in the "ProjectGuid" table of Isi5GuidMapping: with an entry A to B and
      /// SynchronizationGuid A the result is B, and with no table or no entry it is null. Once that
      /// table exists, SynchronizationGuid needs a value here, because .Value is read.
      /// </summary>
      public Guid? ImportedGuid
      {
         get
         {
            if (Synchronize || Overwrite)
               return SynchronizationGuid;

            if (Isi5GuidMapping.ContainsKey("ProjectGuid") == true
                && Isi5GuidMapping["ProjectGuid"].ContainsKey(SynchronizationGuid.Value) == true)
               return Isi5GuidMapping["ProjectGuid"][SynchronizationGuid.Value];

            return null;
         }
      }

      #endregion

      #region Transient Properties

      /// <summary>
      /// The three flags are views over ModeSelectedIndex: 0 is copy, 1 is overwrite, 2 is
      /// synchronize, and any other index leaves all three false.
      /// </summary>
      public bool Copy
      {
         get { return ModeSelectedIndex == 0; }
      }

      public bool Synchronize
      {
         get { return ModeSelectedIndex == 2; }
      }

      public bool Overwrite
      {
         get { return ModeSelectedIndex == 1; }
      }

      private int modeSelectedIndex;

      public int ModeSelectedIndex
      {
         get { return modeSelectedIndex; }
         set
         {
            if (modeSelectedIndex == value)
               return;

            // Every property derived from the index is announced, including ImportedGuid, whose
            // result switches between a direct value and a table lookup with the mode.
            modeSelectedIndex = value;
            OnPropertyChanged("Copy");
            OnPropertyChanged("Synchronize");
            OnPropertyChanged("ImportedGuid");
            OnPropertyChanged("Overwrite");
            OnPropertyChanged("ModeSelectedIndex");
         }
      }

      /// <summary>
      /// Maps integer keys to Level objects; this table and the ones below are get-only and created
      /// with the object, so they are never null.
      /// </summary>
      public Dictionary<int, Level> KuMapping { get; } = new Dictionary<int, Level>();

      public Dictionary<int, Level> TypMapping { get; } = new Dictionary<int, Level>();

      public Dictionary<int, Level> PlochaMapping { get; } = new Dictionary<int, Level>();

      /// <summary>
      /// StromMapping maps integer keys to inventory items, while WorkOrderMapping uses long keys
      /// for work orders.
      /// </summary>
      public Dictionary<int, InventoryItem> StromMapping { get; } = new Dictionary<int, InventoryItem>();

      public Dictionary<long, WorkOrder> WorkOrderMapping { get; } = new Dictionary<long, WorkOrder>();

      /// <summary>
      /// Two-level GUID table: the outer string key names a category, such as the "ProjectGuid" key
      /// that ImportedGuid reads, and the inner dictionary maps one GUID to another.
      /// </summary>
      public Dictionary<string, Dictionary<Guid, Guid>> Isi5GuidMapping { get; } = new Dictionary<string, Dictionary<Guid, Guid>>();

      #endregion
   }
}
