using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Lets a property grid expand a TipsStatusStructured.
    /// </summary>
    public class TipsStatusConverter : ExpandableObjectConverter
    {
    }
}
