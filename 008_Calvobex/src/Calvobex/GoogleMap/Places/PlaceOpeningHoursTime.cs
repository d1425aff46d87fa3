/*
 * Gives one point in a weekly schedule as a nullable day number and a time string.
 */
namespace Calvobex.GoogleMap.Places
{
    public class PlaceOpeningHoursTime
    {
        private int? day;
        private string time;

        public int? Day { get { return day; } set { day = value; } }
        public string Time { get { return time; } set { time = value; } }
    }
}
