// Stand-in for Syncfusion.Pdf: a document of pages on which images are drawn (the members
// 006_Reporting calls), handing on to PDFsharp, which writes the PDF file.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Document = new PdfSharp.Pdf.PdfDocument();

        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
        }

        public PdfPageCollection Pages { get; private set; }

        /// <summary>
        /// Ends the drawing on every page, then writes the file.
        /// </summary>
        public void Save(string fileName)
        {
            foreach (PdfPage page in Pages.List)
                page.Graphics.End();
            Document.Save(fileName);
        }
    }

    public class PdfPageCollection
    {
        readonly PdfDocument Owner;
        internal readonly List<PdfPage> List = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument owner)
        {
            Owner = owner;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public PdfPage this[int index]
        {
            get { return List[index]; }
        }

        public PdfPage Add()
        {
            PdfPage page = new PdfPage(Owner.Document.AddPage());
            List.Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        internal PdfPage(PdfSharp.Pdf.PdfPage page)
        {
            Graphics = new Graphics.PdfGraphics(page);
        }

        public Graphics.PdfGraphics Graphics { get; private set; }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public class PdfImage
    {
        internal XImage Image { get; private set; }

        /// <summary>
        /// The picture is kept as PNG, which PDFsharp reads.
        /// </summary>
        public static PdfImage FromImage(Image image)
        {
            MemoryStream png = new MemoryStream();
            image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            png.Position = 0;
            return new PdfImage { Image = XImage.FromStream(png) };
        }
    }

    public class PdfGraphics
    {
        readonly PdfSharp.Pdf.PdfPage Page;
        XGraphics graphics;

        internal PdfGraphics(PdfSharp.Pdf.PdfPage page)
        {
            Page = page;
        }

        /// <summary>
        /// Draws the image at its own size, its top left corner at location (in points).
        /// </summary>
        public void DrawImage(PdfImage image, PointF location)
        {
            if (graphics == null)
                graphics = XGraphics.FromPdfPage(Page);
            graphics.DrawImage(image.Image, location.X, location.Y);
        }

        internal void End()
        {
            if (graphics != null)
                graphics.Dispose();
            graphics = null;
        }
    }
}

namespace Syncfusion.Pdf.Grid
{
    /// <summary>
    /// Only holds the namespace, which Exporters names in a using directive; no grid is drawn.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
