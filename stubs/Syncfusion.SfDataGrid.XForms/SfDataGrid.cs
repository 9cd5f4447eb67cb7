// Stand-in for Syncfusion's SfDataGrid: holds its columns, rows and settings; draws nothing.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class SfDataGrid : View
    {
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public object ItemsSource { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowTriStateSorting { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        public DataGridStyle GridStyle { get; set; }
    }

    public class DataGridStyle
    {
        public Color AlternatingRowColor { get; set; } = Color.Default;
    }

    // None is the value a page leaves unset.
    public enum ColumnSizer { None, Star, Auto }
}
