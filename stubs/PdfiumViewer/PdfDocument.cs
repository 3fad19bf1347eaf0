// Replaces PdfDocument of the NuGet package PdfiumViewer: loading a PDF file, its page sizes and text,
// and rendering a page to a bitmap, done by native pdfium.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private IntPtr document;

        private PdfDocument(IntPtr document, IList<SizeF> page_sizes)
        {
            this.document = document;
            PageSizes = page_sizes;
        }

        public static PdfDocument Load(string path)
        {
            lock (NativeMethods.Lock)
            {
                NativeMethods.EnsureInitialized();
                IntPtr document = NativeMethods.FPDF_LoadDocument(path, null);
                if (document == IntPtr.Zero)
                {
                    // A file pdfium cannot open raises a plain Exception that carries the pdfium
                    // error code in its message, whereas PdfiumViewer throws its own PdfException.
                    throw new Exception($"PDF を読み込めません ({path}, pdfium エラー {NativeMethods.FPDF_GetLastError()})");
                }

                // ページの大きさ (ポイント単位)
                var page_sizes = new List<SizeF>();
                int count = NativeMethods.FPDF_GetPageCount(document);
                for (int i = 0; i < count; i++)
                {
                    NativeMethods.FPDF_GetPageSizeByIndex(document, i, out double width, out double height);
                    page_sizes.Add(new SizeF((float)width, (float)height));
                }
                return new PdfDocument(document, new ReadOnlyCollection<SizeF>(page_sizes));
            }
        }

        public int PageCount => PageSizes.Count;

        public IList<SizeF> PageSizes { get; }

        // pdfium が行の区切りに入れる "\r\n" はそのまま残す
        public string GetPdfText(int page)
        {
            lock (NativeMethods.Lock)
            {
                IntPtr pdf_page = LoadPage(page);
                IntPtr text_page = NativeMethods.FPDFText_LoadPage(pdf_page);
                try
                {
                    int count = NativeMethods.FPDFText_CountChars(text_page);
                    var buffer = new byte[(count + 1) * 2];
                    int written = NativeMethods.FPDFText_GetText(text_page, 0, count, buffer);
                    // written は終端の NUL を含む UTF-16 の文字数
                    return Encoding.Unicode.GetString(buffer, 0, Math.Max(written - 1, 0) * 2);
                }
                finally
                {
                    NativeMethods.FPDFText_ClosePage(text_page);
                    NativeMethods.FPDF_ClosePage(pdf_page);
                }
            }
        }

        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(dpiX, dpiY);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                lock (NativeMethods.Lock)
                {
                    IntPtr pdf_page = LoadPage(page);
                    // GDI+ の 32bpp ARGB はメモリ上 BGRA の並びなので、pdfium にビットマップのメモリへ直接描かせる
                    IntPtr pdf_bitmap = NativeMethods.FPDFBitmap_CreateEx(width, height, NativeMethods.FPDFBitmap_BGRA, data.Scan0, data.Stride);
                    try
                    {
                        NativeMethods.FPDFBitmap_FillRect(pdf_bitmap, 0, 0, width, height, 0xFFFFFFFF);
                        int flags = NativeMethods.FPDF_ANNOT | (forPrinting ? NativeMethods.FPDF_PRINTING : 0);
                        NativeMethods.FPDF_RenderPageBitmap(pdf_bitmap, pdf_page, 0, 0, width, height, 0, flags);
                    }
                    finally
                    {
                        NativeMethods.FPDFBitmap_Destroy(pdf_bitmap);
                        NativeMethods.FPDF_ClosePage(pdf_page);
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        // Lock の中で呼ぶ
        private IntPtr LoadPage(int page)
        {
            if (document == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(PdfDocument));
            }
            IntPtr pdf_page = NativeMethods.FPDF_LoadPage(document, page);
            if (pdf_page == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(page));
            }
            return pdf_page;
        }

        public void Dispose()
        {
            lock (NativeMethods.Lock)
            {
                if (document != IntPtr.Zero)
                {
                    NativeMethods.FPDF_CloseDocument(document);
                    document = IntPtr.Zero;
                }
            }
        }
    }
}
