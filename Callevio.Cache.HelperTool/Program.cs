/*
 * Starts the helper tool with visual styles turned on and runs its main form until it is closed.
 */
using System;
using System.Windows.Forms;

namespace Callevio.Cache.HelperTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new CacheHelperTool());
        }
    }
}
