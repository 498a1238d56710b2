/*
 * Exposes each element of an IList as a read-only pseudo-property named by its index, so the
 * collection converters can show list items in a property grid. GetItems builds one descriptor per
 * element. Each descriptor keeps only its index and fetches the element from whatever list the
 * grid passes in.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// One element of a list, shown by a property grid as an expandable, read-only "[index]" entry.
    /// </summary>
    internal class ListItemDescriptor : PropertyDescriptor
    {
        private Type m_listType;
        private Type m_itemType;
        private int m_index;

        public ListItemDescriptor(IList list, int index)
            : base("[" + index + "]", new Attribute[] { new TypeConverterAttribute(typeof(ExpandableObjectConverter)) })
        {
            m_listType = list.GetType();
            // The element's runtime type is taken at creation, so a null element throws here, and
            // PropertyType reports the type present when the descriptors were built.
            m_itemType = list[index].GetType();
            m_index = index;
        }

        /// <summary>
        /// One descriptor per element of the list.
        /// </summary>
        public static PropertyDescriptorCollection GetItems(IList list)
        {
            PropertyDescriptor[] items = new PropertyDescriptor[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                items[i] = new ListItemDescriptor(list, i);
            }
            return new PropertyDescriptorCollection(items);
        }

        public override Type ComponentType { get { return m_listType; } }
        public override Type PropertyType { get { return m_itemType; } }
        public override bool IsReadOnly { get { return true; } }

        public override object GetValue(object component)
        {
            return ((IList)component)[m_index];
        }

        /// <summary>
        /// Reset, serialize and set are all refused, matching IsReadOnly, so the grid can show
        /// items but cannot change them.
        /// </summary>
        public override bool CanResetValue(object component) { return false; }
        public override bool ShouldSerializeValue(object component) { return false; }

        public override void ResetValue(object component)
        {
            throw new NotSupportedException();
        }

        public override void SetValue(object component, object value)
        {
            throw new NotSupportedException();
        }
    }
}
