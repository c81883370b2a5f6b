/*
 * Starts the Windows Forms message loop on MainForm.
 */
using System;
using System.Windows.Forms;

namespace SharePoint_Tool_Kit
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
