using System;
using System.Windows.Forms;

namespace MagMonitor
{
    static class Program
    {
        // The first argument, when given, is the name of the magnetometer's serial port.
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMain(args.Length > 0 ? args[0] : string.Empty));
        }
    }
}
