/*
 * Event data pairing a ComPortClient with one IddCommand; both fields start null.
 */
using System;

namespace TIPSSystem.DynamicData
{
    public class ComPortMessageEventArgs : EventArgs
    {
        public ComPortClient Client;
        public IddCommand Command;

        public ComPortMessageEventArgs()
        {
        }
    }
}
