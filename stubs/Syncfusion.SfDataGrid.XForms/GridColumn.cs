// Stand-in for Syncfusion's grid columns: each names the row property it shows.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public abstract class GridColumn
    {
        public string MappingName { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public Thickness Padding { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
    }

    public class GridNumericColumn : GridColumn
    {
    }

    public class GridDateTimeColumn : GridColumn
    {
        public string Format { get; set; }
    }
}
