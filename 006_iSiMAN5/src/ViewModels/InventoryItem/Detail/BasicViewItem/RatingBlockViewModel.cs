/*
 * Groups twenty tree-condition ratings into four fixed sections (crown, crown base, stem, roots)
 * of five ratings each: wounds, bark damage, decay, cracks and growth deficits. Each rating is a
 * RatingItemViewModel bound to one TreeDto property through a getter and setter lambda. The block
 * forwards Load and Update to every item, keeps its own ValueChanged and NoteChanged flags as the
 * OR of all items, and re-raises every user edit as one event that carries the highest rating in
 * the whole block. Items are created and wired once, in the constructor, and the collections are
 * never replaced afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    internal class RatingBlockViewModel : BasicViewItemBase<TreeDto>
    {
        #region Constructor & Destructor
        /// <summary>
        /// Builds the four groups, then applies shared display settings and wires change tracking.
        /// All items receive this block's Parent, so they reach the same project settings when
        /// looking up rating labels.
        /// </summary>
        public RatingBlockViewModel(InventoryItemViewBase parent, string id) : base(parent, id, true)
        {
            // GetValueOrDefault turns an unset DTO value into 0, which the item decodes to step 1.
            // The setter receives the encoded value, so an unrated step 1 is written back as 0.
            CrownItems = new ObservableCollection<RatingItemViewModel<TreeDto>>
            {
                new RatingItemViewModel<TreeDto>(Parent, "CrownWounds", getValueFunc: x => x.CrownWounds.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownWounds = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownBarkDamage", getValueFunc: x => x.CrownBarkDamage.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownBarkDamage = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownDecay", getValueFunc: x => x.CrownDecay.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownDecay = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownCracks", getValueFunc: x => x.CrownCracks.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownCracks = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownGrowthDeficits", getValueFunc: x => x.CrownGrowthDeficits.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownGrowthDeficits = val; })
            };

            CrownBaseItems = new ObservableCollection<RatingItemViewModel<TreeDto>>
            {
                new RatingItemViewModel<TreeDto>(Parent, "CrownbaseWounds", getValueFunc: x => x.CrownbaseWounds.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownbaseWounds = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownbaseBarkDamage", getValueFunc: x => x.CrownbaseBarkDamage.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownbaseBarkDamage = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownbaseDecay", getValueFunc: x => x.CrownbaseDecay.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownbaseDecay = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownbaseCracks", getValueFunc: x => x.CrownbaseCracks.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownbaseCracks = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "CrownbaseGrowthDeficits", getValueFunc: x => x.CrownbaseGrowthDeficits.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.CrownbaseGrowthDeficits = val; })
            };

            StemItems = new ObservableCollection<RatingItemViewModel<TreeDto>>
            {
                new RatingItemViewModel<TreeDto>(Parent, "StemWounds", getValueFunc: x => x.StemWounds.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.StemWounds = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "StemBarkDamage", getValueFunc: x => x.StemBarkDamage.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.StemBarkDamage = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "StemDecay", getValueFunc: x => x.StemDecay.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.StemDecay = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "StemCracks", getValueFunc: x => x.StemCracks.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.StemCracks = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "StemGrowthDeficits", getValueFunc: x => x.StemGrowthDeficits.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.StemGrowthDeficits = val; })
            };

            RootItems = new ObservableCollection<RatingItemViewModel<TreeDto>>
            {
                new RatingItemViewModel<TreeDto>(Parent, "RootWounds", getValueFunc: x => x.RootWounds.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.RootWounds = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "RootBarkDamage", getValueFunc: x => x.RootBarkDamage.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.RootBarkDamage = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "RootDecay", getValueFunc: x => x.RootDecay.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.RootDecay = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "RootCracks", getValueFunc: x => x.RootCracks.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.RootCracks = val; }),
                new RatingItemViewModel<TreeDto>(Parent, "RootGrowthDeficits", getValueFunc: x => x.RootGrowthDeficits.GetValueOrDefault(), setValueFunc: (ii, val) => { ii.RootGrowthDeficits = val; })
            };

            // The four groups in a fixed order. Aggregate flags, Load, Update and the maximum
            // computation all walk this list, so a group left out here would be ignored by all of
            // them.
            AllItems = new List<ObservableCollection<RatingItemViewModel<TreeDto>>> { CrownItems, CrownBaseItems, StemItems, RootItems };

            AllItems.ForEach(g =>
               g.ForEach(x =>
               {
                   // These settings override the item defaults. Items show no title of their own
                   // and have no glossary, although the item constructor turns HasGlossary on.
                   x.IsEnabled = true;
                   x.IsTitleVisible = false;
                   x.HasGlossary = false;
                   x.Height = 30;
                   // Every user edit, whichever item it comes from, becomes one block-level event.
                   // The individual item's new value is dropped and replaced by the maximum over
                   // all items.
                   x.UserChangedValue += (o, e) => OnUserChangedValue();
                   x.PropertyChanged += (o, e) =>
                   {
                       // The flags are recomputed over all twenty items rather than copied from
                       // the sender. This way the block stays changed while any item is still
                       // changed, even after another item changes back to its original value.
                       if (e.PropertyName == nameof(x.ValueChanged))
                           ValueChanged = AllItems.Any(gg => gg.Any(xx => xx.ValueChanged));
                       else if (e.PropertyName == nameof(x.NoteChanged))
                           NoteChanged = AllItems.Any(gg => gg.Any(xx => xx.NoteChanged));
                   };
               })
           );
        }
        #endregion

        #region Public properties
        public ObservableCollection<RatingItemViewModel<TreeDto>> CrownItems
        {
            get;
        }

        public ObservableCollection<RatingItemViewModel<TreeDto>> CrownBaseItems
        {
            get;
        }

        public ObservableCollection<RatingItemViewModel<TreeDto>> StemItems
        {
            get;
        }

        public ObservableCollection<RatingItemViewModel<TreeDto>> RootItems
        {
            get;
        }
        /// <summary>
        /// This list holds the same collection instances as the four public properties, so reading
        /// either one shows the same items.
        /// </summary>
        private List<ObservableCollection<RatingItemViewModel<TreeDto>>> AllItems
        {
            get;
        }

        /// <summary>
        /// Returns if CopyPaste feature is supported.
        /// </summary>
        public override bool CanCopyPaste
        {
            get
            {
               return false;
            }
        }
        #endregion

        #region Public methods
        
        /// <summary>
        /// UserChangedValue event
        /// </summary>
        public event UserChangedValueHandler UserChangedValue;
        public delegate void UserChangedValueHandler(object myObject, UserChangedValueArgs myArgs);
        /// <summary>
        /// User changed value args class
        /// </summary>
        public class UserChangedValueArgs : EventArgs
        {
            #region Constructor & Destructor
            /// <summary>
            /// Creates a new instance of UserChangedValueArgs
            /// </summary>
            /// <param name="maxValue">Max value</param>
            public UserChangedValueArgs(int maxValue)
            {
                MaxValue = maxValue;
            }
            #endregion

            #region Public properties
            /// <summary>
            /// Max value
            /// </summary>
            public int MaxValue { get; private set; }
            #endregion
        }

        /// <summary>
        /// Invokes handler for the event
        /// </summary>
        private void OnUserChangedValue()
        {
            // Max runs over all twenty items, so the sequence is never empty. Example: every item
            // is 1 except StemDecay at 4 and RootCracks at 3, so MaxValue is 4. If nothing is
            // rated, the result is 1.
            var val = AllItems.SelectMany(g => g).Max(x => x.Value);
            // Subscribers receive the block's overall highest rating after each user edit, never
            // the value that was just edited.
            UserChangedValue?.Invoke(this, new UserChangedValueArgs(val));
        }


        public override void Load(TreeDto inventoryItem)
        {
            base.Load(inventoryItem);
            // Every item loads from this same DTO instance. Items suppress their user-change event
            // while loading, so a load fires no UserChangedValue on the block.
            this.InventoryItem = inventoryItem;

            // Each item loading resets its own ValueChanged. Through the PropertyChanged wiring
            // above, this in turn recomputes the block's flag.
            AllItems.ForEach(g => g.ForEach(x => x.Load(inventoryItem)));

        }

        public override void Update()
        {
            base.Update();

            // Each item writes only its own valid, changed values back to the DTO. The block
            // itself writes nothing beyond what base.Update does.
            AllItems.ForEach(g => g.ForEach(x => x.Update()));
        }

        /// <summary>
        /// The block always reports success. Required-rating checks happen on each item in
        /// RatingItemViewModel.ValidateValue.
        /// </summary>
        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            return ValidationResult.Success;
        }
        #endregion
    }
}
