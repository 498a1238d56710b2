using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TIPSSystem.SimpleIps;

// The tests read what a form holds as the main form does.
[assembly: InternalsVisibleTo("Tests")]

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
