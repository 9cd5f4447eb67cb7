// Stand-in for Syncfusion's DataGridResourceManager: keeps the resource set the pages point it at.
using System.Resources;

namespace Syncfusion.XForms
{
    public static class DataGridResourceManager
    {
        public static ResourceManager Manager { get; set; }
    }
}
