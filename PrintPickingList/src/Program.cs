using Common;
using System;
using System.Windows.Forms;

namespace PrintPickingList
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()

        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form's timer drives all processing, and closing the form ends the process.
            Application.Run(new FrmPrintPickingList());
        }
    }
}
