/*
 * Runs the Windows Forms message loop with the configuration dialog as its main window.
 */
using Pdf_Sign.Dialogs;
using System;
using System.Windows.Forms;

namespace Pdf_Sign
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new KonfiguraceDialog());
        }
    }
}
