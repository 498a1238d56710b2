using System;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Carries a command that a ddSocketClient received or sent.
    /// </summary>
    public class ddMessageEventArgs : EventArgs
    {
        public IddCommand Command;
    }
}
