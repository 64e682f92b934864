/*
 * Starts the program: turns on visual styles, then runs the ML2Mini window until it closes.
 */
using System;
using System.Windows.Forms;

namespace ML2Mini
{
    static class Program
    {
        /// <summary>
        /// Windows Forms and the window's WebBrowser control need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ML2Mini());
        }
    }
}
