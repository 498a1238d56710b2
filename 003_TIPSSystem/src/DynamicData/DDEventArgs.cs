using System;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Arguments of SDDTabPage.BuildEvent in SimpleIPS; nothing raises that event, so it carries
    /// nothing.
    /// </summary>
    public class DDEventArgs : EventArgs
    {
    }
}
