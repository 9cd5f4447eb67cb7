// Stand-in for Syncfusion's CalendarResourceManager: keeps the resource set the page points it at.
using System.Resources;

namespace Syncfusion.SfCalendar.XForms
{
    public static class CalendarResourceManager
    {
        public static ResourceManager Manager { get; set; }
    }
}
