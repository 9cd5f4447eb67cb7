// Stand-in for Syncfusion's MonthViewSettings: holds the colours PlanningPage.xaml sets.
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class MonthViewSettings
    {
        public Color DateSelectionColor { get; set; } = Color.Default;
        public Color SelectedDayTextColor { get; set; } = Color.Default;
        public Color TodaySelectionTextColor { get; set; } = Color.Default;
        public Color TodaySelectionBackgroundColor { get; set; } = Color.Default;
        public double SelectionRadius { get; set; }
    }
}
