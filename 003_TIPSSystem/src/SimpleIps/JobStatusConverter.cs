using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Lets a property grid expand a LineJobStatusStructured.
    /// </summary>
    public class JobStatusConverter : ExpandableObjectConverter
    {
    }
}
