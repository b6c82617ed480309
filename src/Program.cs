/*
 * Enables visual styles and runs Form1 as the application's main window on a single-threaded
 * apartment thread.
 */
using System;
using System.Windows.Forms;

namespace GalleTor
{
    static class Program
    {
        /// <summary>
        /// Starts the puzzle window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
