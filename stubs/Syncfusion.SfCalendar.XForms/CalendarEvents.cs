// Stand-in for Syncfusion's calendar events and event arguments: plain holders of what the calendar reports.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarInlineEvent
    {
        public string Subject { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Color Color { get; set; } = Color.Default;
        public bool IsAllDay { get; set; }
    }

    public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
    {
    }

    public class CalendarTappedEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
        // The tapped day's events, never null.
        public CalendarEventCollection SelectedAppointment { get; set; }
    }

    public class InlineItemTappedEventArgs : EventArgs
    {
        public DateTime SelectedDate { get; set; }
    }

    public class MonthChangedEventArgs : EventArgs
    {
        public DateTime PreviousValue { get; set; }
        public DateTime CurrentValue { get; set; }
    }
}
