using System;
using System.Windows.Forms;
using TIPSSystem.SimpleIps;

namespace SimpleIPS
{
    static class Program
    {
        /// <summary>
        /// The socket cache for the Simple IPS port comes first: the main form sends through it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            AsciiProtocolWrapper.CreateInstance(new SimpleIpsConfig());
            Application.Run(new MainForm());
        }
    }
}
