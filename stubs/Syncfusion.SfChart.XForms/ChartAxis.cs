// Stand-in for Syncfusion's chart axes: each holds its settings; draws nothing.
namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis
    {
        public ChartAxisLabelStyle LabelStyle { get; set; }
        public double LabelRotationAngle { get; set; }
        public bool OpposedPosition { get; set; }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class DateTimeAxis : ChartAxis
    {
        public DateTimeRangePadding RangePadding { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public NumericalPadding RangePadding { get; set; }
        // null until a page sets it: the range then follows the data.
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public string LabelFormat { get; set; }
        public ChartAxisLabelAlignment LabelAlignment { get; set; }
    }

    // Auto is the value a page leaves unset; the others are the ones the pages choose.
    public enum ChartAxisLabelAlignment { Auto, Center }

    public enum DateTimeRangePadding { Auto, Additional, Round }

    public enum NumericalPadding { Auto, Additional }
}
