using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Lets a property grid expand an ImagerStatus.
    /// </summary>
    public class ImagerStatusConverter : ExpandableObjectConverter
    {
    }
}
