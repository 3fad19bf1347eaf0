using System;
using System.Windows.Forms;
using Velopack;

namespace PrintInvoice
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // Runs the Velopack startup hooks before any window, then shows frmProvider until it
            // closes.
            VelopackApp.Build().Run();
            Application.Run(new frmProvider());
        }
    }
}
