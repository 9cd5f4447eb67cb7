// Stand-in for Syncfusion's SfChart: holds what the pages give it; draws nothing.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ChartLegend Legend { get; set; }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }
}
