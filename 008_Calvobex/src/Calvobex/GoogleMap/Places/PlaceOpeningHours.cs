/*
 * Describes when a place is open: a nullable open-now flag, a list of open and close periods, and
 * display text per weekday.
 */
namespace Calvobex.GoogleMap.Places
{
    using System.Collections.Generic;

    public class PlaceOpeningHours
    {
        /// <summary>
        /// Null stays distinct from false, so an absent value does not read as closed.
        /// </summary>
        private bool? openNow;
        private List<PlaceOpeningHoursPeriod> periods;
        private List<string> weekdayText;

        public bool? OpenNow { get { return openNow; } set { openNow = value; } }
        public List<PlaceOpeningHoursPeriod> Periods { get { return periods; } set { periods = value; } }
        public List<string> WeekdayText { get { return weekdayText; } set { weekdayText = value; } }
    }
}
