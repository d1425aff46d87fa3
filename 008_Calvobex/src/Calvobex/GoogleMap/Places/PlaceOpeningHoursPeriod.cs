/*
 * Pairs one opening time with one closing time, and each time holds a day and a time string.
 */
namespace Calvobex.GoogleMap.Places
{
    public class PlaceOpeningHoursPeriod
    {
        private PlaceOpeningHoursTime close;
        private PlaceOpeningHoursTime open;

        public PlaceOpeningHoursTime Close { get { return close; } set { close = value; } }
        public PlaceOpeningHoursTime Open { get { return open; } set { open = value; } }
    }
}
