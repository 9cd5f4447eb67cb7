// Stand-in for Syncfusion's ChartResourceManager: keeps the resource set the pages point it at.
using System.Resources;

namespace Syncfusion.SfChart.XForms
{
    public static class ChartResourceManager
    {
        public static ResourceManager Manager { get; set; }
    }
}
