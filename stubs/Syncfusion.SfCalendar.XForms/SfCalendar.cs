// Stand-in for Syncfusion's SfCalendar: holds its events and settings; a test taps it through its gesture methods.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class SfCalendar : View
    {
        DateTime agendaDay;
        CalendarEventCollection agenda = new CalendarEventCollection();

        public ViewMode ViewMode { get; set; }
        public InlineViewMode InlineViewMode { get; set; }
        public bool ShowInlineEvents { get; set; }
        public MonthViewSettings MonthViewSettings { get; set; } = new MonthViewSettings();
        public CalendarEventCollection DataSource { get; set; }
        // The month on show: today's until a gesture pages to another one.
        public DateTime DisplayDate { get; private set; } = DateTime.Today;

        public event EventHandler<CalendarTappedEventArgs> OnCalendarTapped;
        public event EventHandler<MonthChangedEventArgs> MonthChanged;
        public event EventHandler<InlineItemTappedEventArgs> InlineItemTapped;

        // Gesture: a person taps a day. The day's events open below the month when inline
        // events are shown, and the tapped event reports the day with those events.
        public void Tap(DateTime date)
        {
            var events = new CalendarEventCollection();
            foreach (var e in DataSource ?? Enumerable.Empty<CalendarInlineEvent>())
            {
                var last = e.EndTime > e.StartTime ? e.EndTime.AddTicks(-1).Date : e.StartTime.Date;
                if (e.StartTime.Date <= date.Date && date.Date <= last)
                    events.Add(e);
            }
            agendaDay = date.Date;
            agenda = ShowInlineEvents ? events : new CalendarEventCollection();
            OnCalendarTapped?.Invoke(this, new CalendarTappedEventArgs { DateTime = date.Date, SelectedAppointment = events });
        }

        // Gesture: a person taps the index-th event listed under the day last tapped.
        public void TapInlineItem(int index)
        {
            if (index < 0 || index >= agenda.Count)
                throw new ArgumentOutOfRangeException(nameof(index), $"No inline event {index} is shown: the tapped day lists {agenda.Count}.");
            InlineItemTapped?.Invoke(this, new InlineItemTappedEventArgs { SelectedDate = agendaDay });
        }

        // Gesture: a person swipes to the month holding the given date.
        public void ShowMonth(DateTime month)
        {
            var previous = DisplayDate;
            if (previous.Year == month.Year && previous.Month == month.Month)
                return;
            DisplayDate = month.Date;
            agenda = new CalendarEventCollection();
            MonthChanged?.Invoke(this, new MonthChangedEventArgs { PreviousValue = previous, CurrentValue = DisplayDate });
        }

        // Gestures: a person swipes to the next or the previous month.
        public void Forward() => ShowMonth(DisplayDate.AddMonths(1));

        public void Backward() => ShowMonth(DisplayDate.AddMonths(-1));
    }

    public enum ViewMode { MonthView }

    public enum InlineViewMode { None, Agenda }
}
