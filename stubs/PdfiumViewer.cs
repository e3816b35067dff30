// Stand-in for the PdfiumViewer library, which NuGet does not serve. It holds only the members that
// Views/Page本.xaml.cs calls, and hands the PDF work on to Docnet.Core (pdfium).
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        Annotations = 1,
        Transparent = 2
    }

    public enum PdfPrintMode
    {
        /// <summary>
        /// The page is placed from the paper's edge; what falls in the printer's hard margin is cut off.
        /// </summary>
        CutMargin
    }

    public class PdfDocument : IDisposable
    {
        private readonly byte[] _bytes;
        private readonly IDocReader _reader;

        private PdfDocument(byte[] bytes)
        {
            _bytes = bytes;
            // A thousand pixels a point: the reader gives whole pixels, so the sizes are divided back to
            // points and keep their fraction.
            _reader = DocLib.Instance.GetDocReader(bytes, new PageDimensions(1000.0));
            PageCount = _reader.GetPageCount();
            for (int i = 0; i < PageCount; i++)
            {
                using var page = _reader.GetPageReader(i);
                PageSizes.Add(new SizeF(page.GetPageWidth() / 1000f, page.GetPageHeight() / 1000f));
            }
        }

        /// <summary>
        /// Reads the file itself, so any path .NET can open works; throws for a file that is not a readable PDF.
        /// </summary>
        public static PdfDocument Load(string path) => new PdfDocument(File.ReadAllBytes(path));

        public int PageCount { get; }

        public IList<SizeF> PageSizes { get; } = new List<SizeF>();

        /// <summary>
        /// A bitmap of the page size x dpi / 72.
        /// </summary>
        public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            return Render(page, (int)(PageSizes[page].Width * dpiX / 72), (int)(PageSizes[page].Height * dpiY / 72), dpiX, dpiY, flags);
        }

        /// <summary>
        /// A bitmap of exactly width x height; without Transparent the page is on white.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            // pdfium keeps the page's aspect ratio, so it renders at the larger scale and the result is
            // drawn into the bitmap of the asked size.
            double scale = Math.Max(width / PageSizes[page].Width, height / PageSizes[page].Height);
            using var reader = DocLib.Instance.GetDocReader(_bytes, new PageDimensions(scale));
            using var pageReader = reader.GetPageReader(page);
            int w = pageReader.GetPageWidth();
            int h = pageReader.GetPageHeight();
            byte[] bgra = pageReader.GetImage(flags.HasFlag(PdfRenderFlags.Annotations) ? RenderFlags.RenderAnnotations : 0);

            using var rendered = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var data = rendered.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
            rendered.UnlockBits(data);

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(dpiX, dpiY);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                if (!flags.HasFlag(PdfRenderFlags.Transparent)) graphics.Clear(Color.White);
                graphics.DrawImage(rendered, 0, 0, width, height);
            }
            return bitmap;
        }

        public string GetPdfText(int page)
        {
            using var pageReader = _reader.GetPageReader(page);
            return pageReader.GetText();
        }

        public PrintDocument CreatePrintDocument(PdfPrintMode printMode) => new PdfPrintDocument(this);

        public void Dispose() => _reader.Dispose();

        /// <summary>
        /// Prints PrinterSettings.FromPage to ToPage (1-based), one PDF page a sheet, fitted to the paper.
        /// </summary>
        private class PdfPrintDocument : PrintDocument
        {
            private readonly PdfDocument _document;
            private int _page;

            public PdfPrintDocument(PdfDocument document) => _document = document;

            protected override void OnBeginPrint(PrintEventArgs e)
            {
                _page = Math.Max(PrinterSettings.FromPage, 1) - 1;
                base.OnBeginPrint(e);
            }

            protected override void OnPrintPage(PrintPageEventArgs e)
            {
                // Page bounds are in hundredths of an inch, page sizes in points (1/72 inch); the page is
                // rendered at 300 DPI, three pixels a hundredth.
                SizeF size = _document.PageSizes[_page];
                float scale = Math.Min(e.PageBounds.Width / size.Width, e.PageBounds.Height / size.Height);
                var target = new RectangleF(0, 0, size.Width * scale, size.Height * scale);
                using var image = _document.Render(_page, (int)(target.Width * 3), (int)(target.Height * 3), 300, 300, PdfRenderFlags.Annotations);
                e.Graphics.TranslateTransform(-e.PageSettings.HardMarginX, -e.PageSettings.HardMarginY);
                e.Graphics.DrawImage(image, target);

                _page++;
                e.HasMorePages = _page < Math.Min(PrinterSettings.ToPage, _document.PageCount);
            }
        }
    }
}
