// Stand-in for PdfiumViewer, which NuGet does not serve: only the members that Send2Print calls.
// Pages are rendered by pdfium from the NuGet package bblanchon.PDFium.Linux.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PdfiumViewer {
    public delegate void PdfiumResolveEventHandler(object sender, PdfiumResolveEventArgs e);

    public class PdfiumResolveEventArgs : EventArgs {
        public string PdfiumFileName { get; set; }
    }

    public static class PdfiumResolver {
        public static event PdfiumResolveEventHandler Resolve;

        private static bool loaded;

        /// <summary>
        /// Raises Resolve once, before pdfium is first used, and loads the pdfium file that a
        /// handler names; with none, the one of this machine's architecture beside this assembly.
        /// </summary>
        internal static void EnsureLoaded() {
            if (loaded) {
                return;
            }
            loaded = true;
            var e = new PdfiumResolveEventArgs();
            Resolve?.Invoke(null, e);
            var fileName = e.PdfiumFileName ?? Path.Combine(
                Path.GetDirectoryName(typeof(PdfiumResolver).Assembly.Location),
                RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant(),
                "libpdfium.so");
            // Loaded globally, so that the imports, by pdfium's own name, find it.
            NativeMethods.dlopen(fileName, NativeMethods.RTLD_NOW | NativeMethods.RTLD_GLOBAL);
        }
    }

    public class PdfDocument : IDisposable {
        private IntPtr document;

        private PdfDocument(IntPtr document) {
            this.document = document;
        }

        public static PdfDocument Load(string path) {
            PdfiumResolver.EnsureLoaded();
            return Open(path);
        }

        // Mono binds a method's imports when it compiles the method: this one must not be
        // compiled before pdfium is loaded.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PdfDocument Open(string path) {
            NativeMethods.FPDF_InitLibrary();
            var document = NativeMethods.FPDF_LoadDocument(path, null);
            if (document == IntPtr.Zero) {
                throw new IOException("pdfium cannot load " + path + " (error " + NativeMethods.FPDF_GetLastError() + ")");
            }
            return new PdfDocument(document);
        }

        /// <summary>
        /// Each printed page gets the next PDF page, scaled to fit it.
        /// </summary>
        public PrintDocument CreatePrintDocument() {
            var printDocument = new PrintDocument();
            var pageIndex = 0;
            // This handler starts at page one and ignores the page range in the printer settings;
            // PdfiumViewer's print document starts at FromPage and stops at ToPage when some pages
            // are chosen.
            printDocument.PrintPage += (sender, e) => {
                DrawPage(pageIndex++, e.Graphics, e.PageBounds);
                e.HasMorePages = pageIndex < NativeMethods.FPDF_GetPageCount(document);
            };
            return printDocument;
        }

        private void DrawPage(int index, Graphics graphics, Rectangle bounds) {
            var page = NativeMethods.FPDF_LoadPage(document, index);
            try {
                // PDF sizes are in points (1/72 inch); pages are rendered at 150 dpi.
                double width = NativeMethods.FPDF_GetPageWidth(page);
                double height = NativeMethods.FPDF_GetPageHeight(page);
                var scale = Math.Min(bounds.Width / width, bounds.Height / height);
                using (var bitmap = new Bitmap((int)(width * 150 / 72), (int)(height * 150 / 72), PixelFormat.Format32bppArgb)) {
                    var area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    var data = bitmap.LockBits(area, ImageLockMode.ReadWrite, bitmap.PixelFormat);
                    var pdfBitmap = NativeMethods.FPDFBitmap_CreateEx(area.Width, area.Height, NativeMethods.FPDFBitmap_BGRA, data.Scan0, data.Stride);
                    NativeMethods.FPDFBitmap_FillRect(pdfBitmap, 0, 0, area.Width, area.Height, 0xFFFFFFFF);
                    NativeMethods.FPDF_RenderPageBitmap(pdfBitmap, page, 0, 0, area.Width, area.Height, 0, NativeMethods.FPDF_ANNOT | NativeMethods.FPDF_PRINTING);
                    NativeMethods.FPDFBitmap_Destroy(pdfBitmap);
                    bitmap.UnlockBits(data);
                    graphics.DrawImage(bitmap, bounds.X, bounds.Y, (float)(width * scale), (float)(height * scale));
                }
            } finally {
                NativeMethods.FPDF_ClosePage(page);
            }
        }

        public void Dispose() {
            if (document != IntPtr.Zero) {
                NativeMethods.FPDF_CloseDocument(document);
                document = IntPtr.Zero;
            }
        }
    }

    internal static class NativeMethods {
        internal const int RTLD_NOW = 2, RTLD_GLOBAL = 0x100;
        internal const int FPDFBitmap_BGRA = 4, FPDF_ANNOT = 0x01, FPDF_PRINTING = 0x800;
        private const string Pdfium = "libpdfium.so";

        [DllImport("libdl.so.2")]
        internal static extern IntPtr dlopen(string fileName, int flags);

        [DllImport(Pdfium)] internal static extern void FPDF_InitLibrary();
        [DllImport(Pdfium)] internal static extern IntPtr FPDF_LoadDocument(string path, string password);
        [DllImport(Pdfium)] internal static extern uint FPDF_GetLastError();
        [DllImport(Pdfium)] internal static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Pdfium)] internal static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
        [DllImport(Pdfium)] internal static extern double FPDF_GetPageWidth(IntPtr page);
        [DllImport(Pdfium)] internal static extern double FPDF_GetPageHeight(IntPtr page);
        [DllImport(Pdfium)] internal static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr scan0, int stride);
        [DllImport(Pdfium)] internal static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Pdfium)] internal static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int x, int y, int width, int height, int rotate, int flags);
        [DllImport(Pdfium)] internal static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        [DllImport(Pdfium)] internal static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Pdfium)] internal static extern void FPDF_CloseDocument(IntPtr document);
    }
}
