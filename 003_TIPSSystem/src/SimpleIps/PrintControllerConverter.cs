using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Lets a property grid expand a PrintControllerStatusStructured.
    /// </summary>
    public class PrintControllerConverter : ExpandableObjectConverter
    {
    }
}
