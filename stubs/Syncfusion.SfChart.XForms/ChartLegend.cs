// Stand-in for Syncfusion's ChartLegend: holds its settings; draws nothing.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartLegend
    {
        public ChartOrientation Orientation { get; set; }
        public LegendPlacement DockPosition { get; set; }
        public ChartLegendLabelStyle LabelStyle { get; set; }
        public double IconHeight { get; set; }
        public double IconWidth { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; }
    }

    // Auto is the value a page leaves unset.
    public enum ChartOrientation { Auto, Vertical }

    public enum LegendPlacement { Auto, Top }
}
