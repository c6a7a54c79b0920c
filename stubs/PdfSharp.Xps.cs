// Stand-in for PdfSharp.Xps (the XPS-to-PDF converter of PDFsharp 1.x), with the two members
// pBuild calls. The XPS package's pages are laid out and rendered by WPF at 192 dpi, and each page is
// written as one image page of the same size to a PDF through PDFsharp 6; the converter that turns XPS
// elements into PDF drawing operators is not rebuilt, so the PDF holds pictures of the pages.
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        internal Package Package { get; private set; }

        public static XpsDocument Open(Stream stream)
        {
            return new XpsDocument { Package = Package.Open(stream, FileMode.Open, FileAccess.Read) };
        }
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        // Converts every page of the fixed document at docIndex of the XPS document.
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            const double scale = 2;
            string name = "memorystream://" + Guid.NewGuid().ToString("N") + ".xps";
            Uri uri = new Uri(name);
            PackageStore.AddPackage(uri, xpsDocument.Package);
            try
            {
                var xps = new System.Windows.Xps.Packaging.XpsDocument(xpsDocument.Package, CompressionOption.NotCompressed, name);
                DocumentPaginator pages = xps.GetFixedDocumentSequence().References[docIndex].GetDocument(false).DocumentPaginator;
                PdfDocument pdf = new PdfDocument();
                for (int i = 0; i < pages.PageCount; i++)
                {
                    DocumentPage page = pages.GetPage(i);
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(page.Size.Width * scale),
                        (int)Math.Ceiling(page.Size.Height * scale), 96 * scale, 96 * scale, PixelFormats.Pbgra32);
                    bitmap.Render(page.Visual);
                    PngBitmapEncoder png = new PngBitmapEncoder();
                    png.Frames.Add(BitmapFrame.Create(bitmap));
                    MemoryStream image_stream = new MemoryStream();
                    png.Save(image_stream);
                    image_stream.Position = 0;

                    // WPF sizes are in 1/96 inch, PDF sizes in points (1/72 inch).
                    PdfPage pdf_page = pdf.AddPage();
                    pdf_page.Width = XUnit.FromPoint(page.Size.Width * 72 / 96);
                    pdf_page.Height = XUnit.FromPoint(page.Size.Height * 72 / 96);
                    using (XGraphics gfx = XGraphics.FromPdfPage(pdf_page))
                    using (XImage image = XImage.FromStream(image_stream))
                    {
                        gfx.DrawImage(image, 0, 0, pdf_page.Width.Point, pdf_page.Height.Point);
                    }
                }
                pdf.Save(pdfFilename);
            }
            finally
            {
                PackageStore.RemovePackage(uri);
            }
        }
    }
}
