/*
 * Carries a percentage and an optional description for progress reporting, and rejects values
 * outside 0 to 100. The Create factories turn a position in a list of tasks into one overall
 * percentage spread evenly across the tasks, optionally adding progress within the current task.
 */
using System;

namespace CalroNia.Wpf.Tools {
    /// <summary>Encapsulates information about progress.</summary>
    public class ProgressState {
        private decimal? _progressValue;
        public decimal? ProgressValue {
            get => _progressValue;
            set {
                const int MaxProgressValue = 100;

                // Lifted comparisons with null are false, so null passes and means no known
                // percentage. The bounds 0 and 100 themselves are accepted.
                if (value < 0 || value > MaxProgressValue) {
                    throw new ArgumentOutOfRangeException(nameof(ProgressValue), "ProgressValue must be between 0 and 100.");
                }

                _progressValue = value;
            }
        }

        public string ProgressDescription { get; set; }

        /// <summary>Initializes a new instance of the ProgressState class.</summary>
        /// <param name="progressValue">Percent of completion task.</param>
        /// <param name="progressDescription">The description task.</param>
        public ProgressState(decimal? progressValue, string progressDescription = null) {
            ProgressValue = progressValue;
            ProgressDescription = progressDescription;
        }

        /// <summary>Initializes a new instance of the ProgressState class.</summary>
        /// <param name="progressDescription">The description task.</param>
        /// <param name="progressValue">Percent of completion task.</param>
        public ProgressState(string progressDescription, decimal? progressValue = null) {
            ProgressValue = progressValue;
            ProgressDescription = progressDescription;
        }

        /// <summary>Create a new instance of the ProgressState class.</summary>
        /// <param name="itemsCount">Number of tasks.</param>
        /// <param name="item">Сurrent task.</param>
        /// <param name="total">Maximum number for all tasks.</param>
        /// <param name="start">The necessary value for smooth progress.</param>
        /// <param name="itemProgressValue">Percent of completion of the current subtask.</param>
        /// <returns>The ProgressState instance.</returns>
        public static ProgressState Create(int itemsCount, int item, decimal total = 100m, decimal start = 0m, decimal itemProgressValue = 0m) {
            decimal dInc = total / itemsCount;

            // item is zero-based: items before it count in full and the current one counts by its
            // own percentage. Example: itemsCount 4, item 1, itemProgressValue 50 gives dInc 25
            // and 0 + 25 + 12.5 = 37.5. An itemsCount of 0 throws DivideByZeroException. A result
            // above 100, such as start 10 with the last item at 100, is rejected by the setter.
            decimal progressValue = start + (item * dInc) + (dInc * (itemProgressValue/100));

            return new ProgressState(progressValue);
        }

        /// <summary>Create a new instance of the ProgressState class.</summary>
        /// <param name="itemsCount">Number of tasks.</param>
        /// <param name="item">Сurrent task.</param>
        /// <param name="subItemsCount">Count of subtasks.</param>
        /// <param name="subItem">Сurrent subtask.</param>
        /// <returns>The ProgressState instance.</returns>
        public static ProgressState Create(int itemsCount, int item, int subItemsCount, int subItem) {
            // Converts the subtask position into a percentage of the current task. Example: 3
            // items, item 2, 5 subtasks, subItem 1 gives 20, then 66.67 + 6.67 ≈ 73.33 overall.
            decimal subItemIncrement = 100m / subItemsCount;
            decimal subItemValue = subItem * subItemIncrement;
            return Create(itemsCount, item, 100m, 0m, subItemValue);
        }

        /// <summary>Create a new instance of the ProgressState class.</summary>
        /// <param name="value">Set the progress as is.</param>
        /// <returns>The ProgressState instance.</returns>
        public static ProgressState Create(decimal value) => new ProgressState(value);
    }
}
