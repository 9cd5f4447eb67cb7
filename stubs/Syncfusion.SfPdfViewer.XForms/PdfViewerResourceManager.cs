// Stand-in for Syncfusion's PdfViewerResourceManager: keeps the resource set the page points it at.
using System.Resources;

namespace Syncfusion.SfPdfViewer.XForms
{
    public static class PdfViewerResourceManager
    {
        public static ResourceManager Manager { get; set; }
    }
}
