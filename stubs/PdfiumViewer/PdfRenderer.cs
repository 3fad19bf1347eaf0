// Replaces the PdfRenderer control of the NuGet package PdfiumViewer: the Yamato form's designer places it and
// sets the properties below; the form shows no document in it, so it is a plain surface.
using System.Windows.Forms;

namespace PdfiumViewer
{
    public class PdfRenderer : Control
    {
        public int Page { get; set; }

        public PdfRotation Rotation { get; set; }

        public PdfViewerZoomMode ZoomMode { get; set; }
    }

    public enum PdfRotation
    {
        Rotate0
    }

    public enum PdfViewerZoomMode
    {
        FitWidth
    }
}
