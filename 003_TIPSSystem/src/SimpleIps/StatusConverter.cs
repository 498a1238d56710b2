using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Lets a property grid expand a Status.
    /// </summary>
    public class StatusConverter : ExpandableObjectConverter
    {
    }
}
