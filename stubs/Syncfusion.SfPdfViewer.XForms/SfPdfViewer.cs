// Stand-in for Syncfusion's SfPdfViewer: reads the PDF it is given and counts its pages; draws nothing.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?![A-Za-z0-9])");
        Stream inputFileStream;

        public Toolbar Toolbar { get; } = new Toolbar();

        // The pages of the document shown; 0 when none is.
        public int PageCount { get; private set; }

        // Setting it loads the document: a stream that is not a PDF is refused with an
        // InvalidDataException and the document shown before stays.
        public Stream InputFileStream
        {
            get => inputFileStream;
            set
            {
                int pages = value == null ? 0 : CountPages(value);
                inputFileStream = value;
                PageCount = pages;
            }
        }

        static int CountPages(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            if (stream.CanSeek)
                stream.Position = start;
            string text = Encoding.Latin1.GetString(bytes.ToArray());
            if (!text.StartsWith("%PDF-", System.StringComparison.Ordinal))
                throw new InvalidDataException("The stream is not a PDF document: it does not start with %PDF-.");
            return PageObject.Matches(text).Count;
        }
    }

    public class Toolbar
    {
        readonly Dictionary<string, bool> visibility = new Dictionary<string, bool>();

        public void SetToolbarItemVisibility(string itemName, bool visible) => visibility[itemName] = visible;
    }
}
