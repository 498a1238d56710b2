using System;
using System.Collections;
using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Lets a property grid expand a list of PrintControllerStatusStructured item by item.
    /// </summary>
    public class PrintControllerCollectionConverter : CollectionConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ListItemDescriptor.GetItems((IList)value);
        }
    }
}
