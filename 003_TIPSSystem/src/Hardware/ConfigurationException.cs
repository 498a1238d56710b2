using System;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// A configuration that does not allow a job to start; LineController.StartJob shows its
    /// message.
    /// </summary>
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message)
            : base(message)
        {
        }
    }
}
