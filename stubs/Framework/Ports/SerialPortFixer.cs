// Stand-in for the Windows serial-port repair that ran before a port was opened (it cleared the
// port's abort-on-error setting through the Windows API). Mono on Linux has no such setting,
// so there is nothing to do here.
namespace TIPSSystem.DynamicData
{
    public static class SerialPortFixer
    {
        public static void Execute(string portName)
        {
        }
    }
}
