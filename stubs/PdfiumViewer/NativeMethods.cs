// Replaces the native layer of the NuGet package PdfiumViewer: the pdfium functions it calls,
// taken from libpdfium.so of bblanchon.PDFium.Linux (copied next to the program).
using System;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    internal static class NativeMethods
    {
        // pdfium はスレッドセーフでないため、呼び出しはすべてこのロックの中で行う (UI スレッドと印刷スレッドから呼ばれる)
        public static readonly object Lock = new object();

        public const int FPDF_ANNOT = 0x01;
        public const int FPDF_PRINTING = 0x800;
        public const int FPDFBitmap_BGRA = 4;

        private const string Dll = "pdfium";

        private static bool initialized;

        // Lock の中で呼ぶ
        public static void EnsureInitialized()
        {
            if (!initialized)
            {
                FPDF_InitLibrary();
                initialized = true;
            }
        }

        [DllImport(Dll)]
        private static extern void FPDF_InitLibrary();

        [DllImport(Dll)]
        public static extern int FPDF_GetLastError();

        /// <summary>
        /// These externs take no lock themselves, unlike PdfiumViewer's own wrappers, which lock
        /// around each pdfium call, so here every caller must hold Lock.
        /// </summary>
        [DllImport(Dll)]
        public static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPStr)] string file_path, [MarshalAs(UnmanagedType.LPStr)] string password);

        [DllImport(Dll)]
        public static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport(Dll)]
        public static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(Dll)]
        public static extern int FPDF_GetPageSizeByIndex(IntPtr document, int page_index, out double width, out double height);

        [DllImport(Dll)]
        public static extern IntPtr FPDF_LoadPage(IntPtr document, int page_index);

        [DllImport(Dll)]
        public static extern void FPDF_ClosePage(IntPtr page);

        [DllImport(Dll)]
        public static extern IntPtr FPDFText_LoadPage(IntPtr page);

        [DllImport(Dll)]
        public static extern void FPDFText_ClosePage(IntPtr text_page);

        [DllImport(Dll)]
        public static extern int FPDFText_CountChars(IntPtr text_page);

        [DllImport(Dll)]
        public static extern int FPDFText_GetText(IntPtr text_page, int start_index, int count, byte[] result);

        [DllImport(Dll)]
        public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr first_scan, int stride);

        [DllImport(Dll)]
        public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport(Dll)]
        public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(Dll)]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);
    }
}
